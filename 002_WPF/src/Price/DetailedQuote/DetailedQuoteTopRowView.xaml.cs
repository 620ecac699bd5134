/*
 * A WPF user control for the top row of a detailed quote, a bindable data model for that row, and
 * a converter that enlarges a title font size. The control turns mouse events into calls on
 * optional ICommand dependency properties, often passing a bool that says whether the pointer is
 * in the left strip of the Reports element. A three-int tuple recolours three triangle drawings.
 * TopRowData raises change notifications for its properties and the values derived from them. When
 * the selected data source moves from one non-empty value to another, it builds an SDO request and
 * raises RequestCmdMesage.
 */
using System;
using System.Collections.Generic;
using System.Windows.Controls;
using System.Windows.Input;
using System.Windows.Media;

namespace WPF.Price.DetailedQuote
{
  /// <summary>
  /// Interaction logic for DetailedQuoteTopRowView.xaml
  /// </summary>
  public partial class DetailedQuoteTopRowView : System.Windows.Controls.UserControl
  {
    /// <summary>
    /// Registered under the name "ContextMenuCommand", which is the name XAML bindings must use,
    /// although this field is named ContextCommandProperty.
    /// </summary>
    public static readonly System.Windows.DependencyProperty ContextCommandProperty
      = System.Windows.DependencyProperty.Register("ContextMenuCommand",
                                                   typeof(System.Windows.Input.ICommand),
                                                   typeof(DetailedQuoteTopRowView),
                                                   new System.Windows.PropertyMetadata());

    public ICommand ContextMenuCommand
    {
      get { return (ICommand)GetValue(ContextCommandProperty); }
      set { SetValue(ContextCommandProperty, value); }
    }

    public static readonly System.Windows.DependencyProperty MouseLeaveReportCommandProperty
      = System.Windows.DependencyProperty.Register("MouseLeaveReportCommand",
                                                   typeof(System.Windows.Input.ICommand),
                                                   typeof(DetailedQuoteTopRowView),
                                                   new System.Windows.PropertyMetadata());

    public ICommand MouseLeaveReportCommand
    {
      get { return (ICommand)GetValue(MouseLeaveReportCommandProperty); }
      set { SetValue(MouseLeaveReportCommandProperty, value); }
    }

    public static readonly System.Windows.DependencyProperty ToolTipCommandProperty
      = System.Windows.DependencyProperty.Register("ToolTipCommand",
                                                   typeof(System.Windows.Input.ICommand),
                                                   typeof(DetailedQuoteTopRowView),
                                                   new System.Windows.PropertyMetadata());

    public ICommand ToolTipCommand
    {
      get { return (ICommand)GetValue(ToolTipCommandProperty); }
      set { SetValue(ToolTipCommandProperty, value); }
    }

    public static readonly System.Windows.DependencyProperty ReportClickCommandProperty
      = System.Windows.DependencyProperty.Register("ReportClickCommand",
                                                   typeof(System.Windows.Input.ICommand),
                                                   typeof(DetailedQuoteTopRowView),
                                                   new System.Windows.PropertyMetadata());

    public ICommand ReportClickCommand
    {
      get { return (ICommand)GetValue(ReportClickCommandProperty); }
      set { SetValue(ReportClickCommandProperty, value); }
    }

    /// <summary>
    /// The default tuple is (0, 0, 0), but the callback runs only when the value changes, so the
    /// default itself never recolours the triangles.
    /// </summary>
    public static readonly System.Windows.DependencyProperty SetTriangleColorProperty
      = System.Windows.DependencyProperty.Register("SetTriangleColor",
                                                   typeof(System.Tuple<int, int, int>),
                                                   typeof(DetailedQuoteTopRowView),
                                                   new System.Windows.PropertyMetadata(new System.Tuple<int, int, int>(0, 0, 0), OnSetTriangleColorChanged));
    public System.Tuple<int, int, int> SetTriangleColor
    {
      get { return (System.Tuple<int, int, int>)GetValue(SetTriangleColorProperty); }
      set { SetValue(SetTriangleColorProperty, value); }
    }

    /// <summary>
    /// The static change callback passes the event on to the instance that owns the property, which
    /// recolours its triangles.
    /// </summary>
    private static void OnSetTriangleColorChanged(System.Windows.DependencyObject d, System.Windows.DependencyPropertyChangedEventArgs e)
    {
      (d as DetailedQuoteTopRowView).OnSetTextChanged(e);
    }

    /// <summary>
    /// Registered as "SecurityInitiateDragAndDropCommand", matching the CLR property name rather
    /// than this field's name.
    /// </summary>
    public static readonly System.Windows.DependencyProperty SecurityInitiateDragAndDropProperty
      = System.Windows.DependencyProperty.Register("SecurityInitiateDragAndDropCommand",
                                                   typeof(System.Windows.Input.ICommand),
                                                   typeof(DetailedQuoteTopRowView),
                                                   new System.Windows.PropertyMetadata());

    public ICommand SecurityInitiateDragAndDropCommand
    {
      get => (ICommand)GetValue(SecurityInitiateDragAndDropProperty);
      set => SetValue(SecurityInitiateDragAndDropProperty, value);
    }

    public DetailedQuoteTopRowView( DetailedQuoteTopRowViewModel viewmodel )
    {
      // DataContext is set before InitializeComponent, so the bindings that XAML creates resolve
      // against the view model from the start.
      this.DataContext = viewmodel;
      this.InitializeComponent();
    }

    private void Reports_MouseLeave(object sender, MouseEventArgs e)
    {
      // Every command here is optional: a null command or a false CanExecute(null) makes the event
      // a no-op.
      if (MouseLeaveReportCommand != null && MouseLeaveReportCommand.CanExecute(null))
        MouseLeaveReportCommand.Execute(null);
    }

    private void Reports_Click( object sender, System.Windows.RoutedEventArgs e )
    {
      if ( ReportClickCommand != null && ReportClickCommand.CanExecute( null ) )
      {
        // The position is taken relative to Reports, so the InAlertTriangle test works in that
        // element's own coordinates.
        System.Windows.Point mousePos = System.Windows.Input.Mouse.GetPosition( Reports );
        ReportClickCommand.Execute( InAlertTriangle( mousePos ) );
      }
    }

    /// <summary>
    /// Only X is tested. The pointer counts as inside when 0 &lt; X &lt; 0.4 ×
    /// Reports.ActualHeight. For example, with a height of 30 the limit is 12: X = 5 returns true,
    /// while X = 12 or X = 0 returns false.
    /// </summary>
    private bool InAlertTriangle(System.Windows.Point mouse)
    {
      double rectWH = Reports.ActualHeight * 0.4;
      if ((mouse.X > 0) && (mouse.X < rectWH))
      {
        return true;
      }
      return false;
    }

    private void Report_MouseMove(object sender, MouseEventArgs e)
    {
      // Unlike the click handler, this reads the position from the event arguments and does so
      // before checking the command.
      System.Windows.Point mousePos = e.GetPosition((System.Windows.IInputElement)Reports);
      if (ToolTipCommand != null && ToolTipCommand.CanExecute(null))
      {
        ToolTipCommand.Execute(InAlertTriangle(mousePos));
      }
    }

    private void Grid_MouseRightButtonUp( object sender, System.Windows.Input.MouseButtonEventArgs e )
    {
      if ( ContextMenuCommand != null && ContextMenuCommand.CanExecute( null ) )
      {
        // The command receives whether the pointer is over Reports, so one handler can choose
        // between two context menus.
        ContextMenuCommand.Execute(Reports.IsMouseOver);
      }
    }

    /// <summary>
    /// Colour codes map as follows: 0 to RedAlert, 1 to GreenAlert, any other value to OrangeAlert.
    /// A null drawing is skipped. FindResource throws if the key cannot be found in the resource
    /// lookup chain.
    /// </summary>
    void SetColor(ref GeometryDrawing gd, int colour)
    {
      if (gd == null)
        return;

      if (colour == 0)
        gd.Brush = (Brush)FindResource("RedAlert");
      else if (colour == 1)
        gd.Brush = (Brush)FindResource("GreenAlert");
      else
        gd.Brush = (Brush)FindResource("OrangeAlert");
    }

    private void OnSetTextChanged(System.Windows.DependencyPropertyChangedEventArgs e)
    {
      // The tuple items map one to one onto the triangles. For example, (1, 0, 2) gives green, red
      // and orange.
      System.Tuple<int, int, int> val = (System.Tuple<int, int, int>)e.NewValue;
      SetColor(ref TriangleOne, val.Item1);
      SetColor(ref TriangleTwo, val.Item2);
      SetColor(ref TriangleThree, val.Item3);
    }

    private void Security_MouseLeftButtonDown(object sender, System.Windows.Input.MouseButtonEventArgs e)
    {
      // Only presses on a Label start the drag command, and only while the left button is still
      // down.
      if (sender is Label)
      {
        if (e.LeftButton == MouseButtonState.Pressed)
        {
          if (SecurityInitiateDragAndDropCommand != null && SecurityInitiateDragAndDropCommand.CanExecute(null))
            SecurityInitiateDragAndDropCommand.Execute(null);
        }
      }
    }
  }

  /// <summary>
  /// Row model whose setters go through SetField for notification. SDOField attributes tag the
  /// mapped properties with numeric field ids.
  /// </summary>
  public class TopRowData : WPF.Common.ViewModelBase
  {
    public enum MovementColourRow
    {
      MovementNone,
      MovementCurrent,
      MovementMid,
      MovementLast
    };

    private string _Security = "";
    private string _Exchange = "";
    private string _IssuerName = "";
    private string _SecDesc = "";
    private List<string> _DataSources = new List<string>();
    private string _SelectedDataSource = "";
    private string _DataSourceBoard = "";
    private bool _UserShowDS = true;
    private bool _HasDS = false;
    private long _SecurityID = 0;
    private string _ReportType = "";
    private string _NewsFlag = "";
    private double _Movement = -1;
    private double _MidMovement = -1;
    private MovementColourRow _MovementColourMode = MovementColourRow.MovementNone;

    [ZALNORO.Client.Core.Cmd.Managed.SDOField((UInt16)4)]
    public string Security
    {
      // FullSecurity is derived from Security, so it is announced too, even when SetField finds no
      // change.
      set { SetField(ref _Security, value); RaisePropertyChanged("FullSecurity"); }
      get { return _Security; }
    }

    [ZALNORO.Client.Core.Cmd.Managed.SDOField((UInt16)5)]
    public string Exchange
    {
      set { SetField(ref _Exchange, value); RaisePropertyChanged("FullSecurity"); }
      get { return _Exchange; }
    }

		/// <summary>
		/// Gives IssuerName, then appends " - " and SecDesc when SecDesc is non-empty and differs
		/// from IssuerName ignoring case. "Issuer" with "ISSUER" gives "Issuer". "Issuer" with
		/// "Bond" gives "Issuer - Bond". An empty issuer with "Bond" gives "Bond".
		/// </summary>
		public string Description
		{
			get
      {
			  string desc = IssuerName;
			  if (!IssuerName.Equals( SecDesc, StringComparison.OrdinalIgnoreCase ) && SecDesc.Length > 0)
			  {
				  if (desc.Length > 0)
				    desc += " - ";

          desc += SecDesc;
			  }
			  return desc;
			}
		}

    [ZALNORO.Client.Core.Cmd.Managed.SDOField((UInt16)966)]
    public string IssuerName
    {
      set { SetField(ref _IssuerName, value); RaisePropertyChanged("Description"); }
      get { return _IssuerName; }
    }

    [ZALNORO.Client.Core.Cmd.Managed.SDOField((UInt16)1668)]
    public string SecDesc
    {
      set { SetField(ref _SecDesc, value); RaisePropertyChanged("Description"); }
      get { return _SecDesc; }
    }

    public string FullSecurity
    {
      get
      {
        // Both parts must be non-empty. "ABC" and "XY" give "ABC.XY"; if either part is empty the
        // result is "".
        if (Security.Length > 0 && Exchange.Length > 0)
          return Security + "." + Exchange;
        return "";
      }
    }

    public List<string> DataSources
    {
      get { return _DataSources; }
      // HasDS follows the list's count only when SetField reports a change, so it is refreshed on
      // assignment, not when the list is edited in place.
      set { if (SetField(ref _DataSources, value)) HasDS = value.Count > 0; }
    }

    [ZALNORO.Client.Core.Cmd.Managed.SDOField((UInt16)87)]
    public string SelectedDataSource
    {
      get { return _SelectedDataSource; }
      set
      {
        // The old value is captured before SetField overwrites it.
        string oldSelected = _SelectedDataSource;
        if (SetField(ref _SelectedDataSource, value))
        {
          // A request goes out only when switching between two non-empty sources. The first fill
          // from "" and a reset to "" (as in Clear) send nothing.
          if (oldSelected != null && oldSelected.Length > 0 && value != null && value.Length > 0)
          {
            var req = new ZALNORO.Client.Core.Cmd.Managed.SDO();
            req.Topic = ZALNORO.Client.Core.Cmd.Managed.FieldsAndTopics.SdoTopic.wmtTopFirstQuote;
            req.SetAtGrow(ZALNORO.Client.Core.Cmd.Managed.FieldsAndTopics.SdoField.SECURITY_FIELD, 0, Security);
            req.SetAtGrow(ZALNORO.Client.Core.Cmd.Managed.FieldsAndTopics.SdoField.SECORG_FIELD, 0, Exchange);
            // Send with new SelectedDataSource
            req.SetAtGrow(ZALNORO.Client.Core.Cmd.Managed.FieldsAndTopics.SdoField.SELECTEXCHANGE_FIELD, 0, value);
            // DataSourceBoard is read at send time, so it needs to be set before
            // SelectedDataSource for the request to carry the matching board.
            req.SetAtGrow(ZALNORO.Client.Core.Cmd.Managed.FieldsAndTopics.SdoField.SELECTEXCHANGEBOARD_FIELD, 0, DataSourceBoard);
            // resp is created empty and handed to the event's handlers. This setter does not read
            // it afterwards.
            var resp = new ZALNORO.Client.Core.Cmd.Managed.SDO();
            RequestCmdMesage(req, resp);
          }
        }

      }
    }

    [ZALNORO.Client.Core.Cmd.Managed.SDOField((UInt16)88)]
    public string DataSourceBoard
    {
      get { return _DataSourceBoard; }
      set
      {
        SetField(ref _DataSourceBoard, value);
      }
    }

    public bool UserShowDS
    {
      get { return _UserShowDS; }

      set
      {
        // VisualDisplayDS depends on this flag and on HasDS, so a change to either is announced
        // for it.
        if (SetField(ref _UserShowDS, value))
          RaisePropertyChanged("VisualDisplayDS");
      }
    }

    public bool HasDS
    {
      get { return _HasDS; }
      set
      {
        if (SetField(ref _HasDS, value))
          RaisePropertyChanged("VisualDisplayDS");
      }
    }

    public bool VisualDisplayDS
    {
      // True only when sources exist and the user has chosen to show them.
      get { return _HasDS && _UserShowDS; }
    }

    public delegate void RequestCmdMessage(ZALNORO.Client.Core.Cmd.Managed.SDO req, ZALNORO.Client.Core.Cmd.Managed.SDO resp);
    public event RequestCmdMessage RequestCmdMesage;

    [ZALNORO.Client.Core.Cmd.Managed.SDOField((UInt16)3)]
    public Int64 SecurityID
    {
      // Plain assignment with no change notification, unlike the other mapped properties.
      set { _SecurityID = value; }
      get { return _SecurityID; }
    }

    [ZALNORO.Client.Core.Cmd.Managed.SDOField((UInt16)1611)]
    public string ReportType
    {
      set
      {
        SetField(ref _ReportType, value);
      }
      get { return _ReportType; }
    }

    [ZALNORO.Client.Core.Cmd.Managed.SDOField((UInt16)8680)]
    public string NewsFlag
    {
      set
      {
        SetField(ref _NewsFlag, value);
      }

      get { return _NewsFlag; }
    }

    [ZALNORO.Client.Core.Cmd.Managed.SDOField((UInt16)9)]
    public double LastPrice { get; set; } = Double.MinValue;

    public double PreviousLastPrice { get; set; } = Double.MinValue;

    [ZALNORO.Client.Core.Cmd.Managed.SDOField((UInt16)17)]
    public double Movement
    {
      set { SetField(ref _Movement, value); }
      get { return _Movement; }
    }

    [ZALNORO.Client.Core.Cmd.Managed.SDOField((UInt16)11159)]
    public double MidMovement
    {
      set { SetField(ref _MidMovement, value); }
      get { return _MidMovement; }
    }

    [ZALNORO.Client.Core.Cmd.Managed.SDOField((UInt16)9096)]
    public MovementColourRow MovementColourMode
    {
      set
      {
        SetField(ref _MovementColourMode, value);
      }

      get
      {
        return _MovementColourMode;
      }
    }

    /// <summary>
    /// Resets go through the property setters, so bindings see each change. DataSourceBoard and
    /// UserShowDS are not reset. Setting SelectedDataSource to "" sends no request.
    /// </summary>
    public void Clear()
    {
      Security = "";
      Exchange = "";
      IssuerName = "";
      SecDesc = "";
      DataSources = new List<string>();
      SelectedDataSource = "";
      HasDS = false;
      SecurityID = 0;
      ReportType = "";
      NewsFlag = "";
      Movement = 0;
      MidMovement = 0;
      LastPrice = Double.MinValue;
      PreviousLastPrice = Double.MinValue;
      MovementColourMode = MovementColourRow.MovementNone;
    }
  }

  public class TitleFontSizeIncreaseConverter : System.Windows.Data.IValueConverter
  {
    private const double defaultTextSize = 14;
    private const double defaultTextSizeIncrease = 5;

    public object Convert(object value, System.Type targetType, object parameter, System.Globalization.CultureInfo culture)
    {
      // A null input gives the base size of 14.
      if (value == null)
      {
        return defaultTextSize;
      }
      // A non-double input is returned unchanged, so no increase is applied to it.
      if (!(value is double))
      {
        return value;
      }
      // A double gets 5 added. For example, 12 becomes 17.
      return double.Parse(value.ToString()) + defaultTextSizeIncrease;
    }

    public object ConvertBack(object value, System.Type targetType, object parameter, System.Globalization.CultureInfo culture)
    {
      // The conversion runs one way only, so a two-way binding must not use this converter.
      throw new System.NotSupportedException();
    }
  }
}
