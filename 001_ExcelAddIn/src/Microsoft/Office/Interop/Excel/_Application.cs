/*
 * Declares a subset of the COM Excel application interface with two members. One is a default
 * string property at DISPID 0. The other is Run, which takes a Macro and thirty optional
 * arguments, Arg1 to Arg30, and returns an object. Every Run parameter is marked In and Optional
 * and is marshaled as a VARIANT (UnmanagedType.Struct), so callers may omit trailing arguments.
 * Members of a ComImport interface map to vtable slots in declaration order, so reordering or
 * inserting members changes which native method a call reaches.
 */
namespace Microsoft.Office.Interop.Excel {
    using System.Runtime.CompilerServices;
    using System.Runtime.InteropServices;
    using System.Diagnostics.CodeAnalysis;
    using Microsoft.Office.Core;
    using System.Reflection;
    
    
    /// <summary>
    /// The GUID ties this declaration to the COM interface. DefaultMember names _Default as the
    /// member that reflection and late-bound callers use when no member is given.
    /// </summary>
    [ComImportAttribute()]
    [DefaultMemberAttribute("_Default")]
    [GuidAttribute("000208D5-0000-0000-C000-000000000046")]
    public interface _Application {
        
        /// <summary>
        ///DISPID_VALUE - 0x00000000
        /// </summary>
        [DispIdAttribute(0)]
        string _Default {
            // DISPID 0 marks the COM value property. The getter is runtime-implemented through
            // InternalCall and returns its BSTR as a .NET string.
            [DispIdAttribute(0)]
            [MethodImplAttribute(MethodImplOptions.InternalCall)]
            [return: MarshalAs(UnmanagedType.BStr)]
            get;
        }
        
        /// <summary>
        ///DispId - 0x00000103
        /// </summary>
        [DispIdAttribute(259)]
        [MethodImplAttribute(MethodImplOptions.InternalCall)]
        [return: MarshalAsAttribute(UnmanagedType.Struct)]
        object Run([In()] [MarshalAs(UnmanagedType.Struct)] [Optional()] object Macro, [In()] [MarshalAs(UnmanagedType.Struct)] [Optional()] object Arg1, [In()] [MarshalAs(UnmanagedType.Struct)] [Optional()] object Arg2, [In()] [MarshalAs(UnmanagedType.Struct)] [Optional()] object Arg3, [In()] [MarshalAs(UnmanagedType.Struct)] [Optional()] object Arg4, [In()] [MarshalAs(UnmanagedType.Struct)] [Optional()] object Arg5, [In()] [MarshalAs(UnmanagedType.Struct)] [Optional()] object Arg6, [In()] [MarshalAs(UnmanagedType.Struct)] [Optional()] object Arg7, [In()] [MarshalAs(UnmanagedType.Struct)] [Optional()] object Arg8, [In()] [MarshalAs(UnmanagedType.Struct)] [Optional()] object Arg9, [In()] [MarshalAs(UnmanagedType.Struct)] [Optional()] object Arg10, [In()] [MarshalAs(UnmanagedType.Struct)] [Optional()] object Arg11, [In()] [MarshalAs(UnmanagedType.Struct)] [Optional()] object Arg12, [In()] [MarshalAs(UnmanagedType.Struct)] [Optional()] object Arg13, [In()] [MarshalAs(UnmanagedType.Struct)] [Optional()] object Arg14, [In()] [MarshalAs(UnmanagedType.Struct)] [Optional()] object Arg15, [In()] [MarshalAs(UnmanagedType.Struct)] [Optional()] object Arg16, [In()] [MarshalAs(UnmanagedType.Struct)] [Optional()] object Arg17, [In()] [MarshalAs(UnmanagedType.Struct)] [Optional()] object Arg18, [In()] [MarshalAs(UnmanagedType.Struct)] [Optional()] object Arg19, [In()] [MarshalAs(UnmanagedType.Struct)] [Optional()] object Arg20, [In()] [MarshalAs(UnmanagedType.Struct)] [Optional()] object Arg21, [In()] [MarshalAs(UnmanagedType.Struct)] [Optional()] object Arg22, [In()] [MarshalAs(UnmanagedType.Struct)] [Optional()] object Arg23, [In()] [MarshalAs(UnmanagedType.Struct)] [Optional()] object Arg24, [In()] [MarshalAs(UnmanagedType.Struct)] [Optional()] object Arg25, [In()] [MarshalAs(UnmanagedType.Struct)] [Optional()] object Arg26, [In()] [MarshalAs(UnmanagedType.Struct)] [Optional()] object Arg27, [In()] [MarshalAs(UnmanagedType.Struct)] [Optional()] object Arg28, [In()] [MarshalAs(UnmanagedType.Struct)] [Optional()] object Arg29, [In()] [MarshalAs(UnmanagedType.Struct)] [Optional()] object Arg30);
    }
}
