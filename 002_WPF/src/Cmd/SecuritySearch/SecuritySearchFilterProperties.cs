/*
 * Holds the security search filter state shared between the search views: search text, search
 * mode, multi-select lists and the option, date, strike and coupon ranges. Most setters raise
 * PropertyChanged only when the value differs and set a dirty flag that callers read with
 * IsStateChanged and clear with ClearState. Range errors come from the IDataErrorInfo indexer,
 * which IsStateValid also uses, and reset, selection, visibility and history requests are relayed
 * to subscribers through events.
 */
namespace WPF.Cmd.SecuritySearch
{
    using System;
    using System.Collections.ObjectModel;
    using System.ComponentModel;
    using ZALNORO.Client.Core.Cmd.Managed;
    using ZALNORO.Client.Core.Cmd.Managed.FieldsAndTopics;
    using WPF.Cmd.SecuritySearch.SecondaryFilter;
    using WPF.Cmd.SecuritySearch.SecondaryFilter.ClassificationFilter;
    using WPF.Cmd.SecuritySearch.SectypeFilter;
    using WPF.Cmd.SecuritySearch.WatchlistSearch;
    using WPF.Common;

    public class SecuritySearchFilterProperties : ViewModelBase, IDataErrorInfo
    {
        public delegate void ResetHandler();

        public delegate void RequestSelection(SDO sdo);

        public delegate void RefreshVisibility();

        public delegate void OpenFromSearchHistoryHandler(String strHistoryText);

        /// <summary>
        /// Dirty flag, cleared only by ClearState. The setters of SearchText, DefaultAction,
        /// IsGridItemSelected, IsRegionCountryOrder and IsISIN leave it alone.
        /// </summary>
        bool _isStatusChanged = false;
        bool _isGridItemSelected = false;
        ClassificationFilterModel _selectedClassification;
        bool _isRegionCountryOrder = false;
        public event ResetHandler ResetEvent;
        public event RequestSelection SelectionEvent;
        public event RefreshVisibility RefreshVisibilityEvent;
        public event OpenFromSearchHistoryHandler OpenFromSearchHistoryEvent;

        /// <summary>
        /// The mode getters below compare against "Securities", "Underlying" and "Watchlists"; any
        /// other value makes all three false.
        /// </summary>
        String selectedSecurityStatus = "Securities";
        public String SelectedSecurityStatus
        {
            get
            {
                return this.selectedSecurityStatus;
            }
            set
            {
                if (this.selectedSecurityStatus != value)
                {
                    _isStatusChanged = true;
                    this.selectedSecurityStatus = value;
                    // The derived mode flags are raised too so bindings on them refresh along with
                    // the status.
                    this.RaisePropertyChanged("IsSecuritiesMode");
                    this.RaisePropertyChanged("IsUnderlying");
                    this.RaisePropertyChanged("SelectedSecurityStatus");
                }
            }
        }

        String _defaultAction = "Watchlist";
        public String DefaultAction
        {
            get { return _defaultAction; }
            set
            {
                if (value != _defaultAction)
                {
                    _defaultAction = value;
                    RaisePropertyChanged("DefaultAction");
                }
            }
        }

        public bool IsGridItemSelected
        {
            get { return _isGridItemSelected; }
            set
            {
                // Raises PropertyChanged on every set, even when the value is unchanged.
                _isGridItemSelected = value;
                RaisePropertyChanged("IsGridItemSelected");
            }
        }

        String _searchText = "";
        public String SearchText
        {
            get { return _searchText; }
            set
            {
                if (_searchText != value)
                {
                    _searchText = value;
                    // Raised because the search text alone can make the state valid.
                    this.RaisePropertyChanged("IsStateValid");
                    this.RaisePropertyChanged("SearchText");
                }
            }
        }

        public bool IsUnderlying
        {
            get
            {
                return this.SelectedSecurityStatus == "Underlying";
            }
        }

        public bool IsWatchlist
        {
            get
            {
                return this.SelectedSecurityStatus == "Watchlists";
            }
        }

        public bool IsSecuritiesMode
        {
            get
            {
                return this.SelectedSecurityStatus == "Securities";
            }
        }

        public ClassificationFilterModel SelectedClassification
        {
            get
            {
                return _selectedClassification;
            }

            set
            {
                if (_selectedClassification != value)
                {
                    _selectedClassification = value;
                    _isStatusChanged = true;
                    RaisePropertyChanged("SelectedClassification");
                }
            }
        }

        public bool IsRegionCountryOrder
        {
            get
            {
                return _isRegionCountryOrder;
            }

            set
            {
                if (_isRegionCountryOrder != value)
                {
                    _isRegionCountryOrder = value;
                    this.RaisePropertyChanged("IsRegionCountryOrder");
                }
            }
        }

        /// <summary>
        /// The lists are get-only and edited in place; the constructor's handlers turn each edit
        /// into notices and the dirty flag.
        /// </summary>
        public ObservableCollection<String> SelectedExchange { get; } = new ObservableCollection<string>();
        public ObservableCollection<String> SelectedCountryRegion { get; } = new ObservableCollection<string>();
        public ObservableCollection<SectypeModel> SelectedSecurityType { get; } = new ObservableCollection<SectypeModel>();
        public ObservableCollection<String> SelectedCurrency { get; } = new ObservableCollection<string>();
        /// <summary>
        /// Options offered by the configuration dialog; a plain list, so edits raise no notices.
        /// </summary>
        public System.Collections.Generic.List<string> DefaultActionList = new System.Collections.Generic.List<string>();
        public SecuritySearchFilterProperties()
        {
            // Country, security type and exchange edits also raise IsStateValid because each can
            // make the state valid alone; currency edits only mark the state dirty, since currency
            // does not count toward validity.
            SelectedCountryRegion.CollectionChanged += (sender, e) =>
            {
                this.RaisePropertyChanged("IsStateValid");
                this.RaisePropertyChanged("SelectedCountryRegion");
                _isStatusChanged = true;
            };

            SelectedSecurityType.CollectionChanged += (sender, e) =>
            {
                this.RaisePropertyChanged("IsStateValid");
                this.RaisePropertyChanged("SelectedSecurityType");
                _isStatusChanged = true;
            };

            SelectedExchange.CollectionChanged += (sender, e) =>
            {
                this.RaisePropertyChanged("IsStateValid");
                _isStatusChanged = true;
            };

            SelectedCurrency.CollectionChanged += (sender, e) =>
            {
                _isStatusChanged = true;
            };
        }

        /// <summary>
        /// Clears only the dirty flag; no filter value is touched.
        /// </summary>
        public void ClearState()
        {
            this._isStatusChanged = false;
        }

        public bool IsStateChanged()
        {
            // Normalizes the four number texts first. Writing back the normalized text does not
            // set the flag by itself, because the setters compare normalized forms: "007" and "7"
            // both normalize to "7".
            ValidateAllFloatText();
            return this._isStatusChanged;
        }

        /// <summary>
        /// Valid when no range error exists and at least one of search text, security type,
        /// exchange or country is given; currency, dates, strikes, coupons and option flags alone
        /// never make it valid. Example: only a currency selected gives false.
        /// </summary>
        public bool IsStateValid()
        {
            return !this.IsDataError() &&
                (!String.IsNullOrWhiteSpace(this.SearchText) ||
                 this.SelectedSecurityType.Count > 0 ||
                 this.SelectedExchange.Count > 0 ||
                 this.SelectedCountryRegion.Count > 0);
        }

        bool _isCallSelected = false;
        public bool IsCallSelected
        {
            get
            {
                return _isCallSelected;
            }
            set
            {
                if (_isCallSelected != value)
                {
                    _isCallSelected = value;
                    RaisePropertyChanged("IsCallSelected");
                    this._isStatusChanged = true;
                }
            }
        }

        bool _isPutSelected = false;
        public bool IsPutSelected
        {
            get
            {
                return _isPutSelected;
            }
            set
            {
                if (_isPutSelected != value)
                {
                    _isPutSelected = value;
                    RaisePropertyChanged("IsPutSelected");
                    this._isStatusChanged = true;
                }
            }
        }

        DateTime? _fromDateSelected = null;
        public DateTime? FromDateSelected
        {
            get
            {
                return _fromDateSelected;
            }
            set
            {
                if (_fromDateSelected != value)
                {
                    _fromDateSelected = value;
                    RaisePropertyChanged("FromDateSelected");
                    // ToDateSelected is raised too because its error check compares it against
                    // this date.
                    RaisePropertyChanged("ToDateSelected");
                    _isStatusChanged = true;
                }
            }
        }

        DateTime? _toDateSelected = null;
        public DateTime? ToDateSelected
        {
            get
            {
                return _toDateSelected;
            }
            set
            {
                if (_toDateSelected != value)
                {
                    _toDateSelected = value;
                    RaisePropertyChanged("ToDateSelected");
                    _isStatusChanged = true;
                }
            }
        }

        string _isFromStrikePriceText = "";
        public string IsFromStrikePriceText
        {
            get { return _isFromStrikePriceText; }
            set
            {
                if (_isFromStrikePriceText != value)
                {
                    // The flag changes only when the normalized value differs: "05" to "5" leaves
                    // it, while "5" to "abc" sets it, since "abc" normalizes to empty.
                    _isStatusChanged |= (ValidateFloatText(value) != ValidateFloatText(_isFromStrikePriceText));
                    _isFromStrikePriceText = value;
                    RaisePropertyChanged("IsFromStrikePriceText");
                    // The To field is raised again so its Max/Min check reruns against the new
                    // From value.
                    RaisePropertyChanged("IsToStrikePriceText");
                }
            }
        }

        string _isToStrikePriceText = "";
        public string IsToStrikePriceText
        {
            get { return _isToStrikePriceText; }
            set
            {
                if (_isToStrikePriceText != value)
                {
                    _isStatusChanged |= (ValidateFloatText(value) != ValidateFloatText(_isToStrikePriceText));
                    _isToStrikePriceText = value;
                    RaisePropertyChanged("IsToStrikePriceText");
                }
            }
        }



        string selectedStatus = "";
        public string SelectedStatus
        {
            get
            {
                return this.selectedStatus;
            }
            set
            {
                if (this.selectedStatus != value)
                {
                    this.selectedStatus = value;
                    this.RaisePropertyChanged("SelectedStatus");
                    this._isStatusChanged = true;
                }
            }
        }

        String _isFromCouponPriceText = "";
        public String IsFromCouponPriceText
        {
            get
            {
                return _isFromCouponPriceText;
            }
            set
            {
                if (_isFromCouponPriceText != value)
                {
                    _isStatusChanged |= (ValidateFloatText(value) != ValidateFloatText(_isFromCouponPriceText));
                    _isFromCouponPriceText = value;
                    this.RaisePropertyChanged("IsFromCouponPriceText");
                    this.RaisePropertyChanged("IsToCouponPriceText");
                }
            }
        }

        String _isToCouponPriceText = "";
        public String IsToCouponPriceText
        {
            get
            {
                return _isToCouponPriceText;
            }
            set
            {
                if (_isToCouponPriceText != value)
                {
                    _isStatusChanged |= (ValidateFloatText(value) != ValidateFloatText(_isToCouponPriceText));
                    _isToCouponPriceText = value;
                    this.RaisePropertyChanged("IsToCouponPriceText");
                }
            }
        }

        /// <summary>
        /// Rewrites each range text in normalized form through its setter, so bound text boxes show
        /// the cleaned value.
        /// </summary>
        void ValidateAllFloatText()
        {
            this.IsFromStrikePriceText = ValidateFloatText(this.IsFromStrikePriceText);
            this.IsToStrikePriceText = ValidateFloatText(this.IsToStrikePriceText);
            this.IsFromCouponPriceText = ValidateFloatText(this.IsFromCouponPriceText);
            this.IsToCouponPriceText = ValidateFloatText(this.IsToCouponPriceText);
        }

        /// <summary>
        /// Returns the number's ToString form, or empty when the text does not parse or is zero:
        /// "007" gives "7", "0" gives "", "abc" gives "". Parsing and output both use the current
        /// culture.
        /// </summary>
        string ValidateFloatText(String strFloatText)
        {
            double value = 0;
            string retValue = "";
            if (double.TryParse(strFloatText, out value))
            {
                if (value != 0)
                {
                    retValue = value.ToString();
                }
            }

            return retValue;
        }


        /// <summary>
        /// True when the first value is below the second. Text that does not parse as a number
        /// gives false.
        /// </summary>
        bool CompareFloatText(String floatText1, String floatText2)
        {
            double value1;
            double value2;
            if (!double.TryParse(floatText1, out value1) || !double.TryParse(floatText2, out value2))
            {
                return false;
            }

            return value1 < value2;
        }

        /// <summary>
        /// Clears the search text, the ISIN flag and the four lists, whose change handlers set the
        /// dirty flag, then lets subscribers reset their own parts; mode, dates, strikes, coupons
        /// and option flags keep their values.
        /// </summary>
        public void Reset()
        {
            SearchText = "";
            IsISIN = false;
            SelectedCountryRegion.Clear();
            SelectedSecurityType.Clear();
            SelectedExchange.Clear();
            SelectedCurrency.Clear();

            if (ResetEvent != null)
            {
                ResetEvent();
            }
        }

        /// <summary>
        /// Passes the selected item's SDO to SelectionEvent subscribers; nothing happens when none
        /// are attached.
        /// </summary>
        public void SelectionChangedEvent(SDO sdo)
        {
            this.SelectionEvent?.Invoke(sdo);
        }

        public void RefreshFiltersVisibility()
        {
            if (RefreshVisibilityEvent != null)
            {
                RefreshVisibilityEvent();
            }
        }

        public void OpenFromSearchHistory(String strHistoryText)
        {
            if (OpenFromSearchHistoryEvent != null)
            {
                OpenFromSearchHistoryEvent(strHistoryText);
            }
        }

        #region IDataErrorInfo members
        /// <summary>
        /// No object-level error; every message comes from the per-property indexer.
        /// </summary>
        public String Error
        {
            get { return String.Empty; }
        }

        /// <summary>
        /// Only the To side of each range carries an error, so the message shows on the To field;
        /// any other column gives empty. Example: From 10 and To 5 gives "Max is less than Min.",
        /// while From 10 and To 10 gives none.
        /// </summary>
        public String this[String columnName]
        {
            get
            {
                String result = String.Empty;
                switch (columnName)
                {
                    case "ToDateSelected":
                        // Either date left empty means no check.
                        if (this.FromDateSelected != null &&
                            this.ToDateSelected != null &&
                            this.FromDateSelected > this.ToDateSelected)
                        {
                            result = "To date is ealier than from date.";
                        }
                        break;
                    case "IsToStrikePriceText":
                        {

                            // Blank on either side means no bound, so no error. Non-blank text
                            // that is not a number is treated as no bound as well.
                            if (!string.IsNullOrWhiteSpace(IsToStrikePriceText) && !string.IsNullOrWhiteSpace(IsFromStrikePriceText) && CompareFloatText(IsToStrikePriceText, IsFromStrikePriceText))
                            {
                                result = "Max is less than Min.";
                            }
                        }

                        break;

                    case "IsToCouponPriceText":
                        {

                            // Same rule as the strike range: blank or non-numeric text counts as
                            // no bound.
                            if (!string.IsNullOrWhiteSpace(IsToCouponPriceText) && !string.IsNullOrWhiteSpace(IsFromCouponPriceText) && CompareFloatText(IsToCouponPriceText, IsFromCouponPriceText))
                            {
                                result = "To is less than From.";
                            }
                        }
                        break;
                }
                return result;
            }
        }
        /// <summary>
        /// Runs the three To-side checks through the indexer; any non-blank message counts as an
        /// error.
        /// </summary>
        private Boolean IsDataError()
        {
            if (!string.IsNullOrWhiteSpace(((IDataErrorInfo)this)["ToDateSelected"]))
            {
                return true;
            }
            if (!string.IsNullOrWhiteSpace(((IDataErrorInfo)this)["IsToStrikePriceText"]))
            {
                return true;
            }
            if (!string.IsNullOrWhiteSpace(((IDataErrorInfo)this)["IsToCouponPriceText"]))
            {
                return true;
            }
            return false;
        }
        #endregion

        /// <summary>
        /// Its setter raises no notice and leaves the dirty flag alone; Reset sets it false.
        /// </summary>
        bool _isISIN = false;
        public bool IsISIN
        {
            get
            {
                return _isISIN;
            }
            set
            {
                _isISIN = value;
            }
        }
    }
}
