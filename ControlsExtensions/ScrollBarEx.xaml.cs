/*
 * ScrollBar that, once loaded, sets ViewportSize to 100 times Crisp.dpiFactor; its ValueChanged
 * handler does nothing.
 */
using System.Windows;
using System.Windows.Controls;
using System.Windows.Controls.Primitives;
using GeneralHelpers;

namespace ControlsExtensions
{
    class ScrollBarEx : ScrollBar
    {
        public ScrollBarEx()
        {
            ValueChanged += new RoutedPropertyChangedEventHandler<double>(ScrollBarEx_ValueChanged);
            Loaded += new RoutedEventHandler(ScrollBarEx_Loaded);
        }

        void ScrollBarEx_Loaded(object sender, RoutedEventArgs e)
        {
            // Runs at Loaded, so it overrides any ViewportSize given in markup or a style.
            ViewportSize = GeneralHelpers.Crisp.dpiFactor * 100;
        }

        void ScrollBarEx_ValueChanged(object sender, RoutedPropertyChangedEventArgs<double> e)
        {
        }
    }
}
