/*
 * Declares the COM ribbon UI interface, with one method, InvalidateControl, that takes a control
 * identifier as a BSTR.
 */
namespace Microsoft.Office.Core {
    using System.Diagnostics.CodeAnalysis;
    using System.Runtime.CompilerServices;
    using System.Runtime.InteropServices;
    
    
    /// <summary>
    /// ComImport binds to the interface with this GUID, so the GUID and DispId 2 must match it.
    /// </summary>
    [ComImportAttribute()]
    [GuidAttribute("000C03A7-0000-0000-C000-000000000046")]
    public interface IRibbonUI {
        
        /// <summary>
        ///DispId - 0x00000002
        /// </summary>
        [MethodImplAttribute(MethodImplOptions.InternalCall)]
        [DispIdAttribute(2)]
        void InvalidateControl([In()] [MarshalAs(UnmanagedType.BStr)] string ControlID);
    }
}
