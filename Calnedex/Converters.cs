/*
 * WPF value converters that turn an update state or a double into what a view binds to: a
 * Visibility or bool flag, a status image file name, a yellow, green or red brush, and a formatted
 * number string. Only ConvertValueString parses text back to a double; every other ConvertBack
 * returns null. double.MinValue acts as the no-value marker: ConvertValueString.ConvertBack
 * returns it for text it cannot parse, and the color and string converters show it as yellow and
 * "---".
 */
using System;

using System.Windows.Data;
using System.Globalization;
using System.Windows;
using System.Windows.Media;

namespace Calnedex
{
  public class ConvertStatusVisability : IValueConverter
  {
    #region IValueConverter Members

    /// <summary>
    /// The parameter picks the output. "0" gives Visible for Bad, Ok or Sleep and Collapsed for any
    /// other state, "1" gives the reverse, and "2" gives a bool that is true only for Bad. Any
    /// other parameter, or none, yields null. The value must be an UpdateState, or the cast throws.
    /// </summary>
    public object Convert(object value, Type targetType, object parameter, CultureInfo culture)
    {
      StrategyItemsCollection.UpdateState state = (StrategyItemsCollection.UpdateState)value;
      string para = (string)parameter;

      if (para == "0" || para == "1")
      {
        Visibility v = Visibility.Visible;
        // This flag is the "0" answer, and "1" flips it, so InProgess is hidden under "0" and
        // shown under "1".
        bool inverse = ((state == StrategyItemsCollection.UpdateState.Bad) || (state == StrategyItemsCollection.UpdateState.Ok) || (state == StrategyItemsCollection.UpdateState.Sleep));

        if (para == "1")
        {
          inverse = !inverse;
        }

        if (inverse)
        {
          v = Visibility.Visible;
        }
        else
        {
          v = Visibility.Collapsed;
        }
        return v;
      }
      else if (para == "2")
      {
        if( state == StrategyItemsCollection.UpdateState.Bad){
          return true;
        }
        else{
          return false;
        }
      }

      return null;
    }

    public object ConvertBack(object value, Type targetType, object parameter, CultureInfo culture)
    {
      return null;
    }

    #endregion

  }

  public class ConvertStatusImage : IValueConverter
  {
    #region IValueConverter Members

    /// <summary>
    /// Returns an image file name, not an image: bad.png for Bad, good.png for Ok, and question.png
    /// for InProgess and for every other state, Sleep included.
    /// </summary>
    public object Convert(object value, Type targetType, object parameter, CultureInfo culture)
    {
      StrategyItemsCollection.UpdateState state = (StrategyItemsCollection.UpdateState)value;

      string result = "question.png";

      if (state == StrategyItemsCollection.UpdateState.Bad)
      {
        result = "bad.png";
      }
      else if (state == StrategyItemsCollection.UpdateState.Ok)
      {
        result = "good.png";
      }
      else if (state == StrategyItemsCollection.UpdateState.InProgess)
      {
        result = "question.png";
      }
      return result;
    }

    public object ConvertBack(object value, Type targetType, object parameter, CultureInfo culture)
    {
      return null;
    }
    #endregion
  }

  public class ConvertValueColor : IValueConverter
  {
    #region IValueConverter Members

    /// <summary>
    /// Zero, double.MinValue and either infinity give yellow, and values above zero give green.
    /// Everything else falls through to red, which covers negatives and also NaN. A new brush is
    /// made on each call.
    /// </summary>
    public object Convert(object value, Type targetType, object parameter, CultureInfo culture)
    {
      double d = (double)value;

      if (d == 0 || d == double.MinValue || double.IsInfinity(d))
      {
        return new SolidColorBrush(Colors.Yellow);
      }
      else if (d > 0)
      {
        return new SolidColorBrush(Colors.Green);
      }
      return new SolidColorBrush(Colors.Red);
    }

    public object ConvertBack(object value, Type targetType, object parameter, CultureInfo culture)
    {
      return null;
    }
    #endregion
  }
  
  public class ConvertValueString : IValueConverter
  {
    #region IValueConverter Members

    /// <summary>
    /// Without a parameter the value gets two decimals, and a negative is shown as its magnitude in
    /// parentheses, so -3.456 becomes "(3.46)". A parameter "digits,suffix" such as "1,%" builds
    /// "{0:f1}%", so 12.34 gives "12.3%" and -12.34 gives "(12.3%)". "2,$" instead puts the current
    /// culture's currency symbol in front. A parameter that does not split into exactly two parts
    /// leaves the result empty.
    /// </summary>
    public object Convert(object value, Type targetType, object parameter, CultureInfo culture)
    {
      double d = (double)value;

      if (double.IsNaN(d) || d == double.MinValue || double.IsInfinity(d))
      {
        return "---";
      }
      
      string result = "";
      if (parameter == null)
      {
        result = d < 0 ? string.Format("({0:f2})", -d) : string.Format("{0:f2}", d);
      }
      else
      {
        string[] s = ((string)parameter).Split(',');

        if (s.Length == 2)
        {
          string format = "";
          string choice = s[1].Trim();
          int cmb;
          if (int.TryParse(s[0], out cmb))
          {
            format = "{0:f"+cmb+"}";
          }
          if (choice == "%")
          {
            format += "%";
          }
          else if (choice == "$")
          {
            NumberFormatInfo nfi = NumberFormatInfo.CurrentInfo;
            format = nfi.CurrencySymbol + format;
          }
          result = d < 0 ? string.Format('('+format+')', -d) : string.Format(format, d);
        }
      }
      return result;
    }

    /// <summary>
    /// Reverses the string form. "($12.50)" becomes "-$12.50", the symbol after the minus is then
    /// removed to give "-12.50", and the parse returns -12.5. Empty or unparsable text returns
    /// double.MinValue, which Convert shows as "---".
    /// </summary>
    public object ConvertBack(object value, Type targetType, object parameter, CultureInfo culture)
    {
      double result;

      NumberFormatInfo nfi = NumberFormatInfo.CurrentInfo;
      string frm = ((string)(value)).Trim();
      if (frm.Length > 0 && frm[0] == '(' && frm[frm.Length - 1] == ')')
      {
        frm = '-' + frm.Substring(1, frm.Length - 2);
      }
      // Only a leading currency symbol is removed, after the minus of a negative too; a trailing %
      // makes the parse fail.
      int symbolAt = frm.StartsWith("-") ? 1 : 0;
      if (frm.IndexOf(nfi.CurrencySymbol)==symbolAt)
      {
        frm = frm.Remove(symbolAt, nfi.CurrencySymbol.Length);
      }

      if (double.TryParse(frm, out result))
      {
        return result;
      }
      return double.MinValue;
    }
    #endregion
  }
}
