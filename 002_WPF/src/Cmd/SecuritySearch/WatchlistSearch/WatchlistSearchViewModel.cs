/*
 * Builds and filters a category tree for watchlist security search. OnData stores a region/country
 * description dictionary, two category sort SDOs (by security type or by country) and paged search
 * results. UpdateCategoryTree then rebuilds FilteredTreeDataModel from the sort SDO chosen by
 * FilterProperties.IsRegionCountryOrder, optionally prunes it to nodes reached by search results,
 * and narrows it by the selected country/region and security-type filters. Outgoing requests
 * (search, node search with local filters, watchlist import) leave through the RequestDataSdo
 * event. PostInjection must run once FilterProperties is injected, so that filter changes and
 * resets redraw the tree.
 */
#region Imports
using ZALNORO.Client.Core.Cmd.Managed;
using ZALNORO.Client.Core.Cmd.Managed.FieldsAndTopics;
using System;
using System.Collections.Generic;
using System.Collections.ObjectModel;
using System.Linq;
using WPF.Cmd.SecuritySearch.CountryFilter;
using WPF.Cmd.SecuritySearch.SectypeFilter;
using WPF.Common;
#endregion
namespace WPF.Cmd.SecuritySearch.WatchlistSearch
{
    public class WatchlistSearchViewModel : ViewModelBase, IInjectEvents, IComponentRequestSdo
    {
        public event RequestDataSdoHandler RequestDataSdo;
        public WatchlistSearchViewModel()
        {
            // The OK command sends a SecuritySearchForWatchlists request; nothing is sent when no
            // handler is attached to RequestDataSdo.
            _selectionOKCommand = new DelegateCommand(() =>
            {
                // request for symbol securities and register
                var infoSdo = new ZALNORO.Client.Core.Cmd.Managed.SDO();
                infoSdo.SetAtGrow(SdoField.Source, 0, 1);
                infoSdo.SetAtGrow(SdoField.Topic, 0, (ushort)SdoTopic.SecuritySearchForWatchlists);
                RequestData(infoSdo, false);
            });
        }

        #region Public Methods
        /// <summary>
        /// Drops stored results and rebuilds the tree without result pruning; the selected filters
        /// are still applied by UpdateCategoryTree, and nothing happens until a sort SDO has
        /// arrived.
        /// </summary>
        public void OnReset()
        {
            //Reset has been triggered, remove all search results and only show the category tree
            WlSearchLastSdo = null;
            UpdateCategoryTree(false, false);
        }

        /// <summary>
        /// Component will receive data from a request
        /// to ComponentUtil.RequestData().  This is also the signature
        /// of the method that will be called to request data from STA.
        /// </summary>
        /// <param name="sdo">Root sdo containing data that component
        /// has subscribed to</param>
        /// <param name="nRequestID"></param>
        /// <returns>True to allow component content to show,
        /// False to suppress it</returns>
        [ZalnoroComponentAttribute(ZalnoroComponentMethod.OnData)]
        public bool OnData(SDO sdo, Int32? nRequestID)
        {
            // A row may carry a country, a region or both; both go into one code-to-description
            // dictionary, and a later row with the same code overwrites an earlier one.
            if ((SdoTopic)sdo.Topic == SdoTopic.RegionToCountryDictionary)
            {
                //update region country dictionary
                for (var i=0; i < sdo.GetRowCount(SdoField.CountryCode); i++)
                {
                    if (!string.IsNullOrEmpty(SdoHelper.Query<string>(sdo, SdoField.CountryCode, i, "")))
                    {
                        RegionCountryCodeDict[SdoHelper.Query<string>(sdo, SdoField.CountryCode, i, "")] = SdoHelper.Query<string>(sdo, SdoField.CountryDescription, i, "");
                    }
                    if (!string.IsNullOrEmpty(SdoHelper.Query<string>(sdo, SdoField.Region, i, "")))
                    {
                        RegionCountryCodeDict[SdoHelper.Query<string>(sdo, SdoField.Region, i, "")] = SdoHelper.Query<string>(sdo, SdoField.RegionDescription, i, "");
                    }
                    //the country with display flag 0 is the priority country
                    if (SdoHelper.Query<int>(sdo, SdoField.DisplayFlag, i, -1) == 0)
                    {
                        // If several rows have flag 0, the last one wins; the -1 default keeps a
                        // row with no flag from being taken as the priority country.
                        _PriorityCountryCode = SdoHelper.Query<string>(sdo, SdoField.CountryCode, i, "");
                    }
                }
            }
            else if ((SdoTopic)sdo.Topic == SdoTopic.AdditionalSecuritySearchInfoResponse)
            {
                // A missing SubTopic reads as ushort.MaxValue before the comparisons below.
                SdoTopic topic = (SdoTopic)SdoHelper.Query<ushort>(sdo, SdoField.SubTopic, 0, ushort.MaxValue);
                if (topic == SdoTopic.WlCategorySecTypeSort)
                {
                    // A copy is kept; only the security-type sort triggers a rebuild here, while
                    // the country sort below is just stored and used on the next rebuild, for
                    // example when IsRegionCountryOrder changes.
                    WlCategorySecTypeSortSdo = new ZALNORO.Client.Core.Cmd.Managed.SDO(sdo);
                    //need to update the tree
                    UpdateCategoryTree(false, false);
                }
                else if (topic == SdoTopic.WlCategoryCountrySort)
                {
                    WlCategoryCountrySortSdo = new ZALNORO.Client.Core.Cmd.Managed.SDO(sdo);
                }
                else if (topic == SdoTopic.WatchListSearchResults)
                {
                    // For a follow-up page, IsAddingData is true and the rows are appended after
                    // the stored SecurityCode rows (with 50 stored rows, the new page starts at
                    // row 50). A fresh search, or having no stored result, replaces the stored
                    // SDO.
                    var isAddingData = SdoHelper.Query<bool>(sdo, SdoField.IsAddingData, 0, false);
                    if (!isAddingData || WlSearchLastSdo == null)
                    {
                        WlSearchLastSdo = new ZALNORO.Client.Core.Cmd.Managed.SDO(sdo);
                    }
                    else if (isAddingData)
                    {
                        WlSearchLastSdo.AppendSdoAt(WlSearchLastSdo.GetRowCount(SdoField.SecurityCode), sdo);
                    }
                    // Passing isAddingData keeps the tree from being cleared before the new rows
                    // are inserted.
                    UpdateCategoryTree(true, isAddingData);
                }
            }
            else if ((SdoTopic)sdo.Topic == SdoTopic.WatchlistImport)
            {
                // Makes the next full rebuild select the My Watchlist node; RequestWlSearch clears
                // the flag again.
                isMyWatchlistSelectedByDefault = true;
                UpdateCategoryTree(false, false);
            }
            return true;
        }
        #endregion

        [Injectable]
        public SecuritySearchFilterProperties FilterProperties { get; set; }

        private ZALNORO.Client.Core.Cmd.Managed.SDO WlCategorySecTypeSortSdo;
        private ZALNORO.Client.Core.Cmd.Managed.SDO WlCategoryCountrySortSdo;
        private const string OthersDesc = "Others";
        private bool isMyWatchlistSelectedByDefault = false;


        [Injectable]
        public RegionToCountriesDict RegionToCountryDict { get; set; }

        /// <summary>
        /// Accumulated search results across pages; null means there are no results to prune the
        /// tree by.
        /// </summary>
        private ZALNORO.Client.Core.Cmd.Managed.SDO WlSearchLastSdo = null;

        public WLSearchTreeNodeViewModel FilteredTreeDataModel { get; set; } = new WLSearchTreeNodeViewModel();

        //Filter only matching tree nodes
        private void ExpandSelected(HashSet<string> selectedProperties)
        {
            foreach (var child in FilteredTreeDataModel.ObservableChildren)
            {
                //SecType
                child.IsMatch = false;
                if (child.IsMyWatchList || child.IsSystemWatchlistNode)
                {
                    child.IsMatch = true;//always show watchlist
                    continue;
                }

                var topProp = child.NodeProperties.First().Item1;
                if (topProp != SdoField.SecType && topProp != SdoField.CountryCode && topProp != SdoField.Region)
                    continue;
                if (selectedProperties.Contains(child.NodeProperties.First().Item2))
                {
                    child.IsMatch = true;
                }
                else
                {
                    // Children are never reset here, so a child already marked IsMatch true by an
                    // earlier pass is also kept by the Where below.
                    bool ChildExpanded = false;
                    foreach (var cchild in child.ObservableChildren)
                    {
                        if (selectedProperties.Contains(cchild.NodeProperties.First().Item2))
                        {
                            cchild.IsMatch = true;
                            ChildExpanded = true;
                        }
                    }
                    if (ChildExpanded)
                    {
                        child.IsMatch = true;
                    }

                    //Remove non-matches
                    child.ObservableChildren = new ObservableCollection<WLSearchTreeNodeViewModel>(child.ObservableChildren.Where(x => x.IsMatch == true).ToList());
                }

            }
            FilteredTreeDataModel.ObservableChildren = new ObservableCollection<WLSearchTreeNodeViewModel>(FilteredTreeDataModel.ObservableChildren.Where(x => x.IsMatch == true).ToList());
        }

        /// <summary>
        /// Each field/value pair of the clicked node is written to row 0: a Region is sent as
        /// CountryCode, and "Others" as an empty country code. A later pair with the same field
        /// overwrites an earlier one.
        /// </summary>
        public void RequestWlSearch(WLSearchTreeNodeViewModel m)
        {

            ZALNORO.Client.Core.Cmd.Managed.SDO infoSdo = new ZALNORO.Client.Core.Cmd.Managed.SDO();
            infoSdo.SetAtGrow(SdoField.Topic, 0, (ushort)SdoTopic.AdditionalSecuritySearchInfoRequest);
            infoSdo.SetAtGrow(SdoField.SubTopic, 0, (ushort)SdoSource.Pwspec);
            FilterProperties.IsGridItemSelected = false;

            //list of filter options
            infoSdo.SetAtGrow(SdoField.Source, 0, 1);
            foreach (Tuple<SdoField, string> f in m.NodeProperties)
            {
                SdoField fieldToAdd = f.Item1;
                if (fieldToAdd == SdoField.Region)
                    fieldToAdd = SdoField.CountryCode;
                string value = f.Item2;
                if (fieldToAdd == SdoField.CountryCode && value == OthersDesc)
                    value = "";
                infoSdo.SetAtGrow(fieldToAdd, 0, value);
            }

            //local filters - currently not in search result
            if (FilterProperties.SelectedSecurityType.Count > 0 && infoSdo.GetRowCount(SdoField.SecType) <= 0)
            {
                
                // Selected security types are added only when the node gave no SecType, so the
                // node's own value takes precedence over the local filter.
                int index = 0;

                //store sectype in result search when making a new page search request
                foreach (SectypeModel filter in FilterProperties.SelectedSecurityType)
                {
                    infoSdo.SetAtGrow(SdoField.SecType, index++, filter.SecTypeName);
                }
            }

            //local filters - currently not in search result
            if (FilterProperties.SelectedCountryRegion.Count > 0 && infoSdo.GetRowCount(SdoField.CountryCode) <= 0)
            {
                // Likewise, the selected countries or regions are sent only when the node gave no
                // country or region.
                int index = 0;

                //store country in result search when making a new page search request
                foreach (var country in FilterProperties.SelectedCountryRegion)
                {
                    infoSdo.SetAtGrow(SdoField.CountryCode, index++, country);
                }
            }

            //My Watchlist is no longer preselected
            isMyWatchlistSelectedByDefault = false;
            RequestData(infoSdo, false);
        }

        public void RequestWlImport()
        {
            //Send request
            var infoSdo = new ZALNORO.Client.Core.Cmd.Managed.SDO();
            infoSdo.SetAtGrow(SdoField.Topic, 0, (ushort)SdoTopic.WatchlistImport);
            infoSdo.SetAtGrow(SdoField.Source, 0, 1);
            RequestData(infoSdo, false);
        }

        /// <summary>
        /// Tree levels from top to bottom; TreeInsertionFromSdo and ApplySearchResults both walk
        /// these arrays in this order.
        /// </summary>
        private readonly SdoField[] SortBySecTypeTreeStructure = { SdoField.SecType, SdoField.CountryCode, SdoField.Market, SdoField.SecurityStandard };
        private readonly SdoField[] SortByCountryTreeStructure = { SdoField.CountryCode, SdoField.SecType, SdoField.Market, SdoField.SecurityStandard };

        /// <summary>
        /// Raises RequestDataSdo only when it has a subscriber; otherwise the request is dropped
        /// without notice.
        /// </summary>
        private void RequestData(ZALNORO.Client.Core.Cmd.Managed.SDO request, bool v)
        {
            if (RequestDataSdo != null)
            {
                RequestDataSdo(request, v);
            }
        }

        private void FilterSecType()
        {
            var useableFilters = new HashSet<string>();
            //local filters 
            foreach (SectypeModel filter in FilterProperties.SelectedSecurityType)
                useableFilters.Add(filter.SecTypeName);
            //Change the selection
            ExpandSelected(useableFilters);
        }

        /// <summary>
        /// A region is expanded to its country codes plus the region code itself, so both region
        /// and country nodes match: region EU with DE and FR gives {DE, FR, EU}.
        /// </summary>
        private void FilterRegionCountry()
        {
            var useableFilters = new HashSet<string>();
            foreach (var country in FilterProperties.SelectedCountryRegion)
            {
                if (RegionToCountryDict.ContainsKey(country))
                {
                    //This is a region, select all countries under it with the regionCode to String Dictionary
                    foreach (var child in RegionToCountryDict[country])
                    {
                        useableFilters.Add(child.CountryCode);
                    }
                    useableFilters.Add(country);
                }
                else
                {
                    useableFilters.Add(country);
                }
            }
            //Change the selection
            ExpandSelected(useableFilters);
        }

        /// <summary>
        /// The country/region pass runs first and the security-type pass works on the tree it left,
        /// so with both set only top nodes passing both remain.
        /// </summary>
        public void ApplyFilterProperties()
        {
            if (FilterProperties.SelectedCountryRegion.Count() != 0)
            {
                FilterRegionCountry();
            }
            if (FilterProperties.SelectedSecurityType.Count() != 0)
            {
                FilterSecType();
            }
            RaisePropertyChanged("FilteredTreeDataModel");
        }

        /// <summary>
        /// Clears IsMatch on every node at every depth before result matching marks the paths that
        /// are hit.
        /// </summary>
        private void FlagNoMatch(ObservableCollection<WLSearchTreeNodeViewModel> vm)
        {
            foreach (var d in vm)
            {
                d.IsMatch = false;
                FlagNoMatch(d.ObservableChildren);
            }
        }

        /// <summary>
        /// Walks backwards so RemoveAt does not shift unvisited indexes; watchlist nodes are always
        /// kept, and kept nodes are pruned recursively.
        /// </summary>
        private void RemoveNoMatch(ObservableCollection<WLSearchTreeNodeViewModel> vm)
        {
            for (var i = vm.Count - 1; i >= 0; i--)
            {
                if (vm[i].IsMatch == false && vm[i].IsMyWatchList == false && vm[i].IsSystemWatchlistNode == false)
                {
                    vm.RemoveAt(i);
                }
                else
                {
                    RemoveNoMatch(vm[i].ObservableChildren);
                }
            }
        }

        /// <summary>
        /// For each result row, walks down the tree one sort field per level and marks every node
        /// on the path. When a level has no node with the row's value, the walk stays at that level
        /// and the next field's value is looked up there. A row with SecType Equity, no country and
        /// Region EU marks Equity, then EU below it, and so on.
        /// </summary>
        private void ApplySearchResults(SdoField[] sortFields)
        {
            // With no results, the tree is left unpruned.
            if (WlSearchLastSdo == null || WlSearchLastSdo.GetRowCount(SdoField.SecurityCode) <= 0) return;

            FlagNoMatch(FilteredTreeDataModel.ObservableChildren);

            for (var i = 0; i < WlSearchLastSdo.GetRowCount(SdoField.SecurityCode); i++)
            {
                ObservableCollection<WLSearchTreeNodeViewModel> vm = FilteredTreeDataModel.ObservableChildren;
                foreach (SdoField sortField in sortFields)
                {
                    var xname = SdoHelper.Query<string>(WlSearchLastSdo, sortField, i, "");
                    // Uses the same region-then-"Others" fallback as tree building, so rows
                    // without a country reach the nodes built for them.
                    if (sortField == SdoField.CountryCode && string.IsNullOrEmpty(xname))
                    {
                        xname = SdoHelper.Query<string>(WlSearchLastSdo, SdoField.Region, i, "");
                        if (string.IsNullOrEmpty(xname))
                            xname = OthersDesc;
                    }
                    var vm2 = vm.FirstOrDefault(x => x.NodeProperties.First().Item2 == xname);
                    if (vm2 != null)
                    {
                        vm2.IsMatch = true;
                        vm = vm2.ObservableChildren;
                    }
                }

            }
            RemoveNoMatch(FilteredTreeDataModel.ObservableChildren);
        }

        /// <summary>
        /// Does nothing until the sort SDO for the current order has arrived; after that it
        /// rebuilds, prunes to search results when asked, and applies the selected filters.
        /// </summary>
        private void UpdateCategoryTree(bool bFilterOnSearchResult, bool isAddingData = false)
        {
            //build tree up from sdo
            var SortSdo = FilterProperties.IsRegionCountryOrder ? WlCategoryCountrySortSdo : WlCategorySecTypeSortSdo;
            var TreeStructure = FilterProperties.IsRegionCountryOrder ? SortByCountryTreeStructure : SortBySecTypeTreeStructure;


            if (SortSdo != null)
            {
                TreeInsertionFromSdo(FilteredTreeDataModel, SortSdo, TreeStructure, false, isAddingData);
                if (bFilterOnSearchResult)
                {
                    ApplySearchResults(TreeStructure);
                }
                ApplyFilterProperties();
            }
        }

        /// <summary>
        /// The row count of the first sort field decides how many rows are inserted; each row adds
        /// one path, and the node returned by AddToTree becomes the parent for the next field. An
        /// empty value at any level ends that row's path.
        /// </summary>
        private void TreeInsertionFromSdo(WLSearchTreeNodeViewModel node, ZALNORO.Client.Core.Cmd.Managed.SDO sdo, SdoField[] sortFields, bool isExpand, bool isAddingData = false)
        {
            //reload data flag. This allows old tree to be loaded untill new tree is loaded.
            if (!isAddingData)
            {
                //remove old tree data
                node.ObservableChildren.Clear();
            }

            //This assumes the SortFields list is ordered in tree order

            for (int i = 0; i < sdo.GetRowCount(sortFields[0]); i++)
            {
                //as we iterate through the sort fields, newNode is the node moving through the tree heirarchy
                var newNode = node;
                foreach (var sortField in sortFields)
                {
                    string countryCode = "";
                    string nameFiltering = SdoHelper.Query<string>(sdo, sortField, i, "");
                    if (sortField == SdoField.CountryCode)
                    {
                        if (string.IsNullOrEmpty(nameFiltering))
                        {
                            //set to Region instead of countrycode
                            nameFiltering = SdoHelper.Query<string>(sdo, SdoField.Region, i, "");
                            if (string.IsNullOrEmpty(nameFiltering))
                            {
                                nameFiltering = OthersDesc;
                            }
                        }
                        else
                        {
                            //we know we have CC, store it for priority change
                            countryCode = nameFiltering;
                        }
                    }
                    if (string.IsNullOrEmpty(nameFiltering))
                    {
                        //properties being traversed are empty  
                        break;
                    }
                    else
                    {
                        // Country and region nodes take their description from
                        // RegionCountryCodeDict, so codes are shown as-is if the dictionary reply
                        // has not arrived. The priority flag is passed only for a real country
                        // code equal to _PriorityCountryCode, never for a region fallback.
                        WLSearchTreeNodeViewModel vmNode = new WLSearchTreeNodeViewModel(nameFiltering, sortField, "");
                        if (sortField == SdoField.CountryCode || sortField == SdoField.Region)
                        {
                            string description;
                            if (RegionCountryCodeDict.TryGetValue(nameFiltering, out description))
                            {
                                vmNode.Description = description;
                            }
                            else
                            {
                                vmNode.Description = nameFiltering; //would get here with "Others"
                            }
                        }
                        //actually insert into the tree
                        newNode = newNode.AddToTree(vmNode, isExpand, countryCode != "" && nameFiltering == _PriorityCountryCode);
                    }
                }
            }

            // The two watchlist nodes are added only on a full rebuild, so appending a result page
            // does not duplicate them.
            if (!isAddingData)
            {
                //retrieve local watchlist
                WLSearchTreeNodeViewModel vm2a = new WLSearchTreeNodeViewModel("System WatchLists", SdoField.SecurityWatchlistId, "");
                vm2a.Description = "System Watchlists";
                vm2a.IsSystemWatchlistNode = true;
                node.AddToTree(vm2a, isExpand, true);

                //retrieve cloudwatchlist
                WLSearchTreeNodeViewModel vm2b = new WLSearchTreeNodeViewModel("My Watchlist(s)", SdoField.UniqueCloudWatchlistId, "");
                vm2b.IsMyWatchList = true;
                node.AddToTree(vm2b, isExpand, true);

                //first time tree has been setup, preselect it if there are watchlists.
                if (isMyWatchlistSelectedByDefault)
                {
                    // Set the CloudWatchlist selected
                    vm2b.IsSelected = true;
                }
            }
        }

        /// <summary>
        /// Subscribes to FilterProperties; every call adds another handler, so it must run once and
        /// only after injection.
        /// </summary>
        public void PostInjection()
        {
            FilterProperties.PropertyChanged += (sender, e) =>
             {
                 if (e.PropertyName == "SearchText")
                 {
                     // This is called every text change
                     if (String.IsNullOrEmpty(FilterProperties.SearchText))
                     {
                         // Clear searching
                         OnReset();
                     }
                 }
                 else if (e.PropertyName == "IsRegionCountryOrder")
                 {
                     // A new order rebuilds from the other sort SDO and re-prunes it to the stored
                     // results.
                     UpdateCategoryTree(true);
                 }
                 else if (e.PropertyName == "SelectedCountryRegion" || e.PropertyName == "SelectedSecurityType")
                 {
                     //selected items changed
                     OnReset();
                     // Changing either filter drops the stored results and rebuilds the tree
                     // before the filters are applied and the change is raised.
                     ApplyFilterProperties();
                 }
             };
            FilterProperties.ResetEvent += OnReset;
        }

        /// <summary>
        /// Empty until a row with DisplayFlag 0 arrives; until then no node is flagged as the
        /// priority country.
        /// </summary>
        private string _PriorityCountryCode = "";

        #region SelectionOK

        /// <summary>
        /// Maps both region and country codes to display descriptions; it is separate from the
        /// injected RegionToCountryDict, which lists the countries of each region.
        /// </summary>
        private Dictionary<string, string> RegionCountryCodeDict = new Dictionary<string, string>();
        private System.Windows.Input.ICommand _selectionOKCommand;

        public System.Windows.Input.ICommand SelectionOKCommand
        {
            get
            {
                return _selectionOKCommand;
            }
        }

        #endregion

    }

}
