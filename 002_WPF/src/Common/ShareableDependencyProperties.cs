/*
 * Declares an attached string property with the static Get and Set accessors that XAML needs to
 * set and read it on any element.
 */
using System.Windows;

namespace WPF.Common
{
	public static class ShareableDependencyProperties
	{
		/// <summary>
		/// Inherits makes the value flow down the element tree, so a value set on a container
		/// reaches nested elements. The default is an empty string.
		/// </summary>
		public static readonly DependencyProperty WaterMarkTextProperty =
			DependencyProperty.RegisterAttached("WaterMarkText",
				                                    typeof(string), typeof(ShareableDependencyProperties),
				new FrameworkPropertyMetadata("", FrameworkPropertyMetadataOptions.Inherits));

		public static string GetWaterMarkText(DependencyObject obj)
		{
			return (string)obj.GetValue(WaterMarkTextProperty);
		}

		public static void SetWaterMarkText(DependencyObject obj, string value)
		{
			obj.SetValue(WaterMarkTextProperty, value);
		}
	}
}
