/*
 * Hosts the security search filter view, gives each part of it a new view model, and feeds the
 * view's CollectionViewSource resources for security types and countries. Incoming SDOs go through
 * OnData: a focus command on the work-area topic moves focus to the search box and stops there; a
 * message whose sender field reads W32Controls first has native window handles set into four
 * grids; every non-null SDO not stopped by the focus command then goes to the base component.
 */
namespace WPF.Cmd.SecuritySearch
{
    using System;
    using System.Windows.Data;
    using ZALNORO.Client.Core.Cmd.Managed;
    using ZALNORO.Client.Core.Cmd.Managed.FieldsAndTopics;
    using WPF.Cmd.SecuritySearch.CountryFilter;
    using WPF.Cmd.SecuritySearch.ExchangeFilter;
    using WPF.Cmd.SecuritySearch.SearchHistory;
    using WPF.Cmd.SecuritySearch.SecondaryFilter;
    using WPF.Cmd.SecuritySearch.SecondaryFilter.ClassificationFilter;
    using WPF.Cmd.SecuritySearch.SecondaryFilter.CurrencyFilter;
    using WPF.Cmd.SecuritySearch.SectypeFilter;
    using WPF.Cmd.SecuritySearch.WatchlistSearch;
    using WPF.Common;
    using WPF.Controls;

    public class SecuritySearchFilterComponent : ZalnoroComponent
    {
        /// <summary>
        /// Topic and field ids read from incoming SDOs in OnData and SetGridHandle.
        /// </summary>
        const ushort FocusWorkAreaTopic = 3592;
        const SdoField WorkAreaCommandField = (SdoField)11000;
        const SdoField CommandSenderField = (SdoField)4969;
        const SdoField W32HandleField = (SdoField)7166;

        SecuritySearchFilterView view;

        public SecuritySearchFilterComponent()
        {
            view = new SecuritySearchFilterView();

            // Each sub-view and combo gets a separate new view model instance.
            this.view.DataContext = new SecuritySearchFilterViewModel();
            this.view.SearchHistoryView.DataContext = new SearchHistoryViewModel();
            this.view.SecFilterView.DataContext = new SecondaryFilterViewModel();
            this.view.WlSearchView.DataContext = new WatchlistSearchViewModel();
            this.view.ExchangeCombo.DataContext = new ExchangeFilterViewModel();
            this.view.SecFilterView.CurrencyCombo.DataContext = new CurrencyFilterViewModel();
            this.view.SecFilterView.ClassificationCombo.DataContext = new ClassificationFilterViewModel();
            // The security type and country combos show their view model's list through the
            // view's filtered collection views.
            SectypeViewModel secTypes = new SectypeViewModel();
            CountryFilterViewModel countries = new CountryFilterViewModel();
            this.view.SecTypeCombo.DataContext = secTypes;
            this.view.CountryCombo.DataContext = countries;
            ((CollectionViewSource)this.view.Resources["SecuritySearchSecTypes"]).Source = secTypes.SectypeCollection;
            ((CollectionViewSource)this.view.Resources["SecuritySearchCountries"]).Source = countries.CountryCollection;
            this.Content = this.view;

            // dependency injection
            this.Inject<SecuritySearchFilterProperties>(new SecuritySearchFilterProperties());
            // Registers one SecuritySearchFilterProperties and one RegionToCountriesDict under
            // their types, after the view models above have been created.
            this.Inject<RegionToCountriesDict>(new RegionToCountriesDict());
        }

        public override bool OnData(SDO sdo, int? nRequestID)
        {
            if (sdo == null)
            {
                return false;
            }

            // Only the first value of the command field is checked; when it is absent the query
            // falls back to the empty default and the SDO falls through.
            if ((ushort)sdo.Topic == FocusWorkAreaTopic &&
                SdoHelper.Query(sdo, WorkAreaCommandField, 0, "") == "focusTextBox")
            {
                this.view.SearchTextBox.Focus();
                // Returns true without calling the base handler, so this command goes no further.
                return true;
            }
            sdo.GetAt(CommandSenderField, 0, out string sender);
            if (sender == "W32Controls")
            {
                this.SetW32Controls(sdo);
            }
            // Reached for every non-null SDO except the focus command, including W32Controls
            // messages.
            return base.OnData(sdo, nRequestID);
        }

        private void SetW32Controls(SDO sdo)
        {
            if (sdo == null)
            {
                return;
            }
            // Handles are read by position: 0 secGrid, 1 wlSearchCatGrid, 2 wlSearchConstGrid, 3
            // underlyingGrid, so the sender must send them in that order.
            int idx = 0;
            SetGridHandle(sdo, idx++, this.view.SecFilterView.secGrid);
            SetGridHandle(sdo, idx++, this.view.WlSearchView.wlSearchCatGrid);
            SetGridHandle(sdo, idx++, this.view.WlSearchView.wlSearchConstGrid);
            SetGridHandle(sdo, idx++, this.view.SecFilterView.underlyingGrid);
        }

        private void SetGridHandle(SDO sdo, int idx, W32Control grid)
        {
            IntPtr ptr = SdoHelper.Query(sdo, W32HandleField, idx, IntPtr.Zero);
            // A zero handle, which is also the query's default, leaves the grid's current content;
            // any other handle is wrapped in a new W32Container that replaces it.
            if (ptr != IntPtr.Zero)
            {
                var container = new W32Container(ptr);
                grid.Content = container;
            }
        }
    }
}
