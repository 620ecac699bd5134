namespace DfsCmd {
    using System.Runtime.InteropServices;
    
    
    /// <summary>
    /// UpdateSoap: receives data update for insert request piped on socket connection.
    /// </summary>
    public delegate void IMetaDataSoapRequestEvents_UpdateSoapEventHandler([MarshalAs(UnmanagedType.BStr)] string RequestId, 
                int RequestStatus, [MarshalAs(UnmanagedType.BStr)] string Update, 
                int RowId, int IsError);
}
