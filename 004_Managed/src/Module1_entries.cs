/*
 * Declares functions exported by Cmd161.dll as static extern members of the unsafe partial class
 * Module1, together with static fields whose addresses stay fixed. Every import uses the cdecl
 * convention, asks the runtime to save the Win32 last error and skips the per-call security check.
 * Most pass raw native pointers such as Zalnoro.CSDO*, so a caller needs an unsafe context. Each
 * import binds, by its own name, to the export of that name when it is first called, not when the
 * class loads. Warning 649 is off because the fields below have no initializer in this file.
 */
#pragma warning disable 649
using System.Runtime.CompilerServices;
using System.Runtime.InteropServices;
using System.Security;
using System.Windows;
using ATL;

/// <summary>
/// The entries of the bridge's own native image that Module1 and the wrappers call and that
/// Module1_c.cs does not declare, declared as it declares its others, and the module globals that
/// they use.
/// </summary>
internal unsafe partial class Module1
{
    /// <summary>
    /// Each field below is marked FixedAddressValueType, so it keeps one address for its whole
    /// lifetime and a native pointer to it stays valid without pinning. agb is a pointer to a
    /// pointer, so reaching the CLockManager takes two dereferences, and both levels start out
    /// null.
    /// </summary>
    [FixedAddressValueType] internal static Zalnoro.CLockManager** agb;
    [FixedAddressValueType] internal static int alz;
    [FixedAddressValueType] internal static bool aub;
    [FixedAddressValueType] internal static bool aud;
    [FixedAddressValueType] internal static int aue;
    [FixedAddressValueType] internal static bool auh;
    [FixedAddressValueType] internal static bool auk;
    /// <summary>
    /// auu and auy hold the address of a parameterless function pointer rather than the function
    /// itself: a call reads the field, dereferences it, then calls through the value found there,
    /// so both the field and that value must be non-null.
    /// </summary>
    [FixedAddressValueType] internal static delegate*<void>* auu;
    [FixedAddressValueType] internal static delegate*<void>* auy;
    [FixedAddressValueType] internal static uint auv;
    [FixedAddressValueType] internal static int __scrt_current_native_startup_state;
    [FixedAddressValueType] internal static uint __scrt_native_dllmain_reason;

    /// <summary>
    /// Cdecl must match the export, since under it the caller pops the arguments; SetLastError
    /// saves the error code right after the call, so Marshal.GetLastWin32Error reads it before
    /// another call replaces it. This and the twelve imports through avy share one parameter list
    /// and differ only by name, so calling the wrong one still compiles; p2 and the
    /// ReflectionDirection p6 cross as plain numbers.
    /// </summary>
    [DllImport("Cmd161.dll", CallingConvention=CallingConvention.Cdecl, SetLastError=true)]
    [SuppressUnmanagedCodeSecurity()]
    [MethodImpl(MethodImplOptions.Unmanaged)]
    internal static extern void avv(System.Reflection.PropertyInfo p0, object p1, ushort p2, Zalnoro.CSDO* p3, Zalnoro.CPData* p4, int p5, ZALNORO.Client.Core.Cmd.Managed.ReflectionDirection p6);

    [DllImport("Cmd161.dll", CallingConvention=CallingConvention.Cdecl, SetLastError=true)]
    [SuppressUnmanagedCodeSecurity()]
    [MethodImpl(MethodImplOptions.Unmanaged)]
    internal static extern void azl(System.Reflection.PropertyInfo p0, object p1, ushort p2, Zalnoro.CSDO* p3, Zalnoro.CPData* p4, int p5, ZALNORO.Client.Core.Cmd.Managed.ReflectionDirection p6);

    [DllImport("Cmd161.dll", CallingConvention=CallingConvention.Cdecl, SetLastError=true)]
    [SuppressUnmanagedCodeSecurity()]
    [MethodImpl(MethodImplOptions.Unmanaged)]
    internal static extern void azm(System.Reflection.PropertyInfo p0, object p1, ushort p2, Zalnoro.CSDO* p3, Zalnoro.CPData* p4, int p5, ZALNORO.Client.Core.Cmd.Managed.ReflectionDirection p6);

    [DllImport("Cmd161.dll", CallingConvention=CallingConvention.Cdecl, SetLastError=true)]
    [SuppressUnmanagedCodeSecurity()]
    [MethodImpl(MethodImplOptions.Unmanaged)]
    internal static extern void azn(System.Reflection.PropertyInfo p0, object p1, ushort p2, Zalnoro.CSDO* p3, Zalnoro.CPData* p4, int p5, ZALNORO.Client.Core.Cmd.Managed.ReflectionDirection p6);

    [DllImport("Cmd161.dll", CallingConvention=CallingConvention.Cdecl, SetLastError=true)]
    [SuppressUnmanagedCodeSecurity()]
    [MethodImpl(MethodImplOptions.Unmanaged)]
    internal static extern void azo(System.Reflection.PropertyInfo p0, object p1, ushort p2, Zalnoro.CSDO* p3, Zalnoro.CPData* p4, int p5, ZALNORO.Client.Core.Cmd.Managed.ReflectionDirection p6);

    [DllImport("Cmd161.dll", CallingConvention=CallingConvention.Cdecl, SetLastError=true)]
    [SuppressUnmanagedCodeSecurity()]
    [MethodImpl(MethodImplOptions.Unmanaged)]
    internal static extern void azp(System.Reflection.PropertyInfo p0, object p1, ushort p2, Zalnoro.CSDO* p3, Zalnoro.CPData* p4, int p5, ZALNORO.Client.Core.Cmd.Managed.ReflectionDirection p6);

    [DllImport("Cmd161.dll", CallingConvention=CallingConvention.Cdecl, SetLastError=true)]
    [SuppressUnmanagedCodeSecurity()]
    [MethodImpl(MethodImplOptions.Unmanaged)]
    internal static extern void azq(System.Reflection.PropertyInfo p0, object p1, ushort p2, Zalnoro.CSDO* p3, Zalnoro.CPData* p4, int p5, ZALNORO.Client.Core.Cmd.Managed.ReflectionDirection p6);

    [DllImport("Cmd161.dll", CallingConvention=CallingConvention.Cdecl, SetLastError=true)]
    [SuppressUnmanagedCodeSecurity()]
    [MethodImpl(MethodImplOptions.Unmanaged)]
    internal static extern void azr(System.Reflection.PropertyInfo p0, object p1, ushort p2, Zalnoro.CSDO* p3, Zalnoro.CPData* p4, int p5, ZALNORO.Client.Core.Cmd.Managed.ReflectionDirection p6);

    [DllImport("Cmd161.dll", CallingConvention=CallingConvention.Cdecl, SetLastError=true)]
    [SuppressUnmanagedCodeSecurity()]
    [MethodImpl(MethodImplOptions.Unmanaged)]
    internal static extern void azs(System.Reflection.PropertyInfo p0, object p1, ushort p2, Zalnoro.CSDO* p3, Zalnoro.CPData* p4, int p5, ZALNORO.Client.Core.Cmd.Managed.ReflectionDirection p6);

    [DllImport("Cmd161.dll", CallingConvention=CallingConvention.Cdecl, SetLastError=true)]
    [SuppressUnmanagedCodeSecurity()]
    [MethodImpl(MethodImplOptions.Unmanaged)]
    internal static extern void azt(System.Reflection.PropertyInfo p0, object p1, ushort p2, Zalnoro.CSDO* p3, Zalnoro.CPData* p4, int p5, ZALNORO.Client.Core.Cmd.Managed.ReflectionDirection p6);

    [DllImport("Cmd161.dll", CallingConvention=CallingConvention.Cdecl, SetLastError=true)]
    [SuppressUnmanagedCodeSecurity()]
    [MethodImpl(MethodImplOptions.Unmanaged)]
    internal static extern void avx(System.Reflection.PropertyInfo p0, object p1, ushort p2, Zalnoro.CSDO* p3, Zalnoro.CPData* p4, int p5, ZALNORO.Client.Core.Cmd.Managed.ReflectionDirection p6);

    [DllImport("Cmd161.dll", CallingConvention=CallingConvention.Cdecl, SetLastError=true)]
    [SuppressUnmanagedCodeSecurity()]
    [MethodImpl(MethodImplOptions.Unmanaged)]
    internal static extern void avw(System.Reflection.PropertyInfo p0, object p1, ushort p2, Zalnoro.CSDO* p3, Zalnoro.CPData* p4, int p5, ZALNORO.Client.Core.Cmd.Managed.ReflectionDirection p6);

    [DllImport("Cmd161.dll", CallingConvention=CallingConvention.Cdecl, SetLastError=true)]
    [SuppressUnmanagedCodeSecurity()]
    [MethodImpl(MethodImplOptions.Unmanaged)]
    internal static extern void avy(System.Reflection.PropertyInfo p0, object p1, ushort p2, Zalnoro.CSDO* p3, Zalnoro.CPData* p4, int p5, ZALNORO.Client.Core.Cmd.Managed.ReflectionDirection p6);

    /// <summary>
    /// azj has two overloads bound to the one export azj: this one passes the address of an
    /// SdoSetStruct, the next passes a copy by value, and C# picks between them by whether the
    /// argument is a pointer, so a caller must use the form the export reads. MarshalAs U1 sends p5
    /// as one byte instead of the four-byte BOOL that bool gets by default.
    /// </summary>
    [DllImport("Cmd161.dll", CallingConvention=CallingConvention.Cdecl, SetLastError=true)]
    [SuppressUnmanagedCodeSecurity()]
    [MethodImpl(MethodImplOptions.Unmanaged)]
    internal static extern void azj(SdoSetStruct* p0, Zalnoro.CSDO* p1, ZALNORO.Client.Core.Cmd.Managed.FieldsAndTopics.SdoField p2, int p3, object p4, [MarshalAs(UnmanagedType.U1)] bool p5);

    [DllImport("Cmd161.dll", CallingConvention=CallingConvention.Cdecl, SetLastError=true)]
    [SuppressUnmanagedCodeSecurity()]
    [MethodImpl(MethodImplOptions.Unmanaged)]
    internal static extern void azj(SdoSetStruct p0, Zalnoro.CSDO* p1, ZALNORO.Client.Core.Cmd.Managed.FieldsAndTopics.SdoField p2, int p3, object p4, [MarshalAs(UnmanagedType.U1)] bool p5);

    /// <summary>
    /// The SdoAddStruct goes by value, so the native side works on a copy and nothing it changes in
    /// it comes back to the caller.
    /// </summary>
    [DllImport("Cmd161.dll", CallingConvention=CallingConvention.Cdecl, SetLastError=true)]
    [SuppressUnmanagedCodeSecurity()]
    [MethodImpl(MethodImplOptions.Unmanaged)]
    internal static extern void azk(SdoAddStruct p0, Zalnoro.CSDO* p1, ZALNORO.Client.Core.Cmd.Managed.FieldsAndTopics.SdoField p2, int p3, object p4, [MarshalAs(UnmanagedType.U1)] bool p5);

    [DllImport("Cmd161.dll", CallingConvention=CallingConvention.Cdecl, SetLastError=true)]
    [SuppressUnmanagedCodeSecurity()]
    [MethodImpl(MethodImplOptions.Unmanaged)]
    internal static extern object avt(Zalnoro.CSDO* p0, ZALNORO.Client.Core.Cmd.Managed.FieldsAndTopics.SdoField p1, int p2, System.Type p3);

    [DllImport("Cmd161.dll", CallingConvention=CallingConvention.Cdecl, SetLastError=true)]
    [SuppressUnmanagedCodeSecurity()]
    [MethodImpl(MethodImplOptions.Unmanaged)]
    internal static extern void btd();

    [DllImport("Cmd161.dll", CallingConvention=CallingConvention.Cdecl, SetLastError=true)]
    [SuppressUnmanagedCodeSecurity()]
    [MethodImpl(MethodImplOptions.Unmanaged)]
    internal static extern void bvp(Zalnoro.CSDO* p0, int p1, Zalnoro.CSDO* p2, int p3, int p4, [MarshalAs(UnmanagedType.U1)] bool p5);

    [DllImport("Cmd161.dll", CallingConvention=CallingConvention.Cdecl, SetLastError=true)]
    [SuppressUnmanagedCodeSecurity()]
    [MethodImpl(MethodImplOptions.Unmanaged)]
    internal static extern int bvd(Zalnoro.CSDO* p0, ushort p1, int p2);

    [DllImport("Cmd161.dll", CallingConvention=CallingConvention.Cdecl, SetLastError=true)]
    [SuppressUnmanagedCodeSecurity()]
    [MethodImpl(MethodImplOptions.Unmanaged)]
    internal static extern int bvb(Zalnoro.CSDO* p0, int p1);

    /// <summary>
    /// Zalnoro.CSDO.EncodeType crosses as its underlying integer, so the native side sees the
    /// member's numeric value; renumbering that enum changes what is sent.
    /// </summary>
    [DllImport("Cmd161.dll", CallingConvention=CallingConvention.Cdecl, SetLastError=true)]
    [SuppressUnmanagedCodeSecurity()]
    [MethodImpl(MethodImplOptions.Unmanaged)]
    internal static extern int bvm(Zalnoro.CSDO* p0, NativeString* p1, Zalnoro.CSDO.EncodeType p2, int p3, int p4, int p5);

    [DllImport("Cmd161.dll", CallingConvention=CallingConvention.Cdecl, SetLastError=true)]
    [SuppressUnmanagedCodeSecurity()]
    [MethodImpl(MethodImplOptions.Unmanaged)]
    internal static extern int bve(Zalnoro.CSDO* p0, ushort p1, int p2, int p3);

    /// <summary>
    /// The @ lets the namespace named internal be written here, since internal is a C# keyword.
    /// </summary>
    [DllImport("Cmd161.dll", CallingConvention=CallingConvention.Cdecl, SetLastError=true)]
    [SuppressUnmanagedCodeSecurity()]
    [MethodImpl(MethodImplOptions.Unmanaged)]
    internal static extern void awh(testing.@internal.CodeLocation* p0, testing.@internal.CodeLocation* p1);

    /// <summary>
    /// bvw and bvv take the same pair of pointers and return an int, so only the export name tells
    /// them apart.
    /// </summary>
    [DllImport("Cmd161.dll", CallingConvention=CallingConvention.Cdecl, SetLastError=true)]
    [SuppressUnmanagedCodeSecurity()]
    [MethodImpl(MethodImplOptions.Unmanaged)]
    internal static extern int bvw(ZALNORO.Client.Core.Cmd.CSecNavEdit* p0, Zalnoro.CSDO* p1);

    [DllImport("Cmd161.dll", CallingConvention=CallingConvention.Cdecl, SetLastError=true)]
    [SuppressUnmanagedCodeSecurity()]
    [MethodImpl(MethodImplOptions.Unmanaged)]
    internal static extern int bvv(ZALNORO.Client.Core.Cmd.CSecNavEdit* p0, Zalnoro.CSDO* p1);

    [DllImport("Cmd161.dll", CallingConvention=CallingConvention.Cdecl, SetLastError=true)]
    [SuppressUnmanagedCodeSecurity()]
    [MethodImpl(MethodImplOptions.Unmanaged)]
    internal static extern void bhf(std.bq* p0, [MarshalAs(UnmanagedType.U1)] bool p1, int p2);

    [DllImport("Cmd161.dll", CallingConvention=CallingConvention.Cdecl, SetLastError=true)]
    [SuppressUnmanagedCodeSecurity()]
    [MethodImpl(MethodImplOptions.Unmanaged)]
    internal static extern void bgr(std.ef* p0);

    [DllImport("Cmd161.dll", CallingConvention=CallingConvention.Cdecl, SetLastError=true)]
    [SuppressUnmanagedCodeSecurity()]
    [MethodImpl(MethodImplOptions.Unmanaged)]
    internal static extern void bmg(ft* p0);

    [DllImport("Cmd161.dll", CallingConvention=CallingConvention.Cdecl, SetLastError=true)]
    [SuppressUnmanagedCodeSecurity()]
    [MethodImpl(MethodImplOptions.Unmanaged)]
    internal static extern void bov(ZALNORO.Client.Core.Cmd.Managed.WPFContainer* p0);

    [DllImport("Cmd161.dll", CallingConvention=CallingConvention.Cdecl, SetLastError=true)]
    [SuppressUnmanagedCodeSecurity()]
    [MethodImpl(MethodImplOptions.Unmanaged)]
    internal static extern ResourceDictionary avo(Zalnoro.CColorScheme* p0);

    /// <summary>
    /// The result is read as a single byte: the default four-byte BOOL would also take the three
    /// bytes above it, which the native return need not clear, and could turn a false into true.
    /// </summary>
    [DllImport("Cmd161.dll", CallingConvention=CallingConvention.Cdecl, SetLastError=true)]
    [SuppressUnmanagedCodeSecurity()]
    [MethodImpl(MethodImplOptions.Unmanaged)]
    [return: MarshalAs(UnmanagedType.U1)]
    internal static extern bool bql();

    [DllImport("Cmd161.dll", CallingConvention=CallingConvention.Cdecl, SetLastError=true)]
    [SuppressUnmanagedCodeSecurity()]
    [MethodImpl(MethodImplOptions.Unmanaged)]
    [return: MarshalAs(UnmanagedType.U1)]
    internal static extern bool bqm();

    [DllImport("Cmd161.dll", CallingConvention=CallingConvention.Cdecl, SetLastError=true)]
    [SuppressUnmanagedCodeSecurity()]
    [MethodImpl(MethodImplOptions.Unmanaged)]
    internal static extern void bqp();

    [DllImport("Cmd161.dll", CallingConvention=CallingConvention.Cdecl, SetLastError=true)]
    [SuppressUnmanagedCodeSecurity()]
    [MethodImpl(MethodImplOptions.Unmanaged)]
    internal static extern void brd(b.LanguageSupport* p0);

    [DllImport("Cmd161.dll", CallingConvention=CallingConvention.Cdecl, SetLastError=true)]
    [SuppressUnmanagedCodeSecurity()]
    [MethodImpl(MethodImplOptions.Unmanaged)]
    internal static extern void brg();

    [DllImport("Cmd161.dll", CallingConvention=CallingConvention.Cdecl, SetLastError=true)]
    [SuppressUnmanagedCodeSecurity()]
    [MethodImpl(MethodImplOptions.Unmanaged)]
    internal static extern void brt(object p0);

    [DllImport("Cmd161.dll", CallingConvention=CallingConvention.Cdecl, SetLastError=true)]
    [SuppressUnmanagedCodeSecurity()]
    [MethodImpl(MethodImplOptions.Unmanaged)]
    internal static extern void brv();

    [DllImport("Cmd161.dll", CallingConvention=CallingConvention.Cdecl, SetLastError=true)]
    [SuppressUnmanagedCodeSecurity()]
    [MethodImpl(MethodImplOptions.Unmanaged)]
    internal static extern void _app_exit_callback();

    [DllImport("Cmd161.dll", CallingConvention=CallingConvention.Cdecl, SetLastError=true)]
    [SuppressUnmanagedCodeSecurity()]
    [MethodImpl(MethodImplOptions.Unmanaged)]
    internal static extern void _exit_callback();

    /// <summary>
    /// The returned CSDO pointer is native memory that the garbage collector does not track.
    /// </summary>
    [DllImport("Cmd161.dll", CallingConvention=CallingConvention.Cdecl, SetLastError=true)]
    [SuppressUnmanagedCodeSecurity()]
    [MethodImpl(MethodImplOptions.Unmanaged)]
    internal static extern Zalnoro.CSDO* SdoCreate();

    [DllImport("Cmd161.dll", CallingConvention=CallingConvention.Cdecl, SetLastError=true)]
    [SuppressUnmanagedCodeSecurity()]
    [MethodImpl(MethodImplOptions.Unmanaged)]
    internal static extern CWordArray* SdoFieldList(Zalnoro.CSDO* p0);

    /// <summary>
    /// LPWStr hands p0 to the native side as a null-terminated UTF-16 copy, and the U1 result is a
    /// one-byte bool as for bql.
    /// </summary>
    [DllImport("Cmd161.dll", CallingConvention=CallingConvention.Cdecl, SetLastError=true)]
    [SuppressUnmanagedCodeSecurity()]
    [MethodImpl(MethodImplOptions.Unmanaged)]
    [return: MarshalAs(UnmanagedType.U1)]
    internal static extern bool GetDataSourceSet([MarshalAs(UnmanagedType.LPWStr)] string p0, ref string[] p1);

    [DllImport("Cmd161.dll", CallingConvention=CallingConvention.Cdecl, SetLastError=true)]
    [SuppressUnmanagedCodeSecurity()]
    [MethodImpl(MethodImplOptions.Unmanaged)]
    [return: MarshalAs(UnmanagedType.U1)]
    internal static extern bool IsMerged([MarshalAs(UnmanagedType.LPWStr)] string p0);

    /// <summary>
    /// p0 and p1 go as UTF-16, but p2 has no MarshalAs, so it follows the import's character set,
    /// which is ANSI because the attribute names none.
    /// </summary>
    [DllImport("Cmd161.dll", CallingConvention=CallingConvention.Cdecl, SetLastError=true)]
    [SuppressUnmanagedCodeSecurity()]
    [MethodImpl(MethodImplOptions.Unmanaged)]
    [return: MarshalAs(UnmanagedType.U1)]
    internal static extern bool GetDataSourceDesc([MarshalAs(UnmanagedType.LPWStr)] string p0, [MarshalAs(UnmanagedType.LPWStr)] string p1, out string p2);
}
