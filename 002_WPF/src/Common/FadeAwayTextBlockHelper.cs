/*
 * Fades out the right end of a TextBlock when its text is wider than the available width, using a
 * horizontal gradient opacity mask. Callers re-run it on resize. It reuses an existing four-stop
 * mask when possible and removes the mask once the text fits.
 */
using System.Windows;
using System.Windows.Controls;
using System.Windows.Media;

namespace WPF.Common
{
    class FadeAwayTextBlockHelper
    {
        /// <summary>
        /// A tolerance that keeps rounding noise in ActualWidth from turning the fade on when the
        /// text fits exactly.
        /// </summary>
        static double Epsilon = 0.1;
        public static void FadeAwayTextBlockIfNeeded(TextBlock textBlock, double widthAvailable)
        {
            if (textBlock.ActualWidth <= widthAvailable + Epsilon)
            {
                textBlock.OpacityMask = null;
            }
            else
            {
                // Estimates where the fade starts as a fraction of the text width. Example: 20
                // characters over 200 pixels gives 10 pixels per letter. With 150 pixels available
                // that is 15 letters, minus 2, divided by 20, which is 0.65.
                var widthAverageOfOneLetter = textBlock.ActualWidth / textBlock.Text.Length;
                var traceOfStops =
                    ((widthAvailable / widthAverageOfOneLetter) - 2) / textBlock.Text.Length;

                // Any four-stop linear brush already set as the mask is treated as one built here.
                // Only its offsets are moved, which avoids allocating a new brush on every resize.
                if (textBlock.OpacityMask != null)
                {
                    var oldOpacityMask = textBlock.OpacityMask as LinearGradientBrush;
                    if (oldOpacityMask != null && oldOpacityMask.GradientStops.Count == 4)
                    {
                        oldOpacityMask.GradientStops[1].Offset = traceOfStops;
                        oldOpacityMask.GradientStops[2].Offset = traceOfStops;
                        oldOpacityMask.GradientStops[3].Offset = traceOfStops + 0.1;
                        return;
                    }
                }

                // Opaque from 0 to the fade point. At the fade point it drops to half alpha, then
                // reaches full transparency 0.1 further along the text width.
                var linearGradientBrush = new LinearGradientBrush { StartPoint = new Point(0, 0), EndPoint = new Point(1, 0) };
                linearGradientBrush.GradientStops.Add(new GradientStop { Color = Colors.Black, Offset = 0 });
                linearGradientBrush.GradientStops.Add(new GradientStop { Color = Colors.Black, Offset = traceOfStops });
                linearGradientBrush.GradientStops.Add(new GradientStop
                {
                    Color = Color.FromArgb(128, 128, 128, 128),
                    Offset = traceOfStops
                });
                linearGradientBrush.GradientStops.Add(new GradientStop
                {
                    Color = Color.FromArgb(0, 128, 128, 128),
                    Offset = traceOfStops + 0.1
                });
                textBlock.OpacityMask = linearGradientBrush;
            }
        }
    }
}
