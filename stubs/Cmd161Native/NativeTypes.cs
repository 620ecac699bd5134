// Stand-in for the terminal's native core behind 004's C++/CLI bridge (Zalnoro.CSDO, CPData,
// ATL/MFC/std/boost/gtest types, the C++/CLI runtime's module support): plain empty declarations,
// so that the managed code of Cmd161 compiles. Nothing here runs; the native types exist only inside
// the terminal.
using System;
using System.Runtime.CompilerServices;

namespace Zalnoro
{
    public struct CSDO { public enum EncodeType { String } }
    public struct CPData { }
    public struct CColorScheme { }
    public struct CDFSDateTime { }
    public struct CDfsTracer { }
    public struct CShortArray { }
    public struct CLockManager { }
    public struct CError { public enum EnumErrorModule { } }
    public struct fq { }
}

namespace std
{
    public struct bq { }
    public struct br { public struct _Bxty { } }
    public struct bs { }
    public struct cr { }
    public struct cs { }
    public struct ee { }
    public struct ef { }
    public struct eg { }
    public struct eh { }
    public struct ej { }
    public struct ev { }
    public struct ia { }
    public struct il { }
    public struct io { }
    public struct ip { }
    public struct ir { }
    public struct iv { }
}

namespace ATL
{
    public struct bp { }
    public struct co { }
    public struct cq { }
    public struct IAtlStringMgr { }
    public struct CAtlComModule { }
}

namespace boost
{
    public struct bz { }
    public struct ct { }
    public struct cu { }
    public struct cv { }
    public struct cw { }
    public struct cz { }
    public struct da { }
    public struct db { }
    public struct dc { }
    public struct dd { }
    public struct de { }
    public struct df { }
    public struct dg { }
    public struct dh { }
    namespace optional_detail
    {
        public struct di { }
        public struct dj { }
    }
}

namespace testing
{
    public struct Test { }
    public struct AssertionResult { }
    public struct Message { }
    public struct TestPartResult { public enum Type { } }
    namespace @internal
    {
        public struct AssertHelper { }
        public struct cn { }
    }
}

namespace msclr.interop.details
{
    public struct bx { }
}

namespace ZALNORO.Client.Core.Cmd
{
    public struct CSecNavEdit { }
    public struct CDataControlComponent { }
    public struct CWPFControlComponent { }
}

namespace ZALNORO.Client.Core.Cmd.Managed
{
    public struct WPFContainer { }

    /// <summary>The native bridge between a WPFComponent and its host window in the terminal.</summary>
    public unsafe struct WPFComponentBridge
    {
        [MethodImpl(MethodImplOptions.InternalCall)] public static extern SecNavEdit GetSecNavEdit(WPFComponentBridge* bridge, uint nID);
        [MethodImpl(MethodImplOptions.InternalCall)] public static extern int RequestData(WPFComponentBridge* bridge, SDO sdo);
        [MethodImpl(MethodImplOptions.InternalCall)] public static extern int RequestDataVirtual(WPFComponentBridge* bridge, SDO sdo);
        [MethodImpl(MethodImplOptions.InternalCall)] public static extern void NotifyComponentSizeChanged(WPFComponentBridge* bridge);
        [MethodImpl(MethodImplOptions.InternalCall)] public static extern IntPtr GetContainerHwnd(WPFComponentBridge* bridge);
        [MethodImpl(MethodImplOptions.InternalCall)] public static extern bool CmdMessage(WPFComponentBridge* bridge, SDO sdoReq, SDO sdoResp);
        [MethodImpl(MethodImplOptions.InternalCall)] public static extern void OnDragEnter(WPFComponentBridge* bridge, System.Windows.DragEventArgs e);
        [MethodImpl(MethodImplOptions.InternalCall)] public static extern void OnDragOver(WPFComponentBridge* bridge, System.Windows.DragEventArgs e);
        [MethodImpl(MethodImplOptions.InternalCall)] public static extern void OnDrop(WPFComponentBridge* bridge, System.Windows.DragEventArgs e);
        [MethodImpl(MethodImplOptions.InternalCall)] public static extern void OnDragLeave(WPFComponentBridge* bridge, System.Windows.DragEventArgs e);
    }
    public struct PRO_Cmd_ManagedSdo_GetSetBoolean_Test { }
    public struct PRO_Cmd_ManagedSdo_GetSetDateTime_Test { }
    public struct PRO_Cmd_ManagedSdo_GetSetDecimal_Test { }
    public struct PRO_Cmd_ManagedSdo_MinMaxSignedEnum_Test { }
    public struct PRO_Cmd_ManagedSdo_MinMaxUnsignedEnum_Test { }
    public struct PRO_Cmd_ManagedSdo_NullArgumentExceptionTest_Test { }
    public struct PRO_Cmd_ManagedSdo_Reflection_Test { }
    public struct PRO_Cmd_ManagedSdo_SdoComparison_Test { }
    public struct PRO_Cmd_ManagedSdo_SdoFind_Test { }
    public struct PRO_Cmd_ManagedSdo_SdoNullPadding_Test { }
    public struct PRO_Cmd_ManagedSdo_SignedUnsigned_Test { }
    public struct PRO_Cmd_ManagedSdo_SdoTypeGetAt_Test { }
}

namespace b
{
    public struct LanguageSupport { }
    public enum Progress { }
    public class ThisModule { }
    public class ModuleLoadException : Exception
    {
        public ModuleLoadException(string message) : base(message) { }
        public ModuleLoadException(string message, Exception innerException) : base(message, innerException) { }
    }
    public class ModuleLoadExceptionHandlerException : ModuleLoadException
    {
        /// <summary>
        /// The nestedException argument is dropped here, whereas the C++/CLI runtime's class keeps
        /// it as its NestedException.
        /// </summary>
        public ModuleLoadExceptionHandlerException(string message, Exception innerException, Exception nestedException) : base(message, innerException) { }
    }
    public class ModuleUninitializer
    {
        public static readonly ModuleUninitializer _ModuleUninitializer = new ModuleUninitializer();
        /// <summary>
        /// The handler is discarded here, whereas the C++/CLI runtime's ModuleUninitializer keeps
        /// it and calls it when the module is unloaded.
        /// </summary>
        public void AddHandler(EventHandler handler) { }
    }
}

public struct HWND__ { }
public struct CWordArray { }
public struct CArchive { }
public struct COleDataObject { }
public struct CStringArray { }
public struct CSharedFile { }
public struct CTraceLevel { }
public struct CPoint { }
public struct tagLOGFONTA { }
public enum eColorIndexes { }
public struct _s__ThrowInfo { }
public struct __std_exception_data { }
public struct CWnd { }
public struct CUpdatableMonitorWithCount { }
public struct CUpdatableMonitor { }
public struct CPlex { }
public struct CObject { }
public struct CMemFile { }
public struct CFile { }
public struct CBrush { }
public struct HwndSourceHandle { }
public struct ComponentHandle { }
public struct ErrorMessageHandle { }
public struct ContentHandle { }

public struct _GUID { }
public struct _EXCEPTION_POINTERS { }
public struct ft { }
public struct SdoSetStruct { }
public struct SdoAddStruct { }

namespace ZALNORO.Client.Core.Cmd.Managed
{
    public struct WPFComponentBridgeImpl { }
}
