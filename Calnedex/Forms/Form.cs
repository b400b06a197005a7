namespace Calnedex.Forms
{
    using System.Windows;
    using System.Windows.Controls;
    using System.Windows.Input;
    using System.Windows.Media;

    /// <summary>
    /// A small form floating on OptionViewPage's overlay canvas. It hides when the mouse leaves
    /// it, except right after it opens (justOpened) until the mouse has entered it once, and a
    /// press on its header drags it.
    /// </summary>
    public class Form : UserControl
    {
        public bool justOpened;

        private bool dragging;
        private Point dragOffset;

        /// <summary>
        /// The form's top left corner on the canvas.
        /// </summary>
        public Point formCanvasLocation
        {
            get { return new Point(Canvas.GetLeft(this), Canvas.GetTop(this)); }
            set
            {
                Canvas.SetLeft(this, value.X);
                Canvas.SetTop(this, value.Y);
            }
        }

        public Form()
        {
            Background = Brushes.Black;
            Foreground = Brushes.Yellow;
            BorderBrush = new SolidColorBrush(Color.FromArgb(255, 153, 102, 0));
            BorderThickness = new Thickness(1);
            MouseEnter += (s, e) => justOpened = false;
            MouseLeave += (s, e) =>
            {
                if (!justOpened && !dragging)
                {
                    Visibility = Visibility.Collapsed;
                }
            };
            PreviewMouseLeftButtonDown += Form_PreviewMouseLeftButtonDown;
            MouseMove += Form_MouseMove;
            MouseLeftButtonUp += Form_MouseLeftButtonUp;
        }

        /// <summary>
        /// True while the mouse is over the form's header, the element named myHeader.
        /// </summary>
        public virtual bool IsMouseOverHeader()
        {
            FrameworkElement header = FindName("myHeader") as FrameworkElement;
            return header != null && header.IsMouseOver;
        }

        private void Form_PreviewMouseLeftButtonDown(object sender, MouseButtonEventArgs e)
        {
            if (IsMouseOverHeader())
            {
                dragging = true;
                dragOffset = e.GetPosition(this);
                CaptureMouse();
                e.Handled = true;
            }
        }

        private void Form_MouseMove(object sender, MouseEventArgs e)
        {
            if (dragging)
            {
                Point p = e.GetPosition((IInputElement)Parent);
                formCanvasLocation = new Point(p.X - dragOffset.X, p.Y - dragOffset.Y);
            }
        }

        private void Form_MouseLeftButtonUp(object sender, MouseButtonEventArgs e)
        {
            if (dragging)
            {
                dragging = false;
                ReleaseMouseCapture();
            }
        }
    }

    /// <summary>
    /// An expiry in OptionEditor's list: the date and its days to expiry.
    /// </summary>
    public class DatesItems : SelectNotify
    {
        public System.Collections.Generic.KeyValuePair<System.DateTime, int> date { get; set; }
    }

    /// <summary>
    /// An amount in OptionEditor's list.
    /// </summary>
    public class AmountItems : SelectNotify
    {
        public int amount { get; set; }
    }
}
