/*
 * Declares the delegate types for the response and update events of a MetaDataSoapRequest. Each
 * string is marshalled as a BSTR and each payload object as a VARIANT, and IsError is passed as an
 * int rather than a bool.
 */
namespace DfsCmd
{
    /// <summary>
    /// The event handler type declared in the DfsCmd type library.
    /// </summary>
    public delegate void IMetaDataSoapRequestEvents_ResponseVariantEventHandler([System.Runtime.InteropServices.MarshalAs(System.Runtime.InteropServices.UnmanagedType.BStr)] string RequestId, int RequestStatus, [System.Runtime.InteropServices.MarshalAs(System.Runtime.InteropServices.UnmanagedType.Struct)] object Output, int IsError);

    /// <summary>
    /// Same signature as the response handler, plus RowId, which identifies the row the update
    /// applies to.
    /// </summary>
    public delegate void IMetaDataSoapRequestEvents_UpdateVariantEventHandler([System.Runtime.InteropServices.MarshalAs(System.Runtime.InteropServices.UnmanagedType.BStr)] string RequestId, int RequestStatus, [System.Runtime.InteropServices.MarshalAs(System.Runtime.InteropServices.UnmanagedType.Struct)] object Update, int RowId, int IsError);
}
