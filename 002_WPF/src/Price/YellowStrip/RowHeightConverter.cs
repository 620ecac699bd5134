using System;
using System.Windows.Data;

namespace WPF.Price.YellowStrip
{
    public class RowHeightConverter : IValueConverter
    {
        public object Convert(object value, Type targetType, object parameter, System.Globalization.CultureInfo culture)
        {
            // Any value that is not a bool, null included, leaves the target unchanged.
            if (!(value is Boolean))
            {
                return Binding.DoNothing;
            }
            bool Enlarge = true;
            Boolean.TryParse(value.ToString() , out Enlarge);
            
            //IMPORTANT, the return is a double, NOT a GridLength.
            return (bool)Enlarge ? Double.NaN : 0;
            
        }

        public object ConvertBack(object value, Type targetType, object parameter, System.Globalization.CultureInfo culture)
        {
            throw new NotImplementedException();
        }
    }
}
