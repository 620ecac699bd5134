/*
 * Lists security types and watchlist categories for a multi-select filter and keeps the selected
 * set in FilterProperties. OnData fills SectypeCollection from a sectype group response, then
 * appends watchlist categories from the first categories response after each load;
 * SelectionChanged preselects entries from a GICS sub code, a context event or stored defaults;
 * OnSelectedItem and OnDeselectedItem edit the selection. Each edit recomputes IsDefaultSelected
 * against DefaultSelection and rebuilds SelectedText, and SetAsDefault saves the current selection
 * as the new default.
 */
using ZALNORO.Client.Core.Cmd.Managed;
using ZALNORO.Client.Core.Cmd.Managed.FieldsAndTopics;
using System;
using System.Collections.Generic;
using System.Collections.ObjectModel;
using System.Linq;
using WPF.Common;
using WPF.Controls;
using Field = ZALNORO.Client.Core.Cmd.Managed.FieldsAndTopics.SdoField;
using Topics = ZALNORO.Client.Core.Cmd.Managed.FieldsAndTopics.SdoTopic;

namespace WPF.Cmd.SecuritySearch.SectypeFilter
{
    /// <summary>
    /// One security type entry: a name, an inclusive Low..High sec-type range used in
    /// SelectionChanged, and GroupId bit flags telling which search modes it belongs to.
    /// </summary>
    public class SectypeModel : IComparable
    {
        public string SecTypeName { get; set; }
        public short HighSecType { get; set; } //0
        public short LowSecType { get; set; } //0

        public const Int16 SECTYPE_GROUP_SECURITYSEARCH = 0x0080;
        public const Int16 SECTYPE_GROUP_UNDERLYING = 0x0100;
        public const Int16 SECTYPE_GROUP_WATCHLISTSEARCH = 0x0200;

        public Int16 GroupId { get; set; }
        /// <summary>
        /// Each Is* property tests one bit, so an entry can belong to several modes; GroupId 0x0180
        /// is both security search and underlying.
        /// </summary>
        public bool IsSecuritySearch { get { return ((this.GroupId & SECTYPE_GROUP_SECURITYSEARCH) == SECTYPE_GROUP_SECURITYSEARCH); } }
        public bool IsUnderlying { get { return ((this.GroupId & SECTYPE_GROUP_UNDERLYING) == SECTYPE_GROUP_UNDERLYING); } }
        public bool IsWatchlistSearch { get { return ((this.GroupId & SECTYPE_GROUP_WATCHLISTSEARCH) == SECTYPE_GROUP_WATCHLISTSEARCH); } }
       
        public override string ToString() { return SecTypeName;}

        /// <summary>
        /// Orders by name; obj must be a SectypeModel, otherwise the cast yields null and reading
        /// SecTypeName throws.
        /// </summary>
        public int CompareTo(object obj)
        {
            return string.Compare(this.SecTypeName, ( obj as SectypeModel ).SecTypeName);
        }
    }

    public class SectypeViewModel : PrimaryFilterViewModel
    {
        public ObservableCollection<SectypeModel> SectypeCollection { get; set; }
        /// <summary>
        /// Entries treated as the saved default, compared by name with the current selection.
        /// </summary>
        private ObservableCollection<SectypeModel> DefaultSelection;
        /// <summary>
        /// Guards against appending watchlist categories more than once per sectype load; reset
        /// whenever SectypeCollection is rebuilt.
        /// </summary>
        private bool SystemWlCatGetTypeAdded = false;

        public SectypeViewModel()
        {
            SectypeCollection = new ObservableCollection<SectypeModel>();
            DefaultSelection = new ObservableCollection<SectypeModel>();
        }

        private void UpdateDefaultSelection()
        {
            // Order-insensitive name comparison: selection {B, A} against default {A, B} is
            // default; an empty selection never counts as default.
            IsDefaultSelected = (FilterProperties.SelectedSecurityType.Count > 0)
                ? FilterProperties.SelectedSecurityType.Select(x => x.SecTypeName).OrderBy(x => x).SequenceEqual(DefaultSelection.Select(x => x.SecTypeName).OrderBy(x => x))
                : false;
            RaisePropertyChanged("IsDefaultSelected");
        }

        protected override void SetAsDefault()
        {
            // save
            SDO sdo = new SDO();
            // The header fields use fixed values; the selected names follow as rows 0, 1, 2 and so
            // on.
            sdo.SetAtGrow<ushort>(Field.ACTION_FLAGS, 0, (ushort)924);
            sdo.SetAtGrow<Int32>(Field.FIELD_ID, 0, 1);
            sdo.SetAtGrow<ushort>(Field.MESSAGE_CODE, 0, (ushort)Field.SECURITIES_SEARCH_DEFAULT_GET_TYPE);
            int i = 0;
            foreach (SectypeModel type in FilterProperties.SelectedSecurityType)
            {
                sdo.SetAtGrow<string>(Field.SECURITIES_SEARCH_DEFAULT_GET_TYPE, i, type.SecTypeName);
                i++;
            }
            // The local default is replaced with a separate copy of the selection, so
            // IsDefaultSelected is updated before the request is sent.
            DefaultSelection = new ObservableCollection<SectypeModel>(FilterProperties.SelectedSecurityType.ToList());
            UpdateDefaultSelection();
            RequestData(sdo);
        }

        [ZalnoroComponent(ZalnoroComponentMethod.OnData)]
        public bool OnData(SDO sdo, int? nRequestID)
        {
            if ((Topics)sdo.Topic == Topics.SECTYPEGROUP_GET_TYPES) //securitysearch / underlying
            {
                // A new sectype list drops everything, including watchlist categories, and clears
                // the guard so the next categories response is added again.
                SectypeCollection.Clear();
                SystemWlCatGetTypeAdded = false;

                for (int idx = 0; idx < sdo.GetRowCount(Field.SECTYPE_GROUP_DESC); ++idx)
                {
                    SectypeCollection.Add(new SectypeModel
                    {
                        SecTypeName = SdoHelper.Query<string>(sdo, Field.SECTYPE_GROUP_DESC, idx),
                        HighSecType = SdoHelper.Query<Int16>(sdo, Field.SECTYPE_GROUP_HIGH, idx),
                        LowSecType = SdoHelper.Query<Int16>(sdo, Field.SECTYPE_GROUP_LOW, idx),
                        GroupId = SdoHelper.Query<Int16>(sdo, Field.GROUP_ID, idx)
                    });
                }
            }
            else if ((Topics)sdo.Topic == Topics.SYSTEM_WATCHLIST_CATEGORIESGET_TYPE)
            {
                // Only the first categories response after a sectype load is applied; later ones
                // are ignored until the guard resets.
                if (!SystemWlCatGetTypeAdded)
                {
                    SystemWlCatGetTypeAdded = true;

                    for (int idx = 0; idx < sdo.GetRowCount(Field.SUB_CODE); ++idx)
                    {
                        string desc = SdoHelper.Query<string>(sdo, Field.SUB_CODE, idx); // desc

                        // A category is skipped only when the last entry already has that name and
                        // the watchlist bit, so repeated consecutive names collapse to one entry.
                        if (SectypeCollection.Count == 0 || !(SectypeCollection.Last<SectypeModel>().SecTypeName == desc &&
                            (( SectypeCollection.Last<SectypeModel>().GroupId & SectypeModel.SECTYPE_GROUP_WATCHLISTSEARCH ) > 0)))
                        {
                            SectypeCollection.Add(new SectypeModel 
                                { 
                                    SecTypeName = desc,
                                    GroupId = SectypeModel.SECTYPE_GROUP_WATCHLISTSEARCH
                                });
                        }
                    }
                }
            }

            return true;
        }

        protected override void SelectionChanged(SDO sdo)
        {
            // sectype cannot be decided by name as is not uniq, some same name has diff range... example : EQUITY SPOT & EQUITY UNIT TRUST
            SDO sdoRequestQueryId = SdoHelper.Query<SDO>(sdo, Field.REQUEST_DESTINATION_SDO, 0, new SDO());

            if ((Topics)sdo.Topic == Topics.SECURITY_CLASSIFICATION_BASED_ON_GICS_CODE) // subcode
            {
                // Picks the first security-search entry whose inclusive range holds the code: code
                // 5 selects an entry with Low 1 and High 10. Zero or negative codes select
                // nothing.
                Int64 lCode = SdoHelper.Query<Int32>(sdo, Field.SUB_CODE, 0);

                if (lCode > 0)
                {
                    for (int idx = 0; idx < SectypeCollection.Count(); ++idx)
                    {
                        //criteria, sectype group GROUP_SECURITYSEARCH
                        if ((SectypeCollection[idx].GroupId & SectypeModel.SECTYPE_GROUP_SECURITYSEARCH) > 0 &&
                            lCode >= SectypeCollection[idx].LowSecType &&
                            lCode <= SectypeCollection[idx].HighSecType)
                        {
                            SelectedItemsChanged(SectypeCollection[idx]);
                            return;
                        }
                    }
                }
            }
            else if ((Topics)sdo.Topic == Topics.CONTEXT_EVENT) // context event
            {
                // Context events match by exact, case-sensitive name and select the first entry
                // with it.
                string strContext = SdoHelper.Query<string>(sdo, Field.SECURITIES_SEARCH_DEFAULT_GET_TYPE, 0);
                if (!string.IsNullOrWhiteSpace(strContext))
                {
                    for (int idx = 0; idx < SectypeCollection.Count(); ++idx)
                    {
                        if (strContext.Equals(SectypeCollection[idx].SecTypeName))
                        {
                            SelectedItemsChanged(SectypeCollection[idx]);
                            return;
                        }
                    }
                }
            }
            else if ((Topics)sdoRequestQueryId.Topic == Topics.SECURITIES_SEARCH_DEFAULT_GET_TYPES) // get types, applied to both securities and underlying
            {
                // Reached only when the outer topic is neither GICS nor context event; the stored
                // default is rebuilt from the reply even if nothing matches.
                DefaultSelection.Clear();
                List<SectypeModel> listSelectItems = new List<SectypeModel>();
                for (int idx = 0; idx < sdoRequestQueryId.GetRowCount(Field.SECURITIES_SEARCH_DEFAULT_GET_TYPE); ++idx)
                {
                    string strSectypeGroupDesc = SdoHelper.Query<string>(sdoRequestQueryId, Field.SECURITIES_SEARCH_DEFAULT_GET_TYPE, idx);
                    foreach (SectypeModel collection in SectypeCollection)
                    {
                        if (collection.SecTypeName == strSectypeGroupDesc)
                        {
                            // For each stored name, the first entry with that name allowed in the
                            // current mode is taken: securities mode accepts any entry, watchlist
                            // mode needs the watchlist bit, underlying mode the underlying bit.
                            if ((FilterProperties.IsSecuritiesMode) ||
                                (FilterProperties.IsWatchlist && (collection.IsWatchlistSearch)) ||
                                (FilterProperties.IsUnderlying && (collection.IsUnderlying)))
                            {
                                DefaultSelection.Add(collection);
                                listSelectItems.Add(collection);
                                break;
                            }                            
                        }
                    }
                }
                PreSelectItems(listSelectItems);
            }
        }

        /// <summary>
        /// Adds the entries without duplicates and builds the text first, then raises SelectItem
        /// once per entry.
        /// </summary>
        private void PreSelectItems(List<SectypeModel> listSelectItems)
        {
            foreach (SectypeModel item in listSelectItems)
            {
                FilterProperties.SelectedSecurityType.AddWithoutDuplicates(item);
            }
            GenerateSelectedText();

            // check nodes matching filter
            foreach (SectypeModel item in listSelectItems)
            {
                SelectedItemsChanged(item);
            }
        }

        protected override void OnSelectedItem(object selItem)
        {
            // Other item types are ignored; a selection updates FilterProperties, the default flag
            // and the summary text.
            if (selItem is SectypeModel)
            {//if new selected item found from select searchable combo
                FilterProperties.SelectedSecurityType.AddWithoutDuplicates(selItem as SectypeModel);

                this.UpdateDefaultSelection();
                this.GenerateSelectedText();
            }            
        }

        protected override void OnDeselectedItem(object deselItem)
        {
            // Mirror of OnSelectedItem for removal; non-SectypeModel items are ignored.
            if (deselItem is SectypeModel)
            {
                FilterProperties.SelectedSecurityType.Remove(deselItem as SectypeModel);

                this.UpdateDefaultSelection();
                this.GenerateSelectedText();
            }
        }

        private void GenerateSelectedText()
        {
            string selectedText = "";

            // Up to two names are joined with commas, e.g. "A,B"; three or more give "Security
            // Type: 3 items"; none gives an empty string.
            if (FilterProperties.SelectedSecurityType.Count <= 2)
            {
                foreach (SectypeModel secObj in FilterProperties.SelectedSecurityType)
                {
                    // An empty first name leaves selectedText empty, so the next name replaces it
                    // rather than being appended.
                    if (string.IsNullOrEmpty(selectedText))
                    {
                        selectedText = secObj .SecTypeName;
                    }
                    else
                    {   // if more than 1
                        selectedText = selectedText + "," + secObj .SecTypeName;
                    }
                }
            }
            else
            {
                selectedText = selectedText + "Security Type: " + FilterProperties.SelectedSecurityType.Count.ToString() + " items";
            }

            SelectedText = selectedText;
        }
    }
}
