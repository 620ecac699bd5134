/*
 * Turns API method names and parameter sets into requests on the ZalteRen RequestManager and
 * relays their results as ZalteRenData. The constructor registers metadata for three methods:
 * whether updates are supported, which parameters may be sent and which column groups to ask for.
 * RequestData gives each request a RequestItem under a new id, builds and executes the request,
 * and binds its DataReady and DataUpdate events to that item. The handlers read the rows,
 * overwrite fields of failed column groups with "#N/A", and pass the rows with a
 * field-name-to-index map to the caller's delegates. The group error columns come from
 * GetAPIAvailableColumns, so blanking only takes effect for a method after that call.
 */
using System;
using System.Collections.Generic;
using System.Linq;
using ZalteRen;

namespace TelnoTo
{
    /// <summary>
    /// Wraps the ZALNORO request API: owns the per-method metadata, the live requests keyed by
    /// request id, and the error-column maps learned from each method's field list.
    /// </summary>
    class ZalteRenInvoker
    {
        public ZalteRenInvoker()
        {
            // Each registration sets update support, the parameter names RequestDataImpl may pass
            // on, and the column groups that are requested and checked for errors. Only
            // PricingWatchListGet names groups, so only its rows can be blanked.
            mMetaData.Add("PricingQuoteExGet",
                new ZalteRenMetaData(supportUpdate: true,
                    supportedParameter: new HashSet<string>()
                    {
                        "SecurityCode",
                        "Exchange",
                        "DataSource"
                    },
                    columnGroup: new List<string>() { }));
            mMetaData.Add("PricingQuoteExtraGet",
                new ZalteRenMetaData(supportUpdate: false,
                    supportedParameter: new HashSet<string>()
                    {
                        "SecurityCode",
                        "Exchange"
                    },
                    columnGroup: new List<string>() { }));
            mMetaData.Add("PricingWatchListGet",
                new ZalteRenMetaData(supportUpdate: true,
                                      supportedParameter: new HashSet<string>()
                                      {
                                          "SecurityCode",
                                          "Exchange",
                                          "DataSource"
                                      },
                                      columnGroup: new List<string>()
                                        {
                                            "Quote",
                                            "SecInfo",
                                            "SecInfoEx",
                                            "Extra",
                                            "SecurityExtra",
                                            "TradeHistory",
                                            "FinancialData"
                                        }
                                     )
                                  );
        }

        /// <summary>
        /// Returns the new id, counted up from 0, or -1 when anything throws; Requests treats a
        /// negative id as failure.
        /// </summary>
        public int RequestData(string method, Dictionary<string, string[]> parameters, RtdDataReadyDelegate dataReadyDelegate, RtdDataUpdateDelegate dataUpdateDelegate)
        {
            try
            {
                var requetId = getNextRequestId();
                RequestItem item = new RequestItem(method, parameters, requetId, dataReadyDelegate, dataUpdateDelegate);
                mRequestItems[requetId] = item;
                RequestDataImpl(item);
                return requetId;
            }
            catch (Exception)
            {
            }
            return -1; //bad request
        }
        /// <summary>
        /// Builds a request without executing it, only to read its field list, then rebuilds the
        /// method's error-column map from it; returns the raw field object.
        /// </summary>
        public object GetAPIAvailableColumns(string strAPIMethod)
        {
            Request request = mRequestManager.CreateMethod(
                                              mService,
                                              mServer,
                                              strAPIMethod,
                                              RequestDataType.HistoricalOnly
                                             );

            object o = request.Output.DataRows.GetAvailableFields();
           UpdateAllErrorColumnFields(strAPIMethod, (o as Array), GetColumnGroup(strAPIMethod));
            return o;
        }

        /// <summary>
        /// Adds each text as a repeated SecurityText parameter and reads five named columns per
        /// result row. Returns null when the state is not DataReady right after Execute, when no
        /// row array comes back, or when anything throws, including an ErrorNumber that is not a
        /// boxed int.
        /// </summary>
        public List<SecurityGuessResult> SecurityGuess(string[] securities)
        {
            try
            {
                Request request = mRequestManager.CreateMethod(
                                                  mService,
                                                  mServer,
                                                  "SecurityGuess",
                                                  RequestDataType.HistoricalOnly
                                                 );
                foreach (string security in securities)
                {
                    request.Input.Parameters.Add("SecurityText", security);
                }
                request.Execute();
                if (request.RequestState == RequestState.DataReady)
                {
                    string[] topics = { "SecurityCode", "Exchange", "DataSource", "Board", "ErrorNumber" };
                    object o = request.Output.DataRows.GetRows(topics, -1, -1);
                    object[,] rows = o as object[,];
                    if (rows != null)
                    {
                        List<SecurityGuessResult> results = new List<SecurityGuessResult>();
                        for (int i = 0; i < rows.GetLength(0); i++)
                        {
                            string securityCode = rows[i, 0] as string;
                            string exchange = rows[i, 1] as string;
                            string dataSource = rows[i, 2] as string;
                            string board = rows[i, 3] as string;
                            int errorNumber = (int)rows[i, 4];
                            var result = new SecurityGuessResult(securityCode, exchange, dataSource, board, errorNumber);
                            results.Add(result);
                        }
                        return results;
                    }
                }
            }
            catch (Exception)
            {
            }
            return null;
        }

        /// <summary>
        /// Stops updates for a known id; the id is removed either way, and unknown ids are ignored.
        /// </summary>
        public void StopWatchingUpdates(int requestId)
        {
            RequestItem requestItem;
            if (mRequestItems.TryGetValue(requestId, out requestItem))
            {
                requestItem.Request.StopWatchingUpdates();
            }
            mRequestItems.Remove(requestId);
        }

        public void Reset()
        {
           // Replaces the manager used for later requests; items already in mRequestItems keep
           // their requests.
           mRequestManager = new RequestManager();
        }

        /// <summary>
        /// Maps each field name to its position, so Bid and Ask give Bid 0 and Ask 1; null,
        /// non-array or empty input gives null, and a repeated name throws.
        /// </summary>
        Dictionary<string, int> ConvertAvailableFields(Object o)
        {
            Object[] fields = o as Object[];
            if (fields != null && fields.Length > 0)
            {
                Dictionary<string, int> availableFields = new Dictionary<string, int>();
                for (int i = 0; i < fields.Length; i++)
                {
                    availableFields.Add((string)fields[i], i);
                }
                return availableFields;
            }
            return null;
        }
        /// <summary>
        /// Closes over value so a parameterless event handler still knows which RequestItem it
        /// belongs to.
        /// </summary>
        private static Action Bind<T>(Action<T> action, T value)
        {
            return () => action.Invoke(value);
        }

        void onDataReadyEvent(RequestItem requestItem)
        {
            try
            {
                // Rows are fetched for the full available field list, so row columns line up with
                // the fields array used for error blanking.
                Object fields = requestItem.Request.Output.DataRows.GetAvailableFields();
                Object o = requestItem.Request.Output.DataRows.GetRows(fields, -1, -1);
                object[,] rows = o as object[,];
                if (rows != null)
                {
                    PreprocessDataForErrors(requestItem.Method, (fields as Array), rows);
                    // The field map is built once per request and reused for later ready events.
                    if (requestItem.AvailableFieldsForDataRows == null)
                    {
                        requestItem.AvailableFieldsForDataRows =
                            ConvertAvailableFields(requestItem.Request.Output.DataRows.GetAvailableFields());
                    }
                    // If no map could be built, the rows are dropped without calling the delegate.
                    if (requestItem.AvailableFieldsForDataRows != null)
                    {
                        var iressdata = new ZalteRenData();
                        iressdata.mMethod = requestItem.Method;
                        iressdata.mFields = requestItem.AvailableFieldsForDataRows;
                        iressdata.mData = rows;
                        requestItem.DataReadyDelegate(iressdata);
                    }
                }
            }
            catch (Exception)
            {
            }
        }
        /// <summary>
        /// For each column group with a known error column, any row whose error value is a nonzero
        /// int gets every field that starts with the group name and a slash set to "#N/A". With
        /// group Quote, error column 3 and data[i,3] = 5, Quote/Bid, Quote/Ask and
        /// Quote/ErrorNumber itself become "#N/A", while SecInfo fields stay.
        /// </summary>
        void PreprocessDataForErrors(string method, Array fields, object[,] data)
        {
            List<string> columnGroups = GetColumnGroup(method);
            if (columnGroups.Count > 0)
            {
                Dictionary<string, int> map = GetErrorColumnGroupMap(method);
                foreach (var group in columnGroups)
                {
                    int errorColumn = -1;
                    // Groups stored as -1, with no ErrorNumber field, are skipped, as are groups
                    // missing from the map, which stays empty until GetAPIAvailableColumns has
                    // run.
                    if(map.TryGetValue(group, out errorColumn) && errorColumn>=0)
                    {
                        var rowCount = data.GetLength(0);
                        for (int i = 0; i < rowCount; i++)
                        {
                            if (data[i, errorColumn] != null && ((int)(data[i, errorColumn]) != 0))
                            {
                                for (int j = 0; j < fields.Length; j++)
                                {
                                    if (((string)fields.GetValue(j)).IndexOf(group+"/") == 0)
                                    {
                                        data[i, j] = "#N/A";
                                    }
                                }
                            }
                        }
                    }
                }
            }
        }

        /// <summary>
        /// Clears and refills the map in place. GetErrorColumnGroupMap hands back the metadata's
        /// own dictionary for known methods, so the result persists there; for unknown methods it
        /// goes into a throwaway dictionary.
        /// </summary>
        void UpdateAllErrorColumnFields(string ApiMethod, Array fields, List<string> columGroups)
        {
            Dictionary<string, int> errorColumns = GetErrorColumnGroupMap(ApiMethod);
            errorColumns.Clear();
            if (columGroups.Count > 0)
            {
                foreach (string group in columGroups)
                {
                    int columIndex = -1;
                    string errorNumberField = group + "/ErrorNumber";
                    for (int i = 0; i < fields.Length; i++)
                    {
                        string field = (string)fields.GetValue(i);
                        // IndexOf equal to 0 is a prefix test, so the first field starting with,
                        // say, Quote/ErrorNumber wins; with no match the group is stored as -1.
                        if (field.IndexOf(errorNumberField) == 0)
                        {
                            columIndex = i;
                            break;
                        }
                    }
                    errorColumns.Add(group, columIndex);
                }
            }
        }
        void onDataUpdateEvent(RequestItem requestItem)
        {
            try
            {
                // Pending update rows are taken and removed, so each update is delivered once.
                Object o = requestItem.Request.Output.UpdateRows.GetRowsAndRemove(-1);
                object[,] rows = o as object[,];
                if (rows != null)
                {
                    var availableFields = requestItem.Request.Output.DataRows.GetAvailableFields();
                    // Error blanking finds columns through the DataRows field list, while the map
                    // handed on comes from UpdateRows, so both lists are expected to share a
                    // column order.
                    PreprocessDataForErrors(requestItem.Method, (availableFields as Array), rows);
                    if (requestItem.AvailableFieldsForUpdateRows == null)
                    {
                        requestItem.AvailableFieldsForUpdateRows =
                            ConvertAvailableFields(requestItem.Request.Output.UpdateRows.GetAvailableFields());
                    }
                    if (requestItem.AvailableFieldsForUpdateRows != null)
                    {
                        var iressdata = new ZalteRenData();
                        iressdata.mMethod = requestItem.Method;
                        iressdata.mFields = requestItem.AvailableFieldsForUpdateRows;
                        iressdata.mData = rows;
                        requestItem.DataUpdateDelegate(iressdata);
                    }
                }
            }
            catch (Exception)
            {
            }
        }
        void onDataErrorEvent(RequestItem requestItem)
        {
        }

        /// <summary>
        /// Post-increment: the first id is 0, then 1, 2 and so on.
        /// </summary>
        int getNextRequestId()
        {
            return mNextRequestId++;
        }

        /// <summary>
        /// Unknown methods count as not updatable and fall back to HistoricalOnly.
        /// </summary>
        bool IsUpdateSupported(string method)
        {
            ZalteRenMetaData data;
            return mMetaData.TryGetValue(method, out data) ? data.SupportUpdate : false;
        }
        /// <summary>
        /// Unknown methods accept no parameters, so none are sent for them.
        /// </summary>
        bool IsParameterSupported(string method, string parameterName)
        {
            ZalteRenMetaData data;
            return mMetaData.TryGetValue(method, out data) ? data.SupportParameter(parameterName) : false;
        }
        /// <summary>
        /// Returns the metadata's own list, not a copy, or a new empty list for unknown methods.
        /// </summary>
        List<string> GetColumnGroup(string method)
        {
            List<string> columnGroup = new List<string>();
            ZalteRenMetaData data;
            if (mMetaData.TryGetValue(method, out data))
            {
                columnGroup = data.mColumnGroup;
            }
            return columnGroup;
        }
        /// <summary>
        /// Shares like GetColumnGroup: writes to the returned map persist only for known methods.
        /// </summary>
        Dictionary<string, int> GetErrorColumnGroupMap(string method)
        {
            Dictionary<string, int> errorColumnGroupMap = new Dictionary<string, int>();
            ZalteRenMetaData data;
            if (mMetaData.TryGetValue(method, out data))
            {
                errorColumnGroupMap = data.mErrorColumnGroupMap;
            }
            return errorColumnGroupMap;
        }
        

        void RequestDataImpl(RequestItem requestItem)
        {
            var method = requestItem.Method;
            var parameters = requestItem.Parameters;
            
            // Update-capable methods ask for history plus live updates.
            RequestDataType requestDataType = IsUpdateSupported(method)
                ? RequestDataType.HistoricalAndUpdates
                : RequestDataType.HistoricalOnly;

            Request request = mRequestManager.CreateMethod(
                                                 mService,
                                                 mServer,
                                                 method,
                                                 requestDataType
                                                );

            requestItem.Request = request;
            // Each event is bound to this item so its handler can reach the method name, the field
            // caches and the delegates.
            request.DataReady += new DataReadyDelegate(Bind(new Action<RequestItem>(onDataReadyEvent), requestItem).Invoke);
            request.DataUpdate += new DataUpdateDelegate(Bind(new Action<RequestItem>(onDataUpdateEvent), requestItem).Invoke);
            request.DataError += new DataErrorDelegate(Bind(new Action<RequestItem>(onDataErrorEvent), requestItem).Invoke);

            // need to set wait for response to false!!!
            request.Input.Header.Set("WaitForResponse", false, 0);

            // Parameters outside the method's supported set are left out, and each value of a kept
            // key is added on its own, so SecurityCode with values A and B adds two SecurityCode
            // entries.
            foreach (var parameter in parameters)
            {
                var parameterName = parameter.Key;
                if (IsParameterSupported(method, parameterName))
                {
                    foreach (var parameterValue in parameter.Value)
                    {
                        request.Input.Parameters.Add(parameterName, parameterValue);
                    }
                }

            }
            var columnGroup = GetColumnGroup(method);
            // Each column group is sent as a repeated ColumnGroup parameter.
            if (columnGroup.Count > 0)
            {
                foreach (var group in columnGroup)
                {
                    request.Input.Parameters.Add("ColumnGroup", group);
                }
            }
            request.Execute();
        }


        #region private data

        /// <summary>
        /// Per-request state: the library request, the caller's callbacks and the field maps cached
        /// on the first ready and first update events.
        /// </summary>
        class RequestItem
        {
            public RequestItem(string method, Dictionary<string, string[]> parameters, int id, RtdDataReadyDelegate dataReadyDelegate, RtdDataUpdateDelegate dataUpdateDelegate)
            {
                Method = method;
                Parameters = parameters;
                Id = id;
                DataReadyDelegate = dataReadyDelegate;
                DataUpdateDelegate = dataUpdateDelegate;
            }

            public Dictionary<string, int> AvailableFieldsForDataRows
            {
                get;
                set;
            }

            public Dictionary<string, int> AvailableFieldsForUpdateRows
            {
                get;
                set;
            }
            public String Method
            {
                get;
                private set;
            }
            public Dictionary<string, string[]> Parameters
            {
                get;
                private set;
            }
            public int Id //assigned by User/invoker
            {
                get;
                private set;
            }
            public Request Request //assigned by invoker
            {
                get;
                set;
            }
            public RtdDataReadyDelegate DataReadyDelegate
            {
                get;
                private set;
            }
            public RtdDataUpdateDelegate DataUpdateDelegate
            {
                get;
                private set;
            }
        }
        /// <summary>
        /// Describes one API method; only mErrorColumnGroupMap's contents change after
        /// construction, through UpdateAllErrorColumnFields.
        /// </summary>
        class ZalteRenMetaData
        {
            HashSet<string> mSupportedParameter;
            public ZalteRenMetaData(bool supportUpdate,
                HashSet<string> supportedParameter,
               List<string> columnGroup)
            {
                SupportUpdate = supportUpdate;
                mSupportedParameter = supportedParameter;
                mColumnGroup = columnGroup;
                // Starts empty, so error blanking is off until the field list has been read.
                mErrorColumnGroupMap = new Dictionary<string, int>();
            }
            public bool SupportUpdate
            {
                get;
                private set;
            }
            public bool SupportParameter(string parametername)
            {
                return mSupportedParameter.Contains(parametername);
            }
            public List<string> mColumnGroup
            {
                get;
                private set;
            }
            public Dictionary<string, int> mErrorColumnGroupMap
            {
                get;
                private set;
            }
        }
        /// <summary>
        /// Live requests by id, added by RequestData and removed by StopWatchingUpdates.
        /// </summary>
        Dictionary<int, RequestItem> mRequestItems = new Dictionary<int, RequestItem>();

        const string mService = "ZALNORO";

        const string mServer = "";

        /// <summary>
        /// Starts at 0 and only grows, through getNextRequestId.
        /// </summary>
        int mNextRequestId;
        // Used to make batches of requests.
        RequestManager mRequestManager = new RequestManager();

        Dictionary<string, ZalteRenMetaData> mMetaData = new Dictionary<string, ZalteRenMetaData>();
        #endregion

    }
}
