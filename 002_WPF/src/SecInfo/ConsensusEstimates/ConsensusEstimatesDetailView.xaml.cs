/*
 * Draws two Visifire charts from one SDO of consensus data and copies the charted values to the
 * clipboard as tab-separated text. The first chart shows analyst recommendation counts with a
 * negated mean rating, and the second shows close prices with a target-price band. CreateCharts is
 * the entry point: it clears every series, fills the analyst chart, fills the price chart, then
 * keeps a copy of the SDO in m_sdoChart. Charts and clipboard text both walk SDO rows from last to
 * first, so row 0, the latest, ends up rightmost. The copy buttons read only m_sdoChart, so before
 * CreateCharts or after ClearCharts they place an empty string on the clipboard.
 */
namespace WPF.SecInfo.ConsensusEstimates
{
    using System;
    using System.Collections.Generic;
    using System.Linq;
    using System.Text;
    using System.Windows;
    using System.Windows.Controls;
    using ZALNORO.Client.Core.Cmd.Managed;
    using ZALNORO.Client.Core.Cmd.Managed.FieldsAndTopics;
    using Visifire.Charts;
    using WPF.Common;
    using Cmd = ZALNORO.Client.Core.Cmd.Managed;

    /// <summary>
    /// Interaction logic for ConsensusEstimatesDetailView.xaml
    /// </summary>
    public partial class ConsensusEstimatesDetailView : UserControl
    {
        /// <summary>
        /// Rows of the Contributing Analysts clipboard export, in output order. Each entry names
        /// the SDO field read for every period and the heading written before its values. The first
        /// entry has an empty heading and writes the period labels as a header line.
        /// </summary>
        private static readonly List<RowDefinition> ContibutingAnalystsDataRow = new List<RowDefinition>
        {
            new RowDefinition(SdoField.BestN, ""),
            new RowDefinition(SdoField.ConsBuy, "Buy"),
            new RowDefinition(SdoField.ConsOutperform, "OutPerform"),
            new RowDefinition(SdoField.ConsHold, "Hold"),
            new RowDefinition(SdoField.ConsUnderperform, "Underperform"),
            new RowDefinition(SdoField.ConsSell, "Sell"),
            new RowDefinition(SdoField.ConsNA, "NA"),
        };

        /// <summary>
        /// Rows of the pricing clipboard export, in output order. The BestN entry again supplies
        /// the period header line.
        /// </summary>
        private static readonly List<RowDefinition> PricingDataRow = new List<RowDefinition>
        {
            new RowDefinition(SdoField.BestN, ""),
            new RowDefinition(SdoField.Close, "Close Price"),
            new RowDefinition(SdoField.ConsRatUsr, "Mean Rating"),
            new RowDefinition(SdoField.ConsRat, "# Rating Analysts"),
            new RowDefinition(SdoField.PrcTargetPubMean, "Mean Target Price"),
            new RowDefinition(SdoField.PrcTargetPubSD, "Standard Deviation"),
            new RowDefinition(SdoField.PrcTargetCount, "# Target Analysts"),
        };

        // The data sdo of the Contibuting Analysts and Pricing Charts.
        private Cmd.SDO m_sdoChart;

        /// <summary>
        /// Pairs an SDO field with the row heading used when copying chart data to the clipboard.
        /// </summary>
        private struct RowDefinition
        {
            public SdoField field;

            public string name;

            public RowDefinition(SdoField f, string n)
            {
                field = f;
                name = n;
            }
        }

        public ConsensusEstimatesDetailView()
        {
            InitializeComponent();
        }

        /// <summary>
        /// X is the chart position and AxisXLabel the period text, so points from different series
        /// line up by position.
        /// </summary>
        private Visifire.Charts.DataPoint GetInitializedDataPoint(double YValue, int XValue, string strAxisXLabel)
        {
            Visifire.Charts.DataPoint dataPoint = new Visifire.Charts.DataPoint();

            dataPoint.YValue = YValue;
            dataPoint.XValue = XValue;
            dataPoint.AxisXLabel = strAxisXLabel;

            return dataPoint;
        }

        /// <summary>
        /// Builds one chart point from the SDO value at row nRowNumber. X is the chart position
        /// nPointNumber, which need not equal the row, and the success result of GetAt is not used
        /// here.
        /// </summary>
        private Visifire.Charts.DataPoint GetDataPoint(Cmd.SDO sdo, SdoField field, int nRowNumber, int nPointNumber, string strAxisXLabel)
        {
            double YData = Double.NaN;
            sdo.GetAt(field, nRowNumber, out YData);
            return GetInitializedDataPoint(YData, nPointNumber, strAxisXLabel);
        }

        /// <summary>
        /// Clears the Contributing Analysts and Pricing Trend charts.
        /// </summary>
        public void ClearCharts()
        {
            foreach (DataSeries basicSeries in ContributingAnalysts.Series)
            {
                basicSeries.DataPoints.Clear();
            }

            foreach (DataSeries basicSeries in PricingChart.Series)
            {
                basicSeries.DataPoints.Clear();
            }

            // Reset to default values
            PrimaryAxis.AxisMaximum = 1;
            PrimaryAxis.AxisMinimum = 0;
            PrimaryAxis.Interval = 1;

            // Drops the currency suffix that CreateClosePriceCharts appends.
            ClosePriceLabel.Content = "Close price";

            // Clearing the stored copy makes both copy buttons write an empty string until the
            // next CreateCharts.
            m_sdoChart = null;
        }

        /// <summary>
        /// Adds one point per SDO row to each of the six recommendation series and to the mean
        /// consensus series, all at the same X position. It then picks the Y-axis interval from the
        /// largest absolute value plotted.
        /// </summary>
        private void CreateAnalystCharts(Cmd.SDO sdo)
        {
            double AnalystDataMin, AnalystDataMax;

            // Data is displayed from Left to Right, so the last row (oldest data) is on the left
            int nPoint = 0;

            // The row count comes from the BestN label field. With 3 rows, the loop visits rows 2,
            // 1 and 0 as points 0, 1 and 2.
            for (int nRowNumber = sdo.GetRowCount(SdoField.BestN) - 1; nRowNumber >= 0; nRowNumber--)
            {
                string label;
                sdo.GetAt<string>(SdoField.BestN, nRowNumber, out label);
                
                BuySeries.DataPoints.Add(GetDataPoint(sdo, SdoField.ConsBuy, nRowNumber, nPoint, label));
                OutperformSeries.DataPoints.Add(GetDataPoint(sdo, SdoField.ConsOutperform, nRowNumber, nPoint, label));
                HoldSeries.DataPoints.Add(GetDataPoint(sdo, SdoField.ConsHold, nRowNumber, nPoint, label));
                UnderperformSeries.DataPoints.Add(GetDataPoint(sdo, SdoField.ConsUnderperform, nRowNumber, nPoint, label));
                SellSeries.DataPoints.Add(GetDataPoint(sdo, SdoField.ConsSell, nRowNumber, nPoint, label));
                NASeries.DataPoints.Add(GetDataPoint(sdo, SdoField.ConsNA, nRowNumber, nPoint, label));

                // Change sign so the mean consensus transitions from 5 to -5
                Visifire.Charts.DataPoint meanConsensusDataPoint = GetDataPoint(sdo, SdoField.ConsRatUsr, nRowNumber, nPoint, label);
                double meanConsensusData = meanConsensusDataPoint.YValue;
                // For example, a ConsRatUsr of 3.2 is plotted at -3.2.
                meanConsensusDataPoint.YValue = -1 * meanConsensusData;

                MeanConsensusSeries.DataPoints.Add(meanConsensusDataPoint);

                nPoint++;
            }

            // Both bounds start at 0 and only absolute values are compared, so AnalystDataMin
            // stays 0 and the test below compares the largest absolute value with 2.
            AnalystDataMin = 0;
            AnalystDataMax = 0;

            // Scans every series of the ContributingAnalysts chart, skipping NaN points. A largest
            // absolute value of 2 gives interval 1, while 7 gives NaN.
            foreach (DataSeries basicSeries in ContributingAnalysts.Series)
            {
                foreach (Visifire.Charts.DataPoint dataPoint in basicSeries.DataPoints)
                {
                    if (!Double.IsNaN(dataPoint.YValue))
                    {
                        AnalystDataMin = Math.Min(Math.Abs(dataPoint.YValue), AnalystDataMin);
                        AnalystDataMax = Math.Max(Math.Abs(dataPoint.YValue), AnalystDataMax);
                    }
                }
            }

            // When the Max - Min of the data is <= 2 set interval to 1.  Otherwise, set interval to Double.NaN
            // which will force Visifire to automatially calculate the interval between the data points.
            ContributingAnalystsAxis.Interval = ((AnalystDataMax - AnalystDataMin) <= 2.0) ? 1 : Double.NaN;
        }

        /// <summary>
        /// Plots the close price for each row that has one, then sets the axis range and the
        /// currency label. At the latest row it starts three target-band series at that close price
        /// and adds a "Target" point one position further right. Range tracking covers the close
        /// prices and the upper and lower band points.
        /// </summary>
        private void CreateClosePriceCharts(Cmd.SDO sdo)
        {
            string strAxisXLabel;
            // -1 marks "no value yet" for UpdateMinMaxPoints. If no row has a close price, both
            // stay -1.
            double dMinClosePrc = -1, dMaxClosePrc = -1;

            int nPoint = 0;

            for (int nRowNumber = sdo.GetRowCount(SdoField.BestN) - 1; nRowNumber >= 0; nRowNumber--)
            {
                double ddata;

                // A row without a Close value adds no point, but nPoint still advances at the end
                // of the loop, so later points keep the same X positions as in the analyst chart.
                if (sdo.GetAt(SdoField.Close, nRowNumber, out ddata))
                {
                    sdo.GetAt<string>(SdoField.BestN, nRowNumber, out strAxisXLabel);

                    // Add the close price data point
                    Visifire.Charts.DataPoint dataPoint = GetDataPoint(sdo, SdoField.Close, nRowNumber, nPoint, strAxisXLabel);
                    UpdateMinMaxPoints(dataPoint, ref dMinClosePrc, ref dMaxClosePrc);

                    ClosePriceSeries.DataPoints.Add(dataPoint);

                    //Add target price and standard diviation information for the last data point. (The latest close price)
                    if (nRowNumber == 0)
                    {
                        // #AxisXLabel and #YValue are Visifire tooltip placeholders filled from
                        // this point's label and value.
                        dataPoint.ToolTipText = "Period: #AxisXLabel\nLast price: #YValue";

                        // All three band series start at the latest close price, so the lines fan
                        // out from it to the Target point.
                        AboveTargetPriceSeries.DataPoints.Add(GetDataPoint(sdo, SdoField.Close, nRowNumber, nPoint, strAxisXLabel));
                        TargetPriceSeries.DataPoints.Add(GetDataPoint(sdo, SdoField.Close, nRowNumber, nPoint, strAxisXLabel));
                        BelowTargetPriceSeries.DataPoints.Add(GetDataPoint(sdo, SdoField.Close, nRowNumber, nPoint, strAxisXLabel));
                        
                        double dData, dStdDiv;
                        // dData receives PrcTargetPubSD and dStdDiv receives PrcTargetPubMean. The
                        // Target point is added only when both are present.
                        if (sdo.GetAt(SdoField.PrcTargetPubSD, nRowNumber, out dData) &&
                        sdo.GetAt(SdoField.PrcTargetPubMean, nRowNumber, out dStdDiv))
                        {
                            strAxisXLabel = "Target";
                            // Puts the Target point one position right of the latest close. Row 0
                            // is the last iteration, so the extra increment at the loop end has no
                            // effect.
                            nPoint++;
                            
                            // Upper band is the mean target plus two deviations: mean 50 and
                            // deviation 4 give 58.
                            dataPoint = GetInitializedDataPoint(dStdDiv + 2 * dData, nPoint, strAxisXLabel);
                            UpdateMinMaxPoints(dataPoint, ref dMinClosePrc, ref dMaxClosePrc);
                            AboveTargetPriceSeries.DataPoints.Add(dataPoint);
                            
                            // The mean point is not range-tracked, and it lies between the upper
                            // and lower points whenever the deviation is not negative.
                            TargetPriceSeries.DataPoints.Add(GetInitializedDataPoint(dStdDiv, nPoint, strAxisXLabel));
                            
                            // Lower band is the mean minus two deviations, floored at 0: mean 50
                            // and deviation 4 give 42, while mean 5 and deviation 4 give max(-3,
                            // 0) = 0.
                            dataPoint = GetInitializedDataPoint(Math.Max(dStdDiv - 2 * dData, 0), nPoint, strAxisXLabel);
                            UpdateMinMaxPoints(dataPoint, ref dMinClosePrc, ref dMaxClosePrc);
                            BelowTargetPriceSeries.DataPoints.Add(dataPoint);
                        }
                    }
                }

                nPoint++;
            }
            
            // Auto adjust the axis range based on the data's minimum and maximum values
            SetClosePriceAxisRange(dMaxClosePrc, dMinClosePrc);

            string strCurrency;
            // Takes the currency code from row 0, giving a label such as "Close price (USD)".
            sdo.GetAt<string>(SdoField.CurrCode, 0, out strCurrency);
            ClosePriceLabel.Content = string.Format("Close price ({0})", strCurrency);
        }

        /// <summary>
        /// ClearCharts must run first, because both create methods only append points to the
        /// series.
        /// </summary>
        public void CreateCharts(Cmd.SDO sdo)
        {
            ClearCharts();
            CreateAnalystCharts(sdo);
            CreateClosePriceCharts(sdo);

            // Create a copy of the data so we can do an unmodified copy to the clipboard
            m_sdoChart = new Cmd.SDO(sdo);
        }

        /// <summary>
        /// The maximum starts at -1, so any non-negative value replaces it. A minimum of -1 means
        /// unset and is replaced by the first value.
        /// </summary>
        private void UpdateMinMaxPoints(Visifire.Charts.DataPoint dataPoint, ref double dMinClosePrc, ref double dMaxClosePrc)
        {
            if (dataPoint.YValue > dMaxClosePrc)
            {
                dMaxClosePrc = dataPoint.YValue;
            }

            if (dMinClosePrc == -1 || dMinClosePrc > dataPoint.YValue)
            {
                dMinClosePrc = dataPoint.YValue;
            }
        }

        /// <summary>
        /// Pads the range by 15% of the spread on each side and clamps the minimum at 0. The
        /// interval is half the padded range rounded down to hundredths, with a floor of 0.01.
        /// Example: min 40 and max 60 give buffer 3, axis 37 to 63, interval 13. A single price of
        /// 50 gives axis 50 to 50, interval 0.01.
        /// </summary>
        private void SetClosePriceAxisRange(double dMaxVal, double dMinVal)
        {
            double delta = (dMaxVal - dMinVal);
            double buffer = 0.15 * delta;

            dMaxVal += buffer;
            dMinVal = (dMinVal - buffer) < 0 ? 0 : dMinVal - buffer;

            PrimaryAxis.AxisMaximum = dMaxVal;
            PrimaryAxis.AxisMinimum = dMinVal;
            PrimaryAxis.Interval = Math.Max( Math.Floor( (dMaxVal - dMinVal) * 100.0 / 2.0) / 100.0, .01);
        }

        private void CopyContibutingAnalystsData_Click(Object sender, RoutedEventArgs e)
        {
            SetClipboardText(ContibutingAnalystsDataRow);
        }

        private void CopyPricingChartData_Click(Object sender, RoutedEventArgs e)
        {
            SetClipboardText(PricingDataRow);
        }

        /// <summary>
        /// Writes one line per row definition: its heading, then a tab and a value for each SDO row
        /// from last to first, in the same order as the charts. The BestN entry with an empty
        /// heading yields a header such as "\tQ1\tQ2".
        /// </summary>
        private void SetClipboardText(List<RowDefinition> rows)
        {
            string text = "";

            if (m_sdoChart != null)
            {
                StringBuilder clipboard = new StringBuilder();

                // Data is displayed from Left to Right, so the last row (oldest data) is on the left
                foreach (RowDefinition row in rows)
                {
                    clipboard.Append(row.name);

                    for (int nRowNumber = m_sdoChart.GetRowCount(SdoField.BestN) - 1; nRowNumber >= 0; nRowNumber--)
                    {
                        clipboard.Append('\t');

                        string data;
                        // The tab is written before this lookup, so a missing value leaves an
                        // empty cell and keeps the columns aligned.
                        if (m_sdoChart.GetAt(row.field, nRowNumber, out data))
                        {
                            clipboard.Append(data);
                        }
                    }

                    clipboard.Append(Environment.NewLine);
                }

                // Removes the trailing carriage return and line feed, so the text ends without a
                // blank line.
                text = clipboard.ToString().TrimEnd(Environment.NewLine.ToCharArray());
            }

            // Clipboard calls can throw, for instance while another process holds the clipboard
            // open; such failures are ignored here.
            try
            {
                Clipboard.Clear();
                Clipboard.SetText(text);
            }
            catch (Exception)
            {
                // Nothing sensible we could do here anyway
            }
        }
    }
}
