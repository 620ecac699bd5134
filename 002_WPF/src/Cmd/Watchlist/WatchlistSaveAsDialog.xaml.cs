/*
 * Modal dialog that collects a watchlist code, a description and an optional file path; after
 * ShowDialog returns true the caller reads wlCode, wlDescription and wlPath. Confirming with an
 * empty code does nothing, so the dialog stays open. Double quotes are blocked both when typed and
 * when pasted. When a local save is allowed, picking a file fills the path and replaces the code
 * with the file name minus its extension.
 */
using System.Windows;
using System;
using System.Windows.Input;
using Microsoft.Win32;

namespace WPF.Cmd.Watchlist
{
    public partial class WatchlistSaveAsDialog : Window
    {
        public WatchlistSaveAsDialog(string defaultWlCode, string defaultDesc, bool isSaveLocally)
        {
            wlCode = defaultWlCode;
            // A null description starts as an empty string, so the caller gets "" back rather than
            // null.
            wlDescription = defaultDesc == null ? "" : defaultDesc;
            wlPath = "";
            InitializeComponent();
            // Focus and select-all wait until the text box has loaded, so the default code is
            // highlighted and typing replaces it.
            textBoxCode.Loaded += (sender, e) => { textBoxCode.Focus(); };
            textBoxCode.Loaded += (sender, e) => { textBoxCode.SelectAll(); };

            if (!isSaveLocally)
            {
                // Hidden, unlike Collapsed, keeps the button's space in the layout.
                FileSaveButton.Visibility = Visibility.Hidden;
            }
        }

        private void PreviewKeyDownHandler(object sender, KeyEventArgs e)
        {
            // On a US layout, Shift with Oem7 types a double quote, so swallowing the key press
            // stops it before any text input.
            if (e.Key == Key.Oem7)
            {
                if (e.KeyboardDevice.IsKeyDown(Key.LeftShift) || e.KeyboardDevice.IsKeyDown(Key.RightShift))
                {
                    e.Handled = true;
                }
            }
        }

        private void button_Click(object sender, RoutedEventArgs e)
        {
            // An empty code leaves DialogResult unset and the dialog open.
            if (String.IsNullOrEmpty(textBoxCode.Text))
            {
                return;
            }
            this.DialogResult = true;
            Close();
        }

        private void cancelButton_Click(object sender, RoutedEventArgs e)
        {
            this.DialogResult = false;
            Close();
        }

        public string wlCode { get; set; }
        public string wlDescription { get; set; }
        public string wlPath { get; set; }

        private void onFileSave(object sender, RoutedEventArgs e)
        {
            SaveFileDialog sfd = new SaveFileDialog();
            sfd.FileName = "";
            sfd.DefaultExt = ".wli";
            sfd.Filter = "Watchlist|*.wli";

            if (sfd.ShowDialog() == true)
            {
                wlPath = sfd.FileName;
                // Picking C:\lists\Tech.wli, for example, gives the path C:\lists\Tech.wli and the
                // code Tech.
                wlCode = System.IO.Path.GetFileNameWithoutExtension(wlPath);
                textBoxCode.Text = wlCode;
            }
        }

        private void Code_PreviewTextInput(object sender, TextCompositionEventArgs e)
        {
            e.Handled = !ValidateTextEntry(e.Text);
        }

        private void textBox_PreviewExecuted(object sender, ExecutedRoutedEventArgs e)
        {
            if( e.Command == ApplicationCommands.Paste )
            {
                // A paste is rejected as a whole if any character is a double quote; the pasted
                // text is not filtered.
                e.Handled = !ValidateTextEntry(Clipboard.GetText());
            }
        }

        /// <summary>
        /// Returns false as soon as a double quote is found; an empty string passes.
        /// </summary>
        private bool ValidateTextEntry(String strInput)
        {
            foreach (char c in strInput)
            {
                if (c.Equals('"'))
                {
                    return false;
                }
            }
            return true;
        }
    }
}
