/*
 * Holds the quote values shown in the yellow strip and raises change notifications for them
 * through SetField. Properties tagged with SDOField receive values when the view model reflects a
 * matching quote row into this object, and the view model sets the remaining ones directly. For
 * each side, bid and ask, a holder keeps comma-separated data source and broker name strings.
 * These are merged into a list without duplicates, and the list and tooltip properties read their
 * values from those holders.
 */
using ZALNORO.Client.Core.Cmd.Managed;
using ZALNORO.Client.Core.Cmd.Managed.FieldsAndTopics;
using System;
using System.Collections.Generic;
using System.Linq;
using WPF.Common;
using Fields = ZALNORO.Client.Core.Cmd.Managed.FieldsAndTopics.SdoField;

namespace WPF.Price.YellowStrip
{
    public class YellowStripData : ViewModelBase
    {
        /// <summary>
        /// Holder for one side. PropertyName must equal the name of the matching list property on
        /// the outer class, because the view model raises notifications for that name and for the
        /// name plus "ToolTip".
        /// </summary>
        public class MarketMakers : IMarketMakers
        {
            public string PropertyName { get; internal set; }

            public List<string> MarketMakerList { get; internal set; } = new List<string>();
            public MarketMakers(string MMPropertyName)
            {
                PropertyName = MMPropertyName;
            }

            /// <summary>
            /// Empties both source strings and the current list in place; no notification is raised
            /// here.
            /// </summary>
            public void Clear()
            {
                TopDSs = "";
                MMBrokerNames = "";
                MarketMakerList.Clear();
            }

            /// <summary>
            /// Returns whether the value differed, so the caller can skip rebuilding the list when
            /// a notification repeats the same string.
            /// </summary>
            public bool SetTopDS(string DS)
            {
                var MMOld = TopDSs;
                if (MMOld == DS)
                {
                    return false;
                }
                TopDSs = DS;
                return true;
            }

            public string TopDSs { get; set; }

            public bool SetBrokerNames(string BrkNames)
            {
                var BrkOld = MMBrokerNames;
                if (BrkOld == BrkNames)
                    return false;
                MMBrokerNames = BrkNames;
                return true;
            }
            public string MMBrokerNames { get; set; }

            /// <summary>
            /// Splits on commas and appends each non-empty part that is not yet in the target list,
            /// keeping first-seen order: "A,,B,A" adds A and then B. Null or empty input adds
            /// nothing.
            /// </summary>
            void ConvertStringToList(string strToConvert, List<string> NewMarketMaker)
            {
                if (String.IsNullOrEmpty(strToConvert)) return;

                var MyArr = strToConvert.Split(new char[] { ',' });
                foreach (var Bkr in MyArr)
                {
                    if (Bkr.Length > 0 &&
                        !NewMarketMaker.Contains(Bkr))
                        NewMarketMaker.Add(Bkr);
                }
            }

            /// <summary>
            /// Data sources go first when showDS is true, then broker names, and duplicates across
            /// both are dropped. With sources "X,Y" and names "Y,Z" the list is X, Y, Z. A fresh
            /// list replaces the old reference, and callers raise the change notification
            /// afterwards.
            /// </summary>
            public void CreateMarketMakerList(bool showDS)
            {
                var NewMarketMaker = new List<string>();
                if (showDS) ConvertStringToList(TopDSs, NewMarketMaker);
                ConvertStringToList(MMBrokerNames, NewMarketMaker);
                MarketMakerList = NewMarketMaker;
            }

        }


        #region Properties
        
        public MarketMakers BidMktMakers { get; internal set; } = new MarketMakers("BidMarketMakers");
        public MarketMakers AskMktMakers { get; internal set; } = new MarketMakers("AskMarketMakers");

        private Double _LastPrice = 0;
        private Int64 _BidCount = 0;
        private Double _BidVolume = 0;
        /// <summary>
        /// Both moved-up flags start true, and the view model changes them only when a price
        /// actually rises or falls.
        /// </summary>
        private bool _BidPriceMovedUp = true;
        private Double _BidPrice = 0;
        private bool _AskPriceMovedUp = true;
        private Double _AskPrice = 0;
        private Double _AskVolume = 0;
        private Int64 _AskCount = 0;
        private string _StatusMessage = "";
        /// <summary>
        /// -1 means no quote row is selected; the view model compares incoming row numbers against
        /// this value.
        /// </summary>
        private int _QuoteRowID = -1;
        private Int64 _RepFlag = 0;
        private bool _ShowVolume = true;
        private bool _ShowDataSources = true;
        private string _MyBrokerName = "";
        #endregion

        public YellowStripData()
        {
            
        }

        /// <summary>
        /// Resets the quote values and both market maker holders, but leaves the display flags, the
        /// broker name and the moved-up flags as they are.
        /// </summary>
        public void Clear()
        {
            AskMktMakers.Clear();
            BidMktMakers.Clear();
            LastPrice = 0.0;
            BidCount = 0;
            BidVolume = 0.0;
            BidPrice = 0.0;
            AskCount = 0;
            AskVolume = 0.0;
            AskPrice = 0.0;
            StatusMessage = "";
            QuoteRowID = -1;
            RepFlag = 0;
        }
        /// <summary>
        /// Public entry point so the view model can raise notifications for the read-only list and
        /// tooltip properties, which have no setter of their own to do it.
        /// </summary>
        public void RaisePropertyChange(string propertyName)
        {
            RaisePropertyChanged(propertyName);
        }
        public List<string> BidMarketMakers { get { return BidMktMakers.MarketMakerList; } }
        /// <summary>
        /// Computed on each read, so it refreshes only when the property name plus "ToolTip" is
        /// raised.
        /// </summary>
        public string BidMarketMakersToolTip { get { return GetToolTipText(BidMktMakers); } }
        public List<string> AskMarketMakers { get { return AskMktMakers.MarketMakerList; } }
        public string AskMarketMakersToolTip { get { return GetToolTipText(AskMktMakers); } }


        [SDOField((ushort)Fields.field_LASTPRICE)]
        public double LastPrice
        {
            get { return _LastPrice; }
            set
            {
                SetField(ref _LastPrice, value, "LastPrice");
            }
        }

        [SDOField((ushort)Fields.field_BIDCOUNT)]
        public Int64 BidCount
        {
            get
            {
                return _BidCount;
            }
            set { SetField(ref _BidCount, value, "BidCount"); }
        }

        [SDOField((ushort)Fields.field_BIDVOLUME)]
        public Double BidVolume
        {
            get { return _BidVolume; }
            set { SetField(ref _BidVolume, value, "BidVolume"); }
        }

        public bool BidPriceMovedUp
        {
            get { return _BidPriceMovedUp; }
            set { SetField(ref _BidPriceMovedUp, value, "BidPriceMovedUp"); }
        }

        [SDOField((ushort)Fields.field_BIDPRICE)]
        public Double BidPrice
        {
            get { return _BidPrice; }
            set
            {
                SetField(ref _BidPrice, value, "BidPrice");
            }
        }

        public bool AskPriceMovedUp
        {
            get { return _AskPriceMovedUp; }
            set { SetField(ref _AskPriceMovedUp, value, "AskPriceMovedUp"); }
        }

        [SDOField((ushort)Fields.field_ASKPRICE)]
        public Double AskPrice
        {
            get { return _AskPrice; }
            set
            {
                SetField(ref _AskPrice, value, "AskPrice");
            }
        }
        [SDOField((ushort)Fields.field_ASKVOLUME)]
        public Double AskVolume
        {
            get { return _AskVolume; }
            set { SetField(ref _AskVolume, value, "AskVolume"); }
        }
        [SDOField((ushort)Fields.field_ASKCOUNT)]
        public Int64 AskCount
        {
            get { return _AskCount; }
            set { SetField(ref _AskCount, value, "AskCount"); }
        }
        
        public string StatusMessage
        {
            get { return _StatusMessage; }
            set { SetField(ref _StatusMessage, value, "StatusMessage"); }
        }
        public int QuoteRowID
        {
            get { return _QuoteRowID; }
            // Stores the row number without raising a change notification.
            set { if (_QuoteRowID != value) { _QuoteRowID = value; } }
        }

        [SDOField((ushort)Fields.field_REPFLAG)]
        public Int64 RepFlag
        {
            get { return _RepFlag; }
            set { SetField(ref _RepFlag, value, "RepFlag"); }
        }
        public bool ShowVolume
        {
            get { return _ShowVolume; }
            set { SetField(ref _ShowVolume, value, "ShowVolume"); }
        }
        public bool ShowDataSources
        {
            get { return _ShowDataSources; }
            set { SetField(ref _ShowDataSources, value, "ShowDataSources"); }
        }
        
        public string MyBrokerName
        {
            get
            {
                return _MyBrokerName;
            }

            set { SetField(ref _MyBrokerName, value, "MyBrokerName");  }
        }

        #region Methods
        /// <summary>
        /// Lists which kinds of entries a side holds. With both strings present and ShowDataSources
        /// on, it gives "Market Makers / Data Sources", and with neither it gives an empty string.
        /// Broker names count regardless of ShowDataSources.
        /// </summary>
        private string GetToolTipText(MarketMakers maker)
        {
            var reservedFor = new List<string>();
            if (!String.IsNullOrWhiteSpace(maker.MMBrokerNames)) reservedFor.Add("Market Makers");
            if (!String.IsNullOrWhiteSpace(maker.TopDSs) && ShowDataSources) reservedFor.Add("Data Sources");
            return String.Join(" / ", reservedFor);
        }

        /// <summary>
        /// Contract implemented by MarketMakers: the two source strings, the setters that report
        /// whether they changed, and the list rebuilt from them.
        /// </summary>
        private interface IMarketMakers
        {
            string PropertyName { get; }
            string TopDSs { get; set; }
            string MMBrokerNames { get; set; }

            List<string> MarketMakerList { get; }
            bool SetTopDS(string DS);
            bool SetBrokerNames(string BrkNames);

            void CreateMarketMakerList(bool showDS);
        }
        #endregion
    }
}
