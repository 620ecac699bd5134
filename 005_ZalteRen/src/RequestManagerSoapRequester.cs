using DfsCmd;

namespace ZalteRen
{
    public partial class RequestManager
    {
        /// <summary>
        /// Creates the terminal's request object; the session and metadata steps have their answers
        /// routed to DfsSoapRequest_ResponseVariant.
        /// </summary>
        private MetaDataSoapRequest CreateSoapRequester(bool bHandleResponses)
        {
            MetaDataSoapRequest soapRequest = Util.CreateMetaDataSoapRequest();
            if (bHandleResponses)
            {
                soapRequest.ResponseVariant += new IMetaDataSoapRequestEvents_ResponseVariantEventHandler(this.DfsSoapRequest_ResponseVariant);
            }
            return soapRequest;
        }
    }
}
