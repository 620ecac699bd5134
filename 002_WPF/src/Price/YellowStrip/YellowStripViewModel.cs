/*
 * View model for the strip. It owns the YellowStripData, takes SDO messages through OnData, and
 * derives the strip state and display flags from them. Quote responses for the selected row are
 * reflected into the data and compared with the previous bid and ask. This sets the movement flags
 * and the Yellow, Choice, Backwardation or FirmQuote state. Notify messages select the row, change
 * display modes, set suspension text and load market maker strings, and a status message overrides
 * the price-based states.
 */
using System;
using ZALNORO.Client.Core.Cmd.Managed;
using ZALNORO.Client.Core.Cmd.Managed.FieldsAndTopics;
using WPF.Common;
using Fields = ZALNORO.Client.Core.Cmd.Managed.FieldsAndTopics.SdoField;
using Topics = ZALNORO.Client.Core.Cmd.Managed.FieldsAndTopics.SdoTopic;
using EXTRA_FIELD_ID = ZALNORO.Client.Core.Cmd.Managed.FieldsAndTopics.SdoField;

namespace WPF.Price.YellowStrip
{
    public class YellowStripViewModel : ViewModelBase
    {
        #region Backing Fields

        /// <summary>
        /// Holds a States value as an int for binding, and it starts as Yellow.
        /// </summary>
        int _YellowStripState = (int)States.Yellow;
        bool _CompactVolume = false;
        bool _EmphasizeYellowStrip = false;
        bool _ShowYellowStrip = false;
        bool _IsSuspended = false;
        bool _FirmQuoteMode = false;
        #endregion

        #region Properties

        public int YellowStripState
        {
            get { return _YellowStripState; }
            set { SetField(ref _YellowStripState, value, "YellowStripState"); }
        }

        public YellowStripData Data { get; }
        

        public bool VerticalMode

        { get { return _VerticalMode; } set { SetField(ref _VerticalMode, value, "VerticalMode"); } }
        bool _VerticalMode = true;

        public bool CompactVolume
        {
            get { return _CompactVolume; }
            // RegularViewVolume follows as the inverse only when CompactVolume actually changes;
            // the view's size logic sets this property.
            set { if (SetField(ref _CompactVolume, value, "CompactVolume")) { RegularViewVolume = !_CompactVolume; } }
        }

        public bool RegularViewVolume
        {
            get { return _RegularViewVolume; }
            set
            {
                SetField(ref _RegularViewVolume, value, "RegularViewVolume");
            }
        }
        bool _RegularViewVolume = true;

        public bool EmphasizeYellowStrip
        {
            get { return _EmphasizeYellowStrip; }
            // Emphasis swaps PriceDash between the two dash characters, again only on a real
            // change.
            set { if (SetField(ref _EmphasizeYellowStrip, value, "EmphasizeYellowStrip")) { PriceDash = value ? "‒" : "-"; } }
        }

        public bool ShowYellowStrip
        {
            get { return _ShowYellowStrip; }
            set { SetField(ref _ShowYellowStrip, value, "ShowYellowStrip"); }
        }

        /// <summary>
        /// Standard numeric format strings: 1234.56789 renders as 1,234.5679 with at most four
        /// decimals, and VolumeFormat renders 1500 as 1,500.
        /// </summary>
        public string PriceFormat { get; } = "#,0.####";
        public string VolumeFormat { get; } = "#,0";

        public string PriceDash
        {
            get { return _PriceDash; }
            set { SetField(ref _PriceDash, value, "PriceDash"); }
        }
        string _PriceDash = "-";

        #endregion 

        #region Fields
        private enum States
        {
            Yellow = 0,
            Choice = 1,
            Backwardation = 2,
            FirmQuote = 3
        }
        string _SuspendOrClosedStatusText = "";
        string _SuspendDate = "";
        #endregion

        #region Constructors

        public YellowStripViewModel()
        {
            Data = new YellowStripData();
            
        }

        #endregion Constructors
        #region Methods
        /// <summary>
        /// While a status message is set, prices do not decide the state, and only firm quote mode
        /// chooses between FirmQuote and Yellow. Movement flags change only on a strict rise or
        /// fall, so an unchanged price keeps the last direction.
        /// </summary>
        void UpdatePriceTextAndBackgroundColours(Double LastBidPrice, Double LastAskPrice)
        {
            if (!String.IsNullOrEmpty(Data.StatusMessage))
            {
                SetYellowStripStateBasedOnFirmQuote();
                return;
            }

            bool AskIsBetterThanBid = (0 != ((Int64)Data.RepFlag & (Int64)RepFlag.ASKISBETTERTHANBID));            

            // Set Prices Moved Up/Down
            if (LastBidPrice < Data.BidPrice)
                Data.BidPriceMovedUp = true;
            else if (Data.BidPrice < LastBidPrice) Data.BidPriceMovedUp = false;

            if (LastAskPrice < Data.AskPrice)
                Data.AskPriceMovedUp = true;
            else if (Data.AskPrice < LastAskPrice) Data.AskPriceMovedUp = false;

            // Equal prices give Choice, including when both are zero. Otherwise the RepFlag bit
            // sets which way is normal. With the bit clear, a bid of 10.5 above an ask of 10.4 is
            // Backwardation, while a bid of 10.4 below an ask of 10.5 falls through to Yellow or
            // FirmQuote. With the bit set, the comparison is reversed.
            if (Data.AskPrice == Data.BidPrice)
                YellowStripState = (int)States.Choice;
            else if ((AskIsBetterThanBid && Data.BidPrice < Data.AskPrice) ||
                (!AskIsBetterThanBid && Data.BidPrice > Data.AskPrice))
                YellowStripState = (int)States.Backwardation;
            else
                SetYellowStripStateBasedOnFirmQuote();
        }

        private void SetYellowStripStateBasedOnFirmQuote()
        {
            YellowStripState = _FirmQuoteMode ? (int)States.FirmQuote : (int)States.Yellow;
        }


        /// <summary>
        /// Returns true only for notify messages; quote responses are processed but still return
        /// false, as do all other topics.
        /// </summary>
        [ZalnoroComponent(ZalnoroComponentMethod.OnData)]
        public bool OnData(SDO sdo, int? nRequestID = null)
        {
            if ((Topics)sdo.Topic == Topics.TOPIC_QUOTE_RESPONSE)
            {
                for (int i = 0; i < sdo.GetRowCount((SdoField)Fields.field_ROW); i++)
                {
                    // Every row matching QuoteRowID is applied. The previous bid and ask are read
                    // before ReflectTo overwrites them, because the comparison needs both the old
                    // and the new values.
                    if (SdoHelper.Query<int>(sdo, (SdoField)Fields.field_ROW, i, -1) == Data.QuoteRowID)
                    {
                        var LBP = Data.BidPrice;
                        var LAP = Data.AskPrice;

                        sdo.ReflectTo(Data, i);

                        UpdatePriceTextAndBackgroundColours(LBP, LAP);
                    }
                }
            }

            if ((Topics)sdo.Topic == Topics.TOPIC_NOTIFY)
            {
                string notifyMessage = SdoHelper.Query<string>(sdo, (SdoField)Fields.field_NOTIFY_TEXT, 0, "");
                // Each notification text selects one handler; unknown texts are ignored but still
                // return true.
                if (notifyMessage == "QuoteRowID")
                    Data.QuoteRowID = SdoHelper.Query<int>(sdo, (SdoField)Fields.field_ROW, 0, -1);
                else if (notifyMessage == "SetDepthMode")
                {
                    // react to market maker status change
                    EmphasizeYellowStrip = SdoHelper.Query<bool>(sdo, (SdoField)EXTRA_FIELD_ID.efidNotifyEnlargeYellowStrip, 0, EmphasizeYellowStrip);
                    // Each read falls back to the current value, so a field missing from the
                    // message leaves that setting as it is.
                    ShowYellowStrip = SdoHelper.Query<bool>(sdo, (SdoField)EXTRA_FIELD_ID.efidNotifyShowYellowStrip, 0, ShowYellowStrip);
                    Data.ShowDataSources = SdoHelper.Query<bool>(sdo, (SdoField)EXTRA_FIELD_ID.efidNotifySupplyDataSource, 0, Data.ShowDataSources);
                    Data.ShowVolume = SdoHelper.Query<bool>(sdo, (SdoField)EXTRA_FIELD_ID.efidNotifyShowVolume, 0, Data.ShowVolume);
                    // Both lists are rebuilt because ShowDataSources may have changed, and it
                    // decides whether data sources are listed.
                    UpdateMarketMakerList(Data.AskMktMakers);
                    UpdateMarketMakerList(Data.BidMktMakers);

                    // Firm quote mode changes only when the message carries the phone system
                    // field. A Yellow state then switches to FirmQuote at once, while other states
                    // wait for the next price update.
                    if (sdo.GetRowCount((SdoField)EXTRA_FIELD_ID.efidPhoneSystemEnabled) > 0)
                    {
                        _FirmQuoteMode = SdoHelper.Query<bool>(sdo, (SdoField)EXTRA_FIELD_ID.efidPhoneSystemEnabled, 0, false);
                    }

                    if (_FirmQuoteMode && (YellowStripState == (int)States.Yellow))
                    {
                        YellowStripState = (int)States.FirmQuote;
                    }
                }
                else if (notifyMessage == "SetSuspendOrClosedStatus")
                {
                    // The status text and the suspension flag are stored here and combined with
                    // any stored date by SetStatusMessage.
                    _SuspendOrClosedStatusText = SdoHelper.Query<string>(sdo, (SdoField)Fields.field_SECSTA, 0, "");
                    _IsSuspended = SdoHelper.Query<bool>(sdo, (SdoField)Fields.field_SUSPEND_STATUS, 0, false);
                    SetStatusMessage();
                }
                else if (notifyMessage == "SetSuspendDate")
                {
                    _SuspendDate = SdoHelper.Query<string>(sdo, (SdoField)Fields.field_SUSPENDED_DATE, 0, "");
                    SetStatusMessage();
                }
                else if (notifyMessage == "SetMarketMakerNames")
                {
                    // The ask and bid sides read separate field pairs into their own holders.
                    PrepareMarketMakerData(ref sdo, (ushort)Fields.field_MARKETMAKERDATASOURCES, (ushort)Fields.field_MARKETMAKERNAMES, Data.AskMktMakers);
                    PrepareMarketMakerData(ref sdo, (ushort)Fields.field_MARKETMAKERDATASOURCES_BID, (ushort)Fields.field_MARKETMAKERNAMES_BID, Data.BidMktMakers);
                }
                else if (notifyMessage == "SetEnlargeYellowStrip")
                {
                    EmphasizeYellowStrip = SdoHelper.Query<bool>(sdo, (SdoField)EXTRA_FIELD_ID.efidNotifyEnlargeYellowStrip, 0, EmphasizeYellowStrip);
                }
                else if (notifyMessage == "SetMarketMakerViewHiliteBroker")
                {
                    Data.MyBrokerName = SdoHelper.Query<string>(sdo, (SdoField)Fields.field_BROKER_NAME, 0, "");
                }

                return true;
            }

            return false;
        }

        /// <summary>
        /// Uses |= rather than || so both setters run even when the first one reports a change. A
        /// field with no rows leaves its string untouched, and the list is rebuilt and announced
        /// only if at least one string changed.
        /// </summary>
        void PrepareMarketMakerData(ref SDO sdo, ushort DSField, ushort MKField, YellowStripData.MarketMakers MktMaker)
        {

            bool Changed = sdo.GetRowCount((SdoField)DSField) > 0 ? MktMaker.SetTopDS(SdoHelper.Query<string>(sdo, (SdoField)DSField, 0, "")) : false;
            
            Changed |= sdo.GetRowCount((SdoField)MKField) > 0 ? MktMaker.SetBrokerNames(SdoHelper.Query<string>(sdo, (SdoField)MKField, 0, "")) : false;

            if (!Changed) return;

            UpdateMarketMakerList(MktMaker);
        }

        /// <summary>
        /// Raises the side's list name and its tooltip name, for example BidMarketMakers and
        /// BidMarketMakersToolTip, which match the read-only properties on the data object.
        /// </summary>
        void UpdateMarketMakerList(YellowStripData.MarketMakers MktMaker)
        {
            MktMaker.CreateMarketMakerList(Data.ShowDataSources);
            Data.RaisePropertyChange(MktMaker.PropertyName);
            Data.RaisePropertyChange(MktMaker.PropertyName + "ToolTip");
        }

        /// <summary>
        /// With status text S, suspended, a stored date D and a LastPrice of 12.5, the message
        /// becomes "S on D at 12.5"; without suspension it is just S. A non-empty message resets
        /// the state to Yellow, while an empty one clears the message and leaves the state alone.
        /// </summary>
        private void SetStatusMessage()
        {
            Data.StatusMessage = _SuspendOrClosedStatusText;
            if (!string.IsNullOrEmpty(Data.StatusMessage))
            {
                YellowStripState = (int)States.Yellow;
                if (_IsSuspended)
                {
                    if (!string.IsNullOrEmpty(_SuspendDate))
                    {
                        Data.StatusMessage += $" on {_SuspendDate}";
                    }
                    if (Data.LastPrice > 0.0)
                    {
                        Data.StatusMessage += $" at {Data.LastPrice.ToString()}";
                    }
                }
            }
        }

        /// <summary>
        /// Firm quote mode and the display flags survive a clear; only the state, the quote data
        /// and the suspension details are reset.
        /// </summary>
        [ZalnoroComponent(ZalnoroComponentMethod.OnClear)]
        public bool OnClear()
        {
            YellowStripState = (int)States.Yellow;
            Data.Clear();
            _SuspendOrClosedStatusText = "";
            _SuspendDate = "";
            _IsSuspended = false;
            return true;
        }

        #endregion methods
    }
}
