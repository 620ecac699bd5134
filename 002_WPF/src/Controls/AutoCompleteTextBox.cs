/*
 * Turns a ComboBox into a type-ahead box. The template's "AutoTextBox" TextBox takes the typing,
 * and each user edit is copied into TypedText and Text and passed to TextChangeCommand. When the
 * items then change while nothing is selected, the drop-down opens and the first item is written
 * after the typed text, with its extra part selected. Two flags keep that write from being read
 * back as typing. Return, or closing the drop-down on a selected item, runs AutoTextSearchCommand,
 * while Up and Down move through the open list. Loaded finds the text box and attaches the
 * handlers, and Unloaded detaches the property listeners. Two small TextBox subclasses follow: one
 * skips drag-and-drop handling, the other accepts only digits with one decimal point.
 */
using System;
using System.Collections.Specialized;
using System.ComponentModel;
using System.Windows;
using System.Windows.Controls;
using System.Windows.Input;
using System.Windows.Media;
using System.Windows.Threading;

namespace WPF.Controls
{
    /// <summary>
    /// Loaded looks the text box up by this name, and the rest of the class uses AutoTextBox
    /// directly once Loaded has set it.
    /// </summary>
    [TemplatePart(Name = "AutoTextBox", Type = typeof(System.Windows.Controls.TextBox))]
    public class AutoCompleteTextBox : ComboBox
    {
        #region Attributes

        /// <summary>
        /// These are kept so that Unloaded removes the same value-changed listeners that Loaded
        /// added on ComboBox.Text and ItemsSource.
        /// </summary>
        private DependencyPropertyDescriptor dpdTextProperty;
        private DependencyPropertyDescriptor dpdItemSource;
        #endregion Attributes

        #region AutoCompleteTextBox Dependency Properties

        /// <summary>
        /// ExecuteSearch runs this with a null parameter, and only when CanExecute(null) is true;
        /// with no command bound, Return and drop-down choices trigger no search.
        /// </summary>
        public static readonly DependencyProperty AutoTextSearchCommandProperty = DependencyProperty.Register("AutoTextSearchCommand", typeof(ICommand),
                                                              typeof(AutoCompleteTextBox), new UIPropertyMetadata(null));

        public ICommand AutoTextSearchCommand
        {
            get { return (ICommand)GetValue(AutoTextSearchCommandProperty); }
            set { SetValue(AutoTextSearchCommandProperty, value); }
        }

        public static readonly DependencyProperty TextChangeCommandProperty = DependencyProperty.Register("TextChangeCommand", typeof(ICommand),
                                                              typeof(AutoCompleteTextBox), new UIPropertyMetadata(null));

        public ICommand TextChangeCommand
        {
            get { return (ICommand)GetValue(TextChangeCommandProperty); }
            set { SetValue(TextChangeCommandProperty, value); }
        }

        /// <summary>
        /// Holds the last text the user produced, without any completed suffix, because completion
        /// writes are suppressed before they reach textBox_TextChanged. Comparing its length with
        /// the new text is how a deletion is told from an insertion.
        /// </summary>
        public string TypedText { get; set; } = "";

        /// <summary>
        /// Copied into the text box only in AutoCompleteTextBox_Loaded and there is no change
        /// callback, so a later value takes effect at the next Loaded; 0 is TextBox's no-limit
        /// value.
        /// </summary>
        public static readonly DependencyProperty MaxLengthProperty =
                                           DependencyProperty.Register("MaxLength", typeof(int), typeof(AutoCompleteTextBox),
                                           new UIPropertyMetadata(0));

        public int MaxLength
        {
            get { return (int)GetValue(MaxLengthProperty); }
            set { SetValue(MaxLengthProperty, value); }
        }

        public static readonly DependencyProperty CharacterCasingProperty =
                                                    DependencyProperty.RegisterAttached("CharacterCasing",
                                                                                         typeof(CharacterCasing),
                                                                                         typeof(AutoCompleteTextBox),
                                                                                         new UIPropertyMetadata(CharacterCasing.Normal,
                                                                                             OnCharacterCasingChanged));
        public static CharacterCasing GetCharacterCasing(AutoCompleteTextBox autoCompleteTextBox)
        {
            return (CharacterCasing)autoCompleteTextBox.GetValue(CharacterCasingProperty);
        }

        public static void SetCharacterCasing(AutoCompleteTextBox autoCompleteTextBox, CharacterCasing value)
        {
            autoCompleteTextBox.SetValue(CharacterCasingProperty, value);
        }

        // Using a DependencyProperty as the backing store for ButtonForeground.  This enables animation, styling, binding, etc...
        public static readonly DependencyProperty ButtonBackgroundProperty =
            DependencyProperty.Register("ButtonBackground", typeof(Brush), typeof(AutoCompleteTextBox), new UIPropertyMetadata(null));
        public static readonly DependencyProperty ButtonForegroundProperty =
            DependencyProperty.Register("ButtonForeground", typeof(Brush), typeof(AutoCompleteTextBox), new UIPropertyMetadata(null));

        public Brush ButtonBackground
        {
            get
            {
                return (Brush)GetValue(ButtonBackgroundProperty);

            }
            set
            {
                SetValue(ButtonBackgroundProperty, value);
            }
        }

        public Brush ButtonForeground
        {
            get

            {
                return (Brush)GetValue(ButtonForegroundProperty);

            }
            set
            {
                SetValue(ButtonForegroundProperty, value);
            }
        }

        #endregion

        /// <summary>
        /// AutoTextBox is only found in Loaded, so before load the value is applied by a one-shot
        /// Loaded handler. Removing before adding stops repeated changes before load from stacking
        /// copies of that handler.
        /// </summary>
        private static void OnCharacterCasingChanged(DependencyObject o, DependencyPropertyChangedEventArgs e)
        {
            if (!(o is AutoCompleteTextBox autoCompleteTextBox))
            {
                return;
            }
            if (autoCompleteTextBox.IsLoaded)
            {
                autoCompleteTextBox.AutoTextBox.CharacterCasing = GetCharacterCasing(autoCompleteTextBox);
            }
            else
            {
                autoCompleteTextBox.Loaded -= new RoutedEventHandler(OnAutoCompleteTextBoxLoaded);
                autoCompleteTextBox.Loaded += new RoutedEventHandler(OnAutoCompleteTextBoxLoaded);
            }
        }

        /// <summary>
        /// Detaches itself after one use. It is added after the constructor's Loaded handler, and
        /// WPF calls one element's handlers in the order they were added, so AutoTextBox has
        /// already been looked up.
        /// </summary>
        private static void OnAutoCompleteTextBoxLoaded(object sender, RoutedEventArgs e)
        {
            if (!(sender is AutoCompleteTextBox autoCompleteTextBox))
            {
                return;
            }
            autoCompleteTextBox.AutoTextBox.CharacterCasing = GetCharacterCasing(autoCompleteTextBox);
            autoCompleteTextBox.Loaded -= new RoutedEventHandler(OnAutoCompleteTextBoxLoaded);
        }
        /// <summary>
        /// Only AutoCompleteTextBox_Loaded assigns this, so it stays null until the first Loaded.
        /// </summary>
        public static readonly DependencyProperty AutoTextBoxProperty =
            DependencyProperty.Register("AutoTextBox", typeof(System.Windows.Controls.TextBox), typeof(AutoCompleteTextBox));
        public System.Windows.Controls.TextBox AutoTextBox
        {
            get { return GetValue(AutoTextBoxProperty) as System.Windows.Controls.TextBox; }
            private set
            {
                SetValue(AutoTextBoxProperty, value);
            }
        }


        /// <summary>
        /// The style dictionary is found by a relative pack path built from this assembly's name.
        /// Turning IsTextSearchEnabled off stops the ComboBox's own prefix search from selecting
        /// items while the user types, since any selection makes textBox_TextChanged ignore edits.
        /// </summary>
        public AutoCompleteTextBox()
        {
            this.Resources = new ResourceDictionary() { Source = new Uri("/" + this.GetType().Assembly.GetName().Name + ";component/Controls/AutoCompleteBox/AutoCompleteBoxStyle.xaml", UriKind.Relative) };
            this.IsTextSearchEnabled = false;
            this.Loaded += new RoutedEventHandler(AutoCompleteTextBox_Loaded);
            this.Unloaded += (s, e) =>
            {
                dpdTextProperty.RemoveValueChanged(this, ComboTextChangeEvent);
                dpdItemSource.RemoveValueChanged(this, ItemSourceChangedEvent);
            };
        }

        private void AutoCompleteTextBox_Loaded(object sender, RoutedEventArgs e)
        {
            // Loaded can fire again after an Unloaded, so each handler below is removed first, or
            // on Unloaded, and is attached once.
            this.AutoTextBox = this.Template.FindName("AutoTextBox", this) as System.Windows.Controls.TextBox;
            if (AutoTextBox != null)
            {
                this.AutoTextBox.AutoWordSelection = false;
                this.AutoTextBox.TextChanged -= new TextChangedEventHandler(textBox_TextChanged);
                this.AutoTextBox.TextChanged += new TextChangedEventHandler(textBox_TextChanged);
                this.AutoTextBox.MaxLength = this.MaxLength;
                this.AutoTextBox.PreviewKeyDown -= new KeyEventHandler(TextBox_PreviewKeyDown);
                this.AutoTextBox.PreviewKeyDown += new KeyEventHandler(TextBox_PreviewKeyDown);
            }
            this.DropDownClosed -= new EventHandler(AutoCompleteTextBox_DropDownClosed);
            this.DropDownClosed += new EventHandler(AutoCompleteTextBox_DropDownClosed);

            // add value changed event 
            dpdTextProperty = DependencyPropertyDescriptor.FromProperty(ComboBox.TextProperty, typeof(ComboBox));
            // Fires on every Text change, including those made by textBox_TextChanged and
            // ExecuteSearch; ComboTextChangeEvent returns early when the text box already holds
            // that text.
            dpdTextProperty.AddValueChanged(this, ComboTextChangeEvent);

            dpdItemSource = DependencyPropertyDescriptor.FromProperty(ItemsControl.ItemsSourceProperty, typeof(ComboBox));
            dpdItemSource.AddValueChanged(this, ItemSourceChangedEvent);
        }

        private void ItemSourceChangedEvent(object sender, EventArgs e)
        {
            this.Reset();
        }

        /// <summary>
        /// Only a close with an item selected counts as a choice. ExecuteSearch sets SelectedIndex
        /// to -1 before closing the list, so the close it causes does not run the search again.
        /// </summary>
        private void AutoCompleteTextBox_DropDownClosed(object sender, EventArgs e)
        {
            if (this.SelectedIndex >= 0)
            {
                this.ExecuteSearch();
            }
        }

        /// <summary>
        /// Up and Down move SelectedIndex by one within the open list, so Up at 0 and Down on the
        /// last item do nothing. Any other key with the list open clears the selection first, so
        /// the coming edit is treated as typing by textBox_TextChanged. e.Handled is never set, so
        /// normal key handling still follows.
        /// </summary>
        private void TextBox_PreviewKeyDown(object sender, KeyEventArgs e)
        {
            switch (e.Key)
            {
                case Key.Up:
                    {
                        if (this.IsDropDownOpen && this.SelectedIndex > 0)
                        {
                            this.SelectedIndex = this.SelectedIndex - 1;
                        }
                        break;
                    }

                case Key.Return:
                    {
                        ExecuteSearch();
                        break;
                    }

                case Key.Down:
                    {
                        if (this.IsDropDownOpen && this.SelectedIndex < this.Items.Count - 1)
                        {
                            this.SelectedIndex = this.SelectedIndex + 1;
                        }
                        break;
                    }

                default:
                    {
                        if (this.IsDropDownOpen == true)
                        {
                            this.SelectedIndex = -1;
                        }
                        break;
                    }
            };

        }

        /// <summary>
        /// Selection is cleared before Text is copied from the text box. The caret move is queued
        /// with BeginInvoke, and Select at Text.Length leaves the caret at the end with nothing
        /// selected.
        /// </summary>
        private void ExecuteSearch()
        {
            if (this.AutoTextSearchCommand != null && this.AutoTextSearchCommand.CanExecute(null))
            {
                this.SelectedIndex = -1;
                this.Text = this.AutoTextBox.Text;

                this.Dispatcher.BeginInvoke(DispatcherPriority.Normal, new Action(delegate { this.AutoTextBox.Select(this.AutoTextBox.Text.Length, 1); }));
                this.IsDropDownOpen = false;
                this.AutoTextSearchCommand.Execute(null);
            }
        }


        /// <summary>
        /// Completes the word that user has typed, while highlighting the AutoComplete-suggested portion of text.
        /// </summary>
        private void AutoCompleteText(string strAutoCompleteText)
        {
            // Looks for the typed text anywhere in the candidate, ignoring case, and keeps what
            // follows the match. Example: TypedText "ap" and candidate "Grape" give IndexOf 2,
            // plus 2 is 4, so the box becomes "ap" + "e" = "ape", and Select(2, 1) highlights "e"
            // so the next keystroke replaces it. With no match nothing is written.
            int nMatchIdx = strAutoCompleteText.IndexOf(this.TypedText, StringComparison.InvariantCultureIgnoreCase);

            if (nMatchIdx >= 0)
            {
                int nStartIdx = this.TypedText.Length;
                nMatchIdx += nStartIdx;

                //We use this bool to stop monitoring for text changes. These "else" blocks denote where monitoring resumes
                this.DisableTextChangeEvent = true;
                //This actually sets the text inside our AutoCompleteTextBox
                this.AutoTextBox.Text = this.TypedText + strAutoCompleteText.Substring(nMatchIdx);
                //We call the stopping bool here. Take note: "this.DisableTextChangeEvent = false" was called
                this.DisableTextChangeEvent = false;

                this.Dispatcher.Invoke(DispatcherPriority.Normal, new Action(delegate
                {
                    //This call selects ALL text that follows our cursor up until the last char, this is the "suggested text" and what's the most convenient thing about this code.
                    this.AutoTextBox.Select(nStartIdx, (this.AutoTextBox.Text.Length - nStartIdx));
                }));
            }
        }

        /// <summary>
        /// Runs only while nothing is selected. The drop-down opens when there are items and closes
        /// when the list is empty. Completion also needs SelectionLength 0 in the text box and
        /// DisableAutoComplete false, so it is skipped right after a deletion.
        /// </summary>
        protected override void OnItemsChanged(NotifyCollectionChangedEventArgs e)
        {
            //Called when the ItemsSource property is changed.
            base.OnItemsChanged(e);

            if (this.SelectedIndex < 0)
            {
                this.IsDropDownOpen = ((this.Items != null) && (this.Items.Count > 0));

                //if Auto complete is enabled and there are any possible matches found
                if ((this.Items.Count > 0) && (this.AutoTextBox != null) && (this.AutoTextBox.SelectionLength <= 0) && !DisableAutoComplete)
                {
                    string strFirstMatch = this.Items[0].ToString(); //sets the first result as a string for nostalgic purposes.
                    AutoCompleteText(strFirstMatch);
                }
            }
        }

        /// <summary>
        /// Set around this class's own writes to AutoTextBox.Text, because TextChanged is raised
        /// during the write; this keeps TypedText limited to the user's text.
        /// </summary>
        private bool DisableTextChangeEvent = false;
        /// <summary>
        /// True after an edit that made the text shorter, so the item refresh that follows
        /// Backspace or Delete does not write a completion back over the removed text.
        /// </summary>
        private bool DisableAutoComplete = false;

        /// <summary>
        /// Copies a Text set from elsewhere, such as a binding or a chosen item, into the text box
        /// and puts the caret at the end. Empty Text is not copied, and equal text is skipped,
        /// which covers this class's own Text writes.
        /// </summary>
        public void ComboTextChangeEvent(object sender, EventArgs e)
        {
            if (!string.IsNullOrEmpty(this.Text) && this.AutoTextBox.Text != this.Text)
            {
                this.DisableTextChangeEvent = true;
                this.AutoTextBox.Text = this.Text;
                this.AutoTextBox.CaretIndex = this.AutoTextBox.Text.Length;
                this.DisableTextChangeEvent = false;
            }
        }

        /// <summary>
        /// Example: TypedText "ap" and the box shows "a" after Backspace. The text is shorter, so
        /// DisableAutoComplete becomes true, TypedText and Text become "a", and the command runs
        /// with "a". A Backspace that only removes a highlighted suggestion, "ape" back to "ap",
        /// leaves the text equal to TypedText, and nothing runs.
        /// </summary>
        private void textBox_TextChanged(object sender, System.Windows.Controls.TextChangedEventArgs e)
        {
            if (this.SelectedIndex < 0 && !DisableTextChangeEvent && TypedText != AutoTextBox.Text)
            {
                if (TypedText.Length > AutoTextBox.Text.Length)
                {
                    DisableAutoComplete = true;
                }
                else
                {
                    DisableAutoComplete = false;
                }
                TypedText = AutoTextBox.Text;
                this.Text = AutoTextBox.Text;
                this.TextChangeCommand.Execute(TypedText);
            }
        }


        /// <summary>
        /// Clearing the box raises textBox_TextChanged. With no item selected and TypedText
        /// non-empty, TypedText becomes "", DisableAutoComplete is set because the text shrank, and
        /// TextChangeCommand runs with "".
        /// </summary>
        public void Reset()
        {
            this.AutoTextBox.Text = "";
        }
    }

    /// <summary>
    /// The four drag overrides don't call the base, so TextBox's own drag-and-drop handling, such
    /// as inserting dropped text, never runs.
    /// </summary>
    internal class TextBoxDisableDefaultDragAndDrop : System.Windows.Controls.TextBox
    {
        protected override void OnDrop(DragEventArgs e)
        {
            return; // Do nothing
        }
        protected override void OnDragEnter(DragEventArgs e)
        {
            return; // Do nothing
        }
        protected override void OnDragLeave(DragEventArgs e)
        {
            return; // Do nothing
        }
        protected override void OnDragOver(DragEventArgs e)
        {
            return; // Do nothing
        }
    }

    internal class FloatTextBox : TextBox
    {
        static FloatTextBox()
        {
        }

        protected override void OnTextInput(TextCompositionEventArgs e)
        {
            // mark the event as handled so the base class doesn't get it:
            e.Handled = !this.ValidateTextEntry(e);
            // call the base handler in case it does something really important
            base.OnTextInput(e);
        }

        protected override void OnPreviewKeyDown(KeyEventArgs e)
        {
            e.Handled = e.Key == Key.Space; //don't accept spaces at all
            base.OnPreviewKeyDown(e);
        }

        /// <summary>
        /// Tests this.Text + e.Text, which is the text as if the input were added at the end,
        /// wherever the caret is. Char.IsNumber accepts any Unicode numeric character, not only
        /// 0-9. Examples: "3.1" + "4" passes; "3.1" + "." fails at the second dot; "-" fails; an
        /// empty box + "." passes.
        /// </summary>
        private bool ValidateTextEntry(TextCompositionEventArgs e)
        {
            int found = 0;
            string newText = this.Text + e.Text;
            bool isValidInput = true;
            foreach (char a in newText)
            {
                var isValidChar = true;

                if (a.Equals('.'))
                {
                    found++;
                }
                else if (!Char.IsNumber(a))
                {
                    isValidChar = false;
                }

                if (!isValidChar || found > 1)
                {
                    isValidInput = false;
                    break;
                }
            }
            return isValidInput;
        }
    }
}
