/*
 * Turns a boxed double into a Thickness that has only a left margin, truncating toward zero first,
 * so 12.7 gives a left margin of 12. Converting back throws.
 */
using System;
using System.Globalization;
using System.Windows;
using System.Windows.Data;

namespace WPF.Controls
{
	public class LeftMarginConverter : IValueConverter
	{
		public object Convert(object value, Type targetType, object parameter, CultureInfo culture)
		{
			return new Thickness((double)(int)(double)value, 0, 0, 0);
		}

		public object ConvertBack(object value, Type targetType, object parameter, CultureInfo culture)
		{
			throw new NotSupportedException();
		}
	}
}
