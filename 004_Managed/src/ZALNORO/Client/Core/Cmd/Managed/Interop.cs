namespace ZALNORO.Client.Core.Cmd.Managed
{
    /// <summary>
    /// The window calls of the keyboard site, on raw window handles, through the bridge's user32
    /// imports.
    /// </summary>
    internal static unsafe class Interop
    {
        internal static int IsWindowVisible(void* hWnd) { return Module1.IsWindowVisible((HWND__*)hWnd); }
        internal static int IsWindowEnabled(void* hWnd) { return Module1.IsWindowEnabled((HWND__*)hWnd); }
        internal static void* GetParent(void* hWnd) { return Module1.GetParent((HWND__*)hWnd); }
        internal static void* GetNextDlgTabItem(void* hDlg, void* hCtl, int bPrevious) { return Module1.GetNextDlgTabItem((HWND__*)hDlg, (HWND__*)hCtl, bPrevious); }
        internal static void* SetFocus(void* hWnd) { return Module1.SetFocus((HWND__*)hWnd); }
    }

    internal partial class IKeyboardInputSiteImpl
    {
        /// <summary>
        /// Moves keyboard focus to the next (or previous) tab stop inside the hosted content;
        /// false when there is none left there.
        /// </summary>
        private bool FocusNextTabStop(bool backward)
        {
            System.Windows.UIElement focused = System.Windows.Input.Keyboard.FocusedElement as System.Windows.UIElement;
            return focused != null && focused.MoveFocus(new System.Windows.Input.TraversalRequest(backward ? System.Windows.Input.FocusNavigationDirection.Previous : System.Windows.Input.FocusNavigationDirection.Next));
        }
    }
}
