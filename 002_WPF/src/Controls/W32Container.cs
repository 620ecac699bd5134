using System;
using System.Runtime.InteropServices;
using System.Windows;
using System.Windows.Controls;
using System.Windows.Input;
using System.Windows.Interop;
using System.Windows.Media;
using WPF.Common;

namespace WPF.Controls
{
	/// <summary>
	/// Hosts a native window that already exists instead of creating one. The window is clipped to
	/// the nearest ScrollViewer's viewport, and tab focus is passed across the boundary with app
	/// messages.
	/// </summary>
	public class W32Container : HwndHost, IKeyboardInputSink
	{
		/// <summary>
		/// The native window must use these same message and notification code values.
		/// </summary>
		private const uint WM_APP_TABIN = 1224;
		private const int WM_APP_TABOUT = 1225;
		private const uint NMC_SIZE_CHANGED = 3;
		private const uint NMC_GRID_SCROLL_BAR = 34;

		private PresentationSource _presentationSource;
		private Action<uint, uint> sizeChangedCallback;
		private Action<NativeMethods.NM_SCROLLBAR> scrollBarPostSizeChangedCallback;
		private HandleRef _hwndParent;
		private IntPtr _hwndRequest = IntPtr.Zero;

		public W32Container(IntPtr hwndRequest)
		{
			_hwndRequest = hwndRequest;

			// The handler is removed in Dispose(true). It re-finds the ScrollViewer whenever the
			// element joins or leaves a presentation source.
			PresentationSource.AddSourceChangedHandler(this, this.SourceChangedEventHandler);
		}

		/// <summary>
		/// Register the callback for notifying the size change of the w32 control.
		/// The w32 container will notify the callback caller through wndproc.
		/// </summary>
		/// <param name="callback">the given callback to be registered</param>
		public void RegisterSizeChangedCallback(Action<uint, uint> callback)
		{
			// Only one callback is kept; registering again replaces the previous one.
			sizeChangedCallback = callback;
		}

		/// <summary>
		/// Register the callback for notifying the size change of the w32 control.
		/// The w32 container will notify the callback caller through wndproc.
		/// </summary>
		/// <param name="callback">the given callback to be registered</param>
		internal void RegisterGridScrollBarCallback(Action<NativeMethods.NM_SCROLLBAR> callback)
		{
			scrollBarPostSizeChangedCallback = callback;
		}

		protected override HandleRef BuildWindowCore(HandleRef hwndParent)
		{
			//save the hwndparent of the w32 container for resetting it when we leave the monitor
			_hwndParent = hwndParent;

			// Making the window child of hwndParent, so that WinForm will become propagation parent.
			// Or, else input event (keyboard/mouse) never cames to win32 window.  
			NativeMethods.SetParent(_hwndRequest, hwndParent.Handle);
			// The window is sized from the WPF Width and Height, truncated to int.
			NativeMethods.MoveWindow(_hwndRequest, 0, 0, (int)Width, (int)Height, true);

			// The window returned here is the one DestroyWindowCore later destroys.
			return new HandleRef(this, _hwndRequest);
		}

		protected override void OnWindowPositionChanged(Rect rcBoundingBox)
		{
			base.OnWindowPositionChanged(rcBoundingBox);

			// Without a ScrollViewer ancestor no region is set, so the window stays unclipped.
			if (ParentScrollViewer == null) return;

			// Calculate the viewport of ScrollViewer that contains current W32Container.
			GeneralTransform transformToScrollViewer = RootVisual.TransformToDescendant(ParentScrollViewer);
			// The viewport rectangle starts at the ScrollViewer origin, so the host bounds must
			// first be mapped into ScrollViewer coordinates.
			Rect scrollViewerViewport = Rect.Intersect(new Rect(new Size(ParentScrollViewer.ViewportWidth, ParentScrollViewer.ViewportHeight)), transformToScrollViewer.TransformBounds(rcBoundingBox));

			if (!scrollViewerViewport.IsEmpty)
			{
				// The result is mapped back into this element's space because the window region is
				// relative to the native window.
				transformToScrollViewer = ParentScrollViewer.TransformToDescendant(this);
				scrollViewerViewport = transformToScrollViewer.TransformBounds(scrollViewerViewport);
			}
			else
			{
				// Empty region found, set visible region to zero to fully hide w32 control.
				scrollViewerViewport = new Rect();
			}

			// Math.Round uses banker's rounding: 10.5 becomes 10 and 11.5 becomes 12.
			var x1 = (int)Math.Round(scrollViewerViewport.Left);
			var y1 = (int)Math.Round(scrollViewerViewport.Top);
			var x2 = (int)Math.Round(scrollViewerViewport.Right);
			var y2 = (int)Math.Round(scrollViewerViewport.Bottom);

			SetRegion(x1, y1, x2, y2);
		}

		protected override void Dispose(bool disposing)
		{
			base.Dispose(disposing);

			if (!disposing) return;

			PresentationSource.RemoveSourceChangedHandler(this, this.SourceChangedEventHandler);
		}

		private void SourceChangedEventHandler(object sender, SourceChangedEventArgs e)
		{
			ParentScrollViewer = FindParentScrollViewer();
			_presentationSource = null;

			// The window is only moved back when the element leaves its source and the saved
			// parent window still exists.
			if (e.OldSource != null && e.NewSource == null && _hwndParent.Handle != IntPtr.Zero &&
				NativeMethods.IsWindow(_hwndParent.Handle))
				// Reset the parent handle of the w32 container back to its original  
				NativeMethods.SetParent(_hwndRequest, _hwndParent.Handle);
		}

		private ScrollViewer FindParentScrollViewer()
		{
			DependencyObject parent = this;
			ScrollViewer scrollViewer = null;

			// Walks the logical tree starting at this element and returns null if no ScrollViewer
			// is found.
			for (; parent != null; parent = LogicalTreeHelper.GetParent(parent))
			{
				scrollViewer = parent as ScrollViewer;

				if (scrollViewer != null) break;
			}

			return scrollViewer;
		}

		private void SetRegion(int x1, int y1, int x2, int y2)
		{
			// After a successful SetWindowRgn the system owns the region, so it is not deleted
			// here. Passing true redraws the window.
			NativeMethods.SetWindowRgn(Handle, NativeMethods.CreateRectRgn(x1, y1, x2, y2), true);
		}

		private Visual RootVisual
		{
			get
			{
				if (_presentationSource == null)
				{
					_presentationSource = PresentationSource.FromVisual(this);
				}

				return _presentationSource.RootVisual;
			}
		}

		private ScrollViewer ParentScrollViewer { get; set; }

		protected override void DestroyWindowCore(HandleRef hwnd)
		{
			NativeMethods.DestroyWindow(hwnd.Handle);
		}

		bool IKeyboardInputSink.TabInto(TraversalRequest request)
		{
			// SendMessage waits for the native window; the method reports that focus was accepted
			// regardless of its reply.
			NativeMethods.SendMessage(_hwndRequest, WM_APP_TABIN, IntPtr.Zero, IntPtr.Zero);

			return true;
		}

		protected override void OnVisualParentChanged(DependencyObject oldParent)
		{
			base.OnVisualParentChanged(oldParent);
		}

		protected override IntPtr WndProc(IntPtr hwnd, int message, IntPtr wParam, IntPtr lParam, ref bool handled)
		{
			// Only the tab-out message is marked handled; everything else continues to default
			// processing.
			handled = false;

			switch (message)
			{
				case NativeMethods.WM_NOTIFY:
					{
						// lParam is read as NM_SIZECHANGED before the code is checked, relying on
						// the shared header at its start.
						NativeMethods.NM_SIZECHANGED nmStruct =
							(NativeMethods.NM_SIZECHANGED)Marshal.PtrToStructure(lParam,
								typeof(NativeMethods.NM_SIZECHANGED));

						if (nmStruct.nmhdr.code == NMC_SIZE_CHANGED)
						{
							// The native size is passed through DpiScaler, and the callback
							// receives it truncated to uint.
							Point size = DpiScaler.Scale(this, new Point(nmStruct.nWidth, nmStruct.nHeight));
							if (sizeChangedCallback != null)
								sizeChangedCallback((uint)size.X, (uint)size.Y);
						}

						if (nmStruct.nmhdr.code == NMC_GRID_SCROLL_BAR)
						{
							var nmgScrollBar =
							(NativeMethods.NM_SCROLLBAR)Marshal.PtrToStructure(lParam,
								typeof(NativeMethods.NM_SCROLLBAR));

							if (scrollBarPostSizeChangedCallback != null)
								scrollBarPostSizeChangedCallback(nmgScrollBar);
						}
					}
					break;

				case WM_APP_TABOUT:
					// The message counts as handled even if WPF finds no next tab stop.
					TabOut();
					handled = true;
					break;
			}

			return IntPtr.Zero;
		}

		private bool TabOut()
		{
			// The high bit 0x8000 of GetKeyState means Shift is down, so Shift+Tab moves focus
			// backward.
			var request = new TraversalRequest(Convert.ToBoolean((NativeMethods.GetKeyState(NativeMethods.VirtualKeyStates.VK_SHIFT) & 0x8000)) ? FocusNavigationDirection.Previous : FocusNavigationDirection.Next);

			return ((IKeyboardInputSink)this).KeyboardInputSite.OnNoMoreTabStops(request);
		}
	}
}
