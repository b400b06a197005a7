/*
 * Event handlers for DataGrid cells and rows, kept in the code-behind of a resource dictionary.
 * Loaded cells get their grid-line and outer borders sized from Crisp.dpiFactor. A left click on a
 * writable cell that is not being edited focuses it and, outside full-row selection, selects it.
 * FindVisualParent walks up the visual tree to reach the enclosing row or grid.
 */
using System;
using System.Windows;
using System.Windows.Media;
using System.Windows.Controls;
using System.Windows.Controls.Primitives;
using System.Collections.ObjectModel;
using System.Windows.Input;
using GeneralHelpers;

namespace ControlsExtensions
{
    public partial class DataGridExDirectory : ResourceDictionary
	{
		private System.Windows.Controls.DataGrid dg;
		/// <summary>
		/// Static, so the canvas given to setGridLinesCanvas is shared by all dictionary instances.
		/// </summary>
		private static System.Windows.Controls.Canvas gridLinesCanvas;

		Collection<DataGridCell> cells = new Collection<DataGridCell>();

		public static void setGridLinesCanvas(Canvas gridLinesCanvas_)
		{
			gridLinesCanvas = gridLinesCanvas_;
		}

		void On_PART_HorizontalScrollBar_ValueChange(object sender, RoutedEventArgs e)
		{
		}

		void DataGridCell_Loaded(object sender, RoutedEventArgs e)
		{
            DataGridCell dgc = sender as DataGridCell;
            // Only the right and bottom edges get thickness, so neighbouring cells draw each
            // shared line once.
            Border border = (Border)dgc.Template.FindName("GridLinesBorder", dgc);
			border.BorderThickness = new Thickness(0d, 0d, GeneralHelpers.Crisp.dpiFactor, GeneralHelpers.Crisp.dpiFactor);

            Border border1 = (Border)dgc.Template.FindName("DataGridCellBorder", dgc);
			border1.BorderThickness = new Thickness(GeneralHelpers.Crisp.dpiFactor);
		}

		void DataGridRow_Loaded(object sender, RoutedEventArgs e)
		{
		}

        void DataGridCell_PreviewMouseLeftButtonDown(object sender, MouseButtonEventArgs e)
        {
            DataGridCell cell = sender as DataGridCell;
            DependencyObject depo = cell;
            depo = VisualTreeHelper.GetChild(depo, 0);
            DataGridRow row = FindVisualParent<DataGridRow>(cell);
            // Editing or read-only cells are left to default click handling.
            if (cell != null && !cell.IsEditing && !cell.IsReadOnly )
            {
                if (!cell.IsFocused)
                {
                    cell.Focus();
                }
                DataGrid dataGrid = FindVisualParent<DataGrid>(cell);
                if (dataGrid != null)
                {
                    if (dataGrid.SelectionUnit == DataGridSelectionUnit.FullRow)
                    {
                        row = FindVisualParent<DataGridRow>(cell);
                    }
                    else
                    {
                        // In cell or mixed selection units, an unselected cell is selected on the
                        // first click; an already selected cell falls through unchanged.
                        if (!cell.IsSelected)
                        {
                            cell.IsSelected = true;    
                            return;
                        }
                    }
                }
            }
        }

        private static T FindVisualParent<T>(UIElement element) where T : UIElement
        {
            UIElement current = element;
            while (current != null)
            {
                // The starting element is checked first, and null is returned once the root is
                // passed without a match.
                T found = current as T;
                if (found != null)
                {
                    return found;
                }
                current = VisualTreeHelper.GetParent(current) as UIElement;
            }
            return null;
        }
	}
}
