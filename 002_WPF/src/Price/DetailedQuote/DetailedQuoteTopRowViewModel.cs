/*
 * Drives the top row of a detailed quote view. OnData routes incoming SDO messages by topic. Price
 * topics are copied into the bound TopRowData only for rows whose RowId matches the ID set by a
 * SetRowID action. WPFAction messages set the row ID, copy data in or out, show or hide the row,
 * toggle the data source display and configure alerts. User gestures arrive as ICommand properties
 * whose handlers build request SDOs and pass them to CmdMessage through RequestCmdAction, and
 * TopRowData's own requests are forwarded the same way. Two timers limit passing states: alert
 * blinking stops 30 seconds after an alert is set, and a last-price up or down movement returns to
 * zero 3 seconds after its latest change.
 */
using ZALNORO.Client.Core.Cmd.Managed;
using ZALNORO.Client.Core.Cmd.Managed.FieldsAndTopics;
using System;
using System.Windows.Input;
using System.Timers;
using System.Windows.Threading;
using SdoFields = ZALNORO.Client.Core.Cmd.Managed.FieldsAndTopics.SdoField;

namespace WPF.Price.DetailedQuote {
  public class DetailedQuoteTopRowViewModel : Common.ViewModelBase, Common.ICmdMessage {
    /// <summary>
    /// Stays -1 until a SetRowID action arrives. Price rows are reflected only when their RowId
    /// equals this value, so rows for other quotes in the same SDO are skipped.
    /// </summary>
    private int QuoteRowID = -1;
    public TopRowData Data { get; }

    /// <summary>
    /// One-shot timer created in InitializeRowMovementTimer. It has no SynchronizingObject, so its
    /// Elapsed handler, which zeroes RowMovementDirection, runs on a thread-pool thread rather than
    /// the dispatcher.
    /// </summary>
    private System.Timers.Timer RowMovementTimer;
    
    private double _AlertTriangleOpacity;
    /// <summary>
    /// Only ever set to 0.0 or 1.0 here. OnReportClick and OnToolTip compare it with 1.0 to decide
    /// whether the alert triangle is showing.
    /// </summary>
    public double AlertTriangleOpacity {
        get => _AlertTriangleOpacity;
        set => SetField(ref _AlertTriangleOpacity, value);
    }

    /// <summary>
    /// Raises Tick on the dispatcher thread. SetAlert restarts it with a 30 second interval and its
    /// Tick handler stops it again, so it acts as a single delayed call to StopAlertBlinking.
    /// </summary>
    DispatcherTimer AlertDispatchTimer = new DispatcherTimer();

    /// <summary>
    /// Three integers taken from rows 0, 1 and 2 of WPF_AlertColour in SetAlert.
    /// </summary>
    private Tuple<int, int, int> _TriangleColour = new Tuple<int, int, int>(0, 0, 0);

    public Tuple<int, int, int> TriangleColour {
        get => _TriangleColour;
        // Unlike the SetField properties, this setter raises TriangleColour on every assignment,
        // even when an equal tuple is set.
        set {
            _TriangleColour = value;
            RaisePropertyChanged("TriangleColour");
        }
    }

    private bool _AlertBlink;
    public bool AlertBlink {
        get => _AlertBlink;
        set => SetField(ref _AlertBlink, value);
    }

    /// <summary>
    /// These remember which tooltip was last requested to be shown, so OnToolTip sends a show or
    /// hide request only when the state changes. OnMouseLeaveReport clears both.
    /// </summary>
    private bool ShowingAlertToolTip = false;
    private bool ShowingReportToolTip = false;

    private bool _TopRowVisible = true;
    public bool TopRowVisible {
        get => _TopRowVisible;
        set => SetField(ref _TopRowVisible, value);
    }

    /// <summary>
    /// Each command parameter is cast straight to bool, so the bindings must pass a bool. The row
    /// movement timer is created here but does not start until a last-price change.
    /// </summary>
    public DetailedQuoteTopRowViewModel() {
      Data = new TopRowData();
      Data.RequestCmdMesage += RequestCmdMessage;
      
      ReportClickCommand = new Common.DelegateCommand<object>(val => 
      {
          OnReportClick((bool)val);
      });
      MouseLeaveReportCommand = new Common.DelegateCommand(() => OnMouseLeaveReport());
      ToolTipCommand = new Common.DelegateCommand<object>(val =>
        {
            OnToolTip((bool)val);
        });
      ContextMenuCommand = new Common.DelegateCommand<object>(val => 
      {
          OnContextMenu((bool)val);
      });
      SecurityInitiateDragAndDropCommand = new Common.DelegateCommand(() => SecurityInitiateDragAndDrop());
      InitializeRowMovementTimer();
    }

    public event Common.CmdMessageHandler CmdMessage;

    private void InitializeRowMovementTimer() {
      // AutoReset false makes each Start yield one Elapsed after 3000 ms, which sets
      // RowMovementDirection back to 0.
      RowMovementTimer = new System.Timers.Timer(3000);
      RowMovementTimer.AutoReset = false;
      RowMovementTimer.Elapsed += (s, e) => {
        RowMovementDirection = 0;
      };
    }

    [Common.ZalnoroComponentAttribute(Common.ZalnoroComponentMethod.OnClear)]
    public bool OnClear() {
        // Empties the data and hides the alert triangle. TriangleColour, the row ID and
        // TopRowVisible keep their values.
        Data.Clear();

        AlertTriangleOpacity = 0.0;
        AlertBlink = false;
        return true;
    }

    [Common.ZalnoroComponentAttribute(Common.ZalnoroComponentMethod.OnRequest)]
    public bool OnRequest() {
        //nothing required here but I have to implement this
        return true;
    }

    [Common.ZalnoroComponentAttribute(Common.ZalnoroComponentMethod.OnData)]
    public bool OnData(SDO sdo, int? nRequestID) {
        // Topics other than WPFAction and the three price topics are ignored, and true is returned
        // in every case.
        switch ( (ushort)sdo.Topic ) {
            case ((ushort)ZALNORO.Client.Core.Cmd.Managed.FieldsAndTopics.SdoTopic.WPFAction):
                WPFAction(sdo);
                break;
            case ((ushort)ZALNORO.Client.Core.Cmd.Managed.FieldsAndTopics.SdoTopic.QuotePrice):
			case ((ushort)ZALNORO.Client.Core.Cmd.Managed.FieldsAndTopics.SdoTopic.DDE):
            case ((ushort)ZALNORO.Client.Core.Cmd.Managed.FieldsAndTopics.SdoTopic.QuotePriceHSF):
                QuotePriceData(sdo);
                break;
        }
        return true;
    }

    [Common.ZalnoroComponentAttribute(Common.ZalnoroComponentMethod.OnSaveFormat)]
    public bool OnSaveFormat(SDO sdo) {
        // Stores only the user's data-source visibility flag, in row 0 of FormatSettings.
        // OnLoadFormat reads it back and uses true when no value is found.
        sdo.SetAtGrow((SdoField)(ushort)ZALNORO.Client.Core.Cmd.Managed.FieldsAndTopics.SdoField.FormatSettings, 0, Data.UserShowDS);
        return true;
    }

    [Common.ZalnoroComponentAttribute(Common.ZalnoroComponentMethod.OnLoadFormat)]
    public bool OnLoadFormat(SDO sdo) {
        Data.UserShowDS = Common.SdoHelper.Query<bool>(sdo, (SdoField)(ushort)ZALNORO.Client.Core.Cmd.Managed.FieldsAndTopics.SdoField.FormatSettings, 0, true);
        return true;
    }

    private void QuotePriceData(SDO sdo) {
      // Walks every row of the SDO and copies only the row matching QuoteRowID into Data. If no
      // row matches, Data is unchanged.
      int rows = sdo.GetRowCount((SdoField)(ushort)ZALNORO.Client.Core.Cmd.Managed.FieldsAndTopics.SdoField.RowId);
      for (int i = 0 ; i < rows ; ++i) {
        int rowid = Common.SdoHelper.Query<int>(sdo, ((SdoField)(ushort)ZALNORO.Client.Core.Cmd.Managed.FieldsAndTopics.SdoField.RowId), i, -1);
        if ( rowid == QuoteRowID ) {
          // Only the QuotePrice topic refreshes the data source list and the movement direction.
          // DDE and QuotePriceHSF rows are reflected without either step.
          if ((ushort)sdo.Topic == ((ushort)ZALNORO.Client.Core.Cmd.Managed.FieldsAndTopics.SdoTopic.QuotePrice)){
            // The security is read from row 0, whichever row i matched.
            string sec = Common.SdoHelper.Query<string>(sdo, SdoField.Security, 0, "");
            string[] sources = null;
            if (AccessWrapper.GetDataSourceSet(sec, ref sources))
            {
              // When the lookup fails or yields no sources, Data.DataSources keeps its previous
              // list. Otherwise a new List is built and assigned.
              if (sources != null && sources.Length > 0)
              {
                System.Collections.Generic.List<string> list = new System.Collections.Generic.List<string>();
                for (int j = 0; j < sources.Length; j++)
                {
                  list.Add(sources[j]);
                }
                Data.DataSources = list;
              }
            }
            // Reflection comes before UpdateRowMovement so the movement is computed from the
            // prices just received.
            sdo.ReflectTo(Data, i);
            UpdateRowMovement();
          }
          else {
            sdo.ReflectTo(Data, i);
          }
        }
      }
    }

    private void ExtraPrice(SDO sdo) {
      // Uses the same row filter as QuotePriceData but has no topic-specific steps: each row whose
      // RowId equals QuoteRowID is reflected into Data.
      int rows = sdo.GetRowCount((SdoField)(ushort)ZALNORO.Client.Core.Cmd.Managed.FieldsAndTopics.SdoField.RowId);
      for (int i = 0 ; i < rows ; ++i) {
        int rowid = Common.SdoHelper.Query<int>(sdo, ((SdoField)(ushort)ZALNORO.Client.Core.Cmd.Managed.FieldsAndTopics.SdoField.RowId), i, -1);
        if ( rowid == QuoteRowID ) {
            sdo.ReflectTo(Data, i);
        }
      }
    }

    private void WPFAction(SDO sdo) {
      // The Action string in row 0 selects the step; an unrecognised or missing action does
      // nothing. ReqData fills the incoming SDO from Data so the sender can read it back, while
      // SetData copies the SDO into Data.
      switch (Common.SdoHelper.Query<string>(sdo, (SdoField)(ushort)ZALNORO.Client.Core.Cmd.Managed.FieldsAndTopics.SdoField.Action, 0, "")) {
        case "SetRowID":
          QuoteRowID = Common.SdoHelper.Query<int>(sdo, ((SdoField)(ushort)ZALNORO.Client.Core.Cmd.Managed.FieldsAndTopics.SdoField.RowId), 0, -1);
          break;
        case "ReqData":
          sdo.ReflectFrom(Data, 0);
          break;
        case "SetData":
          sdo.ReflectTo(Data, 0);
          break;
        case "ShowHide":
          TopRowVisible = Common.SdoHelper.Query<bool>(sdo, (SdoField)(ushort)ZALNORO.Client.Core.Cmd.Managed.FieldsAndTopics.SdoField.Visible, 0, true);
          break;
        case "SetAlert":
            SetAlert(sdo);
            break;
        case "ToggleDataSourceVisibility":
            ShowHideDataSource();
            break;
        case "SetRowMovementColourMode":
            // The colour mode arrives as part of Data, so it is reflected first and the direction
            // is then recomputed under the new mode.
            sdo.ReflectTo(Data, 0);
            UpdateRowMovement();
            break;
      }
    }
    private void SetAlert(SDO sdo) {
        // An alert with no WPF_AlertVisible or WPF_AlertBlink value hides the triangle and stops
        // blinking.
        AlertTriangleOpacity = Common.SdoHelper.Query<bool>(sdo,(SdoField)(ushort)ZALNORO.Client.Core.Cmd.Managed.FieldsAndTopics.SdoField.WPF_AlertVisible, 0, false) ? 1.0 : 0.0;
        AlertBlink = Common.SdoHelper.Query<bool>(sdo, (SdoField)(ushort)ZALNORO.Client.Core.Cmd.Managed.FieldsAndTopics.SdoField.WPF_AlertBlink, 0, false);
        
        // Unless WPF_AlertStopBlinking is true, the 30 second countdown restarts from now. When it
        // is true, the countdown is cancelled and AlertBlink keeps the value just read.
        bool stopAlertBlinking = Common.SdoHelper.Query<bool>(sdo, (SdoField)(ushort)ZALNORO.Client.Core.Cmd.Managed.FieldsAndTopics.SdoField.WPF_AlertStopBlinking, 0, false);
        if (!stopAlertBlinking)
        {
            AlertDispatchTimer.Stop();
            // The handler is removed first, so each alert leaves one StopAlertBlinking on Tick.
            AlertDispatchTimer.Tick -= StopAlertBlinking;
            AlertDispatchTimer.Tick += StopAlertBlinking;
            AlertDispatchTimer.Interval = new TimeSpan(0, 0, 30);
            AlertDispatchTimer.Start();
        }
        else
        {
            AlertDispatchTimer.Stop();
        }
        // The colour changes only when WPF_AlertColour has exactly three rows; any other count
        // keeps the previous colour.
        if (sdo.GetRowCount((SdoField)(ushort)ZALNORO.Client.Core.Cmd.Managed.FieldsAndTopics.SdoField.WPF_AlertColour) == 3)
            TriangleColour = new Tuple<int, int, int>(Common.SdoHelper.Query<int>(sdo, (SdoField)(ushort)ZALNORO.Client.Core.Cmd.Managed.FieldsAndTopics.SdoField.WPF_AlertColour, 0, 0), 
                                                    Common.SdoHelper.Query<int>(sdo, (SdoField)(ushort)ZALNORO.Client.Core.Cmd.Managed.FieldsAndTopics.SdoField.WPF_AlertColour, 1, 0),
                                                    Common.SdoHelper.Query<int>(sdo, (SdoField)(ushort)ZALNORO.Client.Core.Cmd.Managed.FieldsAndTopics.SdoField.WPF_AlertColour, 2, 0));
    }

    private void StopAlertBlinking(object sender, EventArgs e)
    {
        // Stopping here makes the repeating DispatcherTimer fire once per SetAlert.
        AlertDispatchTimer.Stop();
        AlertBlink = false;
    }

    public void RequestCmdAction(SDO req) {
      // The response SDO is created for the handler to fill but is not read afterwards. Raising
      // CmdMessage requires at least one subscriber.
      SDO resp = new SDO();
      CmdMessage(req, resp);
    }

    private void RequestCmdMessage(SDO req, SDO resp) {
      CmdMessage(req, resp);
    }

    //Commands
    public ICommand ReportClickCommand { get; private set; }
    public void OnReportClick(bool bInAlert) {
        // With bInAlert true and the alert visible or blinking, the click goes only to the alert
        // handler. Otherwise a WPFClickReport carrying Security and Exchange is sent, but only
        // when ReportType is non-empty.
        if (bInAlert)
        {
            if (AlertTriangleOpacity == 1.0 || AlertBlink)
            {
                ZALNORO.Client.Core.Cmd.Managed.SDO req = new ZALNORO.Client.Core.Cmd.Managed.SDO();
                req.Topic = ZALNORO.Client.Core.Cmd.Managed.FieldsAndTopics.SdoTopic.WPFInteractWithAlert;
                this.RequestCmdAction(req);
                return;
            }
        }

        if (Data.ReportType.Length > 0)
        {
            SDO req = new SDO();
            req.Topic = SdoTopic.WPFClickReport;
            req.SetAtGrow(SdoFields.Security, 0, Data.Security);
            req.SetAtGrow(SdoFields.Exchange, 0, Data.Exchange);
            RequestCmdAction(req);
        }
    }

    public ICommand MouseLeaveReportCommand { get; private set; }
    public void OnMouseLeaveReport() {
        // Sends only a hide request for the alert tooltip, yet clears both flags, so the next
        // OnToolTip call requests a show again.
        ShowingAlertToolTip = false;
        ShowingReportToolTip = false;
        SDO req = new SDO();
        req.SetAtGrow(SdoFields.Visible, 0, false);
        req.Topic = SdoTopic.WPFAlertToolTip;
        RequestCmdAction(req);
    }

    public ICommand SecurityInitiateDragAndDropCommand { get; private set; }
    public void SecurityInitiateDragAndDrop() {
      // Drag and drop starts only when both Security and Exchange are non-empty; otherwise nothing
      // is sent.
      if (string.IsNullOrEmpty(Data.Security) == false && string.IsNullOrEmpty(Data.Exchange) == false) {
        SDO req = new SDO();
        req.Topic = ZALNORO.Client.Core.Cmd.Managed.FieldsAndTopics.SdoTopic.DragAndDrop;
        req.Add(ZALNORO.Client.Core.Cmd.Managed.FieldsAndTopics.SdoField.Security, Data.Security);
        req.Add(ZALNORO.Client.Core.Cmd.Managed.FieldsAndTopics.SdoField.Exchange, Data.Exchange);
        RequestCmdAction(req);
      }
    }

    public ICommand ToolTipCommand { get; private set; }
    public void OnToolTip(bool bInAlert) {
        // Keeps at most one of the two tooltips shown. Example: hovering the active alert triangle
        // with neither shown sends one alert show request. A later call with bInAlert false sends
        // an alert hide and then a report show, and repeating that call sends nothing.
        if (bInAlert)
        {
            if (AlertTriangleOpacity == 1.0 || AlertBlink)
            {
                if (ShowingReportToolTip)
                {
                    SDO req = new SDO();
                    req.SetAtGrow(SdoFields.Visible, 0, false);
                    req.Topic = SdoTopic.WPFReportToolTip;
                    RequestCmdAction(req);
                    ShowingReportToolTip = false;
                }
                if (!ShowingAlertToolTip)
                {
                    SDO tooltipInfo = new SDO();
                    tooltipInfo.SetAtGrow(SdoFields.Visible, 0, true);
                    // The show request names WPF_AlertInfo in WPF_SDOFields as the field to
                    // display.
                    tooltipInfo.SetAtGrow(SdoFields.WPF_SDOFields, 0, (ushort)SdoFields.WPF_AlertInfo);
                    tooltipInfo.Topic = SdoTopic.WPFAlertToolTip;
                    RequestCmdAction(tooltipInfo);
                    ShowingAlertToolTip = true;
                }
                return;
            }
        }

        //if we reach here then we want to display something else
        if (ShowingAlertToolTip)
        {
            SDO req = new SDO();
            req.SetAtGrow(SdoFields.Visible, 0, false);
            req.Topic = SdoTopic.WPFAlertToolTip;
            RequestCmdAction(req);
            ShowingAlertToolTip = false;
        }

        if (!ShowingReportToolTip)
        {
            SDO req = new SDO();
            req.SetAtGrow(SdoFields.Visible, 0, true);
            req.Topic = SdoTopic.WPFReportToolTip;
            RequestCmdAction(req);
            ShowingReportToolTip = true;
        }

    }

    public ICommand ContextMenuCommand { get; private set; }
    private void OnContextMenu(bool bInReport) {
        SDO toSend = new SDO();
        // Sends all of Data in row 0, plus VisualDisplayDS in RSVD_BoolFields_0 and the menu kind:
        // ReportMenu when opened over the report, ContextMenu otherwise.
        toSend.ReflectFrom(Data, 0);

        toSend.Add(SdoFields.RSVD_BoolFields_0, Data.VisualDisplayDS);
        toSend.Add(SdoFields.AppMenuCommand, bInReport ? (ushort)AppMenuCommand.ReportMenu : (ushort)AppMenuCommand.ContextMenu);
        toSend.Topic = SdoTopic.WPFOpenContextMenu;
        RequestCmdAction(toSend);
    }

    /// <summary>
    /// Set only to -1, 0 or 1, by SetRowMovementDirection and by the row movement timer.
    /// </summary>
    private int _RowMovementDirection;
    public int RowMovementDirection {
        get {
            return _RowMovementDirection;
        }
        set {
            SetField(ref _RowMovementDirection, value);
        }
    }

    protected override void OnDispose() {
        // Stopping the alert countdown keeps StopAlertBlinking from running after disposal.
        AlertDispatchTimer.Stop();
        base.OnDispose();
    }

      private void ShowHideDataSource() {
        Data.UserShowDS = !Data.UserShowDS;
      }

      private void UpdateRowMovement() {
          // Current and Mid modes take the sign of a movement value that Data already holds and
          // set it without the timer, so the direction lasts until the next update. Last mode
          // compares prices itself and uses the timed path.
          if (Data.MovementColourMode == TopRowData.MovementColourRow.MovementCurrent) {
              SetRowMovementDirection(Data.Movement);
          }
          else if (Data.MovementColourMode == TopRowData.MovementColourRow.MovementMid) {
              SetRowMovementDirection(Data.MidMovement);
          }
          else if (Data.MovementColourMode == TopRowData.MovementColourRow.MovementLast) {
              // A negative price on either side is treated as unknown and gives direction 0.
              // Example: previous 10.5 and last 10.7 give +0.2, so the direction is 1 and a fresh
              // 3 second timer starts.
              if (Data.LastPrice >= 0 && Data.PreviousLastPrice >= 0) {
                  SetRowMovementDirection(Data.LastPrice - Data.PreviousLastPrice, true);
              }
              else {
                  SetRowMovementDirection(0);
              }
              
              // Updated on every Last-mode update, including the unknown case, so the next
              // comparison is against this tick.
              Data.PreviousLastPrice = Data.LastPrice;
          }
          else {
              SetRowMovementDirection(0);
          }
      }

      private void SetRowMovementDirection(double direction, bool movementTimer = false) {
        // With movementTimer true, a zero change is ignored, so a repeated price leaves an up or
        // down state in place until the timer clears it. Without the timer, zero maps straight to
        // 0.
        if(movementTimer) {
          if (direction != 0) {
            RowMovementDirection = direction > 0 ? 1 : -1;
            // Stop stops the timer before Start, so the 3 second wait counts from the latest
            // tick.
            RowMovementTimer.Stop();
            RowMovementTimer.Start();
          }
        }
        else {
          if (direction == 0) {
            RowMovementDirection = 0;
          }
          else {
            RowMovementDirection = direction > 0 ? 1 : -1;
          }
        }
      }
  }
}
