/*
 * Overlays red grid lines on a DataGridEx from inside a UserControl that draws onto myCanvas.
 * Assigning the dataGrid property hooks the grid's LayoutUpdated event and binds the grid's
 * ColumnWidth two-way to this control's dataGridColumnWidth. Each layout pass rounds the column
 * widths, moves the control below the column header, and grows the namespace-level DGridCollection
 * lists to one line per column and item. It then places the lines at column right edges and row
 * bottoms and pushes the overall size, which the collections forward only when it changes. The
 * line classes here behave as the ones nested in ControlsExtensions.DGrid.
 */
using System;
using System.Collections.Generic;
using System.Linq;
using System.Windows;
using System.Windows.Controls;
using System.Windows.Documents;
using System.Windows.Ink;
using System.Windows.Media;
using System.Windows.Shapes;
using System.Windows.Data;

namespace ControlsExtensions.Test
{
    public partial class DGrid : UserControl
    {
        DataGridLength dataGridColumnWidth_;
        public DataGridLength dataGridColumnWidth
        {
            get { return dataGridColumnWidth_; }
            set { dataGridColumnWidth_ = value; }
        }
        DataGridEx dataGrid_;
        public DGridCollection DGridColumns { get; set; }
        public DGridCollection DGridRows { get; set; }

        public DataGridEx dataGrid
        {
            get { return dataGrid_; }
            set
            {
                // The field is stored first so the null check and the wiring below see the new
                // grid. A null assignment stores null and wires nothing.
                dataGrid_ = value;
                // rebuild DataGrid grid
                if (dataGrid != null)
                {
                    dataGrid.LayoutUpdated += new EventHandler(dataGrid_LayoutUpdated);
                    // The binding's source is this control's dataGridColumnWidth. The grid's
                    // default column width follows it and writes changes back to it.
                    Binding b = new Binding("dataGridColumnWidth");
                    b.Source = this;
                    b.Mode = BindingMode.TwoWay;
                    dataGrid.SetBinding(DataGrid.ColumnWidthProperty, b);
                }
            }
        }

        #region 

        /// <summary>
        /// Adds the displayed width of every column, whatever their display order.
        /// </summary>
        public double totalWidth
        {
            get
            {
                double width = 0;
                for (int i = 0; i < dataGrid.Columns.Count; i++)
                {
                    var column = dataGrid.Columns[i];
                    width += column.Width.DisplayValue;
                }
                return width;
            }
        }
        public double totalHeight
        {
            // No stroke thickness is subtracted here: 3 items at RowHeight 20 give exactly 60,
            // while each row line sits d above its row's bottom.
            get { return dataGrid.Items.Count * dataGrid.RowHeight; }
        }

        double headerHeight;

        #endregion
        /// <summary>
        /// Every line this control adds shares this opaque red brush.
        /// </summary>
        SolidColorBrush gridBrush = new SolidColorBrush(Color.FromArgb(255, 255, 30, 30));

        public DGrid()
        {
            InitializeComponent();

            // The Crisp settings are applied to the whole control rather than to the canvas alone.
            GeneralHelpers.Crisp.setElementCrisp(this);
            DGridColumns = new DGridCollection();
            DGridRows = new DGridCollection();
        }

        private void dataGrid_LayoutUpdated(object sender, EventArgs e)
        {
            for (int i=0; i<dataGrid.Columns.Count; i++)
            {
                var column = dataGrid.Columns[i];
                // Rounds each column to a fixed width on device-pixel steps so the lines placed on
                // column edges stay sharp.
                column.Width = new DataGridLength(GeneralHelpers.Crisp.roundToDpi(column.Width.DisplayValue));
            }
            // re-adjust height 
            if (dataGrid.ColumnHeaderHeight != headerHeight)
            {
                // headerHeight starts at 0 and ColumnHeaderHeight defaults to NaN, so the first
                // pass stores NaN. Since NaN never equals itself, this branch then runs on every
                // pass, but the margin is set only for a real number.
                headerHeight = dataGrid.ColumnHeaderHeight;
                // A header 24 high gives a top margin of 22, and the left margin of -3 shifts the
                // control 3 units left.
                if (!Double.IsNaN(headerHeight))
                    this.Margin = new Thickness(-3, headerHeight - 2, 0, 0);
            }

            // This must come first, because the loops below index the collections by column and
            // item number.
            adjustRowColNumber(dataGrid.Columns.Count, dataGrid.Items.Count);
            double[] columnsLocations = getDataGridColumnsLocations();
            for (int col = 0; col < columnsLocations.Length; col++)
                DGridColumns[col].Column.position = columnsLocations[col];

            // Row lines sit one stroke thickness above each row's bottom: RowHeight 20 gives 20 -
            // d, 40 - d, and so on.
            for (int row = 0; row < dataGrid.Items.Count; row++)
                DGridRows[row].Row.position = dataGrid.RowHeight * (row + 1) - GeneralHelpers.Crisp.dpiFactor;

            // Both totals are assigned on every pass, but the lines change only when a total
            // differs from the last value pushed.
            DGridColumns.totalHeight = totalHeight;
            DGridRows.totalWidth = totalWidth;
        }


        /// <summary>
        /// The lists only grow. Lines beyond the current column or item count are hidden and kept
        /// for reuse.
        /// </summary>
        private void adjustRowColNumber(int ColCount, int RowCount)
        {
            // adjust columns
            for (int cCount = DGridColumns.Count; cCount < ColCount; cCount++)
                DGridColumns.addToCollection(new DGridColumn(), myCanvas, gridBrush);
            DGridColumns.showFirstGridLines(ColCount);

            // adjust rows
            for (int rCount = DGridRows.Count; rCount < RowCount; rCount++)
                DGridRows.addToCollection(new DGridRow(), myCanvas, gridBrush);
            DGridRows.showFirstGridLines(RowCount);
        }

        // return an array containing locations of delimeters


        double[] getDataGridColumnsLocations()
        {
            // Widths are indexed by DisplayIndex, so the edges come out in on-screen order even
            // after columns are reordered.
            double[] colWidths = new double[dataGrid.Columns.Count];

            for (int i=0; i<dataGrid.Columns.Count; i++)
            {
                DataGridColumn c = dataGrid.Columns[i];
                colWidths[c.DisplayIndex] = c.Width.DisplayValue;
            }

            double[] positions = new double[dataGrid.Columns.Count];
            double wd = 0;
            // Accumulates right edges: display widths 50, 30 and 40 give 50, 80 and 120.
            for (int i = 0; i < dataGrid.Columns.Count; i++)
            {
                wd += colWidths[i];
                positions[i] = wd;
            }
            return positions;
        }
    }
    #region Grid Lines

    /// <summary>
    /// Base for one WPF Line on the canvas; the subclasses map position and length onto its
    /// coordinates.
    /// </summary>
    public abstract class GridLine
    {
        public double width;
        public double height;

        public GridLine()
        {
            this.line = new Line();
        }
        /// <summary>
        /// A type test that is non-null only for a DGridRow; Column likewise for a DGridColumn,
        /// which is how addToCollection picks a total.
        /// </summary>
        public DGridRow Row
        {
            get { return this as DGridRow; }
        }

        public DGridColumn Column
        {
            get { return this as DGridColumn; }
        }
        public Line line { get; set; }
        public GridLine addLineToCanvas(Canvas myCanvas, SolidColorBrush gridBrush)
        {
            line.Stroke = gridBrush;
            line.StrokeThickness = GeneralHelpers.Crisp.dpiFactor;
            myCanvas.Children.Add(line);
            return this;
        }
    }
    /// <summary>
    /// Vertical line from Y 0 to totalHeight at X equal to the position, since Y2 keeps its default
    /// 0.
    /// </summary>
    public class DGridColumn : GridLine
    {
        public double totalHeight
        {
            get { return 0; }
            set
            {
                line.Y1 = value;
            }
        }
        public double position
        {
            get { return line.X1; }
            set
            {
                line.X1 = line.X2 = value;
            }
        }
    }
    /// <summary>
    /// Horizontal line from X 0 to totalWidth at Y equal to the position, since X1 keeps its
    /// default 0.
    /// </summary>
    public class DGridRow : GridLine
    {
        public double totalWidth
        {
            get { return 0; }
            set
            {
                line.X2 = value;
            }
        }
        public double position
        {
            get { return line.Y1; }
            set
            {
                line.Y1 = line.Y2 = value;
            }
        }
    }

    /// <summary>
    /// Meant to hold one kind of line only: the totalHeight setter casts each element to
    /// DGridColumn and the totalWidth setter to DGridRow.
    /// </summary>
    public class DGridCollection : List<GridLine>
    {
        #region totalHeight

        double totalHeight_;
        public double totalHeight
        {
            get { return totalHeight_; }
            set
            {
                totalHeight_ = value;
                // With totalHeightPrv starting at 0, a first total of 0 pushes nothing, leaving
                // the lines at their default Y1.
                if (totalHeight_ != totalHeightPrv)
                {
                    foreach (DGridColumn t in this) t.totalHeight = totalHeight_;
                    totalHeightPrv = totalHeight_;
                }
            }
        }
        double totalHeightPrv;
        #endregion

        #region totalWidth

        double totalWidth_;
        public double totalWidth
        {
            get { return totalWidth_; }
            set
            {
                totalWidth_ = value;
                if (totalWidth_ != totalWidthPrv)
                {
                    foreach (DGridRow t in this) t.totalWidth = totalWidth_;
                    totalWidthPrv = totalWidth_;
                }
            }
        }
        double totalWidthPrv;
        #endregion

        /// <summary>
        /// Reads X1 from each element in list order, which applies to a collection of column lines.
        /// </summary>
        public double[] positions
        {
            get
            {
                double[] p = new double[Count];
                int i = 0;
                foreach (DGridColumn t in this) p[i++] = t.line.X1;
                return p;
            }
        }

        /// <summary>
        /// True whenever the line count and the grid's item count differ, hidden surplus lines
        /// included.
        /// </summary>
        public bool DidRowCountChange(DataGrid dg)
        {
            return !(Count == dg.Items.Count);
        }

        #region Populating Collection

        public void addToCollection(GridLine gridLine, Canvas myCanvas, SolidColorBrush gridBrush)
        {
            gridLine.addLineToCanvas(myCanvas, gridBrush);
            // A new line takes the total already pushed to the others, which is pushed again only
            // when it changes.
            if (gridLine.Row != null) gridLine.Row.totalWidth = totalWidth_;
            else gridLine.Column.totalHeight = totalHeight_;
            this.Add(gridLine);
        }

        public void showFirstGridLines(int n)
        {
            for (int i = n; i < Count; i++)
                this[i].line.Visibility = Visibility.Hidden;
            for (int i = 0; i < n; i++)
                this[i].line.Visibility = Visibility.Visible;
        }
        #endregion
    }

    #endregion
}
