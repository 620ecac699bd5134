namespace DfsCmd {
    using System.Runtime.InteropServices;
    
    
    /// <summary>
    /// ResponseSoap: receives response from meta data service.
    /// </summary>
    [System.Runtime.InteropServices.TypeIdentifierAttribute(@"96EB07E1-03D0-11CF-B214-00AA002F2ED9", @"DfsCmd.IMetaDataSoapRequestEvents_ResponseSoapEventHandler")]
    public delegate void IMetaDataSoapRequestEvents_ResponseSoapEventHandler([MarshalAs(UnmanagedType.BStr)] string RequestId, 
                int RequestStatus, [MarshalAs(UnmanagedType.BStr)] string Output, 
                int IsError);
}
