using System.ComponentModel;
using System.Windows;
using System.Windows.Controls;

namespace ReturnGraph
{
    /// <summary>
    /// Both hit tests read Canvas.Left and Canvas.Top, not position. An item without them set (NaN)
    /// is never hit.
    /// </summary>
    public abstract class DisplayItem : Grid, INotifyPropertyChanged
    {
        protected Point position_;
        private bool isSelected_;
        private bool isLastClicked_;

        public virtual Point position
        {
            get
            {
                return position_;
            }
            set
            {
                position_ = value;
                OnPropertyChanged("position");
            }
        }
        public bool isLastClicked
        {
            get { return isLastClicked_; }
            set
            {
                isLastClicked_ = value;
                OnPropertyChanged("isLastClicked");
            }
        }
        public virtual bool IsSelected
        {
            get
            {
                return isSelected_;
            }
            set
            {
                isSelected_ = value;
                OnPropertyChanged("IsSelected");
            }
        }
        public bool isEditable { get; set; }

        //the isSelected aka color highlight is stored in the model object
        //rather than in a wrapping viewmodel, to avoid the memory overhead
        //of wrapping every item when working with a few thousand of them.

        //hitTest is here as it is one of the few places
        //that every program is going to have to use
        public bool hitTest(double xpix, double ypix)
        {
            double posx = Canvas.GetLeft(this);
            double posy = Canvas.GetTop(this);

            // Edges are exclusive, so a point exactly on the left or top edge misses. The rendered
            // size is used.
            if (xpix - posx < ActualWidth && xpix > posx && ypix - posy < ActualHeight && ypix > posy)
            {
                return true;
            }

            return false;
        }
        public bool hitTest(Rect r)
        {
            double posx = Canvas.GetLeft(this);
            double posy = Canvas.GetTop(this);

            // True only when the item lies strictly inside r. This uses the assigned Width and
            // Height; if they are unset (NaN), the result is always false.
            if (r.X < posx && r.Right > posx + Width && r.Y < posy && r.Bottom > posy + Height)
            {
                return true;
            }

            return false;
        }

        public event PropertyChangedEventHandler PropertyChanged;

        protected void OnPropertyChanged(string property)
        {
            if (PropertyChanged != null)
                PropertyChanged(this, new PropertyChangedEventArgs(property));
        }
    }

}
