/*
 * Code-behind for the filter view. On load it subscribes to the view model's ResetAll so every
 * input control is reset together, it supplies the filter callbacks that pick which security types
 * and countries each list shows, and it opens the default-action dialog from the configuration
 * button.
 */
namespace WPF.Cmd.SecuritySearch
{
    using System.Windows;
    using System.Windows.Controls;
    using System.Windows.Data;
    using System.Windows.Threading;
    using WPF.Cmd.SecuritySearch.CountryFilter;
    using WPF.Cmd.SecuritySearch.DefaultAction;
    using WPF.Cmd.SecuritySearch.SectypeFilter;
    using WPF.Cmd.SecuritySearch.WatchlistSearch;

    public partial class SecuritySearchFilterView : UserControl
    {
        public SecuritySearchFilterView()
        {
            InitializeComponent();
            this.Loaded += SecuritySearchFilterView_Loaded;
        }

        void SecuritySearchFilterView_Loaded(object sender, RoutedEventArgs e)
        {
            // The handler is attached on every Loaded event, so it is removed first and a reload
            // keeps one subscription.
            if (this.DataContext is SecuritySearchFilterViewModel)
            {
                (this.DataContext as SecuritySearchFilterViewModel).ResetAll -= Reset;
                (this.DataContext as SecuritySearchFilterViewModel).ResetAll += Reset;
            }
        }

        void Reset()
        {
            // Invoke waits until DoResetAll has run on the view's dispatcher at Loaded priority,
            // so the reset is finished before Reset returns.
            this.Dispatcher.Invoke(DispatcherPriority.Loaded, new System.Action(() =>
            {
                this.DoResetAll();
            }));
        }

        /// <summary>
        /// Each control clears its own input.
        /// </summary>
        void DoResetAll()
        {
            this.SearchTextBox.Reset();
            this.CountryCombo.Reset();
            this.SecTypeCombo.Reset();
            this.ExchangeCombo.Reset();
            this.SecFilterView.Reset();
        }

        /// <summary>
        /// Filter callbacks for CollectionViewSource instances: each keeps an item only when one
        /// flag of its model is true, so one security type or country list can show different
        /// subsets.
        /// </summary>
        void UnderlyingFilter(object sender, FilterEventArgs e)
        {
            SectypeModel secType = e.Item as SectypeModel;
            e.Accepted = secType.IsUnderlying;
        }

        void WatchlistSearchFilter(object sender, FilterEventArgs e)
        {
            e.Accepted = (e.Item as SectypeModel).IsWatchlistSearch;
        }

        void WatchlistCountryFilter(object sender, FilterEventArgs e)
        {
            e.Accepted = (e.Item as CountryFilterModel).IsWatchlist;
        }

        void SecuritySearchCountryFilter(object sender, FilterEventArgs e)
        {
            e.Accepted = (e.Item as CountryFilterModel).HasAccess;
        }

        void SecuritySearchFilter(object sender, FilterEventArgs e)
        {
            e.Accepted = (e.Item as SectypeModel).IsSecuritySearch;
        }

        /// <summary>
        /// Opens the dialog with the configured choices and the current default; only a true dialog
        /// result copies the chosen action back, so cancelling keeps the old one.
        /// </summary>
        void Configuration_Click(object sender, RoutedEventArgs e)
        {
            SecuritySearchFilterProperties props = (DataContext as SecuritySearchFilterViewModel).FilterProperties;
            DefaultActionWindow window = new DefaultActionWindow(props.DefaultActionList, props.DefaultAction);
            if (window == null)
            {
                return;
            }

            if (window.ShowDialog() == true)
            {
                props.DefaultAction = window.selectedDA;
            }
        }
    }
}
