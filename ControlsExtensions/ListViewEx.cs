/*
 * ListView that loads a resource dictionary when constructed and, once loaded, applies its column
 * header style if the view is a GridView. It generates ListViewItemEx containers, which load the
 * same dictionary and apply their own item style when loaded. Clicking an item that is already
 * selected deselects it.
 */
using System;
using System.Windows.Controls;
using System.Windows;
using System.Windows.Input;
using System.Windows.Controls.Primitives;

namespace ControlsExtensions
{
    public class ListViewEx : System.Windows.Controls.ListView
    {
        private ResourceDictionary r;

        public ListViewEx() 
        {
            // Pack URI into this assembly; ListViewEx and each ListViewItemEx call the loader in
            // their constructors.
            r = GeneralHelpers.ResourceHelper.ResourceLoader("/ControlsExtensions;component/GridViewEx/ListViewExDictionary.xaml");
            Loaded += new RoutedEventHandler(ListViewEx_Loaded);
        }

        void ListViewEx_Loaded(object sender, System.Windows.RoutedEventArgs e)
        {
            GridView gridView = this.View as GridView;
            if (gridView != null)
            {
                gridView.ColumnHeaderContainerStyle = (Style)r["GridViewExColumnHeaderStyle"];
            }
        }

        protected override void OnTemplateChanged(ControlTemplate oldTemplate, ControlTemplate newTemplate)
        {
            base.OnTemplateChanged(oldTemplate, newTemplate);
        }

        protected override System.Windows.DependencyObject GetContainerForItemOverride()
        {
            return new ListViewItemEx();
        }
    }

    public class ListViewItemEx : System.Windows.Controls.ListViewItem
    {
        private ResourceDictionary r;

        public ListViewItemEx() 
        {
            r = GeneralHelpers.ResourceHelper.ResourceLoader("/ControlsExtensions;component/GridViewEx/ListViewExDictionary.xaml");
            Loaded += new RoutedEventHandler(ListViewItemEx_Loaded);
        }

        void ListViewItemEx_Loaded(object sender, System.Windows.RoutedEventArgs e)
        {
            // Set at load time, this replaces any style assigned earlier, such as one from
            // ItemContainerStyle.
            Style = (Style)r["ListViewItemEx"];
        }

        protected override void OnPropertyChanged(DependencyPropertyChangedEventArgs e)
        {
            base.OnPropertyChanged(e);
            // Writes every changed dependency property to the console.
            System.Console.WriteLine(e.Property);
        }

        protected override void OnMouseLeftButtonDown(MouseButtonEventArgs e)
        {
            // A click on a selected item only clears the selection and skips base handling, so the
            // click does not reselect it.
            if (IsSelected){
                IsSelected = false;
            }else{
            base.OnMouseLeftButtonDown(e);
        }
    }
}
}
