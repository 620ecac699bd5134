using DfsCmd;

namespace ZalteRen
{
  public partial class Request
  {
    /// <summary>
    /// Creates the terminal's request object for this request: the data requester gets the response
    /// and update handlers, the terminate requester only its own response handler.
    /// </summary>
    private MetaDataSoapRequest CreateSoapRequester(bool bTerminate = false)
    {
      MetaDataSoapRequest soapRequest = Util.CreateMetaDataSoapRequest();
      if (bTerminate)
      {
        soapRequest.ResponseVariant += new IMetaDataSoapRequestEvents_ResponseVariantEventHandler(DfsSoapRequest_ResponseVariantTerminate);
      }
      else
      {
        soapRequest.ResponseVariant += new IMetaDataSoapRequestEvents_ResponseVariantEventHandler(DfsSoapRequest_ResponseVariant);
        soapRequest.UpdateVariant += new IMetaDataSoapRequestEvents_UpdateVariantEventHandler(DfsSoapRequest_UpdateVariant);
      }
      return soapRequest;
    }

    /// <summary>
    /// StopWatchingUpdates - asks the server to end the watch of this request.
    /// </summary>
    [System.Runtime.InteropServices.ComVisible(true)]
    [System.ComponentModel.Description("Stops watching for updates")]
    public void StopWatchingUpdates()
    {
      SetUpdateState(UpdateState.NoUpdatePending);
      m_dfsSoapRequestTerminate = CreateSoapRequester(true);
      object[] request = new object[] { "RequestTerminate", this.Input.Header.ExportAsRequestHeader(), new SdoVariant().ExportAsRequestParameters() };
      m_dfsSoapRequestTerminate.RequestVariant(this.Output.RequestID(), request);
    }
  }
}
