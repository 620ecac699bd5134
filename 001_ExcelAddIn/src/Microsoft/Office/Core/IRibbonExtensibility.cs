/*
 * Declares the COM interface whose GetCustomUI takes a ribbon identifier and returns a string,
 * both passed as BSTR.
 */
namespace Microsoft.Office.Core {
    using System.Diagnostics.CodeAnalysis;
    using System.Runtime.CompilerServices;
    using System.Runtime.InteropServices;
    
    
    /// <summary>
    /// The GUID must match the COM definition, because ComImport binds calls to that existing
    /// interface.
    /// </summary>
    [ComImportAttribute()]
    [GuidAttribute("000C0396-0000-0000-C000-000000000046")]
    public interface IRibbonExtensibility {
        
        /// <summary>
        ///DispId - 0x00000001
        /// </summary>
        [MethodImplAttribute(MethodImplOptions.InternalCall)]
        [DispIdAttribute(1)]
        [return: MarshalAs(UnmanagedType.BStr)]
        string GetCustomUI([In()] [MarshalAs(UnmanagedType.BStr)] string RibbonID);
    }
}
