/*
 * Collects registered request descriptions and sends all of them on each ExecuteRequests pass
 * through a fresh RequestManager. Each new request replaces the entry's previous one. Result
 * events can arrive on another thread, so Success and Error are posted back to the dispatcher
 * captured when the executor was built.
 */
using ZalteRen;
using System;
using System.Collections.Generic;
using System.Runtime.InteropServices;
using System.Windows.Threading;


namespace ExcelAddIn
{
    public class RequestExecutor
    {
        public RequestExecutor()
        {
            // The dispatcher of whichever thread builds the executor; every Success and Error
            // callback is posted to it.
            mMainThreadDispatcher = Dispatcher.CurrentDispatcher;

            mRequestsData = new List<RequestObject>();
        }

        internal void RegisterRequest(RequestObject request)
        {
            mRequestsData.Add(request);
        }

        public void ExecuteRequests()
        {
            try
            {
                mRequestManager = new RequestManager();

                foreach(RequestObject reqData in mRequestsData)
                {
                    // Null on the first pass; on later passes the earlier request stops watching
                    // before its replacement is created.
                    if(reqData.Request != null)
                    {
                        reqData.Request.StopWatchingUpdates();
                    }

                    Request req = mRequestManager.CreateMethod("ZALNORO", "", reqData.RequestName, RequestDataType.HistoricalOnly);

                    foreach(var param in reqData.Parameters)
                    {
                        req.Input.Parameters.Add(param.setting, param.value);
                    }

                    req.DataReady += delegate
                    {
                        mMainThreadDispatcher.BeginInvoke(DispatcherPriority.Normal, reqData.Success);
                    };
                    req.DataError += delegate
                    {
                        mMainThreadDispatcher.BeginInvoke(DispatcherPriority.Normal, reqData.Error);
                    };

                    req.Input.Header.Set("WaitForResponse", false);

                    req.Execute();

                    reqData.Request = req;
                }
            }
            catch(COMException)
            {
                // A COMException ends the whole loop, so entries after the failing one are not
                // sent on this pass.
                Console.Error.WriteLine("An error occurred executing requests");
            }
        }

        #region Private

        private Dispatcher mMainThreadDispatcher;
        private RequestManager mRequestManager;
        private List<RequestObject> mRequestsData;

        #endregion
    }
}
