/*
 * Drives the security search filter panel. It turns the injected FilterProperties into request
 * SDOs, sends them through the RequestDataSdo event, and updates visibility flags, result counts
 * and the loading indicator from SDOs passed to OnData. Two repeating dispatcher timers handle
 * idleness: one may start a search when the filter has changed and is valid, the other sends a
 * pending security-guess query, and keyboard input or mouse input with a button held restarts
 * both. OnLoadFormat, OnLoadArgs and OnSaveFormat connect it to formats and launch arguments.
 * PostInjection must run after FilterProperties is injected.
 */
using ZALNORO.Client.Core.Cmd.Managed;
using ZALNORO.Client.Core.Cmd.Managed.FieldsAndTopics;
using System;
using System.Collections.ObjectModel;
using System.Linq;
using System.Linq.Expressions;
using WPF.Cmd.SecuritySearch.SearchHistory;
using WPF.Common;
using System.Windows.Input;
using System.Windows.Threading;
using WPF.Cmd.SecuritySearch.SectypeFilter;

namespace WPF.Cmd.SecuritySearch
{
    public class SecuritySearchFilterViewModel : ViewModelBase, IComponentRequestSdo, IInjectEvents
    {
        #region inactivity timer

        /// <summary>
        /// Interval in seconds between idle checks that may start a search on their own.
        /// </summary>
        private const int idleTimerPeriod = 1;
        /// <summary>
        /// Interval in milliseconds between checks that send a pending security-guess query.
        /// </summary>
        private const int idleSecGuessTimerPeriod = 300;
        private DispatcherTimer _inActiveTimer;
        private DispatcherTimer _secGuessRequestTimer;
        #endregion

        #region properties
        private bool _isSecFilterVisible;
        private bool _isWatchlistTreeVisible;
        private bool _isConfigSettingsVisible;
        private bool _showSearchResultsCount;
        private bool _showLoadingAnimation;
        private int _searchResultsCount;
        private bool _searchResultsOverflow;
        private ICommand _searchCommand;
        private ICommand _resetCommand;
        /// <summary>
        /// The history area starts visible. A search or a change of security status hides it.
        /// </summary>
        private bool _isSearchHistoryVisible = true;
        private ObservableCollection<string> securityTypes = new ObservableCollection<string>();
        private SDO _securityGuess;

        private const string strExchgName = "Exchange";
        private const string strCountry = "Country";
        private const string strSecurityType = "Security Type";

        /// <summary>
        /// Carries the full-reset flag. ResetImpl writes it into the reset request, and OnData's
        /// format-action case reads it back, treating a missing value as true.
        /// </summary>
        private const SdoField SdoFieldFullReset = (SdoField)11439;

        #endregion

        [Injectable]
        public SecuritySearchFilterProperties FilterProperties { get; internal set; }
        /// <summary>
        /// Every outgoing request goes through this event. With no subscriber, RequestData does
        /// nothing.
        /// </summary>
        public event RequestDataSdoHandler RequestDataSdo;
        public delegate void OnResetAllHandler();
        /// <summary>
        /// Raised by ResetAllFilters before FilterProperties.Reset, so subscribers reset their own
        /// state first.
        /// </summary>
        public event OnResetAllHandler ResetAll;
        #region Constructor, Destructor

        public SecuritySearchFilterViewModel()
        {
            securityTypes.Add("Securities");
            securityTypes.Add("Watchlists");
            securityTypes.Add("Underlying");

            _searchCommand = new DelegateCommand(OnSearchButtonClicked, OnSearchButtonCanExecute);
            _resetCommand = new DelegateCommand(OnResetButtonClicked, null);

            //auto suggestion setup
            _securityGuess = new SDO();
            // _securityGuess is reused for every guess request. Its topic and header stay fixed,
            // and only the query field is set by OnPopulateSecurityGuesses and cleared after each
            // send.
            _securityGuess.Topic = SdoTopic.SEC_SEARCH_SECURITY_GUESS;
            _securityGuess.SetAtGrow(SdoField.HeaderRequestID, 0, (ushort)RequestType_e.SECURITY_GUESS_REQUEST);
            _securityGuess.SetAtGrow(SdoField.HeaderMsgType, 0, (int)SdoHeaderUpdateType_e.ADD);
            AutoSuggestionList = new SecurityGuesses();
            TextChangeCommand = new DelegateCommand<string>(OnPopulateSecurityGuesses);

            // Start pre-process polling
            InputManager.Current.PreProcessInput += OnActivity;

            // Start Idle Timeout
            _inActiveTimer = new DispatcherTimer { Interval = TimeSpan.FromSeconds(idleTimerPeriod), IsEnabled = true };
            // IsEnabled = true starts the timer at once. DispatcherTimer ticks repeatedly, so
            // OnInactivity runs every second, and each qualifying input pushes the next tick a
            // full second away.
            _inActiveTimer.Tick += OnInactivity;

            // Same pattern at 300 ms, so a typed guess is sent shortly after input pauses rather
            // than on every keystroke.
            _secGuessRequestTimer = new DispatcherTimer { Interval = TimeSpan.FromMilliseconds(idleSecGuessTimerPeriod), IsEnabled = true };
            _secGuessRequestTimer.Tick += OnInactiveSecurityReq;
        }

        private void OnInactiveSecurityReq(object sender, EventArgs e)
        {
            // Detect Idleness
            string strValue = SdoHelper.Query<string>(_securityGuess, SdoField.SecSearchSecurityGuessQuery, 0, "");
            // Sends only when a query is pending, then clears the field so later ticks don't
            // resend the same text. New typing sets the field again.
            if (strValue.Count() > 0)
            {
                RequestData(_securityGuess, false);
                _securityGuess.ClearField(SdoField.SecSearchSecurityGuessQuery);
            }
        }
        #endregion

        #region inactivity handling

        private void OnInactivity(object sender, EventArgs e)
        {
            // Ticks can arrive before injection, when FilterProperties is still null.
            if (FilterProperties == null)
                return;

            // The search starts only when the filter state has changed, is valid, and the command
            // can execute. Otherwise the tick does nothing and the timer keeps running.
            if (FilterProperties.IsStateChanged() && FilterProperties.IsStateValid() && _searchCommand != null && _searchCommand.CanExecute(null))
            {
                _searchCommand.Execute(null);
            }
        }

        private void OnActivity(object sender, PreProcessInputEventArgs e)
        {
            InputEventArgs inputEventArgs = e.StagingItem.Input;
            // Keyboard input, or mouse input with at least one button down, counts as activity.
            // Plain mouse movement doesn't, so hovering never delays an automatic search.
            if ((inputEventArgs is MouseEventArgs && CheckMouseEvents(inputEventArgs)) || inputEventArgs is KeyboardEventArgs)
            {
                // Stop followed by Start restarts each interval from zero.
                _inActiveTimer.Stop();
                _inActiveTimer.Start();
                _secGuessRequestTimer.Stop();
                _secGuessRequestTimer.Start();
            }
        }

        /// <summary>
        /// Returns true if any of the five buttons is not released. Callers check that the input is
        /// MouseEventArgs first, so the cast holds.
        /// </summary>
        private bool CheckMouseEvents(InputEventArgs eventArgs)
        {
            var mouseEventArgs = (MouseEventArgs)eventArgs;
            bool anyButtonPressed = true;
            if (mouseEventArgs.LeftButton == MouseButtonState.Released &&
                mouseEventArgs.RightButton == MouseButtonState.Released &&
                mouseEventArgs.MiddleButton == MouseButtonState.Released &&
                mouseEventArgs.XButton1 == MouseButtonState.Released &&
                mouseEventArgs.XButton2 == MouseButtonState.Released)
            {
                anyButtonPressed = false;
            }
            return anyButtonPressed;
        }

        #endregion

        #region Commit Events

        public ICommand SearchCommand
        {
            get { return _searchCommand; }
        }

        public ICommand ResetCommand
        {
            get { return _resetCommand; }
        }

        /// <summary>
        /// Shows the security filter unless the watchlist tree is visible, hides the history, and
        /// puts the count display into a loading state before sending the current filter. The
        /// loading animation stays on until OnData handles a result-count, page or format-action
        /// message.
        /// </summary>
        private void OnSearchButtonClicked()
        {
            IsSecFilterVisible = !IsWatchlistTreeVisible;
            IsSearchHistoryVisible = false;
            // Update SeachResultsCount
            SearchResultsCount = 0;
            ShowLoadingAnimation = true;
            ShowResultsCount = false;
            FilterProperties.ClearState();
            ProcessRequest();
        }
        /// <summary>
        /// FilterProperties is null until injection, so the command reports false until then.
        /// </summary>
        private bool OnSearchButtonCanExecute()
        {
            var filterProp = FilterProperties;
            return filterProp != null && filterProp.IsStateValid();
        }

        private void OnResetButtonClicked()
        {
            ResetImpl(true);
        }
        /// <summary>
        /// Builds a reset-format request carrying the fullReset flag. OnData's format-action case
        /// reads the same flag back and reloads the format only when it is true.
        /// </summary>
        private void ResetImpl(bool fullReset = true)
        {
            var request = new SDO();
            request.SetAtGrow(SdoField.HeaderRequestID, 0, (ushort)RequestType_e.RESET_FORMAT_REQUEST);
            request.SetAtGrow(SdoField.HeaderMsgType, 0, (int)SdoHeaderUpdateType_e.ADD);
            request.Add(SdoFieldFullReset, fullReset);
            RequestData(request, false);
        }

        #endregion

        #region properties
        public bool IsSecFilterVisible
        {
            get { return _isSecFilterVisible; }
            set
            {
                _isSecFilterVisible = value;
                RaisePropertyChanged("IsSecFilterVisible");
            }
        }

        public bool IsConfigSettingVisible
        {
            get { return _isConfigSettingsVisible; }
            set
            {
                _isConfigSettingsVisible = value;
                RaisePropertyChanged("IsConfigSettingVisible");
            }
        }

        public bool IsSearchHistoryVisible
        {
            get { return _isSearchHistoryVisible; }
            set
            {
                _isSearchHistoryVisible = value;
                RaisePropertyChanged("IsSearchHistoryVisible");
            }
        }

        public bool IsWatchlistTreeVisible
        {
            get { return _isWatchlistTreeVisible; }
            set
            {
                _isWatchlistTreeVisible = value;
                RaisePropertyChanged("IsWatchlistTreeVisible");
            }
        }

        public ObservableCollection<string> SecurityTypes
        {
            get
            {
                return securityTypes;
            }
            set
            {
                if (securityTypes != value)
                {
                    securityTypes = value;
                    RaisePropertyChanged("SecurityTypes");
                }
            }
        }

        /// <summary>
        /// True while the idle timer is enabled. The constructor starts it, OnActivity restarts it,
        /// and OnDispose stops it.
        /// </summary>
        public bool IsRequestPending
        {
            get { return _inActiveTimer.IsEnabled; }
        }

        public bool ShowResultsCount
        {
            get { return _showSearchResultsCount; }
            private set { SetField(ref _showSearchResultsCount, value); }
        }
        public bool SearchResultsOverflow
        {
            get { return _searchResultsOverflow; }
            private set { SetField(ref _searchResultsOverflow, value); }
        }
        public int SearchResultsCount
        {
            get { return _searchResultsCount; }
            private set { SetField(ref _searchResultsCount, value); }
        }

        public bool ShowLoadingAnimation
        {
            get { return _showLoadingAnimation; }
            private set { SetField(ref _showLoadingAnimation, value); }
        }


        #endregion
        public SecurityGuesses AutoSuggestionList { get; private set; }
        public ICommand TextChangeCommand { get; private set; }

        public bool ProcessRequest()
        {
            // Fills a fresh SDO from the filter through OnSaveFormat, then marks it as an ADD
            // message before sending. The method always returns true.
            var request = new SDO();
            OnSaveFormat(request);
            request.SetAtGrow(SdoField.HeaderMsgType, 0, (int)SdoHeaderUpdateType_e.ADD);
            RequestData(request, false);
            return true;
        }

        /// <summary>
        /// Send out SDO.
        /// </summary>
        /// <param name="request"></param>
        /// <param name="v"></param>
        private void RequestData(SDO request, bool v)
        {
            // The bool is passed through unchanged, and every call in this class passes false.
            RequestDataSdo?.Invoke(request, v);
        }

        /// <summary>
        /// Receive SDO
        /// </summary>
        /// <param name="sdo"></param>
        /// <param name="nRequestID"></param>
        /// <returns></returns>
        [ZalnoroComponent(ZalnoroComponentMethod.OnData)]
        public bool OnData(SDO sdo, int? nRequestID)
        {
            // Dispatches on topic. Topics not listed are ignored, and every path returns true.
            switch ((ushort)sdo.Topic)
            {
                case (ushort)SdoTopic.GLOBAL_RESULT_ERROR:
                    // The count and overflow flag arrive with this topic, and reading them also
                    // ends the loading state.
                    DoLoadSearchResultsCount(sdo);
                    break;
                case (ushort)SdoTopic.SEC_SEARCH_ADV_CONFIG_SETTING:
                    // A missing visibility field counts as visible.
                    IsConfigSettingVisible = SdoHelper.Query(sdo, SdoField.SecSearhAdvConfigActionVisible, 0, true);
                    break;
                case (ushort)SdoTopic.SEC_SEARCH_SECURITY_GUESS_RES:
                    AutoSuggestionList.Load(sdo);
                    break;
                case (ushort)SdoTopic.SEC_SEARCH_ADV_GRID_SELECTION_CHANGE:
                    int nValue = 0;
                    sdo.GetAt(SdoField.GuiMonitoringListListingType, 0, out nValue);
                    // A non-zero listing type marks a grid row as selected.
                    FilterProperties.IsGridItemSelected = nValue != 0;
                    break;
                case (ushort)SdoTopic.GLOBAL_GET_PAGE:
                    ShowLoadingAnimation = false;
                    break;
                case (ushort)SdoTopic.SEC_SEARCH_FORMAT_ACTION:
                    // The flag defaults to true, so a message without it is treated as a full
                    // reset. That clears the grid selection and reloads the format from this SDO.
                    // A partial reset only resets the count display.
                    bool completeReset = SdoHelper.Query(sdo, SdoFieldFullReset, 0, true);
                    SearchResultsCount = 0;
                    ShowLoadingAnimation = false;
                    ShowResultsCount = false;
                    if (completeReset)
                    {
                        FilterProperties.IsGridItemSelected = false;
                        DoLoadFormat(sdo);
                    }
                    break;
                case (ushort)SdoTopic.SEC_SEARCH_GUI_OPERATION:
                    string guiMode = SdoHelper.Query(sdo, SdoField.SecSearchGuiMode, 0, "");
                    // Only this exact mode string switches ISIN mode off. Other values are
                    // ignored.
                    if (guiMode == "resetISINMode")
                        FilterProperties.IsISIN = false;
                    break;
            }
            return true;
        }

        /// <summary>
        /// Clear.
        /// </summary>
        /// <returns></returns>
        [ZalnoroComponent(ZalnoroComponentMethod.OnClear)]
        public bool OnClear()
        {
            // Nothing is cleared here. The method only reports success.
            return true;
        }

        /// <summary>
        /// Save format.
        /// </summary>
        /// <param name="sdo"></param>
        /// <returns></returns>
        [ZalnoroComponent(ZalnoroComponentMethod.OnSaveFormat)]
        public bool OnSaveFormat(SDO sdo)
        {
            // Watchlist mode uses the advanced get-page request id, and other modes use the plain
            // get-page id.
            sdo.SetAtGrow(SdoField.HeaderRequestID, 0, FilterProperties.IsWatchlist ? (ushort)RequestType_e.SEC_SEARCH_ADV_GET_PAGE : (ushort)RequestType_e.GET_PAGE_REQUEST);
            sdo.SetAtGrow(SdoField.SecurityCode, 0, FilterProperties.SearchText);
            sdo.SetAtGrow(SdoField.SecSearchAdvSecStatus, 0, FilterProperties.SelectedSecurityStatus);
            sdo.SetAtGrow(SdoField.CodeTypeISINMode, 0, FilterProperties.IsISIN);

            // Security Type
            int i = 0;
            // Each selected type takes one row index shared by three fields, so row i of the high
            // type, low type and name fields describe the same entry. For example, two selected
            // types fill rows 0 and 1 of each field.
            foreach (SectypeModel sectypeModel in FilterProperties.SelectedSecurityType)
            {
                sdo.SetAtGrow(SdoField.SecurityTypeHigh, i, sectypeModel.HighSecType);
                sdo.SetAtGrow(SdoField.SecuritySearchSecurityTypeLow, i, sectypeModel.LowSecType);
                sdo.SetAtGrow(SdoField.ExchangeGroupName, i, sectypeModel.SecTypeName);
                ++i;
            }

            // Exchange
            int nCount = 0;
            // Exchanges and countries are written as consecutive rows starting at 0, one per
            // selected value.
            foreach (string obj in FilterProperties.SelectedExchange)
            {
                sdo.SetAtGrow(SdoField.MarketId, nCount, obj);
                ++nCount;
            }

            // Country
            int nCountryCount = 0;
            foreach (string obj in FilterProperties.SelectedCountryRegion)
            {
                sdo.SetAtGrow(SdoField.SecSearchAdvSelectedCountryRegion, nCountryCount, obj);
                ++nCountryCount;
            }

            // Returns false after filling the SDO. ProcessRequest ignores the result.
            return false;
        }

        /// <summary>
        /// Load format.
        /// </summary>
        /// <param name="sdo"></param>
        /// <returns></returns>
        [ZalnoroComponent(ZalnoroComponentMethod.OnLoadFormat)]
        public bool OnLoadFormat(SDO sdo)
        {
            // When the SDO carries a nested SDO with both a security code and a market, the
            // filters are not reset and reloaded from it.
            bool isSrchCBOErrorData = IsCmdLoadArgs(sdo);
            if (!isSrchCBOErrorData)
            {
                DoLoadFormat(sdo);
            }

            // Independently of the reload, an error entry whose topic is the CBO error data
            // appends each default-action row of the outer SDO to DefaultActionList and takes
            // DefaultAction from the inner SDO.
            var rowCountInSDO = sdo.GetRowCount(SdoField.FirstLevelError);
            if (rowCountInSDO > 0)
            {
                SDO innerSdo = SdoHelper.Query(sdo, SdoField.FirstLevelError, 0, new SDO());
                if ((ushort)innerSdo.Topic == (ushort)SdoTopic.SEC_SEARCH_SEARCH_CBO_ERROR_DATA)
                {
                    for (int i = 0; i < sdo.GetRowCount(SdoField.StrSecSearchAdvSearchCBODefaultAction); ++i)
                    {
                        FilterProperties.DefaultActionList.Add(SdoHelper.Query(sdo, SdoField.StrSecSearchAdvSearchCBODefaultAction, i, ""));
                    }

                    FilterProperties.DefaultAction = SdoHelper.Query(innerSdo, SdoField.DefaultAction, 0, "");
                }
            }

            return true;
        }

        private void DoLoadSearchResultsCount(SDO sdo)
        {

            // A missing count defaults to 0 and a missing overflow flag to false. Showing the
            // count replaces the loading animation.
            var searchResultsCount = SdoHelper.Query(sdo, SdoField.GlobalRsCount, 0, 0);
            var searchResultsOverflow = SdoHelper.Query(sdo, SdoField.GlobalResultExceedLimit, 0, false);
            SearchResultsCount = searchResultsCount;
            SearchResultsOverflow = searchResultsOverflow;
            ShowLoadingAnimation = false;
            ShowResultsCount = true;
        }

        /// <summary>
        /// Order matters here: the text is cleared and filters reset before the SDO's selections
        /// are applied, visibility is refreshed to match them, and ClearState runs last, after
        /// every change above.
        /// </summary>
        private void DoLoadFormat(SDO sdo)
        {
            FilterProperties.SearchText = "";
            ResetAllFilters();
            FilterProperties.SelectionChangedEvent(sdo);
            FilterProperties.RefreshFiltersVisibility();
            FilterProperties.ClearState();
        }

        /// <summary>
        /// Load args.
        /// </summary>
        /// <param name="sdo"></param>
        /// <returns></returns>
        [ZalnoroComponent(ZalnoroComponentMethod.OnLoadArgs)]
        public bool OnLoadArgs(SDO sdo)
        {
            // For a security-load topic, the status is set to Securities at once. The remaining
            // work runs later at background priority on a copy built from sdo.
            if ((ushort)sdo.Topic == (ushort)SdoTopic.ORDER_LOAD_SECURITY_ARGS)
            {
                var localSdo = new SDO(sdo);
                FilterProperties.SelectedSecurityStatus = "Securities";
                // Dispatch at a low priority to allow items requested on On_loadArgs to arrive
                Dispatcher.CurrentDispatcher.BeginInvoke(DispatcherPriority.Background, (Action)(() =>
                {
                    ResetAllFilters();
                    uint sessionId = (uint)SdoHelper.Query(localSdo, SdoField.SecSearchSessionId, 0, 0);
                    // Session ids of 0 or uint.MaxValue skip the rest, leaving the filters just
                    // reset.
                    if (sessionId != 0U && sessionId != uint.MaxValue)
                    {
                        string strIsin = SdoHelper.Query(localSdo, SdoField.CodeTypeISINMode, 0, "");

                        // Without ISIN text, the SDO's selections are applied. With it, the ISIN
                        // becomes the search text and ISIN mode is switched on instead.
                        if (string.IsNullOrWhiteSpace(strIsin))
                        {
                            FilterProperties.SelectionChangedEvent(localSdo);
                        }
                        else
                        {
                            FilterProperties.SearchText = strIsin;
                            FilterProperties.IsISIN = true;
                        }
                    }
                }));
            }
            else if ((ushort)sdo.Topic == (ushort)SdoTopic.SEC_SEARCH_LAUNCH)
            {
                // A missing mode field counts as ordinary security search.
                var mode = SdoHelper.Query(sdo, SdoField.SecSearchMode, 0, SecuritySearchLaunchMode_e.SECURITY_SEARCH_MODE);
                if (mode == SecuritySearchLaunchMode_e.UNDERLYING_SEARCH_MODE)
                {
                    var localSdo = new SDO(sdo);
                    FilterProperties.SelectedSecurityStatus = "Underlying";
                    // Dispatch at a low priority to allow items requested on On_loadArgs to arrive
                    Dispatcher.CurrentDispatcher.BeginInvoke(DispatcherPriority.Background, (Action)(() =>
                    {
                        ResetAllFilters();
                        var strCode = SdoHelper.Query(localSdo, SdoField.SecurityCode, 0, "");
                        // With no code, the filters stay reset and no search runs.
                        if (!string.IsNullOrWhiteSpace(strCode))
                        {
                            var strMarket = SdoHelper.Query(localSdo, SdoField.MarketId, 0, "");
                            if (!string.IsNullOrWhiteSpace(strMarket))
                            {
                                // Code and market are joined with a dot, so "ABC" and "XY" give
                                // "ABC.XY". A blank market leaves the code unchanged.
                                strCode = strCode + "." + strMarket;
                            }
                            FilterProperties.SearchText = strCode;
                            // A missing status field defaults to true, which selects "Active".
                            FilterProperties.SelectedStatus = SdoHelper.Query(localSdo, SdoField.Status, 0, true)
                                ? "Active"
                                : "Delisted";
                            FilterProperties.SelectionChangedEvent(localSdo);
                            // Starts a search at once with the filter just filled in.
                            OnSearchButtonClicked();
                        }
                    }));
                }
                else if (mode == SecuritySearchLaunchMode_e.WATCHLIST_SEARCH_MODE)
                {
                    FilterProperties.SelectedSecurityStatus = "Watchlists";
                }
                else
                {
                    // Same status rule as above: a true or missing flag selects "Active" and false
                    // selects "Delisted".
                    FilterProperties.SelectedStatus = SdoHelper.Query(sdo, SdoField.Status, 0, true)
                        ? "Active"
                        : "Delisted";
                }
            }
            return true;
        }

        private bool IsCmdLoadArgs(SDO sdo)
        {
            bool isCmdKeyLoad = false;
            if (sdo.GetRowCount(SdoField.Sdo) > 0)
            {
                // this is hack to determine whether this is from load on first launch
                // or load from clicking keycode, if it is the second mode, we will ignore the result
                // received by OnData for SdotopicSrchCboErrorData topic.
                SDO innerSdo = SdoHelper.Query(sdo, SdoField.Sdo, 0, new SDO());
                // Both the security code and the market id of the first nested SDO must be
                // non-empty. Either one missing makes this false.
                if (SdoHelper.Query(innerSdo, SdoField.SecurityCode, 0, "").Count() > 0 &&
                    SdoHelper.Query(innerSdo, SdoField.MarketId, 0, "").Count() > 0)
                {
                    isCmdKeyLoad = true;
                }
            }
            return isCmdKeyLoad;
        }

        public void ResetAllFilters()
        {
            // Subscribers reset first, then the shared filter properties.
            ResetAll?.Invoke();
            FilterProperties.Reset();
        }

        #region open search history

        public void OpenSearchHistory(string searchHistory)
        {
            // The full reset request is sent first, then the history text is set and a search
            // request is sent, so the two requests go out in that order.
            OnResetButtonClicked();
            FilterProperties.SearchText = searchHistory;
            OnSearchButtonClicked();
        }

        #endregion

        #region private helper methods

        private void OnPopulateSecurityGuesses(string pattern)
        {
            // Trimmed text is stored for the guess timer to send. Empty or whitespace-only input
            // clears the shown suggestions and any pending query instead.
            pattern = pattern.Trim();

            if (pattern.Length > 0)
            {
                _securityGuess.SetAtGrow(SdoField.SecSearchSecurityGuessQuery, 0, pattern);
            }
            else
            {
                AutoSuggestionList.Clear();
                _securityGuess.ClearField(SdoField.SecSearchSecurityGuessQuery);
            }
        }
        #endregion
        public void PostInjection()
        {
            // The view binds through FilterProperties, which is injected after its bindings are read.
            RaisePropertyChanged("FilterProperties");
            FilterProperties.PropertyChanged += (sender, e) =>
            {
                // A validity change re-evaluates the search command, so bound buttons enable or
                // disable.
                if (e.PropertyName == "IsStateValid")
                {
                    if (SearchCommand is DelegateCommand)
                    {
                        (SearchCommand as DelegateCommand)?.RaiseCanExecuteChanged();
                    }
                }
                else if (e.PropertyName == "SelectedSecurityStatus")
                {
                    // Watchlist mode shows the tree. Underlying and securities modes show the
                    // security filter.
                    IsWatchlistTreeVisible = FilterProperties.IsWatchlist;
                    IsSecFilterVisible = FilterProperties.IsUnderlying || FilterProperties.IsSecuritiesMode;
                    IsSearchHistoryVisible = false;
                    // Sends a partial reset through the current dispatcher at Loaded priority.
                    // Because fullReset is false, OnData's format-action case skips the format
                    // reload.
                    Dispatcher.CurrentDispatcher.Invoke(DispatcherPriority.Loaded, (Action)(() =>
                    {
                        ResetImpl(false);
                    }));
                }
                else if (e.PropertyName == "DefaultAction")
                {
                    // Each change of DefaultAction sends a set-security-search request carrying
                    // the new value.
                    var request = new SDO();
                    request.SetAtGrow(SdoField.HeaderRequestID, 0, (ushort)RequestType_e.SET_SECURITY_SEARCH);
                    request.SetAtGrow(SdoField.HeaderMsgType, 0, (int)SdoHeaderUpdateType_e.ADD);
                    request.SetAtGrow(SdoField.DefaultAction, 0, FilterProperties.DefaultAction);
                    RequestData(request, false);
                }
            };
            // History entries opened through FilterProperties are routed to OpenSearchHistory,
            // which resets the filter and searches for that text.
            FilterProperties.OpenFromSearchHistoryEvent += historyText => OpenSearchHistory(historyText);

        }

        #region destructor
        protected override void OnDispose()
        {
            // InputManager.Current is shared by the whole dispatcher thread. Without removing the
            // handler, it would keep this instance referenced and restarting its timers on input.
            InputManager.Current.PreProcessInput -= OnActivity;
            // Both timers are stopped so no tick sends a search or guess after disposal.
            _inActiveTimer.Stop();
            _secGuessRequestTimer.Stop();
            base.OnDispose();
        }
        #endregion
    }
}
