/*
 * Draws a crosshair cursor on a caller's Canvas: a horizontal line, a vertical line, a circle
 * marker and two value labels, all added as canvas children in the constructor. Setting
 * PhysicalRect stretches the lines across the plot area, and setting location moves the crossing
 * point and the circle. The label setters place text from the current line coordinates, so
 * location should be set before calling them.
 */
using System;
using System.Windows.Shapes;
using System.Windows.Media;
using System.Windows;
using System.Windows.Controls;

namespace ReturnGraph.DisplayComponents
{
    class Pointer : FrameworkElement
    {
        public static readonly DependencyProperty PhysicalRectProperty
            = DependencyProperty.Register("PhysicalRect", typeof(Rect), typeof(Pointer),
            new UIPropertyMetadata(new PropertyChangedCallback(OnPhysicalRectBehaviour)));
        /// <summary>
        /// Runs whenever PhysicalRect changes. For a rect from (0,0) to (800,600), the horizontal
        /// line spans x 0 to 800, the vertical line spans y 0 to 600, and the horizontal label's
        /// top goes to 580.
        /// </summary>
        private static void OnPhysicalRectBehaviour(object sender, DependencyPropertyChangedEventArgs e)
        {
            Pointer p = sender as Pointer;
            Rect r = (Rect)e.NewValue;
            p.hline.X1 = r.Left;
            p.hline.X2 = r.Right;
            p.vline.Y1 = r.Top;
            p.vline.Y2 = r.Bottom;
            Canvas.SetLeft(p.VtextBlock, 5);
            Canvas.SetTop(p.HtextBlock, r.Bottom - 20);
        }


        Point location_;
        Line hline, vline;
        Ellipse circule;
        TextBlock VtextBlock, HtextBlock;
        public Point location
        {
            get { return location_; }
            set
            {
                // Only the crossing coordinate of each line changes here, because PhysicalRect
                // sets their extents. The circle is offset by half its size so it stays centred:
                // at (100,50), its top-left is (95.5,45.5).
                location_ = value;
                hline.Y1 = hline.Y2 = value.Y;
                vline.X1 = vline.X2 = value.X;
                Canvas.SetTop(circule, value.Y - circule.Height / 2);
                Canvas.SetLeft(circule, value.X - circule.Width / 2);
            }
        }
        /// <summary>
        /// This setter applies the value to the five child shapes, not to the Pointer element
        /// itself.
        /// </summary>
        public Visibility Visibility
        {
            set
            {
                hline.Visibility = value;
                vline.Visibility = value;
                circule.Visibility = value;
                VtextBlock.Visibility = value;
                HtextBlock.Visibility = value;
            }
        }
        public Pointer(SolidColorBrush myBrush, Canvas canvas)
        {
            // Keeps the brush's RGB but sets alpha to 200 of 255. An opaque red (255,0,0) becomes
            // a partly transparent red for the lines and circle, while the vertical label keeps
            // the original brush.
            System.Windows.Media.Color transColor = new System.Windows.Media.Color();
            transColor.R = myBrush.Color.R;
            transColor.G = myBrush.Color.G;
            transColor.B = myBrush.Color.B;
            transColor.A = 200;
            System.Windows.Media.SolidColorBrush transBrush = new SolidColorBrush(transColor);
            hline = new Line();
            vline = new Line();
            hline.StrokeThickness = GeneralHelpers.Crisp.dpiFactor;
            circule = new Ellipse();
            VtextBlock = new TextBlock();
            HtextBlock = new TextBlock();
            VtextBlock.Background = HtextBlock.Background = new SolidColorBrush(System.Windows.Media.Color.FromArgb(200, 0, 0, 0));
            VtextBlock.Foreground = myBrush; HtextBlock.Foreground = new SolidColorBrush(System.Windows.Media.Colors.Yellow);
            circule.Width = 9; circule.Height = 9;
            // A large ZIndex keeps the cursor above canvas children that use lower ZIndex values.
            Panel.SetZIndex(circule, 99999);
            Panel.SetZIndex(hline, 99999);
            Panel.SetZIndex(vline, 99999);
            Panel.SetZIndex(VtextBlock, 99999);
            Panel.SetZIndex(HtextBlock, 99999);

            hline.Stroke = transBrush; vline.Stroke = transBrush; circule.Fill = transBrush;

            canvas.Children.Add(hline);
            canvas.Children.Add(vline);
            canvas.Children.Add(circule);
            canvas.Children.Add(VtextBlock);
            canvas.Children.Add(HtextBlock);

        }

        public void setVerticalText(double value, Boolean isTextAboveLine)
        {
            if (isTextAboveLine)
            {
                // The label is placed relative to the horizontal line's current Y, so location
                // must already be set.
                Canvas.SetTop(VtextBlock, hline.Y1 - 25);
            }
            else
            {
                Canvas.SetTop(VtextBlock, hline.Y1 + 5);
            }
            // Groups thousands and pads to at least two digits, so 1234.5 gives "1,235" and 5
            // gives "05". Separators come from the current culture.
            VtextBlock.Text = String.Format("{0:0,0}", value);
        }

        public void setHrizontalText(double value, Boolean isTextOnRight)
        {
            if (isTextOnRight)
            {
                Canvas.SetRight(HtextBlock, 2000);
                Canvas.SetLeft(HtextBlock, vline.X1 + 5);
            }
            else
            {
                Canvas.SetRight(HtextBlock, vline.X1);
                Canvas.SetLeft(HtextBlock, 0);
            }
            // Shows two decimal places, so 3.14159 gives "3.14".
            HtextBlock.Text = value.ToString("f2");
        }

    }
}
