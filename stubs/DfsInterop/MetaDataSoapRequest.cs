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
        public event IMetaDataSoapRequestEvents_ResponseSoapEventHandler ResponseSoap;
        public event IMetaDataSoapRequestEvents_UpdateSoapEventHandler UpdateSoap;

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

        /// <summary>A SOAP envelope whose body names the method; answered through ResponseSoap/UpdateSoap.</summary>
        public void RequestSoap(string RequestId, string Input)
        {
            DataServer.Post(() => DataServer.ExecuteSoap(this, RequestId, Input));
        }

        /// <summary>The WSDL of the methods, whose SOAP address is Url + "/SOAP.ASPX".</summary>
        public void RequestWsdl(string RequestId, string Service, string Server, string Password, string AuthenticationType, bool ShowHidden, string Url)
        {
            DataServer.Post(() => DataServer.Describe(this, RequestId, Password, ShowHidden, Url));
        }

        /// <summary>The method reference document of the methods.</summary>
        public void RequestMethodReference(string RequestId, string Service, string Server, string Password, string AuthenticationType, bool ShowHidden)
        {
            DataServer.Post(() => DataServer.Describe(this, RequestId, Password, ShowHidden, null));
        }

        /// <summary>The MethodInfo document of a method, or "" for an unknown one.</summary>
        public string GetMethodInformation(string Method)
        {
            return DataServer.MethodInformation(Method);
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

        internal void OnResponseSoap(string requestId, int status, string output, bool isError)
        {
            ResponseSoap?.Invoke(requestId, status, output, isError ? 1 : 0);
        }

        internal void OnUpdateSoap(string requestId, int status, string update, int rowId)
        {
            UpdateSoap?.Invoke(requestId, status, update, rowId, 0);
        }
    }
}
