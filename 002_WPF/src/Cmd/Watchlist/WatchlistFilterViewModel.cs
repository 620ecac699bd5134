/*
 * Backs the watchlist tab strip and its toolbar. It holds the tab collection, the history menu,
 * the movement-colour settings and an auto-save timer, and exchanges SDO messages with a host
 * through the RequestDataSdo event. Each outgoing request uses the FIELD_CMD_WATCHLISTS topic,
 * puts a WatchlistRequest action in FIELD_GENERIC_VALUE_1 and a request id of 1, and some callers
 * read the reply back from the same SDO once the event returns. Incoming messages arrive through
 * OnData, which dispatches on that same action field. Actions that would lose unsaved work pass
 * through SaveOnModify first, while the IsNewOrCloseTab, TabChangeCancelling and IsLoading flags
 * tie those prompts to the selection-change handlers so one user action is prompted once.
 */
using ZALNORO.Client.Core.Cmd.Managed;
using ZALNORO.Client.Core.Cmd.Managed.FieldsAndTopics;
using System;
using System.ComponentModel;
using System.Windows.Controls;
using System.Windows.Input;
using System.Windows.Threading;
using WPF.Common;

namespace WPF.Cmd.Watchlist
{
    public class WatchlistFilterViewModel : ViewModelBase, IComponentRequestSdo
    {
        #region Definitions
        /// <summary>
        /// Raised by SaveOnModify to ask the user what to do with unsaved changes; SAVE, SAVEAS and
        /// DONTSAVE are acted on, and any other result leaves the pending action blocked.
        /// </summary>
        public delegate WatchlistSaveModifiedDialog.SaveModifyResult OnRequestSaveModifyDelegate(WatchlistTabModel tab);
        /// <summary>
        /// Choice for each of the two row-highlight settings; MovementNone turns a setting off, and
        /// MovementLast in one setting disables the other through CurrentMovementEnabled and
        /// BackgroundMovementEnabled.
        /// </summary>
        public enum MovementColourRow { MovementNone, MovementCurrent, MovementMid, MovementLast }
        /// <summary>
        /// Result of the Save As dialog; SaveTabAs reads wlCode and wlDescription but not wlPath.
        /// </summary>
        public struct SaveAsReturn
        {
            public string wlCode;
            public string wlPath;
            public string wlDescription;
        }
        /// <summary>
        /// A handler returning null makes SaveTabAs return false, which stops the action that led
        /// to the dialog.
        /// </summary>
        public delegate SaveAsReturn? OnRequestSaveAsDelegate(string strWlcode, string wlWlDesc, bool isSaveLocally);
        public event OnRequestSaveAsDelegate RequestSaveAs;
        public event OnRequestSaveModifyDelegate RequestSaveOnModify;
        public delegate void SaveEmptyDiagDelegate();
        /// <summary>
        /// Raised by CheckWatchlistEmpty when the host reports state value 2, just before the save
        /// is abandoned.
        /// </summary>
        public event SaveEmptyDiagDelegate OnSaveEmpty;
        #endregion

        #region Fields
        private bool quoteMode = true;
        /// <summary>
        /// Starts true, but the constructor sets WatchlistMode to false through the property, which
        /// raises a change notification.
        /// </summary>
        private bool watchlistMode = true;
        private bool _liveSortEnabled;
        private bool _minimizedView;
        /// <summary>
        /// Ticks every 30 seconds while enabled, and its IsEnabled is the stored value behind
        /// AutoSaveEnabled; SaveOnModify stops it while the blank-tab prompt is open.
        /// </summary>
        private DispatcherTimer AutoSaveTimer;
        /// <summary>
        /// Set when the next selection change comes from opening a new tab or closing the selected
        /// one, so OnTabChanging skips a save prompt that has already been handled; OnTabChanging
        /// clears it when it handles a cancelable change.
        /// </summary>
        private bool IsNewOrCloseTab;

        private MovementColourRow _currentMovementColourRow;
        private MovementColourRow _backgroundHighlightRow;
        /// <summary>
        /// Snapshot of both settings taken when OnConfig loads them; IsConfigSettingsChanged
        /// compares the live values against it.
        /// </summary>
        private MovementColourRow _old_currentMovementColourRow;
        private MovementColourRow _old_backgroundHighlightRow;
        #endregion

        #region Properties
        public WatchlistTabsViewModel WatchlistTabs { get; set; }

        /// <summary>
        /// The timer itself holds the state. Assigning the current value does nothing, while a real
        /// change starts or stops the timer, reports the new state to the host as an AUTOSAVE
        /// request and raises the notification. Because OnData's AUTOSAVE branch also sets this
        /// property, a change that comes from the host is sent back to it as a request.
        /// </summary>
        public bool AutoSaveEnabled
        {
            get
            {
                return AutoSaveTimer.IsEnabled;
            }
            set
            {
                if (value != AutoSaveTimer.IsEnabled)
                {
                    if (AutoSaveTimer.IsEnabled)
                        AutoSaveTimer.Stop();
                    else
                        AutoSaveTimer.Start();

                    AutoSaveToggled(AutoSaveTimer.IsEnabled);
                    RaisePropertyChanged("AutoSaveEnabled");
                }
            }
        }

        /// <summary>
        /// After SetField, the setter always sends a LIVESORT request with the stored value, even
        /// if the value did not change, so restoring it in OnLoadFormat also reports it to the
        /// host.
        /// </summary>
        public bool LiveSortEnabled
        {
            get
            {
                return _liveSortEnabled;
            }

            set
            {
                SetField(ref _liveSortEnabled, value, "LiveSortEnabled");
                LiveSortToggled(_liveSortEnabled);
            }
        }

        /// <summary>
        /// Raises a notification on every assignment, whether or not the value changed;
        /// OnMinizedView flips it, and OnSaveFormat and OnLoadFormat persist it.
        /// </summary>
        public bool MinimizedView
        {
            get
            {
                return _minimizedView;
            }
            set
            {
                _minimizedView = value;
                RaisePropertyChanged("MinimizedView");
            }
        }

        public LoadMenuItemsViewModel LoadMenuItems { get; set; }

        public ICommand SaveCommand { get; set; }
        public ICommand ClearCommand { get; set; }
        public ICommand SaveAsCommand { get; set; }
        public ICommand ExportCommand { get; set; }

        public ICommand SaveFileCommand { get; set; }
        public ICommand SaveSecurityCodesCommand { get; set; }
        public ICommand SaveCommandCommand { get; set; }
        public ICommand OpenFileCommand { get; set; }
        public ICommand OpenOnlineCommand { get; set; }

        public ICommand NewTabCommand { get; set; }
        public ICommand CloseTabCommand { get; set; }
        public ICommand CloseOtherTabsCommand { get; set; }

        public ICommand LoadFromFileCommand { get; set; }
        public ICommand LoadAllCommand { get; set; }

        public ICommand SetTabCommand { get; set; }
        public ICommand ClearTabCommand { get; set; }

        public ICommand ClearIndicatorsCommand { get; set; }
        public ICommand MinimizeViewCommand { get; set; }
        public ICommand ConfigCommand { get; set; }

        /// <summary>
        /// Set by OnTabChanging when the save prompt blocks a switch, so that OnTabChanged sends no
        /// TABCHANGE for it; it stays set until OnTabChanging handles another cancelable change.
        /// </summary>
        private bool TabChangeCancelling { get; set; }
        /// <summary>
        /// True only while OnData's TABLOAD branch loads tabs, so selection changes caused by the
        /// load are not echoed to the host.
        /// </summary>
        private bool IsLoading { get; set; }

        /// <summary>
        /// Besides its own name, a change raises RowMovementIndicators and
        /// BackgroundMovementEnabled, which depend on it. The self-subscribed
        /// WatchlistViewModelPropertyChanged then turns the notification into a CONFIGUPDATE
        /// request.
        /// </summary>
        public MovementColourRow CurrentMovementColourRow
        {
            get
            {
                return _currentMovementColourRow;
            }
            set
            {
                if (value != _currentMovementColourRow)
                {
                    _currentMovementColourRow = value;
                    RaisePropertyChanged("CurrentMovementColourRow");
                    RaisePropertyChanged("RowMovementIndicators");
                    RaisePropertyChanged("BackgroundMovementEnabled");
                }
            }
        }

        /// <summary>
        /// Mirrors CurrentMovementColourRow: a change raises RowMovementIndicators and
        /// CurrentMovementEnabled and, through WatchlistViewModelPropertyChanged, sends a
        /// CONFIGUPDATE carrying both current values.
        /// </summary>
        public MovementColourRow BackgroundHighlightRow
        {
            get
            {
                return _backgroundHighlightRow;
            }
            set
            {
                if (value != _backgroundHighlightRow)
                {
                    _backgroundHighlightRow = value;
                    RaisePropertyChanged("BackgroundHighlightRow");
                    RaisePropertyChanged("RowMovementIndicators");
                    RaisePropertyChanged("CurrentMovementEnabled");
                }
            }
        }

        /// <summary>
        /// True when either setting is anything other than MovementNone; for example MovementNone
        /// with MovementMid gives true, and only both at MovementNone gives false.
        /// </summary>
        public bool RowMovementIndicators
        {
            get
            {
                return ((_backgroundHighlightRow != MovementColourRow.MovementNone)
                    || (_currentMovementColourRow != MovementColourRow.MovementNone));
            }
            set
            {
                // Never set to throw away getter
            }
        }

        /// <summary>
        /// True when either setting differs from the snapshot OnConfig last stored; before OnConfig
        /// runs, both snapshots hold MovementNone, the enum default.
        /// </summary>
        public bool IsConfigSettingsChanged()
        {
            if ((_backgroundHighlightRow != _old_backgroundHighlightRow) || (_currentMovementColourRow != _old_currentMovementColourRow)) 
                return true;
            return false;
        }

        /// <summary>
        /// False when the background setting is MovementLast, so a view bound to these two flags
        /// keeps MovementLast to one setting at a time. For example, BackgroundHighlightRow =
        /// MovementLast makes this false, while BackgroundMovementEnabled stays true unless
        /// CurrentMovementColourRow is also MovementLast.
        /// </summary>
        public bool CurrentMovementEnabled
        {
            get
            {
                return (_backgroundHighlightRow != MovementColourRow.MovementLast);
            }
        }

        /// <summary>
        /// Counterpart of CurrentMovementEnabled: it is false when CurrentMovementColourRow is
        /// MovementLast.
        /// </summary>
        public bool BackgroundMovementEnabled
        {
            get
            {
                return (_currentMovementColourRow != MovementColourRow.MovementLast);
            }
        }
        #endregion

        #region Constructor
        public WatchlistFilterViewModel()
        {
            WatchlistTabs = new WatchlistTabsViewModel();
            LoadMenuItems = new LoadMenuItemsViewModel();
            WatchlistMode = false;

            NewTabCommand = new RelayCommand(OnNewTab);
            CloseTabCommand = new RelayCommand(OnCloseTab);
            CloseOtherTabsCommand = new RelayCommand(OnCloseOtherTabs);
            SaveCommand = new RelayCommand(OnSave);
            SaveAsCommand = new RelayCommand(OnSaveAs);
            ExportCommand = new RelayCommand(OnExport);
            ClearCommand = new RelayCommand(OnClear);
            ConfigCommand = new RelayCommand(OnConfig);
            LoadFromFileCommand = new RelayCommand(OnLoadFile);
            LoadAllCommand = new RelayCommand(OnLoadAll);
            SetTabCommand = new RelayCommand(OnSetTab);
            ClearTabCommand = new RelayCommand(OnClearTab);
            ClearIndicatorsCommand = new RelayCommand(OnClearIndicators);
            MinimizeViewCommand = new RelayCommand(OnMinizedView);

            // An empty property name tells WPF bindings that every property may have changed.
            RaisePropertyChanged(string.Empty);

            // Subscribed after the broadcast above, so the handler sees only later changes; it
            // reacts only to the two movement settings.
            PropertyChanged += WatchlistViewModelPropertyChanged; ;

            // Created stopped with a 30-second interval, so auto-save stays off until
            // AutoSaveEnabled is set to true.
            AutoSaveTimer = new DispatcherTimer();
            AutoSaveTimer.Tick += OnAutoSave;
            AutoSaveTimer.Interval = new TimeSpan(0, 0, 30);
        }

        /// <summary>
        /// Reports the timer state to the host as 1 or 0 in FIELD_CMD_AUTOSAVE; no reply is read.
        /// </summary>
        private void AutoSaveToggled(bool isEnabled)
        {
            SDO sdo = new SDO();
            sdo.Topic = SdoTopic.FIELD_CMD_WATCHLISTS;
            sdo.SetAtGrow(SdoField.FIELD_GENERIC_VALUE_1, 0, WatchlistRequest.AUTOSAVE);
            sdo.SetAtGrow(SdoField.FIELD_REQUEST_ID, 0, 1);
            sdo.SetAtGrow(SdoField.FIELD_CMD_AUTOSAVE, 0, isEnabled ? 1 : 0);

            RequestDataSdo(sdo, false);
        }

        /// <summary>
        /// Same pattern as AutoSaveToggled, with the live-sort flag sent in FIELD_USE_LIVESORT.
        /// </summary>
        private void LiveSortToggled(bool isEnabled)
        {
            SDO sdo = new SDO();
            sdo.Topic = SdoTopic.FIELD_CMD_WATCHLISTS;
            sdo.SetAtGrow(SdoField.FIELD_GENERIC_VALUE_1, 0, WatchlistRequest.LIVESORT);
            sdo.SetAtGrow(SdoField.FIELD_REQUEST_ID, 0, 1);
            sdo.SetAtGrow(SdoField.FIELD_USE_LIVESORT, 0, isEnabled ? 1 : 0);

            RequestDataSdo(sdo, false);
        }

        /// <summary>
        /// Turns a change of either movement setting into one CONFIGUPDATE request that carries
        /// both current values, so the host always receives the pair.
        /// </summary>
        private void WatchlistViewModelPropertyChanged(object sender, PropertyChangedEventArgs e)
        {
            if (e.PropertyName == "CurrentMovementColourRow" || e.PropertyName == "BackgroundHighlightRow")
            {
                SDO sdo = new SDO();
                sdo.Topic = SdoTopic.FIELD_CMD_WATCHLISTS;
                sdo.SetAtGrow(SdoField.FIELD_GENERIC_VALUE_1, 0, WatchlistRequest.CONFIGUPDATE);
                sdo.SetAtGrow(SdoField.FIELD_REQUEST_ID, 0, 1);
                sdo.SetAtGrow(SdoField.FIELD_WL_MOVEMENT_COLOUR_ROW, 0, CurrentMovementColourRow);
                sdo.SetAtGrow(SdoField.FIELD_WL_BACKGROUND_HIGHLIGHT_ROW, 0, BackgroundHighlightRow);

                RequestDataSdo(sdo, false);
            }
        }

        /// <summary>
        /// Sends a POPUPMESSAGE action with no payload beyond the action and the request id.
        /// </summary>
        public void NotifyPopupMessage()
        {
            SDO sdo = new SDO();
            sdo.Topic = SdoTopic.FIELD_CMD_WATCHLISTS;
            sdo.SetAtGrow(SdoField.FIELD_GENERIC_VALUE_1, 0, WatchlistRequest.POPUPMESSAGE);
            sdo.SetAtGrow(SdoField.FIELD_REQUEST_ID, 0, 1);

            RequestDataSdo(sdo, false);
        }
        #endregion

        #region Methods
        /// <summary>
        /// The command parameter is the tab to select; a parameter that is not a tab becomes null.
        /// </summary>
        private void OnSetTab(object o)
        {
            WatchlistTabs.SelectedTab = (o as WatchlistTabModel);
        }

        /// <summary>
        /// Prompts for unsaved changes first and stops if that returns false; otherwise it clears
        /// the tab locally by index and then sends TABCLEAR to the host through OnClear.
        /// </summary>
        private void OnClearTab(object o)
        {
            if (!SaveOnModify(o as WatchlistTabModel, false))
                return;
            int nTabIndex = WatchlistTabs.IndexOf(o as WatchlistTabModel);
            WatchlistTabs.ClearTab(nTabIndex);
            OnClear(o);
        }

        /// <summary>
        /// Each setter sends its own CONFIGUPDATE only when its value actually changes. This
        /// explicit request makes sure the host receives the cleared pair even when both settings
        /// were already MovementNone.
        /// </summary>
        private void OnClearIndicators(object o)
        {
            CurrentMovementColourRow = MovementColourRow.MovementNone;
            BackgroundHighlightRow = MovementColourRow.MovementNone;
            RaisePropertyChanged("OnClearIndicators");

            SDO sdo = new SDO();
            sdo.Topic = SdoTopic.FIELD_CMD_WATCHLISTS;
            sdo.SetAtGrow(SdoField.FIELD_GENERIC_VALUE_1, 0, WatchlistRequest.CONFIGUPDATE);
            sdo.SetAtGrow(SdoField.FIELD_REQUEST_ID, 0, 1);
            sdo.SetAtGrow(SdoField.FIELD_WL_MOVEMENT_COLOUR_ROW, 0, CurrentMovementColourRow);
            sdo.SetAtGrow(SdoField.FIELD_WL_BACKGROUND_HIGHLIGHT_ROW, 0, BackgroundHighlightRow);

            RequestDataSdo(sdo, false);
        }

        /// <summary>
        /// Runs on each timer tick. Blank and system tabs are skipped, because OnSave would send
        /// them through SaveTabAs and its RequestSaveAs dialog.
        /// </summary>
        private void OnAutoSave(object sender, EventArgs e)
        {
            WatchlistTabModel tab = WatchlistTabs.SelectedTab;
            if (tab != null && !tab.IsBlank() && !tab.IsSystemWl())
                OnSave(tab);
        }

        /// <summary>
        /// Asks the host for the current settings and reads them back from the same SDO after the
        /// call. Assigning them sends a CONFIGUPDATE for each value that changed, and the same
        /// values are then stored as the snapshot used by IsConfigSettingsChanged.
        /// </summary>
        private void OnConfig(object o)
        {
            SDO sdoreq = new SDO();
            sdoreq.Topic = SdoTopic.FIELD_CMD_WATCHLISTS;
            sdoreq.SetAtGrow(SdoField.FIELD_GENERIC_VALUE_1, 0, WatchlistRequest.CONFIG);
            sdoreq.SetAtGrow(SdoField.FIELD_REQUEST_ID, 0, 1);
            RequestDataSdo(sdoreq, false);
            sdoreq.GetAt(SdoField.FIELD_WL_MOVEMENT_COLOUR_ROW, 0, out MovementColourRow currentMoveRow);
            sdoreq.GetAt(SdoField.FIELD_WL_BACKGROUND_HIGHLIGHT_ROW, 0, out MovementColourRow bgMoveRow);

            CurrentMovementColourRow = currentMoveRow;
            BackgroundHighlightRow = bgMoveRow;

            _old_currentMovementColourRow = currentMoveRow;
            _old_backgroundHighlightRow = bgMoveRow;
        }

        /// <summary>
        /// With isNewTab true, SaveOnModify adds the new tab itself when nothing needs saving or
        /// the user picks DONTSAVE; when a save happens instead, the flag goes to the host in
        /// FIELD_CMD_FLAG.
        /// </summary>
        private void OnNewTab(object o)
        {
            SaveOnModify(WatchlistTabs.SelectedTab, true);
        }

        /// <summary>
        /// Sends TABCLEAR to the host with no tab index; no reply is read.
        /// </summary>
        private void OnClear(object o)
        {
            SDO sdoreq = new SDO();
            sdoreq.Topic = SdoTopic.FIELD_CMD_WATCHLISTS;
            sdoreq.SetAtGrow(SdoField.FIELD_GENERIC_VALUE_1, 0, WatchlistRequest.TABCLEAR);
            sdoreq.SetAtGrow(SdoField.FIELD_REQUEST_ID, 0, 1);
            RequestDataSdo(sdoreq, false);
        }

        /// <summary>
        /// Only closing the selected tab goes through the save prompt. IsNewOrCloseTab is then set,
        /// so the selection change caused by Delete does not prompt a second time in OnTabChanging.
        /// </summary>
        private void OnCloseTab(object o)
        {
            WatchlistTabModel tab = o as WatchlistTabModel;
            if (tab.Equals(WatchlistTabs.SelectedTab))
                if (!SaveOnModify(tab))
                    return;
            int nTabIndex = WatchlistTabs.IndexOf(tab);
            IsNewOrCloseTab = tab.Equals(WatchlistTabs.SelectedTab);
            if (nTabIndex >= 0)
                WatchlistTabs.Delete(nTabIndex);
        }

        /// <summary>
        /// Toggles the bound flag without sending anything to the host.
        /// </summary>
        private void OnMinizedView(object o)
        {
            MinimizedView = !MinimizedView;
        }

        /// <summary>
        /// Asks the host for the watchlist state and treats status value 2 as empty: it raises
        /// OnSaveEmpty and returns true so the caller abandons the save.
        /// </summary>
        private bool CheckWatchlistEmpty()
        {
            SDO empSdoReq = new SDO();
            empSdoReq.Topic = SdoTopic.FIELD_CMD_WATCHLISTS;
            empSdoReq.SetAtGrow(SdoField.FIELD_GENERIC_VALUE_1, 0, WatchlistRequest.WATCHLISTSTATE);
            empSdoReq.SetAtGrow(SdoField.FIELD_REQUEST_ID, 0, 1);
            RequestDataSdo(empSdoReq, false);
            empSdoReq.GetAt(SdoField.FIELD_STATUS_VALUE, 0, out int emptyOrSave);
            if (emptyOrSave == 2)
            {
                OnSaveEmpty();
                return true;
            }
            return false;
        }

        /// <summary>
        /// Blank and system tabs are routed to SaveTabAs, which asks for a code and description;
        /// any other tab is saved under its own code.
        /// </summary>
        private void OnSave(object o)
        {
            WatchlistTabModel tab = WatchlistTabs.SelectedTab;
            if (tab == null)
                return;
            if (tab.IsBlank() || tab.IsSystemWl())
            {
                SaveTabAs(tab);
                return;
            }
            SaveTab(tab);
        }

        /// <summary>
        /// Returns false only when the host reports an empty watchlist. Otherwise it sends
        /// SAVEONLINE with the tab's own code, the local flag false and the isNewTab flag, and
        /// returns true without reading a reply; a null description is sent as an empty string.
        /// </summary>
        private bool SaveTab(WatchlistTabModel tab, bool isNewTab = false)
        {
            if (CheckWatchlistEmpty())
                return false;
            SDO sdoreq = new SDO();
            sdoreq.Topic = SdoTopic.FIELD_CMD_WATCHLISTS;
            sdoreq.SetAtGrow(SdoField.FIELD_REQUEST_ID, 0, 1);
            sdoreq.SetAtGrow(SdoField.FIELD_GENERIC_VALUE_1, 0, WatchlistRequest.SAVEONLINE);
            sdoreq.SetAtGrow(SdoField.FIELD_CMD_WATCHLIST_CODE, 0, tab.Code);
            sdoreq.SetAtGrow(SdoField.FIELD_CMD_WORKING_WATCHLIST_DESC, 0, tab.Description == null ? "" : tab.Description);
            sdoreq.SetAtGrow(SdoField.FIELD_CMD_WATCHLIST_LOCAL, 0, false);
            sdoreq.SetAtGrow(SdoField.FIELD_CMD_FLAG, 0, isNewTab);
            RequestDataSdo(sdoreq, false);
            return true;
        }

        private void OnSaveAs(object o)
        {
            SaveTabAs(WatchlistTabs.SelectedTab);
        }

        private void OnExport(object o)
        {
            SaveTabAs(WatchlistTabs.SelectedTab, true);
        }

        /// <summary>
        /// Returns false for a null tab, an empty watchlist or a cancelled dialog; otherwise it
        /// returns the bool the host wrote into FIELD_STATUS_VALUE of the same SDO.
        /// </summary>
        private bool SaveTabAs(WatchlistTabModel tab, bool isExport = false, bool isNewTab = false)
        {
            if (tab == null)
                return false;
            SDO sdoreq = new SDO();
            bool quit = false;

            if (CheckWatchlistEmpty())
                return quit;
            // The first character of the code is dropped here and "=" is put back when sending, so
            // "=ABC" is offered as "ABC" and saved as "=ABC", while "/SYS" would be saved as
            // "=SYS". A blank tab starts with an empty code and description.
            string wlCode = (tab.IsBlank()) ? "" : tab.Code.Substring(1);
            string wlWlDesc = (tab.IsBlank()) ? "" : tab.Description;
            if (isExport)
            {
                // Export sends the current code and description, marked local, without showing the
                // Save As dialog; the isNewTab flag is not sent on this path.
                sdoreq.Topic = SdoTopic.FIELD_CMD_WATCHLISTS;
                sdoreq.SetAtGrow(SdoField.FIELD_GENERIC_VALUE_1, 0, WatchlistRequest.WLEXPORT);
                sdoreq.SetAtGrow(SdoField.FIELD_REQUEST_ID, 0, 1);
                sdoreq.SetAtGrow(SdoField.FIELD_CMD_WATCHLIST_CODE, 0, "=" + wlCode);
                sdoreq.SetAtGrow(SdoField.FIELD_CMD_WORKING_WATCHLIST_DESC, 0, wlWlDesc);
                sdoreq.SetAtGrow(SdoField.FIELD_CMD_WATCHLIST_LOCAL, 0, true);
                RequestDataSdo(sdoreq, false);
                sdoreq.GetAt(SdoField.FIELD_STATUS_VALUE, 0, out quit);
            }
            else
            {
                // The dialog receives the stripped code and may return a different code and
                // description, which replace the ones sent below.
                SaveAsReturn? res = RequestSaveAs(wlCode, wlWlDesc, false);
                if (!res.HasValue)
                    return false;
                SaveAsReturn newData = res.Value;
                wlCode = newData.wlCode;
                wlWlDesc = newData.wlDescription;

                sdoreq.Topic = SdoTopic.FIELD_CMD_WATCHLISTS;
                sdoreq.SetAtGrow(SdoField.FIELD_CMD_TAB_INDEX, 0, WatchlistTabs.IndexOf(tab));
                sdoreq.SetAtGrow(SdoField.FIELD_GENERIC_VALUE_1, 0, WatchlistRequest.SAVEONLINE);
                sdoreq.SetAtGrow(SdoField.FIELD_REQUEST_ID, 0, 1);
                sdoreq.SetAtGrow(SdoField.FIELD_CMD_WATCHLIST_CODE, 0, "=" + wlCode);
                sdoreq.SetAtGrow(SdoField.FIELD_CMD_WORKING_WATCHLIST_DESC, 0, wlWlDesc);
                sdoreq.SetAtGrow(SdoField.FIELD_CMD_WATCHLIST_LOCAL, 0, true);
                sdoreq.SetAtGrow(SdoField.FIELD_CMD_FLAG, 0, isNewTab);
                RequestDataSdo(sdoreq, false);
                sdoreq.GetAt(SdoField.FIELD_STATUS_VALUE, 0, out quit);
            }
            return quit;
        }

        /// <summary>
        /// Sends LOADALL; no reply is read here.
        /// </summary>
        private void OnLoadAll(object o)
        {
            SDO sdoreq = new SDO();
            sdoreq.Topic = SdoTopic.FIELD_CMD_WATCHLISTS;
            sdoreq.SetAtGrow(SdoField.FIELD_GENERIC_VALUE_1, 0, WatchlistRequest.LOADALL);
            sdoreq.SetAtGrow(SdoField.FIELD_REQUEST_ID, 0, 1);
            RequestDataSdo(sdoreq, false);
        }

        /// <summary>
        /// Sends LOADFILE; as with LOADALL, no reply is read here.
        /// </summary>
        private void OnLoadFile(object o)
        {
            SDO sdoreq = new SDO();
            sdoreq.Topic = SdoTopic.FIELD_CMD_WATCHLISTS;
            sdoreq.SetAtGrow(SdoField.FIELD_GENERIC_VALUE_1, 0, WatchlistRequest.LOADFILE);
            sdoreq.SetAtGrow(SdoField.FIELD_REQUEST_ID, 0, 1);
            RequestDataSdo(sdoreq, false);
        }

        /// <summary>
        /// Removes every tab except the given one, with no save prompt; a parameter that is not in
        /// the collection gives index -1, and nothing is removed.
        /// </summary>
        private void OnCloseOtherTabs(object o)
        {
            int nTabIndex = WatchlistTabs.IndexOf(o as WatchlistTabModel);
            if (nTabIndex >= 0)
                WatchlistTabs.DeleteAllOthers(nTabIndex);
        }
        #endregion

        #region Interface implementations
        /// <summary>
        /// C# raises this synchronously for each outgoing request. Callers that read results from
        /// the SDO afterwards rely on handlers having written them into that same object.
        /// </summary>
        public event RequestDataSdoHandler RequestDataSdo;

        #region Component API

        /// <summary>
        /// Each stored value is applied only when GetAt reports that it read the field. Setting
        /// LiveSortEnabled here also sends a LIVESORT request.
        /// </summary>
        [ZalnoroComponent(ZalnoroComponentMethod.OnLoadFormat)]
        public bool OnLoadFormat(SDO sdo)
        {
            bool bLiveSortOn = false;
            bool bMinView = false;

            if (sdo.GetAt(SdoField.FIELD_USE_LIVESORT, 0, out bLiveSortOn))
                LiveSortEnabled = bLiveSortOn;

            if (sdo.GetAt(SdoField.FIELD_WL_MINIMIZED_VIEW, 0, out bMinView))
                MinimizedView = bMinView;

            return true;
        }

        /// <summary>
        /// Writes the two view flags that OnLoadFormat reads back.
        /// </summary>
        [ZalnoroComponent(ZalnoroComponentMethod.OnSaveFormat)]
        public bool OnSaveFormat(SDO sdo)
        {
            sdo.SetAtGrow(SdoField.FIELD_USE_LIVESORT, 0, LiveSortEnabled);
            sdo.SetAtGrow(SdoField.FIELD_WL_MINIMIZED_VIEW, 0, MinimizedView);
            return true;
        }

        /// <summary>
        /// Dispatches on the WatchlistRequest action in FIELD_GENERIC_VALUE_1. Unknown actions fall
        /// through, and every path except a null SDO returns true.
        /// </summary>
        [ZalnoroComponent(ZalnoroComponentMethod.OnData)]
        public bool OnData(SDO sdo, int? nRequestID)
        {
            if (sdo == null)
                return false;
            sdo.GetAt(SdoField.FIELD_GENERIC_VALUE_1, 0, out int actionInt);
            WatchlistRequest action = (WatchlistRequest)actionInt;
            if (action == WatchlistRequest.TABUPDATE)
            {
                int tabIndex = -1;
                sdo.GetAt(SdoField.FIELD_CMD_TAB_INDEX, 0, out tabIndex);
                sdo.GetAt(SdoField.FIELD_CODE, 0, out string wlCode);
                sdo.GetAt(SdoField.FIELD_CMD_WORKING_WATCHLIST_DESC, 0, out string wlDesc);
                // Only a non-negative index updates a tab.
                if (tabIndex >= 0)
                    WatchlistTabs.Update(tabIndex, wlCode, wlDesc);
            }
            else if (action == WatchlistRequest.TABUPDATEGRIDSORTING)
            {
                int tabIndex = -1;
                sdo.GetAt(SdoField.FIELD_CMD_TAB_INDEX, 0, out tabIndex);
                int sortColumn = SdoHelper.Query<int>(sdo, SdoField.FIELD_CMD_WL_SORT_TYPE, 0, 65535);
                int direction = SdoHelper.Query<int>(sdo, SdoField.FIELD_CMD_WL_SORT_DIRECTION, 0, 0);
                WatchlistTabs.UpdateGridSorting(tabIndex, sortColumn, direction);
            }
            else if (action == WatchlistRequest.TABNEW)
            {
                WatchlistTabs.NewTab();
            }
            else if (action == WatchlistRequest.TABSETCURSEL)
            {
                int tabIndex = -1;
                sdo.GetAt(SdoField.FIELD_CMD_TAB_INDEX, 0, out tabIndex);
                WatchlistTabs.SetCurSel(tabIndex);
            }
            else if (action == WatchlistRequest.TABCLEAR)
            {
                int tabIndex = -1;
                sdo.GetAt(SdoField.FIELD_CMD_TAB_INDEX, 0, out tabIndex);
                // A negative index means the selected tab.
                if (tabIndex < 0)
                    tabIndex = WatchlistTabs.IndexOf(WatchlistTabs.SelectedTab);
                WatchlistTabs.ClearTab(tabIndex);
            }
            else if (action == WatchlistRequest.TABDELETE)
            {
                sdo.GetAt(SdoField.FIELD_CMD_WATCHLIST_CODE, 0, out string tabCode);
                // Tab codes are compared with an "=" prefix added to the code that arrives.
                tabCode = "=" + tabCode;
                // The index advances only when nothing is removed, so adjacent matches are all
                // caught; for codes A, X, X, B with X deleted, i stays at 1 twice and the result
                // is A, B.
                for (int i = 0; i < WatchlistTabs.Count;)
                {
                    if (string.Compare(WatchlistTabs[i].Code, tabCode) == 0)
                        WatchlistTabs.RemoveAt(i);
                    else
                        ++i;
                }
                // A fresh tab is added when every tab was removed, so the strip never ends empty
                // after a delete.
                if (WatchlistTabs.Count == 0)
                    WatchlistTabs.NewTab();
            }
            else if (action == WatchlistRequest.TABLOAD)
            {
                // While IsLoading is set, OnTabChanged does not send a TABCHANGE for selection
                // changes made during the load.
                IsLoading = true;
                WatchlistTabs.Load(sdo);
                IsLoading = false;
            }
            else if (action == WatchlistRequest.TABGETCURSEL)
            {
                // Replies by writing the selected tab's index into the incoming SDO for the sender
                // to read.
                sdo.SetAtGrow(SdoField.FIELD_CMD_TAB_INDEX, 0, WatchlistTabs.IndexOf(WatchlistTabs.SelectedTab));
                return true;
            }
            else if (action == WatchlistRequest.TABGETINFO)
            {
                WatchlistTabs.GetTabInfo(sdo);
            }
            else if (action == WatchlistRequest.TABSAVE)
            {
                // Same routing as OnSave, triggered by the host rather than by a command.
                WatchlistTabModel tab = WatchlistTabs.SelectedTab;
                if (tab != null)
                {
                    if (tab.IsBlank() || tab.IsSystemWl())
                    {
                        SaveTabAs(tab);
                    }
                    else
                    {
                        SaveTab(tab);
                    }
                }
            }
            else if (action == WatchlistRequest.TABSAVEAS)
            {
                SaveTabAs(WatchlistTabs.SelectedTab);
            }
            else if (action == WatchlistRequest.TABGETSELECTEDITEM)
            {
                WatchlistTabs.GetSelectedItem(sdo);
            }
            else if (action == WatchlistRequest.AUTOSAVE)
            {
                // The property acts only when the state changes, and then reports it back to the
                // host as an AUTOSAVE request.
                sdo.GetAt(SdoField.FIELD_CMD_AUTOSAVE, 0, out bool isAutoSaving);
                AutoSaveEnabled = isAutoSaving;
            }
            else if (action == WatchlistRequest.LOAD)
            {
                // If the save prompt blocks, for example because the dialog was cancelled, the
                // load is dropped but true is still returned. Otherwise the same SDO is sent back
                // to the host with request id 1.
                if (!SaveOnModify(WatchlistTabs.SelectedTab))
                    return true;
                sdo.SetAtGrow(SdoField.FIELD_REQUEST_ID, 0, 1);
                RequestDataSdo(sdo, false);
            }
            else if (action == WatchlistRequest.WLHISTORY)
            {
                // Rebuilds the history menu from at most the first 10 rows; with 15 codes,
                // Math.Min gives 10 and rows 10 to 14 are ignored.
                LoadMenuItems.Clear();
                for (int i = 0; i < Math.Min(10, sdo.GetRowCount(SdoField.FIELD_CMD_WATCHLIST_CODE)); i++)
                {
                    sdo.GetAt(SdoField.FIELD_CMD_WATCHLIST_CODE, i, out string wlcode);
                    sdo.GetAt(SdoField.FIELD_CMD_WORKING_WATCHLIST_DESC, i, out string description);
                    WLTYPE wlType;
                    // The first character of each code picks the menu type: '=' or '$' gives
                    // online and '/' gives system. Any other prefix throws NotSupportedException
                    // midway and leaves the items added so far.
                    if (wlcode[0] == '=' || wlcode[0] == '$')
                        wlType = WLTYPE.ONLINE;
                    else if (wlcode[0] == '/')
                        wlType = WLTYPE.SYSTEM;
                    else
                        throw new NotSupportedException();
                    // The first delegate runs the save prompt, then renames the selected tab to
                    // this entry, resets its grid sorting and sends TABCHANGE with its index; the
                    // second sends DELETEWL for the entry. Each iteration declares its own wlcode
                    // and description, so every pair of delegates keeps its own entry.
                    LoadMenuItems.newItem(wlType, wlcode, description, delegate (object o)
                    {
                        if (!SaveOnModify(WatchlistTabs.SelectedTab))
                            return;
                        WatchlistTabs.Update(WatchlistTabs.IndexOf(WatchlistTabs.SelectedTab), wlcode, description);
                        WatchlistTabs.UpdateGridSorting(WatchlistTabs.IndexOf(WatchlistTabs.SelectedTab), 65535, (int)ListSortDirection.Ascending);
                        SDO sdo2 = new SDO();
                        sdo2.Topic = SdoTopic.FIELD_CMD_WATCHLISTS;
                        sdo2.SetAtGrow(SdoField.FIELD_GENERIC_VALUE_1, 0, WatchlistRequest.TABCHANGE);
                        sdo2.SetAtGrow(SdoField.FIELD_REQUEST_ID, 0, 1);
                        sdo2.SetAtGrow(SdoField.FIELD_CMD_TAB_INDEX, 0, WatchlistTabs.IndexOf(WatchlistTabs.SelectedTab));
                        RequestDataSdo(sdo2, false);
                    }, delegate (object o)
                    {
                        SDO sdo3 = new SDO();
                        sdo3.Topic = SdoTopic.FIELD_CMD_WATCHLISTS;
                        sdo3.SetAtGrow(SdoField.FIELD_GENERIC_VALUE_1, 0, WatchlistRequest.DELETEWL);
                        sdo3.SetAtGrow(SdoField.FIELD_REQUEST_ID, 0, 1);
                        sdo3.SetAtGrow(SdoField.FIELD_CMD_WATCHLIST_CODE, 0, wlcode);
                        sdo3.SetAtGrow(SdoField.FIELD_CMD_WORKING_WATCHLIST_DESC, 0, description);
                        RequestDataSdo(sdo3, false);
                    });
                }
            }
            return true;
        }
        #endregion
        #endregion
        #region IDispose
        /// <summary>
        /// Dispose of implementor
        /// </summary>
        protected override void OnDispose()
        {
            // Stops the timer so no auto-save tick runs after disposal.
            AutoSaveTimer.Stop();
            base.OnDispose();
        }
        #endregion

        /// <summary>
        /// Handles a collection view's CurrentChanging, where CurrentItem is still the tab being
        /// left, and puts that tab through the save prompt. A false result cancels the switch and
        /// sets TabChangeCancelling. When IsNewOrCloseTab is set, the prompt is skipped because the
        /// new-tab or close path already handled it, and the flag is cleared in either case.
        /// </summary>
        public void OnTabChanging(object sender, CurrentChangingEventArgs e)
        {

            if (e.IsCancelable && WatchlistTabs.SelectedTab != null)
            {
                TabChangeCancelling = false;
                WatchlistTabModel tab = ((ICollectionView)sender).CurrentItem as WatchlistTabModel;
                if (!IsNewOrCloseTab)
                {
                    if (!SaveOnModify(tab))
                    {
                        TabChangeCancelling = true; 
                        e.Cancel = true;
                    }
                }

                IsNewOrCloseTab = false;
            }
        }

        /// <summary>
        /// Does nothing when isNewTab is false; otherwise it marks the coming selection change as
        /// new-tab driven, then adds the tab.
        /// </summary>
        private void OpenNewTab(bool isNewTab)
        {
            if (isNewTab)
            {
                IsNewOrCloseTab = true;
                WatchlistTabs.NewTab();
            }
        }

        /// <summary>
        /// Returns true when the caller may go ahead and false to stop it. Status values other than
        /// 1 and 2 need no save. When isNewTab is true, the new tab is opened here on the paths
        /// that do not save, and sent as a flag with the save otherwise.
        /// </summary>
        private bool SaveOnModify(WatchlistTabModel tab, bool isNewTab = false)
        {
            // A null tab has nothing to save, so the action proceeds.
            if (tab == null)
            {
                OpenNewTab(isNewTab);
                return true;
            }
            SDO sdoreq = new SDO();
            sdoreq.Topic = SdoTopic.FIELD_CMD_WATCHLISTS;
            sdoreq.SetAtGrow(SdoField.FIELD_GENERIC_VALUE_1, 0, WatchlistRequest.WATCHLISTSTATE);
            sdoreq.SetAtGrow(SdoField.FIELD_REQUEST_ID, 0, 1);
            RequestDataSdo(sdoreq, false);
            sdoreq.GetAt(SdoField.FIELD_STATUS_VALUE, 0, out int emptyOrSave);

            // Exit if not empty or unsaved
            if (emptyOrSave != 1 && emptyOrSave != 2)
            {
                OpenNewTab(isNewTab);
                return true;
            }

            bool quit = false;

            // For a blank tab, status 2 skips any prompt, while status 1 shows the prompt; there,
            // both SAVE and SAVEAS go to SaveTabAs, since the tab has no code of its own.
            if (tab.IsBlank())
            {
                if (emptyOrSave != 2)
                {
                    // Remembers whether the timer was running, so it is restarted after the dialog
                    // only in that case, whatever the user chose.
                    bool m = AutoSaveTimer.IsEnabled;
                    if (AutoSaveTimer.IsEnabled)
                        AutoSaveTimer.Stop();
                    WatchlistSaveModifiedDialog.SaveModifyResult result = RequestSaveOnModify(tab);
                    if (result == WatchlistSaveModifiedDialog.SaveModifyResult.SAVE || result == WatchlistSaveModifiedDialog.SaveModifyResult.SAVEAS)
                    {
                        quit = SaveTabAs(tab, false, isNewTab);
                    }
                    else if (result == WatchlistSaveModifiedDialog.SaveModifyResult.DONTSAVE)
                    {
                        OpenNewTab(isNewTab);
                        quit = true;
                    }
                    if (m)
                        AutoSaveTimer.Start();
                }
                else
                {
                    OpenNewTab(isNewTab);
                    return true;
                }
            }
            else if (AutoSaveTimer.IsEnabled)
            {
                // With auto-save on, a named tab is saved without asking; the result is false only
                // when the host reports an empty watchlist.
                quit = SaveTab(tab, isNewTab);
            }
            else
            {
                // Cancelling the dialog, or any result other than the three handled, leaves quit
                // false and blocks the caller.
                WatchlistSaveModifiedDialog.SaveModifyResult result = RequestSaveOnModify(tab);
                if (result == WatchlistSaveModifiedDialog.SaveModifyResult.SAVE)
                {
                    quit = SaveTab(tab, isNewTab);
                }
                else if (result == WatchlistSaveModifiedDialog.SaveModifyResult.SAVEAS)
                {
                    quit = SaveTabAs(tab, false, isNewTab);
                }
                else if (result == WatchlistSaveModifiedDialog.SaveModifyResult.DONTSAVE)
                {
                    OpenNewTab(isNewTab);
                    quit = true;
                }
            }
            return quit;
        }

        /// <summary>
        /// Reports the newly selected tab's index to the host as TABCHANGE, except after a
        /// cancelled switch or during a TABLOAD. The routed event is marked handled so it does not
        /// bubble further.
        /// </summary>
        public void OnTabChanged(object sender, SelectionChangedEventArgs e)
        {
            if (!TabChangeCancelling && !IsLoading)
            {
                SDO sdo2 = new SDO();
                sdo2.Topic = SdoTopic.FIELD_CMD_WATCHLISTS;
                sdo2.SetAtGrow(SdoField.FIELD_GENERIC_VALUE_1, 0, WatchlistRequest.TABCHANGE);
                sdo2.SetAtGrow(SdoField.FIELD_REQUEST_ID, 0, 1);
                sdo2.SetAtGrow(SdoField.FIELD_CMD_TAB_INDEX, 0, WatchlistTabs.IndexOf(WatchlistTabs.SelectedTab));
                RequestDataSdo(sdo2, false);
            }
            e.Handled = true;
        }

        /// <summary>
        /// Asks the host for the recent-watchlist list; OnData's WLHISTORY branch builds
        /// LoadMenuItems from a message carrying that action.
        /// </summary>
        public void RequestWatchlistHistory()
        {
            SDO sdo = new SDO();
            sdo.Topic = SdoTopic.FIELD_CMD_WATCHLISTS;
            sdo.SetAtGrow(SdoField.FIELD_GENERIC_VALUE_1, 0, WatchlistRequest.WLHISTORY);
            sdo.SetAtGrow(SdoField.FIELD_REQUEST_ID, 0, 1);
            RequestDataSdo(sdo, false);
        }

        public string wlcode { get; set; }

        /// <summary>
        /// Raises a notification only when the value actually changes.
        /// </summary>
        public bool QuoteMode
        {
            get
            {
                return this.quoteMode;
            }
            set
            {
                if (this.quoteMode != value)
                {
                    this.quoteMode = value;
                    base.RaisePropertyChanged("QuoteMode");
                }
            }
        }

        /// <summary>
        /// Same change check as QuoteMode.
        /// </summary>
        public bool WatchlistMode
        {
            get
            {
                return this.watchlistMode;
            }
            set
            {
                if (this.watchlistMode != value)
                {
                    this.watchlistMode = value;
                    base.RaisePropertyChanged("WatchlistMode");
                }
            }
        }

        /// <summary>
        /// A forced close skips the save prompt; otherwise a blocked prompt returns false and the
        /// component stays open. The timer is stopped before true is returned.
        /// </summary>
        [ZalnoroComponent(ZalnoroComponentMethod.OnClose)]
        public bool OnClose(bool bForced)
        {
            if (!bForced && !SaveOnModify(WatchlistTabs.SelectedTab))
                return false;
            AutoSaveTimer.Stop();
            return true;
        }
    }
}
