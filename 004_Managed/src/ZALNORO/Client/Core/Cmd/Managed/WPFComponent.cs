/*
 * WPFComponent is a WPF ContentControl with virtual On* hooks that a subclass overrides. Its
 * outgoing calls (data requests, command messages, size notices, drag events and container handle
 * lookups) are all forwarded through an unmanaged WPFComponentBridge pointer. That pointer is null
 * until SetWPFComponentBridge stores one. Until then, each forwarding method returns a fallback of
 * -1, false, null or IntPtr.Zero, or does nothing. IKeyboardInputSiteImpl implements
 * IKeyboardInputSite for a native window handle. When WPF runs out of tab stops, it first tries
 * FocusNextTabStop and then falls back to the parent window's dialog tab order.
 */
using System.Windows.Controls;
using System.Windows;
using System.Runtime.InteropServices;
using System.Windows.Interop;
using System.Windows.Input;
using System.IO.Compression;
using System.IO.Packaging;
using System;
using ZALNORO.Client.Core.Cmd.Managed.FieldsAndTopics;
using System.ComponentModel.Design.Serialization;

namespace ZALNORO.Client.Core.Cmd.Managed
{
    public class WPFComponent : ContentControl
    {
        /// <summary>
        /// Each On* hook returns false unless overridden. The U1 attribute marshals the bool as a
        /// single byte when it crosses into native code.
        /// </summary>
        [return: MarshalAs(UnmanagedType.U1)]
        public virtual bool OnData(SDO sdo, int? nRequestID)
        {
            return false;
        }

        [return: MarshalAs(UnmanagedType.U1)]
        public virtual bool OnRequest()
        {
            return false;
        }

        [return: MarshalAs(UnmanagedType.U1)]
        public virtual bool OnClear()
        {
            return false;
        }

        [return: MarshalAs(UnmanagedType.U1)]
        public virtual bool OnClose([MarshalAs(UnmanagedType.U1)] bool bForced)
        {
            return false;
        }

        [return: MarshalAs(UnmanagedType.U1)]
        public virtual bool OnSaveControlArgs(SDO sdo)
        {
            return false;
        }

        [return: MarshalAs(UnmanagedType.U1)]
        public virtual bool OnSaveFormat(SDO sdo)
        {
            return false;
        }

        [return: MarshalAs(UnmanagedType.U1)]
        public virtual bool OnLoadFormat(SDO sdo)
        {
            return false;
        }

        [return: MarshalAs(UnmanagedType.U1)]
        public virtual bool OnLoadArgs(SDO sdo)
        {
            return false;
        }

        [return: MarshalAs(UnmanagedType.U1)]
        public virtual bool OnSize(int cx, int cy)
        {
            return false;
        }

        [return: MarshalAs(UnmanagedType.U1)]
        public virtual bool OnWindowsMsg(int Msg, int wParam, int lParam)
        {
            return false;
        }

        /// <summary>
        /// This only sets the WPF Width property. The bridge is not told, so a caller that needs it
        /// informed must also call NotifyComponentSizeChanged.
        /// </summary>
        public void SetWidth(double cx)
        {
            Width = cx;
        }

        public void SetHeight(double cy)
        {
            Height = cy;
        }

        /// <summary>
        /// Returns null when no bridge is attached.
        /// </summary>
        public SecNavEdit GetSecNavEdit(uint nID)
        {
            unsafe
            {
                if (m_pComponentBridge != null)
                    return WPFComponentBridge.GetSecNavEdit(m_pComponentBridge, nID);
                else
                    return null;
            }
        }

        /// <summary>
        /// Returns -1 before building anything when no bridge is attached. Otherwise it builds a
        /// fresh SDO, sets its Topic, fills it from requestObject with ReflectFrom(requestObject,
        /// 0), and returns whatever the bridge's RequestData returns.
        /// </summary>
        public int RequestData(SdoTopic topic, object requestObject)
        {
            unsafe
            {
                if (m_pComponentBridge == null)
                    return -1;

                SDO sdoRequest = new SDO();
                sdoRequest.Topic = topic;
                sdoRequest.ReflectFrom(requestObject, 0);
                return  WPFComponentBridge.RequestData(m_pComponentBridge, sdoRequest);
            }
        }

        /// <summary>
        /// Same steps as RequestData, but the finished SDO goes to the bridge's RequestDataVirtual.
        /// </summary>
        public int RequestDataVirtual(SdoTopic topic, object requestObject)
        {
            unsafe
            {
                if (m_pComponentBridge == null)
                    return -1;

                SDO sdoRequest = new SDO();
                sdoRequest.Topic = topic;
                sdoRequest.ReflectFrom(requestObject, 0);
                return WPFComponentBridge.RequestDataVirtual(m_pComponentBridge, sdoRequest);
            }
        }

        /// <summary>
        /// For callers that already hold a filled SDO. bVirtual picks the bridge entry point: true
        /// goes to RequestDataVirtual, false to RequestData.
        /// </summary>
        public int RequestDataSDO(SDO sdo, [MarshalAs(UnmanagedType.U1)] bool bVirtual)
        {
            return RequestDataSDOInternal(ref sdo, bVirtual);
        }

        /// <summary>
        /// Returns false when no bridge is attached, and otherwise the bridge's CmdMessage result.
        /// </summary>
        [return: MarshalAs(UnmanagedType.U1)]
        public bool CmdMessage(SDO sdoReq, SDO sdoResp)
        {
            return CmdMessageInternal(ref sdoReq, ref sdoResp);
        }

        public void NotifyComponentSizeChanged()
        {
            unsafe
            {
                if (m_pComponentBridge != null)
                    WPFComponentBridge.NotifyComponentSizeChanged(m_pComponentBridge);
            }
        }

        /// <summary>
        /// Stores the raw pointer as is, and nothing in this class frees it. Every forwarding
        /// method passes it on, so it must stay valid for as long as it is stored here.
        /// </summary>
        public unsafe void SetWPFComponentBridge(WPFComponentBridge* pBridge)
        {
            unsafe
            {
                m_pComponentBridge = pBridge;
            }
        }

        /// <summary>
        /// Focusable false keeps the control itself out of keyboard focus. AllowDrop true is what
        /// lets WPF raise the drag overrides below.
        /// </summary>
        public WPFComponent()
        {
            unsafe
            {
                m_pComponentBridge = null;
            }
            Focusable = false;
            AllowDrop = true;
        }

        /// <summary>
        /// IntPtr.Zero stands for no container when no bridge is attached.
        /// </summary>
        public IntPtr GetContainerHwnd()
        {
            unsafe
            {
                if (m_pComponentBridge != null)
                    return WPFComponentBridge.GetContainerHwnd(m_pComponentBridge);
                else
                    return IntPtr.Zero;
            }
        }

        /// <summary>
        /// Returns -1 without a bridge, the same signal RequestData and RequestDataVirtual use.
        /// </summary>
        int RequestDataSDOInternal(ref SDO sdo, [MarshalAs(UnmanagedType.U1)] bool bVirtual)
        {
            unsafe
            {
                if (m_pComponentBridge == null)
                    return -1;

                if (bVirtual)
                    return WPFComponentBridge.RequestDataVirtual(m_pComponentBridge, sdo);
                else
                    return WPFComponentBridge.RequestData(m_pComponentBridge, sdo);
            }
        }

        [return: MarshalAs(UnmanagedType.U1)]
        bool CmdMessageInternal(ref SDO sdoReq, ref SDO sdoResp)
        {
            unsafe
            {
                if (m_pComponentBridge != null)
                    return WPFComponentBridge.CmdMessage(m_pComponentBridge, sdoReq, sdoResp);
                else
                    return false;
            }
        }

        /// <summary>
        /// These drag overrides hand the event args to the bridge and never call the base
        /// implementation. With no bridge attached, a drag event gets no handling here.
        /// </summary>
        protected override void OnDragEnter(DragEventArgs e)
        {
            unsafe
            {
                if (m_pComponentBridge != null)
                    WPFComponentBridge.OnDragEnter(m_pComponentBridge, e);
            }
        }

        protected override void OnDragOver(DragEventArgs e)
        {
            unsafe
            {
                if (m_pComponentBridge != null)
                    WPFComponentBridge.OnDragOver(m_pComponentBridge, e);
            }
        }

        protected override void OnDrop(DragEventArgs e)
        {
            unsafe
            {
                if (m_pComponentBridge != null)
                    WPFComponentBridge.OnDrop(m_pComponentBridge, e);
            }
        }

        protected override void OnDragLeave(DragEventArgs e)
        {
            unsafe
            {
                if (m_pComponentBridge != null)
                    WPFComponentBridge.OnDragLeave(m_pComponentBridge, e);
            }
        }

        /// <summary>
        /// Unmanaged bridge pointer. It is null from construction until SetWPFComponentBridge is
        /// called.
        /// </summary>
        unsafe WPFComponentBridge* m_pComponentBridge;
    }

    internal partial class IKeyboardInputSiteImpl : System.Windows.Interop.IKeyboardInputSite
    {
        /// <summary>
        /// The handle is kept as a raw pointer for the native calls in OnNoMoreTabStops. The sink
        /// is returned as is by Sink.
        /// </summary>
        public IKeyboardInputSiteImpl(IntPtr hwndComponent, IKeyboardInputSink pIKeyboardInputSink)
        {
            unsafe
            {
                m_hwndComponent = hwndComponent.ToPointer();
                m_pIKeyboardInputSink = pIKeyboardInputSink;
            }
        }

        public virtual IKeyboardInputSink Sink { get { return m_pIKeyboardInputSink; } }

        [return: MarshalAs(UnmanagedType.U1)]
        public virtual unsafe bool OnNoMoreTabStops(TraversalRequest request)
        {
            // A null handle, for example after Unregister, makes the method report that focus was
            // not moved.
            if (m_hwndComponent != null)
            {
                // Forward is the default when request is null or its direction matches no case
                // below.
                bool bIsTabbingForward = true;
                if (request != null)
                {
                    switch (request.FocusNavigationDirection)
                    {
                        case FocusNavigationDirection.Next:
                        case FocusNavigationDirection.Down:
                        case FocusNavigationDirection.Last:
                        case FocusNavigationDirection.Right:
                            bIsTabbingForward = true;
                        break;

                        case FocusNavigationDirection.Previous:
                        case FocusNavigationDirection.Up:
                        case FocusNavigationDirection.First:
                        case FocusNavigationDirection.Left:
                            bIsTabbingForward = false;                       
                        break;
                    }
                }

                // FocusNextTabStop takes a "backward" flag, hence the negation. If it succeeds,
                // the native fallback is skipped.
                if (FocusNextTabStop(!bIsTabbingForward))
                {
                    return true;   
                }  
                                
                // Falls back to the native tab order only when both checks return nonzero, meaning
                // the component window is visible and enabled.
                if (Interop.IsWindowVisible(m_hwndComponent) != 0 && Interop.IsWindowEnabled(m_hwndComponent) != 0)
                {
                    // Converts the direction to the int flag GetNextDlgTabItem expects: tabbing
                    // backward gives 1, forward gives 0.
                    int bCtrlIsTabbingBackward = Convert.ToInt32(!bIsTabbingForward);
                    void* pWindowToFocus = m_hwndComponent;
                    void* pParentWindow = Interop.GetParent(pWindowToFocus);
                    // Searches the parent's tab order starting from the component window itself. A
                    // null result leaves focus unchanged and the method returns false.
                    void* pNextChildWindow = Interop.GetNextDlgTabItem(pParentWindow, pWindowToFocus, bCtrlIsTabbingBackward);
                    
                    if (pNextChildWindow != null)
                    {
                        Interop.SetFocus(pNextChildWindow);
                        return true;
                    }
                }

            }
            return false;
        }

        /// <summary>
        /// Clears both fields. Afterwards OnNoMoreTabStops always returns false and Sink returns
        /// null.
        /// </summary>
        public virtual unsafe void Unregister()
        {
            m_hwndComponent = null;
            m_pIKeyboardInputSink = null;
        }

        unsafe void* m_hwndComponent;
        IKeyboardInputSink m_pIKeyboardInputSink;
    }
}
