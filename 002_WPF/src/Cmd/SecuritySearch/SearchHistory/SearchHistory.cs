/*
 * Keeps the user's past search queries. SearchHistory wraps one query string, and SearchHistories
 * holds these newest-first with case-insensitive de-duplication and a cap of 200 entries.
 * SearchHistroySuggestionList rebuilds a filtered subset of that collection for the text being
 * typed and raises a single Reset notification per rebuild. SearchText carries an SDOField
 * attribute tying it to a search-query field. The remaining types supply a fixed watchlist text
 * and an event argument that carries one entry.
 */
using System;
using System.Collections.Specialized;
using System.Linq;
using System.Text.RegularExpressions;
using System.Windows;
using ZALNORO.Client.Core.Cmd.Managed;
using ZALNORO.Client.Core.Cmd.Managed.FieldsAndTopics;
using WPF.Common;
using System.Collections.ObjectModel;

namespace WPF.Cmd.SecuritySearch.SearchHistory
{
    public class SearchHistory
    {
        public SearchHistory()
        {
        }
        public SearchHistory(string searchText)
        {
            SearchText = searchText;
        }
        public string DisplayText
        {
            get { return SearchText; }
        }

        /// <summary>
        /// Returns the query text, which SearchHistroySuggestionList.Reset matches its regex
        /// against.
        /// </summary>
        public override string ToString()
        {
            return DisplayText;
        }

        [SDOField((ushort)SdoField.SecSearchQuery)]
        public string SearchText { get; set; }
    }

    public class SearchHistories : ObservableCollection<SearchHistory>
    {
        private const int MaxHistoryCount = 200;
        /// <summary>
        /// Null or empty queries are ignored. A query already present, compared ordinally ignoring
        /// case, is moved to the front instead of being duplicated, and the new instance replaces
        /// the old one, so its casing wins. For example, with ["abc","xyz"], adding "XYZ" gives
        /// ["XYZ","abc"].
        /// </summary>
        public void AddSearchHistory(SearchHistory searchHistory)
        {
            if (!string.IsNullOrEmpty(searchHistory.SearchText))
            {
                SearchHistory duplicateItem = this.FirstOrDefault(x => string.Compare(x.SearchText, searchHistory.SearchText, StringComparison.OrdinalIgnoreCase) == 0);

                if (duplicateItem == null)
                {
                    InsertItem(0, searchHistory);
                    // Only a new entry can grow the list, so dropping the last (oldest) item here
                    // keeps Count at most 200. The duplicate branch below leaves the count
                    // unchanged.
                    if(Count > MaxHistoryCount)
                    {
                        RemoveAt(Count - 1);
                    }
                }
                else
                {
                    // Removing before inserting keeps exactly one copy, now at index 0.
                    Remove(duplicateItem);
                    InsertItem(0, searchHistory);
                }
            }
        }
    }

    public class SearchHistroySuggestionList : ObservableCollection<SearchHistory>
    {
        /// <summary>
        /// While true, the events raised by Clear during Reset are swallowed, so bindings don't see
        /// a burst of partial updates.
        /// </summary>
        bool _suppressNotification = false;
        protected override void OnCollectionChanged(NotifyCollectionChangedEventArgs e)
        {
            if (!_suppressNotification)
                base.OnCollectionChanged(e);
        }
        /// <summary>
        /// Rebuilds from fullHistories in their newest-first order and keeps up to MaxRecentSearch
        /// entries in which a word starts with strText, ignoring case. The \b anchors the escaped
        /// text at a word boundary, so "ap" matches "big apple" but not "map". Null or empty text
        /// leaves the list empty. Items are added through the inner Items list, so the only
        /// notification is the Reset raised at the end.
        /// </summary>
        public void Reset(SearchHistories fullHistories, string strText, int MaxRecentSearch)
        {
            _suppressNotification = true;
            Clear();

            if (!string.IsNullOrEmpty(strText))
            {
                // Regex.Escape makes characters such as '(' or '.' in the typed text match
                // literally.
                Regex searchTerm = new Regex(@"\b" + Regex.Escape(strText.ToLower()), RegexOptions.IgnoreCase);
                var takenElm = fullHistories.Cast<SearchHistory>().Where(obj => searchTerm.IsMatch(obj.ToString())).Take(MaxRecentSearch);
                foreach (SearchHistory s in takenElm)
                {
                    this.Items.Add(s);
                }
            }

            _suppressNotification = false;
            OnCollectionChanged(new NotifyCollectionChangedEventArgs(NotifyCollectionChangedAction.Reset));
        }

    }

    public class SearchHistoryDataSource
    {
        protected string strHistory;

        /// <summary>
        /// Returns null unless a derived class assigns strHistory.
        /// </summary>
        public string GetHistory()
        {
            return strHistory;
        }
    }

    public class RecentWatchListHistoryDataSource : SearchHistoryDataSource
    {
        public RecentWatchListHistoryDataSource()
        {
            // A fixed text with embedded line breaks, which the history view model exposes as
            // RecentWatchlists.
            strHistory = "$MYWATCHES My watchlist /J201 FTSE/JSE Africa Mid Cap \nIndex / XAO All Ordinaries / XFJ S & P / ASX 200 Financials /\nMACROUS United States Economics $COMSTAT Common Stats / AGBS \nAustralian Government Bonds / LIBEUR IBOR Fixing Europe \n/ HKE50 – HKE Top 50 by Market Cap";
        }
    }

    public class OpenSearchHistoryEventArgs : EventArgs
    {
        public SearchHistory SearchHistoryToOpen { get; private set; }
        /// <summary>
        /// The entry to open is fixed at construction, since the setter is private.
        /// </summary>
        public OpenSearchHistoryEventArgs(SearchHistory searchHistory)
        {
            SearchHistoryToOpen = searchHistory;
        }
    }
}
