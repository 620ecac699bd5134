// Plain stand-in for the Visifire charts library (not served by any registry here): the chart
// types and members that 002 uses, holding their values so that the views compile and bind.
using System.Collections.ObjectModel;
using System.Windows;
using System.Windows.Controls;
using System.Windows.Markup;

namespace Visifire.Charts
{
    public enum RenderAs { Column, StackedColumn, Line, Bar, Pie, Doughnut, Area }

    [ContentProperty("Series")]
    public class Chart : Control
    {
        public ObservableCollection<DataSeries> Series { get; } = new ObservableCollection<DataSeries>();
        public ObservableCollection<Axis> AxesX { get; } = new ObservableCollection<Axis>();
        public ObservableCollection<Axis> AxesY { get; } = new ObservableCollection<Axis>();
        public ObservableCollection<Legend> Legends { get; } = new ObservableCollection<Legend>();
    }

    [ContentProperty("DataPoints")]
    public class DataSeries : FrameworkElement
    {
        public RenderAs RenderAs { get; set; }
        public string LegendText { get; set; }
        public string XValueFormatString { get; set; }
        public System.Collections.IEnumerable DataSource { get; set; }
        public ObservableCollection<DataPoint> DataPoints { get; } = new ObservableCollection<DataPoint>();
        public ObservableCollection<DataMapping> DataMappings { get; } = new ObservableCollection<DataMapping>();
    }

    public class DataPoint : FrameworkElement
    {
        public double YValue { get; set; }
        public object XValue { get; set; }
        public string AxisXLabel { get; set; }
        public string ToolTipText { get; set; }
        public string XValueFormatString { get; set; }
        public string ValueFormatString { get; set; }
    }

    /// <summary>Maps a data point member (MemberName) to a path of the bound data.</summary>
    public class DataMapping
    {
        public string MemberName { get; set; }
        public string Path { get; set; }
    }

    public class Axis : FrameworkElement
    {
        public double ScrollBarOffset { get; set; }
        public string ValueFormatString { get; set; }
        public double? Interval { get; set; }
        public double? AxisMinimum { get; set; }
        public double? AxisMaximum { get; set; }
    }

    public class Legend : FrameworkElement
    {
    }
}
