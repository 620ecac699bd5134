/*
 * Computes a grid splitter's maximum size from three bound values: an orientation flag, the grid's
 * size and the resize splitter's size. When the flag is not horizontal, the grid size is returned
 * unchanged. Otherwise the splitter size is subtracted with a floor of zero, and results above
 * 40000 fall back to 50. A null array, null entries or NaN sizes give NaN.
 */
using System;
using System.Globalization;
using System.Windows;
using System.Windows.Data;

namespace WPF.Price.Depth
{
    internal class SplitterMaxHeightConverter : IMultiValueConverter
    {
        public object Convert(object[] values, Type targetType, object parameter, CultureInfo culture)
        {
            if (values == null)
            {
                return double.NaN;
            }

            //if any values are null during loading of the window
            if (values[0] == null || values[1] == null || values[2] == null)
            {
                return double.NaN;
            }

            // The values are boxed, so Equals is used for the test; it treats a boxed NaN double
            // as equal to NaN.
            if (values[1].Equals(double.NaN) || values[2].Equals(double.NaN))
            {
                return double.NaN;
            }

            bool Horizontal = false;
            double grid = 0.0;
            double resizeSplitter = 0.0;
            bool.TryParse(values[0].ToString(), out Horizontal);
            double.TryParse(values[1].ToString(), out grid);
            double.TryParse(values[2].ToString(), out resizeSplitter);

            if (!Horizontal)
            {
                return grid;
            }

            // Example: grid 300 with splitter 5 gives 295, and grid 3 with splitter 5 gives 0.
            if (grid - resizeSplitter > 0)
            {
                grid -= resizeSplitter;
            }
            else
            {
                grid = 0;
            }

            if (grid > 40000 || grid < 0) //doesn't look like much larger than 30,000 can be set for MaxWidth, so 40,000 should be fine as a sanity check
            {
                grid = 50;
            }

            return grid;
        }

        public object[] ConvertBack(object value, Type[] targetTypes, object parameter, CultureInfo culture)
        {
            return (new[] { Binding.DoNothing, Binding.DoNothing, Binding.DoNothing });
        }
    }
}
