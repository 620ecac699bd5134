/*
 * A combo box that opens its drop-down when it takes focus itself, and sends Tab straight on to
 * the next or previous control when focus sits inside it.
 */
namespace WPF.Cmd.SecuritySearch
{
    using System.Windows.Controls;
    using System.Windows.Input;

    public class ComboBoxEx : ComboBox
    {
        public ComboBoxEx()
            : base()
        {
            GotFocus += (s, ea) =>
            {
                if (this.IsFocused)
                {
                    IsDropDownOpen = true;
                }
            };

            PreviewKeyDown += (s, ea) =>
            {
                // Acts only when focus is on an inner element, such as the editable text box, not
                // on the combo itself.
                if (ea.Key == Key.Tab && Keyboard.FocusedElement != this)
                {
                    // True when a Shift key is held, which picks Previous, so Shift+Tab moves
                    // backward.
                    var forward = ea.KeyboardDevice.IsKeyDown(Key.LeftShift) || ea.KeyboardDevice.IsKeyDown(Key.RightShift);
                    this.MoveFocus(new TraversalRequest(forward ? FocusNavigationDirection.Previous : FocusNavigationDirection.Next));
                    ea.Handled = true;
                }
            };
        }
    }
}
