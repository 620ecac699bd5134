// Stand-in for the terminal's data-server client (DfsCmd.DataManager and DfsCmd.MetaDataSoapRequest of
// the terminal's COM type library). Every call is answered by DataServer from its method table.
namespace DfsCmd
{
    public class DataManager
    {
        public object CreateOb(string name)
        {
            return name == "MetaDataSoapRequest" ? new MetaDataSoapRequest() : null;
        }
    }

    public class MetaDataSoapRequest
    {
        public event IMetaDataSoapRequestEvents_ResponseVariantEventHandler ResponseVariant;
        public event IMetaDataSoapRequestEvents_UpdateVariantEventHandler UpdateVariant;

        /// <summary>Request: { method name, header SDO, parameters SDO }.</summary>
        public void RequestVariant(string RequestId, object Request)
        {
            DataServer.Post(() => DataServer.Execute(this, RequestId, (object[])Request));
        }

        public void RequestMethodsMetaData(string RequestId, string Service, string Server, string Password, string AuthenticationType, string Method)
        {
            DataServer.Post(() => DataServer.MetaData(this, RequestId, Password, null, DataServer.MetaDataKind.Methods));
        }

        public void RequestColumnsMetaData(string RequestId, string Service, string Server, string Password, string AuthenticationType, string Method)
        {
            DataServer.Post(() => DataServer.MetaData(this, RequestId, Password, Method, DataServer.MetaDataKind.Columns));
        }

        public void RequestParametersMetaData(string RequestId, string Service, string Server, string Password, string AuthenticationType, string Method)
        {
            DataServer.Post(() => DataServer.MetaData(this, RequestId, Password, Method, DataServer.MetaDataKind.Parameters));
        }

        public string GetDefaultServer(string Service)
        {
            return DataServer.DefaultServer;
        }

        internal void OnResponse(string requestId, int status, object output, bool isError)
        {
            ResponseVariant?.Invoke(requestId, status, output, isError ? 1 : 0);
        }

        internal void OnUpdate(string requestId, int status, object update, int rowId)
        {
            UpdateVariant?.Invoke(requestId, status, update, rowId, 0);
        }
    }
}
