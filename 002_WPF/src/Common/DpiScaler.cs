/*
 * Converts device-pixel values to device-independent units using the inverse transform of the
 * element's presentation source. For example, at 150% scaling, 150 device pixels become 100.
 */
using System.Windows;
using System.Windows.Media;

namespace WPF.Common
{
    class DpiScaler
    {
        public static Point Scale(FrameworkElement element, Point p)
        {
            var source = PresentationSource.FromVisual(element);

            if (source != null)
            {
                return source.CompositionTarget.TransformFromDevice.Transform(p);
            }

            // An element not yet connected to a presentation source has no transform, so the value
            // passes through unscaled.
            return p;
        }

        public static double ScaleX(FrameworkElement element, double x)
        {
            // Only one axis is needed, so the other coordinate is zero and is ignored.
            return Scale(element, new Point(x, 0)).X;
        }


        public static double ScaleY(FrameworkElement element, double y)
        {
            return Scale(element, new Point(0, y)).Y;
        }
    }
}
