/*
 * Button that, once loaded, fixes its Width and Height to its measured size rounded by
 * Crisp.roundToDpi and sets both template borders to a thickness of Crisp.dpiFactor.
 */
using System.Windows.Controls;
using System.Windows;
using GeneralHelpers;

namespace ControlsExtensions
{
    public class ButtonEx : Button
    {
        public ButtonEx()
        {
            DefaultStyleKey = typeof(ButtonEx);

            SnapsToDevicePixels = true;

            Loaded += new RoutedEventHandler(ButtonEx_Loaded);
        }

        private void ButtonEx_Loaded(object sender, RoutedEventArgs e)
        {
            // The template must contain Borders named BorderExternal and BorderInternal, or the
            // assignment below throws.
            Border bd1 = (Template.FindName("BorderExternal", this) as Border);
            Border bd2 = (Template.FindName("BorderInternal", this) as Border);

            Width = GeneralHelpers.Crisp.roundToDpi(ActualWidth);
            Height = GeneralHelpers.Crisp.roundToDpi(ActualHeight);

            bd1.BorderThickness = bd2.BorderThickness = new Thickness(GeneralHelpers.Crisp.dpiFactor);
        }
    }
}
