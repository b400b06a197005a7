/*
 * Subclasses DataGrid: the constructor applies fixed colors, sizes and keyed styles from a
 * resource dictionary, and Loaded then finds named template parts and hooks up sizing. Whenever
 * the items change or the Grid around PART_Grid resizes, row 1 of PART_Grid gets a new height: the
 * space the item rows need, capped by the parent height minus the header height and GridExtra.
 * Loaded also sets the width of the Part_Rect rectangles inside thumbs, and it publishes the
 * instance through the This property.
 */
using System;
using System.Linq;
using System.Windows;
using System.Windows.Controls;
using System.Windows.Controls.Primitives;
using System.Windows.Media;
using System.Windows.Shapes;
using GeneralHelpers;
using System.ComponentModel;

namespace ControlsExtensions
{
    public class DataGridEx : DataGrid, INotifyPropertyChanged
    {
        public ScrollBar horizontalScrollBar;
        public ScrollViewer scrollViewer;
        public Grid PART_Grid;
        ScrollContentPresenter contentPresenter;
        Panel parentGrid;
        Canvas myCanvas;
        DGrid dGrid;
        /// <summary>
        /// Field initializers run before the constructor body, so this dictionary is loaded when
        /// the constructor reads its keyed styles.
        /// </summary>
        ResourceDictionary r = ResourceHelper.ResourceLoader("/ControlsExtensions;component/DataGridEx/DataGridDictionary.xaml");

        /// <summary>
        /// Lets bindings reach the control itself; it stays null until the end of Loaded.
        /// </summary>
        public static readonly DependencyProperty ThisProperty = DependencyProperty.Register("This", typeof(DataGridEx), typeof(DataGridEx));
        public DataGridEx This
        {
            get { return (DataGridEx)this.GetValue(ThisProperty); }
            set { this.SetValue(ThisProperty, value); }
        }

        /// <summary>
        /// Extra height taken from the parent's space when the row area is capped; defaults to 0.
        /// </summary>
        public static readonly DependencyProperty GridExtraProperty = DependencyProperty.Register("GridExtra", typeof(double), typeof(DataGridEx), new UIPropertyMetadata(0.0));
        public double GridExtra
        {
            get { return (double)this.GetValue(GridExtraProperty); }
            set { this.SetValue(GridExtraProperty, value); }
        }

        public DataGridEx()
        {
            this.Loaded += new RoutedEventHandler(DataGridEx_Loaded);
            
            VerticalGridLinesBrush = new SolidColorBrush(Colors.Red);
            HorizontalGridLinesBrush = VerticalGridLinesBrush;
            Foreground = new SolidColorBrush(Colors.Yellow);
            Background = new SolidColorBrush(Colors.Black);            
            FontSize = 10;
            this.HeadersVisibility = DataGridHeadersVisibility.Column;
            BorderBrush = new SolidColorBrush(Color.FromArgb(255, 153, 102, 0));
            SelectionUnit = DataGridSelectionUnit.FullRow;
            this.SnapsToDevicePixels = true;
            GridLinesVisibility = DataGridGridLinesVisibility.None;

            ColumnHeaderHeight = Crisp.roundToDpi(18);
            RowHeight = Crisp.roundToDpi(20);
            this.HeadersVisibility = DataGridHeadersVisibility.Column;
            this.RowHeaderStyle = (Style)(r["myDataGridRowHeader"]);
            this.ColumnHeaderStyle = (Style)(r["myDataGridColumnHeader"]);
            this.RowStyle = (Style)(r["myDataGridRowStyle"]);
            this.CellStyle = (Style)(r["myDataGridCell"]);
            this.Style = (Style)(r["myDataGridStyle"]);
        }

        void DataGridEx_Loaded(object sender, RoutedEventArgs e)
        {
            // Template parts only exist once the template is applied, hence this lookup in Loaded;
            // without DG_ScrollViewer, parentGrid stays null and height updates do nothing.
            scrollViewer = this.Template.FindName("DG_ScrollViewer", this) as ScrollViewer;
            if (scrollViewer != null)
            {

                horizontalScrollBar = scrollViewer.Template.FindName("PART_HorizontalScrollBar", scrollViewer) as ScrollBar;
                PART_Grid = scrollViewer.Template.FindName("PART_Grid", scrollViewer) as Grid;
                contentPresenter = scrollViewer.Template.FindName("PART_ScrollContentPresenter", scrollViewer) as ScrollContentPresenter;
                // The nearest Grid ancestor of PART_Grid; its SizeChanged drives resizing.
                parentGrid = VisualTreeHelper2.GetVisualParent<Grid>(PART_Grid);
                parentGrid.SizeChanged += new SizeChangedEventHandler(parentGrid_SizeChanged);
            }
            var thumbs = VisualTreeHelper2.GetVisualChildren<Thumb>(this);
            foreach (var t in thumbs)
            {
                // Thumbs whose template has no Part_Rect are left unchanged.
                var rect = t.Template.FindName("Part_Rect", t) as Rectangle;
                if (rect != null)
                {
                    rect.Width = Crisp.dpiFactor;
                }
            }
            // Assigned last, so anything bound to This sees the template parts already resolved.
            This = this;
        }
        protected override void OnItemsChanged(System.Collections.Specialized.NotifyCollectionChangedEventArgs e)
        {
            base.OnItemsChanged(e);
            // Calls that come before Loaded find parentGrid null and change nothing until a later
            // item change or resize.
            updateDataGridHeight();
        }
        void parentGrid_SizeChanged(object sender, SizeChangedEventArgs e)
        {
            updateDataGridHeight();
        }
        void updateDataGridHeight()
        {
            if (parentGrid != null)
            {
                // With a RowHeight of 20 and 5 items, the rows need 100, and a parent 300 high
                // leaves 300 - 18 - 0 = 282, so the height is 100; with 20 items the rows need 400
                // and the height is capped at 282.
                double gridHeight = Math.Min(RowHeight * this.Items.Count, parentGrid.ActualHeight - ColumnHeaderHeight - GridExtra);
                // The parent can be smaller than the header plus GridExtra; GridLength does not
                // accept negative values.
                if (gridHeight < 0)
                {
                    gridHeight = 0;
                }
                // Needs PART_Grid to have at least two row definitions.
                PART_Grid.RowDefinitions[1].Height = new GridLength(Crisp.roundToDpi(gridHeight));
            }
        }

        void scrollViewer_ScrollChanged(object sender, ScrollChangedEventArgs e)
        {
            // Writes back the horizontal offset after passing it through Crisp.roundToDpi.
            ScrollViewer scrollViewer = sender as ScrollViewer;
            double horizontalOffset = scrollViewer.HorizontalOffset;
            scrollViewer.ScrollToHorizontalOffset(Crisp.roundToDpi(horizontalOffset));
        }

        void scrollBar_Scroll(object sender, ScrollEventArgs e)
        {
            var sb = sender as ScrollBar;
            ScrollBar.ScrollToHorizontalOffsetCommand.CanExecute(10, sb);
        }

        void sv_ScrollChanged(object sender, ScrollChangedEventArgs e)
        {
            // Applies the same rounding to both the vertical and horizontal offsets.
            var sv = sender as ScrollViewer;
            double verticalOffset = sv.VerticalOffset;
            double horizontalOffset = sv.HorizontalOffset;
            sv.ScrollToVerticalOffset(Crisp.roundToDpi(verticalOffset));
            sv.ScrollToHorizontalOffset(Crisp.roundToDpi(horizontalOffset));
        }
        #region INotifyPropertyChanged Members

        public event PropertyChangedEventHandler PropertyChanged;

        private void OnPropertyChanged(string property)
        {
            // Skips raising the event when nothing has subscribed.
            if (PropertyChanged != null)
            {
                PropertyChanged(this, new PropertyChangedEventArgs(property));
            }
        }
        #endregion
    }
}
