/*
 * Forwards every incoming data message to MarketFragmentationLogic and, once the logic reports no
 * pending requests, binds the traded-volumes chart, the two per-venue detail charts and the grid
 * to the logic's results, then drills down to the date of the most recent data. The traded-volumes
 * chart's visibility doubles as an "already bound" flag: OnData sets it visible after binding, and
 * OnClear hides it again. Changing the time period clears and re-requests; clicking a column or
 * the today button drills down to another date.
 */
using System;

using System.Windows;
using System.Windows.Controls;
using System.Windows.Controls.Primitives;
using System.Windows.Data;


using WPF.Common;


using ZALNORO.Client.Core.Cmd.Managed;
using ZALNORO.Client.Core.Cmd.Managed.FieldsAndTopics;

using System.Security;

using System.Windows.Input;

using WPF.SecInfo;

using System.Windows.Media.Animation;



using Visifire.Charts;



namespace WPF.SecInfo.SecurityInfo
{
    /// <summary>
    /// the View
    /// </summary>
    public partial class MarketFragmentationComponent : ZalnoroComponent
    {
        MarketFragmentationLogic m_logic;
        /// <summary>
        /// Never placed in the layout; it only serves as the data context of
        /// m_drillDownDetailLabel, so the other methods change the label's text through it.
        /// </summary>
        TextBlock m_drillDownDetailText;

        // Constructor...
        public MarketFragmentationComponent()
        {
            InitializeComponent();
            m_logic = new MarketFragmentationLogic();

            m_drillDownDetailText = new TextBlock();
            TimePeriodCB.DataContext = TimePeriod.Periods;
            StatusLabel.DataContext = m_logic.StatusText;
            m_drillDownDetailLabel.DataContext = m_drillDownDetailText;

            m_tradedVolumesChart.Visibility = System.Windows.Visibility.Hidden;

            m_detailTabControl.Visibility = System.Windows.Visibility.Hidden;

            m_showTodayButton.Visibility = System.Windows.Visibility.Collapsed;

            // The detail charts and the grid show each venue's row for the selected date.
            DataSeries marketShare = MultiChart.CreateSeries(RenderAs.Pie, "AxisXLabel", SdoField.FieldInstrumentCodeDescription, SdoField.FieldInstrumentCodeSplitVolumePercentage);
            DataSeries averageTradeSize = MultiChart.CreateSeries(RenderAs.Column, "AxisXLabel", SdoField.FieldInstrumentCodeDescription, SdoField.FieldVwapPrice);
            // A Binding with no path binds DataSource to the series' inherited DataContext, so the
            // later assignment of CurrentVerticalSlice to each chart's DataContext feeds both
            // series.
            marketShare.SetBinding(DataSeries.DataSourceProperty, new Binding());
            averageTradeSize.SetBinding(DataSeries.DataSourceProperty, new Binding());
            m_marketSharePerVenueChart.Series.Add(marketShare);
            m_averageTradeSizeChart.Series.Add(averageTradeSize);
            foreach (SdoField field in new[] { SdoField.FieldInstrumentCodeDescription, SdoField.FieldU32SaleValue, SdoField.FieldU32SaleVolume,
                SdoField.FieldAggregatedSaleTrades, SdoField.FieldVwapPrice, SdoField.FieldU32OffMarketSaleValue, SdoField.FieldMarketValueShareRate,
                SdoField.FieldInstrumentCodeSplitVolumePercentage })
            {
                // The header drops the first five characters of the enum name, e.g. FieldVwapPrice
                // becomes VwapPrice, and the binding indexes each row by the field's numeric value
                // in brackets.
                m_grid.Columns.Add(new DataGridTextColumn { Header = field.ToString().Substring(5), Binding = new Binding("[" + (ushort)field + "]") });
            }
        }

        public override bool OnData(SDO sdo, int? nRequestID)
        {
            // send the data to the logic layer (all the fun logic bits happen there)
            m_logic.OnData(sdo, nRequestID);

            // A visible chart means this load was already bound, and pending requests mean more
            // data is still due; either way binding is skipped, so it runs once per completed
            // load.
            if (m_tradedVolumesChart.Visibility == System.Windows.Visibility.Visible ||
                m_logic.HasPendingRequests())
            {
                return false;
            }

            // logic is done! lets bind data
            m_tradedVolumesChart.Visibility = System.Windows.Visibility.Visible;
            m_drillDownDetailText.Text = "Select a column for details";
            
            if ((TimePeriodCB.SelectedValue as TimePeriod).TimeSeriesType == TimeSeriesType.Intraday)
            {
                // The today shortcut is offered only for intraday periods.
                m_showTodayButton.Visibility = System.Windows.Visibility.Visible;
            }

            m_tradedVolumesChart.DataContext = m_logic.TimeSeriesDataPoints;
            // Scrolls the x axis to its end so the latest points are in view.
            m_tradedVolumesChart.AxesX[0].ScrollBarOffset = 1.0;

            m_averageTradeSizeChart.DataContext = m_logic.CurrentVerticalSlice;
            m_marketSharePerVenueChart.DataContext = m_logic.CurrentVerticalSlice;

            m_grid.DataContext = m_logic.CurrentVerticalSlice;

            // Set some general data field ..
            foreach (Axis dataPoint in m_tradedVolumesChart.AxesX)
            {
                // Axis labels and series x values both use the selected period's format string.
                dataPoint.ValueFormatString = (TimePeriodCB.SelectedValue as TimePeriod).ValueFormatString;
            }

            foreach (DataSeries dataPoint in m_tradedVolumesChart.Series)
            {
                dataPoint.XValueFormatString = (TimePeriodCB.SelectedValue as TimePeriod).ValueFormatString;
            }

            // Opens the detail tab on the newest date that has data rather than on today.
            SetDrillDownDate(m_logic.GetDateForMostRecentAvailableData());
            return false;
        }


        /// <summary>
        /// Hiding the chart resets the flag checked in OnData, so the next completed load binds
        /// again; the result comes from the logic layer.
        /// </summary>
        public override bool OnClear()
        {
            m_tradedVolumesChart.DataContext = null;
            m_averageTradeSizeChart.DataContext = null;
            m_marketSharePerVenueChart.DataContext = null;

            m_tradedVolumesChart.Visibility = System.Windows.Visibility.Hidden;
            m_detailTabControl.Visibility = System.Windows.Visibility.Hidden;

            m_drillDownDetailText.Text = "";
            m_showTodayButton.Visibility = System.Windows.Visibility.Collapsed;

            return m_logic.OnClear();
        }


        public override bool OnRequest()
        {
            // Without a security navigation editor nothing is requested and false is returned.
            SecNavEdit secNavEdit = GetSecNavEdit(13317u);
            if (secNavEdit == null)
            {
                return false;
            }

            TimeSeriesRequest request = new TimeSeriesRequest();
            secNavEdit.BuildRequest(request);
            
            // Requests relative to today for the selected period; this component is passed along
            // with the request.
            return m_logic.OnRequest(request, (TimePeriodCB.SelectedValue as TimePeriod), DateTime.Today, this);
        }

        private void TimePeriodCB_SelectionChanged(object sender, SelectionChangedEventArgs e)
        {
            // Clearing first hides the chart, so data for the new period gets bound instead of
            // being ignored.
            OnClear();
            OnRequest();
        }
        private void SetDrillDownDate(DateTime dt)
        {   
            m_logic.SetSelectedTimeSeriesDate(dt);
            m_detailTabControl.Visibility = System.Windows.Visibility.Visible;
            m_drillDownDetailText.Text = "Details for the " +  (TimePeriodCB.SelectedValue as TimePeriod).ToString(dt);
        }

        private void StackedColumn_DataSeries_MouseLeftButtonUp(object sender, MouseButtonEventArgs e)
        {
            var d = (sender as Visifire.Charts.DataPoint);

            // A data point with no x value falls back to the current time.
            DateTime dt = (DateTime)(d.XValue ?? DateTime.Now);

            SetDrillDownDate(dt);
        }

        private void ShowTodayButton_Click(object sender, RoutedEventArgs e)
        {
            SetDrillDownDate(DateTime.Today);
        }
    }
}
