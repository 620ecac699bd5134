/*
 * A date picker that opens its calendar when its text box takes focus and makes Tab leave the
 * control in one step. Once loaded, it finds the popup and text box parts in its template, keeps
 * the popup's open state in the popup's Tag, and limits the shown dates to the range
 * DateTimeHelper gives.
 */
namespace WPF.Cmd.SecuritySearch
{
    using System.Windows;
    using System.Windows.Controls;
    using System.Windows.Controls.Primitives;
    using System.Windows.Input;
    using WPF.Common;

    public class DatePickerEx : DatePicker
    {
        public DatePickerEx() : base()
        {
            Loaded += DatePickerEx_Loaded;
        }

        void DatePickerEx_Loaded(object sender, RoutedEventArgs e)
        {
            var popup = Template.FindName("PART_Popup", this) as Popup;
            if (popup == null) { return; }
            // Tag starts false and follows Opened and Closed, so it reads true only while the
            // calendar is showing.
            popup.Tag = false;
            popup.Opened += (s, ee) => popup.Tag = true;
            popup.Closed += (s, ee) => popup.Tag = false;

            var textBox = Template.FindName("PART_TextBox", this) as DatePickerTextBox;

            // Without the text box part, the focus and Tab handlers and the date range are all
            // skipped.
            if (textBox == null)
                return;

            textBox.GotFocus += (s, ee) =>
            {
                // Opens the calendar only if it is not open already.
                if (textBox.IsFocused && !((bool)popup.Tag))
                {
                    IsDropDownOpen = true;
                }
            };

            PreviewKeyDown += (s, ee) =>
            {
                if (ee.Key == Key.Tab)
                {
                    var forward = ee.KeyboardDevice.IsKeyDown(Key.LeftShift) || ee.KeyboardDevice.IsKeyDown(Key.RightShift);
                    // The calendar is closed first so focus leaves the text box without the popup
                    // staying open; Shift held picks Previous.
                    this.IsDropDownOpen = false;
                    textBox.MoveFocus(new TraversalRequest(forward ? FocusNavigationDirection.Previous : FocusNavigationDirection.Next));
                    ee.Handled = true;
                }
            };
            DisplayDateStart = DateTimeHelper.MinValue();
            DisplayDateEnd = DateTimeHelper.MaxValue();
        }
    }
}
