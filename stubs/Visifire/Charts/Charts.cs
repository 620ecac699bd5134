// Plain stand-in for the Visifire charts library (not served by any registry here): the chart
// types and members that 002 uses, holding their values so that the views compile and bind. It
// draws nothing. A series with a DataSource holds one data point an item, whose members its
// DataMappings bind to that item; series and data points are the chart's logical children, so
// they take its DataContext and the implicit styles of its resources.
using System.Collections;
using System.Collections.ObjectModel;
using System.Collections.Specialized;
using System.Windows;
using System.Windows.Controls;
using System.Windows.Data;
using System.Windows.Markup;
using System.Windows.Media;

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

        public Chart()
        {
            Series.CollectionChanged += (s, e) =>
            {
                foreach (DataSeries series in e.NewItems ?? new DataSeries[0])
                    AddLogicalChild(series);
            };
        }
    }

    [ContentProperty("DataPoints")]
    public class DataSeries : FrameworkElement
    {
        public RenderAs RenderAs { get; set; }
        public string LegendText { get; set; }
        public string XValueFormatString { get; set; }
        public ObservableCollection<DataPoint> DataPoints { get; } = new ObservableCollection<DataPoint>();
        public ObservableCollection<DataMapping> DataMappings { get; } = new ObservableCollection<DataMapping>();

        public static readonly DependencyProperty DataSourceProperty = DependencyProperty.Register("DataSource", typeof(IEnumerable),
            typeof(DataSeries), new PropertyMetadata(null, (d, e) => ((DataSeries)d).OnDataSourceChanged(e)));

        public IEnumerable DataSource
        {
            get { return (IEnumerable)GetValue(DataSourceProperty); }
            set { SetValue(DataSourceProperty, value); }
        }

        public DataSeries()
        {
            DataPoints.CollectionChanged += (s, e) =>
            {
                foreach (DataPoint point in e.NewItems ?? new DataPoint[0])
                    AddLogicalChild(point);
            };
        }

        private void OnDataSourceChanged(DependencyPropertyChangedEventArgs e)
        {
            if (e.OldValue is INotifyCollectionChanged oldItems)
                oldItems.CollectionChanged -= OnItemsChanged;
            if (e.NewValue is INotifyCollectionChanged newItems)
                newItems.CollectionChanged += OnItemsChanged;
            OnItemsChanged(this, null);
        }

        private void OnItemsChanged(object sender, NotifyCollectionChangedEventArgs e)
        {
            DataPoints.Clear();
            foreach (object item in DataSource ?? new object[0])
            {
                DataPoint point = new DataPoint();
                foreach (DataMapping mapping in DataMappings)
                {
                    DependencyProperty member = (DependencyProperty)typeof(DataPoint).GetField(mapping.MemberName + "Property").GetValue(null);
                    BindingOperations.SetBinding(point, member, new Binding(mapping.Path) { Source = item });
                }
                DataPoints.Add(point);
            }
        }
    }

    public class DataPoint : FrameworkElement
    {
        public static readonly DependencyProperty YValueProperty = DependencyProperty.Register("YValue", typeof(double), typeof(DataPoint));
        public static readonly DependencyProperty XValueProperty = DependencyProperty.Register("XValue", typeof(object), typeof(DataPoint));
        public static readonly DependencyProperty AxisXLabelProperty = DependencyProperty.Register("AxisXLabel", typeof(string), typeof(DataPoint));
        public static readonly DependencyProperty LabelTextProperty = DependencyProperty.Register("LabelText", typeof(string), typeof(DataPoint));
        public static readonly DependencyProperty ToolTipTextProperty = DependencyProperty.Register("ToolTipText", typeof(string), typeof(DataPoint));
        public static readonly DependencyProperty ColorProperty = DependencyProperty.Register("Color", typeof(Brush), typeof(DataPoint));

        public double YValue { get { return (double)GetValue(YValueProperty); } set { SetValue(YValueProperty, value); } }
        public object XValue { get { return GetValue(XValueProperty); } set { SetValue(XValueProperty, value); } }
        public string AxisXLabel { get { return (string)GetValue(AxisXLabelProperty); } set { SetValue(AxisXLabelProperty, value); } }
        public string LabelText { get { return (string)GetValue(LabelTextProperty); } set { SetValue(LabelTextProperty, value); } }
        public string ToolTipText { get { return (string)GetValue(ToolTipTextProperty); } set { SetValue(ToolTipTextProperty, value); } }
        public Brush Color { get { return (Brush)GetValue(ColorProperty); } set { SetValue(ColorProperty, value); } }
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
