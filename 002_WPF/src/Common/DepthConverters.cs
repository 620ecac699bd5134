using System;
using System.Globalization;
using System.Windows.Data;

namespace WPF.Common
{
    /// <summary>
    /// A time of day held as an HHmmssfff number (e.g. 93015250) shown as "09:30:15".
    /// </summary>
    public class TimeFromInteger : IValueConverter
    {
        public object Convert(object value, Type targetType, object parameter, CultureInfo culture)
        {
            long time = System.Convert.ToInt64(value, CultureInfo.InvariantCulture);
            long hours = time / 10000000, minutes = time / 100000 % 100, seconds = time / 1000 % 100;
            return string.Format(CultureInfo.InvariantCulture, "{0:00}:{1:00}:{2:00}", hours, minutes, seconds);
        }

        public object ConvertBack(object value, Type targetType, object parameter, CultureInfo culture)
        {
            throw new NotSupportedException();
        }
    }

    /// <summary>
    /// The bound volumes (a row has either a bid or an ask volume) added up and shown in thousands.
    /// </summary>
    public class DivideByThousandConverter : IMultiValueConverter
    {
        public object Convert(object[] values, Type targetType, object parameter, CultureInfo culture)
        {
            double total = 0;
            foreach (object value in values)
            {
                if (value != null)
                {
                    total += System.Convert.ToDouble(value, CultureInfo.InvariantCulture);
                }
            }
            return (total / 1000.0).ToString("#,0.###", culture);
        }

        public object[] ConvertBack(object value, Type[] targetTypes, object parameter, CultureInfo culture)
        {
            throw new NotSupportedException();
        }
    }
}
