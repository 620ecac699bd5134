/*
 * A WM_NOTIFY message's lParam points at a block that starts with an NMHDR, whose code tells which
 * notification it is; the same pointer can then be read as NM_SIZECHANGED or NM_SCROLLBAR, since
 * both begin with that header.
 */
using System;
using System.Runtime.InteropServices;

namespace WPF.Controls
{
    /// <summary>
    /// The user32 and gdi32 calls and notification structures that W32Container uses to host a
    /// native window.
    /// </summary>
    internal static class NativeMethods
    {
        public const int WM_NOTIFY = 0x004E;

        public enum VirtualKeyStates : int
        {
            /// <summary>
            /// GetKeyState sets the high bit of its short result while the key is down, so a
            /// negative result for VK_SHIFT means Shift is held.
            /// </summary>
            VK_SHIFT = 0x10
        }

        [StructLayout(LayoutKind.Sequential)]
        public struct NMHDR
        {
            public IntPtr hwndFrom;
            public IntPtr idFrom;
            public uint code;
        }

        /// <summary>The hosted window's new size.</summary>
        [StructLayout(LayoutKind.Sequential)]
        public struct NM_SIZECHANGED
        {
            /// <summary>
            /// nmhdr must stay the first field: sequential layout keeps declaration order, which
            /// puts the header at offset zero where the sender's NMHDR sits.
            /// </summary>
            public NMHDR nmhdr;
            public int nWidth;
            public int nHeight;
        }

        /// <summary>The hosted grid's vertical scroll bar range, page and position.</summary>
        [StructLayout(LayoutKind.Sequential)]
        public struct NM_SCROLLBAR
        {
            public NMHDR nmhdr;
            public int vMin;
            public int vMax;
            public int vPage;
            public int vPos;
        }

        [DllImport("user32.dll", SetLastError = true)]
        public static extern IntPtr SetParent(IntPtr hWndChild, IntPtr hWndNewParent);

        [DllImport("user32.dll", SetLastError = true)]
        public static extern bool MoveWindow(IntPtr hWnd, int X, int Y, int nWidth, int nHeight, bool bRepaint);

        [DllImport("user32.dll")]
        public static extern bool IsWindow(IntPtr hWnd);

        /// <summary>
        /// Once SetWindowRgn succeeds the system owns the region passed in, so a region made by
        /// CreateRectRgn for it is not deleted by the caller afterwards.
        /// </summary>
        [DllImport("user32.dll")]
        public static extern int SetWindowRgn(IntPtr hWnd, IntPtr hRgn, bool bRedraw);

        [DllImport("gdi32.dll")]
        public static extern IntPtr CreateRectRgn(int nLeftRect, int nTopRect, int nRightRect, int nBottomRect);

        [DllImport("user32.dll", SetLastError = true)]
        public static extern bool DestroyWindow(IntPtr hWnd);

        [DllImport("user32.dll")]
        public static extern IntPtr SendMessage(IntPtr hWnd, uint Msg, IntPtr wParam, IntPtr lParam);

        [DllImport("user32.dll")]
        public static extern short GetKeyState(VirtualKeyStates nVirtKey);
    }
}
