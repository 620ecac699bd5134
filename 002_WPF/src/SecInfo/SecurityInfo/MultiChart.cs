using System.Collections.Generic;
using System.Collections.ObjectModel;
using Visifire.Charts;
using ZALNORO.Client.Core.Cmd.Managed.FieldsAndTopics;

namespace WPF.SecInfo.SecurityInfo
{
    /// <summary>
    /// The chart of traded volumes: one stacked column series a venue, whose data points the
    /// component's data point style makes clickable. Its DataContext is the venues' row
    /// collections; each data point takes the row's trade date (XValue) and sale volume.
    /// </summary>
    public class MultiChart : Visifire.Charts.Chart
    {
        public MultiChart()
        {
            DataContextChanged += (s, e) =>
            {
                Series.Clear();
                foreach (ObservableCollection<SDORowWithCalculatedFields> venue in e.NewValue as IEnumerable<ObservableCollection<SDORowWithCalculatedFields>> ?? new ObservableCollection<SDORowWithCalculatedFields>[0])
                {
                    DataSeries series = CreateSeries(RenderAs.StackedColumn, "XValue", SdoField.FieldLastTradeDate, SdoField.FieldU32SaleVolume);
                    series.LegendText = venue.Count > 0 ? venue[0][(ushort)SdoField.FieldInstrumentCodeDescription] as string : null;
                    series.DataSource = venue;
                    Series.Add(series);
                }
            };
        }

        /// <summary>
        /// A series whose data points take the x member and YValue from these fields of each row.
        /// </summary>
        public static DataSeries CreateSeries(RenderAs renderAs, string xMember, SdoField x, SdoField y)
        {
            DataSeries series = new DataSeries { RenderAs = renderAs };
            series.DataMappings.Add(new DataMapping { MemberName = xMember, Path = "[" + (ushort)x + "]" });
            series.DataMappings.Add(new DataMapping { MemberName = "YValue", Path = "[" + (ushort)y + "]" });
            return series;
        }
    }
}
