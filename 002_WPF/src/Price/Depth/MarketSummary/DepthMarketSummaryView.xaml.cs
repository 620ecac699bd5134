/*
 * Code-behind for the market summary view, which creates its own DepthMarketSummaryViewModel as
 * DataContext. It exposes two ICommand dependency properties for bid and ask VWAP requests. The
 * MouseDown handlers reveal and focus a volume text box. Return, Escape or the LostKeyboardFocus
 * handlers hide the box again and pass its text to the matching command when CanExecute allows.
 * Typed input is filtered to digits before it reaches either box.
 */
using System.Windows;
using System.Windows.Controls;
using System.Windows.Input;

namespace WPF.Price.Depth.MarketSummary
{
    /// <summary>
    /// Interaction logic for DepthMarketSummaryView.xaml
    /// </summary>
    public partial class DepthMarketSummaryView : UserControl
    {
        public DepthMarketSummaryView()
        {
            // DataContext is assigned before InitializeComponent, so the view model is in place
            // while the XAML content loads.
            DataContext = new DepthMarketSummaryViewModel();
            InitializeComponent();
        }

        public ICommand DepthMarketSummaryRequestBidVwapCalc
        {
            get { return (ICommand)GetValue(DepthMarketSummaryRequestBidVwapCalcProperty); }
            set { SetValue(DepthMarketSummaryRequestBidVwapCalcProperty, value); }
        }

        /// <summary>
        /// Registered with a null default. The Collapse methods call CanExecute on it directly, so
        /// a command must be assigned before a text box is dismissed.
        /// </summary>
        public static readonly DependencyProperty DepthMarketSummaryRequestBidVwapCalcProperty =
            DependencyProperty.Register("DepthMarketSummaryRequestBidVwapCalc", typeof(ICommand), typeof(DepthMarketSummaryView), new PropertyMetadata(null));

        public ICommand DepthMarketSummaryRequestAskVwapCalc
        {
            get { return (ICommand)GetValue(DepthMarketSummaryRequestAskVwapCalcProperty); }
            set { SetValue(DepthMarketSummaryRequestAskVwapCalcProperty, value); }
        }

        public static readonly DependencyProperty DepthMarketSummaryRequestAskVwapCalcProperty =
            DependencyProperty.Register("DepthMarketSummaryRequestAskVwapCalc", typeof(ICommand), typeof(DepthMarketSummaryView), new PropertyMetadata(null));

        /// <summary>
        /// Every bid dismissal path ends here. It hides the box, then sends its current text,
        /// possibly empty, to the bid command.
        /// </summary>
        void CollapseBidTextBoxAndRequestVWapCalc()
        {
            MarketSummaryBidVolumeTextBox.Visibility = Visibility.Collapsed;
            if (DepthMarketSummaryRequestBidVwapCalc.CanExecute(MarketSummaryBidVolumeTextBox.Text))
            {
                DepthMarketSummaryRequestBidVwapCalc.Execute(MarketSummaryBidVolumeTextBox.Text);
            }
        }

        /// <summary>
        /// Ask counterpart of CollapseBidTextBoxAndRequestVWapCalc.
        /// </summary>
        void CollapseAskTextBoxAndRequestVWapCalc()
        {
            MarketSummaryAskVolumeTextBox.Visibility = Visibility.Collapsed;
            if (DepthMarketSummaryRequestAskVwapCalc.CanExecute(MarketSummaryAskVolumeTextBox.Text))
            {
                DepthMarketSummaryRequestAskVwapCalc.Execute(MarketSummaryAskVolumeTextBox.Text);
            }
        }

        private void MarketSummaryTotalBidVolume_MouseDown(object sender, MouseButtonEventArgs e)
        {
            MarketSummaryBidVolumeTextBox.Visibility = Visibility.Visible;
            MarketSummaryBidVolumeTextBox.Focus();
        }

        private void MarketSummaryBidVolumeTextBox_KeyUp(object sender, KeyEventArgs e)
        {
            switch (e.Key)
            {
                case Key.Return:
                    {
                        CollapseBidTextBoxAndRequestVWapCalc();
                        break;
                    }
                case Key.Escape:
                    {
                        // Escape empties the box first, so the command still runs, but with an
                        // empty string.
                        MarketSummaryBidVolumeTextBox.Text = "";
                        CollapseBidTextBoxAndRequestVWapCalc();
                        break;
                    }
            }
        }

        private void MarketSummaryTotalBidVolume_LostKeyboardFocus(object sender, RoutedEventArgs e)
        {
            CollapseBidTextBoxAndRequestVWapCalc();
        }

        /// <summary>
        /// Shared by both volume boxes. Marking the event handled cancels the typed text, so only
        /// text that passes ValidateTextEntry reaches the box.
        /// </summary>
        private void MarketSummaryVolumeTextBox_PreviewTextInput(object sender, TextCompositionEventArgs e)
        {
            e.Handled = !ValidateTextEntry(e);
        }

        private void MarketSummaryTotalAskVolume_MouseDown(object sender, MouseButtonEventArgs e)
        {
            MarketSummaryAskVolumeTextBox.Visibility = Visibility.Visible;
            MarketSummaryAskVolumeTextBox.Focus();
        }

        private void MarketSummaryAskVolumeTextBox_KeyUp(object sender, KeyEventArgs e)
        {
            switch (e.Key)
            {
                case Key.Return:
                    {
                        CollapseAskTextBoxAndRequestVWapCalc();
                        break;
                    }
                case Key.Escape:
                    {
                        MarketSummaryAskVolumeTextBox.Text = "";
                        CollapseAskTextBoxAndRequestVWapCalc();
                        break;
                    }
            }
        }

        private void MarketSummaryTotalAskVolume_LostKeyboardFocus(object sender, RoutedEventArgs e)
        {
            CollapseAskTextBoxAndRequestVWapCalc();
        }

        /// <summary>
        /// char.IsDigit also accepts Unicode decimal digits beyond 0-9, and empty text passes.
        /// Example: "42" passes, while "4.2" fails at the dot.
        /// </summary>
        bool ValidateTextEntry(TextCompositionEventArgs e)
        {
            var inputText = e.Text;
            for (var i = 0; i < inputText.Length; i++)
            {
                if (!char.IsDigit(inputText[i]))
                {
                    return false;
                }
            }
            return true;
        }

    }
}
