/*
 * Holds the depth market summary as strings: bid and ask order counts, total volumes and average
 * prices. OnData passes this object and row 0 of a SetMarketSummary depth message to ReflectTo,
 * whose targets are the SDOField-tagged properties. OnClear restores the start values. An order
 * count containing '/' turns on the matching VWAP-calculation flag. The two commands send a
 * user-entered volume back as an UpdateUserVolumeForVwapCalc request through CmdMessage.
 */
using System;
using System.Windows.Input;
using ZALNORO.Client.Core.Cmd.Managed;
using ZALNORO.Client.Core.Cmd.Managed.FieldsAndTopics;
using WPF.Common;

namespace WPF.Price.Depth.MarketSummary
{
    class DepthMarketSummaryViewModel : ViewModelBase, ICmdMessage
    {
        bool _askUserVwapCalcDisplayed;
        bool _bidUserVwapCalcDisplayed;
        ICommand _requestBidVwapCalc;
        ICommand _requestAskVwapCalc;
        string _bidOrderCount = "0";
        string _askOrderCount = "0";
        string _totalBidVolume = "";
        string _totalAskVolume = "";
        string _bidPriceAvg = "";
        string _askPriceAvg = "";

        /// <summary>
        /// RequestVwapCalc invokes this event synchronously and without a null check, so a handler
        /// must be attached before either command runs.
        /// </summary>
        public event CmdMessageHandler CmdMessage;

        [SDOField(11305)]
        public string bidOrderCount
        {
            get
            {
                return _bidOrderCount;
            }
            set
            {
                var reflected = SetField(ref _bidOrderCount, value, "bidOrderCount");
                // The flag is recomputed only when SetField reports a change, and value must not
                // be null. Example: "12/3" turns the bid VWAP UI on, and "12" turns it off.
                if (reflected)
                {
                    //The proxy returns us a value containing a '/' when we must show the Bid-Calculate-Vwap UI.
                    BidUserVwapCalcDisplayed = (value.Length > 0 && value.IndexOf('/') >= 0);
                }
            }
        }

        [SDOField(11306)]
        public string askOrderCount
        {
            get
            {
                return _askOrderCount;
            }
            set
            {
                var reflected = SetField(ref _askOrderCount, value, "askOrderCount");
                // Same rule as bidOrderCount, applied to the ask flag.
                if (reflected)
                {
                    //The proxy returns us a value containing a '/' when we must show the Ask-Calculate-Vwap UI.
                    AskUserVwapCalcDisplayed = (value.Length > 0 && value.IndexOf('/') >= 0);
                }
            }
        }

        [SDOField(41)]
        public string totalBidVolume
        {
            get
            {
                return _totalBidVolume;
            }
            set
            {
                SetField(ref _totalBidVolume, value, "totalBidVolume");
            }
        }

        [SDOField(28)]
        public string totalAskVolume
        {
            get
            {
                return _totalAskVolume;
            }
            set
            {
                SetField(ref _totalAskVolume, value, "totalAskVolume");
            }
        }

        [SDOField(11307)]
        public string bidPriceAvg
        {
            get
            {
                return _bidPriceAvg;
            }
            set
            {
                SetField(ref _bidPriceAvg, value, "bidPriceAvg");
            }
        }

        [SDOField(11308)]
        public string askPriceAvg
        {
            get
            {
                return _askPriceAvg;
            }
            set
            {
                SetField(ref _askPriceAvg, value, "askPriceAvg");
            }
        }

        public bool AskUserVwapCalcDisplayed
        {
            get
            {
                return _askUserVwapCalcDisplayed;
            }
            set
            {
                SetField(ref _askUserVwapCalcDisplayed, value, "AskUserVwapCalcDisplayed");
            }
        }

        public bool BidUserVwapCalcDisplayed
        {
            get
            {
                return _bidUserVwapCalcDisplayed;
            }
            set
            {
                SetField(ref _bidUserVwapCalcDisplayed, value, "BidUserVwapCalcDisplayed");
            }
        }

        /// <summary>
        /// Created on first access and cached, so every read returns the same instance. Its string
        /// parameter is sent as the TotalBidVolume value.
        /// </summary>
        public ICommand RequestBidVwapCalc
        {
            get
            {
                if (_requestBidVwapCalc == null)
                {
                    _requestBidVwapCalc = new DelegateCommand<String>(val =>
                    {

                        this.RequestVwapCalc(SdoField.TotalBidVolume, val);
                        return;
                    });
                }
                return _requestBidVwapCalc;
            }
        }

        /// <summary>
        /// Ask counterpart of RequestBidVwapCalc; the parameter is sent under TotalAskVolume.
        /// </summary>
        public ICommand RequestAskVwapCalc
        {
            get
            {
                if (_requestAskVwapCalc == null)
                {
                    _requestAskVwapCalc = new DelegateCommand<String>(val =>
                    {
                        this.RequestVwapCalc(SdoField.TotalAskVolume, val);
                        return;
                    });
                }
                return _requestAskVwapCalc;
            }
        }

        [ZalnoroComponent(ZalnoroComponentMethod.OnData)]
        public bool OnData(SDO sdo, int? nRequestID)
        {
            // Unlike MarketMakersViewModel.OnData, there is no null check here, so sdo must be
            // non-null. Any other topic or command returns false and leaves the summary unchanged.
            if (sdo.Topic != SdoTopic.Depth) //Depth topic
            {
                return false;
            }

            var cmd = sdo.Query<String>(SdoField.Command, 0, "");
            if (cmd != "SetMarketSummary") return false;
            sdo.ReflectTo(this, 0);
            return true;
        }

        /// <summary>
        /// Order counts return to "0", which holds no '/', and the flags are also cleared
        /// explicitly.
        /// </summary>
        [ZalnoroComponent(ZalnoroComponentMethod.OnClear)]
        public bool OnClear()
        {
            askPriceAvg = "";
            bidPriceAvg = "";
            totalAskVolume = "";
            totalBidVolume = "";
            askOrderCount = "0";
            bidOrderCount = "0";
            AskUserVwapCalcDisplayed = false;
            BidUserVwapCalcDisplayed = false;
            return true;
        }

        /// <summary>
        /// Builds a depth-topic request with the command name and the user value under field f,
        /// then passes it to CmdMessage. The response SDO is not read afterwards here.
        /// </summary>
        public void RequestVwapCalc(SdoField f, String val)
        {
            var requestSdo = new SDO();
            requestSdo.Topic = SdoTopic.Depth;
            requestSdo.Add(SdoField.Command, "UpdateUserVolumeForVwapCalc");
            requestSdo.Add(f, val);
            var response = new SDO();
            this.CmdMessage(requestSdo, response);
        }
    }
}
