/*
 * Connects managed and native code in one module. It declares the native entry points the module
 * calls and supplies the helpers native code calls back into: memory blocks, optional values,
 * data-field conversion, WPF hosting, and module start-up and shutdown. Managed objects such as
 * WPF components, hosted content, HwndSource instances and the load-error message are reached
 * through GCHandles. Each handle's IntPtr is stored as a 32-bit int in the first word of a native
 * struct; an Alloc method creates it empty, Set retargets it, Get or Peek reads it and Free
 * releases it. Start-up runs through InitializeLanguageSupport, which raises the load count aue
 * before brd and undoes it on failure, while DomainUnload runs the exit callbacks once per unload.
 * Exit callbacks live in tables whose pointers are stored through EncodePointer and grown by
 * _atexit_helper. That helper works only after InitializeLock has created the lock whose handle
 * and reference count sit in the fixed-address statics.
 */
#pragma warning disable 109
#pragma warning disable 649
#pragma warning disable 169
using System;
using System.Diagnostics;
using System.Runtime.CompilerServices;
using System.Runtime.ConstrainedExecution;
using System.Runtime.InteropServices;
using System.Security;
using System.Windows;
using System.Windows.Controls;
using System.Windows.Input;
using System.Windows.Interop;
using ATL;

internal unsafe partial class Module1
{
    /// <summary>
    /// FixedAddressValueType keeps each of these statics at one address for the field's lifetime,
    /// so native code can hold pointers to them; ResetModuleLoadProgress sets this one back to 0.
    /// </summary>
    [FixedAddressValueType]
    internal static b.Progress ModuleLoadProgress;

    /// <summary>
    /// Latch for DomainUnload: Interlocked.Exchange writes 1 and only the caller that saw 0 runs
    /// the exit work, so repeated or concurrent unload events do it once; ResetUnloadHandlerEntered
    /// reopens the latch.
    /// </summary>
    [FixedAddressValueType]
    internal static int UnloadHandlerEntered;

    [FixedAddressValueType]
    internal static b.Progress UnloadProgress;

    /// <summary>
    /// Gate for DomainUnload, which does nothing at all while this is 0; ResetUnloadHandlerCount
    /// sets it back to 0.
    /// </summary>
    [FixedAddressValueType]
    internal static int UnloadHandlerCount;

    [FixedAddressValueType]
    internal static b.Progress RegistrationProgress;

    [FixedAddressValueType]
    internal static bool StartupComplete;

    [FixedAddressValueType]
    internal static b.Progress AppDomainProgress;

    /// <summary>
    /// Encoded pointer one past the last registered callback of the app-domain table;
    /// _initatexit_app_domain sets it equal to the begin pointer, which is how an empty table
    /// looks.
    /// </summary>
    [FixedAddressValueType]
    internal static delegate*<void>* __onexitend_app_domain;

    /// <summary>
    /// IntPtr form of the GCHandle for the lock object. Null means no lock, which makes IsLockValid
    /// false and turns TryEnterLock and TryExitLock into no-ops returning false.
    /// </summary>
    [FixedAddressValueType]
    internal static void* ManagedHandleToken;

    /// <summary>
    /// Number of outstanding lock references; AddLockReference resets it to 0 whenever it creates a
    /// new lock object, and RemoveLockReference calls brv when it falls to exactly 0.
    /// </summary>
    [FixedAddressValueType]
    internal static int ReferenceCount;

    /// <summary>
    /// Capacity of the app-domain table in entries, not bytes; it starts at 128 / sizeof(nint),
    /// which is 32 with 4-byte pointers, and _atexit_helper raises it when the table fills.
    /// </summary>
    [FixedAddressValueType]
    internal static uint __exit_list_size_app_domain;

    /// <summary>
    /// Encoded start of the app-domain callback table; it must be passed through DecodePointer
    /// before any address arithmetic, as _atexit_helper does.
    /// </summary>
    [FixedAddressValueType]
    internal static delegate*<void>* __onexitbegin_app_domain;

    /// <summary>
    /// Reverses EncodePointer. _atexit_helper decodes the stored begin and end pointers before
    /// computing sizes, because the encoded values are not usable addresses.
    /// </summary>
    [DllImport("KERNEL32.dll", CallingConvention=System.Runtime.InteropServices.CallingConvention.Winapi, EntryPoint="DecodePointer")]
    [SecurityCritical]
    [SuppressUnmanagedCodeSecurity]
    [ReliabilityContract(System.Runtime.ConstrainedExecution.Consistency.WillNotCorruptState, System.Runtime.ConstrainedExecution.Cer.Success)]
    public static extern void* DecodePointer(void* _Ptr);

    /// <summary>
    /// Used to store the exit-table begin and end pointers; every later read of them must go
    /// through DecodePointer, and every write back is encoded again.
    /// </summary>
    [DllImport("KERNEL32.dll", CallingConvention=System.Runtime.InteropServices.CallingConvention.Winapi, EntryPoint="EncodePointer")]
    [SecurityCritical]
    [SuppressUnmanagedCodeSecurity]
    [ReliabilityContract(System.Runtime.ConstrainedExecution.Consistency.WillNotCorruptState, System.Runtime.ConstrainedExecution.Cer.Success)]
    public static extern void* EncodePointer(void* _Ptr);

    [DllImport("Cmd161.dll", EntryPoint="       bsh?CString@ATL@@QAE@PB_W@Z", CallingConvention=CallingConvention.ThisCall, SetLastError=true)]
    [SuppressUnmanagedCodeSecurity()]
    [MethodImpl(MethodImplOptions.Unmanaged)]
    internal static extern NativeString* NativeStringConstruct(NativeString* p0, char* p1);

    [DllImport("Cmd161.dll", EntryPoint="       bsiAfxGetStringManager@@YAPAUIAtlStringMgr@ATL@@XZ", CallingConvention=CallingConvention.StdCall, SetLastError=true)]
    [SuppressUnmanagedCodeSecurity()]
    [MethodImpl(MethodImplOptions.Unmanaged)]
    internal static extern ATL.IAtlStringMgr* AfxGetStringManager();

    [DllImport("Cmd161.dll", EntryPoint="       bsi?CString@ATL@@QAE@PB_WI@Z", CallingConvention=CallingConvention.ThisCall, SetLastError=true)]
    [SuppressUnmanagedCodeSecurity()]
    [MethodImpl(MethodImplOptions.Unmanaged)]
    internal static extern ATL.bp* AnsiStringConstruct(ATL.bp* p0, ATL.IAtlStringMgr* p1);

    [DllImport("Cmd161.dll", EntryPoint="        ?CString@ATL@@QAE@PB_W@Z", CallingConvention=CallingConvention.ThisCall, SetLastError=true)]
    [SuppressUnmanagedCodeSecurity()]
    [MethodImpl(MethodImplOptions.Unmanaged)]
    internal static extern void AnsiStringDestroy(ATL.bp* p0);

    /// <summary>
    /// ResetOptional for the boost.ct optional calls this on the string stored 4 bytes into the
    /// optional, and only while that optional's flag byte is set.
    /// </summary>
    [DllImport("Cmd161.dll", EntryPoint="        ?~CString@ATL@@QAE@XZ", CallingConvention=CallingConvention.ThisCall, SetLastError=true)]
    [SuppressUnmanagedCodeSecurity()]
    [MethodImpl(MethodImplOptions.Unmanaged)]
    internal static extern void NativeStringDestroy(NativeString* p0);

    [SuppressUnmanagedCodeSecurity()]
    [MethodImpl(MethodImplOptions.Unmanaged | MethodImplOptions.PreserveSig)]
    internal static extern void NativeStringUpdate(NativeString* p0, int p1, int p2);

    [SuppressUnmanagedCodeSecurity()]
    [MethodImpl(MethodImplOptions.Unmanaged | MethodImplOptions.PreserveSig)]
    internal static extern int NativeStringLength(NativeString* p0);

    [SuppressUnmanagedCodeSecurity()]
    [MethodImpl(MethodImplOptions.Unmanaged | MethodImplOptions.PreserveSig)]
    internal static extern int NativeStringConcat(NativeString* p0, NativeString* p1, NativeString* p2);

    [DllImport("Cmd161.dll", EntryPoint="       bso?Left@?$CStringT@_WV?$StrTraitMFC@_WV?$ChTraitsCRT@_W@ATL@@@ATL@@@ATL@@QBE?AV12@H@Z", CallingConvention=CallingConvention.ThisCall, SetLastError=true)]
    [SuppressUnmanagedCodeSecurity()]
    [MethodImpl(MethodImplOptions.Unmanaged)]
    internal static extern NativeString* NativeStringAssign(NativeString* p0);

    [DllImport("Cmd161.dll", EntryPoint="       bsoAfxThrowInvalidArgException@@YAXXZ", CallingConvention=CallingConvention.StdCall, SetLastError=true)]
    [SuppressUnmanagedCodeSecurity()]
    [MethodImpl(MethodImplOptions.Unmanaged)]
    internal static extern void AfxThrowInvalidArgException();

    [DllImport("Cmd161.dll", EntryPoint="        ??B?$CStringT@_WV?$StrTraitMFC@_WV?$ChTraitsCRT@_W@ATL@@@ATL@@@ATL@@QBEPB_WXZ", CallingConvention=CallingConvention.ThisCall, SetLastError=true)]
    [SuppressUnmanagedCodeSecurity()]
    [MethodImpl(MethodImplOptions.Unmanaged)]
    internal static extern sbyte* AnsiStringBuffer(ATL.bp* p0);

    [SuppressUnmanagedCodeSecurity()]
    [MethodImpl(MethodImplOptions.Unmanaged | MethodImplOptions.PreserveSig)]
    internal static extern int NativeStringTokenize(NativeString* p0, CStringArray* p1);

    [DllImport("Cmd161.dll", EntryPoint="       bsr??1?$CAtlArray@V?$CStringT@_WV?$StrTraitMFC@_WV?$ChTraitsCRT@_W@ATL@@@ATL@@@ATL@@V?$ElementTraits@V?$CStringT@_WV?$StrTraitMFC@_WV?$ChTraitsCRT@_W@ATL@@@ATL@@@2@@ATL@@QAE@XZ", CallingConvention=CallingConvention.ThisCall, SetLastError=true)]
    [SuppressUnmanagedCodeSecurity()]
    [MethodImpl(MethodImplOptions.Unmanaged)]
    internal static extern void StringArrayDestroy(CStringArray* p0);

    [DllImport("Cmd161.dll", EntryPoint="       bss??4?$CAtlArray@V?$CStringT@_WV?$StrTraitMFC@_WV?$ChTraitsCRT@_W@ATL@@@ATL@@@ATL@@V?$ElementTraits@V?$CStringT@_WV?$StrTraitMFC@_WV?$ChTraitsCRT@_W@ATL@@@ATL@@@2@@ATL@@QAEAAV012@ABV012@@Z", CallingConvention=CallingConvention.ThisCall, SetLastError=true)]
    [SuppressUnmanagedCodeSecurity()]
    [MethodImpl(MethodImplOptions.Unmanaged)]
    internal static extern CStringArray* StringArrayCopy(CStringArray* p0);

    [DllImport("Cmd161.dll", EntryPoint="       bsuWrappedAtlTrace", CallingConvention=CallingConvention.Cdecl, SetLastError=true)]
    [SuppressUnmanagedCodeSecurity()]
    [MethodImpl(MethodImplOptions.Unmanaged)]
    internal static extern void* AllocateBlock(uint p0);

    [DllImport("Cmd161.dll", EntryPoint="       bsv?", CallingConvention=CallingConvention.Cdecl, SetLastError=true)]
    [SuppressUnmanagedCodeSecurity()]
    [MethodImpl(MethodImplOptions.Unmanaged)]
    internal static extern void VerifyMon3(sbyte* p0, sbyte* p1, sbyte* p2, sbyte* p3, int p4, sbyte* p5, CUpdatableMonitorWithCount* p6);

    [DllImport("Cmd161.dll", EntryPoint="        bsvNzUtils", CallingConvention=CallingConvention.ThisCall, SetLastError=true)]
    [SuppressUnmanagedCodeSecurity()]
    [MethodImpl(MethodImplOptions.Unmanaged)]
    internal static extern void MonitorUpdate(CUpdatableMonitor* p0);

    [DllImport("GDI32", EntryPoint="        GetObjectA", CallingConvention=CallingConvention.StdCall, SetLastError=true)]
    [SuppressUnmanagedCodeSecurity()]
    [MethodImpl(MethodImplOptions.Unmanaged)]
    internal static extern int GetObjectA(void* p0, int p1, void* p2);

    [DllImport("Cmd161.dll", EntryPoint="        bswCColorScheme", CallingConvention=CallingConvention.ThisCall, SetLastError=true)]
    [SuppressUnmanagedCodeSecurity()]
    [MethodImpl(MethodImplOptions.Unmanaged)]
    internal static extern CBrush* GetSchemeBrush(Zalnoro.CColorScheme* p0, uint p1);

    [SuppressUnmanagedCodeSecurity()]
    [MethodImpl(MethodImplOptions.Unmanaged | MethodImplOptions.PreserveSig)]
    internal static extern int SubclassDialogItem(CWnd* p0, int p1);

    [DllImport("Cmd161.dll", EntryPoint="       bsyAfxGetNamedFont", CallingConvention=CallingConvention.ThisCall, SetLastError=true)]
    [SuppressUnmanagedCodeSecurity()]
    [MethodImpl(MethodImplOptions.Unmanaged)]
    internal static extern void GetSchemeFont(Zalnoro.CColorScheme* p0, tagLOGFONTA* p1, uint p2);

    /// <summary>
    /// AddColorResource reads the result as a packed color whose low byte is red, next byte green
    /// and third byte blue; the top byte is not used.
    /// </summary>
    [DllImport("Cmd161.dll", EntryPoint="        bszAfxGetSysColorBrush", CallingConvention=CallingConvention.ThisCall, SetLastError=true)]
    [SuppressUnmanagedCodeSecurity()]
    [MethodImpl(MethodImplOptions.Unmanaged)]
    internal static extern uint GetSchemeColor(Zalnoro.CColorScheme* p0, uint p1);

    [DllImport("Cmd161.dll", EntryPoint="        ?Right@?$CStringT@_WV?$StrTraitMFC@_WV?$ChTraitsCRT@_W@ATL@@@ATL@@@ATL@@QBE?AV12@H@Z", CallingConvention=CallingConvention.ThisCall, SetLastError=true)]
    [SuppressUnmanagedCodeSecurity()]
    [MethodImpl(MethodImplOptions.Unmanaged)]
    internal static extern NativeString* NativeStringAssign(NativeString* p0, NativeString* p1);

    [DllImport("Cmd161.dll", EntryPoint="        ?GetBuffer@?$CStringT@_WV?$StrTraitMFC@_WV?$ChTraitsCRT@_W@ATL@@@ATL@@@ATL@@QAEPA_WH@Z", CallingConvention=CallingConvention.ThisCall, SetLastError=true)]
    [SuppressUnmanagedCodeSecurity()]
    [MethodImpl(MethodImplOptions.Unmanaged)]
    internal static extern void AnsiStringReleaseBuffer(ATL.bp* p0, int p1);

    [DllImport("Cmd161.dll", EntryPoint="        ?GetBuffer@?$CStringT@DV?$StrTraitMFC@DV?$ChTraitsCRT@D@ATL@@@ATL@@@ATL@@QAEPADH@Z", CallingConvention=CallingConvention.ThisCall, SetLastError=true)]
    [SuppressUnmanagedCodeSecurity()]
    [MethodImpl(MethodImplOptions.Unmanaged)]
    internal static extern sbyte* AnsiStringGetBuffer(ATL.bp* p0, int p1);

    /// <summary>
    /// FreeContextBlock passes the pointer held in the first word of a context block here; the
    /// context itself is not released.
    /// </summary>
    [DllImport("Cmd161.dll", EntryPoint="        btc??3@YAXPAX@Z", CallingConvention=CallingConvention.Cdecl, SetLastError=true)]
    [SuppressUnmanagedCodeSecurity()]
    [MethodImpl(MethodImplOptions.Unmanaged)]
    internal static extern void FreeBlock(void* p0);

    [DllImport("Cmd161.dll", EntryPoint="        WideCharToMultiByte", CallingConvention=CallingConvention.StdCall, SetLastError=true)]
    [SuppressUnmanagedCodeSecurity()]
    [MethodImpl(MethodImplOptions.Unmanaged)]
    internal static extern int WideCharToMultiByte(uint p0, uint p1, char* p2, int p3, sbyte* p4, int p5, sbyte* p6, int* p7);

    [DllImport("Cmd161.dll", EntryPoint="        ??_MCDfsTracer@@SAPAV0@XZ", CallingConvention=CallingConvention.Cdecl, SetLastError=true)]
    [SuppressUnmanagedCodeSecurity()]
    [MethodImpl(MethodImplOptions.Unmanaged)]
    internal static extern Zalnoro.CDfsTracer* GetTracer();

    [DllImport("Cmd161.dll", EntryPoint="       btePrintDfsTracerLine", CallingConvention=CallingConvention.Cdecl, SetLastError=true)]
    [SuppressUnmanagedCodeSecurity()]
    [MethodImpl(MethodImplOptions.Unmanaged)]
    internal static extern void TraceLine(CTraceLevel p0, NativeString* p1);

    [DllImport("Cmd161.dll", EntryPoint="       ?IsEnabled@CDfsTracer@@SAHW4CTraceLevel@@@Z", CallingConvention=CallingConvention.Cdecl, SetLastError=true)]
    [SuppressUnmanagedCodeSecurity()]
    [MethodImpl(MethodImplOptions.Unmanaged)]
    internal static extern int IsTraceEnabled(CTraceLevel p0);

    [DllImport("Cmd161.dll", EntryPoint="       bteWrappedPrintDfsTracerLine", CallingConvention=CallingConvention.Cdecl, SetLastError=true)]
    [SuppressUnmanagedCodeSecurity()]
    [MethodImpl(MethodImplOptions.Unmanaged)]
    internal static extern void TraceLine(uint p0, NativeString* p1);

    [DllImport("Cmd161.dll", EntryPoint="       btfWrappedIsEnabled", CallingConvention=CallingConvention.Cdecl, SetLastError=true)]
    [SuppressUnmanagedCodeSecurity()]
    [MethodImpl(MethodImplOptions.Unmanaged)]
    internal static extern int IsTraceEnabled(uint p0);

    [DllImport("Cmd161.dll", EntryPoint="       ?FormatLine@CDfsTracer@@QAE?AVCString@ATL@@PB_WZZ", CallingConvention=CallingConvention.ThisCall, SetLastError=true)]
    [SuppressUnmanagedCodeSecurity()]
    [MethodImpl(MethodImplOptions.Unmanaged)]
    internal static extern boost.bz* FormatTraceLine(Zalnoro.CDfsTracer* p0, boost.bz* p1, NativeString* p2);

    [DllImport("Cmd161.dll", EntryPoint="      ?AddRef@CDfsTracer@@QAEKXZ", CallingConvention=CallingConvention.ThisCall, SetLastError=true)]
    [SuppressUnmanagedCodeSecurity()]
    [MethodImpl(MethodImplOptions.Unmanaged)]
    internal static extern uint TracerAddRef(Zalnoro.CDfsTracer* p0, sbyte* p1);

    [DllImport("Cmd161.dll", EntryPoint="        bti??H@YA?AVCString@ATL@@ABV01@PB_W@Z", CallingConvention=CallingConvention.ThisCall, SetLastError=true)]
    [SuppressUnmanagedCodeSecurity()]
    [MethodImpl(MethodImplOptions.Unmanaged)]
    internal static extern NativeString* NativeStringAssign(NativeString* p0, char* p1, int p2);

    [DllImport("Cmd161.dll", EntryPoint="        btj?cout@std@@3V?$basic_ostream@DU?$char_traits@D@std@@@1@A", CallingConvention=CallingConvention.ThisCall, SetLastError=true)]
    [SuppressUnmanagedCodeSecurity()]
    [MethodImpl(MethodImplOptions.Unmanaged)]
    internal static extern std.cr* StreamWrite(std.cr* p0, ulong p1);

    [DllImport("Cmd161.dll", EntryPoint="         bti?cout@std@@3V?$basic_ostream@DU?$char_traits@D@std@@@1@A", CallingConvention=CallingConvention.ThisCall, SetLastError=true)]
    [SuppressUnmanagedCodeSecurity()]
    [MethodImpl(MethodImplOptions.Unmanaged)]
    internal static extern std.cr* StreamWrite(std.cr* p0, int p1);

    [DllImport("Cmd161.dll", EntryPoint="        ??6std@@YAAAV?$basic_ostream@DU?$char_traits@D@std@@@0@AAV10@H@Z", CallingConvention=CallingConvention.ThisCall, SetLastError=true)]
    [SuppressUnmanagedCodeSecurity()]
    [MethodImpl(MethodImplOptions.Unmanaged)]
    internal static extern std.cr* StreamWriteInt32(std.cr* p0, int p1);

    [DllImport("Cmd161.dll", EntryPoint="        bti?cout@std@@3V?$basic_ostream@DU?$char_traits@D@std@@@1@A", CallingConvention=CallingConvention.ThisCall, SetLastError=true)]
    [SuppressUnmanagedCodeSecurity()]
    [MethodImpl(MethodImplOptions.Unmanaged)]
    internal static extern std.cr* StreamWrite(std.cr* p0, ushort p1);

    [DllImport("Cmd161.dll", EntryPoint="       ??$?6U?$char_traits@D@std@@@std@@YAAAV?$basic_ostream@DU?$char_traits@D@std@@@0@AAV10@PB_N@Z", CallingConvention=CallingConvention.Cdecl, SetLastError=true)]
    [SuppressUnmanagedCodeSecurity()]
    [MethodImpl(MethodImplOptions.Unmanaged)]
    internal static extern void StreamWriteBytes(byte* p0, uint p1, std.cr* p2);

    [DllImport("Cmd161.dll", EntryPoint="       bti??6std??$?6U?$char_traits@D@std@@@std@@YAAAV?$basic_ostream@DU?$char_traits@D@std@@@0@AAV10@PB_N@Z", CallingConvention=CallingConvention.ThisCall, SetLastError=true)]
    [SuppressUnmanagedCodeSecurity()]
    [MethodImpl(MethodImplOptions.Unmanaged)]
    internal static extern std.cr* StreamWrite(std.cr* p0, uint p1);

    [DllImport("Cmd161.dll", EntryPoint="        btk??6std??$?6U?$char_traits@D@std@@@std@@YAAAV?$basic_ostream@DU?$char_traits@D@std@@@0@AAV10@P6AV10@AAV10@@Z@Z", CallingConvention=CallingConvention.Cdecl, SetLastError=true)]
    [SuppressUnmanagedCodeSecurity()]
    [MethodImpl(MethodImplOptions.Unmanaged)]
    internal static extern void StreamWriteByte(byte p0, std.cr* p1);

    [DllImport("Cmd161.dll", EntryPoint="       btl??0CPData@Zalnoro@@QAE@PAVCSDO@1@G00HH@Z", CallingConvention=CallingConvention.ThisCall, SetLastError=true)]
    [SuppressUnmanagedCodeSecurity()]
    [MethodImpl(MethodImplOptions.Unmanaged)]
    internal static extern Zalnoro.CPData* CreateField(Zalnoro.CSDO* p0, ushort p1, Zalnoro.CSDO* p2, Zalnoro.CPData* p3, int p4, int p5);

    [DllImport("Cmd161.dll", EntryPoint="       ??0CPData@Zalnoro@@QAE@PAVCSDO@1@G_NPAV01@HH@Z", CallingConvention=CallingConvention.ThisCall, SetLastError=true)]
    [SuppressUnmanagedCodeSecurity()]
    [MethodImpl(MethodImplOptions.Unmanaged)]
    internal static extern Zalnoro.CPData* CreateField(Zalnoro.CSDO* p0, ushort p1, [MarshalAs(UnmanagedType.U1)] bool p2, Zalnoro.CPData* p3, int p4, int p5);

    [DllImport("Cmd161.dll", EntryPoint="        btlbtlbtlbtl??0CPData@Zalnoro@@QAE@PAVCSDO@1@GPAVCDFSDateTime@1@PAV01@HH@Z", CallingConvention=CallingConvention.ThisCall, SetLastError=true)]
    [SuppressUnmanagedCodeSecurity()]
    [MethodImpl(MethodImplOptions.Unmanaged)]
    internal static extern Zalnoro.CPData* CreateField(Zalnoro.CSDO* p0, ushort p1, Zalnoro.CDFSDateTime* p2, Zalnoro.CPData* p3, int p4, int p5);

    [DllImport("Cmd161.dll", EntryPoint="        btlbtl??0CPData@Zalnoro@@QAE@PAVCSDO@1@GJPAV01@HH@Z", CallingConvention=CallingConvention.ThisCall, SetLastError=true)]
    [SuppressUnmanagedCodeSecurity()]
    [MethodImpl(MethodImplOptions.Unmanaged)]
    internal static extern Zalnoro.CPData* CreateField(Zalnoro.CSDO* p0, ushort p1, long p2, Zalnoro.CPData* p3, int p4, int p5);

    [DllImport("Cmd161.dll", EntryPoint="       btltbtltbtltbtltbtl??0CPData@Zalnoro@@QAE@PAVCSDO@1@GDPAV01@HH@Z", CallingConvention=CallingConvention.ThisCall, SetLastError=true)]
    [SuppressUnmanagedCodeSecurity()]
    [MethodImpl(MethodImplOptions.Unmanaged)]
    internal static extern Zalnoro.CPData* CreateField(Zalnoro.CSDO* p0, ushort p1, sbyte p2, Zalnoro.CPData* p3, int p4, int p5);

    [DllImport("Cmd161.dll", EntryPoint="       btl??0CPData@Zalnoro@@QAE@PAVCSDO@1@GHPAV01@HH@Z", CallingConvention=CallingConvention.ThisCall, SetLastError=true)]
    [SuppressUnmanagedCodeSecurity()]
    [MethodImpl(MethodImplOptions.Unmanaged)]
    internal static extern Zalnoro.CPData* CreateField(Zalnoro.CSDO* p0, ushort p1, int p2, Zalnoro.CPData* p3, int p4, int p5);

    [DllImport("Cmd161.dll", EntryPoint="btl??0CPData@Zalnoro@@QAE@PAVCSDO@1@GNPAV01@HH@Z", CallingConvention=CallingConvention.ThisCall, SetLastError=true)]
    [SuppressUnmanagedCodeSecurity()]
    [MethodImpl(MethodImplOptions.Unmanaged)]
    internal static extern Zalnoro.CPData* CreateField(Zalnoro.CSDO* p0, ushort p1, double p2, Zalnoro.CPData* p3, int p4, int p5);

    /// <summary>
    /// PutOptionalField uses this short overload for both its ushort and byte optionals, after
    /// widening or reinterpreting the payload as a short.
    /// </summary>
    [DllImport("Cmd161.dll", EntryPoint="       btl??0CPData@Zalnoro@@QAE@PAVCSDO@1@GFPAV01@HH@Z", CallingConvention=CallingConvention.ThisCall, SetLastError=true)]
    [SuppressUnmanagedCodeSecurity()]
    [MethodImpl(MethodImplOptions.Unmanaged)]
    internal static extern Zalnoro.CPData* CreateField(Zalnoro.CSDO* p0, ushort p1, short p2, Zalnoro.CPData* p3, int p4, int p5);

    /// <summary>
    /// PutOptionalField calls this when an optional is empty, always with code 2 and without the
    /// cp, grow-by and size arguments the value overloads take.
    /// </summary>
    [DllImport("Cmd161.dll", EntryPoint="       btl??0CPData@Zalnoro@@QAE@PAVCSDO@1@G@Z", CallingConvention=CallingConvention.ThisCall, SetLastError=true)]
    [SuppressUnmanagedCodeSecurity()]
    [MethodImpl(MethodImplOptions.Unmanaged)]
    internal static extern Zalnoro.CPData* CreateNullField(Zalnoro.CSDO* p0, ushort p1, int p2);

    [DllImport("Cmd161.dll", EntryPoint="        ??0CPData@Zalnoro@@QAE@PAVCSDO@1@GPBG0HH@Z", CallingConvention=CallingConvention.ThisCall, SetLastError=true)]
    [SuppressUnmanagedCodeSecurity()]
    [MethodImpl(MethodImplOptions.Unmanaged)]
    internal static extern Zalnoro.CPData* CreateField(Zalnoro.CSDO* p0, ushort p1, NativeString* p2, Zalnoro.CPData* p3, int p4, int p5);

    [DllImport("Cmd161.dll", EntryPoint="       btn??0CPData@Zalnoro@@QAE@PAVCSDO@1@GHPAV01@0HHH@Z", CallingConvention=CallingConvention.ThisCall, SetLastError=true)]
    [SuppressUnmanagedCodeSecurity()]
    [MethodImpl(MethodImplOptions.Unmanaged)]
    internal static extern Zalnoro.CPData* CreateRowField(Zalnoro.CSDO* p0, ushort p1, int p2, Zalnoro.CSDO* p3, Zalnoro.CPData* p4, int p5, int p6, int p7);

    [DllImport("Cmd161.dll", EntryPoint="       btn??0CPData@Zalnoro@@QAE@PAVCSDO@1@GH_NPAV01@HHH@Z", CallingConvention=CallingConvention.ThisCall, SetLastError=true)]
    [SuppressUnmanagedCodeSecurity()]
    [MethodImpl(MethodImplOptions.Unmanaged)]
    internal static extern Zalnoro.CPData* CreateRowField(Zalnoro.CSDO* p0, ushort p1, int p2, [MarshalAs(UnmanagedType.U1)] bool p3, Zalnoro.CPData* p4, int p5, int p6, int p7);

    /// <summary>
    /// Returns null when allocation fails; AllocateAnsiBuffer and AllocateWideBuffer test for that
    /// and throw through ThrowHResult with the out-of-memory code.
    /// </summary>
    [DllImport("Cmd161.dll", EntryPoint="        ?malloc@@YAPAXI@Z", CallingConvention=CallingConvention.Cdecl, SetLastError=true)]
    [SuppressUnmanagedCodeSecurity()]
    [MethodImpl(MethodImplOptions.Unmanaged)]
    internal static extern void* malloc(uint p0);

    [DllImport("Cmd161.dll", EntryPoint="        bto??$?6DU?$char_traits@D@std@@V01@D@std@@YAAAV?$basic_ostream@DU?$char_traits@D@std@@@0@AAV10@V?$basic_string@DU?$char_traits@D@std@@V?$allocator@D@2@@0@@Z", CallingConvention=CallingConvention.Cdecl, SetLastError=true)]
    [SuppressUnmanagedCodeSecurity()]
    [MethodImpl(MethodImplOptions.Unmanaged)]
    internal static extern std.bq* StreamToString(std.bq* p0, std.ef* p1);

    [DllImport("Cmd161.dll", EntryPoint="       btp??$?6DU?$char_traits@D@std@@V01@D@std@@YAAAV?$basic_ostream@DU?$char_traits@D@std@@@0@AAV10@V?$basic_string@DU?$char_traits@D@std@@V?$allocator@D@2@@0@@Z", CallingConvention=CallingConvention.Cdecl, SetLastError=true)]
    [SuppressUnmanagedCodeSecurity()]
    [MethodImpl(MethodImplOptions.Unmanaged)]
    internal static extern testing.AssertionResult* AssertStringsEqual(testing.AssertionResult* p0, sbyte* p1, sbyte* p2, std.bq* p3, std.bq* p4, [MarshalAs(UnmanagedType.U1)] bool p5);

    [DllImport("Cmd161.dll", EntryPoint="      btq?GetIsoLength@CStringTraitsT@D@ATL@@SAAEAAV?$basic_string@DU?$char_traits@D@std@@V?$allocator@D@2@@std@@J@Z", CallingConvention=CallingConvention.Cdecl, SetLastError=true)]
    [SuppressUnmanagedCodeSecurity()]
    [MethodImpl(MethodImplOptions.Unmanaged)]
    internal static extern std.cs* StringStreamWrite(std.cs* p0, long p1);

    [DllImport("Cmd161.dll", EntryPoint="       btrbsbtibsc__ExceptionPtrDestroy", CallingConvention=CallingConvention.ThisCall, SetLastError=true)]
    [SuppressUnmanagedCodeSecurity()]
    [MethodImpl(MethodImplOptions.Unmanaged)]
    internal static extern std.cr* StreamWrite(std.cr* p0, double p1);

    [DllImport("Cmd161.dll", EntryPoint="       bts__std_exception_destroy", CallingConvention=CallingConvention.Cdecl, SetLastError=true)]
    [SuppressUnmanagedCodeSecurity()]
    [MethodImpl(MethodImplOptions.Unmanaged)]
    internal static extern void __std_exception_destroy(__std_exception_data* p0);

    [DllImport("Cmd161.dll", EntryPoint="        bts?Clear@EventWaitInfo@mpl@IR@@QAEXXZbts@@YA_NXZ", CallingConvention=CallingConvention.ThisCall, SetLastError=true)]
    [SuppressUnmanagedCodeSecurity()]
    [MethodImpl(MethodImplOptions.Unmanaged)]
    internal static extern std.eg* StringBufferConstruct(std.eg* p0);

    [DllImport("Cmd161.dll", EntryPoint="       btr?Init@EventWaitInfo@mpl@IR@@QAE_NXZbtr@@YAXXZ", CallingConvention=CallingConvention.ThisCall, SetLastError=true)]
    [SuppressUnmanagedCodeSecurity()]
    [MethodImpl(MethodImplOptions.Unmanaged)]
    internal static extern std.ev* OutputStreamConstruct(std.ev* p0, std.eh* p1, int p2);

    [DllImport("Cmd161.dll", EntryPoint="       bs??0exception@std@@QAE@XZbs@@YAXPAXIPAU_s__ThrowInfo@@@Z", CallingConvention=CallingConvention.ThisCall, SetLastError=true)]
    [SuppressUnmanagedCodeSecurity()]
    [MethodImpl(MethodImplOptions.Unmanaged)]
    internal static extern std.eh* StreamBufferConstruct(std.eh* p0);

    [DllImport("Cmd161.dll", EntryPoint="       ??0?$auto_ptr@C@std@@QAE@PAC@Z", CallingConvention=CallingConvention.Cdecl, SetLastError=true)]
    [SuppressUnmanagedCodeSecurity()]
    [MethodImpl(MethodImplOptions.Unmanaged)]
    internal static extern testing.AssertionResult* AssertionSuccess(testing.AssertionResult* p0);

    [DllImport("Cmd161.dll", EntryPoint="      ?AllocSysString@?$CStringT@DV?$StrTraitMFC@DV?$ChTraitsCRT@D@ATL@@@ATL@@@ATL@@QBEPADXZ", CallingConvention=CallingConvention.ThisCall, SetLastError=true)]
    [SuppressUnmanagedCodeSecurity()]
    [MethodImpl(MethodImplOptions.Unmanaged)]
    internal static extern NativeString* NativeStringAssign(NativeString* p0, sbyte* p1, int p2);

    [DllImport("Cmd161.dll", EntryPoint="        ?CString@ATL@@QAE@ABV01@@Z", CallingConvention=CallingConvention.ThisCall, SetLastError=true)]
    [SuppressUnmanagedCodeSecurity()]
    [MethodImpl(MethodImplOptions.Unmanaged)]
    internal static extern NativeString* NativeStringConstruct(NativeString* p0, NativeString* p1);

    [DllImport("Cmd161.dll", EntryPoint="       bvuWrappedAtlTraceTime", CallingConvention=CallingConvention.ThisCall, SetLastError=true)]
    [SuppressUnmanagedCodeSecurity()]
    [MethodImpl(MethodImplOptions.Unmanaged)]
    internal static extern uint ArchiveRead(CArchive* p0, void* p1, uint p2);

    /// <summary>
    /// Releases the blocks that AllocateAnsiBuffer and AllocateWideBuffer obtained from malloc;
    /// FreeAnsiBuffer and FreeWideBuffer call it with the buffer's first word.
    /// </summary>
    [DllImport("Cmd161.dll", EntryPoint="       ??3@YAXPAX@Z", CallingConvention=CallingConvention.Cdecl, SetLastError=true)]
    [SuppressUnmanagedCodeSecurity()]
    [MethodImpl(MethodImplOptions.Unmanaged)]
    internal static extern void free(void* p0);

    [DllImport("Cmd161.dll", EntryPoint="       btwWrappedAtlTraceTime", CallingConvention=CallingConvention.StdCall, SetLastError=true)]
    [SuppressUnmanagedCodeSecurity()]
    [MethodImpl(MethodImplOptions.Unmanaged)]
    internal static extern uint AfxReadStringLength(CArchive* p0, int* p1);

    [DllImport("Cmd161.dll", EntryPoint="       btx??0CPData@Zalnoro@@QAE@PAVCSDO@1@GHJPAV01@HH@Z", CallingConvention=CallingConvention.ThisCall, SetLastError=true)]
    [SuppressUnmanagedCodeSecurity()]
    [MethodImpl(MethodImplOptions.Unmanaged)]
    internal static extern Zalnoro.CPData* CreateRowField(Zalnoro.CSDO* p0, ushort p1, int p2, long p3, Zalnoro.CPData* p4, int p5, int p6, int p7);

    [DllImport("Cmd161.dll", EntryPoint="       bty??0CPData@Zalnoro@@QAE@PAVCSDO@1@GHDPAV01@HH@Z", CallingConvention=CallingConvention.ThisCall, SetLastError=true)]
    [SuppressUnmanagedCodeSecurity()]
    [MethodImpl(MethodImplOptions.Unmanaged)]
    internal static extern Zalnoro.CPData* CreateRowField(Zalnoro.CSDO* p0, ushort p1, int p2, sbyte p3, Zalnoro.CPData* p4, int p5, int p6, int p7);

    [DllImport("Cmd161.dll", EntryPoint="       btz??0CPData@Zalnoro@@QAE@PAVCSDO@1@GHFPAV01@HH@Z", CallingConvention=CallingConvention.ThisCall, SetLastError=true)]
    [SuppressUnmanagedCodeSecurity()]
    [MethodImpl(MethodImplOptions.Unmanaged)]
    internal static extern Zalnoro.CPData* CreateRowField(Zalnoro.CSDO* p0, ushort p1, int p2, short p3, Zalnoro.CPData* p4, int p5, int p6, int p7);

    [DllImport("Cmd161.dll", EntryPoint="       buaWrappedAtlTraceTime", CallingConvention=CallingConvention.ThisCall, SetLastError=true)]
    [SuppressUnmanagedCodeSecurity()]
    [MethodImpl(MethodImplOptions.Unmanaged)]
    internal static extern Zalnoro.CPData* GetRowField(Zalnoro.CSDO* p0, ushort p1, int p2, bool* p3, Zalnoro.CPData* p4, int* p5);

    [DllImport("Cmd161.dll", EntryPoint="      bubWrappedAtlTraceTime", CallingConvention=CallingConvention.ThisCall, SetLastError=true)]
    [SuppressUnmanagedCodeSecurity()]
    [MethodImpl(MethodImplOptions.Unmanaged)]
    internal static extern Zalnoro.CPData* GetRowField(Zalnoro.CSDO* p0, ushort p1, int p2, long* p3, Zalnoro.CPData* p4, int* p5);

    [DllImport("Cmd161.dll", EntryPoint="      bucWrappedAtlTraceTime", CallingConvention=CallingConvention.ThisCall, SetLastError=true)]
    [SuppressUnmanagedCodeSecurity()]
    [MethodImpl(MethodImplOptions.Unmanaged)]
    internal static extern Zalnoro.CPData* GetRowField(Zalnoro.CSDO* p0, ushort p1, int p2, Zalnoro.CSDO* p3, Zalnoro.CPData* p4, int* p5);

    [DllImport("Cmd161.dll", EntryPoint="      budWrappedAtlTraceTime", CallingConvention=CallingConvention.ThisCall, SetLastError=true)]
    [SuppressUnmanagedCodeSecurity()]
    [MethodImpl(MethodImplOptions.Unmanaged)]
    internal static extern Zalnoro.CPData* GetRowField(Zalnoro.CSDO* p0, ushort p1, int p2, sbyte* p3, Zalnoro.CPData* p4, int* p5);

    [DllImport("Cmd161.dll", EntryPoint="      bueWrappedAtlTraceTime", CallingConvention=CallingConvention.ThisCall, SetLastError=true)]
    [SuppressUnmanagedCodeSecurity()]
    [MethodImpl(MethodImplOptions.Unmanaged)]
    internal static extern Zalnoro.CPData* GetRowField(Zalnoro.CSDO* p0, ushort p1, int p2, short* p3, Zalnoro.CPData* p4, int* p5);

    [DllImport("Cmd161.dll", EntryPoint="      ?AllocSysString@?$CStringT@DV?$StrTraitMFC@DV?$ChTraitsCRT@D@ATL@@@ATL@@@ATL@@QAEPADXZ", CallingConvention=CallingConvention.ThisCall, SetLastError=true)]
    [SuppressUnmanagedCodeSecurity()]
    [MethodImpl(MethodImplOptions.Unmanaged)]
    internal static extern sbyte* AssertionMessage(testing.AssertionResult* p0);

    [DllImport("Cmd161.dll", EntryPoint="       bu??0CPData@Zalnoro@@QAE@PAVCSDO@1@GHPAD0HH@Z", CallingConvention=CallingConvention.ThisCall, SetLastError=true)]
    [SuppressUnmanagedCodeSecurity()]
    [MethodImpl(MethodImplOptions.Unmanaged)]
    internal static extern Zalnoro.CPData* CreateRowField(Zalnoro.CSDO* p0, ushort p1, int p2, sbyte* p3, Zalnoro.CPData* p4, int p5, int p6, int p7);

    [DllImport("Cmd161.dll", EntryPoint="       butbutbutWrappedAtlTraceTime", CallingConvention=CallingConvention.ThisCall, SetLastError=true)]
    [SuppressUnmanagedCodeSecurity()]
    [MethodImpl(MethodImplOptions.Unmanaged)]
    internal static extern void OutputStreamDestroy(std.ev* p0);

    [DllImport("Cmd161.dll", EntryPoint="       buzWrappedAtlTraceTime", CallingConvention=CallingConvention.ThisCall, SetLastError=true)]
    [SuppressUnmanagedCodeSecurity()]
    [MethodImpl(MethodImplOptions.Unmanaged)]
    internal static extern sbyte* StreamBufferReadStart(std.eh* p0);

    [DllImport("Cmd161.dll", EntryPoint="bvaWrappedAtlTraceTime", CallingConvention=CallingConvention.ThisCall, SetLastError=true)]
    [SuppressUnmanagedCodeSecurity()]
    [MethodImpl(MethodImplOptions.Unmanaged)]
    internal static extern sbyte* StreamBufferReadPos(std.eh* p0);

    [DllImport("Cmd161.dll", EntryPoint="      bvbWrappedAtlTraceTime", CallingConvention=CallingConvention.ThisCall, SetLastError=true)]
    [SuppressUnmanagedCodeSecurity()]
    [MethodImpl(MethodImplOptions.Unmanaged)]
    internal static extern void StreamBufferDestroy(std.eh* p0);

    [DllImport("Cmd161.dll", EntryPoint="       bvcWrappedAtlTraceTime", CallingConvention=CallingConvention.ThisCall, SetLastError=true)]
    [SuppressUnmanagedCodeSecurity()]
    [MethodImpl(MethodImplOptions.Unmanaged)]
    internal static extern sbyte* StreamBufferWritePos(std.eh* p0);

    [DllImport("Cmd161.dll", EntryPoint="       bvdWrappedAtlTraceTime", CallingConvention=CallingConvention.ThisCall, SetLastError=true)]
    [SuppressUnmanagedCodeSecurity()]
    [MethodImpl(MethodImplOptions.Unmanaged)]
    internal static extern sbyte* StreamBufferWriteEnd(std.eh* p0);

    [DllImport("Cmd161.dll", EntryPoint="       bveWrappedAtlTraceTime", CallingConvention=CallingConvention.ThisCall, SetLastError=true)]
    [SuppressUnmanagedCodeSecurity()]
    [MethodImpl(MethodImplOptions.Unmanaged)]
    internal static extern sbyte* StreamBufferReadEnd(std.eh* p0);

    [DllImport("Cmd161.dll", EntryPoint="btrbsbtibsc__ExceptionPtrDestroybtsbtbsc__ExceptionPtrDestroybtubfbScopedLoggerHelperContextbft", CallingConvention=CallingConvention.ThisCall, SetLastError=true)]
    [SuppressUnmanagedCodeSecurity()]
    [MethodImpl(MethodImplOptions.Unmanaged)]
    internal static extern sbyte* StreamBufferStart(std.eh* p0);

    [DllImport("Cmd161.dll", EntryPoint="btgbthbtibsc__ExceptionPtrDestroybtsbtbsc__ExceptionPtrDestroybtubfbScopedLoggerHelperContextbftybwybxb__ExceptionPtrCreatewb__ExceptionPtrCopybyb", CallingConvention=CallingConvention.ThisCall, SetLastError=true)]
    [SuppressUnmanagedCodeSecurity()]
    [MethodImpl(MethodImplOptions.Unmanaged)]
    internal static extern void StreamBufferSetRead(std.eh* p0, sbyte* p1, sbyte* p2, sbyte* p3);

    [DllImport("Cmd161.dll", EntryPoint="btibsc__ExceptionPtrDestroybtsbtbsc__ExceptionPtrDestroybtubfbScopedLoggerHelperContextbftybwybxb__ExceptionPtrCreatewb__ExceptionPtrCopybyb", CallingConvention=CallingConvention.ThisCall, SetLastError=true)]
    [SuppressUnmanagedCodeSecurity()]
    [MethodImpl(MethodImplOptions.Unmanaged)]
    internal static extern void StreamBufferSetWrite(std.eh* p0, sbyte* p1, sbyte* p2);

    [DllImport("Cmd161.dll", EntryPoint="       bui?Init@EventWaitInfo@mpl@IR@@QAE_NXZbui@@YAXXZ", CallingConvention=CallingConvention.ThisCall, SetLastError=true)]
    [SuppressUnmanagedCodeSecurity()]
    [MethodImpl(MethodImplOptions.Unmanaged)]
    internal static extern void StringBufferDestroy(std.eg* p0);

    [DllImport("Cmd161.dll", EntryPoint="       ?operator<<@Message@internal@testing@@QAAAAV123@D@Z", CallingConvention=CallingConvention.ThisCall, SetLastError=true)]
    [SuppressUnmanagedCodeSecurity()]
    [MethodImpl(MethodImplOptions.Unmanaged)]
    internal static extern void MessageDestroy(testing.Message* p0);

    [DllImport("Cmd161.dll", EntryPoint="       ??0Message@internal@testing@@QAE@XZ", CallingConvention=CallingConvention.ThisCall, SetLastError=true)]
    [SuppressUnmanagedCodeSecurity()]
    [MethodImpl(MethodImplOptions.Unmanaged)]
    internal static extern testing.Message* MessageConstruct(testing.Message* p0);

    [DllImport("Cmd161.dll", EntryPoint="        ??1AssertHelper@internal@testing@@QAE@XZ", CallingConvention=CallingConvention.ThisCall, SetLastError=true)]
    [SuppressUnmanagedCodeSecurity()]
    [MethodImpl(MethodImplOptions.Unmanaged)]
    internal static extern void AssertHelperDestroy(testing.@internal.AssertHelper* p0);

    [DllImport("Cmd161.dll", EntryPoint="      bum??$bsh@PADPADPAD@internal@testing@@YA?AV?$AssertionResult@$0A@@01@_NPB_WAAV?$CStringT@DV?$StrTraitMFC@DV?$ChTraitsCRT@D@ATL@@@ATL@@@ATL@@PBD3H@Z", CallingConvention=CallingConvention.Cdecl, SetLastError=true)]
    [SuppressUnmanagedCodeSecurity()]
    [MethodImpl(MethodImplOptions.Unmanaged)]
    internal static extern std.bq* GetFailureMessage(std.bq* p0, testing.AssertionResult* p1, sbyte* p2, sbyte* p3, sbyte* p4);

    [DllImport("Cmd161.dll", EntryPoint="       bun??0AssertHelper@internal@testing@@QAE@W4Type@TestPartResult@1@PADH1@Z", CallingConvention=CallingConvention.ThisCall, SetLastError=true)]
    [SuppressUnmanagedCodeSecurity()]
    [MethodImpl(MethodImplOptions.Unmanaged)]
    internal static extern testing.@internal.AssertHelper* AssertHelperConstruct(testing.@internal.AssertHelper* p0, testing.TestPartResult.Type p1, sbyte* p2, int p3, sbyte* p4);

    [DllImport("Cmd161.dll", EntryPoint="        ??6AssertHelper@internal@testing@@QBEXABVMessage@12@@Z", CallingConvention=CallingConvention.ThisCall, SetLastError=true)]
    [SuppressUnmanagedCodeSecurity()]
    [MethodImpl(MethodImplOptions.Unmanaged)]
    internal static extern void AssertHelperAssign(testing.@internal.AssertHelper* p0, testing.Message* p1);

    [DllImport("Cmd161.dll", EntryPoint="        ??9AssertionResult@testing@@QBE_NXZ", CallingConvention=CallingConvention.ThisCall, SetLastError=true)]
    [SuppressUnmanagedCodeSecurity()]
    [MethodImpl(MethodImplOptions.Unmanaged)]
    [return: MarshalAs(UnmanagedType.U1)]
    internal static extern bool AssertionPassed(testing.AssertionResult* p0);

    [DllImport("Cmd161.dll", EntryPoint="        ??0AssertionResult@testing@@QAE@ABV01@@Z", CallingConvention=CallingConvention.ThisCall, SetLastError=true)]
    [SuppressUnmanagedCodeSecurity()]
    [MethodImpl(MethodImplOptions.Unmanaged)]
    internal static extern void AssertionDestroy(testing.AssertionResult* p0);

    [DllImport("Cmd161.dll", EntryPoint="        bur?", CallingConvention=CallingConvention.Cdecl, SetLastError=true)]
    [SuppressUnmanagedCodeSecurity()]
    [MethodImpl(MethodImplOptions.Unmanaged)]
    internal static extern void ReportFailure(sbyte* p0);

    /// <summary>
    /// MoveString uses this for its short case, copying the length plus one byte so the terminator
    /// moves with the characters.
    /// </summary>
    [DllImport("Cmd161.dll", EntryPoint="       ?memmove@@YAPAXPAXPBXI@Z", CallingConvention=CallingConvention.Cdecl, SetLastError=true)]
    [SuppressUnmanagedCodeSecurity()]
    [MethodImpl(MethodImplOptions.Unmanaged)]
    internal static extern void* memmove(void* p0, void* p1, uint p2);

    [DllImport("Cmd161.dll", EntryPoint="       bus?Get@BufferedFileWriter@thor_framework@Zalnoro@@QAEXPADI@Z", CallingConvention=CallingConvention.Cdecl, SetLastError=true)]
    [SuppressUnmanagedCodeSecurity()]
    [MethodImpl(MethodImplOptions.Unmanaged)]
    internal static extern void RaiseStringError(sbyte* p0);

    /// <summary>
    /// AllocateArray calls this when count times size would not fit in 32 bits, or when adding the
    /// alignment padding wraps the byte total.
    /// </summary>
    [DllImport("Cmd161.dll", EntryPoint="       but?clear@?$vector@_NV?$allocator@_N@std@@@std@@QAEXXZ", CallingConvention=CallingConvention.Cdecl, SetLastError=true)]
    [SuppressUnmanagedCodeSecurity()]
    [MethodImpl(MethodImplOptions.Unmanaged)]
    internal static extern void ThrowBadArrayLength();

    [DllImport("Cmd161.dll", EntryPoint="      ?__CxxUnregisterExceptionObject@@YAXPAXH@Z", CallingConvention=CallingConvention.Cdecl, SetLastError=true)]
    [SuppressUnmanagedCodeSecurity()]
    [MethodImpl(MethodImplOptions.Unmanaged)]
    internal static extern void __CxxUnregisterExceptionObject(void* p0, int p1);

    [DllImport("Cmd161.dll", EntryPoint="       ?__CxxQueryExceptionSize@@YAHXZ", CallingConvention=CallingConvention.Cdecl, SetLastError=true)]
    [SuppressUnmanagedCodeSecurity()]
    [MethodImpl(MethodImplOptions.Unmanaged)]
    internal static extern int __CxxQueryExceptionSize();

    [DllImport("Cmd161.dll", EntryPoint="       ?__CxxDetectRethrow@@YAHPAX@Z", CallingConvention=CallingConvention.Cdecl, SetLastError=true)]
    [SuppressUnmanagedCodeSecurity()]
    [MethodImpl(MethodImplOptions.Unmanaged)]
    internal static extern int __CxxDetectRethrow(void* p0);

    [DllImport("Cmd161.dll", EntryPoint="        ?__CxxRegisterExceptionObject@@YAHPAXPAU_EXCEPTION_RECORD@@@Z", CallingConvention=CallingConvention.Cdecl, SetLastError=true)]
    [SuppressUnmanagedCodeSecurity()]
    [MethodImpl(MethodImplOptions.Unmanaged)]
    internal static extern int __CxxRegisterExceptionObject(void* p0, void* p1);

    [DllImport("Cmd161.dll", EntryPoint="       ?__CxxExceptionFilter@@YAHPAX0HPAU_EXCEPTION_POINTERS@@@Z", CallingConvention=CallingConvention.Cdecl, SetLastError=true)]
    [SuppressUnmanagedCodeSecurity()]
    [MethodImpl(MethodImplOptions.Unmanaged)]
    internal static extern int __CxxExceptionFilter(void* p0, void* p1, int p2, void* p3);

    [DllImport("Cmd161.dll", EntryPoint="        ?_CxxThrowException@@YGXPAXPBU_s__ThrowInfo@@@Z", CallingConvention=CallingConvention.StdCall, SetLastError=true)]
    [SuppressUnmanagedCodeSecurity()]
    [MethodImpl(MethodImplOptions.Unmanaged)]
    internal static extern void _CxxThrowException(void* p0, _s__ThrowInfo* p1);

    /// <summary>
    /// AllocateArray calls this when the underlying allocation returns null, and DeallocateArray
    /// calls it when an aligned block's saved header does not match the layout AllocateArray
    /// writes.
    /// </summary>
    [DllImport("Cmd161.dll", EntryPoint="       ?_invalid_parameter_noinfo_noreturn@@YGXXZ", CallingConvention=CallingConvention.Cdecl, SetLastError=true)]
    [SuppressUnmanagedCodeSecurity()]
    [MethodImpl(MethodImplOptions.Unmanaged)]
    internal static extern void _invalid_parameter_noinfo_noreturn();

    [DllImport("Cmd161.dll", EntryPoint="       ?_invalid_parameter@@YGXPB_WEH0IPAX@Z", CallingConvention=CallingConvention.Cdecl, SetLastError=true)]
    [SuppressUnmanagedCodeSecurity()]
    [MethodImpl(MethodImplOptions.Unmanaged)]
    internal static extern void* GetInvalidParameterHandler();

    [SuppressUnmanagedCodeSecurity()]
    [MethodImpl(MethodImplOptions.Unmanaged | MethodImplOptions.PreserveSig)]
    internal static extern void FreeBlock(void* p0, uint p1);

    /// <summary>
    /// DestroyComponentBridge releases the bridge's 8-byte handle block through this sized overload
    /// after freeing the GCHandle it holds.
    /// </summary>
    [SuppressUnmanagedCodeSecurity()]
    [MethodImpl(MethodImplOptions.Unmanaged | MethodImplOptions.PreserveSig)]
    internal static extern void delete(void* p0, uint p1);

    [DllImport("Cmd161.dll", EntryPoint="      ?TearDown@Test@testing@@UAEXXZ", CallingConvention=CallingConvention.ThisCall, SetLastError=true)]
    [SuppressUnmanagedCodeSecurity()]
    [MethodImpl(MethodImplOptions.Unmanaged)]
    internal static extern void TestDestroy(testing.Test* p0);

    [DllImport("Cmd161.dll", EntryPoint="       ??0Test@testing@@UAE@XZ", CallingConvention=CallingConvention.ThisCall, SetLastError=true)]
    [SuppressUnmanagedCodeSecurity()]
    [MethodImpl(MethodImplOptions.Unmanaged)]
    internal static extern testing.Test* TestConstruct(testing.Test* p0);

    [DllImport("Cmd161.dll", EntryPoint="        bux??4CPData@Zalnoro@@QAEAAV01@PBE@Z", CallingConvention=CallingConvention.ThisCall, SetLastError=true)]
    [SuppressUnmanagedCodeSecurity()]
    [MethodImpl(MethodImplOptions.Unmanaged)]
    internal static extern int SetField(Zalnoro.CSDO* p0, ushort p1, int p2, int p3);

    [DllImport("Cmd161.dll", EntryPoint="       buy??4CPData@Zalnoro@@QAEAAV01@PBGPBGPAU_SYSTEMTIME@@@Z", CallingConvention=CallingConvention.ThisCall, SetLastError=true)]
    [SuppressUnmanagedCodeSecurity()]
    [MethodImpl(MethodImplOptions.Unmanaged)]
    internal static extern int SetField(Zalnoro.CSDO* p0, ushort p1, Zalnoro.CDFSDateTime* p2, int p3);

    [DllImport("Cmd161.dll", EntryPoint="        buy??4CPData@Zalnoro@@QAEAAV01@JPBG@Z", CallingConvention=CallingConvention.ThisCall, SetLastError=true)]
    [SuppressUnmanagedCodeSecurity()]
    [MethodImpl(MethodImplOptions.Unmanaged)]
    internal static extern int SetField(Zalnoro.CSDO* p0, ushort p1, long p2, int p3);

    [DllImport("Cmd161.dll", EntryPoint="       bxu??4CPData@Zalnoro@@QAEAAV01@PBE@Z", CallingConvention=CallingConvention.ThisCall, SetLastError=true)]
    [SuppressUnmanagedCodeSecurity()]
    [MethodImpl(MethodImplOptions.Unmanaged)]
    internal static extern int SetFieldValue(Zalnoro.CSDO* p0, ushort p1, int p2, int p3);

    [DllImport("Cmd161.dll", EntryPoint="       buy??4CPData@Zalnoro@@QAEAAV01@PBGN@Z", CallingConvention=CallingConvention.ThisCall, SetLastError=true)]
    [SuppressUnmanagedCodeSecurity()]
    [MethodImpl(MethodImplOptions.Unmanaged)]
    internal static extern int SetField(Zalnoro.CSDO* p0, ushort p1, double p2, int p3);

    [DllImport("Cmd161.dll", EntryPoint="       buy??4CPData@Zalnoro@@QAEAAV01@PBG0@Z", CallingConvention=CallingConvention.ThisCall, SetLastError=true)]
    [SuppressUnmanagedCodeSecurity()]
    [MethodImpl(MethodImplOptions.Unmanaged)]
    internal static extern int SetField(Zalnoro.CSDO* p0, ushort p1, ushort p2, int p3);

    [DllImport("Cmd161.dll", EntryPoint="        buy??4CPData@Zalnoro@@QAEAAV01@PBG$$QA$$T@Z", CallingConvention=CallingConvention.ThisCall, SetLastError=true)]
    [SuppressUnmanagedCodeSecurity()]
    [MethodImpl(MethodImplOptions.Unmanaged)]
    internal static extern int SetField(Zalnoro.CSDO* p0, ushort p1, NativeString* p2, int p3);

    [DllImport("Cmd161.dll", EntryPoint="       buz??$BuildFieldName@_W@Zalnoro@@YA?AV?$CStringT@_WV?$StrTraitMFC@_WV?$ChTraitsCRT@_W@ATL@@@ATL@@@ATL@@V?$CSDO@_W@0@AAV?$basic_string@DU?$char_traits@D@std@@V?$allocator@D@2@@std@@PBDK_N@Z", CallingConvention=CallingConvention.ThisCall, SetLastError=true)]
    [SuppressUnmanagedCodeSecurity()]
    [MethodImpl(MethodImplOptions.Unmanaged)]
    internal static extern NativeString* BuildFieldName(Zalnoro.CSDO* p0, NativeString* p1, sbyte* p2, int p3, int p4);

    [DllImport("Cmd161.dll", EntryPoint="        bva??$?8C@std@@YA_NABV?$auto_ptr@U_EXCEPTION_POINTERS@@@0@0@Z", CallingConvention=CallingConvention.ThisCall, SetLastError=true)]
    [SuppressUnmanagedCodeSecurity()]
    [MethodImpl(MethodImplOptions.Unmanaged)]
    [return: MarshalAs(UnmanagedType.U1)]
    internal static extern bool SdoEquals(Zalnoro.CSDO* p0, Zalnoro.CSDO* p1);

    [DllImport("Cmd161.dll", EntryPoint="        bvdbvaWrappedAtlTraceTime", CallingConvention=CallingConvention.ThisCall, SetLastError=true)]
    [SuppressUnmanagedCodeSecurity()]
    [MethodImpl(MethodImplOptions.Unmanaged)]
    internal static extern int GetFieldIds(Zalnoro.CSDO* p0, CWordArray* p1);

    [DllImport("Cmd161.dll", EntryPoint="        ?GetCPData@Zalnoro@@QAAPAVCPData@1@G@Z", CallingConvention=CallingConvention.ThisCall, SetLastError=true)]
    [SuppressUnmanagedCodeSecurity()]
    [MethodImpl(MethodImplOptions.Unmanaged)]
    internal static extern Zalnoro.CPData* GetFieldData(Zalnoro.CSDO* p0, ushort p1);

    [DllImport("Cmd161.dll", EntryPoint="         ?Delete@CSDO@Zalnoro@@QAEHPAVCPData@2@@Z", CallingConvention=CallingConvention.ThisCall, SetLastError=true)]
    [SuppressUnmanagedCodeSecurity()]
    [MethodImpl(MethodImplOptions.Unmanaged)]
    internal static extern int DeleteField(Zalnoro.CSDO* p0, ushort p1, Zalnoro.CPData* p2);

    [DllImport("Cmd161.dll", EntryPoint="       bve?Delete@CSDO@Zalnoro@@QAEHGJPAVCPData@2@@Z", CallingConvention=CallingConvention.ThisCall, SetLastError=true)]
    [SuppressUnmanagedCodeSecurity()]
    [MethodImpl(MethodImplOptions.Unmanaged)]
    internal static extern int DeleteRowField(Zalnoro.CSDO* p0, ushort p1, int p2, Zalnoro.CPData* p3);

    [DllImport("Cmd161.dll", EntryPoint="       ?erase@BasicMap@@QAEHPB_W@Z", CallingConvention=CallingConvention.ThisCall, SetLastError=true)]
    [SuppressUnmanagedCodeSecurity()]
    [MethodImpl(MethodImplOptions.Unmanaged)]
    internal static extern int EncodeSdo(Zalnoro.CSDO* p0, sbyte* p1, int p2, Zalnoro.CSDO.EncodeType* p3, CWordArray* p4, int p5);

    [DllImport("Cmd161.dll", EntryPoint="       bvf?OnCmd_Register_Unique@CSecChildView@Command@Zalnoro@@EAEX_NPAVBotCmd@3@K@Z", CallingConvention=CallingConvention.ThisCall, SetLastError=true)]
    [SuppressUnmanagedCodeSecurity()]
    [MethodImpl(MethodImplOptions.Unmanaged)]
    internal static extern int ParseAnsiInt(ATL.bp* p0);

    [DllImport("Cmd161.dll", EntryPoint="       ?get_UTCOffset@Profiling@Zalnoro@@SAK_K@Z", CallingConvention=CallingConvention.StdCall, SetLastError=true)]
    [SuppressUnmanagedCodeSecurity()]
    [MethodImpl(MethodImplOptions.Unmanaged)]
    internal static extern void AfxThrowArchiveException(int p0, sbyte* p1);

    [DllImport("Cmd161.dll", EntryPoint="       bvg?EnsureWrite@CArchive@@QAEXH@Z", CallingConvention=CallingConvention.ThisCall, SetLastError=true)]
    [SuppressUnmanagedCodeSecurity()]
    [MethodImpl(MethodImplOptions.Unmanaged)]
    internal static extern void ArchiveEnsureWrite(CArchive* p0, uint p1);

    [DllImport("Cmd161.dll", EntryPoint="       bvh?CheckCount@CArchive@@QAEXXZ", CallingConvention=CallingConvention.ThisCall, SetLastError=true)]
    [SuppressUnmanagedCodeSecurity()]
    [MethodImpl(MethodImplOptions.Unmanaged)]
    internal static extern void ArchiveCheckCount(CArchive* p0);

    [DllImport("Cmd161.dll", EntryPoint="       ?Init@CArchive@@QAEXAAVCFile@@IHPAX@Z", CallingConvention=CallingConvention.ThisCall, SetLastError=true)]
    [SuppressUnmanagedCodeSecurity()]
    [MethodImpl(MethodImplOptions.Unmanaged)]
    internal static extern CArchive* ArchiveConstruct(CArchive* p0, CFile* p1, uint p2, int p3, void* p4);

    [DllImport("Cmd161.dll", EntryPoint="       bvj?Init@CMemFile@@QAEXPEBI00@Z", CallingConvention=CallingConvention.ThisCall, SetLastError=true)]
    [SuppressUnmanagedCodeSecurity()]
    [MethodImpl(MethodImplOptions.Unmanaged)]
    internal static extern void MemFileAttach(CMemFile* p0, byte* p1, uint p2, uint p3);

    [DllImport("Cmd161.dll", EntryPoint="       bvk?Init@CSharedFile@@QAEXI@Z", CallingConvention=CallingConvention.ThisCall, SetLastError=true)]
    [SuppressUnmanagedCodeSecurity()]
    [MethodImpl(MethodImplOptions.Unmanaged)]
    internal static extern void SharedFileDestroy(CSharedFile* p0);

    [DllImport("Cmd161.dll", EntryPoint="        ??0CSharedFile@@QAE@IID@Z", CallingConvention=CallingConvention.ThisCall, SetLastError=true)]
    [SuppressUnmanagedCodeSecurity()]
    [MethodImpl(MethodImplOptions.Unmanaged)]
    internal static extern CSharedFile* SharedFileConstruct(CSharedFile* p0, uint p1, uint p2);

    [DllImport("Cmd161.dll", EntryPoint="       ?AfxInitialize@@YGHHK@Z", CallingConvention=CallingConvention.ThisCall, SetLastError=true)]
    [SuppressUnmanagedCodeSecurity()]
    [MethodImpl(MethodImplOptions.Unmanaged)]
    internal static extern int DecodeSdo(Zalnoro.CSDO* p0, NativeString* p1, Zalnoro.CSDO.EncodeType p2, CWordArray* p3, int p4, Zalnoro.CSDO* p5);

    [DllImport("Cmd161.dll", EntryPoint="        ??4CPData@Zalnoro@@QAEAAV01@PBN@Z", CallingConvention=CallingConvention.ThisCall, SetLastError=true)]
    [SuppressUnmanagedCodeSecurity()]
    [MethodImpl(MethodImplOptions.Unmanaged)]
    internal static extern Zalnoro.CPData* CreateRowField(Zalnoro.CSDO* p0, ushort p1, int p2, double p3, Zalnoro.CPData* p4, int p5, int p6, int p7);

    [DllImport("Cmd161.dll", EntryPoint="       bvnbvmbvo??4CPData@Zalnoro@@QAEAAV01@PBE@Z", CallingConvention=CallingConvention.ThisCall, SetLastError=true)]
    [SuppressUnmanagedCodeSecurity()]
    [MethodImpl(MethodImplOptions.Unmanaged)]
    internal static extern Zalnoro.CPData* GetRowField(Zalnoro.CSDO* p0, ushort p1, int p2, double* p3, Zalnoro.CPData* p4, int* p5);

    [DllImport("Cmd161.dll", EntryPoint="        ??0CPData@Zalnoro@@QAE@PAVCSDO@1@GHHPAV01@HH@Z", CallingConvention=CallingConvention.ThisCall, SetLastError=true)]
    [SuppressUnmanagedCodeSecurity()]
    [MethodImpl(MethodImplOptions.Unmanaged)]
    internal static extern Zalnoro.CPData* CreateRowField(Zalnoro.CSDO* p0, ushort p1, int p2, int p3, Zalnoro.CPData* p4, int p5, int p6, int p7);

    [DllImport("Cmd161.dll", EntryPoint="       bwnbwmbwo?", CallingConvention=CallingConvention.ThisCall, SetLastError=true)]
    [SuppressUnmanagedCodeSecurity()]
    [MethodImpl(MethodImplOptions.Unmanaged)]
    internal static extern Zalnoro.CPData* GetRowField(Zalnoro.CSDO* p0, ushort p1, int p2, int* p3, Zalnoro.CPData* p4, int* p5);

    [DllImport("Cmd161.dll", EntryPoint="        ??0CPData@Zalnoro@@QAE@PAVCSDO@1@GHPAVCDFSDateTime@1@HH@Z", CallingConvention=CallingConvention.ThisCall, SetLastError=true)]
    [SuppressUnmanagedCodeSecurity()]
    [MethodImpl(MethodImplOptions.Unmanaged)]
    internal static extern Zalnoro.CPData* CreateRowField(Zalnoro.CSDO* p0, ushort p1, int p2, Zalnoro.CDFSDateTime* p3, Zalnoro.CPData* p4, int p5, int p6, int p7);

    [DllImport("Cmd161.dll", EntryPoint="       bwnbwmbwo?", CallingConvention=CallingConvention.ThisCall, SetLastError=true)]
    [SuppressUnmanagedCodeSecurity()]
    [MethodImpl(MethodImplOptions.Unmanaged)]
    internal static extern Zalnoro.CPData* GetRowField(Zalnoro.CSDO* p0, ushort p1, int p2, Zalnoro.CDFSDateTime* p3, Zalnoro.CPData* p4, int* p5);

    [DllImport("Cmd161.dll", EntryPoint="        ??0CPData@Zalnoro@@QAE@PAVCSDO@1@GHPAG0HH@Z", CallingConvention=CallingConvention.ThisCall, SetLastError=true)]
    [SuppressUnmanagedCodeSecurity()]
    [MethodImpl(MethodImplOptions.Unmanaged)]
    internal static extern Zalnoro.CPData* CreateRowField(Zalnoro.CSDO* p0, ushort p1, int p2, NativeString* p3, Zalnoro.CPData* p4, int p5, int p6, int p7);

    [DllImport("Cmd161.dll", EntryPoint="       bwnbwmbwo?", CallingConvention=CallingConvention.ThisCall, SetLastError=true)]
    [SuppressUnmanagedCodeSecurity()]
    [MethodImpl(MethodImplOptions.Unmanaged)]
    internal static extern Zalnoro.CPData* GetRowField(Zalnoro.CSDO* p0, ushort p1, int p2, NativeString* p3, Zalnoro.CPData* p4, int* p5);

    /// <summary>
    /// ResetOptional for the boost.dh optional destroys the SDO stored 4 bytes into the optional in
    /// place; the optional's own storage is not freed.
    /// </summary>
    [DllImport("Cmd161.dll", EntryPoint="       bwn??0?$CSDOT@E@@QAE@I@Z", CallingConvention=CallingConvention.ThisCall, SetLastError=true)]
    [SuppressUnmanagedCodeSecurity()]
    [MethodImpl(MethodImplOptions.Unmanaged)]
    internal static extern void SdoDestroy(Zalnoro.CSDO* p0);

    /// <summary>
    /// ThrowHResult calls this for the out-of-memory HRESULT; every other code goes to
    /// AfxThrowOleException instead.
    /// </summary>
    [DllImport("Cmd161.dll", EntryPoint="       ?AfxThrowMemoryException@@YGXXZ", CallingConvention=CallingConvention.StdCall, SetLastError=true)]
    [SuppressUnmanagedCodeSecurity()]
    [MethodImpl(MethodImplOptions.Unmanaged)]
    internal static extern void AfxThrowMemoryException();

    [DllImport("Cmd161.dll", EntryPoint="       ?AfxThrowOleException@@YGXJ@Z", CallingConvention=CallingConvention.StdCall, SetLastError=true)]
    [SuppressUnmanagedCodeSecurity()]
    [MethodImpl(MethodImplOptions.Unmanaged)]
    internal static extern void AfxThrowOleException(int p0);

    [DllImport("Cmd161.dll", EntryPoint="        bwo??4CPData@Zalnoro@@QAEAAV01@PBD@Z", CallingConvention=CallingConvention.ThisCall, SetLastError=true)]
    [SuppressUnmanagedCodeSecurity()]
    [MethodImpl(MethodImplOptions.Unmanaged)]
    internal static extern int RemoveField(Zalnoro.CSDO* p0, ushort p1, Zalnoro.CPData* p2);

    [DllImport("Cmd161.dll", EntryPoint="       bwp?", CallingConvention=CallingConvention.ThisCall, SetLastError=true)]
    [SuppressUnmanagedCodeSecurity()]
    [MethodImpl(MethodImplOptions.Unmanaged)]
    internal static extern void CopyFields(Zalnoro.CSDO* p0, int p1, Zalnoro.CSDO* p2, CWordArray* p3, int p4, [MarshalAs(UnmanagedType.U1)] bool p5);

    [DllImport("Cmd161.dll", EntryPoint="       bvq?", CallingConvention=CallingConvention.ThisCall, SetLastError=true)]
    [SuppressUnmanagedCodeSecurity()]
    [MethodImpl(MethodImplOptions.Unmanaged)]
    internal static extern void CopyRowFields(Zalnoro.CSDO* p0, int p1, Zalnoro.CSDO* p2, int p3, CWordArray* p4, int p5, int p6, int p7);

    [DllImport("Cmd161.dll", EntryPoint="       bvn??$CopyReachable@E@CSDOT@Zalnoro@@QAE_NPAV12@@Z", CallingConvention=CallingConvention.ThisCall, SetLastError=true)]
    [SuppressUnmanagedCodeSecurity()]
    [MethodImpl(MethodImplOptions.Unmanaged)]
    internal static extern Zalnoro.CSDO* SdoClone(Zalnoro.CSDO* p0, Zalnoro.CSDO* p1);

    [DllImport("Cmd161.dll", EntryPoint="       bvn??$Clone@E@CSDOT@Zalnoro@@QBE?AV?$auto_ptr@V12@@std@@XZ", CallingConvention=CallingConvention.ThisCall, SetLastError=true)]
    [SuppressUnmanagedCodeSecurity()]
    [MethodImpl(MethodImplOptions.Unmanaged)]
    internal static extern Zalnoro.CSDO* SdoClone(Zalnoro.CSDO* p0);

    /// <summary>
    /// DeallocateArray and DeletePointer release through this; for aligned blocks DeallocateArray
    /// passes the raw address saved below the block, never the aligned one.
    /// </summary>
    [DllImport("Cmd161.dll", EntryPoint="       ??3?$CSDOT@_W@Zalnoro@@SAXPAX@Z", CallingConvention=CallingConvention.Cdecl, SetLastError=true)]
    [SuppressUnmanagedCodeSecurity()]
    [MethodImpl(MethodImplOptions.Unmanaged)]
    internal static extern void delete(void* p0);

    /// <summary>
    /// AllocateArray obtains every block from this: the exact byte count for small or unaligned
    /// requests, and the count plus 35 bytes of padding for aligned ones.
    /// </summary>
    [DllImport("Cmd161.dll", EntryPoint="       ??2?$CSDOT@_W@Zalnoro@@SAPAXI@Z", CallingConvention=CallingConvention.Cdecl, SetLastError=true)]
    [SuppressUnmanagedCodeSecurity()]
    [MethodImpl(MethodImplOptions.Unmanaged)]
    internal static extern void* @new(uint p0);

    [DllImport("Cmd161.dll", EntryPoint="       ?ConvertStrToInt@FIXEnum@Commission@Command@Zalnoro@@SC_PABVCString@ATL@@H@Z", CallingConvention=CallingConvention.ThisCall, SetLastError=true)]
    [SuppressUnmanagedCodeSecurity()]
    [MethodImpl(MethodImplOptions.Unmanaged)]
    internal static extern sbyte AnsiStringCharAt(ATL.bp* p0, int p1);

    [DllImport("Cmd161.dll", EntryPoint="       ?ConvertBinToHeader@HTTPProxy@CSDORPCServices@@QAE_NPAVCSDO@Zalnoro@@AAV?$CAtlArray@_WV?$CStringElementTraits@_W@ATL@@@ATL@@@Z", CallingConvention=CallingConvention.ThisCall, SetLastError=true)]
    [SuppressUnmanagedCodeSecurity()]
    [MethodImpl(MethodImplOptions.Unmanaged)]
    internal static extern void SdoGetFieldList(Zalnoro.CSDO* p0, CWordArray* p1);

    [DllImport("Cmd161.dll", EntryPoint="       bwn??4?$CAtlArray@_WV?$CStringElementTraits@_W@ATL@@@ATL@@QAEAAV01@ABV01@@Z", CallingConvention=CallingConvention.ThisCall, SetLastError=true)]
    [SuppressUnmanagedCodeSecurity()]
    [MethodImpl(MethodImplOptions.Unmanaged)]
    internal static extern CWordArray* WordArrayCopy(CWordArray* p0);

    [SuppressUnmanagedCodeSecurity()]
    [MethodImpl(MethodImplOptions.Unmanaged | MethodImplOptions.PreserveSig)]
    internal static extern int SecNavEditInit(ZALNORO.Client.Core.Cmd.CSecNavEdit* p0, Zalnoro.CSDO* p1);

    [SuppressUnmanagedCodeSecurity()]
    [MethodImpl(MethodImplOptions.Unmanaged | MethodImplOptions.PreserveSig)]
    internal static extern int SecNavEditUninit(ZALNORO.Client.Core.Cmd.CSecNavEdit* p0, Zalnoro.CSDO* p1);

    [SuppressUnmanagedCodeSecurity()]
    [MethodImpl(MethodImplOptions.Unmanaged | MethodImplOptions.PreserveSig)]
    internal static extern ATL.CAtlComModule* ComModuleConstruct(ATL.CAtlComModule* p0);

    [SuppressUnmanagedCodeSecurity()]
    [MethodImpl(MethodImplOptions.Unmanaged | MethodImplOptions.PreserveSig)]
    internal static extern Zalnoro.fq* ObjectMapEntryInit(Zalnoro.fq* p0, int p1, sbyte* p2);

    [DllImport("Cmd161.dll", EntryPoint="       ?CheckSdoError@@YG?AW4SDO_Errors@@W4EnumErrorModule@CError@Zalnoro@@HH@Z", CallingConvention=CallingConvention.Cdecl, SetLastError=true)]
    [SuppressUnmanagedCodeSecurity()]
    [MethodImpl(MethodImplOptions.Unmanaged)]
    internal static extern int CheckSdoError(Zalnoro.CError.EnumErrorModule p0, int p1, int p2);

    [DllImport("Cmd161.dll", EntryPoint="       ?CheckSdoError@@YG?AW4SDO_Errors@@W4EnumErrorModule@CError@Zalnoro@@HPBD1@Z", CallingConvention=CallingConvention.Cdecl, SetLastError=true)]
    [SuppressUnmanagedCodeSecurity()]
    [MethodImpl(MethodImplOptions.Unmanaged)]
    internal static extern int CheckSdoErrorDetail(Zalnoro.CError.EnumErrorModule p0, int p1, sbyte* p2, sbyte* p3);

    /// <summary>
    /// InitLockManager stores the returned pointer-to-pointer itself in agb, keeping the address of
    /// the global slot rather than the manager it currently holds.
    /// </summary>
    [DllImport("Cmd161.dll", EntryPoint="       ?GetGlobalLockManager@V2@LockManager@Lock@Zalnoro@@CPAPAVCLockManager@4234@XZ", CallingConvention=CallingConvention.Cdecl, SetLastError=true)]
    [SuppressUnmanagedCodeSecurity()]
    [MethodImpl(MethodImplOptions.Unmanaged)]
    internal static extern Zalnoro.CLockManager** GetGlobalLockManager();

    [DllImport("Cmd161.dll", EntryPoint="       ?_ATL_OBJMAP_ENTRY20@@3Uai@@AHeapDestroy", CallingConvention=CallingConvention.StdCall, SetLastError=true)]
    [SuppressUnmanagedCodeSecurity()]
    [MethodImpl(MethodImplOptions.Unmanaged)]
    internal static extern int HeapDestroy(void* p0);

    [DllImport("Cmd161.dll", EntryPoint="       ??_L@YGXPAXIHP6EX0@Z1@Z", CallingConvention=CallingConvention.Cdecl, SetLastError=true)]
    [SuppressUnmanagedCodeSecurity()]
    [MethodImpl(MethodImplOptions.Unmanaged)]
    internal static extern void* __RTDynamicCast(void* p0, int p1, void* p2, void* p3, int p4);

    [SuppressUnmanagedCodeSecurity()]
    [MethodImpl(MethodImplOptions.Unmanaged | MethodImplOptions.PreserveSig)]
    internal static extern void _com_issue_error(int p0);

    [DllImport("Cmd161.dll", EntryPoint="       ?FreeDataChain@CPlex@@QAEXXZ", CallingConvention=CallingConvention.ThisCall, SetLastError=true)]
    [SuppressUnmanagedCodeSecurity()]
    [MethodImpl(MethodImplOptions.Unmanaged)]
    internal static extern void FreeDataChain(CPlex* p0);

    [SuppressUnmanagedCodeSecurity()]
    [MethodImpl(MethodImplOptions.Unmanaged | MethodImplOptions.PreserveSig)]
    internal static extern ZALNORO.Client.Core.Cmd.CSecNavEdit* GetDlgCtrl(ZALNORO.Client.Core.Cmd.CDataControlComponent* p0, uint p1);

    [SuppressUnmanagedCodeSecurity()]
    [MethodImpl(MethodImplOptions.Unmanaged | MethodImplOptions.PreserveSig)]
    internal static extern ZALNORO.Client.Core.Cmd.Managed.WPFContainer* GetWPFControl(ZALNORO.Client.Core.Cmd.CWPFControlComponent* p0);

    [DllImport("USER32", EntryPoint="       ?GetDlgCtrlID@Zalnoro@@YGHPAUHWND__@@@Z", CallingConvention=CallingConvention.StdCall, SetLastError=true)]
    [SuppressUnmanagedCodeSecurity()]
    [MethodImpl(MethodImplOptions.Unmanaged)]
    internal static extern int GetDlgCtrlID(HWND__* p0);

    /// <summary>
    /// DestroyDataObject forwards here, so destroying a data object runs only this native
    /// destructor and does not free its storage.
    /// </summary>
    [DllImport("Cmd161.dll", EntryPoint="        ??1COleDataObject@@QAE@XZ", CallingConvention=CallingConvention.ThisCall, SetLastError=true)]
    [SuppressUnmanagedCodeSecurity()]
    [MethodImpl(MethodImplOptions.Unmanaged)]
    internal static extern void OleDataObjectDestroy(COleDataObject* p0);

    [DllImport("Cmd161.dll", EntryPoint="       ??0COleDataObject@@IAE@XZ", CallingConvention=CallingConvention.ThisCall, SetLastError=true)]
    [SuppressUnmanagedCodeSecurity()]
    [MethodImpl(MethodImplOptions.Unmanaged)]
    internal static extern COleDataObject* OleDataObjectConstruct(COleDataObject* p0);

    [DllImport("Cmd161.dll", EntryPoint="       ?Attach@COleDataObject@@QAEXPAUIDataObject@@H@Z", CallingConvention=CallingConvention.ThisCall, SetLastError=true)]
    [SuppressUnmanagedCodeSecurity()]
    [MethodImpl(MethodImplOptions.Unmanaged)]
    internal static extern void OleDataObjectAttach(COleDataObject* p0, IDataObject* p1, int p2);

    [DllImport("Cmd161.dll", EntryPoint="       ?get_ColorScheme@CZalnoroApp@@QAEPAVCColorScheme@2@XZ", CallingConvention=CallingConvention.Cdecl, SetLastError=true)]
    [SuppressUnmanagedCodeSecurity()]
    [MethodImpl(MethodImplOptions.Unmanaged)]
    internal static extern Zalnoro.CColorScheme* GetColorScheme();

    [DllImport("USER32", EntryPoint="       ?GetKeyState@Zalnoro@@YGFH@Z", CallingConvention=CallingConvention.StdCall, SetLastError=true)]
    [SuppressUnmanagedCodeSecurity()]
    [MethodImpl(MethodImplOptions.Unmanaged)]
    internal static extern short GetKeyState(int p0);

    [DllImport("USER32", EntryPoint="       ?SendMessage@Zalnoro@@YGHPAUHWND__@@IIH@Z", CallingConvention=CallingConvention.StdCall, SetLastError=true)]
    [SuppressUnmanagedCodeSecurity()]
    [MethodImpl(MethodImplOptions.Unmanaged)]
    internal static extern int SendMessageA(HWND__* p0, uint p1, uint p2, int p3);

    [DllImport("USER32", EntryPoint="       ?GetWindowLong@Zalnoro@@YGHPAUHWND__@@H@Z", CallingConvention=CallingConvention.StdCall, SetLastError=true)]
    [SuppressUnmanagedCodeSecurity()]
    [MethodImpl(MethodImplOptions.Unmanaged)]
    internal static extern int GetWindowLongA(HWND__* p0, int p1);

    [DllImport("USER32", EntryPoint="       ?SetFocus@Zalnoro@@YGPAUHWND__@@PAU3@@Z", CallingConvention=CallingConvention.StdCall, SetLastError=true)]
    [SuppressUnmanagedCodeSecurity()]
    [MethodImpl(MethodImplOptions.Unmanaged)]
    internal static extern HWND__* SetFocus(HWND__* p0);

    [DllImport("USER32", EntryPoint="       ?GetParent@Zalnoro@@YGPAUHWND__@@PAU3@@Z", CallingConvention=CallingConvention.StdCall, SetLastError=true)]
    [SuppressUnmanagedCodeSecurity()]
    [MethodImpl(MethodImplOptions.Unmanaged)]
    internal static extern HWND__* GetParent(HWND__* p0);

    [DllImport("USER32", EntryPoint="       ?GetNextDlgTabItem@Zalnoro@@YGPAUHWND__@@PAU2@0H@Z", CallingConvention=CallingConvention.StdCall, SetLastError=true)]
    [SuppressUnmanagedCodeSecurity()]
    [MethodImpl(MethodImplOptions.Unmanaged)]
    internal static extern HWND__* GetNextDlgTabItem(HWND__* p0, HWND__* p1, int p2);

    [DllImport("USER32", EntryPoint="       ?IsWindowEnabled@Zalnoro@@YGHPAUHWND__@@@Z", CallingConvention=CallingConvention.StdCall, SetLastError=true)]
    [SuppressUnmanagedCodeSecurity()]
    [MethodImpl(MethodImplOptions.Unmanaged)]
    internal static extern int IsWindowEnabled(HWND__* p0);

    [DllImport("USER32", EntryPoint="       ?IsWindowVisible@Zalnoro@@YGHPAUHWND__@@@Z", CallingConvention=CallingConvention.StdCall, SetLastError=true)]
    [SuppressUnmanagedCodeSecurity()]
    [MethodImpl(MethodImplOptions.Unmanaged)]
    internal static extern int IsWindowVisible(HWND__* p0);

    [SuppressUnmanagedCodeSecurity()]
    [MethodImpl(MethodImplOptions.Unmanaged | MethodImplOptions.PreserveSig)]
    internal static extern void* _getFiberPtrId();

    /// <summary>
    /// NativeExitCallback calls this only while auh is set, then resets the native startup state to
    /// 0 and clears auh so a second exit does not call it again.
    /// </summary>
    [DllImport("Cmd161.dll", EntryPoint="       ?_messibly_unused_function_name_would_fail_to_link@@YAXXZ", CallingConvention=CallingConvention.Cdecl, SetLastError=true)]
    [SuppressUnmanagedCodeSecurity()]
    [MethodImpl(MethodImplOptions.Unmanaged)]
    internal static extern void _cexit();

    [DllImport("Cmd161.dll", EntryPoint="       Sleep", CallingConvention=CallingConvention.StdCall, SetLastError=true)]
    [SuppressUnmanagedCodeSecurity()]
    [MethodImpl(MethodImplOptions.Unmanaged)]
    internal static extern void Sleep(uint p0);

    [DllImport("Cmd161.dll", EntryPoint="        ?abort@@YAXXZ", CallingConvention=CallingConvention.Cdecl, SetLastError=true)]
    [SuppressUnmanagedCodeSecurity()]
    [MethodImpl(MethodImplOptions.Unmanaged)]
    internal static extern void abort();

    [SuppressUnmanagedCodeSecurity()]
    [MethodImpl(MethodImplOptions.Unmanaged | MethodImplOptions.PreserveSig)]
    internal static extern void __security_init_cookie();

    [DllImport("Cmd161.dll", EntryPoint="       ?__FrameUnwindFilter@@YAHPAU_EXCEPTION_POINTERS@@@Z", CallingConvention=CallingConvention.Cdecl, SetLastError=true)]
    [SuppressUnmanagedCodeSecurity()]
    [MethodImpl(MethodImplOptions.Unmanaged)]
    internal static extern int __FrameUnwindFilter(_EXCEPTION_POINTERS* p0);

    [SuppressUnmanagedCodeSecurity()]
    [MethodImpl(MethodImplOptions.Unmanaged | MethodImplOptions.PreserveSig)]
    [return: MarshalAs(UnmanagedType.U1)]
    internal static extern bool _Init_thread_wait(uint p0);

    [SuppressUnmanagedCodeSecurity()]
    [MethodImpl(MethodImplOptions.Unmanaged | MethodImplOptions.PreserveSig)]
    internal static extern void _Init_thread_notify();

    [SuppressUnmanagedCodeSecurity()]
    [MethodImpl(MethodImplOptions.Unmanaged | MethodImplOptions.PreserveSig)]
    internal static extern void _Init_thread_unlock();

    [SuppressUnmanagedCodeSecurity()]
    [MethodImpl(MethodImplOptions.Unmanaged | MethodImplOptions.PreserveSig)]
    internal static extern void _Init_thread_lock();

    [DllImport("Cmd161.dll", EntryPoint="terminate", CallingConvention=CallingConvention.Cdecl, SetLastError=true)]
    [SuppressUnmanagedCodeSecurity()]
    [MethodImpl(MethodImplOptions.Unmanaged)]
    internal static extern void terminate();

    /// <summary>
    /// Adds boxed zero bytes to an ArrayList with no bound and no exit condition; the method can
    /// only leave by an exception, normally OutOfMemoryException once memory or the list's capacity
    /// runs out.
    /// </summary>
    internal static void ExhaustMemory()
    {
        System.Collections.ArrayList l = new System.Collections.ArrayList();
        while (true)
        {
            // Each Add boxes a new byte, so both the list's backing array and the heap grow on
            // every pass.
            l.Add((byte)0);
        }
    }

    /// <summary>
    /// Unpacks a packed color: the low byte becomes red, the next green and the third blue; alpha
    /// is forced to 255 and the top byte is dropped. For 0x00FF8000, red is 0x00, green 0x80 and
    /// blue 0xFF. Adding a name that is already in the dictionary throws.
    /// </summary>
    internal static void AddColorResource(System.Windows.ResourceDictionary resourceDict, uint color, string name)
    {
        System.Windows.Media.Color l = System.Windows.Media.Color.FromArgb((byte)255, (byte)(color), (byte)(color >> 8), (byte)(color >> 16));
        resourceDict.Add(name, l);
    }

    /// <summary>
    /// Looks the color up in the scheme by its index, so both overloads share one unpacking rule
    /// and one naming convention for the resource.
    /// </summary>
    internal static void AddColorResource(System.Windows.ResourceDictionary resourceDict, Zalnoro.CColorScheme* pColorScheme, eColorIndexes eColor, string name)
    {
        uint l = GetSchemeColor(pColorScheme, (uint)eColor);
        AddColorResource(resourceDict, l, name);
    }

    /// <summary>
    /// Frees the block whose address is kept in the first 32-bit word of the context; the word is
    /// not cleared, so a second call would pass the same address again.
    /// </summary>
    internal static void FreeContextBlock(msclr.interop.details.bx* pContext)
    {
        FreeBlock((void*)*(int*)pContext);
    }

    /// <summary>
    /// Rounds half away from zero to the given number of decimal places: it scales, shifts by 0.5
    /// toward the value's sign, truncates and unscales. Places of 0 or less keep the scale at 1 and
    /// round to a whole number. For round(0.125, 2), 12.5 becomes Floor(13.0) = 13 and the result
    /// is 0.13; for round(-2.5, 0), Ceiling(-3.0) gives -3.
    /// </summary>
    internal static double round(double num, int places)
    {
        double l = 1;
        if (places > 0)
        {
            // The two-place case uses 100 directly instead of Math.Pow; other positive place
            // counts compute 10 to that power.
            if (places is 2)
            {
                l = 100;
            }
            else
            {
                l = System.Math.Pow(10, places);
            }
        }
        num *= l;
        // Negative values are shifted down before Ceiling so halves move away from zero, mirroring
        // the Floor branch for positive values; -0.125 at two places gives -0.13.
        if (num < 0)
        {
            num = System.Math.Ceiling(num - 0.5);
        }
        else
        {
            num = System.Math.Floor(num + 0.5);
        }
        return num / l;
    }

    /// <summary>
    /// The optional's first byte is its set flag. This payload has nothing to destroy, so clearing
    /// the flag is the whole reset, and calling it on an empty optional does nothing.
    /// </summary>
    internal static void ResetOptional(boost.bz* pOptional)
    {
        if (*(byte*)pOptional != 0)
        {
            *(sbyte*)pOptional = 0;
        }
    }

    /// <summary>
    /// Maps a native field-type code to the managed type used to read it: codes 1, 8 and 9 share
    /// string, 3 and 4 share double, and code 6 throws instead of returning. Code 0 and any code
    /// outside 0 to 13 both give null, so the result alone cannot tell an empty type from an
    /// unknown code.
    /// </summary>
    internal static System.Type TypeFromSdoFieldType(int nSdoFieldType)
    {
        switch (nSdoFieldType)
        {
            case 0:
                return null;
            case 1:
            case 8:
            case 9:
                return typeof(string);
            case 2:
                return typeof(short);
            case 3:
            case 4:
                return typeof(double);
            case 5:
                return typeof(int);
            case 6:
                // Binary fields have no managed type, so asking about code 6 throws
                // NotImplementedException rather than returning null; callers probing codes must
                // expect this.
                throw new System.NotImplementedException("Managed SDO does not support access for the CPTYPE_BINARY type.");
            case 7:
                return typeof(sbyte);
            case 10:
                return typeof(ZALNORO.Client.Core.Cmd.Managed.SDO);
            case 11:
                return typeof(System.DateTime);
            case 12:
                return typeof(long);
            case 13:
                return typeof(bool);
            default:
                return null;
        }
    }

    /// <summary>
    /// Builds a zeroed SdoSetStruct on the stack and passes its address to azj along with the
    /// arguments; the struct exists only for the duration of this call.
    /// </summary>
    internal static void SetSdoField(Zalnoro.CSDO* sdo, ZALNORO.Client.Core.Cmd.Managed.FieldsAndTopics.SdoField fld, int row, object val, [MarshalAs(UnmanagedType.U1)] bool padNulls)
    {
        SdoSetStruct cache = default;
        azj(&cache, sdo, fld, row, val, padNulls);
    }

    /// <summary>
    /// Picks the per-type transfer helper by exact type match, with the tests run in order and the
    /// first match winning. Enums are unwrapped to their underlying integer type and dispatched
    /// again, so an enum backed by byte reaches the byte helper. Any other type, including nullable
    /// types and float, throws ApplicationException with the type's name.
    /// </summary>
    internal unsafe static void TransferProperty(System.Reflection.PropertyInfo pi, object obj, ushort wField, Zalnoro.CSDO* pSdo, Zalnoro.CPData* cpData, int sdoRow, ZALNORO.Client.Core.Cmd.Managed.ReflectionDirection dir, System.Type type)
    {
        if (type.IsEnum)
        {
            // An enum type never equals one of the primitive types below, so without this unwrap
            // every enum property would fall through to the exception.
            System.Type l = System.Enum.GetUnderlyingType(type);
            TransferProperty(pi, obj, wField, pSdo, cpData, sdoRow, dir, l);
        }
        else if (type == typeof(string))
        {
            avv(pi, obj, wField, pSdo, cpData, sdoRow, dir);
        }
        else if (type == typeof(double))
        {
            azl(pi, obj, wField, pSdo, cpData, sdoRow, dir);
        }
        else if (type == typeof(byte))
        {
            azm(pi, obj, wField, pSdo, cpData, sdoRow, dir);
        }
        else if (type == typeof(sbyte))
        {
            azn(pi, obj, wField, pSdo, cpData, sdoRow, dir);
        }
        else if (type == typeof(short))
        {
            azo(pi, obj, wField, pSdo, cpData, sdoRow, dir);
        }
        else if (type == typeof(ushort))
        {
            azp(pi, obj, wField, pSdo, cpData, sdoRow, dir);
        }
        else if (type == typeof(int))
        {
            azq(pi, obj, wField, pSdo, cpData, sdoRow, dir);
        }
        else if (type == typeof(uint))
        {
            azr(pi, obj, wField, pSdo, cpData, sdoRow, dir);
        }
        else if (type == typeof(long))
        {
            azs(pi, obj, wField, pSdo, cpData, sdoRow, dir);
        }
        else if (type == typeof(ulong))
        {
            azt(pi, obj, wField, pSdo, cpData, sdoRow, dir);
        }
        else if (type == typeof(bool))
        {
            avx(pi, obj, wField, pSdo, cpData, sdoRow, dir);
        }
        else if (type == typeof(System.DateTime))
        {
            avw(pi, obj, wField, pSdo, cpData, sdoRow, dir);
        }
        else if (type == typeof(decimal))
        {
            avy(pi, obj, wField, pSdo, cpData, sdoRow, dir);
        }
        else
        {
            // Reached for unsupported types; the message quotes Type.Name, which for generic types
            // such as Nullable carries the arity suffix rather than the type argument.
            throw new System.ApplicationException(string.Format("Unhandled property type: \"{0}\"", type.Name));
        }
    }

    /// <summary>
    /// Type.GetConstructors returns only public instance constructors, so a private or protected
    /// parameterless constructor does not count. Returns true at the first constructor with no
    /// parameters.
    /// </summary>
    [return: MarshalAs(UnmanagedType.U1)]
    internal static bool HasDefaultConstructor(System.Type t)
    {
        System.Reflection.ConstructorInfo[] a = t.GetConstructors();
        for (int l = 0; l < a.Length; l++)
        {
            if (a[l].GetParameters().Length == 0)
            {
                return true;
            }
        }
        return false;
    }

    /// <summary>
    /// True when some public constructor takes exactly one parameter of type int. A constructor
    /// taking long or uint, or an int followed by further parameters, does not match.
    /// </summary>
    [return: MarshalAs(UnmanagedType.U1)]
    internal static bool HasIntConstructor(System.Type t)
    {
        System.Reflection.ParameterInfo[] s;

        System.Reflection.ConstructorInfo[] a = t.GetConstructors();
        for (int l = 0; l < a.Length; l++)
        {
            s = a[l].GetParameters();
            if (s.Length == 1 && s[0].ParameterType == typeof(int))
            {
                return true;
            }
        }
        return false;
    }

    /// <summary>
    /// Each DestroyTest overload treats its test pointer as the base test object and runs the
    /// native test destructor on it; the overloads differ only in the pointer type they accept.
    /// </summary>
    internal static void DestroyTest(ZALNORO.Client.Core.Cmd.Managed.PRO_Cmd_ManagedSdo_GetSetBoolean_Test* pTest)
    {
        TestDestroy((testing.Test*)pTest);
    }

    internal static void DestroyTest(ZALNORO.Client.Core.Cmd.Managed.PRO_Cmd_ManagedSdo_GetSetDecimal_Test* pTest)
    {
        TestDestroy((testing.Test*)pTest);
    }

    internal static void DestroyTest(ZALNORO.Client.Core.Cmd.Managed.PRO_Cmd_ManagedSdo_GetSetDateTime_Test* pTest)
    {
        TestDestroy((testing.Test*)pTest);
    }

    internal static void DestroyTest(ZALNORO.Client.Core.Cmd.Managed.PRO_Cmd_ManagedSdo_MinMaxSignedEnum_Test* pTest)
    {
        TestDestroy((testing.Test*)pTest);
    }

    internal static void DestroyTest(ZALNORO.Client.Core.Cmd.Managed.PRO_Cmd_ManagedSdo_MinMaxUnsignedEnum_Test* pTest)
    {
        TestDestroy((testing.Test*)pTest);
    }

    internal static void DestroyTest(ZALNORO.Client.Core.Cmd.Managed.PRO_Cmd_ManagedSdo_Reflection_Test* pTest)
    {
        TestDestroy((testing.Test*)pTest);
    }

    internal static void DestroyTest(ZALNORO.Client.Core.Cmd.Managed.PRO_Cmd_ManagedSdo_SdoComparison_Test* pTest)
    {
        TestDestroy((testing.Test*)pTest);
    }

    internal static void DestroyTest(ZALNORO.Client.Core.Cmd.Managed.PRO_Cmd_ManagedSdo_NullArgumentExceptionTest_Test* pTest)
    {
        TestDestroy((testing.Test*)pTest);
    }

    internal static void DestroyTest(ZALNORO.Client.Core.Cmd.Managed.PRO_Cmd_ManagedSdo_SdoFind_Test* pTest)
    {
        TestDestroy((testing.Test*)pTest);
    }

    internal static void DestroyTest(ZALNORO.Client.Core.Cmd.Managed.PRO_Cmd_ManagedSdo_SdoNullPadding_Test* pTest)
    {
        TestDestroy((testing.Test*)pTest);
    }

    internal static void DestroyTest(ZALNORO.Client.Core.Cmd.Managed.PRO_Cmd_ManagedSdo_SignedUnsigned_Test* pTest)
    {
        TestDestroy((testing.Test*)pTest);
    }

    internal static void DestroyTest(ZALNORO.Client.Core.Cmd.Managed.PRO_Cmd_ManagedSdo_SdoTypeGetAt_Test* pTest)
    {
        TestDestroy((testing.Test*)pTest);
    }

    /// <summary>
    /// Compares two doubles through their raw 64-bit patterns: they count as equal when neither is
    /// NaN and they are at most 4 representable values apart.
    /// </summary>
    [return: MarshalAs(UnmanagedType.U1)]
    internal static bool AlmostEqual(testing.@internal.cn* lhs, testing.@internal.cn* rhs)
    {
        long l;
        bool f;
        bool r_b;

        l = *(long*)lhs;
        // Under the IEEE 754 layout of a double, the first mask selects the exponent bits and the
        // second the fraction bits. An all-ones exponent with a non-zero fraction marks NaN;
        // infinity has a zero fraction and is not flagged.
        if ((l & 9218868437227405312) == 9218868437227405312 && (l & 4503599627370495) != 0)
        {
            r_b = true;
        }
        else
        {
            r_b = false;
        }
        bool b = r_b;
        l = *(long*)rhs;
        if ((l & 9218868437227405312) == 9218868437227405312 && (l & 4503599627370495) != 0)
        {
            r_b = true;
        }
        else
        {
            r_b = false;
        }
        f = r_b;
        if (!b && !f)
        {
            // Neither value is NaN here, so closeness is measured on the ordered scale UlpDistance
            // builds; +0.0 and -0.0 map to the same point and compare equal.
            if (UlpDistance((ulong*)lhs, (ulong*)rhs) <= 4)
            {
                r_b = true;
            }
            else
            {
                r_b = false;
            }
            return r_b;
        }

        // At least one side is NaN, and the result is false even when both sides hold the same NaN
        // pattern.
        return false;
    }

    /// <summary>
    /// Maps each double's sign-and-magnitude bits onto one ordered unsigned scale and returns the
    /// absolute difference. A negative value's bits are replaced by their two's-complement
    /// negation, and a non-negative value gets the top bit set, so order on the scale matches
    /// numeric order. For 1.0 and the next larger double the result is 1.
    /// </summary>
    internal static ulong UlpDistance(ulong* sam1, ulong* sam2)
    {
        ulong ca; ulong bz; ulong cb;

        bz = *sam1;
        if ((bz & 9223372036854775808) != 0)
        {
            ca = (ulong)(~bz + 1);
        }
        else
        {
            ca = (ulong)(bz | 9223372036854775808);
        }
        cb = *sam2;
        if ((cb & 9223372036854775808) != 0)
        {
            bz = (ulong)(~cb + 1);
        }
        else
        {
            bz = (ulong)(cb | 9223372036854775808);
        }
        ulong cz;
        if (ca >= bz)
        {
            cz = ca - bz;
        }
        else
        {
            cz = bz - ca;
        }
        return cz;
    }

    /// <summary>
    /// This optional holds a native string 4 bytes after the flag. The string is destroyed before
    /// the flag is cleared, and only while the flag is set, so a second reset does not destroy it
    /// twice.
    /// </summary>
    internal static void ResetOptional(boost.ct* pOptional)
    {
        if (*(byte*)pOptional != 0)
        {
            NativeStringDestroy((NativeString*)((nint)pOptional + 4));
            *(sbyte*)pOptional = 0;
        }
    }

    /// <summary>
    /// Like the first ResetOptional overload, this payload needs no destructor, so only the flag
    /// byte is cleared; the same holds for the overloads that follow, up to the SDO-holding one.
    /// </summary>
    internal static void ResetOptional(boost.cu* pOptional)
    {
        if (*(byte*)pOptional != 0)
        {
            *(sbyte*)pOptional = 0;
        }
    }

    internal static void ResetOptional(boost.cv* pOptional)
    {
        if (*(byte*)pOptional != 0)
        {
            *(sbyte*)pOptional = 0;
        }
    }

    internal static void ResetOptional(boost.cw* pOptional)
    {
        if (*(byte*)pOptional != 0)
        {
            *(sbyte*)pOptional = 0;
        }
    }

    internal static void ResetOptional(boost.cz* pOptional)
    {
        if (*(byte*)pOptional != 0)
        {
            *(sbyte*)pOptional = 0;
        }
    }

    internal static void ResetOptional(boost.da* pOptional)
    {
        if (*(byte*)pOptional != 0)
        {
            *(sbyte*)pOptional = 0;
        }
    }

    internal static void ResetOptional(boost.db* pOptional)
    {
        if (*(byte*)pOptional != 0)
        {
            *(sbyte*)pOptional = 0;
        }
    }

    internal static void ResetOptional(boost.dc* pOptional)
    {
        if (*(byte*)pOptional != 0)
        {
            *(sbyte*)pOptional = 0;
        }
    }

    internal static void ResetOptional(boost.dd* pOptional)
    {
        if (*(byte*)pOptional != 0)
        {
            *(sbyte*)pOptional = 0;
        }
    }

    internal static void ResetOptional(boost.de* pOptional)
    {
        if (*(byte*)pOptional != 0)
        {
            *(sbyte*)pOptional = 0;
        }
    }

    internal static void ResetOptional(boost.df* pOptional)
    {
        if (*(byte*)pOptional != 0)
        {
            *(sbyte*)pOptional = 0;
        }
    }

    internal static void ResetOptional(boost.dg* pOptional)
    {
        if (*(byte*)pOptional != 0)
        {
            *(sbyte*)pOptional = 0;
        }
    }

    /// <summary>
    /// The payload is an SDO stored 4 bytes in; it is destroyed in place while the flag is set, and
    /// its storage, which is part of the optional, is not freed.
    /// </summary>
    internal static void ResetOptional(boost.dh* pOptional)
    {
        if (*(byte*)pOptional != 0)
        {
            SdoDestroy((Zalnoro.CSDO*)((nint)pOptional + 4));
            *(sbyte*)pOptional = 0;
        }
    }

    /// <summary>
    /// Copies the byte into the payload slot at offset 1 and only then sets the flag byte to 1, so
    /// by the time the optional reads as set its value is already in place. Any earlier value is
    /// simply overwritten.
    /// </summary>
    internal static void OptionalAssign(boost.optional_detail.di* pOptional, byte* val)
    {
        boost.optional_detail.di* l = (boost.optional_detail.di*)((nint)pOptional + 1);

        if (l != null)
        {
            *(byte*)l = *val;
        }
        *(sbyte*)pOptional = 1;
    }

    /// <summary>
    /// Same as the byte overload, but the payload sits at offset 2, the first 2-byte aligned slot
    /// after the flag byte.
    /// </summary>
    internal static void OptionalAssign(boost.optional_detail.dj* pOptional, ushort* val)
    {
        boost.optional_detail.dj* l = (boost.optional_detail.dj*)((nint)pOptional + 2);

        if (l != null)
        {
            *(ushort*)l = *val;
        }
        *(sbyte*)pOptional = 1;
    }

    /// <summary>
    /// Writes a set optional as a short field and an empty one as a null field with code 2, the
    /// code TypeFromSdoFieldType maps to short. The ushort payload at offset 2 is reinterpreted,
    /// not range-checked: 65535 arrives as -1. The null path ignores cp, nGrowBy and nSize.
    /// </summary>
    internal static Zalnoro.CPData* PutOptionalField(Zalnoro.CSDO* sdo, ushort @field, boost.cv* val, Zalnoro.CPData* cp, int nGrowBy, int nSize)
    {
        if (*(byte*)val != 0)
        {
            ushort l = *(ushort*)((nint)val + 2);
            return CreateField(sdo, @field, (short)l, cp, nGrowBy, nSize);
        }
        else
        {
            return CreateNullField(sdo, @field, 2);
        }
    }

    /// <summary>
    /// The byte payload at offset 1 widens to short without a sign change, so 200 stays 200; an
    /// empty optional writes the same null field as the ushort overload.
    /// </summary>
    internal static Zalnoro.CPData* PutOptionalField(Zalnoro.CSDO* sdo, ushort @field, boost.dc* val, Zalnoro.CPData* cp, int nGrowBy, int nSize)
    {
        if (*(byte*)val != 0)
        {
            byte l = *(byte*)((nint)val + 1);
            return CreateField(sdo, @field, (short)l, cp, nGrowBy, nSize);
        }
        else
        {
            return CreateNullField(sdo, @field, 2);
        }
    }

    /// <summary>
    /// Takes an object address and a placement address and releases nothing; the storage at place
    /// remains with whoever supplied it.
    /// </summary>
    internal static void delete(void* p, void* place)
    {
    }

    /// <summary>
    /// Allocates nBytes with malloc and stores the address in the buffer's first word. A null
    /// result is passed to ThrowHResult with the out-of-memory code, which raises a memory
    /// exception.
    /// </summary>
    internal static void AllocateAnsiBuffer(ATL.cq* pBuffer, uint nBytes)
    {
        sbyte* l = (sbyte*)malloc(nBytes);
        if (l == null)
        {
            ThrowHResult(unchecked((int)0x8007000E));
        }
        *(int*)pBuffer = (int)l;
    }

    /// <summary>
    /// Same as AllocateAnsiBuffer for wide characters; nBytes is a byte count, so a caller holding
    /// a character count must multiply by the character size first.
    /// </summary>
    internal static void AllocateWideBuffer(ATL.co* pBuffer, uint nBytes)
    {
        char* l = (char*)malloc(nBytes);
        if (l == null)
        {
            ThrowHResult(unchecked((int)0x8007000E));
        }
        *(int*)pBuffer = (int)l;
    }

    /// <summary>
    /// Multiplies in 64 bits so the true product is exact, then returns it only if it fits in 32
    /// bits. 65536 * 65536 = 4294967296 exceeds 4294967295 and is reported through ThrowHResult
    /// with a code other than out-of-memory, so it becomes an OLE exception.
    /// </summary>
    internal static uint MultiplyChecked(uint tLeft, uint tRight)
    {
        ulong l = (ulong)tLeft * (ulong)tRight;
        uint r_ui = default;
        if (l <= 4294967295)
        {
            r_ui = (uint)l;
        }
        else
        {
            ThrowHResult(unchecked((int)0x80070216));
        }
        return r_ui;
    }

    /// <summary>
    /// Moves one string object into another by its raw layout: the word at offset 16 is the length
    /// and the word at offset 20 the capacity. Afterwards both length and capacity are copied
    /// across and the source is passed to bhf.
    /// </summary>
    internal static void MoveString(std.bq* pThis, std.bq* _Right)
    {
        if ((uint)(*(int*)((nint)_Right + 20)) < 16)
        {
            // Capacity under 16 means the characters are held in the object itself, so the length
            // plus the terminator is copied: a length of 5 copies 6 bytes. The check against 0
            // only matters if length plus one wraps.
            uint r_ui = (uint)(*(int*)((nint)_Right + 16) + 1);
            if (r_ui != 0)
            {
                memmove((void*)pThis, (void*)_Right, r_ui);
            }
        }
        else
        {
            // Larger strings keep a heap pointer in the first word; moving that pointer and
            // zeroing the source's copy transfers ownership without copying characters, so only
            // one object frees the block.
            if (pThis != null)
            {
                *(int*)pThis = *(int*)_Right;
            }
            *(int*)_Right = 0;
        }
        *(int*)((nint)pThis + 16) = *(int*)((nint)_Right + 16);
        *(int*)((nint)pThis + 20) = *(int*)((nint)_Right + 20);
        bhf(_Right, false, 0);
    }

    /// <summary>
    /// Converts stream open-mode bits into another flag set bit by bit. Bit 1 clear gives a base of
    /// 4, bit 2 clear adds 2, bit 8 passes through as 8 and bit 4 becomes 16. Examples: 1 gives 2,
    /// 2 gives 4, 3 gives 0, and 9 gives 10.
    /// </summary>
    internal static int TranslateOpenMode(std.ee* pThis, int _Mode)
    {
        int l = 0;
        int r_i;
        if ((_Mode & 1) != 0)
        {
            r_i = l;
        }
        else
        {
            r_i = 4;
        }
        l = r_i;
        if ((_Mode & 2) is 0)
        {
            l = l | 2;
        }
        if ((_Mode & 8) != 0)
        {
            l = l | 8;
        }
        if ((_Mode & 4) != 0)
        {
            l = l | 16;
        }
        return l;
    }

    /// <summary>
    /// Frees whatever address the first word holds, without checking where it points;
    /// ReleaseWideBuffer is the entry that first checks for the inline storage.
    /// </summary>
    internal static void FreeWideBuffer(ATL.co* pBuffer)
    {
        free((void*)*(int*)pBuffer);
    }

    /// <summary>
    /// The buffer has inline storage 4 bytes in; when the first word points there, no heap block
    /// was allocated, so nothing is freed. Only a malloc'd pointer reaches FreeWideBuffer.
    /// </summary>
    internal static void ReleaseWideBuffer(ATL.co* pBuffer)
    {
        if (*(int*)pBuffer != (nint)pBuffer + 4)
        {
            FreeWideBuffer(pBuffer);
        }
    }

    internal static void FreeAnsiBuffer(ATL.cq* pBuffer)
    {
        free((void*)*(int*)pBuffer);
    }

    /// <summary>
    /// Same inline-storage test as ReleaseWideBuffer, applied to the ANSI buffer before
    /// FreeAnsiBuffer is called.
    /// </summary>
    internal static void ReleaseAnsiBuffer(ATL.cq* pBuffer)
    {
        if (*(int*)pBuffer != (nint)pBuffer + 4)
        {
            FreeAnsiBuffer(pBuffer);
        }
    }

    /// <summary>
    /// Releases the stream buffer's storage if bit 0 of the word at offset 60 says the buffer owns
    /// it, then empties the buffer. A repeat call finds the bit clear and only re-nulls the
    /// pointers.
    /// </summary>
    internal static void StreamBufferTidy(std.ee* pThis)
    {
        if ((*(int*)((nint)pThis + 60) & 1) != 0)
        {
            sbyte* r_i;
            // The allocated length is measured to the write end when a write position exists,
            // otherwise to the read end. It has to match the length used at allocation, because
            // DeallocateArray decides by size whether the block was aligned.
            if (StreamBufferWritePos((std.eh*)pThis) != null)
            {
                r_i = StreamBufferWriteEnd((std.eh*)pThis);
            }
            else
            {
                r_i = StreamBufferReadEnd((std.eh*)pThis);
            }
            // Pointer difference in bytes, narrowed to 32 bits; with an element size of 1 it is
            // also the element count passed to DeallocateArray.
            uint l = (uint)(int)((nint)r_i - (nint)StreamBufferStart((std.eh*)pThis));
            DeallocateArray((void*)StreamBufferStart((std.eh*)pThis), l, 1);
        }
        StreamBufferSetRead((std.eh*)pThis, null, null, null);
        // After both pointer sets are nulled, the word at offset 56 is zeroed and the flags word
        // is masked with -2, which clears only bit 0 and keeps every other mode bit.
        StreamBufferSetWrite((std.eh*)pThis, null, null);
        *(int*)((nint)pThis + 56) = 0;
        *(int*)((nint)pThis + 60) = *(int*)((nint)pThis + 60) & -2;
    }

    /// <summary>
    /// The string buffer sits 104 bytes into the stream object; it is passed to bgr first and then
    /// destroyed, and that order is kept.
    /// </summary>
    internal static void StringStreamDestroy(std.ef* pThis)
    {
        std.ef* l = (std.ef*)((nint)pThis + 104);

        bgr(l);
        StringBufferDestroy((std.eg*)l);
    }

    /// <summary>
    /// Allocates count times size bytes; a count of 0 returns null without allocating. When aligned
    /// allocation is requested and the total is 4096 bytes or more, the block is over-allocated,
    /// the returned address is rounded up to 32 bytes, and the raw address is saved in the 4 bytes
    /// just below it. Failures end in ThrowBadArrayLength or _invalid_parameter_noinfo_noreturn.
    /// </summary>
    internal static void* AllocateArray(uint _Count, uint _Sz, [MarshalAs(UnmanagedType.U1)] bool _Try_aligned_allocation)
    {
        if (_Count is 0)
        {
            return null;
        }
        // Dividing instead of multiplying detects overflow without wrapping: for an element size
        // of 8, any count above 536870911 is rejected.
        if ((uint)(uint.MaxValue / _Sz) < _Count)
        {
            ThrowBadArrayLength();
        }
        void* l;
        uint r_ui;
        uint h = _Count * _Sz;
        if (_Try_aligned_allocation && 1024 * 4 <= h)
        {
            // 32 bytes of slack for alignment plus 3 more ensure at least 4 bytes remain below the
            // aligned address for the saved pointer; the next test catches the sum wrapping past
            // 32 bits.
            uint u = h + 32 + 3;
            if (u <= h)
            {
                ThrowBadArrayLength();
            }
            r_ui = (uint)@new(u);
            if (r_ui == 0)
            {
                _invalid_parameter_noinfo_noreturn();
            }
            // Example: raw 0x1000 gives 0x1023 & ~0x1F = 0x1020, a gap of 32; raw 0x101C gives
            // 0x1020, a gap of 4; raw 0x0FFD gives 0x1020, a gap of 35. The gap therefore always
            // lies between 4 and 35, the range DeallocateArray accepts.
            l = (void*)((r_ui + 32 + 3) & ~(32 - 1u));
            *(int*)((nint)l - 4) = (int)r_ui;
        }
        else
        {
            l = @new(h);
            if (l == null)
            {
                _invalid_parameter_noinfo_noreturn();
            }
        }
        return l;
    }

    internal static void DestroyBuffer(std.br._Bxty* pThis)
    {
    }

    internal static void DestroyStringValue(std.bs* pThis)
    {
    }

    internal static void DestroyPointer(std.ej* pThis, sbyte** _Ptr)
    {
    }

    /// <summary>
    /// Undoes AllocateArray and must receive the same count and size, because the 4096-byte
    /// threshold alone decides whether _Ptr is an aligned address with a saved raw pointer below
    /// it. For such blocks it checks the header and frees the raw address; any mismatch ends in
    /// _invalid_parameter_noinfo_noreturn.
    /// </summary>
    internal static void DeallocateArray(void* _Ptr, uint _Count, uint _Sz)
    {
        // Same overflow bound as AllocateArray, so the product computed next cannot wrap.
        if (_Count > (uint)(uint.MaxValue / _Sz))
        {
            _invalid_parameter_noinfo_noreturn();
        }
        // Blocks of this size are taken to come from the aligned path of AllocateArray, whatever
        // flag the caller used at allocation time.
        if (1024 * 4 <= _Count * _Sz)
        {
            // An aligned block must start on a 32-byte boundary; any other address was not
            // produced by the aligned path.
            if (((nint)_Ptr & (32 - 1)) != 0)
            {
                _invalid_parameter_noinfo_noreturn();
            }
            // The saved raw address must lie below the block; together with the gap checks this
            // confirms it is the header AllocateArray wrote.
            uint l = (uint)(*(int*)((nint)_Ptr - 4));
            if (!(l < (nuint)(nint)_Ptr))
            {
                _invalid_parameter_noinfo_noreturn();
            }
            uint r_ui = (uint)(int)((nint)_Ptr - (int)l);
            // Only gaps from 4 to 35 bytes can come from the rounding in AllocateArray, so
            // anything outside that range rejects the block.
            if (32 / 8 > r_ui)
            {
                _invalid_parameter_noinfo_noreturn();
            }
            if (r_ui > 32 / 8 + (32 - 1))
            {
                _invalid_parameter_noinfo_noreturn();
            }
            _Ptr = (void*)l;
        }
        delete(_Ptr);
    }

    // Throws the exception that matches an HRESULT; E_OUTOFMEMORY becomes a memory exception.
    internal static void ThrowHResult(int hr)
    {
        if (hr == unchecked((int)0x8007000E))
        {
            AfxThrowMemoryException();
        }
        else
        {
            AfxThrowOleException(hr);
        }
    }

    internal static void DeletePointer(void* p)
    {
        delete(p);
    }

    internal static void DestroyObject(CObject* pThis)
    {
    }

    /// <summary>
    /// Stores the pointer-to-pointer returned by GetGlobalLockManager in agb, keeping the address
    /// of the global slot rather than its current contents.
    /// </summary>
    internal static void InitLockManager()
    {
        agb = GetGlobalLockManager();
    }

    internal static void DestroyShortArray(Zalnoro.CShortArray* pThis)
    {
        bmg((ft*)pThis);
    }

    internal static void InitSdoError() {
        alz = CheckSdoError(default(Zalnoro.CError.EnumErrorModule), 0, 9999);
    }

    /// <summary>
    /// The bridge's first word points to an 8-byte block whose first word is the GCHandle of the
    /// managed component. While that component is still alive, its bridge back-reference is cleared
    /// first; then the handle is freed and the block deleted. A bridge whose first word is 0 is
    /// left as is.
    /// </summary>
    internal static void DestroyComponentBridge(ZALNORO.Client.Core.Cmd.Managed.WPFComponentBridge* pBridge)
    {
        if (*(int*)pBridge != 0 && PeekComponent((ComponentHandle*)*(int*)pBridge) != null)
        {
            GetComponent((ComponentHandle*)*(int*)pBridge).SetWPFComponentBridge(null);
        }
        ZALNORO.Client.Core.Cmd.Managed.WPFComponentBridgeImpl* impl = (ZALNORO.Client.Core.Cmd.Managed.WPFComponentBridgeImpl*)*(int*)pBridge;
        if (impl != null)
        {
            FreeComponentHandle((ComponentHandle*)impl);
            delete((void*)impl, 8u);
        }
    }

    // Reference the C# object and cast it to the explicit WPF Component.
    [SecuritySafeCritical]
    internal static ZALNORO.Client.Core.Cmd.Managed.WPFComponent GetComponent(ComponentHandle* pHandle)
    {
        // The handle travels as a 32-bit int in the first word; converting a zero word back to
        // GCHandle throws, so this must not be called after FreeComponentHandle has cleared it.
        IntPtr l = (IntPtr)(*(int*)pHandle);
        GCHandle g = (GCHandle)l;
        return (ZALNORO.Client.Core.Cmd.Managed.WPFComponent)g.Target;
    }

    // Reference the C# object and cast it to the explicit WPF Component.
    [SecuritySafeCritical]
    internal static ZALNORO.Client.Core.Cmd.Managed.WPFComponent PeekComponent(ComponentHandle* pHandle)
    {
        // Same lookup as GetComponent; callers such as DestroyComponentBridge use a null result to
        // tell that no component is attached to a live handle.
        IntPtr l = (IntPtr)(*(int*)pHandle);
        GCHandle g = (GCHandle)l;
        return (ZALNORO.Client.Core.Cmd.Managed.WPFComponent)g.Target;
    }

    // Sets the C# object from the C++ interface.
    [SecurityCritical]
    [DebuggerStepThrough]
    internal static ComponentHandle* SetComponent(ComponentHandle* pHandle, ZALNORO.Client.Core.Cmd.Managed.WPFComponent t)
    {
        IntPtr l = (IntPtr)(*(int*)pHandle);
        GCHandle g = (GCHandle)l;
        // Retargets the existing handle instead of allocating a new one, so the handle value
        // native code already holds stays valid.
        g.Target = t;
        return pHandle;
    }

    // Free the GCHandle. Should always be called to prevent memory leaks.
    [DebuggerStepThrough]
    [SecurityCritical]
    internal static void FreeComponentHandle(ComponentHandle* pHandle)
    {
        IntPtr l = (IntPtr)(*(int*)pHandle);
        GCHandle g = (GCHandle)l;
        // The word is zeroed after Free, so a later Get or Free fails on a zero handle instead of
        // touching a released one.
        g.Free();
        *(int*)pHandle = 0;
    }

    // Sets the GCHandle to be initialized with a null Object.
    [SecuritySafeCritical]
    [DebuggerStepThrough]
    internal static ComponentHandle* AllocComponentHandle(ComponentHandle* pHandle)
    {
        // GCHandle.Alloc with one argument makes a normal handle with no target yet; the Set
        // method fills it later. The IntPtr is narrowed to 32 bits, so the layout assumes 4-byte
        // pointers.
        IntPtr l = (IntPtr)GCHandle.Alloc(null);
        *(int*)pHandle = (int)l.ToPointer();
        return pHandle;
    }

    /// <summary>
    /// The container's first word points to a block holding the HwndSource handle at offset 0 and
    /// the content handle at offset 4. Returns the HwndSource's window handle, or null while no
    /// HwndSource is attached.
    /// </summary>
    internal static HWND__* GetContainerWindow(ZALNORO.Client.Core.Cmd.Managed.WPFContainer* pContainer)
    {
        if (PeekHwndSource((HwndSourceHandle*)*(int*)pContainer) is not null)
        {
            // Get the handle to the window represented by the hwndsource object
            IntPtr l = GetHwndSource((HwndSourceHandle*)*(int*)pContainer).Handle;
            return (HWND__*)l.ToPointer();
        }

        return null;
    }

    /// <summary>
    /// Reads the content handle at offset 4 of the container's block and returns whatever object
    /// was last set there, or null.
    /// </summary>
    internal static object GetContainerContent(ZALNORO.Client.Core.Cmd.Managed.WPFContainer* pContainer)
    {
        return GetContent((ContentHandle*)(*(int*)pContainer + 4));
    }

    /// <summary>
    /// Moves keyboard focus into the hosted content: forward tabbing lands on the first element,
    /// backward on the last. Returns false without moving focus when no HwndSource is attached or
    /// focus is already inside it; otherwise returns the result of TabInto.
    /// </summary>
    [return: MarshalAs(UnmanagedType.U1)]
    internal static bool TabIntoContainer(ZALNORO.Client.Core.Cmd.Managed.WPFContainer* pContainer, [MarshalAs(UnmanagedType.U1)] bool forward)
    {
        IKeyboardInputSink l = PeekHwndSource((HwndSourceHandle*)*(int*)pContainer);

        if (l is not null && l.HasFocusWithin() is false)
        {
            FocusNavigationDirection direction;
            if (forward is false)
            {
                direction = FocusNavigationDirection.Last;
            }
            else
            {
                direction = FocusNavigationDirection.First;
            }
            TraversalRequest r_s = new TraversalRequest(direction);
            // when the wpf control is loaded in the container then move the focus to the control
            return l.TabInto(r_s);
        }
        // we do not want to shift focus from child windows.
        return false;
    }

    internal static void DestroyContainer(ZALNORO.Client.Core.Cmd.Managed.WPFContainer* pContainer)
    {
        bov(pContainer);
    }

    /// <summary>
    /// Gets the drop point relative to the hosted content and writes it into the CPoint as two
    /// ints, X at offset 0 and Y at offset 4, then returns the same CPoint so the call can be
    /// chained.
    /// </summary>
    internal static CPoint* GetDropPosition(CPoint* f, ZALNORO.Client.Core.Cmd.Managed.WPFContainer* pContainer, DragEventArgs e)
    {
        int r_i;

        // Determine the position relative to the passed in element and fill a CPoint that we return.
        object l = GetContent((ContentHandle*)(*(int*)pContainer + 4));
        Point g = e.GetPosition((IInputElement)(l as ContentControl));
        // The casts truncate toward zero: 12.7 becomes 12 and -3.6 becomes -3.
        r_i = (int)g.Y;
        *(int*)f = (int)g.X;
        *(int*)((nint)f + 4) = r_i;
        return f;
    }

    /// <summary>
    /// Replaces the content's merged resource dictionaries with the one avo builds from the scheme.
    /// A null scheme or container, a null dictionary or null content leaves the resources
    /// unchanged; content that is not a FrameworkElement makes the cast throw.
    /// </summary>
    internal static void ApplyColorScheme(ZALNORO.Client.Core.Cmd.Managed.WPFContainer* pContainer, Zalnoro.CColorScheme* pColorScheme)
    {
        if (pColorScheme != null && pContainer != null)
        {
            ResourceDictionary l = avo(pColorScheme);
            FrameworkElement ff; ff = (FrameworkElement)GetContent((ContentHandle*)(*(int*)pContainer + 4));
            if (ff is not null && l is not null)
            {
                // BeginInit and EndInit group the clear and the add into one update, and the
                // finally keeps EndInit paired with BeginInit even if Add throws.
                ff.Resources.BeginInit();
                try
                {
                    // Clearing first means a dictionary from an earlier call is dropped rather
                    // than stacked under the new one.
                    ff.Resources.MergedDictionaries.Clear();
                    ff.Resources.MergedDictionaries.Add(l);
                }
                finally
                {
                    ff.Resources.EndInit();
                }
            }
        }
    }

    [SecuritySafeCritical]
    internal static object GetContent(ContentHandle* pHandle)
    {
        IntPtr l = (IntPtr)(*(int*)pHandle);
        GCHandle g = (GCHandle)l;
        return g.Target;
    }

    // Sets the C# object from the C++ interface.
    [DebuggerStepThrough]
    [SecurityCritical]
    internal static ContentHandle* SetContent(ContentHandle* pHandle, object t)
    {
        IntPtr l = (IntPtr)(*(int*)pHandle);
        GCHandle g = (GCHandle)l;
        g.Target = t;
        return pHandle;
    }

    // Free the GCHandle. Should always be called to prevent memory leaks.
    [SecurityCritical]
    [DebuggerStepThrough]
    internal static void FreeContentHandle(ContentHandle* pHandle)
    {
        IntPtr l = (IntPtr)(*(int*)pHandle);
        GCHandle g = (GCHandle)l;
        g.Free();
        *(int*)pHandle = 0;
    }

    // Sets the GCHandle to be initialized with a null Object.
    [DebuggerStepThrough]
    [SecuritySafeCritical]
    internal static ContentHandle* AllocContentHandle(ContentHandle* pHandle)
    {
        IntPtr l = (IntPtr)GCHandle.Alloc(null);
        *(int*)pHandle = (int)l.ToPointer();
        return pHandle;
    }

    /// <summary>
    /// Get and Peek for the HwndSource handle are identical; the cast throws InvalidCastException
    /// if the handle holds anything other than an HwndSource.
    /// </summary>
    [SecuritySafeCritical]
    internal static HwndSource GetHwndSource(HwndSourceHandle* pHandle)
    {
        IntPtr l = (IntPtr)(*(int*)pHandle);
        GCHandle g = (GCHandle)l;
        return (HwndSource)g.Target;
    }

    [SecuritySafeCritical]
    internal static HwndSource PeekHwndSource(HwndSourceHandle* pHandle)
    {
        IntPtr l = (IntPtr)(*(int*)pHandle);
        GCHandle g = (GCHandle)l;
        return (HwndSource)g.Target;
    }

    // Sets the C# object from the C++ interface.
    [DebuggerStepThrough]
    [SecurityCritical]
    internal static HwndSourceHandle* SetHwndSource(HwndSourceHandle* pHandle, HwndSource t)
    {
        IntPtr l = (IntPtr)(*(int*)pHandle);
        GCHandle g = (GCHandle)l;
        g.Target = t;
        return pHandle;
    }

    // Free the GCHandle. Should always be called to prevent memory leaks.
    [SecurityCritical]
    [DebuggerStepThrough]
    internal static void FreeHwndSourceHandle(HwndSourceHandle* pHandle)
    {
        IntPtr l = (IntPtr)(*(int*)pHandle);
        GCHandle g = (GCHandle)l;
        g.Free();
        *(int*)pHandle = 0;
    }

    // Sets the GCHandle to be initialized with a null Object.
    [DebuggerStepThrough]
    [SecuritySafeCritical]
    internal static HwndSourceHandle* AllocHwndSourceHandle(HwndSourceHandle* pHandle)
    {
        IntPtr l = (IntPtr)GCHandle.Alloc(null);
        *(int*)pHandle = (int)l.ToPointer();
        return pHandle;
    }

    internal static std.ia* GetTreeBegin(std.il* pTree, std.ia* f)
    {
        *(int*)f = *(int*)pTree;
        return f;
    }

    /// <summary>
    /// Frees the node the tree's first word points to as one 24-byte element, the same size
    /// EraseTree frees per node with 4-byte pointers.
    /// </summary>
    internal static void FreeTreeHead(std.ip* pTree)
    {
        DeallocateArray((void*)*(int*)pTree, 1, 24u);
    }

    /// <summary>
    /// Frees a subtree without rebalancing: it recurses into the child at offset 8, then continues
    /// with the child at offset 0 in a loop, so only one side deepens the stack. A node whose byte
    /// at offset 13 is non-zero ends the walk and is never freed, so passing such a node frees
    /// nothing.
    /// </summary>
    internal static void EraseTree(std.il* pTree, std.io* _Rootnode)
    {
        std.io* l = (std.io*)_Rootnode;

        if (*(sbyte*)((nint)_Rootnode + 13) is 0)
        {
            do
            {
                EraseTree(pTree, (std.io*)*(int*)((nint)l + 8));
                // Both child pointers are read before the node is released; reading them after
                // DeallocateArray would touch freed memory.
                l = (std.io*)*(int*)l;
                DeallocateArray((void*)_Rootnode, 1, (uint)sizeof(nint) * 4u + 8u);
                _Rootnode = l;
            }
            while (*(sbyte*)((nint)l + 13) is 0);
        }
    }

    internal static void DestroyTreeNode(std.ir* pTree, std.io** _Ptr)
    {
    }

    /// <summary>
    /// Stores the address of the caller's window-handle variable, not the handle itself, so the
    /// reference reflects whatever that variable holds when it is read.
    /// </summary>
    internal static std.iv* InitWindowRef(std.iv* pRef, HWND__** pWindow)
    {
        *(int*)pRef = (int)pWindow;
        return pRef;
    }

    internal static void DestroyDataObject(COleDataObject* pThis)
    {
        OleDataObjectDestroy(pThis);
    }

    /// <summary>
    /// Keeps both the original load failure and the failure raised while cleaning up after it;
    /// CleanupAfterLoadFailure passes null as nestedException when the cleanup threw an object that
    /// is not an Exception.
    /// </summary>
    internal static void ThrowNestedModuleLoadException(System.Exception innerException, System.Exception nestedException)
    {
        throw new b.ModuleLoadExceptionHandlerException("A nested exception occurred after the primary exception that caused the C++ module to fail to load.\n", innerException, nestedException);
    }

    internal static void ThrowModuleLoadException(string errorMessage)
    {
        throw new b.ModuleLoadException(errorMessage);
    }

    internal static void ThrowModuleLoadException(string errorMessage, System.Exception innerException)
    {
        throw new b.ModuleLoadException(errorMessage, innerException);
    }

    internal static void RegisterModuleUninitializer(System.EventHandler handler)
    {
        b.ModuleUninitializer._ModuleUninitializer.AddHandler(handler);
    }

    /// <summary>
    /// Reads a native GUID part by part: a 4-byte value at offset 0, 2-byte values at offsets 4 and
    /// 6, then eight single bytes, in the machine's byte order, matching the Guid constructor's
    /// parts.
    /// </summary>
    [SecuritySafeCritical]
    internal static System.Guid ToManagedGuid(_GUID* guid)
    {
        return new System.Guid((uint)(*(int*)guid), *(ushort*)((nint)guid + 4), *(ushort*)((nint)guid + 6), *(byte*)((nint)guid + 8), *(byte*)((nint)guid + 9), *(byte*)((nint)guid + 10), *(byte*)((nint)guid + 11), *(byte*)((nint)guid + 12), *(byte*)((nint)guid + 13), *(byte*)((nint)guid + 14), *(byte*)((nint)guid + 15));
    }

    /// <summary>
    /// True only when __scrt_native_dllmain_reason is greater than 1; the values 0 and 1 give
    /// false.
    /// </summary>
    [return: MarshalAs(UnmanagedType.U1)]
    internal static bool __scrt_is_safe_for_managed_code()
    {
        bool r_b;
        if (__scrt_native_dllmain_reason > 1)
        {
            r_b = true;
        }
        else
        {
            r_b = false;
        }
        return r_b;
    }

    [SecuritySafeCritical]
    internal static int DefaultDomainCallback(void* cookie)
    {
        GC.KeepAlive(2147483647);
        return 0;
    }

    /// <summary>
    /// &amp;&amp; binds tighter than ||, so this is (bql() &amp;&amp; !aud) || (bqm() &amp;&amp;
    /// !auk &amp;&amp; __scrt_current_native_startup_state == 0); the startup-state test applies
    /// only to the second branch, and bqm is not called when the first branch holds.
    /// </summary>
    [SecuritySafeCritical]
    [return: MarshalAs(UnmanagedType.U1)]
    internal static bool NeedsNativeInitialization()
    {
        bool r_b;
        if (bql() && !aud || bqm() && !auk && __scrt_current_native_startup_state == 0)
        {
            r_b = true;
        }
        else
        {
            r_b = false;
        }
        return r_b;
    }

    [return: MarshalAs(UnmanagedType.U1)]
    internal static bool IsModuleInitialized()
    {
        return aub;
    }

    internal static void ResetUnloadHandlerCount()
    {
        UnloadHandlerCount = 0;
    }

    internal static void ResetUnloadHandlerEntered()
    {
        UnloadHandlerEntered = 0;
    }

    internal static void ResetStartupComplete()
    {
        StartupComplete = false;
    }

    internal static void ResetAppDomainProgress()
    {
        AppDomainProgress = 0;
    }

    internal static void ResetRegistrationProgress()
    {
        RegistrationProgress = 0;
    }

    internal static void ResetModuleLoadProgress()
    {
        ModuleLoadProgress = 0;
    }

    internal static void ResetUnloadProgress()
    {
        UnloadProgress = 0;
    }

    /// <summary>
    /// The message is set before bqp runs so that, if bqp throws, GetErrorMessage on the same
    /// support object reports this stage rather than an earlier one.
    /// </summary>
    [SecuritySafeCritical]
    internal static void InitializeDefaultAppDomain(b.LanguageSupport* pSupport)
    {
        SetErrorMessage((ErrorMessageHandle*)pSupport, "The C++ module failed to load while attempting to initialize the default appdomain.\n");
        bqp();
    }

    /// <summary>
    /// Records this stage's failure message, then registers DomainUnload so it runs when the
    /// module's uninitializer fires.
    /// </summary>
    [DebuggerStepThrough]
    [SecurityCritical]
    internal static void InitializeUninitializer(b.LanguageSupport* pSupport)
    {
        SetErrorMessage((ErrorMessageHandle*)pSupport, "The C++ module failed to load during registration for the unload events.\n");
        RegisterModuleUninitializer(DomainUnload);
    }

    [SecurityCritical]
    internal static void InvokeAppExitCallback()
    {
        _app_exit_callback();
    }

    /// <summary>
    /// Runs the native exit callbacks and clears aud. _cexit runs only while auh is set, after
    /// which the startup state returns to 0 and auh is cleared, so a second call skips it. auk is
    /// cleared in every case, and the result is always 0.
    /// </summary>
    [SecurityCritical]
    internal static int NativeExitCallback(void* cookie)
    {
        _exit_callback();
        aud = false;

        if (auh)
        {
            _cexit();
            __scrt_current_native_startup_state = 0;
            auh = false;
        }

        auk = false;
        return 0;
    }

    /// <summary>
    /// Runs at most once per unload: it does nothing while UnloadHandlerCount is 0, and
    /// Interlocked.Exchange lets only the first caller through. It decrements aue, the count
    /// InitializeLanguageSupport raised, runs the app exit callbacks, and calls brg only when that
    /// count reached zero.
    /// </summary>
    [PrePrepareMethod]
    [SecurityCritical]
    [ReliabilityContract(System.Runtime.ConstrainedExecution.Consistency.WillNotCorruptState, System.Runtime.ConstrainedExecution.Cer.Success)]
    internal static void DomainUnload(object A_0, System.EventArgs A_1)
    {
        if (UnloadHandlerCount != 0 && System.Threading.Interlocked.Exchange(ref UnloadHandlerEntered, 1) == 0)
        {
            bool l;
            // The decrement result is captured before the callbacks run, so whether brg is called
            // does not depend on anything the callbacks do.
            l = System.Threading.Interlocked.Decrement(ref aue) == 0;
            InvokeAppExitCallback();
            if (l)
            {
                brg();
            }
        }
    }

    /// <summary>
    /// After a failed load it undoes the load count and runs the exit callbacks, like DomainUnload
    /// but without its gate and latch. Any exception raised here is rethrown as a nested load
    /// exception carrying both the original failure and the cleanup failure, so the first cause is
    /// not lost.
    /// </summary>
    [SecurityCritical]
    [ReliabilityContract(System.Runtime.ConstrainedExecution.Consistency.WillNotCorruptState, System.Runtime.ConstrainedExecution.Cer.Success)]
    [DebuggerStepThrough]
    internal static void CleanupAfterLoadFailure(b.LanguageSupport* pSupport, System.Exception innerException)
    {
        try
        {
            bool l;
            l = System.Threading.Interlocked.Decrement(ref aue) == 0;
            InvokeAppExitCallback();
            if (l)
            {
                brg();
            }
        }
        catch (System.Exception ex)
        {
            ThrowNestedModuleLoadException(innerException, ex);
        }
        catch
        {
            // Reached for thrown objects that do not derive from Exception; there is no exception
            // object to pass, so null is nested.
            ThrowNestedModuleLoadException(innerException, null);
        }
    }

    /// <summary>
    /// Creates the empty error-message handle in the first word; it must run before any
    /// SetErrorMessage on the same object and be matched by DestroyLanguageSupport, which frees the
    /// handle.
    /// </summary>
    [SecurityCritical]
    internal static b.LanguageSupport* ConstructLanguageSupport(b.LanguageSupport* pSupport)
    {
        AllocErrorMessage((ErrorMessageHandle*)pSupport);
        return pSupport;
    }

    [SecurityCritical]
    internal static void DestroyLanguageSupport(b.LanguageSupport* pSupport)
    {
        FreeErrorMessage((ErrorMessageHandle*)pSupport);
    }

    /// <summary>
    /// Loads the module: it sets the generic failure message, raises the load count aue, then calls
    /// brd. On any failure it undoes the count only if it was raised, then throws
    /// ModuleLoadException with the current stage message, which later stages may have replaced.
    /// </summary>
    [SecurityCritical]
    [ReliabilityContract(System.Runtime.ConstrainedExecution.Consistency.WillNotCorruptState, System.Runtime.ConstrainedExecution.Cer.Success)]
    [DebuggerStepThrough]
    internal static void InitializeLanguageSupport(b.LanguageSupport* pSupport)
    {
        bool l = false;
        RuntimeHelpers.PrepareConstrainedRegions();
        try
        {
            SetErrorMessage((ErrorMessageHandle*)pSupport, "The C++ module failed to load.\n");
            RuntimeHelpers.PrepareConstrainedRegions();
            // The increment runs in a finally inside a constrained region, so it cannot be
            // interrupted part way, and the flag is set in the same block; cleanup then decrements
            // exactly when the increment happened.
            try
            {
            }
            finally
            {
                System.Threading.Interlocked.Increment(ref aue);
                l = true;
            }
            brd(pSupport);
        }
        catch (System.Exception ex)
        {
            // Skipping cleanup when the flag is false keeps a failure before the increment from
            // decrementing a count that was never raised.
            if (l)
            {
                CleanupAfterLoadFailure(pSupport, ex);
            }
            // The message is read after the failure, so it names the last stage that stored one on
            // this support object.
            ThrowModuleLoadException(GetErrorMessage((ErrorMessageHandle*)pSupport), ex);
        }
        catch
        {
            if (l)
            {
                CleanupAfterLoadFailure(pSupport, null);
            }
            ThrowModuleLoadException(GetErrorMessage((ErrorMessageHandle*)pSupport), null);
        }
    }

    /// <summary>
    /// Returns the string most recently stored by SetErrorMessage, or null if none was set since
    /// AllocErrorMessage.
    /// </summary>
    [SecuritySafeCritical]
    internal static string GetErrorMessage(ErrorMessageHandle* pHandle)
    {
        IntPtr l = (IntPtr)(*(int*)pHandle);
        GCHandle g = (GCHandle)l;
        return (string)g.Target;
    }

    [DebuggerStepThrough]
    [SecurityCritical]
    internal static ErrorMessageHandle* SetErrorMessage(ErrorMessageHandle* pHandle, string t)
    {
        IntPtr l = (IntPtr)(*(int*)pHandle);
        GCHandle g = (GCHandle)l;
        g.Target = t;
        return pHandle;
    }

    [DebuggerStepThrough]
    [SecurityCritical]
    internal static void FreeErrorMessage(ErrorMessageHandle* pHandle)
    {
        IntPtr l = (IntPtr)(*(int*)pHandle);
        GCHandle g = (GCHandle)l;
        g.Free();
        *(int*)pHandle = 0;
    }

    [DebuggerStepThrough]
    [SecuritySafeCritical]
    internal static ErrorMessageHandle* AllocErrorMessage(ErrorMessageHandle* pHandle)
    {
        IntPtr l = (IntPtr)GCHandle.Alloc(null);
        *(int*)pHandle = (int)l.ToPointer();
        return pHandle;
    }

    /// <summary>
    /// Converts the stored token back into its GCHandle and returns it boxed, or null when no token
    /// is stored; IsLockValid tests only for that null.
    /// </summary>
    [SecurityCritical]
    [DebuggerStepThrough]
    internal static ValueType GetLockHandle()
    {
        if (ManagedHandleToken != null)
        {
            IntPtr l = (IntPtr)ManagedHandleToken;
            return (ValueType)GCHandle.FromIntPtr(l);
        }
        return null;
    }

    /// <summary>
    /// Clears ManagedHandleToken first, so until brt runs with the new object, IsLockValid reports
    /// no lock.
    /// </summary>
    [DebuggerStepThrough]
    [SecurityCritical]
    internal static void SetLockObject(object value)
    {
        ManagedHandleToken = null;
        brt(value);
    }

    [DebuggerStepThrough]
    [SecurityCritical]
    [return: MarshalAs(UnmanagedType.U1)]
    internal static bool IsLockValid()
    {
        bool r_b;
        if (GetLockHandle() == null)
        {
            r_b = false;
        }
        else
        {
            r_b = true;
        }
        return r_b;
    }

    /// <summary>
    /// Creates the lock object on first use and counts references: the first call makes a new
    /// object and leaves the count at 1, and later calls add 1.
    /// </summary>
    [DebuggerStepThrough]
    [SecurityCritical]
    internal static void AddLockReference()
    {
        if (!IsLockValid())
        {
            // A newly created lock starts its count from 0, so a count left over from an earlier
            // lock does not carry over.
            SetLockObject(new object());
            ReferenceCount = 0;
        }
        ReferenceCount = ReferenceCount + 1;
    }

    /// <summary>
    /// Counts down and calls brv at exactly 0; a call made when the count is already 0 leaves it at
    /// -1 and does not call brv.
    /// </summary>
    [SecurityCritical]
    [DebuggerStepThrough]
    internal static void RemoveLockReference()
    {
        ReferenceCount = ReferenceCount - 1;
        if (ReferenceCount == 0)
        {
            brv();
        }
    }

    [DebuggerStepThrough]
    [SecurityCritical]
    internal static void EnterLock()
    {
        System.Threading.Monitor.Enter(GetLockHandle());
    }

    [DebuggerStepThrough]
    [SecurityCritical]
    internal static void ExitLock()
    {
        System.Threading.Monitor.Exit(GetLockHandle());
    }

    /// <summary>
    /// Enters only when a lock exists and reports whether it did; _atexit_helper skips its work
    /// entirely when this returns false.
    /// </summary>
    [DebuggerStepThrough]
    [SecurityCritical]
    [return: MarshalAs(UnmanagedType.U1)]
    internal static bool TryEnterLock()
    {
        bool l = false;
        if (IsLockValid())
        {
            EnterLock();
            l = true;
        }
        return l;
    }

    /// <summary>
    /// Exits only when a lock exists and reports whether it did, so the finally in _atexit_helper
    /// can call it on every path.
    /// </summary>
    [DebuggerStepThrough]
    [SecurityCritical]
    [return: MarshalAs(UnmanagedType.U1)]
    internal static bool TryExitLock()
    {
        bool l = false;
        if (IsLockValid())
        {
            ExitLock();
            l = true;
        }
        return l;
    }

    /// <summary>
    /// Adds one reference, creating the lock if needed, and reports whether a lock now exists; each
    /// such call pairs with one ReleaseLock, which drops the reference.
    /// </summary>
    [DebuggerStepThrough]
    [SecurityCritical]
    [return: MarshalAs(UnmanagedType.U1)]
    internal static bool InitializeLock()
    {
        AddLockReference();
        return IsLockValid();
    }

    [SecurityCritical]
    [DebuggerStepThrough]
    internal static void ReleaseLock()
    {
        RemoveLockReference();
    }

    /// <summary>
    /// Appends func to an exit-callback table described by encoded begin and end pointers and a
    /// capacity in entries, growing the table when it is full. Returns 0 when func was added, and
    /// -1 when func is null, no lock exists, or memory for growth cannot be obtained. The stored
    /// pointers are re-encoded only after a successful add.
    /// </summary>
    [SecurityCritical]
    internal static int _atexit_helper(delegate*<void> func, uint* __pexit_list_size, delegate*<void>** __ponexitend_e, delegate*<void>** __ponexitbegin_e)
    {
        delegate*<void>* end;
        delegate*<void>* begin;
        uint size;
        uint sizeBytes;
        int result;
        uint growEntries;
        uint growBytes;
        int usedBytes;
        delegate*<void> added = null;
        if (func == null)
        {
            return -1;
        }
        if (TryEnterLock() is true)
        {
            try
            {
                try
                {
                    // Both stored pointers are encoded and must be decoded before any size or
                    // offset is computed from them.
                    begin = (delegate*<void>*)DecodePointer((void*)*__ponexitbegin_e);
                    end = (delegate*<void>*)DecodePointer((void*)*__ponexitend_e);
                    usedBytes = (int)((nint)end - (nint)begin);
                    // Entries are 4 bytes, so usedBytes / 4 is the entry count, and the table is
                    // full when that count reaches the capacity. Example: capacity 32 with 32
                    // entries used gives 31 < 32, so the table grows.
                    if (*__pexit_list_size - 1 < (uint)usedBytes / 4)
                    {
                        try
                        {
                            sizeBytes = *__pexit_list_size * 4;
                            // Growth adds the current byte size but at most 2048 bytes: 128 bytes
                            // become 256 (32 to 64 entries), while a 4096-byte table gains only
                            // 2048 bytes (1024 to 1536 entries).
                            if (sizeBytes < 1024 * 2)
                            {
                                growBytes = sizeBytes;
                            }
                            else
                            {
                                growBytes = 1024 * 2;
                            }
                            IntPtr grown = Marshal.ReAllocHGlobal((IntPtr)(void*)begin, (IntPtr)(int)(sizeBytes + growBytes));
                            // end is rebuilt from the new base plus the used byte count, because
                            // ReAllocHGlobal may move the block.
                            end = (delegate*<void>*)((nint)grown.ToPointer() + usedBytes);
                            begin = (delegate*<void>*)grown.ToPointer();
                            size = *__pexit_list_size;
                            // The capacity grows by min(size, 512) entries, which matches
                            // min(bytes, 2048) added bytes at 4 bytes per entry.
                            if (512 < size)
                            {
                                growEntries = 512;
                            }
                            else
                            {
                                growEntries = size;
                            }
                            *__pexit_list_size = size + growEntries;
                        }
                        catch (System.OutOfMemoryException)
                        {
                            // If the larger growth fails, it retries with room for just 4 more
                            // entries; if that also fails, the outer catch leaves added null and
                            // the result is -1.
                            IntPtr grown = Marshal.ReAllocHGlobal((IntPtr)(void*)begin, (IntPtr)(int)((*__pexit_list_size + 4) * 4));
                            // The old end offset is preserved by shifting end by the distance
                            // between the new and old base addresses.
                            end = (delegate*<void>*)((nint)grown.ToPointer() - (nint)begin + (nint)end);
                            begin = (delegate*<void>*)grown.ToPointer();
                            *__pexit_list_size = *__pexit_list_size + 4;
                        }
                    }
                    *end = func;
                    // end advances by one 4-byte entry, the same entry size the fullness test
                    // divides by.
                    end = (delegate*<void>*)((nint)end + 4);
                    added = func;
                    *__ponexitbegin_e = (delegate*<void>*)EncodePointer((void*)begin);
                    *__ponexitend_e = (delegate*<void>*)EncodePointer((void*)end);
                }
                catch (System.OutOfMemoryException)
                {
                }
            }
            finally
            {
                // Once the lock was entered, it is released on every path, including the swallowed
                // out-of-memory case.
                TryExitLock();
            }
        }
        // added is set only after func has been written into the table, so it alone decides
        // between 0 and -1.
        if (added == null)
        {
            result = -1;
        }
        else
        {
            result = 0;
        }
        return result;
    }

    /// <summary>
    /// Sets up the module's exit table: 128 bytes with capacity 128 / pointer size, which is 32
    /// entries with 4-byte pointers, and begin and end both at the encoded start so the table reads
    /// as empty. Returns 1 only if the lock could be initialized; otherwise nothing is allocated
    /// and 0 is returned.
    /// </summary>
    [DebuggerStepThrough]
    [SecurityCritical]
    internal static int _initatexit_m()
    {
        int l = 0;
        if (InitializeLock() is true)
        {
            System.IntPtr a = Marshal.AllocHGlobal(128);
            auu = (delegate*<void>*)EncodePointer(a.ToPointer());
            auy = auu;
            auv = 128 / ((uint)sizeof(nint));
            l = 1;
        }
        return l;
    }

    /// <summary>
    /// Same setup for the app-domain table, except that it returns 1 even when the lock could not
    /// be initialized and no table was allocated.
    /// </summary>
    [DebuggerStepThrough]
    [SecurityCritical]
    internal static int _initatexit_app_domain()
    {
        if (InitializeLock() is true)
        {
            System.IntPtr a = Marshal.AllocHGlobal(128);
            __onexitbegin_app_domain = (delegate*<void>*)EncodePointer(a.ToPointer());
            __onexitend_app_domain = __onexitbegin_app_domain;
            __exit_list_size_app_domain = 128 / ((uint)sizeof(nint));
        }
        return 1;
    }

    /// <summary>
    /// Uses the module that declares b.ThisModule, so ResolveFunction resolves tokens against that
    /// module.
    /// </summary>
    [DebuggerStepThrough]
    internal static System.ModuleHandle GetThisModuleHandle()
    {
        return typeof(b.ThisModule).Module.ModuleHandle;
    }

    /// <summary>
    /// Treats the pointer's value as a metadata method token, resolves it in this module, and
    /// returns the method's native entry point; a value that is not a valid method token there
    /// makes ResolveMethodHandle throw.
    /// </summary>
    [DebuggerStepThrough]
    [SecurityCritical]
    internal static delegate*<void*> ResolveFunction(delegate*<void*> methodToken)
    {
        System.IntPtr _p;
        System.RuntimeMethodHandle h;
        var _systemModuleHandle = GetThisModuleHandle();
        // The cast keeps only the low 32 bits of the pointer value as the token.
        h = _systemModuleHandle.ResolveMethodHandle((int)(nint)methodToken);
        _p = h.GetFunctionPointer();
        return (delegate*<void*>)_p.ToPointer();
    }
}
