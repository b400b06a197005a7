/*
 * TextBox that, once loaded, rounds each side of its template Border named Bd with
 * Crisp.roundToDpi.
 */
using System.Windows.Controls;
using System.Windows;
using GeneralHelpers;

namespace ControlsExtensions
{
    public class TextBoxEx : TextBox
    {
        public TextBoxEx()
        {
            DefaultStyleKey = typeof(TextBoxEx);

            Loaded += new RoutedEventHandler(TextBoxEx_Loaded);
        }

        private void TextBoxEx_Loaded(object sender, RoutedEventArgs e)
        {
            Border bd = (Template.FindName("Bd", this) as Border);

            // Each side is rounded separately, so an uneven thickness from the style keeps its
            // shape; the template must contain Bd or this throws.
            bd.BorderThickness = new Thickness(
                GeneralHelpers.Crisp.roundToDpi(bd.BorderThickness.Left),
                GeneralHelpers.Crisp.roundToDpi(bd.BorderThickness.Top),
                GeneralHelpers.Crisp.roundToDpi(bd.BorderThickness.Right),
                GeneralHelpers.Crisp.roundToDpi(bd.BorderThickness.Bottom)
            );
        }
    }
}
