using System;
using System.Collections.Generic;
using System.IO;
using System.Linq;
using System.Net;
using System.Threading;
using System.Xml.Linq;
using Zalnoro.WebServicesLib;

namespace QuaveTix
{
  /// <summary>
  /// The service's request engine. Calls become work items that one worker thread hands to the
  /// terminal's data objects; their answers come back as work items too. A call waits for its
  /// answer up to the request time-out, or a SOAP data call up to the no-data block time, after which
  /// it answers the method's empty data and the data waits for the next call with the same
  /// RequestID. A SOAP method is kept as a SoapRequest under its RequestID:
  /// a watched method's updates are queued there and handed out when its updates method is called,
  /// or its empty update answer after the no-update block time. Requests idle past their life span
  /// expire; Exit ends them all.
  /// </summary>
  public class RequestManager
  {
    private static readonly XNamespace SoapNamespace = "http://schemas.xmlsoap.org/soap/envelope/";

    private readonly string _url;
    private readonly int _idleRequestLifeSpan;
    private readonly int _requestTimeOut;
    private readonly int _noDataBlockTime;
    private readonly int _noUpdateBlockTime;
    private readonly bool _mergeUpdates;
    private readonly bool _consolidateUpdates;

    private readonly SafeQueue<WorkItem> _workItems = new SafeQueue<WorkItem>();
    // Work items sent to a data object, by identifier, until their answer comes.
    private readonly Dictionary<string, WorkItem> _pending = new Dictionary<string, WorkItem>();
    // SOAP methods, by RequestID.
    private readonly Dictionary<string, SoapRequest> _requests = new Dictionary<string, SoapRequest>();
    private readonly DfsCmd.MetaDataSoapRequest _dataObject;
    private readonly Thread _worker;
    private volatile bool _exit;

    public RequestManager(string url, int idleRequestLifeSpan, int requestTimeOut, int noDataBlockTime, int noUpdateBlockTime, bool mergeUpdates, bool consolidateUpdates)
    {
      _url = url;
      _idleRequestLifeSpan = idleRequestLifeSpan;
      _requestTimeOut = requestTimeOut;
      _noDataBlockTime = noDataBlockTime;
      _noUpdateBlockTime = noUpdateBlockTime;
      _mergeUpdates = mergeUpdates;
      _consolidateUpdates = consolidateUpdates;
      _dataObject = CreateDataObject();
      _worker = new Thread(Work) { IsBackground = true, Name = "QuaveTix.RequestManager" };
      _worker.Start();
    }

    public void RequestWsdl(Credentials credentials, out Stream stream, out bool isError)
    {
      WorkItem item = Call(WorkItemType.RequestWsdl, Guid.NewGuid().ToString(), credentials);
      isError = item.IsError;
      stream = ZalnoroDesktopWebService.GenerateStreamResponse(item.Output);
    }

    public void RequestMethodReference(Credentials credentials, out Stream stream, out bool isError, string methodRefType)
    {
      WorkItem item = Call(WorkItemType.RequestMethodReference, Guid.NewGuid().ToString(), credentials);
      isError = item.IsError;
      if (!isError)
      {
        string server = string.IsNullOrEmpty(credentials.Server) ? _dataObject.GetDefaultServer(credentials.Service) : credentials.Server;
        item.Output = MethodReference.ConvertMethodReferenceToHTML(methodRefType, item.Output, server, credentials.ShowHidden != 0);
      }
      stream = ZalnoroDesktopWebService.GenerateStreamResponse(item.Output);
    }

    /// <summary>
    /// A SOAP call. Its RequestID (a new one when the header has none) keeps the method's state
    /// between calls; calling the method's updates method hands out its queued updates.
    /// </summary>
    public void RequestSoap(Stream input, out Stream output, out bool isError)
    {
      string soap = new StreamReader(input).ReadToEnd();
      XElement call = XDocument.Parse(soap).Descendants(SoapNamespace + "Body").Elements().First();
      string method = call.Name.LocalName;
      XElement requestIdElement = call.Descendants().FirstOrDefault(e => e.Name.LocalName == "RequestID");
      string requestId = requestIdElement != null ? requestIdElement.Value : Guid.NewGuid().ToString();

      SoapRequest request;
      lock (_requests)
      {
        if (!_requests.TryGetValue(requestId, out request))
        {
          request = new SoapRequest(method, _consolidateUpdates) { DataObject = CreateDataObject() };
          request.ProcessMethodInformation(request.DataObject.GetMethodInformation(method));
          _requests[requestId] = request;
        }
        request.ExpiryTime = DateTime.Now.AddSeconds(_idleRequestLifeSpan);
      }

      if (request.Updates && method == request.UpdateMethod)
      {
        string updates = request.IsUpdateError ? request.UpdateErrorResponse : TakeUpdates(request);
        // No answer: the service stopped while the call waited.
        isError = request.IsUpdateError || updates == null;
        output = ZalnoroDesktopWebService.GenerateStreamResponse(updates ?? SoapFault("The service has stopped"));
        return;
      }

      WorkItem item;
      if (request.WorkItem != null && !request.WorkItem.WaitForResponse)
      {
        // An earlier call had the empty data answer: this one takes the data that came since.
        item = request.QueuedData.Dequeue(_noDataBlockTime * 1000);
        if (item != null) request.WorkItem = null;
      }
      else
      {
        request.Status = RequestStatus.DataPending;
        item = Call(WorkItemType.RequestSoap, requestId, null, method, soap, request);
      }
      // No data within the no-data block time: the method's empty data answer.
      item = item ?? new WorkItem { Status = RequestStatus.DataPending, Output = request.EmptyDataResponse };
      request.Status = item.Status;
      isError = item.IsError;
      output = ZalnoroDesktopWebService.GenerateStreamResponse(item.Output);
    }

    public Stream GenerateSoapFaultStream(string message)
    {
      return ZalnoroDesktopWebService.GenerateStreamResponse(SoapFault(message));
    }

    /// <summary>Ends every request and stops the worker; calls still waiting get a fault.</summary>
    public void Exit()
    {
      _exit = true;
      _worker.Join();
      lock (_requests)
      {
        foreach (KeyValuePair<string, SoapRequest> request in _requests)
        {
          Terminate(request.Key, request.Value);
        }
        _requests.Clear();
      }
      lock (_pending)
      {
        foreach (WorkItem item in _pending.Values)
        {
          Answer(item, RequestStatus.Terminated, SoapFault("The service has stopped"), true);
        }
        _pending.Clear();
      }
    }

    private DfsCmd.MetaDataSoapRequest CreateDataObject()
    {
      DfsCmd.MetaDataSoapRequest dataObject = new DfsCmd.DataManager().CreateOb("MetaDataSoapRequest") as DfsCmd.MetaDataSoapRequest;
      dataObject.ResponseSoap += (requestId, status, output, isError) =>
        _workItems.Enqueue(new WorkItem(WorkItemType.Response) { Identifier = requestId, Status = (RequestStatus)status, Output = output, IsError = isError != 0 });
      dataObject.UpdateSoap += (requestId, status, update, rowId, isError) =>
        _workItems.Enqueue(new WorkItem(WorkItemType.Update) { Identifier = requestId, Status = (RequestStatus)status, Output = update, RowId = rowId, IsError = isError != 0 });
      return dataObject;
    }

    /// <summary>
    /// Queues the item for the worker and waits for its answer up to the request time-out; null when
    /// a SOAP data call's answer is left, after the no-data block time, for the next call.
    /// </summary>
    private WorkItem Call(WorkItemType type, string identifier, Credentials credentials, string method = null, string input = null, SoapRequest request = null)
    {
      ManualResetEvent answered = new ManualResetEvent(false);
      WorkItem item = new WorkItem(type, answered) { Identifier = identifier, Method = method, Input = input, Credentials = credentials, WaitForResponse = true, Timeout = _requestTimeOut };
      if (request != null)
      {
        request.WorkItem = item;
        item.BlockWaitingForData = request.QueuedData != null;
        item.BlockingTime = _noDataBlockTime;
      }
      _workItems.Enqueue(item);
      if (!answered.WaitOne(TimeSpan.FromSeconds(item.BlockWaitingForData ? item.BlockingTime : _requestTimeOut)))
      {
        lock (_pending)
        {
          if (answered.WaitOne(0))
          {
            return item;
          }
          if (item.BlockWaitingForData)
          {
            // The answer, when it comes, waits in the request's QueuedData.
            item.WaitForResponse = false;
            return null;
          }
          _pending.Remove(item.Identifier);
          Answer(item, RequestStatus.Idle, SoapFault("The request timed out after " + _requestTimeOut + " seconds"), true);
        }
      }
      return item;
    }

    private static void Answer(WorkItem item, RequestStatus status, string output, bool isError)
    {
      item.Status = status;
      item.Output = output;
      item.IsError = isError;
      item.SetEvent();
    }

    private void Work()
    {
      while (!_exit)
      {
        WorkItem item = _workItems.Dequeue(200);
        if (item != null)
        {
          Process(item);
        }
        ExpireIdleRequests();
      }
    }

    private void Process(WorkItem item)
    {
      WorkItem pending;
      switch (item.ItemType)
      {
        case WorkItemType.RequestSoap:
          SoapRequest request;
          lock (_requests) _requests.TryGetValue(item.Identifier, out request);
          lock (_pending) _pending[item.Identifier] = item;
          request.DataObject.RequestSoap(item.Identifier, item.Input);
          break;
        case WorkItemType.RequestWsdl:
        case WorkItemType.RequestMethodReference:
          Credentials c = item.Credentials;
          string password = new NetworkCredential("", c.SecurePassword).Password;
          lock (_pending) _pending[item.Identifier] = item;
          if (item.ItemType == WorkItemType.RequestWsdl)
            _dataObject.RequestWsdl(item.Identifier, c.Service, c.Server, password, c.AuthenticationType, c.ShowHidden != 0, _url);
          else
            _dataObject.RequestMethodReference(item.Identifier, c.Service, c.Server, password, c.AuthenticationType, c.ShowHidden != 0);
          break;
        case WorkItemType.Response:
          lock (_pending)
          {
            if (!_pending.TryGetValue(item.Identifier, out pending)) break;
            _pending.Remove(item.Identifier);
            if (pending.WaitForResponse)
            {
              Answer(pending, item.Status, item.Output, item.IsError);
              break;
            }
          }
          SoapRequest late;
          lock (_requests) _requests.TryGetValue(item.Identifier, out late);
          if (late != null) late.QueuedData.Enqueue(item);
          break;
        case WorkItemType.Update:
          SoapRequest watched;
          lock (_requests) _requests.TryGetValue(item.Identifier, out watched);
          if (watched == null) break;
          if (item.IsError)
          {
            watched.IsUpdateError = true;
            watched.UpdateErrorResponse = item.Output;
          }
          else
          {
            watched.QueueUpdate(item.RowId, item.Output);
          }
          break;
      }
    }

    /// <summary>
    /// The queued updates, merged into one answer or one at a time as the settings say; the empty
    /// update answer when none comes within the no-update block time; null once the service stops.
    /// </summary>
    private string TakeUpdates(SoapRequest request)
    {
      DateTime until = DateTime.Now.AddSeconds(_noUpdateBlockTime);
      while (true)
      {
        string[] updates = _mergeUpdates ? request.GetAllUpdates() : new[] { request.GetUpdate() };
        if (updates != null && updates.Length > 0 && updates[0] != null)
        {
          return _mergeUpdates ? MergeUpdates(updates) : updates[0];
        }
        if (_exit)
        {
          return null;
        }
        if (DateTime.Now >= until)
        {
          return request.EmptyUpdateResponse;
        }
        Thread.Sleep(50);
      }
    }

    /// <summary>The first answer, with the data rows of all the others added to its own.</summary>
    private static string MergeUpdates(string[] updates)
    {
      XDocument merged = XDocument.Parse(updates[0]);
      XElement rows = merged.Descendants().First(e => e.Name.LocalName == "DataRows");
      foreach (string update in updates.Skip(1))
      {
        rows.Add(XDocument.Parse(update).Descendants().Where(e => e.Name.LocalName == "DataRow"));
      }
      return merged.ToString(SaveOptions.DisableFormatting);
    }

    private void ExpireIdleRequests()
    {
      lock (_requests)
      {
        foreach (KeyValuePair<string, SoapRequest> request in _requests.Where(r => r.Value.ExpiryTime < DateTime.Now).ToList())
        {
          Terminate(request.Key, request.Value);
          request.Value.Status = RequestStatus.Expired;
          request.Value.ClearItems();
          _requests.Remove(request.Key);
        }
      }
    }

    /// <summary>Ends the data object's side of a method: its watch and its paging.</summary>
    private static void Terminate(string requestId, SoapRequest request)
    {
      XElement terminate = new XElement(SoapNamespace + "Envelope", new XElement(SoapNamespace + "Body", new XElement("RequestTerminate")));
      request.DataObject.RequestSoap(requestId, terminate.ToString());
      request.Status = RequestStatus.Terminated;
    }

    private static string SoapFault(string message)
    {
      return new XElement(SoapNamespace + "Envelope", new XAttribute(XNamespace.Xmlns + "soap", SoapNamespace),
        new XElement(SoapNamespace + "Body", new XElement(SoapNamespace + "Fault", new XElement("faultcode", "soap:Server"), new XElement("faultstring", message)))).ToString(SaveOptions.DisableFormatting);
    }
  }
}
