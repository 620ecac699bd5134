/*
 * Holds the state of one SOAP method call: its name, an optional update method, and a store of
 * queued update strings. ProcessMethodInformation reads a MethodInfo XML element and settles
 * whether updates are consolidated. Only then, and only if the element has a non-empty
 * EmptyUpdate, does it create the store: a SafeIndexedDictionary keyed by row id when
 * consolidating, a SafeQueue otherwise. QueueUpdate, GetUpdate, GetAllUpdates and ClearItems each
 * branch on Consolidate to reach the matching store.
 */
using System;
using System.Xml.Linq;
using System.Xml.XPath;

namespace QuaveTix
{
  internal class SoapRequest
  {
    private SafeIndexedDictionary<int, string> _consolidatedQueuedUpdates;
    private SafeQueue<string> _queuedUpdates;

    public string UpdateErrorResponse { get; set; }
    public bool IsUpdateError { get; set; }

    public string EmptyUpdateResponse { get; private set; }
    public string EmptyDataResponse { get; private set; }
    public SafeQueue<WorkItem> QueuedData { get; private set; }
    public string Method { get; private set; }
    public string UpdateMethod { get; private set; }
    public bool Updates { get; private set; }
    public bool UpdateOnly { get; private set; }
    public bool Consolidate { get; private set; }
    public string FinishedReason { get; private set; }
    public DfsCmd.MetaDataSoapRequest DataObject { get; set; }
    public RequestStatus Status { get; set; }
    public WorkItem WorkItem { get; set; }
    public DateTime ExpiryTime { get; set; }

    /// <summary>
    /// Consolidate starts from the caller's setting, and ProcessMethodInformation may later turn it
    /// off. No update store is created here, so it stays null until ProcessMethodInformation runs.
    /// </summary>
    public SoapRequest(string method, bool consolidate)
    {
      Method = method;
      Status = RequestStatus.Idle;
      this.Consolidate = consolidate;
      Updates = false;
      UpdateOnly = false;
      UpdateErrorResponse = "";
      IsUpdateError = false;
    }

    /// <summary>
    /// Needs a store created by ProcessMethodInformation; without one the field is null and this
    /// throws NullReferenceException. In queue mode rowId is not used.
    /// </summary>
    public void QueueUpdate(int rowId, string value)
    {
      if (Consolidate)
      {
        this._consolidatedQueuedUpdates.Add(rowId, value);
      }
      else
      {
        this._queuedUpdates.Enqueue(value);
      }
    }

    /// <summary>
    /// In queue mode index is not passed on; only the consolidated store is read by position.
    /// </summary>
    public string GetUpdate(int index = 0)
    {
      string result = null;
      if (Consolidate)
      {
        result = this._consolidatedQueuedUpdates.GetValueAt(0, index);
      }
      else
      {
        result = this._queuedUpdates.Dequeue(0);
      }
      return result;
    }

    public string[] GetAllUpdates()
    {
      string[] result = null;
      if (Consolidate)
      {
        result = this._consolidatedQueuedUpdates.GetValues(0);
      }
      else
      {
        result = this._queuedUpdates.GetValues(0);
      }
      return result;
    }

    public void ProcessMethodInformation(string methodInformation)
    {
      if (string.IsNullOrEmpty(methodInformation)) return;

      // XDocument.Parse throws XmlException on malformed text, and each bool.Parse below throws
      // FormatException unless the value is true or false, so a bad MethodInfo reaches the caller
      // as an exception.
      XDocument doc = XDocument.Parse(methodInformation);
      if (doc == null) return;
      XElement element = doc.Element("MethodInfo");
      if (element == null) return;

      if (element.Attribute("name") != null)
      {
        Method = element.Attribute("name").Value;
      }

      if (element.Attribute("updateName") != null)
      {
        UpdateMethod = element.Attribute("updateName").Value;
      }

      if (element.Attribute("update") != null)
      {
        Updates = bool.Parse(element.Attribute("update").Value);
      }

      if (element.Attribute("updateOnly") != null)
      {
        UpdateOnly = bool.Parse(element.Attribute("updateOnly").Value);
      }

      // After both checks, consolidation stays on only if the constructor enabled it and the
      // attribute, when present, says true: the attribute can switch it off but never on.
      if (element.Attribute("consolidate") != null)
      {
        bool consolidate = bool.Parse(element.Attribute("consolidate").Value);
        if (consolidate && !this.Consolidate)
        {
          this.Consolidate = false;
        }
        if (!consolidate && this.Consolidate)
        {
          // overriding config
          this.Consolidate = false;
        }
      }

      // QueuedData is created only when EmptyData has text; with an empty or absent element it
      // stays null.
      if (element.Element("EmptyData") != null)
      {
        EmptyDataResponse = element.Element("EmptyData").Value;
        if (!string.IsNullOrEmpty(EmptyDataResponse))
        {
          QueuedData = new SafeQueue<WorkItem>();
        }
      }

      // This must come after the consolidate handling, so the store created here matches the final
      // Consolidate value that every later call branches on.
      if (element.Element("EmptyUpdate") != null)
      {
        EmptyUpdateResponse = element.Element("EmptyUpdate").Value;
        if (!string.IsNullOrEmpty(EmptyUpdateResponse))
        {
          if (this.Consolidate)
          {
            this._consolidatedQueuedUpdates = new SafeIndexedDictionary<int, string>();
          }
          else
          {
            this._queuedUpdates = new SafeQueue<string>();
          }
        }
      }
    }

    public void ClearItems()
    {
      if (Consolidate)
      {
        if (_consolidatedQueuedUpdates != null)
        {
          _consolidatedQueuedUpdates.Clear();
        }
      }
      else
      {
        if (_queuedUpdates != null)
        {
          _queuedUpdates.Clear();
        }
      }
    }
  }
}
