namespace DfsCmd {
    using System.Runtime.InteropServices;
    
    
    /// <summary>
    /// ResponseSoap: receives response from meta data service.
    /// </summary>
    public delegate void IMetaDataSoapRequestEvents_ResponseSoapEventHandler([MarshalAs(UnmanagedType.BStr)] string RequestId, 
                int RequestStatus, [MarshalAs(UnmanagedType.BStr)] string Output, 
                int IsError);
}
