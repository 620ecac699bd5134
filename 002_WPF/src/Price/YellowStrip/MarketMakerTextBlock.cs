/*
 * Shows a list of market maker names inside its parent Label, cut down to fit the Label's inner
 * size, and highlights the MyBrokerName entry with a larger white-on-colour run. Loaded, the
 * container's SizeChanged and any change to MarketMakersList, CompactView or MyBrokerName all run
 * the same two steps. GetTrimmedString measures candidate text with FormattedText and drops names
 * until it fits, then HighlightMarketMakerBroker rebuilds Inlines from that Text. Single-row mode
 * joins names with a comma and space and trims from the end, or from the start when IsReversed;
 * compact mode stacks one name per line and trims from the bottom. The extra width and height of
 * the highlighted name are cached per font size and added to each measurement that contains the
 * name.
 */
using System;
using System.Collections.Generic;
using System.Linq;
using System.Windows.Controls;
using System.Windows;
using System.Windows.Media.TextFormatting;
using System.Windows.Media;
using System.Windows.Documents;

namespace WPF.Price.YellowStrip
{
    public class MarketMakerTextBlock : TextBlock
    {
        #region Fields

        #region DependencyProperty fields

        /// <summary>
        /// Replacing the list raises DPPropertyChanged, but adding to or removing from the existing
        /// list does not, since List&lt;string&gt; raises no change notification. The metadata
        /// default is one list instance shared by all controls; the constructor gives each control
        /// its own list.
        /// </summary>
        public static readonly DependencyProperty MarketMakerListProperty = DependencyProperty.Register("MarketMakersList",
            typeof(List<string>), typeof(MarketMakerTextBlock), new PropertyMetadata(new List<string>(), DPPropertyChanged));

        /// <summary>
        /// Makes GetTrimmedString use GetCompactString instead of GetSingleRowString.
        /// </summary>
        public static readonly DependencyProperty CompactViewProperty = DependencyProperty.Register("CompactView", typeof(bool),
            typeof(MarketMakerTextBlock), new PropertyMetadata(DPPropertyChanged));

        public static readonly DependencyProperty MyBrokerNameProperty = DependencyProperty.Register("MyBrokerName",
            typeof(string), typeof(MarketMakerTextBlock), new PropertyMetadata(DPPropertyChanged));

        #endregion

        #region INotifyPropertyChanged

        /// <summary>
        /// Raised by SetField when one of the CLR properties below changes value.
        /// </summary>
        public event System.ComponentModel.PropertyChangedEventHandler PropertyChanged;

        #endregion

        #region Private Fields

        /// <summary>
        /// _Delimiter is the separator searched for when trimming. WholeDelimiter appends
        /// _WholeDelimiter to it, so names are joined with ", " by default.
        /// </summary>
        private string _Delimiter = ",";
        private string _WholeDelimiter = " ";
        private string _CompactDilimiter = Environment.NewLine;
        private string _TrimmingString = "...";

        private Label _container;
        /// <summary>
        /// Set by the trimming methods. IsTrimmingString is true when the shown text lost names.
        /// NeedsCompactView becomes true when not even one name fits on a single row, and
        /// CheckCompactMode is the only place that clears it.
        /// </summary>
        private bool _IsTrimmingString;
        private bool _NeedsCompactView;
        private bool _IsReversed;

        private SolidColorBrush _OnlyMMBrokerColor;
        private SolidColorBrush _OneOfManyMMBrokerColor;

        /// <summary>
        /// Scale for the highlighted name. The result is rounded, so FontSize 12 gives
        /// Math.Round(14.004) = 14.
        /// </summary>
        private const double HighlightedBrokerFontSizeFactor = 1.167;

        #endregion

        #endregion

        #region Properties

        #region Dependency Properties

        public List<string> MarketMakersList
        {
            get { return (List<string>)GetValue(MarketMakerListProperty); }
            set { SetValue(MarketMakerListProperty, value); }
        }

        private static void DPPropertyChanged(DependencyObject d, DependencyPropertyChangedEventArgs e)
        {
            // Until Loaded has stored the container, GetTrimmedString returns an empty string, so
            // changes made before load leave Text empty.
            MarketMakerTextBlock tb = (d as MarketMakerTextBlock);
            tb.UpdateText();
        }

        public bool CompactView
        {
            get { return (bool)GetValue(CompactViewProperty); }
            set { SetValue(CompactViewProperty, value); }
        }

        public string MyBrokerName
        {
            get { return (string)GetValue(MyBrokerNameProperty); }
            set { SetValue(MyBrokerNameProperty, value); }
        }

        #endregion

        public bool IsTrimmingString
        {
            get
            { return _IsTrimmingString; }
            set
            {
                SetField(ref _IsTrimmingString, value);
            }
        }

        public bool NeedsCompactView
        {
            get
            { return _NeedsCompactView; }
            set
            {
                SetField(ref _NeedsCompactView, value);
            }
        }

        public bool IsReversed
        {
            get
            { return _IsReversed; }
            set
            {
                SetField(ref _IsReversed, value);
            }
        }

        public string Delimiter
        {
            get
            { return _Delimiter; }
            set
            {
                SetField(ref _Delimiter, value);
            }
        }

        public string WholeDelimiter
        {
            // The getter returns Delimiter followed by the suffix, while the setter replaces only
            // the suffix. The join separator therefore always starts with Delimiter, which lets
            // GetSingleRowString skip WholeDelimiter.Length characters after a found Delimiter.
            get
            { return Delimiter + _WholeDelimiter; }
            set
            {
                SetField(ref _WholeDelimiter, value);
            }
        }

        public string CompactDilimiter
        {
            get
            { return _CompactDilimiter; }
            set
            {
                SetField(ref _CompactDilimiter, value);
            }
        }

        public string TrimmingString
        {
            get
            { return _TrimmingString; }
            set
            {
                SetField(ref _TrimmingString, value);
            }
        }

        public SolidColorBrush OnlyMMBrokerColor
        {
            get
            { return _OnlyMMBrokerColor; }
            set
            {
                SetField(ref _OnlyMMBrokerColor, value);
            }
        }        
        
        public SolidColorBrush OneOfManyMMBrokerColor
        {
            get
            { return _OneOfManyMMBrokerColor; }
            set
            {
                SetField(ref _OneOfManyMMBrokerColor, value);
            }
        }        

        /// <summary>
        /// Cache filled by CalculateHighlightedMyBrokerSizeDifference: the font size last measured,
        /// and the extra width and height the highlighted name needs at that size.
        /// </summary>
        public double LastFontSize {get; set;}
        
        public double WidthDiffOfHighliggtedRegularMyBroker {get; set;}
        
        public double HightDiffOfHighliggtedRegularMyBroker {get; set;}

        #endregion

        #region INotifyPropertyChanged Implementattion
        /// <summary>
        /// Raises a PropertyChanged event for the specified property.
        /// </summary>
        /// <param name="propertyName">The name of the changed property or null to raise an event for multiple changes.</param>
        protected void RaisePropertyChanged([System.Runtime.CompilerServices.CallerMemberName] string propertyName = "")
        {
            if (PropertyChanged != null)
                PropertyChanged(this, new System.ComponentModel.PropertyChangedEventArgs(propertyName));
        }

        /// <summary>
        /// Used for property values setting in your View-Models.
        /// Automatically raises the PropertyChanged event if the value changed, and returns true to indicate the change.
        /// </summary>
        protected bool SetField<T>(ref T field, T value, [System.Runtime.CompilerServices.CallerMemberName] string propertyName = "")
        {
            if (EqualityComparer<T>.Default.Equals(field, value))
                return false;
            field = value;
            RaisePropertyChanged(propertyName);
            return true;
        }

        #endregion
        public MarketMakerTextBlock()
        {
            // Gives this instance its own list rather than the metadata default. The assignment
            // also runs DPPropertyChanged, which sets empty Text before load.
            MarketMakersList = new List<string>();

            Loaded += PathTrimmingTextBlock_Loaded;
        }

        void PathTrimmingTextBlock_Loaded(object sender, RoutedEventArgs e)
        {
            // The parent must be a Label: a missing parent throws InvalidOperationException, and
            // any other parent type fails the cast below.
            if (Parent == null)
                throw new InvalidOperationException("MarketMakerTextBlock must have a container such as a Label that will control the size.");

            _container = (Label)Parent;
            // Unsubscribing first keeps a single SizeChanged handler when Loaded fires more than
            // once.
            _container.SizeChanged -= Container_SizeChanged;
            _container.SizeChanged += Container_SizeChanged;

            // On load the text is set and the broker name is highlighted.
            Text = GetTrimmedString();
            HighlightMarketMakerBroker();
        }

        void Container_SizeChanged(object sender, SizeChangedEventArgs e)
        {
            Text = GetTrimmedString();
            HighlightMarketMakerBroker();
        }

        private void HighlightMarketMakerBroker()
        {
            // Splits Text at the first occurrence of MyBrokerName and rebuilds Inlines as up to
            // three runs. Example: Text "AA, ME, BB" with MyBrokerName "ME" gives "AA, ", a
            // highlighted " ME " and ", BB". The OnlyMMBrokerColor background is used when Text is
            // exactly the name, OneOfManyMMBrokerColor otherwise. If the name is absent, the plain
            // Text set by the caller stays.
            if(string.IsNullOrEmpty(MyBrokerName))
                return;

            var TextLength = Text.Length;
            if(TextLength <= 0)
                return;
            
            var MyBrokerIndex = Text.IndexOf(MyBrokerName);
            if(MyBrokerIndex < 0)
                return;

            var MyBrokerLength = MyBrokerName.Length;
            
            var StringBeginToMyBroker = Text.Substring(0, MyBrokerIndex);
            var MyBrokerToStringEnd = Text.Substring(MyBrokerIndex + MyBrokerLength, TextLength - (MyBrokerIndex + MyBrokerLength));

            Inlines.Clear();
            AddRunsToInlines(StringBeginToMyBroker);
            AddRunsToInlines(" " + MyBrokerName + " " , TextLength == MyBrokerLength ? OnlyMMBrokerColor : OneOfManyMMBrokerColor);
            AddRunsToInlines(MyBrokerToStringEnd);
        }

       private void AddRunsToInlines(string textToAdd, SolidColorBrush color = null)
       {
           // Empty segments add no run. A brush marks the highlighted run, which gets that
           // background, white light text and the scaled font size.
           if(textToAdd.Length <= 0)
               return;
           
           Run runToAdd = new Run();
           runToAdd.Text = textToAdd;

           if(color != null)
           {
               runToAdd.Background = color;
               runToAdd.FontSize = Math.Round(FontSize * HighlightedBrokerFontSizeFactor);
               runToAdd.FontWeight = FontWeights.Light;
               runToAdd.Foreground = Brushes.White;
           }
           
           Inlines.Add(runToAdd);
       }  
        public void UpdateText()
        {
            Text = GetTrimmedString();
            HighlightMarketMakerBroker();
            
        }


        private void CheckCompactMode()
        {
            // Only ever clears NeedsCompactView. It measures three four-character names with
            // delimiters and a trailing ellipsis; if that sample fits the container's inner width,
            // a single row counts as usable again.
            if (!NeedsCompactView)
                return;

            const string FourChars = "ABCD";
            string FormattedString = FourChars + WholeDelimiter + FourChars + WholeDelimiter + FourChars + "...";

            Typeface typeFace = new Typeface(this.FontFamily, this.FontStyle, this.FontWeight, this.FontStretch);
            FormattedText formattedText = new FormattedText(FormattedString, System.Globalization.CultureInfo.CurrentCulture, FlowDirection, typeFace, FontSize, Foreground);
            if(formattedText.Width < _container.ActualWidth - _container.Padding.Left - _container.Padding.Right)
            {
                NeedsCompactView = false;
            }
        }

        private void CalculateHighlightedMyBrokerSizeDifference()
        {
            // Measurement is redone only when FontSize differs from LastFontSize. The highlighted
            // text is the name padded with two spaces per side at the scaled size, compared with
            // the bare name at FontSize.
            if(string.IsNullOrEmpty(MyBrokerName))
                return;

            if(FontSize != LastFontSize)
            {
                Typeface typeFace = new Typeface(this.FontFamily, this.FontStyle, this.FontWeight, this.FontStretch);
                FormattedText formattedTextMyBroker = new FormattedText(MyBrokerName, System.Globalization.CultureInfo.CurrentCulture, FlowDirection, typeFace, FontSize, Foreground);
                FormattedText formattedTextHighligtedMyBroker = new FormattedText("  " + MyBrokerName + "  " , System.Globalization.CultureInfo.CurrentCulture, FlowDirection, typeFace , Math.Round(FontSize * HighlightedBrokerFontSizeFactor), Foreground);
                
                WidthDiffOfHighliggtedRegularMyBroker = formattedTextHighligtedMyBroker.Width - formattedTextMyBroker.Width;
                HightDiffOfHighliggtedRegularMyBroker = formattedTextHighligtedMyBroker.Height - formattedTextMyBroker.Height;
                LastFontSize = FontSize;
            }
        }

        private string GetSingleRowString()
        {
            // Shrinks a single row one name at a time until it fits. Example with names A, B, C
            // not reversed: "A, B, C" becomes "A, B...", then "A...", then "..." with
            // NeedsCompactView set, then an empty string. Reversed, the list is joined as "C, B,
            // A" and trimmed from the front: "...B, A", then "...A".
            List<string> reversedMMList = new List<string>(MarketMakersList);
            // The list is copied before Reverse, so MarketMakersList itself keeps its order.
            if (IsReversed)
                reversedMMList.Reverse();

            string s = String.Join(WholeDelimiter, reversedMMList.ToArray());

            Typeface typeFace = new Typeface(this.FontFamily, this.FontStyle, this.FontWeight, this.FontStretch);
            bool isFormattedTextFits = false;

            IsTrimmingString = false;

            double containerWidth = _container.ActualWidth - _container.Padding.Left - _container.Padding.Right;
            CalculateHighlightedMyBrokerSizeDifference();
            int wholeDelimiterlength = WholeDelimiter.Length;
            do
            {
                FormattedText formattedText = new FormattedText(s, System.Globalization.CultureInfo.CurrentCulture, FlowDirection, typeFace, FontSize, Foreground);
                // The highlight's extra width counts only while the name is still in s, since
                // names trimmed away are not highlighted.
                isFormattedTextFits = formattedText.Width + ((!string.IsNullOrEmpty(MyBrokerName)) && s.IndexOf(MyBrokerName) >= 0? WidthDiffOfHighliggtedRegularMyBroker : 0)
                                            < containerWidth;
                {
                    if (!isFormattedTextFits)
                    {
                        IsTrimmingString = true;

                        // Trimming cuts at the last Delimiter, or the first when reversed. The
                        // ellipsis contains no Delimiter, so each pass cuts at one more Delimiter
                        // of the real names.
                        int indexOfDelimiter = IsReversed ? s.IndexOf(Delimiter) : s.LastIndexOf(Delimiter); 
                        if (indexOfDelimiter >= 0)
                        {
                            if (IsReversed)
                            {
                                s = TrimmingString + s.Substring(indexOfDelimiter + wholeDelimiterlength, s.Length - indexOfDelimiter - wholeDelimiterlength);
                            }
                            else
                            {
                                s = s.Substring(0, indexOfDelimiter) + TrimmingString;
                            }
                        }
                        else if (s.Length > 0 && !s.Equals(TrimmingString))
                        {
                            // Once no delimiter is left, the remaining name is replaced by the
                            // ellipsis alone. If even that does not fit, or s is already empty,
                            // the row is given up and an empty string returned.
                            NeedsCompactView = true;
                            s = TrimmingString;
                        }
                        else
                        {
                            NeedsCompactView = true;
                            IsTrimmingString = false;
                            return s = String.Empty;
                        }
                    }
                }
            } while (!isFormattedTextFits);

            return s;   

        }

        private string GetCompactString()
        {
            // Stacks names one per line, ignoring IsReversed, then fits width first and height
            // second. FormattedText's width is that of its widest line, so a list that is too wide
            // falls back to the ellipsis alone, or to an empty string if even that is too wide.
            string s = String.Join(CompactDilimiter, MarketMakersList.ToArray());
            Typeface t = new Typeface(this.FontFamily, this.FontStyle, this.FontWeight, this.FontStretch);
            bool isFormattedTextFits = false;

            IsTrimmingString = false;

            double containerWidth = _container.ActualWidth - _container.Padding.Left - _container.Padding.Right;
            CalculateHighlightedMyBrokerSizeDifference();
            FormattedText formattedTextInit = new FormattedText(s, System.Globalization.CultureInfo.CurrentCulture, FlowDirection, t, FontSize, Foreground);
            isFormattedTextFits = formattedTextInit.Width + ((!string.IsNullOrEmpty(MyBrokerName)) && s.IndexOf(MyBrokerName) >= 0? WidthDiffOfHighliggtedRegularMyBroker : 0) < containerWidth;

            // A list whose whole joined text equals the trimming string and does not fit is given
            // up at once.
            if(!isFormattedTextFits && s.Equals(TrimmingString))
            {
                IsTrimmingString = false;
                return String.Empty;
            }

            if (!isFormattedTextFits)
            {
                IsTrimmingString = true;
                s = TrimmingString;
                FormattedText formattedText = new FormattedText(s, System.Globalization.CultureInfo.CurrentCulture, FlowDirection, t, FontSize, Foreground);
                isFormattedTextFits = formattedText.Width + ((!string.IsNullOrEmpty(MyBrokerName)) && s.IndexOf(MyBrokerName) >= 0? WidthDiffOfHighliggtedRegularMyBroker : 0) < containerWidth;
                if(!isFormattedTextFits)
                {
                    IsTrimmingString = false;
                    return String.Empty;
                }
            }

            double containerHeight  = _container.ActualHeight - _container.Padding.Top - _container.Padding.Bottom;
            // Drops lines from the bottom until the height fits. Example with lines A, B, C: they
            // become A, B, "..."; on the next pass the trailing ellipsis line is removed before
            // cutting, giving A, "..."; then "..." alone; then an empty string.
            do
            {
                FormattedText formattedText = new FormattedText(s, System.Globalization.CultureInfo.CurrentCulture, FlowDirection, t, FontSize, Foreground);
                isFormattedTextFits = formattedText.Height + ((!string.IsNullOrEmpty(MyBrokerName)) && s.IndexOf(MyBrokerName) >= 0? HightDiffOfHighliggtedRegularMyBroker : 0) < containerHeight;
                {
                    if (!isFormattedTextFits)
                    {
                        IsTrimmingString = true;

                        int indexOfDelimiter = s.LastIndexOf(CompactDilimiter);
                        // A trailing newline plus ellipsis from an earlier pass is removed before
                        // the next cut, so the ellipsis line never counts as a name.
                        if(indexOfDelimiter >= 0 && s.Substring(indexOfDelimiter, s.Length - indexOfDelimiter).Equals(CompactDilimiter + TrimmingString))
                        {
                            s = s.Substring(0, indexOfDelimiter);    
                            indexOfDelimiter = s.LastIndexOf(CompactDilimiter);
                        }
                        
                        if (indexOfDelimiter >= 0)
                        {
                            s = s.Substring(0, indexOfDelimiter) + CompactDilimiter + TrimmingString;
                        }
                        else if (s.Length > 0 && !s.Equals(TrimmingString))
                        {
                            s = TrimmingString;
                        }
                        else
                        {
                            IsTrimmingString = false;
                            return s = String.Empty;
                        }
                    }
                }
            } while (!isFormattedTextFits);

            return s;
        }

        private string GetTrimmedString()
        {
            // Returns empty until the container exists and has a nonzero measured width and
            // height, which covers property changes before Loaded and before the first layout.
            if (_container == null || _container.ActualWidth == 0 || _container.ActualHeight == 0)
                return "";

            string s = "";
            if (CompactView)
            {
                s = GetCompactString();
            }
            else
            {
                s = GetSingleRowString();
            }
            // CheckCompactMode runs after either mode, so NeedsCompactView follows the current
            // font and width even while CompactView is on.
            CheckCompactMode();
            return s;
        }

        public string GetUnformatedString()
        {
            // Gives the full list in its original order, joined as a single row with no trimming
            // or reversing.
            return String.Join(WholeDelimiter, MarketMakersList.ToArray());
        }

    }
}
