using ZALNORO.Client.Core.Cmd.Managed;
using ZALNORO.Client.Core.Cmd.Managed.FieldsAndTopics;
using System;
using System.Linq;
using System.Windows;
using WPF.Common;
using WPF.Controls;

namespace WPF.SecInfo.CompanyFinancials
{
    /// <summary>
    /// Filters main view based on parameters Item Group (i.e. group report contents), Currency to display data on, Report Periods (i.e, how many averages to include) and the 
    /// display order of the financial items.   
    /// </summary>
    public class CompanyFinancialsFilterComponent : ZalnoroComponent
    {
        /// <summary>
        /// View component for filtering company financials.
        /// </summary>
        private CompanyFinancialsFilterView view;

        /// <summary>
        /// ViewModel component for the view.
        /// </summary>
        private CompanyFinancialsFilterViewModel viewmodel;

        /// <summary>
        /// Initializes a new instance of the FilterStatementComponent class.
        /// </summary>
        public CompanyFinancialsFilterComponent()
        {
            viewmodel = new CompanyFinancialsFilterViewModel();
            view = new CompanyFinancialsFilterView();
            view.DataContext = viewmodel;
            view.Currency.DataContext = new WPF.Controls.Currency.CurrencyComboViewModel();
            // Passes view size changes up so the host can re-lay out the component after expand or
            // collapse.
            view.SizeChanged += (s, e) =>
            {
                NotifyComponentSizeChanged();
            };
            view.ExpandCollapseButton.Click += OnExpandCollapseClicked;
            this.Content = view;
        }

        /// <summary>
        /// Notify top component to expand/contract.
        /// </summary>
        /// <param name="sender">Expand Collapse Button.</param>
        /// <param name="e">Event Arguments.</param>
        private void OnExpandCollapseClicked(object sender, RoutedEventArgs e)
        {
            // Only the button name and desktop state go to the server; it decides how the
            // top-level component expands or collapses.
            var button = new SDO();
            button.Topic = SdoTopic.SecInfoCompanyFinancialFilterTopic;
            button.SetAtGrow(SdoField.ButtonName, 0, view.ExpandCollapseButton.Name);
            button.SetAtGrow(SdoField.DesktopState, 0, 1);
            RequestDataSDO(button, bVirtual: false);
        }

        /// <summary>
        /// Gets data from requests from server.
        /// </summary>
        /// <param name="sdo">Server data object.</param>
        /// <param name="requestId">Request Id.</param>
        /// <returns>True or False depending on if it translated correctly.</returns>
        public override bool OnData(SDO sdo, int? requestId)
        {
            if (sdo == null)
            {
                return false;
            }
            string fieldValue;
            // A "W32Controls" result carries native control handles and is handled here alone,
            // without the base class seeing it.
            sdo.GetAt(SdoField.TranslationResultEnum, 0, out fieldValue);
            if (fieldValue == "W32Controls")
            {
                SetW32Controls(sdo);
                return true;
            }
            else
            {

                string responseFieldResult;
                // Other replies name their request in the metadata, and the payload is read from
                // the inner SDO.
                var responseField = Common.SdoHelper.GetMetaData(sdo);
                responseField.GetAt(SdoField.TranslationResultEnum, 0, out responseFieldResult);

                SDO innerSdo;
                sdo.GetAt(SdoField.InnerSDO, 0, out innerSdo);

                if (responseFieldResult == "SecurityFinancialDataTopLevelItemGet")
                {
                    SetGroups(innerSdo);
                }
                else if (responseFieldResult == "SecurityFinancialDataPeriodTypeGet")
                {
                    SetPeriods(innerSdo);
                }

            }
            // Every reply except W32Controls also reaches the base class, including ones not
            // matched above.
            return base.OnData(sdo, requestId);
        }

        /// <summary>
        /// Allow the main component to reset.
        /// </summary>
        /// <returns>Default true.</returns>
        public override bool OnClear()
        {
            return true;
        }

        /// <summary>
        /// Send Data to server.
        /// </summary>
        /// <returns>True or False.</returns>
        public override bool OnRequest()
        {
            SDO sdo = new SDO();
            // Builds the request from the same fields that are saved, so a request and a saved
            // layout agree.
            OnSaveFormat(sdo);
            // The -1 "all periods" marker is stripped before sending, so the server gets no period
            // identifiers at all.
            if (IsAllPeriods(sdo))
            {
                sdo.ClearField(SdoField.ReportPeriodIdentifier);
            }
            sdo.SetAtGrow(SdoField.DesktopState, 0, 1);
            RequestDataSDO(sdo, bVirtual: false);
            return true;
        }

        /// <summary>
        /// Save properties
        /// </summary>
        /// <param name="sdo">SDO for showing properties</param>
        public override bool OnSaveFormat(SDO sdo)
        {
            sdo.SetAtGrow(SdoField.SecinfoSort, 0, viewmodel.SelectedColumnOrder);
            // Cleared first so rows left from an earlier, longer selection don't stay behind.
            sdo.ClearField(SdoField.ReportPeriodIdentifier);

            int[] periods = viewmodel.SelectedPeriods;
            // An empty or null selection is saved as a single -1, which OnLoadFormat and OnRequest
            // read as all periods.
            if (IsAllPeriods(periods))
            {
                sdo.SetAtGrow(SdoField.ReportPeriodIdentifier, 0, -1);
            }
            else if (periods != null)
            {
                for (var i = 0; i < periods.Count(); i++)
                {
                    sdo.SetAtGrow(SdoField.ReportPeriodIdentifier, i, periods[i]);
                }
            }

            var selectedItemGroup = viewmodel.SelectedItemGroup;
            if (selectedItemGroup != null)
            {
                sdo.SetAtGrow(SdoField.FinancialGroupId, 0, selectedItemGroup.Id);
            }
            return base.OnSaveFormat(sdo);
        }

        /// <summary>
        /// Load properties.
        /// </summary>
        /// <param name="sdo">SDO to retrieve properties.</param>
        /// <returns>True.</returns>
        public override bool OnLoadFormat(SDO sdo)
        {
            // Seeded with the current default so the value stays unchanged when the SDO lacks the
            // field, assuming GetAt leaves it untouched then.
            string defaultcolumnOrder = viewmodel.DefaultColumnOrder;
            sdo.GetAt(SdoField.SecinfoSort, 0, out defaultcolumnOrder);
            viewmodel.DefaultColumnOrder = defaultcolumnOrder;
            viewmodel.SelectDefaultColumnOrder();

            int[] defaultReport = viewmodel.DefaultReportPeriodId;
            // A saved -1 becomes an empty array, so SelectDefaultReportPeriodId clears every
            // period and all periods are meant.
            if (IsAllPeriods(sdo))
            {
                defaultReport = new int[0];
            }
            else
            {
                int rowcount = sdo.GetRowCount(SdoField.ReportPeriodIdentifier);
                // If no period rows were saved, the earlier default is kept.
                if (rowcount > 0)
                {
                    defaultReport = new int[rowcount];
                    for (var i = 0; i < rowcount; i++)
                    {
                        sdo.GetAt(SdoField.ReportPeriodIdentifier, i, out defaultReport[i]);
                    }
                }
            }

            viewmodel.DefaultReportPeriodId = defaultReport;
            viewmodel.SelectDefaultReportPeriodId();

            int defaultGroupId = viewmodel.DefaultItemGroup;
            sdo.GetAt(SdoField.FinancialGroupId, 0, out defaultGroupId);
            viewmodel.DefaultItemGroup = defaultGroupId;
            viewmodel.SelectDefaultItemGroup();
            return base.OnLoadFormat(sdo);
        }

        /// <summary>
        /// Size of component.
        /// </summary>
        /// <param name="cx">Width</param>
        /// <param name="cy">Height</param>
        /// <returns>True.</returns>
        public override bool OnSize(int cx, int cy)
        {
            this.Width = cx;
            // NaN lets the height follow the content while the width follows the host.
            this.Height = double.NaN;
            return true;
        }

        /// <summary>
        /// Set Item Groups
        /// </summary>
        /// <param name="data">SDO containing item groups.</param>
        private void SetGroups(SDO data)
        {
            viewmodel.ItemGroups.Clear();
            // "All" with Id 0 is put back first because Clear removed it, and the server groups
            // follow it.
            viewmodel.ItemGroups.Insert(0, ItemGroup.AllGroups);
            SdoHelper.ReflectObservableCollectionFromSdoField(viewmodel.ItemGroups, data, SdoField.FinancialGroupId);
            // Reselects the saved group now that the list may hold it; if the load ran before the
            // list arrived, the match fails and is skipped.
            viewmodel.SelectDefaultItemGroup();
        }

        /// <summary>
        /// Set Report Periods.
        /// </summary>
        /// <param name="data">SDO containing report periods.</param>
        private void SetPeriods(SDO data)
        {
            viewmodel.Periods.Clear();
            SdoHelper.ReflectObservableCollectionFromSdoField(viewmodel.Periods, data, SdoField.PeriodTypeId);
            // Reapplies the saved period selection to the freshly loaded period items.
            viewmodel.SelectDefaultReportPeriodId();
        }

        /// <summary>
        /// Set controls for creating View.
        /// </summary>
        /// <param name="sdo">SDO containing W32Control Pointers.</param>
        private void SetW32Controls(SDO sdo)
        {
            if (sdo == null)
            {
                return;
            }

            IntPtr requestButtonPtr = IntPtr.Zero;
            // Row 0 holds the request button handle and row 1 the security bar handle; a zero
            // handle leaves that host empty.
            sdo.GetAt(SdoField.W32ControlValuePtr, 0, out requestButtonPtr);
            if (requestButtonPtr != IntPtr.Zero)
            {
                W32Container requestButtonContainer = new W32Container(requestButtonPtr);
                view.requestButtonHost.Content = requestButtonContainer;
            }
            IntPtr securityBarPtr = IntPtr.Zero;
            sdo.GetAt(SdoField.W32ControlValuePtr, 1, out securityBarPtr);
            if (securityBarPtr != IntPtr.Zero)
            {
                W32Container securityBarContainer = new W32Container(securityBarPtr);
                view.secNavEditHost.Content = securityBarContainer;
            }
        }

        /// <summary>
        /// Checks if SDO contains reportperiod's "All Types" value. 
        /// </summary>
        /// <param name="sdo">SDO containing report periods.</param>
        /// <returns>True if SDO contains the contains -1 report period value else returns false.</returns>
        private bool IsAllPeriods(SDO sdo)
        {
            // Only a single row equal to -1 counts; -1 mixed with other rows does not.
            if (sdo.GetRowCount(SdoField.ReportPeriodIdentifier) == 1)
            {
                int selectedPeriod;
                sdo.GetAt(SdoField.ReportPeriodIdentifier, 0, out selectedPeriod);
                if (selectedPeriod== -1)
                {
                    return true;                    
                }
            }
            return false;
        }

        /// <summary>
        /// Checks if no period is selected, which stands for all periods.
        /// </summary>
        /// <param name="periods">Array of selected periods.</param>
        /// <returns>True if the array is null or empty else returns false.</returns>
        private bool IsAllPeriods(int[] periods)
        {
            if (periods == null || periods.Count() == 0)
            {
                return true;
            }
            return false;
        }
    }
}
