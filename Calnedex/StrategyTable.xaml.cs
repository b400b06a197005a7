/*
 * Shows a strategy's legs and totals by binding to StrategyItems, and has no logic of its own.
 */
using System.Windows;
using System.Windows.Controls;

namespace Calnedex
{
    /// <summary>
    /// The strategy's legs, a row each, and the strategy's totals.
    /// </summary>
    public partial class StrategyTable : UserControl
    {
        /// <summary>
        /// As a dependency property, StrategyItems can be bound from a parent's XAML, and the
        /// table's own XAML can bind to it.
        /// </summary>
        public static readonly DependencyProperty StrategyItemsProperty =
            DependencyProperty.Register("StrategyItems", typeof(StrategyItemsCollection), typeof(StrategyTable));

        public StrategyItemsCollection StrategyItems
        {
            get { return (StrategyItemsCollection)GetValue(StrategyItemsProperty); }
            set { SetValue(StrategyItemsProperty, value); }
        }

        public StrategyTable()
        {
            InitializeComponent();
        }
    }
}
