/*
 * Shows market makers' quotes in two filtered lists, left and right, drawn from one shared
 * collection in its view model, and copies rows to the clipboard as text. The layout switches
 * between a star-sized empty state with a 400 minimum width and auto sizing whenever the
 * collection goes from empty to non-empty or back. BrokerHiliteConverter colours each row
 * background, highlighting the matching broker and alternating the rest. MarketMakersRow holds the
 * per-broker values mapped from SDO fields.
 */
using System;
using System.Collections.ObjectModel;
using System.Collections.Generic;
using System.Collections.Specialized;
using System.Text;
using System.Windows;
using System.Windows.Controls;
using System.Windows.Data;
using System.Windows.Input;
using System.Windows.Media;
using ZALNORO.Client.Core.Cmd.Managed;
using WPF.Common;
using FieldsAndTopics = ZALNORO.Client.Core.Cmd.Managed.FieldsAndTopics;

namespace WPF.Price.Depth
{
	/// <summary>
	/// Interaction logic for MarketMakerDepthGrid.xaml
	/// </summary>
	public partial class MarketMakerDepthGrid : UserControl
	{
		/// <summary>
		/// Set to true once the layout fits content, so the collection handler reacts only to
		/// transitions between empty and non-empty.
		/// </summary>
		private bool contentReceived;

        TimeFromInteger timeConverter = new TimeFromInteger();
        DivideByThousandConverter divideByThousandConverter = new DivideByThousandConverter();

		public MarketMakerDepthGrid()
		{
			this.MinWidth = 400;

			InitializeComponent();

			// The collection handler is attached only to the collection of this view model
			// instance.
			this.DataContext = new MarketMakersViewModel();

            (this.DataContext as MarketMakersViewModel).ObservableGridCollection.CollectionChanged += new NotifyCollectionChangedEventHandler(OnCollectionChanged);

			// Starts in the empty layout, which matches contentReceived being false.
			FitToNoContent();
		}

        private void OnCollectionChanged(object sender, NotifyCollectionChangedEventArgs e)
		{
            // The cast requires the sender to be an observable collection of exactly this pair
            // type.
            var list = (ObservableCollection<KeyValuePair<string, Tuple<MarketMakersRow, Group>>>)sender;

			// The first row added brings the count to 1 and fits the layout to content, and later
			// additions do nothing. Removing the last row returns to the empty layout.
			if (list.Count >= 1 && !contentReceived)
			{
				contentReceived = true;
				FitToContent();
			}
			else if (list.Count == 0 && contentReceived)
			{
				contentReceived = false;
				FitToNoContent();
			}
		}

		private void FitToNoContent()
		{
			this.MinWidth = 400;
			ContentRow.Height = new GridLength(1.0, GridUnitType.Star);
			ContentRow_1.Width = new GridLength(1.0, GridUnitType.Star);
			ContentRow_2.Width = new GridLength(1.0, GridUnitType.Star);
		}

		private void FitToContent()
		{
			this.MinWidth = 0;
			// NaN lets the main grid size to its content; FitToNoContent does not reset this
			// width.
			MarketMakersMainGrid.Width = float.NaN;
			ContentRow.Height = new GridLength(0.0, GridUnitType.Auto);
			ContentRow_1.Width = new GridLength(0.0, GridUnitType.Auto);
			ContentRow_2.Width = new GridLength(0.0, GridUnitType.Auto);
		}

        /// <summary>
        /// Each row carries its group in the tuple's second item, and the two filters split the one
        /// collection between the left and right lists.
        /// </summary>
        private void FilterLeftGrid(object sender, FilterEventArgs e)
        {
            var item = (KeyValuePair<string, Tuple<MarketMakersRow, Group>>)e.Item;
            e.Accepted = item.Value.Item2 == Group.Left;
        }
        private void FilterRightGrid(object sender, FilterEventArgs e)
        {
            var item = (KeyValuePair<string, Tuple<MarketMakersRow, Group>>)e.Item;
            e.Accepted = item.Value.Item2 == Group.Right;
        }

        /// <summary>
        /// Builds one line per row from both groups in collection order: the key, the bid and ask
        /// prices, the volumes through the divide-by-thousand converter and the time through the
        /// time converter. Formatting uses the invariant culture and ends each line with CRLF. An
        /// empty collection puts an empty string on the clipboard.
        /// </summary>
        private void CopyAll(object sender, RoutedEventArgs e)
        {
            var dataContext = (MarketMakersViewModel)this.DataContext;
            string copyText = "";
            foreach (var row in dataContext.ObservableGridCollection)
            {
                copyText += string.Format("{0} {1} - {2} {3} {4}\r\n",
                    row.Key,
                    row.Value.Item1.BidPrice,
                    row.Value.Item1.AskPrice,
                    divideByThousandConverter.Convert(new object[] { row.Value.Item1.BidVolume, row.Value.Item1.AskVolume }, typeof(string), null, System.Globalization.CultureInfo.InvariantCulture),
                    timeConverter.Convert(row.Value.Item1.UpdateTime, typeof(string), null, System.Globalization.CultureInfo.InvariantCulture)
                );
            }

            Clipboard.SetData(DataFormats.Text, copyText);
        }

        private void CopyCell(object sender, RoutedEventArgs e)
        {
            var menuItem = (MenuItem)sender;
            // A menu item whose row has gone holds the disconnected placeholder, and then nothing
            // is copied.
            if (menuItem.DataContext == BindingOperations.DisconnectedSource)
                return;

            var row = (KeyValuePair<string, Tuple<MarketMakersRow, Group>>)menuItem.DataContext;
            string copyText = "";
            // The command parameter picks the column, and an unknown name puts an empty string on
            // the clipboard.
            string index = (string)menuItem.CommandParameter;
            switch (index)
            {
                case "BrokerName":
                    copyText = row.Key;
                    break;
                case "Price":
                    copyText = string.Format("{0} - {1}", row.Value.Item1.BidPrice, row.Value.Item1.AskPrice);
                    break;
                case "Volume":
                    copyText = (string)divideByThousandConverter.Convert(new object[] { row.Value.Item1.BidVolume, row.Value.Item1.AskVolume }, typeof(string), null, System.Globalization.CultureInfo.InvariantCulture);
                    break;
                case "Time":
                    copyText = (string)timeConverter.Convert(row.Value.Item1.UpdateTime, typeof(string), null, System.Globalization.CultureInfo.InvariantCulture);
                    break;
                default:
                    break;
            }

            Clipboard.SetData(DataFormats.Text, copyText);
        }
    }

    /// <summary>
    /// Expects the broker to highlight, a control whose type is exactly ItemsControl (derived types
    /// fail the check) and the row pair; any other input gives transparent.
    /// </summary>
    public class BrokerHiliteConverter : IMultiValueConverter
    {
        public object Convert(object[] values, Type targetType, object parameter, System.Globalization.CultureInfo culture)
        {
            if (values == null
                || values.Length < 3
                || values[1] == null
                || !values[1].GetType().Equals(typeof(ItemsControl))
                || values[2] == null
                || !values[2].GetType().Equals(typeof(KeyValuePair<string, Tuple<MarketMakersRow, Group>>)))
            {
                return Colors.Transparent;
            }

            // A broker value that is not a string counts as empty, so no row is highlighted.
            string broker = (values[0] != null && values[0].GetType().Equals(typeof(string))) ? (string)values[0] : "";
            var parentContainer = (ItemsControl)values[1];
            var rowData = (KeyValuePair<string, Tuple<MarketMakersRow, Group>>)values[2];

            if (!string.IsNullOrEmpty(broker)
                && rowData.Key != null
                && string.Compare(rowData.Key, broker) == 0)
            {
                // Check if the standard text colour is bright or dark using a Alpha Saturation algorithm, RGB weightings are irrelevant here as text is monochrome
                Color cBackground = (Color)parentContainer.FindResource("Colors.Command.TextStandard");
                System.Drawing.Color sColour = System.Drawing.Color.FromArgb(cBackground.A, cBackground.R, cBackground.G, cBackground.B);
                bool bBright = (sColour.GetBrightness() >= 0.5);

                return new System.Windows.Media.BrushConverter().ConvertFromString(bBright ? "#22721C" : "#7BD241") as SolidColorBrush;
            }
            else if (((ListCollectionView)parentContainer.Items.SourceCollection).IndexOf(rowData) % 2 != 1)
            {
                return parentContainer.FindResource("Brushes.Command.CellAlternative1Background");
            }
            else
            {
                return parentContainer.FindResource("Brushes.Command.CellBackground");
            }
        }

        /// <summary>
        /// Returns DoNothing for all three bindings, so edits never flow back to the sources.
        /// </summary>
        public virtual object[] ConvertBack(object value, Type[] targetTypes, object parameter, System.Globalization.CultureInfo culture)
        {
            // method not implemented
            return new object[] { Binding.DoNothing, Binding.DoNothing, Binding.DoNothing};
        }
    }

    [ValueConversion(typeof(SolidColorBrush), typeof(Color))]
    public class BrushToColorConverter : IValueConverter
    {
        public object Convert(object value, Type targetType, object parameter, System.Globalization.CultureInfo culture)
        {
            if (!(value is SolidColorBrush))
                return null;
            // Returns the colour as its hex text, such as #AARRGGBB, rather than a Color, and
            // input that is not a brush gives null.
            return ((SolidColorBrush)value).Color.ToString();
        }

        public object ConvertBack(object value, Type targetType, object parameter, System.Globalization.CultureInfo culture)
        {
            throw new NotSupportedException();
        }
    }

	/// <summary>
	/// Holds one broker's quote, with each property filled from the SDO field named in its
	/// attribute.
	/// </summary>
	public class MarketMakersRow : ViewModelBase
    {
        [SDOField(FieldsAndTopics.SdoField.NUM_BROKER_NO)]
        public int BrokerNumber { get; set; }

        [SDOField(FieldsAndTopics.SdoField.SZ_BROKER_CODE)]
        public string BrokerName { get; set; }

        [SDOField(FieldsAndTopics.SdoField.NUM_BROKER_TYPE)]
        public int OrderType { get; set; }

        [SDOField(FieldsAndTopics.SdoField.NUM_BID_PRICE)]
        public double BidPrice { get; set; }

        [SDOField(FieldsAndTopics.SdoField.NUM_ASK_PRICE)]
        public double AskPrice { get; set; }

        [SDOField(FieldsAndTopics.SdoField.NUM_BID_VOLUME)]
        public int BidVolume { get; set; }

        [SDOField(FieldsAndTopics.SdoField.NUM_ASK_VOLUME)]
        public int AskVolume { get; set; }

        [SDOField(FieldsAndTopics.SdoField.DT_REPORT_TIME)]
        public long UpdateTime { get; set; }
    }
}
