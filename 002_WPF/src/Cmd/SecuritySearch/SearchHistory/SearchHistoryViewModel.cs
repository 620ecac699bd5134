/*
 * Exposes the search history to the view: the full list, its newest ten entries as RecentSearches,
 * a suggestion list rebuilt by TextChangeCommand, and a command that opens a stored query through
 * the injected FilterProperties. Entries are recorded when OnData receives a status-change message
 * with a positive status type, taking the current FilterProperties search text unless underlying
 * mode is on. OnSaveFormat and OnLoadFormat round-trip the list through a nested SDO stored under
 * the search-history field.
 */
using System;
using System.Collections.ObjectModel;
using System.Linq;
using System.Windows.Input;
using ZALNORO.Client.Core.Cmd.Managed.FieldsAndTopics;
using WPF.Common;
using WPF.Cmd.SecuritySearch.SecondaryFilter;
using WPF.Cmd.SecuritySearch.SectypeFilter;
using SearchSvcFieldsEnum = ZALNORO.Client.Core.Cmd.Managed.FieldsAndTopics.SdoField;
using TopicStatusEnum = ZALNORO.Client.Core.Cmd.Managed.FieldsAndTopics.SdoField;
using SearchSvcTopicsEnum = ZALNORO.Client.Core.Cmd.Managed.FieldsAndTopics.SdoTopic;

namespace WPF.Cmd.SecuritySearch.SearchHistory
{
    //Search history view model
    public class SearchHistoryViewModel : ViewModelBase
    {
        /// <summary>
        /// Caps both RecentSearches and every suggestion rebuild at ten entries.
        /// </summary>
        private const int MaxRecentSearch = 10;

        [Injectable]
        internal SecuritySearchFilterProperties FilterProperties { get; set; }

        private ICommand _openSearchHistory;
        private SearchHistories _searchHistories = new SearchHistories();
        private string _recentWatchlists;

        // Recent watchlist from history file
        private RecentWatchListHistoryDataSource recentWatchlists;

        /// <summary>
        /// SearchHistoryViewModel constructor
        /// </summary>
        public SearchHistoryViewModel()
        {
            recentWatchlists = new RecentWatchListHistoryDataSource();
            RecentWatchlists = recentWatchlists.GetHistory();

            // RecentSearches builds a new snapshot on every get, so any change to the history
            // raises its PropertyChanged to make bindings fetch a fresh copy.
            SearchHistory.CollectionChanged += (sender, args) => RaisePropertyChanged("RecentSearches");
            TextChangeCommand = new DelegateCommand<string>(strText =>
            {
                // AutoSuggestionList is read when the command runs, not when the lambda is
                // created, so assigning it after this statement still works once construction is
                // done.
                AutoSuggestionList.Reset(SearchHistory, strText, MaxRecentSearch);
            });

            AutoSuggestionList = new SearchHistroySuggestionList();
        }

        /// <summary>
        /// Gets search history
        /// </summary>
        public SearchHistories SearchHistory
        {
            get 
            {
                return _searchHistories;
            }
        }
        
        /// <summary>
        /// Gets the recent search results
        /// </summary>
        public Collection<SearchHistory> RecentSearches
        {
            get
            {
                // Returns a new Collection each time holding the ten newest entries, because the
                // history is kept newest-first. Changes made to it don't reach the history.
                return
                        new Collection<SearchHistory>(
                            this.SearchHistory.Take(MaxRecentSearch).ToList());
            }
        }

        /// <summary>
        /// Gets the command used to open a name in the search history
        /// </summary>
        public ICommand OpenSearchHistory
        {
            get
            {
                // The command is created once on first access. Its lookup ignores case, so the
                // parameter need not match the stored casing, and unknown text does nothing.
                if (this._openSearchHistory == null)
                {
                    this._openSearchHistory = new DelegateCommand<string>(
                        searchText =>
                        {
                            SearchHistory filter = _searchHistories.FirstOrDefault(
                                x => string.Compare(x.SearchText, searchText, StringComparison.OrdinalIgnoreCase) == 0);

                            if (filter != null)
                            {
                                // Passes the stored text rather than the command parameter, so the
                                // saved casing is used.
                                FilterProperties.OpenFromSearchHistory(filter.SearchText);
                            }
                        });
                }

                return this._openSearchHistory;
            }
        }

        /// <summary>
        /// Gets the recent watchlists displayed in the searchhistory area
        /// </summary>
        public string RecentWatchlists
        {
            get
            {
                return _recentWatchlists;
            }

            private set
            {
                _recentWatchlists = value;
                RaisePropertyChanged("RecentWatchlists");
            }
        }

        /// <summary>
        /// Gets the command raised to display autosuggestion list for seach text
        /// </summary>
        public ICommand TextChangeCommand { get; private set; }

        /// <summary>
        /// Gets the autosuggestion menu box
        /// </summary>
        public SearchHistroySuggestionList AutoSuggestionList { get; private set; }

        #region Zalnoro Component
         
        [ZalnoroComponent(ZalnoroComponentMethod.OnSaveFormat)]
        public bool OnSaveFormat(ZALNORO.Client.Core.Cmd.Managed.SDO sdo)
        {
            // The whole history goes into a separate SDO, which is stored at row 0 of the
            // search-history field of the caller's SDO.
            ZALNORO.Client.Core.Cmd.Managed.SDO sdoSearchHistories = new ZALNORO.Client.Core.Cmd.Managed.SDO();
            sdoSearchHistories.ReflectSdoFieldFromObservableCollection<SearchHistory>(_searchHistories);
            sdo.SetAtGrow((SdoField)SearchSvcFieldsEnum.SSWCH_FILTER_SDO_SEARCHHISTORY, 0, sdoSearchHistories);

            return true;
        }

        [ZalnoroComponent(ZalnoroComponentMethod.OnLoadFormat)]
        public bool OnLoadFormat(ZALNORO.Client.Core.Cmd.Managed.SDO sdo)
        {
            // Clearing first means a format without saved history ends with an empty list instead
            // of keeping old entries. Clear also raises CollectionChanged, which refreshes
            // RecentSearches.
            _searchHistories.Clear();

            ZALNORO.Client.Core.Cmd.Managed.SDO sdoSearchHistories = sdo.Query<ZALNORO.Client.Core.Cmd.Managed.SDO>((SdoField)SearchSvcFieldsEnum.SSWCH_FILTER_SDO_SEARCHHISTORY);
            if (sdoSearchHistories != null)
            {
                // Each entry's text is read from the search-text output field of the nested SDO.
                _searchHistories.ReflectObservableCollectionFromSdoField<SearchHistory>(
                        sdoSearchHistories,
                        (SdoField)SearchSvcFieldsEnum.SSWCH_FILTER_SDOOUTPUT_SEARCHTEXT);
            }

            return true;
        }

        [ZalnoroComponent(ZalnoroComponentMethod.OnData)]
        public bool OnData(ZALNORO.Client.Core.Cmd.Managed.SDO sdo, int? nRequestID)
        {
            // Only status-change messages whose status type is positive record history. Anything
            // else is ignored, and the method still returns true.
            if (sdo.Topic == SearchSvcTopicsEnum.SSWCH_TOPIC_STATUS_CHANGE)
            {
                int nStatusType = sdo.Query<int>((SdoField)TopicStatusEnum.TOPICSTATUSTYPE);
                if (nStatusType > 0)
                {
                    AddSearchHistory(FilterProperties);
                }
            }
            return true;
        }
        #endregion

        #region Private Methods
        private void AddSearchHistory(SecuritySearchFilterProperties status)
        {
            // Skips when FilterProperties is not yet injected or underlying mode is on. Empty
            // search text is dropped later by SearchHistories.AddSearchHistory.
            if (status != null && !status.IsUnderlying)
            {
                _searchHistories.AddSearchHistory(new SearchHistory(status.SearchText));
            }
        }

        #endregion Private Methods
    }
}
