/*
 * Exposes the sort indicator to UI automation. The custom peer answers both the Value and Invoke
 * patterns with itself. Value returns the text form of SortLine's border brush, and Invoke raises
 * a synthetic MouseEnter on SortLine so its hover handling runs. The value is read-only and
 * SetValue always throws.
 */
using System.Windows;
using System.Windows.Automation.Peers;
using System.Windows.Controls;
using System.Windows.Media.Animation;
using System.Windows.Input;
using System.Windows.Automation.Provider;
using ZALNORO.Client.Core.Cmd.Managed;
using WPF.Common;

namespace WPF.Cmd.Watchlist
{
    /// <summary>
    /// Interaction logic for WatchlistSortView.xaml
    /// </summary>
    public partial class WatchlistSortView : UserControl
    {
        public WatchlistSortView()
        {
            InitializeComponent();
        }

        protected override AutomationPeer OnCreateAutomationPeer()
        {
            return new WatchlistSortViewAutomationPeer(this);
        }

        public string GetBackgroundColour()
        {
            // For a SolidColorBrush, ToString gives the colour as #AARRGGBB text.
            return SortLine.BorderBrush.ToString();
        }

        public void AutomationSimulateMouseEnter()
        {
            // The event is synthetic, so its timestamp is 0; RoutedEvent must be set before
            // RaiseEvent can route it.
            var eventArg = new MouseEventArgs(Mouse.PrimaryDevice, 0) { RoutedEvent = Mouse.MouseEnterEvent };
            SortLine.RaiseEvent(eventArg);
        }
        
    }

    class WatchlistSortViewAutomationPeer : System.Windows.Automation.Peers.FrameworkElementAutomationPeer, IValueProvider, IInvokeProvider
    {
        private readonly WatchlistSortView mWatchlistSortView;

        public WatchlistSortViewAutomationPeer(WatchlistSortView owner): base(owner)
        {
            mWatchlistSortView = owner;
        }

        public override object GetPattern(PatternInterface patternInterface)
        {
            if(patternInterface == PatternInterface.Value ||
                patternInterface == PatternInterface.Invoke)
            {
                return this;
            }

            // Every other pattern returns null instead of the base result, so the peer offers only
            // these two.
            return null;
        }

        public void Invoke()
        {
            mWatchlistSortView.AutomationSimulateMouseEnter();
        }

        public string Value
        {
            get
            {
                return mWatchlistSortView.GetBackgroundColour();
            }
        }

        public bool IsReadOnly
        {
            get
            {
                return true;
            }
        }


        public void SetValue(string value)
        {
            throw new System.InvalidOperationException();
        }

    }
}
