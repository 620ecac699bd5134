/*
 * Keeps the watchlist tab strip's state: WatchlistTabModel is one tab's code, description, file
 * path and grid sort settings, and WatchlistTabsViewModel is the bindable ordered list of tabs
 * plus the single selected one. Tabs are read from an SDO message by Load and written back by
 * GetTabInfo (all tabs plus selected index) or GetSelectedItem (selected tab only), in the same
 * four row-indexed SDO fields. Selection always goes through the SelectedTab setter, which keeps
 * each tab's IsSelected flag in step. Edits that change tab contents end in a collection Reset so
 * bound views re-read every tab.
 */
using System;
using System.ComponentModel;
using System.Linq;
using ZALNORO.Client.Core.Cmd.Managed;
using ZALNORO.Client.Core.Cmd.Managed.FieldsAndTopics;
using WPF.Common;
using System.Collections.ObjectModel;
using System.Collections.Specialized;
using System.IO;

namespace WPF.Cmd.Watchlist
{
    /// <summary>
    /// One tab; only IsSelected raises PropertyChanged, so changes to Code or Description reach the
    /// UI only through the owning collection's Reset notification.
    /// </summary>
    public class WatchlistTabModel : INotifyPropertyChanged
    {
        /// <summary>
        /// Code value that marks a tab as blank; IsBlank compares against it and GetTabInfo writes
        /// such tabs out as an empty code.
        /// </summary>
        public const string BlankTab = "<Blank>";
        public const string BlankTabDesc = "Blank Watchlist";
        private string _description;
        private bool _isSelected;
        private string _path;

        public event PropertyChangedEventHandler PropertyChanged;

        /// <summary>
        /// A new blank tab, with sort field 65535 and sort order 0 as the defaults also used by
        /// Load when the message has no sort values.
        /// </summary>
        public WatchlistTabModel() : this(BlankTab, BlankTabDesc, "")
        {
            SortField = 65535;
            SortOrder = 0;
        }

        public WatchlistTabModel(string code, string description, string path = "")
        {
            this.Code = code;
            this.Description = description;
            this.Path = path;
            this.WatchlistNameUpdated = false;
            SortField = 65535;
            SortOrder = 0;
        }

        /// <summary>
        /// Returns the tab to the blank state in place but leaves Path unchanged.
        /// </summary>
        public void Clear()
        {
            Code = BlankTab;
            Description = BlankTabDesc;
            this.WatchlistNameUpdated = false;
            SortField = 65535;
            SortOrder = 0;
        }

        public bool IsBlank()
        {
            return (Code == BlankTab);
        }

        /// <summary>
        /// Tests the first character of Code, so an empty Code throws IndexOutOfRangeException and
        /// a null Code throws NullReferenceException.
        /// </summary>
        public bool IsSystemWl()
        {
            return (Code[0] == '/');
        }

        public string Code
        {
            get;
            set;
        }

        /// <summary>
        /// Empty strings are stored as null, so readers only ever see null or a non-empty
        /// description.
        /// </summary>
        public string Description
        {
            get { return _description; }
            set
            {
                if (string.IsNullOrEmpty(value))
                {
                    _description = null;
                    return;
                }
                _description = value;
            }
        }
        public int SortField { get; set; }
        public int SortOrder { get; set; }

        public bool IsSelected
        {
            get { return _isSelected; }
            set
            {
                if (_isSelected != value)
                {
                    _isSelected = value;
                    RaisePropertyChanged("IsSelected");
                }
            }
        }

        /// <summary>
        /// Plain storage with no change notification; set only at construction from a loaded file
        /// code.
        /// </summary>
        public string Path
        {
            get { return _path; }
            set
            {
                if (value != _path)
                    _path = value;
            }
        }
        /// <summary>
        /// Set by Update when the user renames a tab and reset by Clear.
        /// </summary>
        public bool WatchlistNameUpdated { get; set; }

        private void RaisePropertyChanged(string name)
        {
            var handler = PropertyChanged;
            if(handler != null)
            {
                handler(this, new PropertyChangedEventArgs(name));
            }
        }
    }

    /// <summary>
    /// Starts with exactly one blank, selected tab; index-taking methods ignore any index outside
    /// 0..Count-1.
    /// </summary>
    public class WatchlistTabsViewModel : ObservableCollection<WatchlistTabModel>
    {
        public const string WL_EXT = ".WLI";
        private WatchlistTabModel selectedTab;
        public WatchlistTabsViewModel()
        {
            NewTab();
        }

        /// <summary>
        /// Clears IsSelected on the old tab before setting it on the new one, so at most one tab
        /// reached through this setter is flagged; null is allowed and leaves no tab flagged.
        /// </summary>
        public WatchlistTabModel SelectedTab
        {
            get { return selectedTab; }
            set
            {
                if (selectedTab != value)
                {
                    if(selectedTab != null)
                    {
                        selectedTab.IsSelected = false;
                    }
                    selectedTab = value;
                    if(selectedTab != null)
                    {
                        selectedTab.IsSelected = true;
                    }
                    OnPropertyChanged(new PropertyChangedEventArgs("SelectedTab"));
                }
            }
        }

        /// <summary>
        /// Empty code or description fall back to the blank values, so clearing the code turns the
        /// tab back into a blank tab.
        /// </summary>
        public void Update(int tabIndex, string code, string description)
        {
            if (tabIndex >= 0 && tabIndex < Count)
            {
                var t = this[tabIndex];
                t.Code = string.IsNullOrEmpty(code) ? WatchlistTabModel.BlankTab : code;
                t.Description = string.IsNullOrEmpty(description) ? WatchlistTabModel.BlankTabDesc : description;
                t.WatchlistNameUpdated = true;
                NotifyTabUpdated();
            }
        }

        /// <summary>
        /// Changes only the sort values and raises no notification, since these are not shown on
        /// the tab itself.
        /// </summary>
        public void UpdateGridSorting(int tabIndex, int sortField, int sortOrder)
        {
            if (tabIndex >= 0 && tabIndex < Count)
            {
                var t = this[tabIndex];
                t.SortField = sortField;
                t.SortOrder = sortOrder;
            }
        }

        public void NewTab()
        {
            WatchlistTabModel tab = new WatchlistTabModel();
            Add(tab);
            SelectedTab = tab;
            NotifyTabUpdated();
        }

        /// <summary>
        /// Out-of-range indexes leave the selection unchanged.
        /// </summary>
        public void SetCurSel(int tabIndex)
        {
            if (tabIndex >= 0 && tabIndex < Count)
            {
                SelectedTab = this[tabIndex];
            }
        }

        public void ClearTab(int tabIndex)
        {
            if (tabIndex >= 0 && tabIndex < Count)
            {
                this[tabIndex].Clear();
                NotifyTabUpdated();
            }
        }

        public void Delete(int tabIndex)
        {
            if (tabIndex >= 0 && tabIndex < Count)
            {
                // Selection moves to the tab on the left before removal, or to the tab on the
                // right when the selected tab is the first one.
                if (this[tabIndex] == selectedTab)
                {
                    SelectedTab = tabIndex > 0 ? this[tabIndex - 1] : (Count > 1 ? this[1] : null);
                }
                RemoveAt(tabIndex);
                NotifyTabUpdated();
            }
        }

        /// <summary>
        /// Selecting the kept tab first means selection never passes through a tab about to be
        /// removed; the ToList snapshot lets Remove run without changing the sequence being
        /// enumerated.
        /// </summary>
        public void DeleteAllOthers(int tabIndex)
        {
            if (tabIndex >= 0 && tabIndex < Count && Count > 1)
            {
                SelectedTab = this[tabIndex];
                foreach(var t in this.Where(t => t != this[tabIndex]).ToList())
                {
                    Remove(t);
                }
                NotifyTabUpdated();
            }
        }

        /// <summary>
        /// Each row of the tab-code field is one tab, read by the same row index from the text and
        /// sort fields.
        /// </summary>
        public void Load(SDO data)
        {
            const SdoField sdoTabCodeIndex = SdoField.varWLTabCode; 
            const SdoField sdoTabTextIndex = SdoField.wlTabText;    
            const SdoField sdoTabSortFieldIndex = SdoField.SdoWatchlistZTabSortField;
            const SdoField sdoTabSortOrderIndex = SdoField.SdoWatchlistZTabSortOrder;

            int rowCount = data.GetRowCount(sdoTabCodeIndex);
            // An empty message leaves the existing tabs untouched; any rows replace them all, and
            // the first loaded tab becomes selected.
            if (rowCount > 0)
            {
                // This is the collection's Clear, removing every tab, not the per-tab Clear.
                Clear();
                for (int i = 0; i < rowCount; i++)
                {
                    string code, text;
                    string path = "";
                    data.GetAt(sdoTabCodeIndex, i, out code);
                    data.GetAt(sdoTabTextIndex, i, out text);
                    WatchlistTabModel t;
                    if (string.IsNullOrEmpty(code))
                    {
                        t = new WatchlistTabModel();
                    }
                    else
                    {
                        // A code ending in .WLI in any case is a watchlist file: the full code is
                        // kept as Path and the display code becomes "=" plus the file name without
                        // its extension, so "C:\lists\TECH.wli" gives Code "=TECH".
                        if(code.ToUpper().EndsWith(WL_EXT) && System.IO.Path.HasExtension(code))
                        {
                            path = code;
                            var fn = System.IO.Path.GetFileName(path);
                            // A file name of just ".WLI" still passes this check and yields the
                            // code "=".
                            if (fn.Length >= WL_EXT.Length)
                            {
                                code = "=" + fn.Substring(0, fn.Length - WL_EXT.Length);
                            }
                        }

                        t = new WatchlistTabModel(code, text, path);
                    }
                   
                    // Missing sort values fall back to 65535 and 0, matching the defaults of a new
                    // tab.
                    t.SortField = SdoHelper.Query<int>(data, sdoTabSortFieldIndex, i, 65535);
                    t.SortOrder = SdoHelper.Query<int>(data, sdoTabSortOrderIndex, i, 0);

                    Add(t);
                }
                SelectedTab = this[0];
            }
        }

        /// <summary>
        /// When the message field varWLCurSelExists is true or absent and no tab is selected, a
        /// blank tab is appended and selected so that a valid index can be written.
        /// </summary>
        public void GetTabInfo(SDO data)
        {
            int curSel = IndexOf(SelectedTab);
            int tabIndex = 0;
            if(SdoHelper.Query<bool>(data, SdoField.varWLCurSelExists, 0, true) && curSel == -1)
            {
                WatchlistTabModel tab = new WatchlistTabModel();
                Add(tab);
                curSel = Count - 1;
                this[curSel].IsSelected = true;
                SelectedTab = this[curSel];
            }
            for (int i = 0; i < Count; i++)
            {
                var t = this[i];
                var s = t.Code;
                // Blank tabs are written with an empty code, the same form Load reads back as a
                // blank tab.
                if(t.IsBlank())
                {
                    s = "";
                }
                data.SetAtGrow(SdoField.varWLTabCode, tabIndex, s);
                // Empty descriptions are skipped, so that row of wlTabText is left as it was in
                // the message.
                if (!string.IsNullOrEmpty(t.Description))
                {
                    data.SetAtGrow(SdoField.wlTabText, tabIndex, t.Description);
                }
                data.SetAtGrow(SdoField.SdoWatchlistZTabSortField, tabIndex, t.SortField);
                data.SetAtGrow(SdoField.SdoWatchlistZTabSortOrder, tabIndex, t.SortOrder);
                tabIndex++;
            }

            // The selected index goes into row 0; it is -1 only when nothing is selected and
            // varWLCurSelExists is false.
            data.SetAtGrow(SdoField.varWLCurSel, 0, curSel);
        }

        /// <summary>
        /// Writes only row 0, preferring the file path so a file-backed tab is sent by its full
        /// path rather than its "=" display code.
        /// </summary>
        public void GetSelectedItem(SDO data)
        {
            var selectedTab = SelectedTab;
            if (selectedTab != null)
            {
                if(!string.IsNullOrEmpty(selectedTab.Path))
                {
                    data.SetAtGrow(SdoField.varWLTabCode, 0, selectedTab.Path);
                }
                else if (!string.IsNullOrEmpty(selectedTab.Code))
                {
                    data.SetAtGrow(SdoField.varWLTabCode, 0, selectedTab.Code);
                }
                if (!string.IsNullOrEmpty(selectedTab.Description))
                {
                    data.SetAtGrow(SdoField.wlTabText, 0, selectedTab.Description);
                }
            }
        }

        public bool HasMoreThanOneItem
        {
            get { return Count > 1; }
        }

        /// <summary>
        /// A Reset makes bound views rebuild from every tab, which is how in-place Code and
        /// Description edits become visible; HasMoreThanOneItem is refreshed here because Count may
        /// have changed.
        /// </summary>
        private void NotifyTabUpdated()
        {
            var args = new NotifyCollectionChangedEventArgs(NotifyCollectionChangedAction.Reset);
            OnCollectionChanged(args);
            OnPropertyChanged(new PropertyChangedEventArgs("HasMoreThanOneItem"));
        }
    }
}
