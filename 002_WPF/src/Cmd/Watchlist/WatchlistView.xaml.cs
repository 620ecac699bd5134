/*
 * Code-behind for the watchlist filter view, with two helpers that its XAML uses. The view takes
 * its view model from the ViewModel resource and answers the model's requests with modal dialogs
 * owned by the hosting component's container window. Save-on-modify returns the dialog's result,
 * and save-as returns the code, path and description, or null when cancelled. Tab changes pass
 * through the model first, and when the model cancels one the selection is restored on a later
 * dispatcher pass. ConfigMenuItem toggles its own check mark, and TabControlWidthConverter works
 * out the width left for the tab strip.
 */
using System;
using System.Windows;
using System.Windows.Controls;
using System.Windows.Data;
using System.Windows.Media;
using System.Windows.Controls.Primitives;
using System.Windows.Interop;
using System.Windows.Media.Animation;
using System.Windows.Threading;
using System.Windows.Automation.Peers;
using System.Windows.Automation.Provider;

using Color = System.Windows.Media.Color;
using HorizontalAlignment = System.Windows.HorizontalAlignment;
using ListBox = System.Windows.Controls.ListBox;
using ListBoxItem = System.Windows.Controls.ListBoxItem;
using Point = System.Windows.Point;
using Rectangle = System.Windows.Shapes.Rectangle;
using SelectionChangedEventArgs = System.Windows.Controls.SelectionChangedEventArgs;
using StackPanel = System.Windows.Controls.StackPanel;
using TextBox = System.Windows.Controls.TextBox;
using UserControl = System.Windows.Controls.UserControl;

namespace WPF.Cmd.Watchlist
{
    /// <summary>
    /// Interaction logic for WatchlistFilterView.xaml
    /// </summary>
    public partial class WatchlistFilterView : UserControl
    {
        internal WatchlistFilterViewModel ViewModel
        {
            // Each access looks up the ViewModel entry in this control's resources, so it only
            // works once InitializeComponent has loaded them.
            get { return (WatchlistFilterViewModel)Resources["ViewModel"]; }
        }

        public IntPtr ParentHandle { get; set; }

        public WatchlistFilterView()
        {
            InitializeComponent();
            WatchlistTab.Items.CurrentChanging += (s, e) =>
                {
                    ViewModel.OnTabChanging(s, e);
                    if (e.Cancel)
                    {
                        // The restore is queued with BeginInvoke so it runs after the cancelled
                        // change has unwound; it points SelectedTab back at the item that stayed
                        // current and refocuses the tabs.
                        Dispatcher.CurrentDispatcher.BeginInvoke(new Action(() =>
                        {
                            ViewModel.WatchlistTabs.SelectedTab = WatchlistTab.Items.CurrentItem as WatchlistTabModel;
                            WatchlistTab.Focus();
                        }));
                    }
                };

            ViewModel.RequestSaveOnModify += (s) =>
            {
                Console.Write(Window.GetWindow(this));
                WatchlistSaveModifiedDialog wnd = new WatchlistSaveModifiedDialog(!s.IsSystemWl());
                // Parent must be a WatchlistFilterComponent here; otherwise the cast gives null
                // and the call throws.
                new WindowInteropHelper(wnd).Owner = ((Parent as WatchlistFilterComponent).GetContainerHwnd());
                wnd.ShowDialog();
                return wnd.Result;
            };

            ViewModel.RequestSaveAs += (wlcode, wlDesc, isSaveLocally) =>
            {
                WatchlistSaveAsDialog wnd = new WatchlistSaveAsDialog(wlcode, wlDesc, isSaveLocally);
                new WindowInteropHelper(wnd).Owner = ((Parent as WatchlistFilterComponent).GetContainerHwnd());
                var result = wnd.ShowDialog();

                // A null or false result from ShowDialog both count as cancel and give the model
                // null.
                if (result.HasValue == false || result != true)
                {
                    return null;
                }

                return new WatchlistFilterViewModel.SaveAsReturn { wlCode = wnd.wlCode, wlPath = wnd.wlPath, wlDescription = wnd.wlDescription };
            };

            ViewModel.OnSaveEmpty += ViewModel_OnSaveEmpty;
            WatchlistTab.SelectionChanged += ViewModel.OnTabChanged;

            // When the configuration menu closes, the model is asked whether settings changed and
            // only then shows its popup message.
            Configuration.ContextMenu.Closed += (s,e) =>
            {
                if (ViewModel.IsConfigSettingsChanged())
                {
                    ViewModel.NotifyPopupMessage();
                }
            };

            // Detaches the named handler so the model stops showing message boxes through an
            // unloaded view.
            this.Unloaded += (s, e) =>
            {
                ViewModel.OnSaveEmpty -= ViewModel_OnSaveEmpty;
            };
        }

        void ViewModel_OnSaveEmpty()
        {
            MessageBox.Show("Empty watchlist can not be saved.", "Empty Watchlist", System.Windows.MessageBoxButton.OK, System.Windows.MessageBoxImage.Exclamation);
        }

        /// <summary>
        /// Runs when a tab header changes size and, for each TextBlock in its StackPanel, asks the
        /// fade helper whether the text needs fading at the panel's actual width. Senders that are
        /// not StackPanels, or whose DataContext is not a WatchlistTabModel, are skipped.
        /// </summary>
        void TabSizeChanged(object sender, SizeChangedEventArgs e)
        {
            var tabBar = sender as StackPanel;

            if (tabBar == null)
                return;
            
            var item = tabBar.DataContext as WatchlistTabModel;
            if (item is WatchlistTabModel)
            {
                foreach (object labelObj in tabBar.Children)
                {
                    TextBlock label = labelObj as TextBlock;
                    if(label != null)
                    {
                        WPF.Common.FadeAwayTextBlockHelper.FadeAwayTextBlockIfNeeded(label, tabBar.ActualWidth);
                    }
                }
            }
        }
    }
    
    /// <summary>
    /// Replaces MenuItem's own click handling. Inside an ItemsControl an enabled item flips its
    /// check and a disabled one is forced unchecked. Base OnClick is never called, so the usual
    /// MenuItem click behaviour does not run.
    /// </summary>
    public class ConfigMenuItem : MenuItem
    {
        protected override void OnClick()
        {
            var ownerPanel = Parent as ItemsControl;
            if (ownerPanel != null)
                IsChecked = IsEnabled ? !IsChecked : false;
        }
    }

    internal class TabControlWidthConverter : IMultiValueConverter
    {
        public object Convert(object[] values, System.Type targetType, object parameter, System.Globalization.CultureInfo culture)
        {
            if (values == null)
                return 0;

            // Six inputs are expected: five widths followed by the show-sort-button flag.
            if (values[0] == null || values[1] == null || values[2] == null || values[3] == null || values[4] == null || values[5] == null)
            {
                return 0;
            }

            if (values[0].Equals(Double.NaN) || values[1].Equals(Double.NaN) || values[2].Equals(Double.NaN) || values[3].Equals(Double.NaN) || values[4].Equals(Double.NaN))
            {
                return 0;
            }

            double controlWidth = 0;
            double leftSideButtonsWidth = 0;
            double sortIndicatorWidth = 0;
            double unsharedButtonsWidth = 0;
            double rightSideButtonsWidth = 0;
            bool showSortButton;

            // Values are parsed from their text, so doubles and numeric strings both work, and
            // text that cannot be parsed becomes 0.
            double.TryParse(values[0].ToString(), out controlWidth);
            double.TryParse(values[1].ToString(), out leftSideButtonsWidth);
            double.TryParse(values[2].ToString(), out sortIndicatorWidth);
            double.TryParse(values[3].ToString(), out unsharedButtonsWidth);
            double.TryParse(values[4].ToString(), out rightSideButtonsWidth);
            bool.TryParse(values[5].ToString(), out showSortButton);


            // With the sort button shown, only the right-side buttons and a fixed 26 are
            // subtracted; for example, 500 - 80 - 26 = 394.
            if (showSortButton)
            {
                return Math.Round(controlWidth - rightSideButtonsWidth - 26d, 2);
            }

            // Otherwise every button width plus 15 is subtracted; for example, 500 - (40 + 20 + 30
            // + 80 + 15) = 315. The result is rounded to two places and can be negative.
            return Math.Round(controlWidth - (leftSideButtonsWidth + sortIndicatorWidth + unsharedButtonsWidth + rightSideButtonsWidth + 15d), 2);
        }

        public object[] ConvertBack(object value, System.Type[] targetTypes, object parameter, System.Globalization.CultureInfo culture)
        {
            // One-way only; widths are never pushed back to the sources.
            throw new System.NotSupportedException();
        }
    } 
}
