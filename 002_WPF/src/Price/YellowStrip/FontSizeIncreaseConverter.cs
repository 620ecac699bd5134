using System;
using System.Windows.Data;

namespace WPF.Price.YellowStrip
{

    /// <summary>
    /// Yellow Strip changes the font sizes for certain values, so this compliments the value, just incrases the font size slightly
    /// </summary>
    public class FontSizeIncreaseConverter : IValueConverter
    {
        /// <summary>
        /// Applies a 1.25× scale to the price text, for example 12 → 15. A null value gives 11; a
        /// value that is not a double passes through unchanged.
        /// </summary>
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

            return Double.Parse(value.ToString()) * 1.25;
            
        }

        public object ConvertBack(object value, Type targetType, object parameter, System.Globalization.CultureInfo culture)
        {
            throw new NotImplementedException();
        }
    }
}
