using System;
using System.IO;
using System.Linq;
using System.Runtime.InteropServices;
using System.Text;
using System.ServiceModel;
using System.ServiceModel.Web;
using System.ServiceModel.Channels;
using System.ServiceModel.Description;
using System.Xml.Linq;
using Microsoft.Win32;

namespace QuaveTix
{
  [ClassInterface(ClassInterfaceType.None)]
  [ProgId("Zalnoro.DesktopWebService")]
  [ComVisible(true)]
  [Guid("60EC0074-055B-4A66-933D-1B9C180AB645")]
  public class ZalnoroDesktopWebService : IZalnoroDesktopWebService
  {
    private const int WEB_LISTENING_PORT_START = 51234;
    private const int WEB_LISTENING_PORT_COUNT = 100;
    private int _webListeningPort = WEB_LISTENING_PORT_START;
    private string _baseAddress = "127.0.0.1";
    /// <summary>
    /// These defaults apply when neither the registry nor the settings string supplies a value.
    /// </summary>
    private int _requestTimeOut = 25;
    private int _noDataBlockTime = 1;
    private int _noUpdateBlockTime = 1;
    private WebServiceHost _host;
    private bool _mergeUpdates = true;
    private bool _consolidateUpdates = true;
    private int _idleRequestLifeSpan = 1800;

    public const string ZALNORORegistryKey = "SOFTWARE\\LANLAREL\\ZALNORO\\DesktopWebServices";

    public static RequestManager RequestManager { get; private set; }

    public ZalnoroDesktopWebService()
    {
    }

    public string Url
    {
      get
      {
        return string.Format("http://{0}:{1}", _baseAddress, _webListeningPort);
      }
    }

    /// <summary>
    /// A settings string that cannot be processed only sets error; startup still continues and can
    /// return true with that error text.
    /// </summary>
    public bool Start(string settings, out string error)
    {
      error = "";
      try
      {
        GetDefaultSettings();
        if (!ProcessSettings(settings))
        {
          error = string.Format("Desktop Web Service Error: Could not process the settings: {0}", settings);
        }
        string errorValue = "";
        // A negative port from the registry or settings means no fixed port: the search covers the
        // block starting at 51234 and the first try is random.
        int startingPort = _webListeningPort >= 0 ? _webListeningPort : WEB_LISTENING_PORT_START;
        if (!OpenHost(startingPort, out errorValue))
        {
          error = string.Format("Desktop Web Service Error: {0}", errorValue);
          return false;
        }

        // Created after the host opens, so Url carries the port actually bound; ZalnoroRestWcf
        // reaches it through this static property.
        ZalnoroDesktopWebService.RequestManager = new RequestManager(Url, _idleRequestLifeSpan, _requestTimeOut, _noDataBlockTime, _noUpdateBlockTime, this._mergeUpdates, this._consolidateUpdates);
        return true;
      }
      catch (Exception exception)
      {
        error = string.Format("Desktop Web Service Error: {0}", exception.Message);
        return false;
      }
    }

    /// <summary>
    /// Tries ports from startPort to startPort+99. A non-negative _webListeningPort equals
    /// startPort, so it is found at position 0 and tried first; otherwise a random position is
    /// picked. After each failure the failed entry is overwritten with the last one and the random
    /// range shrinks by one, so at most 100 attempts are made. Example: port 60000 tries 60000
    /// first, then random picks among the others.
    /// </summary>
    private bool OpenHost(int startPort, out string error)
    {
      Random randomPort = new Random((int)DateTime.Now.Ticks);
      int[] ports = Enumerable.Range(startPort, WEB_LISTENING_PORT_COUNT).ToArray();
      int index = ports.Length - 1;
      int pos = -1;
      if (_webListeningPort >= 0)
      {
        pos = Array.BinarySearch(ports, _webListeningPort);
      }
      if (pos < 0) pos = randomPort.Next(0, index);
      // _webListeningPort must be set before each attempt because Url, and so the host address, is
      // built from it.
      _webListeningPort = (int)ports.GetValue(pos);
      bool isOpened = false;
      while (!(isOpened = OpenHostOnPort(out error)) && index > 0)
      {
        // TCP Port exhausted or TCP is disallowed to listen to this port.... Port number is in reserved list
        // swap with the last
        ports[pos] = ports[index];
        pos = randomPort.Next(0, --index);
        _webListeningPort = ports[pos];
      }
      return isOpened;
    }

    private bool OpenHostOnPort(out string error)
    {
      error = "";
      // Each attempt builds a new host for the current Url and stores it in _host, which Stop
      // later closes.
      Uri baseAddress = new Uri(this.Url);
      _host = new WebServiceHost(typeof(ZalnoroRestWcf), new Uri[] { baseAddress });

      // Disable the HTTP help pages.
      ServiceDebugBehavior sdb = _host.Description.Behaviors.Find<ServiceDebugBehavior>();
      sdb.HttpHelpPageEnabled = false;
      sdb.HttpsHelpPageEnabled = false;

      WebHttpBinding binding = new WebHttpBinding();
      binding.MaxReceivedMessageSize = Int32.MaxValue;
      binding.Security.Transport.ClientCredentialType = HttpClientCredentialType.Windows;
      binding.Security.Transport.ProxyCredentialType = HttpProxyCredentialType.Windows;
      binding.HostNameComparisonMode = HostNameComparisonMode.Exact;

      _host.AddServiceEndpoint(typeof(IZalnoroRestWcf), binding, "");

      try
      {
        _host.Open();
        return true;
      }
      catch (Exception exception)
      {
        error = exception.Message;
        return false;
      }
    }

    public bool Stop(out string error)
    {
      error = "";
      try
      {
        // The calls still waiting are answered before the host closes.
        if (ZalnoroDesktopWebService.RequestManager != null)
        {
          ZalnoroDesktopWebService.RequestManager.Exit();
        }

        if (_host != null)
        {
          _host.Close();
          ((IDisposable)_host).Dispose();
        }

        return true;
      }
      catch (Exception exception)
      {
        error = string.Format("Desktop Web Service Error: {0}", exception.Message);
        return false;
      }
    }

    /// <summary>
    /// Values are cast straight to int, so a registry entry that is not a DWORD throws
    /// InvalidCastException, which Start reports as an error. A value of -1 keeps the default for
    /// every entry except WebListeningPort, which is taken as stored. Start does not use the return
    /// value.
    /// </summary>
    private bool GetDefaultSettings()
    {
      RegistryKey rk = Registry.CurrentUser.OpenSubKey(ZALNORORegistryKey);
      if (rk == null) return false;

      if (rk.GetValue("WebListeningPort") != null)
      {
        _webListeningPort = (int)rk.GetValue("WebListeningPort");
      }

      if (rk.GetValue("RequestTimeOut") != null && (int)rk.GetValue("RequestTimeOut") != -1)
      {
        _requestTimeOut = (int)rk.GetValue("RequestTimeOut");
      }


      if (rk.GetValue("NoDataBlockTime") != null && (int)rk.GetValue("NoDataBlockTime") != -1)
      {
        _noDataBlockTime = (int)rk.GetValue("NoDataBlockTime");
      }

      if (rk.GetValue("NoUpdateBlockTime") != null && (int)rk.GetValue("NoUpdateBlockTime") != -1)
      {
        _noUpdateBlockTime = (int)rk.GetValue("NoUpdateBlockTime");
      }

      if (rk.GetValue("RequestExpiryTime") != null && (int)rk.GetValue("RequestExpiryTime") != -1)
      {
        _idleRequestLifeSpan = (int)rk.GetValue("RequestExpiryTime");
      }

      if (rk.GetValue("MergeUpdates") != null && (int)rk.GetValue("MergeUpdates") != -1)
      {
        _mergeUpdates = (int)rk.GetValue("MergeUpdates") != 0;
      }

      if (rk.GetValue("ConsolidateUpdates") != null && (int)rk.GetValue("ConsolidateUpdates") != -1)
      {
        _consolidateUpdates = (int)rk.GetValue("ConsolidateUpdates") != 0;
      }

      return true;
    }

    /// <summary>
    /// An empty settings string keeps the registry values. An attribute that fails TryParse writes
    /// 0 or false into its field, replacing the earlier value.
    /// </summary>
    private bool ProcessSettings(string settings)
    {
      if (string.IsNullOrEmpty(settings)) return true;

      XDocument doc = XDocument.Parse(settings);
      if (doc == null) return false;
      XElement element = doc.Element("ZalnoroDesktopWs");
      if (element == null) return false;

      if (element.Attribute("port") != null)
      {
        int.TryParse(element.Attribute("port").Value, out _webListeningPort);
      }
      if (element.Attribute("timeout") != null)
      {
        int.TryParse(element.Attribute("timeout").Value, out _requestTimeOut);
      }
      // Set no data timeout 
      if (element.Attribute("noDataTimeout") != null)
      {
        int.TryParse(element.Attribute("noDataTimeout").Value, out _noDataBlockTime);
      }

      if (element.Attribute("noUpdateTimeout") != null)
      {
        int.TryParse(element.Attribute("noUpdateTimeout").Value, out _noUpdateBlockTime);
      }

      if (element.Attribute("mergeUpdates") != null)
      {
        bool.TryParse(element.Attribute("mergeUpdates").Value, out _mergeUpdates);
      }
      if (element.Attribute("consolidateUpdates") != null)
      {
        bool.TryParse(element.Attribute("consolidateUpdates").Value, out _consolidateUpdates);
      }

      if (element.Attribute("idleRequestLifeSpan") != null)
      {
        int.TryParse(element.Attribute("idleRequestLifeSpan").Value, out _idleRequestLifeSpan);
      }

      return true;
    }

    /// <summary>
    /// Encodes as UTF-8 to match the charset in the content types ZalnoroRestWcf sets.
    /// </summary>
    public static Stream GenerateStreamResponse(string response)
    {
      return new MemoryStream(Encoding.UTF8.GetBytes(response));
    }
  }
}
