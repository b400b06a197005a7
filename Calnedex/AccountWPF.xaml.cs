/*
 * Two one-way value converters for XAML bindings: one turns an integer size into a red or black
 * brush, the other turns a GreekType into an image file name.
 */
using System;
using System.Windows;
using System.Windows.Controls;
using System.Windows.Data;
using System.Windows.Media;

using System.Windows.Threading;

using ControlsExtensions;
using FinanceMath;
using FinanceMath.OptionsPosition;
using NetQuotes;
using GeneralHelpers.windows;
using NetFinanceData.Servers;

namespace Calnedex
{
    #region Converters
    /// <summary>
    /// red brush for a non positive size
    /// </summary>
    public class ConvertNegativePosToSign : IValueConverter
    {
        public object Convert(object value, Type targetType, object parameter, System.Globalization.CultureInfo culture)
        {
            // The value is unboxed directly, so a bound value that is not an Int32 throws here.
            Int32 size = (Int32)value;
            // Zero and negatives give red, e.g. 0 or -2 give Red and 1 gives Black.
            if (size < 1)
            {
                return System.Windows.Media.Brushes.Red;
            }

            return System.Windows.Media.Brushes.Black;
        }

        public object ConvertBack(object value, Type targetType, object parameter, System.Globalization.CultureInfo culture)
        {
            // The binding is one-way, so nothing is converted back.
            return null;
        }
    }

    public class ConvertTypeToImage : IValueConverter
    {
        public object Convert(object value, Type targetType, object parameter, System.Globalization.CultureInfo culture)
        {
            GreekType type = (GreekType)value;

            if (type == GreekType.Call)
            {
                return "call.png";
            }
            else if (type == GreekType.Stock)
            {
                return "stock.png";
            }
            else if (type == GreekType.Put)
            {
                return "put.png";
            }
            // Any GreekType other than Call, Stock or Put yields null, so no image is shown.
            return null;
        }

        public object ConvertBack(object value, Type targetType, object parameter, System.Globalization.CultureInfo culture)
        {
            return null;
        }
    }
    #endregion Converters
}
