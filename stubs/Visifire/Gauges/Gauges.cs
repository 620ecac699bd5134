// Plain stand-in for the Visifire gauges library (not served by any registry here): the gauge types
// and members that 002's market replay slider uses, holding their values.
using System.Collections.ObjectModel;
using System.Windows;
using System.Windows.Controls;

namespace Visifire.Gauges
{
    public enum GaugeTypes { Circular, Linear }

    public class Gauge : Control
    {
        public GaugeTypes Type { get; set; }
        public ObservableCollection<LinearScale> LinearScales { get; } = new ObservableCollection<LinearScale>();
        public ObservableCollection<Indicator> Indicators { get; } = new ObservableCollection<Indicator>();
    }

    public class LinearScale : FrameworkElement
    {
        public double StartMargin { get; set; }
        public double EndMargin { get; set; }

        /// <summary>The scale's label for a value.</summary>
        public virtual string GetFormattedString(double value)
        {
            return value.ToString();
        }

        /// <summary>Lays out the scale's elements again.</summary>
        protected void UpdateElementsWithRespectToScale(bool redraw)
        {
            InvalidateVisual();
        }
    }

    public abstract class Indicator : Control
    {
        public double Value { get; set; }
        public string ToolTipText { get; set; }
    }

    public class BarIndicator : Indicator
    {
        public double MinimumValue { get; set; }
    }

    public class MarkerIndicator : Indicator
    {
    }
}
