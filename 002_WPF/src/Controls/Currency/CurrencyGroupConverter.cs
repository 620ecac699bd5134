/*
 * Value converter that maps a boolean major-currency flag to a group heading and maps the heading
 * text back to the flag.
 */
using System;
using System.Globalization;
using System.Windows.Data;

namespace WPF.Controls.Currency
{
	[ValueConversion(typeof(CurrencyModel), typeof(string))]
	public class CurrencyGroupConverter : IValueConverter
	{
		private const string MajorGroupText = "Major Currencies";
		private const string OtherGroupText = "Other Currencies";

		public object Convert(object value, Type targetType, object parameter,
			CultureInfo culture)
		{
			// The value must be a boxed boolean, or the cast throws.
			var isMajor = (bool)value;
			return isMajor ? MajorGroupText : OtherGroupText;
		}

		public object ConvertBack(object value, Type targetType, object parameter,
			CultureInfo culture)
		{
			// Any text other than the major heading, null included, converts back to false.
			return (value as string) == MajorGroupText;
		}
	}
}
