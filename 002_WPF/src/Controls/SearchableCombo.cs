/*
 * A WPF user control that wraps a ComboBox taken from a XAML resource dictionary and adds a search
 * box that filters and highlights the drop-down's items as the user types. The constructor
 * installs the ComboBox as Content. The Loaded handler then wires the named template parts: the
 * search box, scroll viewer, popup and default-selection button. Text typed in the search box
 * drives a recursive walk of the item visual tree, which collapses container items with no match
 * and marks matching text. Derived classes react through the virtual hooks for popup open and
 * close, focus moves, the default-selection click and ItemsSource changes.
 */
using System;
using System.Windows;
using System.Windows.Controls;
using System.Collections;
using System.Windows.Input;
using System.ComponentModel;
using System.Collections.Generic;
using System.Windows.Documents;
using System.Windows.Markup;
using System.Windows.Media;
using System.Text.RegularExpressions;

namespace WPF.Controls
{
    /// <summary>
    /// XAML child content sets SearchableItemsContent, so it does not replace Content, which holds
    /// the ComboBox.
    /// </summary>
    [ContentProperty("SearchableItemsContent")]
    public class SearchableCombo : UserControl, INotifyPropertyChanged
    {
		/// <summary>
		/// Every change is forwarded through OnItemsSourcePropertyChanged to the virtual
		/// OnItemsSourceChanged.
		/// </summary>
		public static readonly DependencyProperty ItemsSourceProperty = DependencyProperty.Register(
							   "ItemsSource", typeof(IEnumerable), typeof(SearchableCombo),
								new PropertyMetadata(null, OnItemsSourcePropertyChanged));
		
		public static readonly DependencyProperty TextProperty = DependencyProperty.Register("Text", typeof(string), typeof(SearchableCombo), new PropertyMetadata(string.Empty));

		public static readonly DependencyProperty SelectedItemCommandProperty = DependencyProperty.Register("SelectedItemCommand", typeof(ICommand), typeof(SearchableCombo));

		public static readonly DependencyProperty ItemTemplateProperty = DependencyProperty.Register("ItemTemplate", typeof(DataTemplate), typeof(SearchableCombo));

		public static readonly DependencyProperty HintTextProperty = DependencyProperty.Register("HintText", typeof(string), typeof(SearchableCombo), new PropertyMetadata(string.Empty));

		public static readonly DependencyProperty HintFontWeightProperty = DependencyProperty.Register("HintFontWeight", typeof(FontWeight), typeof(SearchableCombo), new PropertyMetadata(FontWeights.Normal));

		public static readonly DependencyProperty HintOpacityProperty = DependencyProperty.Register("HintOpacity", typeof(Double), typeof(SearchableCombo), new PropertyMetadata(0.5));

		public static readonly DependencyProperty HintFontStyleProperty = DependencyProperty.Register("HintFontStyle", typeof(FontStyle), typeof(SearchableCombo), new PropertyMetadata(FontStyles.Normal));

		public static readonly DependencyProperty ToggleButtonTemplateProperty = DependencyProperty.Register("ToggleButtonTemplate", typeof(ControlTemplate), typeof(SearchableCombo));

		public static readonly DependencyProperty MaxDropDownHeightProperty = DependencyProperty.Register("MaxDropDownHeight", typeof(int), typeof(SearchableCombo), new PropertyMetadata(0));

		public static readonly DependencyProperty SetAsDefaultCommandProperty = DependencyProperty.Register("SetAsDefaultCommand", typeof(ICommand), typeof(SearchableCombo));

		public static readonly DependencyProperty IsDefaultSelectedProperty = DependencyProperty.Register("IsDefaultSelected", typeof(bool), typeof(SearchableCombo));
		/// <summary>
		/// Keys are the full text of an item's TextBlock and values are extra names searched by
		/// FindAndHighlightText. The default dictionary is created once in the metadata, so every
		/// instance that never sets Aliases reads the same dictionary object.
		/// </summary>
		public static readonly DependencyProperty AliasesProperty = DependencyProperty.Register("Aliases", typeof(Dictionary<string, string>), typeof(SearchableCombo), new PropertyMetadata(new Dictionary<string, string>()));

		public IEnumerable ItemsSource
        {
            get { return (IEnumerable)GetValue(ItemsSourceProperty); }
            set { SetValue(ItemsSourceProperty, value); }
        }

		public string Text
		{
			get { return (string)GetValue(TextProperty); }
			set { SetValue(TextProperty, value); }
		}

		public ICommand SelectedItemCommand
		{
			get { return (ICommand)GetValue(SelectedItemCommandProperty); }
			set { SetValue(SelectedItemCommandProperty, value); }
		}

		public DataTemplate ItemTemplate
		{
			get { return (DataTemplate)GetValue(ItemTemplateProperty); }
			set { SetValue(ItemTemplateProperty, value); }
		}

		public string HintText
		{
			get { return (string)GetValue(HintTextProperty); }
			set { SetValue(HintTextProperty, value); }
		}

		public FontWeight HintFontWeight
		{
			get { return (FontWeight)GetValue(HintFontWeightProperty); }
			set { SetValue(HintFontWeightProperty, value); }
		}

		public Double HintOpacity
		{
			get { return (Double)GetValue(HintOpacityProperty); }
			set { SetValue(HintOpacityProperty, value); }
		}

		public FontStyle HintFontStyle
		{
			get { return (FontStyle)GetValue(HintFontStyleProperty); }
			set { SetValue(HintFontStyleProperty, value); }
		}

		public ControlTemplate ToggleButtonTemplate
		{
			get { return (ControlTemplate)GetValue(ToggleButtonTemplateProperty); }
			set { SetValue(ToggleButtonTemplateProperty, value); }
		}

		public int MaxDropDownHeight
		{
			get { return (int)GetValue(MaxDropDownHeightProperty); }
			set { SetValue(MaxDropDownHeightProperty, value); }
		}

		public ICommand SetAsDefaultCommand
		{
			get { return (ICommand)GetValue(SetAsDefaultCommandProperty); }
			set { SetValue(SetAsDefaultCommandProperty, value); }
		}

		public bool IsDefaultSelected
		{
			get { return (bool)GetValue(IsDefaultSelectedProperty); }
			set { SetValue(IsDefaultSelectedProperty, value); }
		}

		public Dictionary<string, string> Aliases
		{
			get { return (Dictionary<string, string>)GetValue(AliasesProperty); }
			set { SetValue(AliasesProperty, value); }
		}

		public event PropertyChangedEventHandler PropertyChanged;

		/// <summary>
		/// Plain field rather than a dependency property; change notification goes through
		/// INotifyPropertyChanged.
		/// </summary>
		private bool _showDefaultSelectDivider = true;
		
		/// <summary>
		/// Builds a relative pack-style URI from the assembly's own name, then uses the
		/// "SearchableComboBoxContent" resource as Content. Template parts do not exist yet at this
		/// point, so their wiring waits for Loaded.
		/// </summary>
		public SearchableCombo()
        {
			ResourceDictionary dict = new ResourceDictionary();
			dict.Source = new Uri("/" + this.GetType().Assembly.GetName().Name + ";component/"
								  + "Controls/SearchableCombo/SearchableCombo.res.xaml", UriKind.Relative);
			this.Content = dict["SearchableComboBoxContent"];
			this.Loaded += SearchableCombo_Loaded;
		}

		public bool ShowDefaultSelectDivider
		{
			get => _showDefaultSelectDivider;
			set
			{
				_showDefaultSelectDivider = value;
				RaisePropertyChanged("ShowDefaultSelectDivider");
			}
		}

		public object SearchableItemsContent { get; set; }

		/// <summary>
		/// Yields null if the resource is not a ComboBox. The template-part accessors below look
		/// the part up by name on every call, and they need the template to be applied.
		/// </summary>
		protected ComboBox SearchableComboBox => this.Content as ComboBox;

		protected ScrollViewer SearchableScrollViewer => SearchableComboBox.Template.FindName("SearchScrollViewer", SearchableComboBox) as ScrollViewer;

		protected TextBox SearchTextBox => SearchableComboBox.Template.FindName("SearchTextBox", SearchableComboBox) as TextBox;

		protected System.Windows.Controls.Primitives.Popup ComboPopup => SearchableComboBox.Template.FindName("Popup", SearchableComboBox) as System.Windows.Controls.Primitives.Popup;

		protected bool OpenScrollToBottom { get; set; }

		/// <summary>
		/// The handler detaches itself first, so the handlers below are attached once even if the
		/// control is loaded again. It requires the template to contain parts named SearchTextBox,
		/// Popup, SearchScrollViewer and DefaultSelection.
		/// </summary>
		private void SearchableCombo_Loaded(object sender, RoutedEventArgs e)
		{
			this.Loaded -= SearchableCombo_Loaded;
			SearchTextBox.TextChanged += SearchTextBox_TextChanged;
			// GotFocus is routed and also fires when a child gains focus. The IsFocused check
			// opens the drop-down only when the ComboBox itself receives focus.
			SearchableComboBox.GotFocus += delegate(object s, RoutedEventArgs ee)
			{
				if (SearchableComboBox.IsFocused)
				{
					SearchableComboBox.IsDropDownOpen = true;
				}
			};

			// Handlers run in subscription order, so this one resets the scroll position and
			// clears the search before OnPopupOpened runs. Clearing the text raises TextChanged,
			// which reruns the filter with an empty search and shows every item again.
			ComboPopup.Opened += delegate (object s, EventArgs ee)
			{
				if (OpenScrollToBottom)
				{
					SearchableScrollViewer.ScrollToBottom();
				}
				else
				{
					SearchableScrollViewer.ScrollToTop();
				}
				SearchTextBox.Text = "";
			};
			ComboPopup.Opened += OnPopupOpened;
			ComboPopup.Closed += OnPopupClosed;

			SearchableScrollViewer.PreviewMouseWheel += SearchableScrollViewer_PreviewMouseWheel;
			this.PreviewKeyDown += SearchableCombo_PreviewKeyDown;

			var defaultSelectionButton = SearchableComboBox.Template.FindName("DefaultSelection", SearchableComboBox) as Button;
			defaultSelectionButton.Click += DefaultSelection_Click;
		}

		/// <summary>
		/// Routes keys between the ComboBox, the search box and the items, so that navigation keys
		/// move through the list and typing goes into the search.
		/// </summary>
		private void SearchableCombo_PreviewKeyDown(object sender, KeyEventArgs e)
		{
			switch (e.Key)
			{
				// With focus on the ComboBox itself the key is left unhandled and default Tab
				// behaviour applies. From inside the drop-down, focus moves to the element before
				// or after the ComboBox.
				case Key.Tab:
					if (Keyboard.FocusedElement == SearchableComboBox)
					{
						return;
					}
					bool shift = e.KeyboardDevice.IsKeyDown(Key.LeftShift) ||
						e.KeyboardDevice.IsKeyDown(Key.RightShift);
					SearchableComboBox.MoveFocus(new TraversalRequest(shift ?
						FocusNavigationDirection.Previous :
						FocusNavigationDirection.Next));
					e.Handled = true;
					break;
				// On the ComboBox, the first press opens the drop-down and later presses move
				// focus onward, for example Down from the search box into the list. TreeViewItems
				// use directional Up/Down navigation. Other elements use Previous/Next.
				case Key.Up:
				case Key.Down:
					var focus = Keyboard.FocusedElement as FrameworkElement;
					if (focus == SearchableComboBox)
					{
						if (!SearchableComboBox.IsDropDownOpen)
						{
							SearchableComboBox.IsDropDownOpen = true;
						}
						else
						{
							SearchTextBox.MoveFocus(new TraversalRequest(e.Key == Key.Up ?
								FocusNavigationDirection.Previous :
								FocusNavigationDirection.Next));
						}
						e.Handled = true;
					}
					else if (focus is TreeViewItem)
					{
						focus.MoveFocus(new TraversalRequest(e.Key == Key.Up ?
							FocusNavigationDirection.Up :
							FocusNavigationDirection.Down));
						e.Handled = true;
					}
					else
					{
						focus.MoveFocus(new TraversalRequest(e.Key == Key.Up ? FocusNavigationDirection.Previous : FocusNavigationDirection.Next));
						e.Handled = true;
					}
					PostUpDownFocusMove(Keyboard.FocusedElement);

					break;
				// The drop-down closes, but the key is not marked handled, so it keeps routing.
				case Key.Enter:
				case Key.Escape:
					SearchableComboBox.IsDropDownOpen = false;
					break;
				// These keys reach the focused element unchanged.
				case Key.Space:
				case Key.PageUp:
				case Key.PageDown:
				case Key.Left:
				case Key.Right:
				case Key.Add:
				case Key.Subtract:
					break;
				// Any other key sends focus to the search box, so typing starts a search wherever
				// focus was.
				default:
					Keyboard.Focus(SearchTextBox);
					break;
			}
		}

		/// <summary>
		/// The scroll viewer scrolls by the raw wheel delta. For example, one notch up (Delta 120)
		/// lowers the offset by 120. Marking the event handled stops the ScrollViewer's own wheel
		/// scrolling.
		/// </summary>
		private void SearchableScrollViewer_PreviewMouseWheel(object sender, MouseWheelEventArgs e)
		{
			var scrollViewer = (ScrollViewer)sender;
			scrollViewer.ScrollToVerticalOffset(scrollViewer.VerticalOffset - e.Delta);
			e.Handled = true;
		}

		protected virtual void OnPopupOpened(object sender, EventArgs e)
		{
		}

		protected virtual void OnPopupClosed(object sender, EventArgs e)
		{
		}

		protected virtual void PostUpDownFocusMove(IInputElement newFocus)
		{
		}

		/// <summary>
		/// Picks the button label from IsDefaultSelected and does nothing if the template has no
		/// such button.
		/// </summary>
		protected void UpdateDefaultSelection()
		{
			var defaultSelectionButton = this.SearchableComboBox.Template.FindName("DefaultSelection", this.SearchableComboBox) as System.Windows.Controls.Button;
			if (defaultSelectionButton != null)
			{
				defaultSelectionButton.Content = this.IsDefaultSelected ? "Clear default" : "Set as default?";
			}
		}

		/// <summary>
		/// Runs only when a command is set and CanExecute(null) is true. The hook runs before
		/// Execute, and the label is refreshed afterwards so it reflects any change the command
		/// made to IsDefaultSelected.
		/// </summary>
		private void DefaultSelection_Click(object sender, System.Windows.RoutedEventArgs e)
		{
			if (this.SetAsDefaultCommand != null && this.SetAsDefaultCommand.CanExecute(null))
			{
				this.OnDefaultSelectionClicked();
				this.SetAsDefaultCommand.Execute(null);
				this.UpdateDefaultSelection();
			}
		}

		protected virtual void OnDefaultSelectionClicked()
		{
		}

		/// <summary>
		/// Opening the popup with MaxHeight 0 makes it build its content without a visible
		/// drop-down. The caller must call RestorePopUpMaxHeight afterwards, or later openings stay
		/// zero height.
		/// </summary>
		protected void ForceGenerateItems()
		{
			ComboPopup.MaxHeight = 0;
			ComboPopup.IsOpen = true;
			ComboPopup.IsOpen = false;
		}

		protected void RestorePopUpMaxHeight()
		{
			ComboPopup.MaxHeight = Double.MaxValue;
		}

		/// <summary>
		/// The typed text is regex-escaped so symbols match literally; "c++" becomes "c\+\+". The
		/// search root must be named SearchableItemsControl in this control's namescope, and
		/// nothing happens without it.
		/// </summary>
		protected void SearchTextBox_TextChanged(object sender, TextChangedEventArgs e)
		{
			e.Handled = true;
			var textBox = sender as TextBox;
			var uiElement = FindName("SearchableItemsControl") as UIElement;
			if (uiElement != null)
			{
				FindAndHighlightText(uiElement, Regex.Escape(textBox.Text), -1);
			}
		}

		/// <summary>
		/// These container types are the only elements shown or collapsed by the filter.
		/// </summary>
		private bool IsContainerItemType(UIElement dp)
		{
			return dp is TreeViewItem || dp is ListViewItem || dp is GroupItem;
		}
		
		/// <summary>
		/// Returns true if the subtree holds a matching TextBlock or the search is empty.
		/// nFoundLevel is -1 while no enclosing item has matched. Once an item's own content
		/// matches it becomes 0, and it grows by one per nested container, so children of a matched
		/// item stay visible.
		/// </summary>
		protected bool FindAndHighlightText(UIElement dp, string strSearchText, int nFoundLevel = -1)
		{
			// Depth is counted only inside an already matched item.
			if (IsContainerItemType(dp) && nFoundLevel >= 0)
			{
				nFoundLevel++;
			}

			// An empty search counts as a match, so every item is shown.
			bool bFound = String.IsNullOrEmpty(strSearchText);
			bool bIsFirstFoundLevel = true;

			for (int i = 0; i < VisualTreeHelper.GetChildrenCount(dp); ++i)
			{
				UIElement element = VisualTreeHelper.GetChild(dp, i) as UIElement;

				if (element != null)
				{
					if (element is TextBlock)
					{
						TextBlock textBlock = element as TextBlock;
						string strText = textBlock.Text;
						bool bResetTextblock = false;
						if (!String.IsNullOrEmpty(strSearchText))
						{
							// The \b prefix anchors matches at a word start, case-insensitively;
							// "ap" matches "Apple pie" but not "grape".
							Regex reg = new Regex(@"\b" + strSearchText, RegexOptions.IgnoreCase);
							int nStartIdx = 0;
							MatchCollection matchStrings = reg.Matches(strText);
							string aliasName = "";
							// On a miss TryGetValue leaves aliasName null, which the
							// IsNullOrWhiteSpace check covers.
							Aliases.TryGetValue(strText, out aliasName);
							bool isAliasNameMatch = !string.IsNullOrWhiteSpace(aliasName) && reg.IsMatch(aliasName);
							if (matchStrings.Count > 0)
							{
								bFound = true;
								// Tweak - to show the found words in different color
								this.Dispatcher.BeginInvoke(System.Windows.Threading.DispatcherPriority.Render, (Action)(() =>
								   {
									   textBlock.Inlines.Clear();
									   foreach (Match result in matchStrings)
									   {
										   Run preMatch = new Run(strText.Substring(nStartIdx, result.Index - nStartIdx));
										   textBlock.Inlines.Add(preMatch);

										   Run matched = new Run(result.Value);
										   matched.Background = Brushes.LightGray;
										   textBlock.Inlines.Add(matched);
										   nStartIdx = result.Index + result.Length;
									   }
									   Run postMatch = new Run(strText.Substring(nStartIdx, strText.Length - nStartIdx));
									   textBlock.Inlines.Add(postMatch);
								   }));
							}
							else if(isAliasNameMatch)
                            {
								bFound = true;
								this.Dispatcher.BeginInvoke(System.Windows.Threading.DispatcherPriority.Render, (Action)(() =>
								{
									textBlock.Inlines.Clear();
									Run postMatch = new Run(strText);
									postMatch.Background = Brushes.LightGray;
									textBlock.Inlines.Add(postMatch);
									textBlock.Inlines.Add(String.Empty);
								}));
							}
							else if (textBlock.Inlines.Count > 1)
							{
								bResetTextblock = true;
							}
						}
						else if (textBlock.Inlines.Count > 1)
						{
							bResetTextblock = true;
						}
						if (bResetTextblock)
						{
							this.Dispatcher.BeginInvoke(System.Windows.Threading.DispatcherPriority.Render, (Action)(() =>
							{
								textBlock.Inlines.Clear();
								textBlock.Inlines.Add(strText);
							}));
						}
					}
					else if (FindAndHighlightText(element, strSearchText, nFoundLevel))
					{
						bFound = true;
						if (!IsContainerItemType(element) && bIsFirstFoundLevel)
						{
							nFoundLevel = 0;
							bIsFirstFoundLevel = false;
						}
					}
				}
			}

			// Visibility is changed only on containers; other elements keep theirs.
			if (IsContainerItemType(dp))
			{
				if (nFoundLevel >= 0 || bFound)
				{
					dp.Visibility = Visibility.Visible;
					if (dp is TreeViewItem)
					{
						var added = dp as TreeViewItem;
						// Matched tree items expand during a search, while an empty search
						// collapses every visible tree item.
						if ((nFoundLevel == 0 || bFound) && !string.IsNullOrEmpty(strSearchText))
						{
							added.IsExpanded = true;
						}
						else
						{
							added.IsExpanded = false;
						}
					}
				}
				else
				{
					dp.Visibility = Visibility.Collapsed;
				}
			}

			return bFound;
		}

		protected void RaisePropertyChanged(string PropertyName)
		{
			if (PropertyChanged != null)
				PropertyChanged(this, new PropertyChangedEventArgs(PropertyName));
		}

		/// <summary>
		/// The static callback forwards the old and new values to the instance's virtual handler.
		/// </summary>
		private static void OnItemsSourcePropertyChanged(DependencyObject source, DependencyPropertyChangedEventArgs e)
		{
			var combo = source as SearchableCombo;
			if (combo != null)
			{
				combo.OnItemsSourceChanged((IEnumerable)e.OldValue, (IEnumerable)e.NewValue);
			}
		}

		protected virtual void OnItemsSourceChanged(IEnumerable oldValue, IEnumerable newValue)
		{
		}
	}
}
