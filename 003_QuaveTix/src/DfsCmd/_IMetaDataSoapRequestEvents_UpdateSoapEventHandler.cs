namespace DfsCmd {
    using System.Runtime.InteropServices;
    
    
    /// <summary>
    /// UpdateSoap: receives data update for insert request piped on socket connection.
    /// </summary>
    [System.Runtime.InteropServices.TypeIdentifierAttribute(@"96EB07E1-03D0-11CF-B214-00AA002F2ED9", @"DfsCmd.IMetaDataSoapRequestEvents_UpdateSoapEventHandler")]
    public delegate void IMetaDataSoapRequestEvents_UpdateSoapEventHandler([MarshalAs(UnmanagedType.BStr)] string RequestId, 
                int RequestStatus, [MarshalAs(UnmanagedType.BStr)] string Update, 
                int RowId, int IsError);
}
