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
    /// <summary>
    /// Interaction logic for OptionViewPage.xaml
    /// </summary>
    public partial class OptionViewPage : UserControl
    {
        #region server
        public Server server
        {
            get { return (Server)GetValue(serverProperty); }
            set { SetValue(serverProperty, value); }
        }

        // Using a DependencyProperty as the backing store for server.  This enables animation, styling, binding, etc...
        public static readonly DependencyProperty serverProperty =    DependencyProperty.Register("server", typeof(Server), typeof(OptionViewPage), new UIPropertyMetadata(null, (d, e) => OnServerChanged(d, e)));

        /// <summary>
        /// when server changes we need to unhook locally cached positions
        /// </summary>
        /// <param name="d"></param>
        /// <param name="e"></param>
        private static void OnServerChanged(DependencyObject d, DependencyPropertyChangedEventArgs e)
        {
            OptionViewPage myOptionViewPage = (OptionViewPage)d;
            myOptionViewPage.display.cleanStrategyCache();
        }
        #endregion server



        #region strategy Item implrmentation
        public StrategyItemsCollection strategyItems
        {
            get { return (StrategyItemsCollection)GetValue(strategyItemsProperty); }
            set { SetValue(strategyItemsProperty, value); }
        }

        // Using a DependencyProperty as the backing store for strategyItems.  This enables animation, styling, binding, etc...
        public static readonly DependencyProperty strategyItemsProperty = DependencyProperty.Register("strategyItems", typeof(StrategyItemsCollection), typeof(OptionViewPage), new UIPropertyMetadata(null, (d, e) => onStrategyItemsChanged(d, e)));
        #endregion strategy Item implrmentation

    }

    #region Converters
    /// <summary>
    /// red brush for a non positive size
    /// </summary>
    public class ConvertNegativePosToSign : IValueConverter
    {
        public object Convert(object value, Type targetType, object parameter, System.Globalization.CultureInfo culture)
        {
            Int32 size = (Int32)value;
            if (size < 1)
            {
                return System.Windows.Media.Brushes.Red;
            }

            return System.Windows.Media.Brushes.Black;
        }

        public object ConvertBack(object value, Type targetType, object parameter, System.Globalization.CultureInfo culture)
        {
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
            return null;
        }

        public object ConvertBack(object value, Type targetType, object parameter, System.Globalization.CultureInfo culture)
        {
            return null;
        }
    }
    #endregion Converters
}
