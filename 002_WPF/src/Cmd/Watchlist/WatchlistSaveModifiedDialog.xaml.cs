/*
 * Asks what to do with a modified watchlist. Each of the four buttons stores its choice in Result
 * and closes the window, so the caller reads Result after the window has closed. When Save is
 * disabled, keyboard focus goes to Save As instead.
 */
using System.Windows;

namespace WPF.Cmd.Watchlist
{
    /// <summary>
    /// Interaction logic for WatchlistSaveModifiedDialog.xaml
    /// </summary>
    public partial class WatchlistSaveModifiedDialog : Window
    {

        /// <summary>
        /// Starts at 1, so a Result still at its default of 0 means the window closed without any
        /// button being pressed.
        /// </summary>
        public enum SaveModifyResult
        {
            SAVE = 1,
            SAVEAS,
            DONTSAVE,
            CANCEL
        }

        public WatchlistSaveModifiedDialog(bool isSaveEnabled)
        {
            InitializeComponent();

            // Uses the system warning icon, converted from its icon handle into a WPF image.
            WarningIcon.Source = System.Windows.Interop.Imaging.CreateBitmapSourceFromHIcon(System.Drawing.SystemIcons.Warning.Handle, Int32Rect.Empty, System.Windows.Media.Imaging.BitmapSizeOptions.FromEmptyOptions());

            // Enabling and focusing wait until Loaded, when the buttons are in the visual tree and
            // can take keyboard focus.
            Loaded += ((s, e) =>
            {
                SaveButton.IsEnabled = isSaveEnabled;
                System.Windows.Input.Keyboard.Focus(isSaveEnabled? SaveButton: SaveAsButton);
            });
        }

        private void SaveButton_Click(object sender, RoutedEventArgs e)
        {
            Result = SaveModifyResult.SAVE;
            Close();
        }

        public SaveModifyResult Result { get; set; }

        private void SaveAsButton_Click(object sender, RoutedEventArgs e)
        {
            Result = SaveModifyResult.SAVEAS;
            Close();
        }

        private void NoSaveButton_Click(object sender, RoutedEventArgs e)
        {
            Result = SaveModifyResult.DONTSAVE;
            Close();
        }

        private void CancelButton_Click(object sender, RoutedEventArgs e)
        {
            Result = SaveModifyResult.CANCEL;
            Close();
        }
    }
}
