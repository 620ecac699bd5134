/*
 * Hosts a consensus-estimates view and routes incoming SDO packets into it. Each packet is
 * dispatched on a string in row 0 of field 4969: it fills the period list, fills the listing list,
 * builds charts, or embeds native grid handles. Changing a combo box or clicking the
 * expand/collapse button sends a request SDO that names the control by its Name. The saved format
 * holds the selected period, listing and tab index. On load, only the period and tab are restored.
 */
using ZALNORO.Client.Core.Cmd.Managed;
using ZALNORO.Client.Core.Cmd.Managed.FieldsAndTopics;
using System;
using System.Collections.ObjectModel;
using System.Windows;
using System.Windows.Controls;
using WPF.Common;
using WPF.Controls;

namespace WPF.SecInfo.ConsensusEstimates
{
    public class ConsensusEstimatesDetailComponent : ZalnoroComponent
    {
        ConsensusEstimatesDetailView view;
        ConsensusEstimatesDetailViewModel viewModel;

        public ConsensusEstimatesDetailComponent() {
            viewModel = new ConsensusEstimatesDetailViewModel();
            view = new ConsensusEstimatesDetailView();
            // The view's bindings resolve against this view model. Both combo boxes share one
            // handler, which tells them apart by sender.
            view.DataContext = viewModel;
            view.ListingComboBox.SelectionChanged += OnFilterChanged;
            view.PeriodComboBox.SelectionChanged += OnFilterChanged;
            view.ExpandCollapseButton.Click += OnExpandCollapseClicked;
            Content = view;
        }

        /// <summary>
        /// Clears the listings and the charts only. Periods and their selection are kept.
        /// </summary>
        public override bool OnClear()
        {
            viewModel.Listings.Clear();
            view.ClearCharts();
            return true;
        }

        public override bool OnData(ZALNORO.Client.Core.Cmd.Managed.SDO sdo, int? nRequestID)
        {
            // A packet whose type string matches no branch is ignored but still reported as
            // handled.
            if (sdo == null) return false;
            string sComponentType;
            sdo.GetAt((SdoField)4969, 0, out sComponentType);
            if (sComponentType == "Period")
            {
                SetPeriods(sdo);
            }
            else if (sComponentType == "Listing")
            {
                SetListings(sdo);
            }
            else if (sComponentType == "RecommendationOverviews")
            {
                view.CreateCharts(sdo);
            }
            else if (sComponentType == "W32Controls")
            {
                SetW32Controls(sdo);
            }
            return true;
        }

        /// <summary>
        /// The period and listing Ids are written only when something is selected, so an empty
        /// selection leaves those fields unset. The tab index is always written.
        /// </summary>
        public override bool OnSaveFormat(SDO sdo)
        {
            if (sdo == null) return false;
            PeriodModel period = viewModel.Periods.SelectedPeriod;
            if (period != null)
                sdo.SetAtGrow((SdoField)4567 /*CONSENSUS_MONTH_END_SINCE*/, 0, period.Id);
            ListingModel listing = viewModel.Listings.SelectedListing;
            if (listing != null)
            {
                sdo.SetAtGrow((SdoField)3959, 0, listing.Id);
            }
            sdo.SetAtGrow((SdoField)2497, 0, view.DetailTabControl.SelectedIndex);
            return true;
        }

        public override bool OnLoadFormat(SDO sdo)
        {
            Int32 defaultMonth=viewModel.Periods.DefaultPeriod;
            // The value read from the format becomes the new default, and the selection is
            // re-applied right away against the periods already loaded.
            sdo.GetAt((SdoField)4567 /*CONSENSUS_MONTH_END_SINCE*/, 0, out defaultMonth);
            viewModel.Periods.DefaultPeriod = defaultMonth;
            viewModel.Periods.SelectDefaultPeriod();
            int selectedTab=1;
            // The stored index is assigned straight to SelectedIndex, with no range check here.
            sdo.GetAt((SdoField)2497, 0, out selectedTab);
            view.DetailTabControl.SelectedIndex = selectedTab;
            return true;
        }

        /// <summary>
        /// Rows 0 and 1 of field 7166 carry two separate native handles. A zero handle leaves that
        /// host's existing content unchanged.
        /// </summary>
        private void SetW32Controls(SDO sdo)
        {
            if (sdo == null) return;
            IntPtr pGridData=System.IntPtr.Zero;
            sdo.GetAt((SdoField)7166, 0, out pGridData);
            if (pGridData != System.IntPtr.Zero)
            {
                W32Container contain = new W32Container(pGridData);
                view.ForecastsGridHost.Content = contain;
            }
            IntPtr pBreakdown = System.IntPtr.Zero;
            sdo.GetAt((SdoField)7166, 1, out pBreakdown);
            if (pBreakdown != System.IntPtr.Zero)
            {
                W32Container contain = new W32Container(pBreakdown);
                view.AnalystsBreakDowGridHost.Content = contain;
            }
        }

        /// <summary>
        /// The request carries only which control changed, in field 5026, plus field 1321 set to 1.
        /// The selected value itself is not sent. Any other sender leaves 5026 unset.
        /// </summary>
        private void OnFilterChanged(object sender, SelectionChangedEventArgs e) {
            SDO filters=new SDO();
            filters.Topic = (SdoTopic)1671;
            if (sender==view.ListingComboBox)
            {
                filters.SetAtGrow((SdoField)5026, 0, view.ListingComboBox.Name);
            }
            else if (sender==view.PeriodComboBox)
            {
                filters.SetAtGrow((SdoField)5026, 0, view.PeriodComboBox.Name);
            }
            filters.SetAtGrow((SdoField)1321, 0, 1);
            RequestDataSDO( filters, false);
        }

        /// <summary>
        /// Same request shape as OnFilterChanged, naming the button instead of a combo box.
        /// </summary>
        private void OnExpandCollapseClicked(object sender, RoutedEventArgs e) {
            SDO filters = new SDO();
            filters.Topic = (SdoTopic)1671;
            filters.SetAtGrow((SdoField)5026, 0, view.ExpandCollapseButton.Name);
            filters.SetAtGrow((SdoField)1321, 0, 1);
            RequestDataSDO(filters, false);
        }
        
        private void SetPeriods(SDO data) {
            // Clearing first makes each Period packet replace the list rather than append to it.
            // The default is then re-selected from the fresh items.
            viewModel.Periods.Clear();
            ReflectObservableCollectionFromSdoField<PeriodModel>(viewModel.Periods, data, (SdoField)1935);
            viewModel.Periods.SelectDefaultPeriod();
        }
        
        private void SetListings(SDO data) {
            viewModel.Listings.Clear();
            ReflectObservableCollectionFromSdoField<ListingModel>(viewModel.Listings, data, (SdoField)1097);
            viewModel.Listings.SelectDefaultListing();
        }

        private void ReflectObservableCollectionFromSdoField<T>(
            ObservableCollection<T> collection, SDO data, SdoField field) where T : new()
        {
            // Creates one new model per row of the given field and fills it from that row index. A
            // field with zero rows leaves the collection empty.
            for (int i = 0; i < data.GetRowCount(field); i++)
            {
                T resultModel = new T();
                data.ReflectTo(resultModel, i);
                collection.Add(resultModel);
            }
        }
    }
}
