/*
 * Declares the COM ribbon control interface, through which a caller can read a control's Id
 * string.
 */
namespace Microsoft.Office.Core {
    using System.Diagnostics.CodeAnalysis;
    using System.Runtime.CompilerServices;
    using System.Runtime.InteropServices;
    
    
    /// <summary>
    /// ComImport with this GUID binds to the existing COM interface instead of defining a new one.
    /// </summary>
    [ComImportAttribute()]
    [GuidAttribute("000C0395-0000-0000-C000-000000000046")]
    public interface IRibbonControl {
        
        /// <summary>
        ///DispId - 0x00000001
        /// </summary>
        [DispIdAttribute(1)]
        string Id {
            // InternalCall marks the getter as runtime-implemented, and the BSTR result arrives as
            // a .NET string.
            [MethodImplAttribute(MethodImplOptions.InternalCall)]
            [DispIdAttribute(1)]
            [return: MarshalAs(UnmanagedType.BStr)]
            get;
        }
    }
}
