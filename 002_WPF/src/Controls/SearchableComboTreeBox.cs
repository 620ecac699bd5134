using System;
using System.Windows;
using System.Windows.Automation.Peers;
using System.Windows.Controls;
using System.Windows.Controls.Primitives;
using System.Windows.Input;
using System.Windows.Media;
using System.Windows.Shapes;
using System.Windows.Threading;
using WPF.Common;

namespace WPF.Controls
{
    /// <summary>
    /// TreeView combobox with search functionality.
    /// </summary>
    public partial class SearchableComboTreeBox : Controls.SearchableCombo
    {
        /// <summary>
        /// TreeView item that was selected before opening the combo or before reset.
        /// </summary>
        private TreeViewItem _selectedItem = null;

        /// <summary>
        /// Constructor to create an instance of <see cref="SearchableComboTreeBox"/>
        /// </summary>
        public SearchableComboTreeBox()
        {
            InitializeComponent();

            // The popup opens scrolled to the end of the tree.
            OpenScrollToBottom = true;
            this.Loaded += SearchableCombo_Loaded;
        }

        private void SearchableCombo_Loaded(object sender, RoutedEventArgs e)
        {
            if (this.DataContext is ISelectSearchableCombo dataContext)
            {
                dataContext.SelectItem -= SelectItemHandler;
                dataContext.SelectItem += SelectItemHandler;
            }
        }

        //This does special handling when the element is a parent of another as it is generated last.
        private void SelectItemHandler(object selectedItem)
        {
            // When containers already exist, a deferred tree search is enough; otherwise
            // containers must be forced to generate first, which is much more costly.
            if (SearchableItemsControl.ItemContainerGenerator.Status == GeneratorStatus.ContainersGenerated)
            {
                Dispatcher.BeginInvoke(DispatcherPriority.Input, new Action(() =>
                {
                    SelectTreeviewItem(SearchableItemsControl.ItemContainerGenerator, selectedItem);
                }));
            }
            else
            {
                Dispatcher.BeginInvoke(DispatcherPriority.Input, new Action(() =>
                {
                    ForceGenerateToSelect(selectedItem);
                }));
            }
        }

        private void ForceGenerateToSelect(object selectedItem)
        {
            ForceGenerateItems();//This will expand the current items, which will force them to generate, and then will expand the selected item. Very costly.
            SelectTreeviewItem(SearchableItemsControl.ItemContainerGenerator, selectedItem);
        }

        /// <summary>
        /// Depth-first search over generated containers only; items with no container are passed
        /// over, so nested levels must already be generated.
        /// </summary>
        private void SelectTreeviewItem(ItemContainerGenerator parentContainer, object selectedItem)
        {
            foreach (var item in parentContainer.Items)
            {
                if (parentContainer.ContainerFromItem(item) is TreeViewItem tvItem)
                {
                    if (item == selectedItem)
                    {
                        SelectItem(tvItem);
                        //Below we need to ensure all items are expanded that are within the tree path of the selected item!
                        //We would have thought expanding the parent would generate its childs, but it does not.
                        //If for some reason we allow the tree to display lazily load children by setting IsExpanded = false when viewing,
                        //we will need to forceExpandItem of each parent (only even notes) and then continue the depth search using recursion.
                        CollapseAndExpandSelectedItem(SearchableItemsControl.ItemContainerGenerator);
                        return; //We found selected item. No need to continue.
                    }
                    else
                    {
                        // Every non-matching node is searched recursively. The return inside the
                        // recursion ends only that level, so later siblings are still visited.
                        SelectTreeviewItem(tvItem.ItemContainerGenerator, selectedItem);
                        continue;
                    }
                }
            }
        }

        protected override AutomationPeer OnCreateAutomationPeer()
        {
            return new SearchableComboTreeBoxAutomationPeer(this);
        }

        protected override void OnPopupOpened(object sender, EventArgs e)
        {
            // Each time the popup opens, the tree is expanded along the path to the remembered
            // selection and everything else is collapsed.
            CollapseAndExpandSelectedItem(SearchableItemsControl.ItemContainerGenerator);
        }

        protected override void OnPopupClosed(object sender, EventArgs e)
        {
            RestorePopUpMaxHeight();
        }

        //Expands only the selected item path and only to the SelectedItem.Tag = true condition.
        private bool CollapseAndExpandSelectedItem(ItemContainerGenerator itemsGenerator)
        {
            var bExpanded = false; //tag given to node containing expanded fields.

            foreach (var item in itemsGenerator.Items)
            {
                if (itemsGenerator.ContainerFromItem(item) is TreeViewItem childContainer)
                {
                    if (childContainer == _selectedItem)
                    {
                        childContainer.IsSelected = true;
                        childContainer.IsExpanded = true;
                        childContainer.Focus();
                        bExpanded = true;
                        CollapseAndExpandSelectedItem(childContainer.ItemContainerGenerator);
                    }
                    else
                    {
                        childContainer.IsExpanded = (CollapseAndExpandSelectedItem(childContainer.ItemContainerGenerator));
                        if (childContainer.IsExpanded)
                        {
                            bExpanded = true;
                        }
                    }
                }
            }

            return bExpanded;
        }

        /// <summary>
        /// Sets the selection to none.
        /// </summary>
        public void Reset()
        {
            // Does nothing when nothing is selected. Otherwise the parent tags are cleared first,
            // while the item is still attached, and then the command is called with null.
            if (_selectedItem != null)
            {
                TagParents(_selectedItem, false);
                _selectedItem.IsSelected = false;
                _selectedItem = null;

                if (SelectedItemCommand != null && SelectedItemCommand.CanExecute(null))
                    SelectedItemCommand.Execute(null);
            }
        }

        //The MouseUp event is handled here, instead of TreeviewItem_Selected,
        //because if SearchableItemsControl.SelectedItem = item; is done there then
        //the event is never called.
        private void TreeViewItem_MouseUp(object sender, MouseButtonEventArgs e)
        {
            var tvItem = sender as TreeViewItem;
            if (tvItem != null)
            {
                // Leaves and nodes that are already expanded are chosen and close the drop-down; a
                // click on a collapsed parent only expands it and scrolls it into view.
                if (!tvItem.HasItems | tvItem.IsExpanded)
                {
                    SelectItem(tvItem);
                    SearchableComboBox.IsDropDownOpen = false;
                }
                else
                {
                    //Reset selection to allow new node to be expanded into view
                    tvItem.IsSelected = false;

                    tvItem.IsExpanded = true;

                    //We need to wait for the tree to be generated so the scroll finds all items.
                    if (tvItem.ItemContainerGenerator.Status != GeneratorStatus.ContainersGenerated)
                    {
                        // The handler is never removed, so later generator status changes on this
                        // item scroll it into view again.
                        tvItem.ItemContainerGenerator.StatusChanged += (object sender1, EventArgs e1) =>
                        {
                            if (tvItem.ItemContainerGenerator.Status == GeneratorStatus.ContainersGenerated)
                            {
                                Dispatcher.BeginInvoke(DispatcherPriority.Input, new Action(() =>
                                {
                                    ScrollIntoView(tvItem);
                                }));
                            }
                        };
                    }
                    else
                    {
                        ScrollIntoView(tvItem);
                    }
                }
            }

            //Required to not reopen the combobox
            //Also must be set here because we select an item in the middle of the event
            //So if we do it in the _SelectHandler of the TreeView this is too late for SearchableComboBox Event
            e.Handled = true;
        }

        private void TreeViewItem_Selected(object sender, RoutedEventArgs e)
        {
            var selectedTvItem = sender as TreeViewItem;

            //Mark all but the last item as selected event manual so the last item can be marked after
            if (selectedTvItem != _selectedItem)
            {
                selectedTvItem.IsSelected = false;
                if (_selectedItem != null)//_selectedItem should always be != null but the treenode that is generated for each item in the tree counts as one selected event too, so we must check for null
                    _selectedItem.IsSelected = true;
            }
        }

        private void SelectItem(TreeViewItem tvItem)
        {
            // The old selection is cleared before the new one is stored, so at most one node
            // carries the selected tag path.
            if (_selectedItem != null)
            {
                _selectedItem.IsSelected = false;
                TagParents(_selectedItem, false);
            }

            //Set full tree to expanded
            _selectedItem = tvItem;

            TagParents(_selectedItem, true);
            tvItem.IsSelected = true;

            // The command gets the TreeView's SelectedItem, which is the data item and not the
            // TreeViewItem.
            if (SelectedItemCommand != null && SelectedItemCommand.CanExecute(SearchableItemsControl.SelectedItem))
                SelectedItemCommand.Execute(SearchableItemsControl.SelectedItem);
        }

        private void TagParents(TreeViewItem tvItem, object tag)
        {
            DependencyObject parent = VisualTreeHelper.GetParent(tvItem); //TreeViewItem
            // Walks the visual parents up to the owning TreeView and sets Tag on each TreeViewItem
            // ancestor; a node outside a TreeView would walk past the root.
            while (!(parent is TreeView))
            {
                if (parent is TreeViewItem)
                {
                    (parent as TreeViewItem).Tag = tag;
                }
                parent = VisualTreeHelper.GetParent(parent);
            }
        }

        private void ScrollIntoView(TreeViewItem parentContainer)
        {
            // The last child container marks the bottom of the expanded block; nothing scrolls
            // while it is not yet generated.
            TreeViewItem childContainer = (TreeViewItem)parentContainer.ItemContainerGenerator.ContainerFromIndex(parentContainer.Items.Count - 1);//Generated last treeview element
            if (childContainer != null)
            {
                var scrollViewer = SearchableScrollViewer; //if null, it may be because the popup must be open.

                //Normal Algorithm (only scroll down when required)
                //When we need to scroll up we do not want to view controls lower in the view because it is a nicer view.

                //Top of control relative to the ScrollViewer
                Point relativePoint1 = (parentContainer.TransformToVisual(scrollViewer)).Transform(new Point(0, 0));
                //Bottom of control relative to the ScrollViewer
                Point relativePoint2 = (childContainer.TransformToVisual(scrollViewer)).Transform(new Point(0, 0));
                double verticalOffset_Min = scrollViewer.VerticalOffset;
                // The visible bottom is capped at ExtentHeight. Example: offset 100, viewport 200,
                // extent 250 gives 250, not 300.
                double verticalOffset_Max = scrollViewer.VerticalOffset + scrollViewer.ViewportHeight > scrollViewer.ExtentHeight ? scrollViewer.ExtentHeight : scrollViewer.VerticalOffset + scrollViewer.ViewportHeight;
                double verticalOffset1 = relativePoint1.Y + scrollViewer.VerticalOffset;
                double verticalOffset2 = relativePoint2.Y + scrollViewer.VerticalOffset + 15; //Add more to scroll extra down to compensate for Treenode cutting off.
                //Need to scroll up
                if (verticalOffset1 < verticalOffset_Min || verticalOffset2 > verticalOffset_Max)
                {
                    //Start at top
                    double verticalOffset = verticalOffset1;
                    //Try to see all
                    if (verticalOffset2 - scrollViewer.ViewportHeight > 0)
                    {
                        //Scroll more to see bottom item too.
                        verticalOffset = verticalOffset2 - scrollViewer.ViewportHeight;
                    }
                    scrollViewer.ScrollToVerticalOffset(verticalOffset);
                }
            }
        }

        private void TreeViewItem_LostKeyboardFocus(object sender, KeyboardFocusChangedEventArgs e)
        {
            var tvItem = sender as TreeViewItem;
            var focusRect = tvItem.Template.FindName("FocusRect", tvItem) as Rectangle;
            focusRect.Visibility = Visibility.Hidden;
        }

        protected override void PostUpDownFocusMove(IInputElement focusedElement)
        {
            //Item focus might not have been rendered and we need to force select it by visual tree navigation
            if (focusedElement is TreeViewItem)
            {
                var tvItem = focusedElement as TreeViewItem;
                var focusRect = tvItem.Template.FindName("FocusRect", tvItem) as Rectangle;
                // Focus moved by arrow keys does not always show the focus visual, so the
                // template's FocusRect is made visible here; LostKeyboardFocus hides it again.
                focusRect.Visibility = Visibility.Visible;
            }
        }

        private void TreeViewItem_PreviewKeyDown(object sender, KeyEventArgs e)
        {
            if (e.Key == Key.Return)
                SelectItem(sender as TreeViewItem);
        }
    }
}
