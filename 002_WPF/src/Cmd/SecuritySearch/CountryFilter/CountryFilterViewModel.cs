/*
 * Drives a country and region filter for security search. Server messages build the country list,
 * the region lookups, the watchlist flags and the name aliases, and user picks are folded into
 * FilterProperties.SelectedCountryRegion. Outside watchlist mode, once every accessible country of
 * a region is picked, that list holds the region code in place of the country codes; in watchlist
 * mode the region code sits beside its country codes. The selection logic indexes
 * RegionToCountryDict by the item's region code, so it relies on the country-setting message
 * having filled it. Each change regenerates SelectedText and compares the selection with
 * DefaultSelection to set IsDefaultSelected.
 */
using ZALNORO.Client.Core.Cmd.Managed;
using ZALNORO.Client.Core.Cmd.Managed.FieldsAndTopics;
using System;
using System.Collections.Generic;
using System.Collections.ObjectModel;
using System.Diagnostics.CodeAnalysis;
using System.Linq;
using WPF.Common;

namespace WPF.Cmd.SecuritySearch.CountryFilter
{
    public class CountryFilterViewModel : PrimaryFilterViewModel
    {
        /// <summary>
        /// Topic numbers that OnData and SelectionChanged compare against sdo.Topic; SetAsDefault
        /// writes TopicCfgCountrySetting into its save request.
        /// </summary>
        private const ushort TopicWatchlistCountry = 3161;
        private const ushort TopicCountryAliases = 3436;
        private const ushort TopicCountrySetting = 3541;
        private const ushort TopicSecSearchCountrySetting = 2159;
        private const ushort TopicCfgCountrySetting = 924;
        private const int CountryFilterId = 1;

        /// <summary>
        /// Field ids for reading rows from incoming SDO messages and for building the save-default
        /// request; FieldDefaultParamCol carries the numeric value of FieldCountryName as its
        /// payload.
        /// </summary>
        private const SdoField FieldDefaultParamTopic = (SdoField)1848;
        private const SdoField FieldDefaultParamId = (SdoField)1321;
        private const SdoField FieldDefaultParamCol = (SdoField)16;
        private const SdoField FieldCountryCode = (SdoField)8965;
        private const SdoField FieldCountryName = (SdoField)8966;
        private const SdoField FieldRegionCode = (SdoField)3889;
        private const SdoField FieldRegionName = (SdoField)10744;
        private const SdoField FieldPriority = (SdoField)1494;
        private const SdoField FieldAccess = (SdoField)3433;
        private const SdoField FieldCountryNewName = (SdoField)4224;
        private const SdoField FieldAliasName = (SdoField)16;
        private const SdoField FieldAttrDisplay = (SdoField)4970;

        /// <summary>
        /// Maps each region code to the countries in that region. It is filled from the
        /// country-setting message and read by the selection, default and text methods.
        /// </summary>
        [Injectable]
        public RegionToCountriesDict RegionToCountryDict { get; internal set; }

        /// <summary>
        /// All countries in the order the country-setting message listed them; a country is moved
        /// to the end when the watchlist message first flags it.
        /// </summary>
        public ObservableCollection<CountryFilterModel> CountryCollection { get; set; }
            = new ObservableCollection<CountryFilterModel>();

        /// <summary>
        /// For each region code, how many countries the watchlist message flagged. In watchlist
        /// mode the region code is added to the selection once that many of its countries are
        /// selected.
        /// </summary>
        private Dictionary<String, int> WatchlistRegionToCountryCount = new Dictionary<string, int>();

        /// <summary>
        /// Reverse lookup from country code to region code. Region codes have no entry of their
        /// own, so a selected region code is never counted as one of its region's countries.
        /// </summary>
        private Dictionary<String, String> CountryCodeToRegionCode = new Dictionary<string, string>();

        /// <summary>
        /// Maps an original country name to its aliases, joined by single spaces when several
        /// arrive for the same name.
        /// </summary>
        public Dictionary<string, string> CountryNameAliases { get; private set; }
            = new Dictionary<string, string>();

        /// <summary>
        /// Last default selection, either built by SetAsDefault or read from the attribute rows in
        /// SelectionChanged; UpdateDefaultSelection compares it with the live selection.
        /// </summary>
        private ObservableCollection<string> DefaultSelection = new ObservableCollection<string>();

        /// <summary>
        /// A flag that indicates whether we should populate the
        /// watchlist countries from the watchlist symbols.
        ///
        /// It is cleared once the watchlist countries have been loaded.
        /// </summary>
        bool _bPopulateWatchlistCountry = true;

        public CountryFilterViewModel()
            : base()
        {
        }

        /// <summary>
        /// Both lists are sorted before SequenceEqual, so order does not matter: a live [US, EU]
        /// matches a default [EU, US]. An empty live selection always gives false, even when the
        /// default is also empty.
        /// </summary>
        private void UpdateDefaultSelection()
        {
            var List_Constructed = ConstructDefaultFromSelectedCountryRegion();
            IsDefaultSelected = List_Constructed.Count > 0 ? List_Constructed.OrderBy(i => i)
                .SequenceEqual(DefaultSelection.OrderBy(i => i)) : false;
            RaisePropertyChanged("IsDefaultSelected");
        }

        /// <summary>
        /// Builds the save request. Row 0 of the three param fields names the config topic, the
        /// filter id and the column, and then each default entry takes one FieldCountryName row, so
        /// [EU, US] fills rows 0 and 1. DefaultSelection is replaced before UpdateDefaultSelection
        /// runs, so IsDefaultSelected turns true whenever the selection is not empty.
        /// </summary>
        protected override void SetAsDefault()
        {
            var sdo = new SDO();
            sdo.SetAtGrow<ushort>(FieldDefaultParamTopic, 0, TopicCfgCountrySetting);
            sdo.SetAtGrow<int>(FieldDefaultParamId, 0, CountryFilterId);
            sdo.SetAtGrow<ushort>(FieldDefaultParamCol, 0, (ushort)FieldCountryName);
            DefaultSelection = ConstructDefaultFromSelectedCountryRegion();
            int nRow = 0;
            foreach (var strItem in DefaultSelection)
            {
                sdo.SetAtGrow<string>(FieldCountryName, nRow, strItem);
                ++nRow;
            }

            UpdateDefaultSelection();

            RequestData(sdo, false);
        }

        /// <summary>
        /// Use SelectedCountryRegion
        /// </summary>
        private ObservableCollection<string> ConstructDefaultFromSelectedCountryRegion()
        {
            // Starts from a copy of the selection and drops each country whose region code is
            // itself selected, so [EU, FR, US] with FR in EU gives [EU, US]. Because it works on a
            // copy, FilterProperties is left unchanged.
            var Return_DefaultSelection = new ObservableCollection<string>(FilterProperties.SelectedCountryRegion);
            foreach (var selectedItem in FilterProperties.SelectedCountryRegion)
            {
                List<CountryFilterModel> listCountry = null;
                if (RegionToCountryDict.TryGetValue(selectedItem, out listCountry)) // is a region
                {
                    foreach (var country in listCountry)
                    {
                        Return_DefaultSelection.Remove(country.CountryCode);
                    }
                }
            }
            return Return_DefaultSelection;
        }

        /// <summary>
        /// This is a delegate event handler called by MF framework
        /// </summary>
        [ZalnoroComponent(ZalnoroComponentMethod.OnData)]
        public bool OnData(SDO sdo, int? nRequestID)
        {
            // Dispatches on the message topic; any topic not listed here is ignored.
            switch ((ushort)sdo.Topic)
            {
                case TopicWatchlistCountry:
                    {
                        // Only the first watchlist message is applied. The flag is cleared below
                        // even when no row matched, so every later message is skipped.
                        if (_bPopulateWatchlistCountry)
                        {
                            for (int nRow = 0; nRow < sdo.GetRowCount(FieldCountryCode); ++nRow)
                            {
                                // A missing region code reads as an empty string, and that empty
                                // string then becomes a key of WatchlistRegionToCountryCount.
                                var regionCode = sdo.Query(FieldRegionCode, nRow, "");
                                var strCountryCode = sdo.Query(FieldCountryCode, nRow, "");
                                if (!string.IsNullOrEmpty(strCountryCode))
                                {
                                    // Only countries already in CountryCollection can be flagged;
                                    // a row whose code has no matching model is passed over.
                                    var result = CountryCollection.Where(cc => cc.CountryCode == strCountryCode);
                                    if (result.Count() > 0)
                                    {
                                        var resultItem = result.First();
                                        if (!resultItem.IsWatchlist)
                                        {
                                            resultItem.IsWatchlist = true;
                                            // Removing and re-adding moves the country to the end
                                            // of the collection. The IsWatchlist check above stops
                                            // a repeated code from being counted twice for its
                                            // region.
                                            CountryCollection.Remove(resultItem);
                                            CountryCollection.Add(resultItem);
                                            if (!WatchlistRegionToCountryCount.ContainsKey(regionCode))
                                            {
                                                WatchlistRegionToCountryCount[regionCode] = 0;
                                            }
                                            ++WatchlistRegionToCountryCount[regionCode];
                                        }
                                    }
                                }
                            }

                            // Once loading back watchlist countries, stops updating them the next time event watchlist changes.
                            _bPopulateWatchlistCountry = false;
                        }
                    }
                    break;

                case TopicCountrySetting:
                    // Rebuilds the list and both lookups from scratch each time this message
                    // arrives.
                    CountryCollection.Clear();
                    RegionToCountryDict.Clear();
                    CountryCodeToRegionCode.Clear();
                    for (int nRow = 0; nRow < sdo.GetRowCount(FieldCountryCode); ++nRow)
                    {
                        // A row with no region falls under the region code and name Other. A
                        // missing priority reads as 0 and a missing access flag reads as false.
                        var regionCode = sdo.Query(FieldRegionCode, nRow, "Other");
                        var countryCode = sdo.Query(FieldCountryCode, nRow, "");

                        var newCountry = new CountryFilterModel()
                        {
                            CountryName = sdo.Query(FieldCountryName, nRow, ""),
                            CountryCode = countryCode,
                            RegionName = sdo.Query(FieldRegionName, nRow, "Other"),
                            RegionCode = regionCode,
                            Priority = sdo.Query(FieldPriority, nRow, 0),
                            HasAccess = sdo.Query(FieldAccess, nRow, false),
                        };

                        CountryCollection.Add(newCountry);
                        List<CountryFilterModel> listCountriesInRegion = null;
                        // The region's list is created with its first country; later countries in
                        // the same region are appended to it.
                        RegionToCountryDict.TryGetValue(regionCode, out listCountriesInRegion);
                        if (listCountriesInRegion == null)
                        {
                            listCountriesInRegion = new List<CountryFilterModel>();
                            RegionToCountryDict[regionCode] = listCountriesInRegion;
                        }
                        listCountriesInRegion.Add(newCountry);
                        // A country code that appears on two rows keeps the region of the last
                        // one.
                        CountryCodeToRegionCode[countryCode] = regionCode;
                    }
                    break;

                case TopicCountryAliases:
                    {
                {
                    // Rows with a blank name or a blank alias are skipped. Repeated rows for one
                    // name append, so aliases first and second for the same name become first
                    // second.
                    for (int nRow = 0; nRow < sdo.GetRowCount(FieldCountryNewName); ++nRow)
                    {
                        var origCountryName = sdo.Query(FieldCountryNewName, nRow, "");
                        var aliasName = sdo.Query(FieldAliasName, nRow, "");
                        if (!string.IsNullOrWhiteSpace(origCountryName) && !string.IsNullOrWhiteSpace(aliasName))
                        {
                            if (!CountryNameAliases.ContainsKey(origCountryName))
                            {
                                CountryNameAliases[origCountryName] = aliasName;
                            }
                            else
                            {
                                CountryNameAliases[origCountryName] += " " + aliasName;
                            }
                        }
                        RaisePropertyChanged("Aliases");
                    }
                }
                    }
                    break;
            }
            return true; //  handler won't be unregistered and therefore remains alive forever.
        }

        protected override void SelectionChanged(SDO sdo)
        {
            // Row 0 of the attribute field, or an empty SDO when it is absent, carries the
            // default-selection rows that the second branch reads.
            var sdoAttr = sdo.Query(FieldAttrDisplay, 0, new SDO());

            // handle watchlist alias from Command Bar
            if ((ushort)sdo.Topic == TopicSecSearchCountrySetting)
            {
                // The value is compared with each CountryName. The first match goes to
                // SelectedItemsChanged and the method returns; no match, or an empty value, leaves
                // the selection unchanged.
                var region_code = sdo.Query(FieldCountryName, 0, "");

                if (region_code.Length > 0)
                {
                    for (int i = 0; i < CountryCollection.Count(); ++i)
                    {
                        if (CountryCollection[i].CountryName == region_code)
                        {
                            SelectedItemsChanged(CountryCollection[i]);
                            return;
                        }
                    }
                }
            }
            else if ((ushort)sdoAttr.Topic == 14 * 256)
            {
                // Replaces DefaultSelection with the attribute rows and collects each country
                // whose country or region code matches a row, so a region code picks all of its
                // countries. A country qualifies only if it has access in securities or underlying
                // mode, or is flagged as watchlist in watchlist mode.
                DefaultSelection.Clear();
                List<CountryFilterModel> listSelectItems = new List<CountryFilterModel>();

                for (int i = 0; i < sdoAttr.GetRowCount(FieldCountryName); ++i)
                {
                    var region_code = sdoAttr.Query(FieldCountryName, i, "");
                    DefaultSelection.Add(region_code);
                    foreach (var itemCountry in CountryCollection)
                    {
                        if (itemCountry.CountryCode == region_code || itemCountry.RegionCode == region_code)
                        {
                            if ((itemCountry.HasAccess && (FilterProperties.IsSecuritiesMode || FilterProperties.IsUnderlying)) || (itemCountry.IsWatchlist && FilterProperties.IsWatchlist))
                            {
                                listSelectItems.Add(itemCountry);
                            }
                        }
                    }
                }

                PreSelectItems(listSelectItems);
            }
        }

        /// <summary>
        /// First adds every item to SelectedCountryRegion with text generation off, then builds
        /// SelectedText once, and only then calls SelectedItemsChanged for each item. This order
        /// means the selection list is complete before any SelectedItemsChanged call.
        /// </summary>
        private void PreSelectItems(List<CountryFilterModel> listSelectItems)
        {
            // update SelectedCountryRegion
            foreach (var item in listSelectItems)
            {
                SelectedCountryRegion(item, true, false);
            }

            GenerateSelectedText();

            // update ProductFilters
            foreach (var item in listSelectItems)
            {
                SelectedItemsChanged(item);
            }
        }

        /// <summary>
        /// Handles a pick from the list; anything other than a CountryFilterModel is ignored. After
        /// the selection is updated, the default flag is rechecked.
        /// </summary>
        protected override void OnSelectedItem(object selItem)
        {
            // for individual item
            if (selItem is CountryFilterModel)
            {
                SelectedCountryRegion(selItem as CountryFilterModel, true);
                UpdateDefaultSelection();
            }
        }

        /// <summary>
        /// Mirror of OnSelectedItem: it removes the item from the selection and rechecks the
        /// default flag.
        /// </summary>
        protected override void OnDeselectedItem(object deselItem)
        {
            // for individual
            if (deselItem is CountryFilterModel)
            {
                SelectedCountryRegion(deselItem as CountryFilterModel, false);
                UpdateDefaultSelection();
            }
        }

        /// <summary>
        /// Adds or removes one country in FilterProperties.SelectedCountryRegion, folding into the
        /// region code or expanding back out of it, then regenerates SelectedText unless
        /// bGeneratedSelText is false.
        /// </summary>
        private void SelectedCountryRegion(CountryFilterModel selItem, bool bSelected, bool bGeneratedSelText = true)
        {
            if (bSelected)
            {
                // Include item.
                // Check is country or region
                // Check if we need to add the countryRegionCode or CountryCode

                int nSelectedRegionCount = 1;
                // A region counts as full when the number of selected countries equals the number
                // of its countries with access; the tally starts at 1 for the item being added.
                int nMaxRegionCount = RegionToCountryDict[selItem.RegionCode].Where(c => c.HasAccess).Count();
                // Counts each other selected code that maps to the same region, while region codes
                // have no mapping and are skipped. With accessible countries A, B and C and with A
                // and B selected, choosing C gives 1 + 2 = 3, which matches the maximum.
                foreach (var SelectedCountry in FilterProperties.SelectedCountryRegion)
                {
                    String strRegionCode = null;
                    CountryCodeToRegionCode.TryGetValue(SelectedCountry, out strRegionCode);
                    if (strRegionCode == selItem.RegionCode && SelectedCountry != selItem.CountryCode)
                    {
                        nSelectedRegionCount++;
                    }
                }

                // In that example A and B are removed and only the region code is added, so C
                // itself is never listed. A region that is not full just gains the country code.
                if (!FilterProperties.IsWatchlist && nMaxRegionCount == nSelectedRegionCount) //if we have SELECTED all the countries in the region, we select the region
                {
                    //Remove children when we select the region
                    foreach (var country in RegionToCountryDict[selItem.RegionCode])
                    {
                        FilterProperties.SelectedCountryRegion.Remove(country.CountryCode);
                    }
                    FilterProperties.SelectedCountryRegion.AddWithoutDuplicates(selItem.RegionCode);
                }
                else if (!FilterProperties.IsWatchlist && nMaxRegionCount != nSelectedRegionCount)
                {
                    FilterProperties.SelectedCountryRegion.AddWithoutDuplicates(selItem.CountryCode);
                }
                else if (FilterProperties.IsWatchlist)
                {
                    // in the case of we are now adding child item
                    // we should add countryCode
                    FilterProperties.SelectedCountryRegion.AddWithoutDuplicates(selItem.CountryCode);

                    // in the case of selection of the last child item for watchlist
                    // we should add region
                    if(WatchlistRegionToCountryCount.GetValueOrDefault(selItem.RegionCode) == nSelectedRegionCount) 
                    {
                        // In the watchlist case the country codes stay listed, and the region code
                        // is added beside them when the tally reaches the region's watchlist
                        // count, for example the second of two flagged countries.
                        FilterProperties.SelectedCountryRegion.AddWithoutDuplicates(selItem.RegionCode);
                    }
                }
            }
            else
            {
                // Remove item from code
                // Check is country or region
                // Check if we need to remove regionCode or CountryCode
                if (FilterProperties.SelectedCountryRegion.Contains(selItem.RegionCode))
                {
                    // case 1: it's a region node
                    // remove region node
                    // if it's watchlist, just add child node back
                    // if it's not it's search, add all child node except itself back
                    FilterProperties.SelectedCountryRegion.Remove(selItem.RegionCode);
                    // In watchlist mode the other country codes are still listed, so only this one
                    // is removed. Outside it, the region code stood for every country, so the
                    // accessible ones other than this item are added back: deselecting B from a
                    // selected region A, B, C leaves A and C.
                    if (FilterProperties.IsWatchlist)
                    {
                        FilterProperties.SelectedCountryRegion.Remove(selItem.CountryCode);
                    }
                    else
                    {
                        foreach (var countryItem in RegionToCountryDict[selItem.RegionCode])
                        {
                            if (countryItem.CountryCode != selItem.CountryCode && countryItem.HasAccess)
                            {
                                FilterProperties.SelectedCountryRegion.AddWithoutDuplicates(countryItem.CountryCode);
                            }
                        }
                    }
                }
                else
                {
                    // case 2: it's a child node
                    // remove child node
                    FilterProperties.SelectedCountryRegion.Remove(selItem.CountryCode);
                }
            }

            // PreSelectItems passes false here so that the text is built only once, after the
            // whole batch.
            if (bGeneratedSelText)
            {
                GenerateSelectedText();
            }
        }

        private void GenerateSelectedText()
        {
            // set selectedText
            string strSelectedConstructed = "";

            // Works on a copy, so trimming for display never changes the selection itself.
            List<String> listCountryRegion = new List<String>(FilterProperties.SelectedCountryRegion);

            // In watchlist mode a selected region also has its countries listed; their codes are
            // dropped so that the region shows only once.
            if (FilterProperties.IsWatchlist)
            {
                foreach (var countryItem in FilterProperties.SelectedCountryRegion)
                {
                    if (RegionToCountryDict.ContainsKey(countryItem))
                    {
                        foreach (var regionCountry in RegionToCountryDict[countryItem])
                        {
                            listCountryRegion.Remove(regionCountry.CountryCode);
                        }
                    }
                }
            }

            // Up to three entries are joined by commas, as in EU,US; four or more show a count
            // such as Country: 5 items. An empty selection gives an empty string.
            if (listCountryRegion.Count <= 3)
            {
                foreach (var item in listCountryRegion)
                {
                    if (string.IsNullOrEmpty(strSelectedConstructed))
                    {
                        strSelectedConstructed = item;
                    }
                    else
                    {
                        strSelectedConstructed += "," + item;
                    }
                }
            }
            else
            {
                strSelectedConstructed += "Country: " + listCountryRegion.Count + " items";
            }
            SelectedText = strSelectedConstructed;
        }

        public delegate void RegionCountryReadyHandler(RegionToCountriesDict RegionCountryDict);
    }
}
