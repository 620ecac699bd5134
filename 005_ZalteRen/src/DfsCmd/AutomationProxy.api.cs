namespace DfsCmd
{
    /// <summary>
    /// The GUID and name tie this delegate to the event handler type declared in the DfsCmd type
    /// library. Both must match that library for type equivalence to hold.
    /// </summary>
    [System.Runtime.InteropServices.TypeIdentifier("96EB07E1-03D0-11CF-B214-00AA002F2ED9", "DfsCmd.IMetaDataSoapRequestEvents_ResponseVariantEventHandler")]
    public delegate void IMetaDataSoapRequestEvents_ResponseVariantEventHandler([System.Runtime.InteropServices.MarshalAs(System.Runtime.InteropServices.UnmanagedType.BStr)] string RequestId, int RequestStatus, [System.Runtime.InteropServices.MarshalAs(System.Runtime.InteropServices.UnmanagedType.Struct)] object Output, int IsError);

    /// <summary>
    /// Same event source as the response handler. This one also carries the row id of the update.
    /// </summary>
    [System.Runtime.InteropServices.TypeIdentifier("96EB07E1-03D0-11CF-B214-00AA002F2ED9", "DfsCmd.IMetaDataSoapRequestEvents_UpdateVariantEventHandler")]
    public delegate void IMetaDataSoapRequestEvents_UpdateVariantEventHandler([System.Runtime.InteropServices.MarshalAs(System.Runtime.InteropServices.UnmanagedType.BStr)] string RequestId, int RequestStatus, [System.Runtime.InteropServices.MarshalAs(System.Runtime.InteropServices.UnmanagedType.Struct)] object Update, int RowId, int IsError);
}
