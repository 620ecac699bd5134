/*
 * RequestManager is a COM-visible factory that turns a service, server and method into a Request
 * once the needed sessions and metadata exist. CreateMethod initializes once, then opens a ZALNORO
 * session and a service session and fetches server and per-method metadata through SOAP calls.
 * Each call tags its request ID with the current ManagerState, and DfsSoapRequest_ResponseVariant
 * finds the matching CreateMethodData by ID, stores the result and wakes the waiting thread.
 * Server and method metadata are cached in dictionaries guarded by m_semaCreateMethod, and one
 * thread fetches each entry while others block on that entry's event. Session restarts are queued,
 * and only the head of the queue is dispatched at a time.
 */
namespace ZalteRen
{
    using DfsCmd;
    using DfsZalnoro;
    using Microsoft.Win32;
    using System;
    using System.Collections.Generic;
    using System.ComponentModel;
    using System.Runtime.CompilerServices;
    using System.Runtime.InteropServices;
    using System.Threading;
    using System.Windows.Forms;
    using System.Windows.Threading;

    [ClassInterface(ClassInterfaceType.None), Description("ZalteRen RequestManager class"), ComVisible(true), Guid("EDD1B5EB-8DAD-45E2-8FCE-07A2C93A280C")]
    public partial class RequestManager : IRequestManager
    {
        /// <summary>
        /// Sent as AllowSessionToEndOnAccessChanges in each ServiceSessionStart request, and frozen
        /// once CreateMethod has run.
        /// </summary>
        private bool m_bAllowServerRequestsToEndOnAccessChanges = false;
        /// <summary>
        /// Set at the start of every CreateMethod call, even if initialization then throws; after
        /// that the AllowServerRequestsToEndOnAccessChanges setter refuses changes.
        /// </summary>
        private bool m_bHasCalledCreateMethod = false;
        private const string c_strDWSTokenName = "DesktopWebServicesSessionToken";
        private const string c_strServiceZALNORO = "zalnoro";
        private const float c_fMetaDataRequestTimeout = 60f;
        private const float c_fServiceSessionStartTimeout = 60f;
        private DfsZalnoro.Application m_zalnoroApp = null;
        private bool m_initialized = false;
        /// <summary>
        /// Read from the application object just before the ZALNORO session start. It is sent as
        /// the password there and as the authentication value on each metadata request.
        /// </summary>
        private string m_strDesktopWebServiceSessionToken;
        /// <summary>
        /// Filled after a ZALNORO session start. A null or empty value makes the next
        /// AttemptSessionStartAndGetMethodInfo open a new ZALNORO session.
        /// </summary>
        private string m_strZalnoroSessionKey;
        /// <summary>
        /// Maps the GUID part of an in-flight request ID to its call state so the response callback
        /// can find it; each entry lives for one AttemptSessionStartAndGetMethodInfo call.
        /// </summary>
        private Dictionary<string, CreateMethodData> m_requestIdToCreateMethodData;
        /// <summary>
        /// Per-method metadata keyed by lower-cased service-server-method, e.g.
        /// "svc-srv1-getorders".
        /// </summary>
        private Dictionary<string, MethodMetaData> m_serverAndMethodToMetaData;
        /// <summary>
        /// Session key and method list per lower-cased service-server key; the ZALNORO session
        /// itself is stored under "zalnoro-".
        /// </summary>
        private Dictionary<string, ServerMetaDataAndKey> m_serverToMetaDataAndSessionKey;
        /// <summary>
        /// Acts as a lock around initialization and all three dictionaries. It is never held across
        /// a SOAP wait. Because it is not reentrant, helpers that touch the dictionaries expect the
        /// caller to already hold it and must not wait on it again.
        /// </summary>
        private Semaphore m_semaCreateMethod = new Semaphore(1, 1);
        private object m_restartRequestQueueLock = new object();
        /// <summary>
        /// The head entry is the restart currently dispatched; later entries wait until
        /// DequeueAndExecuteNextRestartRequest removes it.
        /// </summary>
        private Queue<RestartRequestData> m_restartRequestQueue = new Queue<RestartRequestData>();

        [ComVisible(true), Description("Get and Set the AllowServerRequestsToEndOnAccessChanges property")]
        public bool AllowServerRequestsToEndOnAccessChanges
        {
            get
            {
                return this.m_bAllowServerRequestsToEndOnAccessChanges;
            }
            set
            {
                // Throws once any CreateMethod call has started, because sessions opened earlier
                // already carry the old value.
                Util.VerifyThrow(!this.m_bHasCalledCreateMethod, ErrorId.CannotSetAllowServerRequestsToEndOnAccessChangesAfterCreateMethod, null, new string[0]);
                this.m_bAllowServerRequestsToEndOnAccessChanges = value;
            }
        }

        public string ZalnoroSessionKey
        {
            get
            {
                return this.m_strZalnoroSessionKey;
            }
        }

        public RequestManager()
        {
            // Stores the dispatcher of the constructing thread as the shared main-thread
            // dispatcher; Dispatcher.CurrentDispatcher creates one if that thread had none.
            Util.MainThreadDispatcher = Dispatcher.CurrentDispatcher;
        }

        private void AttemptZalnoroSessionStart(string strRequestId, CreateMethodData cmData)
        {
            // The token must be read before the start request, which sends it as the password. The
            // key returned in cmData becomes the shared ZALNORO key used by later service session
            // starts.
            this.m_strDesktopWebServiceSessionToken = this.m_zalnoroApp.DesktopWebServicesSessionToken;
            this.RequestZalnoroSessionStart(cmData, strRequestId);
            this.m_strZalnoroSessionKey = cmData.SessionKey;
        }

        /// <summary>
        /// Restarts the session for a queued request. A full restart requires the cached server
        /// entry to exist already. If another thread is still fetching that entry's metadata, the
        /// restart is downgraded to a normal start that first waits for that fetch and then reuses
        /// its data.
        /// </summary>
        public void AttemptSessionRestart(bool bServiceIsZALNORO, string strService, string strServer, string strMethod, RequestDataType reqDataType, bool bFullRestart)
        {
            bool bWaitForSignal = false;
            ServerMetaDataAndKey serverMetaDataAndKey = null;
            try
            {
                this.m_semaCreateMethod.WaitOne();
                if (bFullRestart)
                {
                    serverMetaDataAndKey = this.GetServerMetaDataAndKey(strService, strServer);
                    Util.Verify(serverMetaDataAndKey != null, "When restarting requests, the session key and metadata should already exist! (although it can be out of date)");
                    // WaitOne(0) tests the event without blocking. An unset event owned by another
                    // thread means a fetch is in progress elsewhere.
                    if (!serverMetaDataAndKey.m_metaDataRetrievedEvent.WaitOne(0) && (serverMetaDataAndKey.m_nMetaDataRequestThreadId != Thread.CurrentThread.ManagedThreadId))
                    {
                        bFullRestart = false;
                        bWaitForSignal = true;
                    }
                }
            }
            finally
            {
                this.m_semaCreateMethod.Release();
            }
            if (bWaitForSignal)
            {
                // The wait runs after the semaphore is released, because a failing fetch takes the
                // semaphore to flag its error and remove the entry.
                this.WaitForMetaData(serverMetaDataAndKey, strService, strServer);
            }
            this.AttemptSessionStartAndGetMethodInfo(bServiceIsZALNORO, strService, strServer, bFullRestart, strMethod, reqDataType);
        }

        /// <summary>
        /// Polls for a service session key for up to 60 seconds. Each pass pumps Windows messages
        /// and sends another ServiceSessionStart. A status-6 response leaves the key empty so the
        /// loop asks again, while a status-2 response stores the key and the next pass returns.
        /// Without a key at the deadline it throws FailedServiceSessionStart.
        /// </summary>
        private void AttemptServiceSessionStart(string strService, string strServer, string strRequestId, CreateMethodData cmData)
        {
            // Cleared first so that a key left in the same cmData by an earlier step, such as the
            // ZALNORO session start, cannot end the loop.
            cmData.SessionKey = "";
            DateTime now = DateTime.Now;
            bool bTimedOut = false;
            while (!bTimedOut)
            {
                if (DateTime.Now.Subtract(now).TotalSeconds > 60.0)
                {
                    bTimedOut = true;
                    break;
                }
                if (!string.IsNullOrEmpty(cmData.SessionKey))
                {
                    return;
                }
                System.Windows.Forms.Application.DoEvents();
                this.RequestServiceSessionStart(cmData, strRequestId, strService, strServer);
            }
            if (string.IsNullOrEmpty(cmData.SessionKey))
            {
                Util.VerifyThrow(false, ErrorId.FailedServiceSessionStart, null, new string[] { strService, strServer });
            }
        }

        /// <summary>
        /// Decides whether the calling thread should fetch cached metadata itself. The owner thread
        /// fetches on a new session or when the data is not yet marked retrieved. Another thread
        /// fetches only on a new session when the current data is already complete, so a fetch in
        /// progress is never duplicated. Example: thread B with bNewSession true, while thread A is
        /// still fetching, sees an unset event, gets false and waits for A.
        /// </summary>
        private bool CheckShouldRetrieveMetaData(int nMetaDataRequestThreadId, bool bNewSession, ManualResetEvent metaDataRetrievedEvent)
        {
            bool flag = false;
            if (nMetaDataRequestThreadId == Thread.CurrentThread.ManagedThreadId)
            {
                flag = bNewSession || !metaDataRetrievedEvent.WaitOne(0);
            }
            else
            {
                flag = bNewSession && metaDataRetrievedEvent.WaitOne(0);
            }
            if (flag)
            {
                // Resetting marks the entry as being fetched, so other callers block on the event
                // until this thread sets it again.
                metaDataRetrievedEvent.Reset();
            }
            return flag;
        }

        /// <summary>
        /// Ensures the ZALNORO session, the service session and the method metadata exist, and
        /// returns the metadata. The call registers its CreateMethodData under a fresh GUID so
        /// responses can reach it, and unregisters it in the finally block. If a session key proves
        /// invalid, the whole sequence runs once more as a restart; a second invalid key is
        /// rethrown.
        /// </summary>
        private MethodMetaData AttemptSessionStartAndGetMethodInfo(bool bServiceIsZALNORO, string strService, string strServer, bool bRequestRestart, string strMethod, RequestDataType reqDataType)
        {
            bool flag = bRequestRestart;
            string strRequestId = Guid.NewGuid().ToString();
            CreateMethodData cmData = new CreateMethodData();
            Util.Verify(cmData.MgrState != ManagerState.Error, "");
            ServerMetaDataAndKey serverMetaDataAndKey = null;
            this.m_semaCreateMethod.WaitOne();
            this.m_requestIdToCreateMethodData.Add(strRequestId, cmData);
            this.m_semaCreateMethod.Release();
            try
            {
                while (true)
                {
                    try
                    {
                        // A ZALNORO session is needed for any restart, for calls to the ZALNORO
                        // service itself, and whenever no ZALNORO key exists yet, because service
                        // sessions are opened with that key.
                        if ((flag || bServiceIsZALNORO) || string.IsNullOrEmpty(this.m_strZalnoroSessionKey))
                        {
                            serverMetaDataAndKey = this.RetrieveServerMetaDataAndKey(true, "zalnoro", "", flag, strRequestId, cmData);
                        }
                        if (!bServiceIsZALNORO)
                        {
                            // For other services this second call replaces the result, so the
                            // method metadata is looked up against the service's own entry. For
                            // ZALNORO, the first call's entry is used.
                            serverMetaDataAndKey = this.RetrieveServerMetaDataAndKey(false, strService, strServer, flag, strRequestId, cmData);
                        }
                        return this.GetMethodMetaData(cmData, serverMetaDataAndKey, strRequestId, strService, strServer, strMethod, reqDataType, flag);
                    }
                    catch (SessionKeyInvalidException)
                    {
                        // SessionKeyInvalidException comes from CheckErrorState. The first one
                        // switches to restart mode, which forces fresh sessions and metadata on
                        // the next pass.
                        if (flag)
                        {
                            throw;
                        }
                        flag = true;
                    }
                }
            }
            finally
            {
                this.m_semaCreateMethod.WaitOne();
                this.m_requestIdToCreateMethodData.Remove(strRequestId);
                this.m_semaCreateMethod.Release();
            }
        }

        /// <summary>
        /// Sleeps 100 ms and pumps Windows messages, then returns false once the time elapsed since
        /// dtStartTime reaches the timeout. With 5 seconds, a caller polling from the start gets
        /// about 50 passes before false.
        /// </summary>
        private bool CheckTimeoutAndSleep(DateTime dtStartTime, float fTimeoutSeconds)
        {
            Thread.Sleep(100);
            System.Windows.Forms.Application.DoEvents();
            long ticks = DateTime.Now.Ticks - dtStartTime.Ticks;
            TimeSpan span = new TimeSpan(ticks);
            if (span.TotalSeconds >= fTimeoutSeconds)
            {
                return false;
            }
            return true;
        }

        [ComVisible(true), Description("CreateMethod")]
        public Request CreateMethod(string strService, string strServer, string strMethod, RequestDataType reqDataType)
        {
            this.m_bHasCalledCreateMethod = true;
            try
            {
                this.m_semaCreateMethod.WaitOne();
                if (!this.m_initialized)
                {
                    this.Initialize();
                }
            }
            finally
            {
                this.m_semaCreateMethod.Release();
            }
            // The service name is compared without regard to case. ZALNORO is always keyed with an
            // empty server, which keeps the cache key as "zalnoro-".
            bool bServiceIsZALNORO = string.Compare(strService, "zalnoro", true) == 0;
            if (bServiceIsZALNORO)
            {
                strServer = "";
            }
            else if (string.IsNullOrEmpty(strServer))
            {
                // For any other service, an empty server is replaced by the requester's default
                // server before it becomes part of a cache key.
                strServer = this.CreateSoapRequester(false).GetDefaultServer(strService);
            }
            MethodMetaData data = this.AttemptSessionStartAndGetMethodInfo(bServiceIsZALNORO, strService, strServer, false, strMethod, reqDataType);
            return new Request(bServiceIsZALNORO, data, strMethod, strService, strServer, reqDataType, this);
        }

        /// <summary>
        /// Called when the restart at the head of the queue is done. It removes that restart and
        /// dispatches the next one, if any, with its current DoFullRestart flag. The queue must not
        /// be empty, since Queue.Dequeue throws on an empty queue.
        /// </summary>
        public void DequeueAndExecuteNextRestartRequest()
        {
            lock (this.m_restartRequestQueueLock)
            {
                this.m_restartRequestQueue.Dequeue();
                if (this.m_restartRequestQueue.Count > 0)
                {
                    RestartRequestData data = this.m_restartRequestQueue.Peek();
                    data.Requester.InsertRestartRequestIntoDispatcher(data.DoFullRestart);
                }
            }
        }

        /// <summary>
        /// Callback for each metadata SOAP response. The request ID has the form state#guid, as
        /// built by RequestCommon; the GUID finds the CreateMethodData, and the state part must
        /// match the state the waiting thread last set. The response is a one-dimensional array
        /// whose second element holds the payload or the error rows. Both the error path and the
        /// normal path end by setting WaitForResponseEvent, which releases the thread blocked in
        /// the matching Request method.
        /// </summary>
        private void DfsSoapRequest_ResponseVariant(string strRequestId, int nRequestStatus, object response, int isError)
        {
            MethodMetaData data2;
            Util.Verify((response.GetType().IsArray && (response.GetType().GetArrayRank() == 1)), "");
            object[] objArray = (object[])response;
            Util.Verify((objArray[0].GetType().IsArray && (objArray[0].GetType().GetArrayRank() == 1)), "");
            int num = (int)((object[])objArray[0])[0];
            char[] separator = new char[] { '#' };
            // Example: "RequestMethodColumns#<guid>" splits into the state name and the GUID; any
            // other number of parts fails the check.
            string[] strArray = strRequestId.Split(separator);
            Util.Verify(strArray.GetLength(0) == 2, "");
            CreateMethodData data = null;
            try
            {
                this.m_semaCreateMethod.WaitOne();
                if (!this.m_requestIdToCreateMethodData.TryGetValue(strArray[1], out data))
                {
                    Util.Verify(false, "Could not find CreateMethodData for request ID [" + strRequestId + "]");
                }
            }
            finally
            {
                this.m_semaCreateMethod.Release();
            }
            // On a server error, the first error row is read through a MethodMetaData error
            // layout. Its message, number, context, method, service and server are formatted with
            // the current state into the error text, and the state becomes Error so
            // CheckErrorState throws on the waiting thread.
            if (isError == 1)
            {
                SdoVariant variant = new SdoVariant();
                data2 = new MethodMetaData(0);
                variant.AddResponseData(objArray[1], data2.OutputError, null);
                string str = (string)variant.Get(MetaDataErrorColumn.Message.ToString(), 0, true);
                int num2 = (int)variant.Get(MetaDataErrorColumn.Number.ToString(), 0, true);
                string str2 = (string)variant.Get(MetaDataErrorColumn.Context.ToString(), 0, true);
                string str3 = (string)variant.Get(MetaDataErrorColumn.Method.ToString(), 0, true);
                string str4 = (string)variant.Get(MetaDataErrorColumn.Server.ToString(), 0, true);
                string str5 = (string)variant.Get(MetaDataErrorColumn.Service.ToString(), 0, true);
                data.ErrorID = num2;
                data.ErrorMessage = Error.Instance.GetMessage(ErrorId.RequestManagerServerResponse, new string[] { data.MgrState.ToString(), str, num2.ToString(), str2, str3, str5, str4 });
                data.MgrState = ManagerState.Error;
                data.WaitForResponseEvent.Set();
            }
            else
            {
                try
                {
                    // A response tagged with a different state than the one now pending is
                    // rejected rather than applied to the wrong step.
                    Util.Verify(string.Compare(strArray[0], data.MgrState.ToString(), false) == 0, "Response manager state [" + strArray[0] + "] not matching last manager state [" + data.MgrState.ToString() + "]");
                    switch (data.MgrState)
                    {
                        case ManagerState.RequestZalnoroSessionStart:
                        {
                            SdoVariant variant2 = new SdoVariant(objArray[1]);
                            data.SessionKey = (string)variant2.GetValue(0, 0);
                            break;
                        }
                        case ManagerState.RequestServiceSessionStart:
                            // Status 2 carries a session key. Status 6 clears the key so
                            // AttemptServiceSessionStart sends the request again. Any other status
                            // fails the check.
                            if (nRequestStatus != 2)
                            {
                                if (nRequestStatus != 6)
                                {
                                    Util.Verify(false, "ServiceSessionStart received an unexpected request status [" + nRequestStatus.ToString() + "]");
                                }
                                else
                                {
                                    data.SessionKey = "";
                                }
                            }
                            else
                            {
                                SdoVariant variant3 = new SdoVariant(objArray[1]);
                                data.SessionKey = (string)variant3.GetValue(0, 0);
                            }
                            break;

                        // The three metadata states store the raw payload; the waiting caller
                        // copies it out before the next request overwrites it.
                        case ManagerState.RequestServerMethodsMetaData:
                        case ManagerState.RequestMethodColumns:
                        case ManagerState.RequestMethodParameters:
                            data.ResponseData = objArray[1];
                            break;
                    }
                }
                catch (InternalException exception)
                {
                    // An InternalException raised while handling the response is stored as an
                    // error state instead of escaping, so the waiting thread still wakes and
                    // throws through CheckErrorState.
                    data.ErrorMessage = exception.Message;
                    data.ErrorID = (int)exception.ErrorID;
                    data.MgrState = ManagerState.Error;
                }
                catch (Exception)
                {
                    throw;
                }
                data.WaitForResponseEvent.Set();
            }
        }

        private string GenerateServiceServerKey(string strService, string strServer)
        {
            // Lower-cases both parts, so "Svc" and "SRV1" give "svc-srv1" and server lookups
            // ignore case.
            return (strService.ToLower() + "-" + strServer.ToLower());
        }

        private string GenerateServiceServerMethodKey(string strService, string strServer, string strMethod)
        {
            // Appends the lower-cased method, e.g. "svc-srv1-getorders".
            return (this.GenerateServiceServerKey(strService, strServer) + "-" + strMethod.ToLower());
        }

        /// <summary>
        /// The caller must hold m_semaCreateMethod. Returns null when no entry exists.
        /// </summary>
        private ServerMetaDataAndKey GetServerMetaDataAndKey(string strService, string strServer)
        {
            string key = this.GenerateServiceServerKey(strService, strServer);
            ServerMetaDataAndKey metaDataAndKey = null;
            this.m_serverToMetaDataAndSessionKey.TryGetValue(key, out metaDataAndKey);
            return metaDataAndKey;
        }

        /// <summary>
        /// The caller must hold the semaphore. The new entry records the current thread as its
        /// fetcher and starts with its event unset, so other threads wait until this thread
        /// finishes. An existing key fails the check.
        /// </summary>
        private ServerMetaDataAndKey CreateServerMetaDataAndKey(string strService, string strServer)
        {
            string key = this.GenerateServiceServerKey(strService, strServer);
            ServerMetaDataAndKey metaDataAndKey = null;
            if (!this.m_serverToMetaDataAndSessionKey.TryGetValue(key, out metaDataAndKey))
            {
                metaDataAndKey = new ServerMetaDataAndKey();
                metaDataAndKey.m_nMetaDataRequestThreadId = Thread.CurrentThread.ManagedThreadId;
                this.m_serverToMetaDataAndSessionKey.Add(key, metaDataAndKey);
            }
            else
            {
                Util.Verify(false, "ServerMetaDataAndKey already exists [" + key + "]");
            }
            return metaDataAndKey;
        }

        private void DeleteServerMetaDataAndKey(string strService, string strServer)
        {
            string key = this.GenerateServiceServerKey(strService, strServer);
            this.m_serverToMetaDataAndSessionKey.Remove(key);
        }

        /// <summary>
        /// Returns cached metadata for one method, fetching it on this thread when no entry exists
        /// or when CheckShouldRetrieveMetaData says so. Otherwise it blocks until the fetching
        /// thread sets the event, and throws if that fetch failed. On a failed fetch the entry is
        /// removed, marked as failed and signalled, so waiters throw and the next caller starts a
        /// new fetch.
        /// </summary>
        private MethodMetaData GetMethodMetaData(CreateMethodData cmData, ServerMetaDataAndKey metaDataAndKey, string strRequestId, string strService, string strServer, string strMethod, RequestDataType reqDataType, bool bRestartSession)
        {
            string key = this.GenerateServiceServerMethodKey(strService, strServer, strMethod);
            MethodMetaData methodMetaData = null;
            bool bShouldRetrieveMetaData = false;
            try
            {
                this.m_semaCreateMethod.WaitOne();
                this.m_serverAndMethodToMetaData.TryGetValue(key, out methodMetaData);
                if (methodMetaData == null)
                {
                    methodMetaData = new MethodMetaData(Thread.CurrentThread.ManagedThreadId);
                    // The entry is stored before the fetch so concurrent callers find it and wait
                    // instead of fetching too.
                    this.m_serverAndMethodToMetaData[key] = methodMetaData;
                    bShouldRetrieveMetaData = true;
                }
                else
                {
                    bShouldRetrieveMetaData = this.CheckShouldRetrieveMetaData(methodMetaData.MetaDataRequestThreadId, bRestartSession, methodMetaData.MetaDataRetrievedEvent);
                    if (bShouldRetrieveMetaData)
                    {
                        methodMetaData.MetaDataRequestThreadId = Thread.CurrentThread.ManagedThreadId;
                    }
                }
            }
            finally
            {
                this.m_semaCreateMethod.Release();
            }
            if (!bShouldRetrieveMetaData)
            {
                methodMetaData.MetaDataRetrievedEvent.WaitOne();
                if (methodMetaData.MetaDataRetrieveError)
                {
                    Util.VerifyThrow(false, ErrorId.MethodMetaDataRequestFailedInAnotherThread, null, new string[] { strService, strServer });
                }
                return methodMetaData;
            }
            try
            {
                this.RequestMethodMetaData(cmData, metaDataAndKey, strRequestId, strService, strServer, strMethod, reqDataType, methodMetaData);
            }
            catch (Exception)
            {
                this.m_semaCreateMethod.WaitOne();
                this.m_serverAndMethodToMetaData.Remove(key);
                methodMetaData.MetaDataRetrieveError = true;
                methodMetaData.MetaDataRetrievedEvent.Set();
                this.m_semaCreateMethod.Release();
                throw;
            }
            methodMetaData.MetaDataRetrievedEvent.Set();
            return methodMetaData;
        }

        /// <summary>
        /// Returns the session key cached for the service and server, or an empty string when none
        /// is cached.
        /// </summary>
        public string GetServerSessionKey(string strService, string strServer)
        {
            string strSessionKey = "";
            this.m_semaCreateMethod.WaitOne();
            try
            {
                ServerMetaDataAndKey serverMetaDataAndKey = this.GetServerMetaDataAndKey(strService, strServer);
                if (serverMetaDataAndKey != null)
                {
                    strSessionKey = serverMetaDataAndKey.m_strSessionKey;
                }
            }
            finally
            {
                this.m_semaCreateMethod.Release();
            }
            return strSessionKey;
        }

        /// <summary>
        /// Creates the application object and empty caches, then waits up to 5 seconds for the
        /// application to be online and up to 10 seconds for it to be logged in; otherwise it
        /// throws ZalnoroProOffline or ZalnoroProLoggedOff. It runs under the semaphore held by
        /// CreateMethod. m_initialized is set only after both checks pass, so a failed attempt is
        /// repeated on the next CreateMethod.
        /// </summary>
        private void Initialize()
        {
            this.m_zalnoroApp = new DfsZalnoro.Application();
            this.m_serverToMetaDataAndSessionKey = new Dictionary<string, ServerMetaDataAndKey>();
            this.m_serverAndMethodToMetaData = new Dictionary<string, MethodMetaData>();
            this.m_requestIdToCreateMethodData = new Dictionary<string, CreateMethodData>();
            if (!this.IsZalnoroProOnline())
            {
                Util.VerifyThrow(false, ErrorId.ZalnoroProOffline, null, new string[0]);
            }
            else if (!this.IsZalnoroProLoggedIn())
            {
                Util.VerifyThrow(false, ErrorId.ZalnoroProLoggedOff, null, new string[0]);
            }
            this.m_initialized = true;
            Util.Verify(this.GetServerMetaDataAndKey("zalnoro", "") == null, "");
        }

        private bool IsZalnoroProLoggedIn()
        {
            DateTime now = DateTime.Now;
            while (!this.m_zalnoroApp.IsLoggedIn)
            {
                if (!this.CheckTimeoutAndSleep(now, 10f))
                {
                    return false;
                }
            }
            return true;
        }

        private bool IsZalnoroProOnline()
        {
            DateTime now = DateTime.Now;
            while (!this.m_zalnoroApp.IsOnline)
            {
                if (!this.CheckTimeoutAndSleep(now, 5f))
                {
                    return false;
                }
            }
            return true;
        }

        /// <summary>
        /// Adds a restart for the given request. Only when it is the sole entry is it dispatched at
        /// once; otherwise it runs when DequeueAndExecuteNextRestartRequest reaches it. Each entry
        /// starts as a full restart.
        /// </summary>
        public void QueueRestartRequest(Request requester)
        {
            lock (this.m_restartRequestQueueLock)
            {
                RestartRequestData item = new RestartRequestData(requester);
                this.m_restartRequestQueue.Enqueue(item);
                if (this.m_restartRequestQueue.Count == 1)
                {
                    requester.InsertRestartRequestIntoDispatcher(item.DoFullRestart);
                }
            }
        }

        /// <summary>
        /// Returns the session key and method list for a service and server. It creates or
        /// refreshes them when this thread is chosen to fetch, or otherwise waits for another
        /// thread's fetch. A fetch opens the ZALNORO or service session, then requests the server's
        /// method list; on failure the entry is removed, flagged and signalled so waiters throw.
        /// Both the key and the method list must be present on return.
        /// </summary>
        private ServerMetaDataAndKey RetrieveServerMetaDataAndKey(bool bServiceIsZALNORO, string strService, string strServer, bool bNewSession, string strRequestId, CreateMethodData cmData)
        {
            ServerMetaDataAndKey metaDataAndKey = null;
            bool bShouldRetrieveMetaData = false;
            try
            {
                this.m_semaCreateMethod.WaitOne();
                metaDataAndKey = this.GetServerMetaDataAndKey(strService, strServer);
                if (metaDataAndKey == null)
                {
                    metaDataAndKey = this.CreateServerMetaDataAndKey(strService, strServer);
                    bShouldRetrieveMetaData = true;
                }
                else
                {
                    bShouldRetrieveMetaData = this.CheckShouldRetrieveMetaData(metaDataAndKey.m_nMetaDataRequestThreadId, bNewSession, metaDataAndKey.m_metaDataRetrievedEvent);
                    if (bShouldRetrieveMetaData)
                    {
                        metaDataAndKey.m_nMetaDataRequestThreadId = Thread.CurrentThread.ManagedThreadId;
                    }
                }
            }
            finally
            {
                this.m_semaCreateMethod.Release();
            }
            if (!bShouldRetrieveMetaData)
            {
                this.WaitForMetaData(metaDataAndKey, strService, strServer);
            }
            else
            {
                try
                {
                    if (bServiceIsZALNORO)
                    {
                        this.AttemptZalnoroSessionStart(strRequestId, cmData);
                    }
                    else
                    {
                        this.AttemptServiceSessionStart(strService, strServer, strRequestId, cmData);
                    }
                    this.RequestServerMethodsMetaData(cmData, strRequestId, strService, strServer);
                }
                catch (Exception)
                {
                    this.m_semaCreateMethod.WaitOne();
                    this.DeleteServerMetaDataAndKey(strService, strServer);
                    metaDataAndKey.m_bError = true;
                    metaDataAndKey.m_metaDataRetrievedEvent.Set();
                    this.m_semaCreateMethod.Release();
                    throw;
                }
                // Publishes the key and method list, then sets the event, which releases the
                // threads waiting on this entry. Publishing is skipped when the event is already
                // set.
                if (!metaDataAndKey.m_metaDataRetrievedEvent.WaitOne(0))
                {
                    metaDataAndKey.m_strSessionKey = cmData.SessionKey;
                    metaDataAndKey.m_serverMethodsMetaData.SetMethodsData(cmData.ResponseData);
                    metaDataAndKey.m_metaDataRetrievedEvent.Set();
                }
                // Queued restarts for the same service and server can now reuse this fresh data
                // instead of restarting fully.
                this.UpdateRestartRequestsToUseCachedData(strService, strServer);
            }
            Util.Verify(!string.IsNullOrEmpty(metaDataAndKey.m_strSessionKey), "Failed to retrieve service session key for service [" + strService + "]  server [" + strServer + "]");
            Util.Verify(metaDataAndKey.m_serverMethodsMetaData.IsAvailable(), "Failed to retrieve methods metadata for service [" + strService + "]  server [" + strServer + "]");
            return metaDataAndKey;
        }

        /// <summary>
        /// Prepares one SOAP step. It records the state, creates a new requester, clears the
        /// response event and returns the tagged request ID, e.g.
        /// "RequestServiceSessionStart#&lt;guid&gt;". The response callback checks this tag, so the
        /// state must be set before the request is sent.
        /// </summary>
        private string RequestCommon(CreateMethodData cmData, string strRequestId, ManagerState mgrState)
        {
            cmData.MgrState = mgrState;
            cmData.SoapRequest = this.CreateSoapRequester(true);
            cmData.WaitForResponseEvent.Reset();
            return (mgrState.ToString() + "#" + strRequestId);
        }

        /// <summary>
        /// Sends a ZalnoroSessionEnd request under a fresh GUID, with the ZALNORO key as identity.
        /// It uses no CreateMethodData and does not wait for a response.
        /// </summary>
        private void RequestZalnoroSessionEnd()
        {
            MetaDataSoapRequest request = this.CreateSoapRequester(false);
            object[] param = new object[3];
            param[0] = "ZalnoroSessionEnd";
            string str = Guid.NewGuid().ToString();
            SdoVariant variant = new SdoVariant();
            variant.Add("RequestID", str, FieldType.String, null, null);
            variant.Add("Identity", this.m_strZalnoroSessionKey, FieldType.String, null, null);
            param[1] = variant.ExportAsRequestHeader(null);
            param[2] = null;
            request.RequestVariant(str, param);
        }

        /// <summary>
        /// Sends ZalnoroSessionStart with the desktop web services token as the password and waits
        /// up to 60 seconds for the callback. A timeout or an error state becomes an exception; on
        /// success, cmData.SessionKey holds the new key.
        /// </summary>
        private void RequestZalnoroSessionStart(CreateMethodData cmData, string strRequestId)
        {
            string str = this.RequestCommon(cmData, strRequestId, ManagerState.RequestZalnoroSessionStart);
            object[] request = new object[3];
            request[0] = "ZalnoroSessionStart";
            SdoVariant variant = new SdoVariant();
            variant.Add("RequestID", str, FieldType.String, null, null);
            request[1] = variant.ExportAsRequestHeader(null);
            SdoVariant variant2 = new SdoVariant();
            variant2.Add("Password", this.m_strDesktopWebServiceSessionToken, FieldType.String, null, null);
            variant2.Add("AuthenticationType", "DesktopWebServicesSessionToken", FieldType.String, null, null);
            request[2] = variant2.ExportAsRequestParameters();
            cmData.SoapRequest.RequestVariant(str, request);
            if (!Util.WaitForSignal(60f, ref cmData.WaitForResponseEvent))
            {
                Util.VerifyThrow(false, ErrorId.TimedOutZalnoroSessionStart, null, new string[0]);
            }
            this.CheckErrorState(cmData);
        }

        /// <summary>
        /// Requests the column metadata of one method and waits up to 60 seconds; the columns
        /// arrive in cmData.ResponseData.
        /// </summary>
        private void RequestMethodColumns(CreateMethodData cmData, string strRequestId, string strService, string strServer, string strMethodName)
        {
            string str = this.RequestCommon(cmData, strRequestId, ManagerState.RequestMethodColumns);
            cmData.SoapRequest.RequestColumnsMetaData(str, strService, strServer, this.m_strDesktopWebServiceSessionToken, "DesktopWebServicesSessionToken", strMethodName);
            if (!Util.WaitForSignal(60f, ref cmData.WaitForResponseEvent))
            {
                Util.VerifyThrow(false, ErrorId.TimedOutRequestingMethodColumnsMetaData, null, new string[] { strMethodName, strService, strServer });
            }
            this.CheckErrorState(cmData);
        }

        /// <summary>
        /// Fetches the four metadata parts of a method in order: columns and parameters of the
        /// method, then of the same name with Util.UpdatesSuffix. All four share
        /// cmData.ResponseData, so each result is stored before the next request. The method must
        /// be listed as valid for the request data type, or InvalidMethod is thrown before any
        /// request is sent.
        /// </summary>
        private void RequestMethodMetaData(CreateMethodData cmData, ServerMetaDataAndKey metaDataAndKey, string strRequestId, string strService, string strServer, string strMethod, RequestDataType reqDataType, MethodMetaData methodMetaData)
        {
            Util.Verify(metaDataAndKey != null, "Server methods metadata and session key not available for service [" + strService + "]  server [" + strServer + "]  method [" + strMethod + "]");
            Util.VerifyThrow(metaDataAndKey.m_serverMethodsMetaData.IsMethodValid(strMethod, reqDataType), ErrorId.InvalidMethod, null, new string[] { strMethod });
            this.RequestMethodColumns(cmData, strRequestId, strService, strServer, strMethod);
            methodMetaData.SetColumnData(cmData.ResponseData);
            this.RequestMethodParameters(cmData, strRequestId, strService, strServer, strMethod);
            methodMetaData.SetParameterData(cmData.ResponseData);
            this.RequestMethodColumns(cmData, strRequestId, strService, strServer, strMethod + Util.UpdatesSuffix);
            methodMetaData.SetUpdateColumnData(cmData.ResponseData);
            this.RequestMethodParameters(cmData, strRequestId, strService, strServer, strMethod + Util.UpdatesSuffix);
            methodMetaData.SetUpdateParameterData(cmData.ResponseData);
            methodMetaData.SupportsFullRowUpdates = metaDataAndKey.m_serverMethodsMetaData.IsFullRowUpdates(strMethod);
            // Runs last, after all four parts and the full-row update flag are set.
            methodMetaData.GenerateComponentMetaData();
        }

        /// <summary>
        /// Same pattern as RequestMethodColumns, but for parameter metadata.
        /// </summary>
        private void RequestMethodParameters(CreateMethodData cmData, string strRequestId, string strService, string strServer, string strMethodName)
        {
            string str = this.RequestCommon(cmData, strRequestId, ManagerState.RequestMethodParameters);
            cmData.SoapRequest.RequestParametersMetaData(str, strService, strServer, this.m_strDesktopWebServiceSessionToken, "DesktopWebServicesSessionToken", strMethodName);
            if (!Util.WaitForSignal(60f, ref cmData.WaitForResponseEvent))
            {
                Util.VerifyThrow(false, ErrorId.TimedOutRequestingMethodParametersMetaData, null, new string[] { strMethodName, strService, strServer });
            }
            this.CheckErrorState(cmData);
        }

        /// <summary>
        /// Requests the list of methods the server offers, passing an empty method name, and waits
        /// up to 60 seconds; the list arrives in cmData.ResponseData.
        /// </summary>
        private void RequestServerMethodsMetaData(CreateMethodData cmData, string strRequestId, string strService, string strServer)
        {
            string str = this.RequestCommon(cmData, strRequestId, ManagerState.RequestServerMethodsMetaData);
            cmData.SoapRequest.RequestMethodsMetaData(str, strService, strServer, this.m_strDesktopWebServiceSessionToken, "DesktopWebServicesSessionToken", "");
            if (!Util.WaitForSignal(60f, ref cmData.WaitForResponseEvent))
            {
                Util.VerifyThrow(false, ErrorId.TimedOutRequestingServerMethodsMetaData, null, new string[] { strService, strServer });
            }
            this.CheckErrorState(cmData);
        }

        /// <summary>
        /// Sends ServiceSessionStart with the ZALNORO key in both the header and the parameters, so
        /// a ZALNORO session must exist first. The response callback sets cmData.SessionKey to the
        /// service key, or to empty for status 6.
        /// </summary>
        private void RequestServiceSessionStart(CreateMethodData cmData, string strRequestId, string strService, string strServer)
        {
            string str = this.RequestCommon(cmData, strRequestId, ManagerState.RequestServiceSessionStart);
            object[] request = new object[3];
            request[0] = "ServiceSessionStart";
            SdoVariant variant = new SdoVariant();
            variant.Add("SessionKey", this.m_strZalnoroSessionKey, FieldType.String, null, null);
            variant.Add("RequestID", str, FieldType.String, null, null);
            request[1] = variant.ExportAsRequestHeader(null);
            SdoVariant variant2 = new SdoVariant();
            variant2.Add("ZALNOROSessionKey", this.m_strZalnoroSessionKey, FieldType.String, null, null);
            variant2.Add("Service", strService, FieldType.String, null, null);
            variant2.Add("Server", strServer, FieldType.String, null, null);
            variant2.Add("AllowSessionToEndOnAccessChanges", this.m_bAllowServerRequestsToEndOnAccessChanges, FieldType.Boolean, null, null);
            request[2] = variant2.ExportAsRequestParameters();
            cmData.SoapRequest.RequestVariant(str, request);
            if (!Util.WaitForSignal(60f, ref cmData.WaitForResponseEvent))
            {
                Util.VerifyThrow(false, ErrorId.TimedOutServiceSessionStart, null, new string[] { strService, strServer });
            }
            this.CheckErrorState(cmData);
        }

        /// <summary>
        /// Turns the Error state into an exception after a wait. Error ID 25033 becomes
        /// SessionKeyInvalidException, which AttemptSessionStartAndGetMethodInfo retries once as a
        /// restart; any other ID goes to Util.ThrowToClient.
        /// </summary>
        private void CheckErrorState(CreateMethodData cmData)
        {
            if (cmData.MgrState == ManagerState.Error)
            {
                if (cmData.ErrorID == 25033)
                {
                    throw new SessionKeyInvalidException(cmData.ErrorID, cmData.ErrorMessage);
                }
                Util.ThrowToClient(cmData.ErrorID, cmData.ErrorMessage);
            }
        }

        /// <summary>
        /// Clears DoFullRestart on each queued restart for the same service and server, so that
        /// when dispatched they reuse the cached data.
        /// </summary>
        private void UpdateRestartRequestsToUseCachedData(string strService, string strServer)
        {
            lock (this.m_restartRequestQueueLock)
            {
                foreach (RestartRequestData data in this.m_restartRequestQueue)
                {
                    if (data.Requester.IsSameServiceServer(strService, strServer))
                    {
                        data.DoFullRestart = false;
                    }
                }
            }
        }

        /// <summary>
        /// Blocks with no timeout until the fetching thread sets the event, then throws if that
        /// fetch failed.
        /// </summary>
        private void WaitForMetaData(ServerMetaDataAndKey metaDataAndKey, string strService, string strServer)
        {
            metaDataAndKey.m_metaDataRetrievedEvent.WaitOne();
            Util.VerifyThrow(!metaDataAndKey.m_bError, ErrorId.ServerMethodsMetaDataRequestFailedInAnotherThread, null, new string[] { strService, strServer });
        }

        /// <summary>
        /// States of one metadata call. The name of the pending state is embedded in each request
        /// ID and checked by the response callback.
        /// </summary>
        private enum ManagerState
        {
            RequestZalnoroSessionStart,
            RequestServiceSessionStart,
            RequestServerMethodsMetaData,
            RequestMethodColumns,
            RequestMethodParameters,
            Idle,
            Error
        }

        /// <summary>
        /// Per-call state shared between the waiting thread and the response callback.
        /// </summary>
        private class CreateMethodData
        {
            private MetaDataSoapRequest m_dfsSoapRequest = null;

            public int ErrorID
            {
                set;
                get;
            }

            public string ErrorMessage
            {
                set;
                get;
            }

            public ManagerState MgrState
            {
                set;
                get;
            }

            public object ResponseData
            {
                set;
                get;
            }

            public DfsCmd.MetaDataSoapRequest SoapRequest
            {
                set
                {
                    this.m_dfsSoapRequest = value;
                }
                get
                {
                    return this.m_dfsSoapRequest;
                }
            }

            public string SessionKey
            {
                set;
                get;
            }

            /// <summary>
            /// Auto-reset, so one Set releases one wait. RequestCommon also resets it before each
            /// request, so a stray signal cannot end the next wait early.
            /// </summary>
            public AutoResetEvent WaitForResponseEvent = new AutoResetEvent(false);
        }

        /// <summary>
        /// A queued restart. DoFullRestart starts true and is cleared when fresh data for the same
        /// service and server arrives.
        /// </summary>
        private class RestartRequestData
        {
            public bool DoFullRestart;
            public Request Requester;

            public RestartRequestData(Request requester)
            {
                this.Requester = requester;
                this.DoFullRestart = true;
            }
        }

        /// <summary>
        /// Cache entry for one service and server. m_metaDataRetrievedEvent is set when the entry
        /// is complete or has failed, and m_bError tells which.
        /// </summary>
        private class ServerMetaDataAndKey
        {
            public bool m_bError = false;
            /// <summary>
            /// The thread currently or last allowed to fetch this entry; compared in
            /// CheckShouldRetrieveMetaData.
            /// </summary>
            public int m_nMetaDataRequestThreadId = 0;
            public ServerMethodsMetaData m_serverMethodsMetaData = new ServerMethodsMetaData();
            public ManualResetEvent m_metaDataRetrievedEvent = new ManualResetEvent(false);
            public string m_strSessionKey;
        }

        /// <summary>
        /// Signals an invalid session key; used only inside this class to trigger one restart.
        /// </summary>
        private class SessionKeyInvalidException : Exception
        {
            public int ErrorID;

            public SessionKeyInvalidException(int errID, string strMessage)
                : base(strMessage)
            {
                this.ErrorID = errID;
            }
        }
    }
}
