/*
 * Draws the background grid of a chart axis on its own canvas. A fixed pool of line shapes is
 * built once in the constructor and reused on every redraw. update(Rect) stores the grid length
 * from the plot size and then calls update(), which places one line per entry in axis.ticks. An X
 * axis gets vertical lines across the full height. A Y axis gets horizontal lines plus a separate
 * zero line. Lines left over from an earlier, longer tick list are hidden.
 */
using System.Collections.Generic;
using System.Windows;
using System.Windows.Shapes;
using System.Windows.Media;
using System.Windows.Controls;
namespace ReturnGraph.DisplayComponents
{
    public class ViewGrid : UserControl
    {
        /// <summary>
        /// Attached property whose change callback triggers a redraw; update() itself reads
        /// axis.ticks, not the value stored here.
        /// </summary>
        public static readonly DependencyProperty TicksProperty = DependencyProperty.RegisterAttached(
            "Ticks", typeof(List<Tick>), typeof(ViewGrid),
            new UIPropertyMetadata(new List<Tick>(), OnTicksBehaviour));

        public static List<Tick> GetTicks(DependencyObject obj)
        {
            return (List<Tick>)obj.GetValue(TicksProperty);
        }

        public static void SetTicks(DependencyObject obj, List<Tick> value)
        {
            obj.SetValue(TicksProperty, value);
        }

        private static void OnTicksBehaviour(object sender, DependencyPropertyChangedEventArgs e)
        {
            // The callback is static, so the instance comes from sender; on any other element type
            // nothing happens.
            ViewGrid viewGrid = sender as ViewGrid;
            if (viewGrid != null)
               viewGrid.update();
        }


        protected const int MAX_TICKS = 100;

        /// <summary>
        /// Pool of grid lines created once in the constructor and shown or hidden per redraw
        /// instead of being recreated.
        /// </summary>
        Line[] gridLines;
        Line zeroLine;

        Axis axis;
        /// <summary>
        /// Span of each grid line, set by update(Rect); it stays 0 until that overload has run
        /// once.
        /// </summary>
        double gridLength;

        Canvas innerCanvas;

        public ViewGrid(Axis axis,Brush gridBrush)
        {
            this.axis = axis;

            innerCanvas = new Canvas();
            this.Content = innerCanvas;

            zeroLine = new Line();
            zeroLine.Stroke = new SolidColorBrush(Colors.White);
            zeroLine.StrokeThickness = GeneralHelpers.Crisp.dpiFactor;
            zeroLine.Visibility = Visibility.Visible;
            // A very high Z index keeps the zero line drawn above the grid lines that share the
            // canvas.
            Panel.SetZIndex(zeroLine, 9999);
            innerCanvas.Children.Add(zeroLine);


            gridLines = new Line[MAX_TICKS];
            for (int i = 0; i < MAX_TICKS;i++ )
            {
                gridLines[i] = new Line();
                gridLines[i].Stroke = gridBrush;
                gridLines[i].StrokeThickness = 1 * GeneralHelpers.Crisp.dpiFactor;
                // Lines start hidden, so only those placed by update() for a tick become visible.
                gridLines[i].Visibility = Visibility.Hidden;

                innerCanvas.Children.Add(gridLines[i]);
            }
        }

        public void update(Rect r)
        {
            if (axis is XAxis)
            {
                // Vertical grid lines span the plot height; for example a height of 201 gives
                // lines from y 0 to 200.
                gridLength = r.Height - 1;
            }
            else if(axis is YAxis)
            {
                gridLength = r.Width - 1;
            }
            update();
        }

        public void update()
        {
            if (axis.ticks == null)
                return;

            //XAxises backgrounds are ticks per grid.
            if (axis is XAxis)
            {
                for (int i = 0; i < axis.ticks.Count; i++)
                {
                    // The half-pixel offset puts a one-pixel stroke on a pixel centre instead of
                    // across two pixels.
                    double xpos = axis.ticks[i].pixPosition + 0.5;
                    gridLines[i].X1 = xpos;
                    gridLines[i].X2 = xpos;
                    gridLines[i].Y1 = 0;
                    gridLines[i].Y2 = gridLength;

                    gridLines[i].Visibility = Visibility.Visible;
                }
            }
            //YAxises backgrounds are lines per grid.
            else if (axis is YAxis)
            {
                
                // The fallback is the scale's conversion of 0; it is replaced below if a tick sits
                // exactly on zero.
                double zeroPoint = axis.scale.convertValToPixel(0);

                for (int i = 0; i < axis.ticks.Count; i++)
                {
                    double ypos = axis.ticks[i].pixPosition + 0.5;
                    if (axis.ticks[i].value == 0)
                    {
                        zeroPoint = ypos;
                        // A tick at value 0 gets no grid line, because the zero line is drawn at
                        // that position instead.
                        gridLines[i].Visibility = System.Windows.Visibility.Hidden;
                        
                    }
                    else
                    {
                        gridLines[i].X1 = gridLength;
                        gridLines[i].X2 = 0;
                        gridLines[i].Y1 = ypos;
                        gridLines[i].Y2 = ypos;
                        gridLines[i].Visibility = Visibility.Visible;
                        
                    }
                }
                // The zero line shows only when the range strictly spans zero. With valueMin -5
                // and valueMax 5 it is drawn. With valueMin 0 it is hidden, and a tick at 0 then
                // has no line at all.
                if (axis.scale.valueMin < 0 && axis.scale.valueMax > 0)
                {
                    zeroLine.X1 = 0;
                    zeroLine.X2 = gridLength;
                    zeroLine.Y1 = zeroPoint;
                    zeroLine.Y2 = zeroPoint;
                    zeroLine.Visibility = Visibility.Visible;
                   
                }
                else
                {
                    zeroLine.Visibility = Visibility.Hidden;

                }
                


            }
            // Hides lines left visible by an earlier call that had more ticks.
            for (int i = axis.ticks.Count; i < gridLines.Length; i++)
                gridLines[i].Visibility = Visibility.Hidden;
        }
    }
}
