/*
 * Turns a boolean binding value into a grid row height. True gives a star-sized row that shares
 * the remaining space, and false collapses the row to zero height. Converting back is not
 * supported.
 */
using System;
using System.Windows;
using System.Windows.Data;

namespace WPF.Price.Depth
{
    public class BoolToRowHeightConverter : IValueConverter
    {
        public object Convert(object value, Type targetType, object parameter, System.Globalization.CultureInfo culture)
        {
            // Non-boolean input, null included, leaves the target unchanged.
            if (!(value is Boolean))
            {
                return Binding.DoNothing;
            }

            bool showRow = true;
            // The value is already known to be a Boolean, so parsing its text gives the same value
            // back.
            Boolean.TryParse(value.ToString(), out showRow);
            return showRow ? new GridLength(1, GridUnitType.Star) : new GridLength(0);
        }

        public object ConvertBack(object value, Type targetType, object parameter, System.Globalization.CultureInfo culture)
        {
            throw new NotSupportedException();
        }
    }
}
