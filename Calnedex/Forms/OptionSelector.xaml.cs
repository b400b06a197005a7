/*
 * Shows the strategy items handed to it through items in ItemsList and turns a click on one of
 * them into a request to edit it. The click reads the item from the clicked element's Tag,
 * collapses the form and then raises SelectItemToEdit with that item.
 */
namespace Calnedex.Forms
{
    using System;
    using System.Collections.Generic;
    using System.Windows;

    public class SelectItemToEditArgs : EventArgs
    {
        public StrategyItem item;

        public SelectItemToEditArgs(StrategyItem item)
        {
            this.item = item;
        }
    }

    /// <summary>
    /// Lists the strategy items under the cursor; a click on one asks to edit it.
    /// </summary>
    public partial class OptionSelector : Form
    {
        public event EventHandler<SelectItemToEditArgs> SelectItemToEdit;

        private List<StrategyItem> items_;

        public List<StrategyItem> items
        {
            get { return items_; }
            set
            {
                // The list is bound only when this setter runs, so items added to the same List
                // later don't appear until items is set again.
                items_ = value;
                ItemsList.ItemsSource = items_;
            }
        }

        public OptionSelector()
        {
            this.InitializeComponent();
        }

        private void Item_Click(object sender, RoutedEventArgs e)
        {
            // The Tag must hold a StrategyItem, or this cast throws.
            StrategyItem item = (StrategyItem)((FrameworkElement)sender).Tag;
            Visibility = Visibility.Collapsed;
            if (SelectItemToEdit != null)
            {
                SelectItemToEdit(this, new SelectItemToEditArgs(item));
            }
        }
    }
}
