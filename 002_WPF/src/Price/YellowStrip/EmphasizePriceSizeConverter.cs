/*
 * Value converter that enlarges a double font size by 1.75 for the emphasized strip, so 12 becomes
 * 21. Null gives 11.0, and any non-double value passes through unchanged. ConvertBack is not
 * supported.
 */
using System;
using System.Windows.Data;

namespace WPF.Price.YellowStrip
{
    public class EmphasizePriceSizeConverter : IValueConverter
    {
        public object Convert(object value, Type targetType, object parameter, System.Globalization.CultureInfo culture)
        {
            if (value == null)
            {
                return 11.0;
            }
            if (!(value is double))
            {
                return value;
            }

            return Double.Parse(value.ToString()) * 1.75;
        }

        public object ConvertBack(object value, Type targetType, object parameter, System.Globalization.CultureInfo culture)
        {
            throw new NotImplementedException();
        }
    }
}
