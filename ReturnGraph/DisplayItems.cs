/*
 * Defines two chart markers and the selection helpers that act on lists of them. SecurityShapeItem
 * stacks a back shape under a front shape. The front is coloured by security type, and the back
 * fills with a glow colour while the item is selected. Marker stacks two circles and can blur its
 * back circle to glow. The extension methods filter a DisplayItem collection by hit test,
 * selection or last-clicked flag into new collections, and they set those flags across a whole
 * list so that selection and last-click stay consistent.
 */
using System;
using System.Collections.Generic;
using System.Linq;
using System.Windows;
using System.Windows.Controls;

using System.Windows.Media;
using System.Windows.Shapes;
using System.Collections.ObjectModel;
using NetQuotes;
using System.Windows.Media.Effects;
using ReturnGraph.Helpers;
using GeneralHelpers;

namespace ReturnGraph
{
    public class SecurityShapeItem : DisplayItem 
    {
        bool isSelected_;

        SolidColorBrush glowBrush;

        Shape back;
        Shape front;

        /// <summary>
        /// The setter always refreshes the back fill but raises IsSelected only when the value
        /// actually changed.
        /// </summary>
        public override bool IsSelected
        {
            get
            {
                return isSelected_;
            }
            set
            {
                bool changed = !(isSelected_ == value);
                isSelected_ = value;
                if (isSelected_)
                {
                    back.Fill = glowBrush;
                }
                else
                {
                    back.Fill = GlobalConsts.TransparantBrush;
                }
                if(changed)
                    OnPropertyChanged("IsSelected");
            }
        }
       
        public SecurityShapeItem(SecurityType type)
        {
            glowBrush = GlobalConsts.glowBrush;

            // createShape must run first, because setType fills the front shape it creates.
            createShape(type);
            setType(type);
        }

        public void setType(SecurityType type)
        {
            // A type other than Call, Put or Stock leaves brush null, so the front fill is left
            // unchanged.
            SolidColorBrush brush = null;
            if (type == SecurityType.Call)
                brush = GlobalConsts.CallBrush;
            if (type == SecurityType.Put)
                brush = GlobalConsts.PutBrush;
            if (type == SecurityType.Stock)
                brush = GlobalConsts.StockBrush;

            if (brush != null)
            {
                // Dispatcher.Invoke runs the assignment on this element's UI thread and blocks
                // until it is done.
                Dispatcher.Invoke(new Action(() => { front.Fill = brush; }));
            }
        }


        public void createShape(SecurityType type)
        {
            // The back is larger than the front by glowsize, so the glow shows as a ring around
            // the front shape.
            double size = 13 *Crisp.roundToDpi(1);
            double glowsize = 4 * Crisp.roundToDpi(1);

            if (type == SecurityType.Call || type == SecurityType.Put)
            {
                front = new Ellipse();
                back = new Ellipse();
            }
            else if (type == SecurityType.Stock)
            {
                front = new Rectangle();
                back = new Rectangle();
            }

            front.Width = Crisp.roundToDpi(size);
            front.Height = Crisp.roundToDpi(size);

            back.Width =(size+glowsize);
            back.Height = size + glowsize;

            back.Width = Crisp.roundToDpi(size + glowsize);
            back.Height = Crisp.roundToDpi(size + glowsize);


           



            back.Fill = GlobalConsts.TransparantBrush;

            // The item's own size matches the back shape, so its layout box includes the glow
            // ring.
            Width = back.Width;
            Height = back.Height;

            // The back is added first, so the front is drawn on top of it.
            Children.Add(back);
            Children.Add(front);

            SnapsToDevicePixels = true;
        }

       
    }



    public class Marker : DisplayItem
    {
        public Marker(double radius, double glowRadius, SolidColorBrush FillBrush)
        {
            // glowRadius must be set before createShape, which uses it to size the back circle.
            this.glowRadius = glowRadius;


            createShape(radius, FillBrush); 
            Opacity = 0.7;
        }

        Shape circleFront;
        Shape circleBack;

        double glowRadius;

        /// <summary>
        /// The override only stores and returns position_.
        /// </summary>
        public override Point position
        {
            get
            {
                return position_;
            }
            set
            {
                position_ = value;
            }
        }

      

       
        public void createShape(double radius,SolidColorBrush FillBrush)
        {
            new Grid();
            circleFront = new Ellipse();
            circleBack = new Ellipse();

            circleFront.Width = radius;
            circleFront.Height = radius;
            circleFront.Fill = FillBrush;

            // The back circle is larger than the front by glowRadius and stays transparent until
            // glow() fills it.
            circleBack.Width = circleFront.Width + glowRadius;
            circleBack.Height = circleFront.Height + glowRadius;
            circleBack.Fill = GlobalConsts.TransparantBrush;

            // The item box is 5 larger than the front circle, whatever the glow size is.
            Width = circleFront.Width + 5;
            Height = circleFront.Height + 5;

            
            Children.Add(circleBack);
            Children.Add(circleFront);

        }

      
        public void glow()
        {
            BlurEffect blur = new BlurEffect();
            blur.Radius = glowRadius;
            blur.KernelType = KernelType.Gaussian;

            // The glow copies the front's brush to the back and blurs it by glowRadius; unglow()
            // undoes both.
            circleBack.Fill = circleFront.Fill;

            blur.KernelType = KernelType.Gaussian;
            circleBack.Effect = blur;
        }

        public void unglow()
        {
            circleBack.Effect = null;
            circleBack.Fill = GlobalConsts.TransparantBrush;


        }
    }

    public static class DisplayItemExtenstion
    {
        /// <summary>
        /// Returns a new collection, in list order, of the items whose hitTest accepts the point;
        /// it is empty if none match.
        /// </summary>
        public static ObservableCollection<DisplayItem> getItemsAtLocation(this ICollection<DisplayItem> list, Point p)
        {
            ObservableCollection<DisplayItem> items = new ObservableCollection<DisplayItem>();
            foreach (DisplayItem d in list)
            {
                if (d.hitTest(p.X, p.Y))
                    items.Add(d);
            }

            return items;
        }

        public static ObservableCollection<DisplayItem> getSelected(this ICollection<DisplayItem> list)
        {
            ObservableCollection<DisplayItem> items = new ObservableCollection<DisplayItem>();
            foreach (DisplayItem d in list)
            {
                if (d.IsSelected == true)
                    items.Add(d);
            }

            return items;
        }

        public static ObservableCollection<DisplayItem> getLastClicked(this ICollection<DisplayItem> list)
        {
            ObservableCollection<DisplayItem> items = new ObservableCollection<DisplayItem>();
            foreach (DisplayItem d in list)
            {
                if (d.isLastClicked == true)
                    items.Add(d);
            }

            return items;
        }

        /// <summary>
        /// Same filter as the point version, but uses the rectangle overload of hitTest.
        /// </summary>
        public static ICollection<DisplayItem> getInRect(this ICollection<DisplayItem> list, Rect r)
        {
            ObservableCollection<DisplayItem> items = new ObservableCollection<DisplayItem>();
            foreach (DisplayItem d in list)
            {
                if (d.hitTest(r))
                    items.Add(d);
            }

            return items;
        }

        public static void clearLastClick(this ICollection<DisplayItem> wholeList)
        {
            foreach (DisplayItem d in wholeList)
            {
                d.isLastClicked = false;
            }
        }

        public static void removeItems(this ICollection<DisplayItem> wholeList, ICollection<DisplayItem> todelete)
        {
            foreach (DisplayItem d in todelete)
            {
                wholeList.Remove(d);
            }
        }

        /// <summary>
        /// Walks backwards, so removing an entry does not shift entries not yet visited. Only items
        /// that are both selected and editable are removed.
        /// </summary>
        public static void removeSelectedItems(this IList<DisplayItem> wholeList)
        {
            for (int i = wholeList.Count-1; i >=0; i--)
            {
                DisplayItem eFE = wholeList[i];
                if (eFE.IsSelected && eFE.isEditable)
                    wholeList.Remove(eFE);
            }
        }
       
        /// <summary>
        /// Adds to the current selection without clearing it, but moves the last-clicked flag so
        /// that only the added items carry it.
        /// </summary>
        public static void addToSelection(this ICollection<DisplayItem> wholeList, ICollection<DisplayItem> added)
        {
            foreach (DisplayItem item in added)
            {
                if (!item.IsSelected)
                    item.IsSelected = true;
            }

            foreach (DisplayItem item in wholeList)
            {
                if (added.Contains(item))
                    item.isLastClicked = true;
                else
                    item.isLastClicked = false;
            }
        }

        /// <summary>
        /// Makes the selection exactly the added set and marks the same items as last clicked.
        /// </summary>
        public static void selectAndClearRest(this ICollection<DisplayItem> wholeList, ICollection<DisplayItem> added)
        {
            foreach (DisplayItem item in wholeList)
            {
                if (added.Contains(item))
                    item.IsSelected = true;
                else
                    item.IsSelected = false;
            }

            foreach (DisplayItem item in wholeList)
            {
                if (added.Contains(item))
                    item.isLastClicked = true;
                else
                    item.isLastClicked = false;
            }
        }

        /// <summary>
        /// Returns false for an empty collection.
        /// </summary>
        public static bool IsAnyAlreadySelected(this ICollection<DisplayItem> ItemsToselect)
        {

            foreach (DisplayItem item in ItemsToselect)
            {
                if (item.IsSelected)
                    return true;
            }
            return false;
        }

        /// <summary>
        /// Returns true for an empty collection, since no item fails the check.
        /// </summary>
        public static bool AreAllSelected(this ICollection<DisplayItem> ItemsToselect)
        {
            {

                foreach (DisplayItem item in ItemsToselect)
                {
                    if (!item.IsSelected)
                        return false;
                }
            }
            return true;
        }

        /// <summary>
        /// Clears both flags on every item in the list.
        /// </summary>
        public static void deHighLight(this ICollection<DisplayItem> list)
        {
            foreach (DisplayItem item in list)
            {
                item.IsSelected = false;
                item.isLastClicked = false;
            }
        }

    }

}
