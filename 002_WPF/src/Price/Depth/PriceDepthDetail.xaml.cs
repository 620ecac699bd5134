/*
 * Drives the price depth detail panel from depth-topic command messages: OnData reads the command
 * field and sets the visibility flags, yellow strip state, trade/order grid choices and stack
 * width that the view binds to. The trade/order splitter keeps a pixel height in
 * StoredTradeOrderSplitter. That height is restored when the split view is turned back on,
 * rescaled when the panel resizes, and read from and written to the saved format. The depth stack
 * width flows the other way: view commands and splitter moves raise CmdMessage requests, and
 * DepthStackResize records the width that later offsets are measured from.
 */
using System;
using System.Linq;
using System.Windows;
using System.Windows.Controls;
using System.Windows.Input;


using ZALNORO.Client.Core.Cmd.Managed;
using ZALNORO.Client.Core.Cmd.Managed.FieldsAndTopics;

using WPF.Common;
using WPF.Price.YellowStrip;
using System.Windows.Controls.Primitives;
using FieldsAndTopics = ZALNORO.Client.Core.Cmd.Managed.FieldsAndTopics;

namespace WPF.Price.Depth
{
	/// <summary>
	/// Holds the bindable state of the depth detail panel and sends layout requests to its owner
	/// through CmdMessage; the splitter setters use SetField's result so they act only when the
	/// value actually changes.
	/// </summary>
	public class DepthDetailViewModel : ViewModelBase, ICmdMessage
	{
		// Enum accessors and data for the command state machine
		bool _BrokerGridsVisible;
		public bool BrokerGridsVisible { get { return _BrokerGridsVisible; } set { SetField<bool>(ref _BrokerGridsVisible, value ); } }

		bool _DetailGridsVisible;
		public bool DetailGridsVisible { get { return _DetailGridsVisible; } set { SetField<bool>(ref _DetailGridsVisible, value ); } }

		bool _DepthGridsVisible;
		public bool DepthGridsVisible { get { return _DepthGridsVisible; } set { SetField<bool>(ref _DepthGridsVisible, value ); } }

        bool _MarketMakerVisible;
		public bool MarketMakerVisible { get { return _MarketMakerVisible; } set { SetField<bool>(ref _MarketMakerVisible, value); } }

		int _DepthCmdMode;
		public int DepthCmdMode { get { return _DepthCmdMode; } set { SetField<int>(ref _DepthCmdMode, value ); } }

		bool _YellowStripEnabled;
		public bool YellowStripEnabled { get { return _YellowStripEnabled; } set { SetField<bool>(ref _YellowStripEnabled, value );} }

		bool _MarketSummary;
		/// <summary>
		/// Reads as false whenever the depth is contended, whatever value was last set, so the
		/// summary never shows alongside a contended depth.
		/// </summary>
		public bool MarketSummary { get { return _MarketSummary & !DepthContended; } set { SetField<bool>( ref _MarketSummary, value );} }

		bool _DepthContended;
		public bool DepthContended { get { return _DepthContended; } set { SetField<bool>( ref _DepthContended, value );} }

        public YellowStripViewModel YellowStrip { get; set; }

		/// <summary>
		/// Only the trade grid starts shown, and SetTradeGrids keeps this value when a message
		/// leaves the trade grid field out.
		/// </summary>
		bool _TradeGrid = true;
		public bool TradeGrid { get { return _TradeGrid; } set { SetField<bool>( ref _TradeGrid, value ); } }

		bool _TradeConsolidationGrid;
		public bool TradeConsolidationGrid { get { return _TradeConsolidationGrid; } set { SetField<bool>( ref _TradeConsolidationGrid, value );} }

		bool _OrderGrid;
		public bool OrderGrid { get { return _OrderGrid; } set { SetField<bool>( ref _OrderGrid, value ); } }

		bool _OrderActionGrid;
		public bool OrderActionGrid { get { return _OrderActionGrid; } set { SetField<bool>(ref _OrderActionGrid, value); } }


		#region Splitters

		bool _TradeOrderSplit; // Whether to show two trade/order panels split
		public bool TradeOrderSplit { get { return _TradeOrderSplit; } set { SetField<bool>( ref _TradeOrderSplit, value ); } }

		/// <summary>
		/// Starts at one star, the value SetTradeGrids uses for an unsplit panel with a trade grid;
		/// StoredTradeOrderSplitter holds the height to return to when the split view comes back.
		/// </summary>
		GridLength _TradeOrderSplitter = new GridLength(1, GridUnitType.Star); // Splitter between the two trade/order panels
		public GridLength StoredTradeOrderSplitter { get; set; } = new GridLength(1, GridUnitType.Star);

        bool _OrderActionSplit; // Whether to show two order/action panels split
		public bool OrderActionSplit { get { return _OrderActionSplit; } set { SetField<bool>( ref _OrderActionSplit, value ); } }

		// The height of the first row (trades) in the two by two stack display
		public GridLength TradeOrderSplitter
		{
			get { return _TradeOrderSplitter; }
			set
			{
                // The stored height changes only on a real change to a length that is not auto,
                // not zero and not exactly one star, which is the unsplit value. Any other length
                // is stored as pixels of the same number, so 250 px stays 250 px.
                if (SetField<GridLength>( ref _TradeOrderSplitter, value ) && !value.IsAuto && value.Value != 0)
                {
					if ( !value.IsStar || value.Value != 1 )
						StoredTradeOrderSplitter = new GridLength( value.Value );
				}
			}
		}

        /// <summary>
        /// Stays null until DepthStackResize first runs, and while it is null, moving the depth
        /// stack splitter sends no request.
        /// </summary>
        double? _PrevDepthStackWidth = null;
        public double? PrevDepthStackWidth { get { return _PrevDepthStackWidth; } set { SetField<double?>(ref _PrevDepthStackWidth, value); } }

        bool _SuppressDepthStackSplitterUpdate = false;
        // Set this to true to avoid sending the cmd message when the depth stack splitter is moved.
        public bool SuppressDepthStackSplitterUpdate { get { return _SuppressDepthStackSplitterUpdate; } set { SetField<bool>(ref _SuppressDepthStackSplitterUpdate, value); } }

        GridLength _DepthStackSplitter = new GridLength(1, GridUnitType.Auto);
        // The width of the depth grid in the two by two stack display
        public GridLength DepthStackSplitter
        {
            get { return _DepthStackSplitter; }
            set
            {
                // The old width is kept so it can be put back if the owner's reply asks for that.
                GridLength prev = _DepthStackSplitter;
                if (SetField<GridLength>(ref _DepthStackSplitter, value))
                {
                    SDO sdoNotifyDepth = new SDO();
                    SDO sdoResizeDepthResult = new SDO();
                    // No request is sent while DepthStackResize applies a width itself, or before
                    // any width has been recorded. The offset is measured from the recorded width:
                    // recorded 300 and new 350 give 50. The recorded width is not updated here.
                    if (!SuppressDepthStackSplitterUpdate && PrevDepthStackWidth != null)
                    {
                        sdoNotifyDepth.Topic = FieldsAndTopics.SdoTopic.TOPIC_DEPTH;
                        sdoNotifyDepth.Add<string>(FieldsAndTopics.SdoField.FIELD_CMD, "SetGridWidth");
                        sdoNotifyDepth.Add<double?>(FieldsAndTopics.SdoField.FIELD_DEPTH_CALC_OFFSET, value.Value - PrevDepthStackWidth);
                        sdoNotifyDepth.Add<double>(FieldsAndTopics.SdoField.FIELD_DEPTH_STACK_ACTUAL_WIDTH, value.Value);
                        CmdMessage?.Invoke(sdoNotifyDepth, sdoResizeDepthResult);
                    }
                    // When nothing was sent, the reply stays empty and the query falls back to
                    // false, so the new width stands. The revert raises a change notification so
                    // the view shows the restored width.
                    if (SdoHelper.Query<bool>(sdoResizeDepthResult, FieldsAndTopics.SdoField.FIELD_DEPTH_CALC_OFFSET, 0, false))
                        SetField<GridLength>(ref _DepthStackSplitter, prev);
                }
            }
        }

		bool _StackGripperEnabled = true;
		public bool StackGripperEnabled { get { return _StackGripperEnabled; } set { SetField<bool>( ref _StackGripperEnabled, value ); } }

		/// <summary>
		/// Scales a pixel length by the ratio of new to previous panel height and reports whether
		/// newLength was set. For example, a height change from 400 to 600 turns 200 px into 300
		/// px. Star and zero lengths are left alone.
		/// </summary>
		bool ScaleHeight( SizeChangedEventArgs e, GridLength length, ref double newLength )
		{
			// If the page is switching between visibilities, then neither heights are set to a useful value
			// So ignore the height changed until they have both set useful values
			if ( e.NewSize.Height == 0 || e.PreviousSize.Height == 0 )
				return false;

			if ( length.Value != 0 && !length.IsStar )
			{
				double fractionChange = e.NewSize.Height / e.PreviousSize.Height;
				newLength = fractionChange * length.Value;
				return true;
			}
			return false;
		}

		/// <summary>
		/// Keeps the trade row's pixel height in proportion when the whole panel resizes. Assigning
		/// a pixel value also refreshes the stored height through the setter.
		/// </summary>
		public void Grids_SizeChanged( object sender, SizeChangedEventArgs e )
		{
			double newSplitterValue = 0;

			// Keep the splitter length in pixels if that is what it is
			// Handles the case where the whole depth screen is resized
			if ( ScaleHeight( e, TradeOrderSplitter, ref newSplitterValue ) )
				TradeOrderSplitter = new GridLength( newSplitterValue );

            // remember the desired mutliplier when returning from 0 to 2 grids
            if (TradeOrderSplitter.IsStar)
            {
                // A one-star splitter is the unsplit layout, so the stored height is only rescaled
                // for other star values.
                if (TradeOrderSplitter.Value != 1)
                    if (ScaleHeight(e, StoredTradeOrderSplitter, ref newSplitterValue))
                        StoredTradeOrderSplitter = new GridLength(newSplitterValue);
            }
        }

        #endregion

		public DepthDetailViewModel()
		{
            // Command parameters must be boxed doubles, because any other type fails the cast when
            // the command runs.
            this.DepthStackResizeCommand = new DelegateCommand<object>(val => DepthStackResize((double)val));
            this.MarketMakerSizeCommand = new DelegateCommand<object>(val => MarketMakerSize((double)val));
            this.DepthStackResizeToDefaultCommand = new DelegateCommand(DepthStackResizeToDefault);
        }

        [ZalnoroComponent(ZalnoroComponentMethod.OnLoadFormat)]
        public bool OnLoadFormat(SDO sdo)
        {
            // A width outside 50 to 40000 is replaced with 50 rather than moved to the nearer
            // bound, so 60000 loads as 50. A missing field leaves the stored height as it is.
            double width = 0.0;
            double max = 40000.0;
            double min = 50.0;
            if (sdo.GetAt<double>(FieldsAndTopics.SdoField.FIELD_DEPTH_TRADE_ORDER_SPLITTER, 0, out width))
            {
                if (width > max || width < min)
                {
                    width = min;
                }
                this.StoredTradeOrderSplitter = new GridLength(width);
            }
            return true;
        }

        [ZalnoroComponent(ZalnoroComponentMethod.OnSaveFormat)]
        public bool OnSaveFormat(SDO sdo)
        {
            // Only a pixel height is saved, so a star value leaves the field absent for the next
            // load. The same 50 to 40000 rule as on load applies.
            if (!this.StoredTradeOrderSplitter.IsStar)
            {
                double width = this.StoredTradeOrderSplitter.Value;
                double max = 40000.0;
                double min = 50.0;
                if (width > max || width < min)
                {
                    width = min;
                }
                sdo.SetAtGrow<double>(FieldsAndTopics.SdoField.FIELD_DEPTH_TRADE_ORDER_SPLITTER, 0, Math.Max(width, min));
            }

            return true;
        }

        private void SetTradeGrids(SDO sdo)
        {
            // Each field defaults to its current value, so a message that omits a field leaves
            // that setting unchanged.
            TradeGrid = SdoHelper.Query<bool>(sdo, FieldsAndTopics.SdoField.FIELD_TRADE_GRID, 0, TradeGrid);
            TradeConsolidationGrid = SdoHelper.Query<bool>(sdo, FieldsAndTopics.SdoField.FIELD_CONSOLIDATION_GRID, 0, TradeConsolidationGrid);
            OrderGrid = SdoHelper.Query<bool>(sdo, FieldsAndTopics.SdoField.FIELD_ORDER_GRID, 0, OrderGrid);
            DepthContended = SdoHelper.Query<bool>(sdo, FieldsAndTopics.SdoField.FIELD_DEPTH_CONTENDED, 0, DepthContended);

            if (DepthContended) // can't have both depth grid and market maker
                MarketMakerVisible = false;

            bool prevTradeOrderSplit = TradeOrderSplit;
            TradeOrderSplit = SdoHelper.Query<bool>(sdo, FieldsAndTopics.SdoField.FIELD_DEPTH_SPLIT_GRIDS, 0, TradeOrderSplit);

            // Turning the split on restores the stored height. While unsplit, the trade row gets
            // one star when any trade grid is shown and zero otherwise, and neither value
            // overwrites the stored height. A panel that stays split keeps its height.
            if (!prevTradeOrderSplit && TradeOrderSplit)
                TradeOrderSplitter = StoredTradeOrderSplitter;
            else if (!TradeOrderSplit)
                TradeOrderSplitter = (TradeGrid || TradeConsolidationGrid ? new GridLength(1, GridUnitType.Star) : new GridLength(0));
        }

        [ZalnoroComponent(ZalnoroComponentMethod.OnData)]
        public bool OnData(SDO sdo, int? nRequestID)
        {
            // A null message or one on another topic is declined without changing any state.
            if (sdo == null)
                return false;

            if (sdo.Topic != FieldsAndTopics.SdoTopic.TOPIC_DEPTH)
                return false;

            string strCommand = SdoHelper.Query<string>(sdo, FieldsAndTopics.SdoField.FIELD_CMD, 0, "");

            // YellowStrip is not assigned in this class, so the owner must set it before a
            // SetDepthMode message arrives.
            if (strCommand == "SetDepthMode")
            {
                // State of Depth grid
                DepthCmdMode = SdoHelper.Query<int>(sdo, FieldsAndTopics.SdoField.FIELD_DEPTH_MODE, 0, DepthCmdMode);

                // State of Yellow strip
                YellowStripEnabled = SdoHelper.Query<bool>(sdo, FieldsAndTopics.SdoField.FIELD_DEPTH_YELLOW_STRIP_ENABLE, 0, YellowStripEnabled);

                // yellow strip
                YellowStrip.OnData(sdo);

                // Depth summary info
                MarketSummary = SdoHelper.Query<bool>(sdo, FieldsAndTopics.SdoField.FIELD_DEPTH_MARKET_SUMMARY, 0, MarketSummary);
 
                // Only modes 0, 1 and 3 show a grid set; any other mode, such as 2, hides all
                // three. Market maker visibility falls back to false when its field is absent,
                // unlike the other settings in this branch.
                DepthGridsVisible = DepthCmdMode == 1;
                DetailGridsVisible = DepthCmdMode == 0;
                BrokerGridsVisible = DepthCmdMode == 3;
                MarketMakerVisible = SdoHelper.Query<bool>(sdo, FieldsAndTopics.SdoField.FIELD_MARKET_MAKER, 0, false);
                return true;
            }
            else if (strCommand == "SetTradeGrids") // orders/trades grids setting
            {
                SetTradeGrids(sdo);
                return true;
            }
            else if(strCommand == "SetStackWidth")
            {
                // Here the offset field carries the new width itself. When it is absent, the width
                // becomes 0 if the market maker view is shown and otherwise stays the same. The
                // assignment goes through the DepthStackSplitter setter, so a changed width can
                // send a SetGridWidth request.
                DepthStackSplitter = new GridLength(SdoHelper.Query<double>(sdo, FieldsAndTopics.SdoField.FIELD_DEPTH_CALC_OFFSET, 0, MarketMakerVisible ? 0 : DepthStackSplitter.Value));
                // The static-width flag is inverted into the gripper state. Its default is the
                // inverse of the current state, so an absent field keeps the gripper as it is, and
                // this branch then returns false.
                StackGripperEnabled = !SdoHelper.Query<bool>(sdo, FieldsAndTopics.SdoField.FIELD_DEPTH_STATIC_STACK_WIDTH, 0, !StackGripperEnabled);
            }

            return false; // A child may need our data
        }

        public ICommand DepthStackResizeCommand { get; private set; }
        public ICommand MarketMakerSizeCommand { get; private set; }
        /// <summary>
        /// Applies a width from the view without sending a request: the suppress flag blocks the
        /// setter's message, and the width becomes the base for later offsets.
        /// </summary>
        private void DepthStackResize(double width)
        {
            SuppressDepthStackSplitterUpdate = true;
            PrevDepthStackWidth = width;
            DepthStackSplitter = new GridLength(width);
            SuppressDepthStackSplitterUpdate = false;
        }
        /// <summary>
        /// Sends the market maker view's width together with its offset from the recorded width.
        /// The offset is computed before DepthStackResize records the new width, and it is null if
        /// no width was recorded yet. The reply is not read.
        /// </summary>
        private void MarketMakerSize(double width)
        {
            SDO sdoNotifyMarketMaker = new SDO();
            SDO SdoResizeOLMResult = new SDO();
            sdoNotifyMarketMaker.Topic = FieldsAndTopics.SdoTopic.TOPIC_DEPTH;
            sdoNotifyMarketMaker.Add<string>(FieldsAndTopics.SdoField.FIELD_CMD, "SetGridWidthFromMarketMakerView");
            sdoNotifyMarketMaker.Add<double>(FieldsAndTopics.SdoField.FIELD_DEPTH_STACK_ACTUAL_WIDTH, width);
            sdoNotifyMarketMaker.Add<double?>(FieldsAndTopics.SdoField.FIELD_DEPTH_CALC_OFFSET, width - PrevDepthStackWidth);
            CmdMessage?.Invoke(sdoNotifyMarketMaker, SdoResizeOLMResult);
            DepthStackResize(width);
        }

        public ICommand DepthStackResizeToDefaultCommand { get; private set; }
        /// <summary>
        /// Asks the owner to reset the stack width; nothing here changes the width locally.
        /// </summary>
        private void DepthStackResizeToDefault()
        {
            SDO sdoNotifyDepth = new SDO();
            sdoNotifyDepth.Topic = FieldsAndTopics.SdoTopic.TOPIC_DEPTH;
            sdoNotifyDepth.Add<string>(FieldsAndTopics.SdoField.FIELD_CMD, "SetGridWidthToDefault");

            SDO sdoReply = new SDO(); // We expect no response
            CmdMessage?.Invoke(sdoNotifyDepth, sdoReply);
        }

        #region ICmdMessage Members

        /// <summary>
        /// Raised for each outgoing request together with an empty reply SDO that handlers may
        /// fill; DepthStackSplitter is the only sender here that reads the reply.
        /// </summary>
        public event CmdMessageHandler CmdMessage;

        #endregion
    }
}
