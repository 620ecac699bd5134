/*
 * Requests time series data for one security from each data source of its exchange that is not
 * merged, and also requests quote data when the period is daily. Replies are gathered per request
 * by a PacketManager and kept as one row collection per data source, ordered by the order in which
 * the sources were requested. The constructor sets up the type map and the calculated fields that
 * turn packets into rows. SetSelectedTimeSeriesDate copies the rows of every source for one date
 * into a slice store, whose change handler recomputes each row's share of the summed sale value.
 * Quote data without a request id updates today's row of the matching source. Callers go through
 * OnRequest, then OnData for each packet (which leads to OnResponse), and OnClear to reset.
 */
using System;
using System.Collections.Generic;
using System.Linq;
using System.Collections.ObjectModel;
using System.Windows;
using System.Windows.Controls;

using ZALNORO.Client.Core.Cmd.Managed;
using ZALNORO.Client.Core.Cmd.Managed.FieldsAndTopics;

namespace WPF.SecInfo.SecurityInfo
{
    public class MarketFragmentationLogic
    {
        /// <summary>
        /// Each entry names the target field, the source fields it reads and a function of the row;
        /// OnResponse passes this set to ToRowsWithCalculatedFields, so it must exist before any
        /// response arrives.
        /// </summary>
        void AddCalculatedFields()
        {
            m_timeSeriesCellCalculatedFields = new CalculatedFields();
            m_timeSeriesCellCalculatedFields
                .AddCalculatedField(SdoField.FieldU32OffMarketSaleValue,
                    new SdoField[] { SdoField.FieldU32SaleValue, SdoField.FieldU32MarketSaleValue },
                    (SDORow row) => { return ((double)row[SdoField.FieldU32SaleValue] - (double)row[SdoField.FieldU32MarketSaleValue]); }
                    )
                .AddCalculatedField(SdoField.FieldVwapPrice,
                    new SdoField[] { SdoField.FieldU32SaleValue, SdoField.FieldU32SaleVolume },
                    (SDORow row) => { 
                        // Volume is read as int, matching its int entry in the type map; e.g. sale
                        // value 1000 and volume 40 give 25, while a volume of 0 gives 0 instead of
                        // dividing by zero.
                        int vol = (int)row[ZALNORO.Client.Core.Cmd.Managed.FieldsAndTopics.SdoField.FieldU32SaleVolume];   
                        if (vol > 0)
                            return (double)row[ZALNORO.Client.Core.Cmd.Managed.FieldsAndTopics.SdoField.FieldU32SaleValue] / vol;
                        else
                            return 0;
                    }
                    )
                .AddCalculatedField(SdoField.FieldInstrumentCodeDescription,
                    new SdoField[] { SdoField.FieldExchange, SdoField.FieldDataSource },
                    (SDORow row) => 
                    {
                        String codeDesc;
                        // The description comes back through codeDesc, built from the row's
                        // exchange and data source strings; the as-casts give null for values that
                        // are not strings.
                        AccessWrapper.GetDataSourceDesc(row[SdoField.FieldExchange] as String, row[SdoField.FieldDataSource] as String, out codeDesc);
                        return codeDesc;
                    }
                    )
                .AddCalculatedField(SdoField.FieldMarketValueShareRate,
                    new SdoField[] { SdoField.FieldU32SaleValue, SdoField.FieldTurnover },
                    (SDORow row) =>
                    {
                        // Ratio of turnover to sale value, e.g. sale value 200 and turnover 1000
                        // give 5; a sale value of 0 or less gives 0.
                        double val = (double)row[SdoField.FieldU32SaleValue];
                        double marketVal = (double)row[SdoField.FieldTurnover];
                        if (val > 0.0)
                            return marketVal / val;
                        else
                            return 0;
                    }
                    );
        }

        /// <summary>
        /// Pairs each time series field with a type and a default value; the double and int casts
        /// in the calculated fields rely on these types, and the date default is today as of
        /// construction.
        /// </summary>
        void AddTypeMaps()
        {
            m_timeSeriesCellsTypeMap = new SDOFieldTypeMap();
            m_timeSeriesCellsTypeMap.Field<double>(SdoField.FieldU32SaleValue, 0.0)
                .Field<double>(SdoField.FieldTurnover, 0.0)
                .Field<int>(SdoField.FieldAggregatedSaleTrades, 0)
                .Field<int>(SdoField.FieldU32SaleVolume, 0)
                .Field<double>(SdoField.FieldU32MarketSaleValue, 0.0)
                .Field<double>(SdoField.FieldU32MarketSaleVolume, 0.0)
                .Field<DateTime>(SdoField.FieldLastTradeDate, DateTime.Today)
                ;
        }

        /// <summary>
        /// Event handlers on the packet manager are attached before any request can be made, and
        /// the field set-up runs before any packet can be turned into rows.
        /// </summary>
        public MarketFragmentationLogic()
        {
            m_timeSeriesDataSources = new ObservableCollection<ObservableCollection<SDORowWithCalculatedFields>>();
            m_selectedTimeSeriesVerticalSlice = new SDODataStore();
            m_statusText = new TextBlock();
            m_requestedDataSources = new List<string>();

            m_packetManager = new PacketManager();
            m_packetManager.Response += this.OnResponse;
            m_packetManager.AllResponsesReceived += this.OnAllResponsesReceived;

            AddCalculatedFields();
            AddTypeMaps();

            // Whenever any quote has a change in sale volume for any row, make sure it's
            // reflected in the split volume % value
            m_selectedTimeSeriesVerticalSlice.OnDataChanged += delegate(object sender, DataChangedEventArgs e) {
                // Only a change to sale value starts a recompute, so writing the percentage field
                // below does not start the sum again. Each row's share is its sale value over the
                // total of all slice rows, e.g. 300 and 100 give 0.75 and 0.25; if the total is 0
                // or less, the percentages keep their old values.
                SDODataStore store = sender as SDODataStore;
                if (e.Field == ZALNORO.Client.Core.Cmd.Managed.FieldsAndTopics.SdoField.FieldU32SaleValue)
                {
                    double total = 0;
                    foreach (SDORowWithCalculatedFields row in store)
                    {
                        total += (double)(row[(ushort)SdoField.FieldU32SaleValue]);
                    }
                    if (total > 0.0)
                    {
                        foreach (SDORowWithCalculatedFields row in store)
                        {
                            double val = (double)row[(ushort)SdoField.FieldU32SaleValue];
                            row[(ushort)SdoField.FieldInstrumentCodeSplitVolumePercentage] = val / total;
                        }
                    }
                }
            };
        }

        /// <summary>
        /// True while any request registered by OnRequest has not yet had its last packet or an
        /// error packet.
        /// </summary>
        public bool HasPendingRequests()
        {
            return m_packetManager.HasPendingRequests();
        }

        /// <summary>
        /// One inner collection per data source, ordered as the sources were requested.
        /// </summary>
        public ObservableCollection<ObservableCollection<SDORowWithCalculatedFields>> TimeSeriesDataPoints
        {
            get
            {
                return m_timeSeriesDataSources;
            }
        }

        /// <summary>
        /// The store built in the constructor, handed out as a row collection.
        /// </summary>
        public ObservableCollection<SDORowWithCalculatedFields> CurrentVerticalSlice
        {
            get
            {
                return m_selectedTimeSeriesVerticalSlice;
            }
        }

        /// <summary>
        /// The constructor creates this block; OnRequest sets its text to "Processing..." while
        /// requests are pending, and it is cleared when all responses are in or on OnClear.
        /// </summary>
        public TextBlock StatusText
        {
            get
            {
                return m_statusText;
            }
        }

        /// <summary>
        /// Scans every row of every source for the latest trade date; a null date counts as
        /// DateTime.MinValue, and with no rows the result is DateTime.MinValue.
        /// </summary>
        public DateTime GetDateForMostRecentAvailableData()
        {
            DateTime r = DateTime.MinValue;
            foreach (ObservableCollection<SDORowWithCalculatedFields> coll in m_timeSeriesDataSources)
            {
                foreach (SDORowWithCalculatedFields srwcf in coll)
                {
                    DateTime d = (DateTime)(srwcf[(ushort)SdoField.FieldLastTradeDate] ?? DateTime.MinValue);
                    if (d > r)
                    {
                        r = d;
                    }
                }
            }
            return r;
        }

        /// <summary>
        /// Rebuilds the slice from scratch: it is cleared first, then every row whose trade date
        /// equals the given value exactly, time of day included, is added.
        /// </summary>
        public void SetSelectedTimeSeriesDate(DateTime dateTime)
        {
            m_selectedTimeSeriesVerticalSlice.Clear();
            m_selectedTimeSeriesDate = dateTime;

            foreach (ObservableCollection<SDORowWithCalculatedFields> coll in m_timeSeriesDataSources)
            {
                foreach (SDORowWithCalculatedFields srwcf in coll)
                {
                    if (srwcf[(ushort)SdoField.FieldLastTradeDate].Equals(dateTime))
                    {
                        // The first row of each collection supplies the data source and exchange
                        // for the matching row, so every slice row carries the two fields the
                        // description calculation reads.
                        srwcf[(ushort)SdoField.FieldDataSource] = coll[0][(ushort)SdoField.FieldDataSource];
                        srwcf[(ushort)SdoField.FieldExchange] = coll[0][(ushort)SdoField.FieldExchange];
                        m_selectedTimeSeriesVerticalSlice.Add(srwcf);
                    }
                }
            }
        }

        /// <summary>
        /// Returns false only when there are no securities, and true otherwise, even if no request
        /// could be sent. Only the first security's exchange is used to look up data sources, and
        /// one TimeSeriesRequest object is reused for every source.
        /// </summary>
        public bool OnRequest(Request requestBase, TimePeriod selectedTimePeriod, DateTime endDate, WPFComponent component)
        {
            if ((requestBase.Securities == null) || (requestBase.Securities.Length == 0))
            {
                return false;
            }

            // Kept so that OnData only applies unsolicited quote updates after a daily request.
            m_lastRequestedTimePeriod = selectedTimePeriod;
            Request request = null;
            SdoTopic topicId = SdoTopic.TimeSeries;
            request = new TimeSeriesRequest();
            (request as TimeSeriesRequest).Securities = requestBase.Securities;
            (request as TimeSeriesRequest).CodeChangeNotify = true;
            (request as TimeSeriesRequest).ConsultAll = false;
            (request as TimeSeriesRequest).TimeSeriesType = (int)(selectedTimePeriod.TimeSeriesType);
            TimeSeriesRequest tsRequest = (request as TimeSeriesRequest);
            // The start date is the end date moved back by the period's months, e.g. three months
            // for the daily period; both dates go out as yyyymmdd integers with the times set to
            // 0.
            DateTime startDate = selectedTimePeriod.GetStartDate(endDate);
            tsRequest.EndDate = endDate.GetDateAsInt();
            tsRequest.StartDate = startDate.GetDateAsInt();
            tsRequest.EndTime = 0;
            tsRequest.StartTime = 0;

            // keep a list of requested data sources
            // we will use this list to work out insert position for each returned topic
            string exchangeAndDataSource = tsRequest.Securities[0].Exchange;
            string[] outDataSourceSet = null;
            // If the lookup fails or finds no sources, nothing is sent and the status text ends up
            // empty.
            if (AccessWrapper.GetDataSourceSet(exchangeAndDataSource, ref outDataSourceSet))
            {
                if ((outDataSourceSet != null) && (outDataSourceSet.Length > 0))
                {
                    for (int i = 0; i < outDataSourceSet.Length; ++i)
                    {
                        // A source is skipped when the "exchange@source" name is reported as
                        // merged.
                        if (!AccessWrapper.IsMerged(exchangeAndDataSource + "@" + outDataSourceSet[i]))
                        {
                            // Each pass overwrites DataSource on the shared request object before
                            // sending it.
                            tsRequest.Securities[0].DataSource = outDataSourceSet[i];

                            int requestID1 = component.RequestData(topicId, tsRequest);
                            // A negative id means nothing was registered; only accepted ids become
                            // pending, and only their sources enter m_requestedDataSources, whose
                            // order decides where responses are inserted.
                            if (requestID1 > -1)
                            {
                                m_packetManager.OnRequest(requestID1);
                                m_requestedDataSources.Add(outDataSourceSet[i]);
                            }

                            // Because this sits inside the source loop, one quote request is sent
                            // for each non-merged source. Quote responses also pass through the
                            // packet manager, but OnResponse ignores them, since their topic is
                            // not TimeSeriesData.
                            if (selectedTimePeriod.TimeSeriesType == TimeSeriesType.Days)
                            {
                                // we've received a request for days
                                // this means consumer is probably live
                                // so in addition to the time series request, we should also
                                // subscribe to the quote topic
                                QuoteRequest qrequest = new QuoteRequest();
                                qrequest.Securities = requestBase.Securities;
                                qrequest.CodeChangeNotify = true;
                                int reqID = component.RequestData(SdoTopic.Quote, qrequest);
                                if (reqID > -1)
                                {
                                    m_packetManager.OnRequest(reqID);
                                }
                            }
                        }
                    }
                }

            }

            // The status reflects whether any request was accepted, counting requests still
            // pending from earlier calls.
            if (m_packetManager.HasPendingRequests())
            {
                m_statusText.Text = "Processing...";
            }
            else
            {
                m_statusText.Text = "";
            }

            return true;
        }

        /// <summary>
        /// Raised by the packet manager when a last packet completes the final pending request.
        /// </summary>
        public void OnAllResponsesReceived()
        {
            m_statusText.Text = "";
        }

        /// <summary>
        /// Handles only responses whose first packet has the TimeSeriesData topic, and drops the
        /// whole response if any packet carries a positive error number. All packets are merged
        /// into one collection, which is then inserted among the existing collections in the order
        /// of m_requestedDataSources.
        /// </summary>
        public void OnResponse(List<SDO> packets, int nRequestId)
        {
            if ((packets.Count > 0) && (packets[0].Topic == SdoTopic.TimeSeriesData))
            {
                // Check for error response
                foreach (SDO sdo in packets)
                {
                    Int32 errorNumber = 0;
                    // GetAt reports whether the field was found; a missing error number counts as
                    // no error.
                    if (sdo.GetAt<Int32>(SdoField.FieldErrorNumber, 0, out errorNumber))
                    {
                        if (errorNumber > 0)
                        {
                            // Received an error response
                            return;
                        }
                    }
                }

                // Turn our response into rows with calculated fields.
                ObservableCollection<SDORowWithCalculatedFields> nextDataSet = new ObservableCollection<SDORowWithCalculatedFields>();

                // Each packet's data source read overwrites this value, so the source taken for
                // the collection comes from the packets.
                string dataSource = "";
                foreach (SDO sdo in packets)
                {
                    // Get the DataSource (time series results only)
                    sdo.GetAt<string>(SdoField.FieldDataSource, 0, out dataSource);

                    // Convert to SDO rows with calculated fields
                    SDORowWithCalculatedFields[] srwcfList = sdo.ToRowsWithCalculatedFields(m_timeSeriesCellsTypeMap, m_timeSeriesCellCalculatedFields);
                    foreach (SDORowWithCalculatedFields srwcf in srwcfList)
                    {
                        nextDataSet.Add(srwcf);
                    }
                }

                // Insert the new row according to the historical requested data source
                // + there is an implicit insert at the end that we don't need to worry about
                int insertPos = 0;
                if (m_requestedDataSources.Count > 0)
                {
                    int requestedDataSourceIndex = 0;
                    // Example: with sources requested as A, B, C and collections for A and C
                    // present, B has index 1; A (0) adds one and C (2) does not, so B goes in at
                    // position 1, between them. A source missing from the list has index -1.
                    requestedDataSourceIndex = m_requestedDataSources.IndexOf(dataSource);
                    foreach (ObservableCollection<SDORowWithCalculatedFields> data in m_timeSeriesDataSources)
                    {
                        if (data.Count > 0)
                        {
                            // Empty collections are not counted, because they have no first row to
                            // name their source.
                            string dataSourceForThisData = data[0].Row[SdoField.FieldDataSource] as string;
                            int thisDataRequestedDataSourceIndex = m_requestedDataSources.IndexOf(dataSourceForThisData);
                            if (requestedDataSourceIndex >= thisDataRequestedDataSourceIndex)
                            {
                                ++insertPos;
                            }
                        }
                    }
                }
                m_timeSeriesDataSources.Insert(insertPos, nextDataSet);
            }
        }


        /// <summary>
        /// Packets with a request id go to the packet manager, which assembles them and raises
        /// Response. Packets without an id are used only for QuoteData after a daily request. The
        /// method always returns true.
        /// </summary>
        public bool OnData(SDO sdo, Nullable<int> nRequestID)
        {
            if (nRequestID != null)
            {
                m_packetManager.OnData(sdo, nRequestID.Value);
            }
            else
            {
                // We will get this if we are watching the chart using the quote topic
                // If we are watching Quote, the newest data in each row will reflect data from quote
                // it should be time order up to today
                if ((nRequestID == null) && (sdo.Topic == SdoTopic.QuoteData) && (m_lastRequestedTimePeriod != null) && (m_lastRequestedTimePeriod.TimeSeriesType == TimeSeriesType.Days))
                {
                    // Reads the first row of the quote packet.
                    SDORow quoteRow = new SDORow(sdo, 0, null);
                    string dataSource = quoteRow[SdoField.FieldDataSource] as string;
                    foreach (ObservableCollection<SDORowWithCalculatedFields> data in m_timeSeriesDataSources)
                    {
                        if ((data.Count > 0) && (data[0].Row[SdoField.FieldDataSource] as string == dataSource))
                        {
                            // The last row of a source is treated as its newest, so the collection
                            // must be in time order; it is updated only if its trade date is
                            // today.
                            SDORowWithCalculatedFields dataToday = data[data.Count - 1];
                            if ((DateTime)dataToday[(ushort)SdoField.FieldLastTradeDate] == DateTime.Today)
                            {
                                foreach (SdoField field in dataToday.Row)
                                {
                                    SdoField fieldToUse = (SdoField)field;
                                    // The time series sale volume field takes the quote's
                                    // aggregated sale trades value; every other field is copied
                                    // from the same field of the quote.
                                    if (field == SdoField.FieldU32SaleVolume)
                                    {
                                        fieldToUse = SdoField.FieldAggregatedSaleTrades;
                                    }
                                    // A field is written only when both values are present and
                                    // differ, so unchanged fields are left alone.
                                    if ((quoteRow[fieldToUse] != null) &&
                                        (dataToday[(UInt16)field] != null) &&
                                        (!dataToday[(UInt16)field].Equals(quoteRow[fieldToUse])))
                                    {
                                        dataToday[(UInt16)field] = quoteRow[fieldToUse];
                                    }
                                }
                            }
                        }
                    }
                }
            }

            return true;
        }

        /// <summary>
        /// The packet manager is reset first; after that, packets for old request ids are ignored,
        /// because OnData drops ids it is not expecting. m_lastRequestedTimePeriod is kept, but
        /// with no collections left, quote data finds nothing to update.
        /// </summary>
        public bool OnClear()
        {
            m_packetManager.OnClear();
            m_timeSeriesDataSources.Clear();
            m_statusText.Text = "";
            m_selectedTimeSeriesVerticalSlice.Clear();
            m_requestedDataSources.Clear();
            return true;
        }

        // Each inner collection holds the time series rows of one data source
        ObservableCollection<ObservableCollection<SDORowWithCalculatedFields>> m_timeSeriesDataSources;

        // The rows of every data source for the selected date
        SDODataStore m_selectedTimeSeriesVerticalSlice;

        /// <summary>
        /// The date last passed to SetSelectedTimeSeriesDate.
        /// </summary>
        DateTime m_selectedTimeSeriesDate;

        TextBlock m_statusText;

        /// <summary>
        /// Set by OnRequest; OnData checks it for the daily type before applying quote data.
        /// </summary>
        TimePeriod m_lastRequestedTimePeriod;

        CalculatedFields m_timeSeriesCellCalculatedFields;
        SDOFieldTypeMap m_timeSeriesCellsTypeMap;

        PacketManager m_packetManager;
        /// <summary>
        /// Data sources in the order their time series requests were accepted; OnResponse uses
        /// IndexOf on it to order the collections, and OnClear empties it.
        /// </summary>
        List<string> m_requestedDataSources;
    }

}
