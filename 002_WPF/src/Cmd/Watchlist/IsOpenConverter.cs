/*
 * Returns true only when given exactly three values: a non-empty tooltip string, a false hide
 * flag, and a show flag string equal to "True". Any other count, type or value gives false.
 * ConvertBack copies the incoming value into both slots of a two-element array.
 */
using System;
using System.Globalization;
using System.Windows;
using System.Windows.Data;

namespace WPF.Cmd.Watchlist
{
    public class IsOpenConverter : IMultiValueConverter
    {
        public object Convert(object[] values, Type targetType, object parameter, CultureInfo culture)
        {
            if (values.Length == 3)
            {
                if (values[0] is String && values[1] is bool && values[2] is String)
                {
                    String tooltip = values[0] as String;
                    bool hideTooltip = (bool)values[1];
                    String showTooltip = values[2] as String;
                    // The show flag is compared as exact text, so "true" in lower case gives
                    // false.
                    if (tooltip != "" && showTooltip == "True" && !hideTooltip)
                        return true;
                }
            }

            return false;
        }

        public object[] ConvertBack(object value, Type[] targetTypes, object parameter, CultureInfo culture)
        {
            object[] returnvals = new object[2];
            returnvals[0] = value;
            returnvals[1] = value;
            return returnvals;
        }
    }
}
