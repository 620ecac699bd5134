using System;
using System.Collections.Generic;
using System.Threading;
using System.Windows.Threading;
using System.Linq;
using System.Runtime;
using System.Reflection;
using System.Runtime.InteropServices;
using System.Security.Cryptography.X509Certificates;
using System.Windows.Forms;
using System.Diagnostics;
using System.ComponentModel;
using DfsCmd;

namespace ZalteRen
{
  [GuidAttribute("31FF9D52-9F6C-4C02-8E4F-DA83F6AC9814")]
  [DescriptionAttribute("ZalteRen Request class")]
  [ClassInterface(ClassInterfaceType.None)]
  [ComVisible(true)]
  [ComSourceInterfaces(typeof(RequestEvents))]
  public partial class Request : IRequest
  {
    #region Delegates
    
    /// <summary>
    /// Signature of RestartRequest, so that the call and its full-restart flag can be posted to the
    /// Execute thread's dispatcher.
    /// </summary>
    public delegate void RestartRequestDelegate(bool bFullRestart);
    /// <summary>
    /// In this class these events are raised only through the *Event methods, which pass them to
    /// PushOrQueueNewEvent so that their handlers run one at a time on the main dispatcher.
    /// </summary>
    public event DataReadyDelegate           DataReady;
    public event DataUpdateDelegate          DataUpdate;
    public event DataErrorDelegate           DataError;
    public event UpdateErrorDelegate         UpdateError;
    /// <summary>
    /// Signature of BuildAndSendRequest, used to post the next page request to the main dispatcher
    /// when a response arrives on another thread.
    /// </summary>
    public delegate void BuildAndSendRequestDelegate();
    #endregion
    #region Public Properties
    
    /// <summary>
    /// Client-facing paging state: it becomes MoreDataAvailable as soon as a page reports that more
    /// follow, but goes back to NoMoreData only once the last page has actually been copied to
    /// Output.
    /// </summary>
    [ComVisibleAttribute(true)]
    [DescriptionAttribute("Get the paging state")]
    public PagingState PagingState { get { return m_pagingState; } }
    [ComVisibleAttribute(true)]
    [DescriptionAttribute("Get the request state")]
    public RequestState RequestState { get { return m_requestState; } }
    [ComVisibleAttribute(true)]
    [DescriptionAttribute("Get the update state")]
    public UpdateState UpdateState { get { return m_updateState; } }
    [ComVisibleAttribute(true)]
    [DescriptionAttribute("Get the input")]
    public Input Input { get { return m_input; } }
    [ComVisibleAttribute(true)]
    [DescriptionAttribute("Get the output")]
    public Output Output { get { return m_output; } }
    /// <summary>
    /// Components read this through m_getDateTimeFormatDelegate, so each call sees the value set at
    /// that moment rather than the value at construction.
    /// </summary>
    [ComVisibleAttribute(true)]
    [DescriptionAttribute("Get and Set the DateTimeFormat property")]
    public DateTimeFormat DateTimeFormat { get { return m_dateTimeFormat; } set { m_dateTimeFormat = value; } }
    #endregion


    #region Constructor
    /// <summary>
    /// Constructor
    /// </summary>
    /// <param name="metaData"></param>
    /// <param name="strMethod"></param>
    /// <param name="strService"></param>
    /// <param name="strServer"></param>
    /// <param name="reqDataType"></param>
    public Request(bool bServiceIsZALNORO, MethodMetaData metaData, string strMethod, string strService, string strServer, RequestDataType reqDataType, RequestManager requestManager)
    {
      // A fresh GUID per request object; it is sent as the RequestID header and stored in Output,
      // and the response handlers check incoming ids against Output.RequestID().
      m_strRequestId = Guid.NewGuid().ToString();
      m_requestManager = requestManager;
      m_waitForResponseEvent = new AutoResetEvent(false);
      // The callbacks are created once here and handed to the input and output components, so
      // those components can report errors, change update state and read header values on this
      // request.
      m_restartRequestDelegate = new RestartRequestDelegate(this.RestartRequest);
      m_buildAndSendRequestDelegate = new BuildAndSendRequestDelegate(this.BuildAndSendRequest);
      m_populateErrorComponentDelegate = new PopulateErrorComponentDelegate(this.PopulateErrorComponent);
      m_setUpdateState = new SetUpdateStateDelegate(this.SetUpdateState);
      m_getHeaderParameterValueDelegate = new GetHeaderParameterValueDelegate(this.GetHeaderParameterValue);
      m_stopWatchingForUpdatesDelegate = new StopWatchingForUpdatesDelegate(this.StopWatchingUpdates);
      m_getDateTimeFormatDelegate = new GetDateTimeFormatDelegate(this.GetDateTimeFormat);

      // Both paging states start at NoMoreData and the request state at NoRequestPending, so the
      // early-return check in Execute, which also needs DataReady or DataError, lets the first
      // call through.
      m_pagingState = PagingState.NoMoreData;
      m_pagingStateInternal = PagingState.NoMoreData;

      m_requestState = RequestState.NoRequestPending;
      m_updateState = UpdateState.NoUpdatePending;

      // Permits at most one automatic session restart per request; RestartRequest sets it and the
      // response handler checks it.
      m_restartAttempted = false;

      m_methodMetaData = metaData;
      m_strMethod = strMethod;
      // UpdatesOnly requests call the method name with Util.UpdatesSuffix appended, and this
      // suffixed name is the one sent and the one written into error rows.
      if (reqDataType == RequestDataType.UpdatesOnly) m_strMethod += Util.UpdatesSuffix;
      m_strService = strService;
      m_strServer = strServer;
      m_clientRequestDataType = reqDataType;

      // Zalnoro session header / header rows..
      m_input.Header.Init(m_methodMetaData.InputHeader, m_populateErrorComponentDelegate, m_getDateTimeFormatDelegate, new InputHeaderComponentVerify());
      m_input.Bookmark.Init(m_methodMetaData.Bookmarks, m_populateErrorComponentDelegate, m_getDateTimeFormatDelegate);
      // UpdatesOnly requests take both their input parameters and their data rows from the update
      // metadata; all other types use the regular input and output metadata.
      if (reqDataType == RequestDataType.UpdatesOnly)
      {
        m_input.Parameters.Init(m_methodMetaData.UpdateParameters, m_populateErrorComponentDelegate, m_getDateTimeFormatDelegate);
        m_output.DataRows.Init(m_methodMetaData.UpdateData, m_populateErrorComponentDelegate, m_getDateTimeFormatDelegate);
      }
      else
      {
        m_input.Parameters.Init(m_methodMetaData.InputParameters, m_populateErrorComponentDelegate, m_getDateTimeFormatDelegate);
        m_output.DataRows.Init(m_methodMetaData.OutputData, m_populateErrorComponentDelegate, m_getDateTimeFormatDelegate);
      }

      m_output.HeaderRows.Init(m_methodMetaData.OutputHeaderRow, m_populateErrorComponentDelegate, m_getDateTimeFormatDelegate);
      
      m_output.NextBookmark.Init(m_methodMetaData.Bookmarks, m_populateErrorComponentDelegate, m_getDateTimeFormatDelegate);
      m_output.Error.Init(m_methodMetaData.OutputError, m_populateErrorComponentDelegate, m_getDateTimeFormatDelegate);
      // UpdateRows also gets the full-row-update flag, the update-state setter and the header
      // getter, so it can change the update state and read header values on its own.
      m_output.UpdateRows.Init(m_methodMetaData.UpdateData, m_populateErrorComponentDelegate, metaData.SupportsFullRowUpdates, m_setUpdateState, m_getHeaderParameterValueDelegate, m_getDateTimeFormatDelegate);

      // The error row starts with empty strings and number 0, so it holds a defined value before
      // any failure.
      ResetErrorComponent();

      // Decides which session key SetSessionKey sends: the Zalnoro key as Identity, or a per
      // service/server key as SessionKey.
      m_zalnoroSessionRequest = bServiceIsZALNORO;

      // HistoricalAndUpdates asks the server to keep watching through the Watch header, whereas
      // UpdatesOnly relies on the suffixed method name.
      if (reqDataType == RequestDataType.HistoricalAndUpdates) m_input.Header.SetRaw(HeaderParameter.Watch.ToString(), true);

      // Null means that no stored paging error is waiting to be handed to the client.
      m_clientSidePagingError = null;

      // -1 means that no thread has taken the event semaphore yet, and the true flag lets the
      // first event be posted straight to the dispatcher.
      m_eventSemaphoreThreadID = -1;
      m_bPushEventOntoDispatcher = true;
    }

    #endregion

    #region Private methods

    /// <summary>
    /// SetSessionKey - after new / restart
    /// </summary>
    private void SetSessionKey()
    {
      // The key is read from RequestManager on each call, so after AttemptSessionRestart the
      // renewed key is the one sent.
      string strZalnoroSessionKey = m_requestManager.ZalnoroSessionKey;

      // Session requests send the Zalnoro key as Identity and store an empty service key in
      // Output; other requests fetch the key for their service and server and send it as
      // SessionKey.
      if (m_zalnoroSessionRequest)
      {
        m_input.Header.SetRaw(HeaderParameter.Identity.ToString(), strZalnoroSessionKey);
        m_output.Init(m_strRequestId, strZalnoroSessionKey, "");
      }
      else
      {
        string strServerSessionKey = m_requestManager.GetServerSessionKey(m_strService, m_strServer);
        m_input.Header.SetRaw(HeaderParameter.SessionKey.ToString(), strServerSessionKey);
        m_output.Init(m_strRequestId, strZalnoroSessionKey, strServerSessionKey);
      }
      // Carries the same id that Output holds and that the response handlers compare against.
      m_input.Header.SetRaw(HeaderParameter.RequestID.ToString(), m_strRequestId);
    }
    #region Restart request
    /// <summary>
    /// InsertRestartRequestIntoDispatcher
    /// </summary>
    /// <param name="bFullRestart"></param>
    public void InsertRestartRequestIntoDispatcher(bool bFullRestart)
    {
      // Queues the restart on the dispatcher captured by the first Execute, so RestartRequest runs
      // on that thread and not on the caller's.
      m_executeThreadDispatcher.BeginInvoke(DispatcherPriority.Normal, m_restartRequestDelegate, bFullRestart);
    }

    /// <summary>
    /// RestartRequest
    /// </summary>
    /// <param name="bFullRestart"></param>
    private void RestartRequest(bool bFullRestart)
    {
      try
      {
        // The flag is set before the attempt, so a later TimestampOutOfIntegrityWindow error is
        // treated as an ordinary error whether or not this restart succeeds.
        m_restartAttempted = true;
        // Opens a new session, then puts the new keys into the header and Output before marking
        // the request pending and resending it; a stored paging error from the old session is
        // dropped.
        m_requestManager.AttemptSessionRestart(m_zalnoroSessionRequest, m_strService, m_strServer, m_strMethod, m_clientRequestDataType, bFullRestart);
        SetSessionKey();
        m_requestState = RequestState.RequestPending;
        
        // execute request
        m_clientSidePagingError = null;
        BuildAndSendRequest();
      }
      catch (Exception ex)
      {
        // On failure the error goes to the client by a DataError event, or by waking the blocked
        // Execute, which then finds DataError and throws the Error row's number and message.
        m_requestState = RequestState.DataError;
        PopulateErrorComponent(ErrorId.RestartRequestFailed, m_strMethod, new string[] {ex.Message});

        if (!IsWaitForResponse()) DataErrorEvent();
        else m_waitForResponseEvent.Set();
      }
      finally
      {
        // Runs whether the restart succeeded or failed, so RequestManager always moves on to its
        // next queued restart.
        m_requestManager.DequeueAndExecuteNextRestartRequest();
      }
    }
    #endregion

    /// <summary>
    /// DequeueAndCopyToOutput
    /// </summary>
    private bool DeQueueAndCopyToOutput()
    {
      // Each queued item is a raw response: element 0 is the status array (status code, next
      // bookmark, header row) and element 1 holds the data rows. Returns false when the queue is
      // empty, which Execute takes as the signal to wait for another page.
      if (m_pagingQueue.Count > 0)
      {
        object[] arrResponse = (object[])m_pagingQueue.Dequeue();
        object[] statusData = (object[])(arrResponse[0]);
        // Holding the output lock keeps another thread from clearing or reading the components
        // while a page is being copied in.
        lock (m_outputLock)
        {
          this.Output.NextBookmark.AddResponseData(statusData[1]);
          this.Output.HeaderRows.AddResponseData(statusData[2]);
          this.Output.DataRows.AddResponseData(arrResponse[1]);
        }
        return true;
      }
      return false;
    }

    /// <summary>
    /// IsWaitForResponse
    /// </summary>
    /// <returns></returns>
    private bool IsWaitForResponse()
    {
      // A missing or empty WaitForResponse header counts as true, so requests block unless the
      // header is explicitly false; false selects event delivery instead.
      object temp = GetHeaderParameterValue(HeaderParameter.WaitForResponse.ToString());
      return (Util.IsVariantNullOrEmpty(temp) || (((bool)temp) == true));
    }

    private bool IsPageAutomatically()
    {
       return false;
    }
    
    /// <summary>
    /// BuildAndSendRequest
    /// </summary>
    private void BuildAndSendRequest()
    {
      // Request layout: [0] the method name, [1] the exported header, [2] the exported parameters.
      object[] request = new object[3];

      request[0] = m_strMethod;

      // The bookmark is inserted at position 0 of the header only when it has rows; the response
      // handler clears Input.Bookmark after each successful reply, so a bookmark applies to one
      // execution.
      if (this.Input.Bookmark.GetCount() > 0)
      {
        // only include the bookmark if we're actually providing it.
        this.Input.Header.GetUnderlyingData().Insert(HeaderParameter.Bookmark.ToString(), this.Input.Bookmark.GetUnderlyingData(), 0);
      }

      request[1] = this.Input.Header.ExportAsRequestHeader();
      request[2] = this.Input.Parameters.ExportAsRequestParameters();

      string strRequestId = this.Output.RequestID();

      // The requester is created on first use and then reused; it is set back to null on an abort
      // or before a restart, so the next send creates a fresh one.
      if (m_dfsSoapRequest == null)
      {
        m_dfsSoapRequest = CreateSoapRequester();
      }

      m_dfsSoapRequest.RequestVariant(strRequestId, request);
    }
    #endregion Private methods

    #region Public methods
    
    /// <summary>
    /// Execute
    /// </summary>
    [ComVisibleAttribute(true)]
    [DescriptionAttribute("RequestData")]
    public void Execute()
    {
      // Captured only on the first call; later restarts are posted back to this dispatcher.
      if (m_executeThreadDispatcher == null)
        m_executeThreadDispatcher = System.Windows.Threading.Dispatcher.CurrentDispatcher;
      
      // Set session key for this request
      SetSessionKey();

      // A request that has delivered its last page, or that has failed, returns silently here;
      // once in DataError, further Execute calls do nothing.
      if(((m_pagingState == PagingState.NoMoreData) && (m_requestState == RequestState.DataReady)) || (m_requestState == RequestState.DataError))
      {
        // no more data available for this request
        return;
      }

      // Calling Execute while a request is still pending is an error: the state moves to
      // DataError, and the error is either raised as a DataError event or, when blocking, reported
      // through Util.VerifyThrow. For example, calling Execute twice in non-blocking mode before
      // the first reply moves the request to DataError.
      if((m_requestState != RequestState.NoRequestPending) && (m_requestState != RequestState.DataReady))
      {
        ErrorId errId = ErrorId.CannotCallExecute;
        string[] args = { m_requestState.ToString() };
        m_requestState = RequestState.DataError;
        if (!IsWaitForResponse())
        {
          PopulateErrorComponent(errId, "Execute", args);
          DataErrorEvent();
        }
        else
        {
          Util.VerifyThrow(false, errId, m_populateErrorComponentDelegate, args);
        }
        return;
      }

      // Set to false only when client-side segments are still arriving and none is queued, because
      // the next segment is already on its way and needs no new request.
      bool buildAndSendRequest = true;

      lock (m_stateLock)
      {
        // The state is set to pending under the lock before output is cleared, so handlers that
        // take the same lock never see old output paired with a new state.
        m_requestState = RequestState.RequestPending; // will be updated to ready|error before we exit

        // Clear previous output fields
        this.Output.HeaderRows.ClearFieldsData();
        this.Output.NextBookmark.ClearFieldsData();
        this.Output.DataRows.ClearFieldsData();

        lock (m_outputLock)
        {
          // A stored paging error is delivered only once every queued page has been handed out; it
          // is then copied into the Error row.
          if ((m_clientSidePagingError != null) && (m_pagingQueue.Count == 0))
          {
            this.Output.Error.ClearFieldsData();
            this.Output.Error.AddResponseData(m_clientSidePagingError);
          }
        }

        // The stored error ends the request: the state becomes DataError and the client receives
        // the number and message from Error row 0 through Util.ThrowToClient.
        if ((m_clientSidePagingError != null) && (m_pagingQueue.Count == 0))
        {
          m_requestState = RequestState.DataError;
          Int32 number = (Int32)this.Output.Error.Get(MetaDataErrorColumn.Number.ToString(), 0);
          string message = (string)this.Output.Error.Get(MetaDataErrorColumn.Message.ToString(), 0);
          Util.ThrowToClient(number, message);
        }
        else
        {
          // After the first page in client-side paging mode, Execute serves the next page from the
          // queue instead of sending a new request.
          if(m_bHasReceivedFirstPage && !m_bServerSidePaging && !IsPageAutomatically())
          {
            // A queued page makes the request DataReady at once. If the internal state says no
            // more data and the queue is now empty, the public state becomes NoMoreData and
            // watching request types move to WaitingForUpdates.
            if(DeQueueAndCopyToOutput())
            {
              // Re-entering m_stateLock on the same thread is allowed by Monitor, so this nested
              // lock does not block.
              lock (m_stateLock)
              {
                // We had stored some data from the previous Execute, cache has done its job!
                m_requestState = RequestState.DataReady;
                if((m_pagingStateInternal == PagingState.NoMoreData) && (m_pagingQueue.Count == 0))
                {
                  m_pagingState = PagingState.NoMoreData;

                  if(m_clientRequestDataType == RequestDataType.HistoricalAndUpdates || m_clientRequestDataType == RequestDataType.UpdatesOnly)
                  {
                    // We're finished with historic, yet not done getting update information, start list up for this
                    Util.Verify(m_updateState == UpdateState.NoUpdatePending, "UpdateState should be NoUpdatePending until all historical data has been retrieved by the client!");
                    SetUpdateState(UpdateState.WaitingForUpdates);
                  }
                }

                // In non-blocking mode the client learns of the page by event; in blocking mode
                // Output is already filled when Execute returns.
                if (!IsWaitForResponse())
                {
                  DataReadyEvent();
                }
              }
              
              // Returning here skips the wait below, because no response is outstanding for a page
              // served from the queue.
              return;
            }
            else
            {
              // Try getting more data
              m_bManualPagingClientRequestedPage = true;
              buildAndSendRequest = false;
            }
          }
          else
          {
            // This covers the first Execute and server-side paging, where each page needs a
            // request; the flag marks that the client asked for it.
            m_bManualPagingClientRequestedPage = true;
          }
        }
      }
      
      if (buildAndSendRequest) BuildAndSendRequest();

      // The wait length comes from the TimeOut header and falls back to HeaderDefaults.c_nTimeout
      // (25) when the header is null or empty.
      if(IsWaitForResponse())
      {
        object temp = GetHeaderParameterValue(HeaderParameter.TimeOut.ToString());
        int nTimeout = Util.IsVariantNullOrEmpty(temp) ? HeaderDefaults.c_nTimeout : (int)temp;
        // On timeout the request moves to DataError and the error carries the request id and both
        // session keys.
        if (!Util.WaitForSignal(nTimeout, ref m_waitForResponseEvent))
        {
          lock(m_stateLock)
          {
            m_requestState = RequestState.DataError;
            Util.VerifyThrow(false, ErrorId.Timeout, m_populateErrorComponentDelegate, new string[] {this.Output.RequestID(), this.Output.ZalnoroSessionKey(), this.Output.ServiceSessionKey()});
          }
        }
        else
        {
          lock(m_stateLock)
          {
            // Handlers set the event after filling Output or after storing DataError; in the error
            // case the number and message are thrown to the client here.
            if(m_requestState == RequestState.DataError)
            {
              Int32 number = (Int32)this.Output.Error.Get(MetaDataErrorColumn.Number.ToString(), 0);
              string message = (string)this.Output.Error.Get(MetaDataErrorColumn.Message.ToString(), 0);
              Util.ThrowToClient(number, message);
            }
          }
          if(IsPageAutomatically())
          {
            Util.Verify(m_pagingState == PagingState.NoMoreData, "Blocking request and with automatic paging - all pages of data must be retrieved at this stage!");
          }
        }
      }
    }

    /// <summary>
    /// IsSameServiceServer
    /// </summary>
    /// <param name="strService"></param>
    /// <param name="strServer"></param>
    /// <returns></returns>
    public bool IsSameServiceServer(string strService, string strServer)
    {
      // Both names are compared case-insensitively, so "Svc" on "Host" matches "SVC" on "host".
      return (string.Compare(m_strService, strService, true) == 0) && (string.Compare(m_strServer, strServer, true) == 0);
    }
    #endregion Public methods

    #region Response handlers

    /// <summary>
    /// Handles a reply to a request sent by BuildAndSendRequest: it checks the reply, then under
    /// the state lock either handles an error payload or queues a data page and completes it
    /// according to the paging mode.
    /// </summary>
    private void DfsSoapRequest_ResponseVariant(string strRequestId, int nRequestStatus, object response, int isError)
    {
      // An abort drops the requester so that the next send creates a new one; an abort with no
      // payload stops here.
      if (nRequestStatus == (int)CommunicationStatus.CS_Abort)
      {
        m_dfsSoapRequest = null;
        if (Util.IsVariantNullOrEmpty(response))
        {
          return;
        }
      }
      // Precondition checks: the id must match, the response and its element 0 must both be
      // one-dimensional arrays, and update watching must not have started yet.
      Util.Verify(this.Output.RequestID() == strRequestId, "Non matching request ID received [" + strRequestId + "]");
      Util.Verify(response.GetType().IsArray && (response.GetType().GetArrayRank() == 1), "");
      object[] arrResponse = (object[])response;
      Util.Verify((arrResponse[0].GetType().IsArray && (arrResponse[0].GetType().GetArrayRank() == 1)), "");
      object[] statusData = (object[])(arrResponse[0]);
      Util.Verify(m_updateState == UpdateState.NoUpdatePending, "");

      // statusData[0] is the status code; DataMorePagesFollow marks a page with more to come.
      int val = (int)statusData[0];
      lock (m_stateLock)
      {
        if (isError == 1)
        {
          // Once an error has been recorded or stored, later error replies are ignored, so the
          // first error code is the one the client sees.
          if(m_requestState == RequestState.DataError || m_clientSidePagingError != null)
          {
            // For DFS/COMM messaging if no data scenario occurs with paging enabled, only the data return first will set
            // the error code (the other return with empty data and error code), this prevents the "no data" error code from being overwritten
            return;
          }

          lock (m_outputLock)
          {
            this.Output.Error.ClearFieldsData();
            this.Output.Error.AddResponseData(arrResponse[1]);
          }

          Int32 nErrorNum = (Int32)this.Output.Error.Get(MetaDataErrorColumn.Number.ToString(), 0);

          // A TimestampOutOfIntegrityWindow error before any page has arrived, with no restart
          // tried yet, is not shown to the client: the requester is dropped and a restart is
          // queued. If the same error comes again after the restart, m_restartAttempted is true
          // and it is handled as a normal error.
          if(!m_restartAttempted && !m_bHasReceivedFirstPage && nErrorNum == (int)ErrorId.TimestampOutOfIntegrityWindow)
          {
            m_dfsSoapRequest = null;
            m_requestManager.QueueRestartRequest(this);
            return;
          }
          else
          {
            // A blocking request that is not RequestPending, for example DataReady between pages,
            // does not fail at once: the Error row is reset, the payload is stored, and the next
            // Execute throws it once the queue is empty.
            if((IsWaitForResponse()) && (m_requestState != RequestState.RequestPending))
            {
              // If the request state is RequestPending a [successful] error message is returned when all available data has been retrieved.
              // However, when in the middle of retrieving paged data (DataReady) we don't want to treat this as a real error but wait for more data.
              // we'll store the error and return it to the client when there is no data.

              lock (m_outputLock)
              {
                // protects output structure from thread concurrency issues
                this.Output.Error.ClearFieldsData();     // Clear up the noise from historical updates
                ResetErrorComponent();                   // Clear up the noise from historical updates
              }

              m_clientSidePagingError = arrResponse[1];
              return;
            }

            // Any other error ends the request: the state becomes DataError, and a blocked Execute
            // is woken or a DataError event is raised.
            m_requestState = RequestState.DataError;
            if (IsWaitForResponse())
            {
              m_waitForResponseEvent.Set();
            }
            else
            {
              DataErrorEvent();
            }
            return;
          }
        }
        else
        {
          // Clear Bookmark for this execution only
          this.Input.Bookmark.ClearFieldsData();

          // DataMorePagesFollow sets both paging states to MoreDataAvailable; CS_Success marks
          // server-side paging, and any other status marks client-side segments. Any other status
          // code sets only the internal state to NoMoreData, and the public state follows once the
          // last page reaches the client.
          if (val == (int)StatusCode.DataMorePagesFollow)
          {
            m_pagingState = PagingState.MoreDataAvailable;
            m_pagingStateInternal = PagingState.MoreDataAvailable;

            if (nRequestStatus == (int)CommunicationStatus.CS_Success)
            {
              //server-side paging - we received at least one page from the server
              m_bServerSidePaging = true;
            }
            else //CS_Part
            {
              //received first segment of discreet paging
              m_bServerSidePaging = false;
            }
          }
          else
          {
            m_pagingStateInternal = PagingState.NoMoreData;
          }

          try
          {
            // Every data reply is queued first and the branches below take pages from the queue,
            // so in client-side mode segments pile up here until an Execute asks for them.
            m_pagingQueue.Enqueue(response);
            m_bHasReceivedFirstPage = true;

            // Blocking branches: with server-side paging each reply is copied and wakes Execute;
            // with client-side paging a reply is copied only if the client asked for a page.
            if (IsWaitForResponse())
            {
             if(IsPageAutomatically())
              {
                DeQueueAndCopyToOutput();
                if ( m_pagingStateInternal == PagingState.NoMoreData )
                {
                  m_requestState = RequestState.DataReady;
                  m_pagingState = PagingState.NoMoreData;

                  CheckAndSetInitialUpdateState(val);

                  m_waitForResponseEvent.Set(); // All done, return response to blocked Execute()!
                }
                else if (m_bServerSidePaging)
                {
                  if(Util.MainThreadDispatcher != Dispatcher.CurrentDispatcher)
                    Util.MainThreadDispatcher.BeginInvoke(DispatcherPriority.Normal, m_buildAndSendRequestDelegate);
                  else
                    BuildAndSendRequest();
                }
              }
              else if (m_bServerSidePaging)
              {
                //server-side paging is the paging provider
                DeQueueAndCopyToOutput();
                // The request becomes DataReady for every server page, while the public paging
                // state turns NoMoreData, and watching may begin, only on the final page.
                m_requestState = RequestState.DataReady;
                if(m_pagingStateInternal == PagingState.NoMoreData)
                {
                  m_pagingState = PagingState.NoMoreData;
                  CheckAndSetInitialUpdateState(val);
                }
                m_waitForResponseEvent.Set();
              }
              else if (m_bManualPagingClientRequestedPage)
              {
                // The flag is cleared, so segments that arrive later stay queued until the next
                // Execute. For example, if segments A (more follow) and B (last) arrive after one
                // request, A is copied and B is queued; the internal state is NoMoreData but the
                // queue holds one item, so the public state stays MoreDataAvailable until the next
                // Execute dequeues B.
                DeQueueAndCopyToOutput();
                m_bManualPagingClientRequestedPage = false;
                m_requestState = RequestState.DataReady;
                if ((m_pagingStateInternal == PagingState.NoMoreData) && (m_pagingQueue.Count == 0))
                {
                  m_pagingState = PagingState.NoMoreData;
                  CheckAndSetInitialUpdateState(val);
                }
                m_waitForResponseEvent.Set(); // All done, return response to blocked Execute()!
              }
            }
            else
            {
              // The non-blocking branches mirror the blocking ones, raising DataReady where those
              // set the wait event.
              if(IsPageAutomatically())
              {
                DeQueueAndCopyToOutput();
                if ( m_pagingStateInternal == PagingState.NoMoreData )
                {
                  m_pagingState = PagingState.NoMoreData;
                  m_requestState = RequestState.DataReady;
                  CheckAndSetInitialUpdateState(val);
                  DataReadyEvent();
                }
                else if (m_bServerSidePaging)
                {
                  if(Util.MainThreadDispatcher != Dispatcher.CurrentDispatcher)
                    Util.MainThreadDispatcher.BeginInvoke(DispatcherPriority.Normal, m_buildAndSendRequestDelegate);
                  else
                    BuildAndSendRequest();
                }
              }
              else if (m_bServerSidePaging)
              {
                //server-side paging is the paging provider
                DeQueueAndCopyToOutput();
                if(m_pagingStateInternal == PagingState.NoMoreData)
                {
                  m_pagingState = PagingState.NoMoreData;
                  CheckAndSetInitialUpdateState(val);
                }
                m_requestState = RequestState.DataReady;
                DataReadyEvent();
              }
              else if (m_bManualPagingClientRequestedPage)
              {
                DeQueueAndCopyToOutput();
                if ((m_pagingStateInternal == PagingState.NoMoreData) && (m_pagingQueue.Count == 0))
                {
                  m_pagingState = PagingState.NoMoreData;
                  CheckAndSetInitialUpdateState(val);
                }
                m_requestState = RequestState.DataReady;
                DataReadyEvent();
                m_bManualPagingClientRequestedPage = false;
              }
            }
            return;
          }
          catch ( InternalException )
          {
            // Bad data in a reply, signalled by InternalException, turns into DataError and is
            // reported by event or by waking Execute.
            m_requestState = RequestState.DataError;
            if (!IsWaitForResponse())
            {
              DataErrorEvent();
            }
            else
            {
              m_waitForResponseEvent.Set();
            }
            return;
          }
          catch (Exception)
          {
            throw;
          }
        }
      }
    }

    /// <summary>
    /// Only the status DataReadyGoingToWatch moves the request into WaitingForUpdates, and it is
    /// valid only for the two watching request types; other codes leave the update state unchanged.
    /// </summary>
    private void CheckAndSetInitialUpdateState(int nStatusCode)
    {
      // When finished reception of historical belonging to an updates listening request, set updatestate appropriately.
      if(nStatusCode == (int)StatusCode.DataReadyGoingToWatch)
      {
        // Switch from HistoricalAndUpdates -> Updates..
        Util.Verify(m_clientRequestDataType == RequestDataType.HistoricalAndUpdates ||
                    m_clientRequestDataType == RequestDataType.UpdatesOnly, "");
        SetUpdateState(UpdateState.WaitingForUpdates);
      }
    }

    /// <summary>
    /// Handles update replies after watching has begun: same shape and id checks, and it requires
    /// an update state other than NoUpdatePending. Once in UpdateError, later updates are dropped;
    /// an error payload is copied to Error, sets UpdateError and raises UpdateError.
    /// </summary>
    private void DfsSoapRequest_UpdateVariant(string strRequestId, int nRequestStatus, object response, int nRowId, int isError)
    {
      Util.Verify(this.Output.RequestID() == strRequestId, "Non matching request ID received [" + strRequestId + "]");
      Util.Verify((response.GetType().IsArray && (response.GetType().GetArrayRank() == 1)), "");
      object[] arrResponse = (object[])response;
      Util.Verify((arrResponse[0].GetType().IsArray && (arrResponse[0].GetType().GetArrayRank() == 1)), "");
      object[] statusData = (object[])(arrResponse[0]);
      Util.Verify(m_updateState != UpdateState.NoUpdatePending, "");
      
      lock(m_stateLock)
      {
        if (m_updateState == UpdateState.UpdateError)
        {
          return;
        }
        if (isError == 1)
        {
          lock (m_outputLock)
          {
            this.Output.Error.ClearFieldsData();
            this.Output.Error.AddResponseData(arrResponse[1]);
          }
          SetUpdateState(UpdateState.UpdateError);
          UpdateErrorEvent();
          return;
        }
      }

      // Data replies must carry DataReadyWatching; rows are applied at nRowId, and DataUpdate is
      // raised only when AddResponseData reports data.
      Util.Verify(((int)statusData[0] == (int)StatusCode.DataReadyWatching), "Status code should be watching no?");

      try
      {
        bool bHasData = false;
        lock (m_outputLock)
        {
          bHasData = this.Output.UpdateRows.AddResponseData(arrResponse[1] , nRowId);
        }

        if (bHasData)
        {
          DataUpdateEvent();
        }
      }
      catch (InternalException) // thrown if bad variant data is returned..
      {
        // On bad data, stopping the watch is posted to the main dispatcher and the client gets
        // UpdateError.
        Util.MainThreadDispatcher.BeginInvoke(DispatcherPriority.Normal, m_stopWatchingForUpdatesDelegate);
        SetUpdateState(UpdateState.UpdateError);
        UpdateErrorEvent();
      }
      catch (Exception)
      {
        throw;
      }
    }

    /// <summary>
    /// An abort only drops the terminate requester, so a later terminate call creates a new one.
    /// </summary>
    private void DfsSoapRequest_ResponseVariantTerminate(string strRequestId, int nRequestStatus, object response, int isError)
    {
      if (nRequestStatus == (int)CommunicationStatus.CS_Abort)
      {
        m_dfsSoapRequestTerminate = null;
      }
    }

    #endregion

    #region Manage Event Dispatching
    /// <summary>
    /// Pairs the event's raiser wrapper with the handler invocation, so a queued event can later be
    /// posted as a single BeginInvoke.
    /// </summary>
    private class EventData
    {
      public EventData(Action<Action> raiserDel, Action eventDel)
      {
        RaiserDelegate = raiserDel;
        EventDelegate = eventDel;
      }
      public Action<Action> RaiserDelegate;
      public Action EventDelegate;
    }

    /// <summary>
    /// PushEventOntoDispatcher
    /// </summary>
    /// <param name="eventData"></param>
    private void PushEventOntoDispatcher(EventData eventData)
    {
      // Precondition: the caller holds the semaphore and is the thread recorded as its holder.
      // After posting, direct posting is switched off, so new events queue until this one's raiser
      // finishes.
      Util.Verify(((m_eventSemaphore.WaitOne(0) == false) &&
                  (m_eventSemaphoreThreadID == Thread.CurrentThread.ManagedThreadId)), "");
      Util.MainThreadDispatcher.BeginInvoke(DispatcherPriority.Normal, eventData.RaiserDelegate, eventData.EventDelegate);
      m_bPushEventOntoDispatcher = false;
    }

    /// <summary>
    /// PushOrQueueNewEvent
    /// </summary>
    /// <param name="newEvent"></param>
    private void PushOrQueueNewEvent(EventData newEvent)
    {
      // If the semaphore is free it is taken briefly: the event is posted directly when none is in
      // flight, otherwise it is queued. If a raiser holds the semaphore, the event is queued and
      // that raiser's finally posts it. For example, DataReady followed by DataUpdate: the first
      // is posted, the second is queued and posted only after the DataReady handlers return.
      lock (m_eventQueueLock)
      {
        if (m_eventSemaphore.WaitOne(0))
        {
          m_eventSemaphoreThreadID = Thread.CurrentThread.ManagedThreadId;
          try
          {
            if (m_bPushEventOntoDispatcher)
            {
              // A true flag means no event is in flight, so the queue must be empty at this point.
              Util.Verify((m_eventQueue.Count() == 0), "");
              PushEventOntoDispatcher(newEvent);
            }
            else
            {
              m_eventQueue.Enqueue(newEvent);
            }
          }
          finally
          {
            m_eventSemaphore.Release();
          }
        }
        else
        {
          m_eventQueue.Enqueue(newEvent);
        }
      }
    }

    /// <summary>
    /// DataReady - handler
    /// </summary>
    public void DataReadyEvent()
    {
      // With no subscribers nothing is queued, so the event is simply lost.
      if (this.DataReady != null)
      {
        // Invoke binds the subscriber list as it stands now; handlers added later are not called
        // for this event.
        EventData data = new EventData(this.DataReadyEventRaiser, this.DataReady.Invoke);
        PushOrQueueNewEvent(data);
      }
    }

    /// <summary>
    /// EventRaiser
    /// </summary>
    /// <param name="eventDelegate">Action to perform as the event</param>
    private void EventRaiser(Action eventDelegate)
    {
      // If an event is fired reentrantly in the event handlers for the previous event, the handlers for this new event may get executed before the first events handlers have returned.
      // This hurts the client code's logic and so all events need to be serialized so that they are raised sequentially.

      try
      {
        // Blocks until no other raiser holds the semaphore, so handlers for different events never
        // overlap.
        m_eventSemaphore.WaitOne();
        m_eventSemaphoreThreadID = Thread.CurrentThread.ManagedThreadId;
        eventDelegate.Invoke();
      }
      catch (System.Runtime.InteropServices.COMException)
      {
        // An error occurred in the connection, just swallow the exception.
        // Prevents errant exception propagating through the Microsoft call stack.
      }
      catch (System.Reflection.TargetException)
      {
        // The COM client has died altogether. Hopefully its been unregistered... but somehow errant events are still making it through.
        // Extremely odd.. swallow this exception too.
      }
      finally
      {
        // Direct posting is re-enabled, then the next queued event is posted (which disables it
        // again) before the semaphore is released under the queue lock, so PushOrQueueNewEvent
        // cannot post ahead of it.
        m_bPushEventOntoDispatcher = true;
        lock (m_eventQueueLock)
        {
          if (m_eventQueue.Count() > 0)
          {
            PushEventOntoDispatcher(m_eventQueue.Dequeue());
          }
          m_eventSemaphore.Release();
        }
      }
    }

    /// <summary>
    /// All four raisers forward to EventRaiser, so every event type shares one semaphore and one
    /// queue.
    /// </summary>
    private void DataReadyEventRaiser(Action dataReadyEventDelegate)
    {
      EventRaiser(dataReadyEventDelegate);
    }

    /// <summary>
    /// DataUpdated - handler
    /// </summary>
    public void DataUpdateEvent()
    {
      if (this.DataUpdate != null)
      {
        EventData data = new EventData(this.DataUpdateEventRaiser, this.DataUpdate.Invoke);
        PushOrQueueNewEvent(data);
      }
    }

    private void DataUpdateEventRaiser(Action dataUpdateEventDelegate)
    {
      EventRaiser(dataUpdateEventDelegate);
    }

    /// <summary>
    /// DataError - handler
    /// </summary>
    public void DataErrorEvent()
    {
      if (this.DataError != null)
      {
        EventData data = new EventData(this.DataErrorEventRaiser, this.DataError.Invoke);
        PushOrQueueNewEvent(data);
      }
    }

    private void DataErrorEventRaiser(Action dataErrorEventDelegate)
    {
      EventRaiser(dataErrorEventDelegate);
    }

    /// <summary>
    /// UpdateError - handler
    /// </summary>
    public void UpdateErrorEvent()
    {
      if (this.UpdateError != null)
      {
        EventData data = new EventData(this.UpdateErrorEventRaiser, this.UpdateError.Invoke);
        PushOrQueueNewEvent(data);
      }
    }

    private void UpdateErrorEventRaiser(Action updateErrorEventDelegate)
    {
      EventRaiser(updateErrorEventDelegate);
    }
    #endregion Manage Event Dispatching

    #region State Handler delegates
    /// <summary>
    /// SetUpdateState
    /// </summary>
    /// <param name="newUpdateState"></param>
    private void SetUpdateState(UpdateState newUpdateState)
    {
      // Also passed to UpdateRows as a delegate, so a component's state change takes the same
      // lock; callers that already hold it re-enter it.
      lock(m_stateLock)
      {
        m_updateState = newUpdateState;
      } 
    }
  
    /// <summary>
    /// GetHeaderParameterValue
    /// </summary>
    /// <param name="strHeaderFieldName"></param>
    /// <returns></returns>
    private object GetHeaderParameterValue(string strHeaderFieldName)
    {
      // Reads row 0 of the header; an unset value comes back null or empty, which
      // IsWaitForResponse and Execute treat as the default.
      return this.Input.Header.Get(strHeaderFieldName, 0);
    }
    #endregion State Handler delegates

    #region Output Component handling
    /// <summary>
    /// PopulateErrorComponent
    /// </summary>
    /// <param name="errID"></param>
    /// <param name="strMethod"></param>
    /// <param name="args"></param>
    /// <returns></returns>
    private string PopulateErrorComponent(ErrorId errID, string strMethod, params string[] args)
    {
      // Fills every Error column: the message from Error.Instance for errID and args, the number,
      // the context and this request's service, server and method. Returns the message.
      lock (m_outputLock)
      {
        string strErrorMessage = Error.Instance.GetMessage(errID, args);

        this.Output.Error.Set(MetaDataErrorColumn.Message.ToString(), strErrorMessage, FieldType.String);
        this.Output.Error.Set(MetaDataErrorColumn.Number.ToString(), (Int32)errID, FieldType.Int32);
        this.Output.Error.Set(MetaDataErrorColumn.Context.ToString(), strMethod, FieldType.String);
        this.Output.Error.Set(MetaDataErrorColumn.Service.ToString(), m_strService, FieldType.String);
        this.Output.Error.Set(MetaDataErrorColumn.Server.ToString(), m_strServer, FieldType.String);
        this.Output.Error.Set(MetaDataErrorColumn.Method.ToString(), m_strMethod, FieldType.String);

        return strErrorMessage;
      }
    }

    /// <summary>
    /// ResetErrorComponent
    /// </summary>
    private void ResetErrorComponent()
    {
      // Resets the same six columns that PopulateErrorComponent fills, setting the number to 0 and
      // the strings to empty.
      lock (m_outputLock)
      {
        m_output.Error.Set(MetaDataErrorColumn.Message.ToString(), "", FieldType.String);
        m_output.Error.Set(MetaDataErrorColumn.Number.ToString(), (Int32)0, FieldType.Int32);
        m_output.Error.Set(MetaDataErrorColumn.Context.ToString(), "", FieldType.String);
        m_output.Error.Set(MetaDataErrorColumn.Service.ToString(), "", FieldType.String);
        m_output.Error.Set(MetaDataErrorColumn.Server.ToString(), "", FieldType.String);
        m_output.Error.Set(MetaDataErrorColumn.Method.ToString(), "", FieldType.String); 
      }
    }
    
    private DateTimeFormat GetDateTimeFormat()
    {
      return this.DateTimeFormat;      
    }

    #endregion Output Component handling

    #region Test and Logging methods

    private void TraceResponseData(object[] arrResponse)
    {
      object[] statusData = (object[])(arrResponse[0]);
      if(statusData[1] != null)
      {
        SdoVariant curRow = new SdoVariant(statusData[1]);
      }
      if(statusData[2] != null)
      {
        SdoVariant headerRow = new SdoVariant(statusData[2]);
      }
      if (arrResponse[1] != null)
      {
        SdoVariant dataRow = new SdoVariant(arrResponse[1]);
      }
    }

    #endregion Test and Logging methods

    #region Member Variables

    private BuildAndSendRequestDelegate m_buildAndSendRequestDelegate;
    private RestartRequestDelegate m_restartRequestDelegate;
    private PopulateErrorComponentDelegate m_populateErrorComponentDelegate;
    private SetUpdateStateDelegate m_setUpdateState;
    private GetHeaderParameterValueDelegate m_getHeaderParameterValueDelegate;
    private StopWatchingForUpdatesDelegate m_stopWatchingForUpdatesDelegate;
    private GetDateTimeFormatDelegate m_getDateTimeFormatDelegate;

    /// <summary>
    /// A single slot: held while a raiser runs handlers, and briefly by PushOrQueueNewEvent.
    /// </summary>
    private Semaphore m_eventSemaphore = new Semaphore(1, 1);
    /// <summary>
    /// Thread that last took the semaphore, checked by PushEventOntoDispatcher.
    /// </summary>
    private int  m_eventSemaphoreThreadID;
    private Queue<EventData> m_eventQueue = new Queue<EventData>();
    /// <summary>
    /// True while no posted event is waiting or running, so a new event may go straight to the
    /// dispatcher.
    /// </summary>
    private bool m_bPushEventOntoDispatcher;
    private object m_eventQueueLock = new object();

    // Provides discreet and transparent paging modes.
    private SafeQueue<object> m_pagingQueue = new SafeQueue<object>(); // DFS stores unprocessed pages of data here

    /// <summary>
    /// Overwritten by the constructor argument.
    /// </summary>
    private bool m_zalnoroSessionRequest = true;

    /// <summary>
    /// Set by the handlers to wake a blocked Execute; as an AutoResetEvent, each Set releases one
    /// wait.
    /// </summary>
    private AutoResetEvent m_waitForResponseEvent;

    private string m_strRequestId;
    private MethodMetaData m_methodMetaData;
    private string m_strMethod;
    private string m_strService;
    private string m_strServer;
    private RequestDataType m_clientRequestDataType;

    private DfsCmd.MetaDataSoapRequest m_dfsSoapRequest;
    private DfsCmd.MetaDataSoapRequest m_dfsSoapRequestTerminate;

    // Used to present data to the client more nicely
    private PagingState m_pagingState;

    // Used controlling internal flow logic
    private PagingState m_pagingStateInternal;
    /// <summary>
    /// True between an Execute that needs a page and the reply that delivers it.
    /// </summary>
    private bool m_bManualPagingClientRequestedPage;
    /// <summary>
    /// Guards the request, update and paging states; where both locks are taken, this one is taken
    /// before m_outputLock.
    /// </summary>
    private Object m_stateLock = new Object();

    // Used to control automatic paging of data (and automatic).
    private bool m_bHasReceivedFirstPage;
    /// <summary>
    /// True when pages arrive with CS_Success, so each Execute sends a new request.
    /// </summary>
    private bool m_bServerSidePaging;

    private bool m_restartAttempted;

    private RequestManager m_requestManager;
    /// <summary>
    /// Dispatcher of the first Execute, used to run restarts.
    /// </summary>
    private System.Windows.Threading.Dispatcher m_executeThreadDispatcher;
    private RequestState m_requestState;
    private UpdateState m_updateState;
    private DateTimeFormat m_dateTimeFormat;

    private Input m_input = new Input();
    private Output m_output = new Output();
    private object m_outputLock = new object();
    /// <summary>
    /// Error payload held back until every queued page has been delivered.
    /// </summary>
    private Object m_clientSidePagingError;
    #endregion
  }
}
