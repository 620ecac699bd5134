/*
 * Implements a multi-select drop-down that keeps two lists in step: SearchableItemsControl shows
 * every item with a checkbox, and SelectedList mirrors the items chosen so far. Checking an entry
 * in the drop-down runs SelectedItemCommand and may check its group; when the popup closes,
 * _OnClosePopUp moves each checked entry across by hiding its drop-down checkbox and showing and
 * checking its twin in SelectedList, recounting SelectedCount and IsAllSelected. Unchecking a twin
 * moves the entry back and unchecks it in the drop-down. Lookups go from data item to container to
 * the template part named "CheckBox", so the containers must already be generated.
 */
using System;
using System.Collections.Generic;
using System.Linq;
using System.Windows;
using System.Windows.Automation.Peers;
using System.Windows.Controls;
using System.Windows.Data;
using System.Windows.Input;
using System.Windows.Threading;
using WPF.Common;

namespace WPF.Controls
{
    /// <summary>
    /// CheckBox combobox with search functionality.
    /// </summary>
    public partial class SearchableComboCheckBox : Controls.SearchableCombo
    {
        /// <summary>
        /// Command to be executed when an item is deselected.
        /// </summary>
        public static readonly DependencyProperty DeselectedItemCommandProperty = DependencyProperty.Register("DeselectedItemCommand", typeof(ICommand), typeof(SearchableComboCheckBox));

        /// <summary>
        /// The header template for the CheckBoxes in the drop-down
        /// </summary>
        public static readonly DependencyProperty HeaderTemplateProperty = DependencyProperty.Register("HeaderTemplate", typeof(DataTemplate), typeof(SearchableComboCheckBox));

        /// <summary>
        /// Allows selection of an <see cref="CollectionViewGroup"/> by a <see cref="CheckBox"/>
        /// to select and deselect all its children.
        /// </summary>
        public static readonly DependencyProperty EnableGroupCheckBoxProperty = DependencyProperty.Register("EnableGroupCheckBox", typeof(bool), typeof(SearchableComboCheckBox), new PropertyMetadata(true));

        /// <summary>
        /// Command to be executed when an item is deselected.
        /// </summary>
        public ICommand DeselectedItemCommand
        {
            get { return (ICommand)GetValue(DeselectedItemCommandProperty); }
            set { SetValue(DeselectedItemCommandProperty, value); }
        }

        /// <summary>
        /// The header template for the CheckBoxes in the drop-down
        /// </summary>
        public DataTemplate HeaderTemplate
        {
            get { return (DataTemplate)GetValue(HeaderTemplateProperty); }
            set { SetValue(HeaderTemplateProperty, value); }
        }

        /// <summary>
        /// Allows selection of an <see cref="CollectionViewGroup"/> by a <see cref="CheckBox"/>
        /// to select and deselect all its children.
        /// </summary>
        public bool EnableGroupCheckBox
        {
            get { return (bool)GetValue(EnableGroupCheckBoxProperty); }
            set { SetValue(EnableGroupCheckBoxProperty, value); }
        }

        /// <summary>
        /// Reset to 0 and recounted by _OnClosePopUp, and decremented when an entry is unchecked
        /// from SelectedList.
        /// </summary>
        private int _selectedCount;

        /// <summary>
        /// Always updated with the number of selected items.
        /// </summary>
        public int SelectedCount
        {
            get { return _selectedCount; }
            set
            {
                _selectedCount = value;
                RaisePropertyChanged("SelectedCount");
                // ShowSelectedDivider is computed from SelectedCount, so bindings to it must be
                // told to re-read it as well.
                RaisePropertyChanged("ShowSelectedDivider");
            }
        }

        /// <summary>
        /// Constructor to create an instance of <see cref="SearchableComboCheckBox"/>
        /// </summary>
        public SearchableComboCheckBox()
        {
            InitializeComponent();

            // Group styles and the view model subscription depend on the final ItemsSource and
            // DataContext, so they are set up on Loaded rather than in the constructor.
            this.Loaded += SearchableCombo_Loaded;
        }

        protected override AutomationPeer OnCreateAutomationPeer()
        {
            return new SearchableComboCheckBoxAutomationPeer(this);
        }

        private void SearchableCombo_Loaded(object sender, RoutedEventArgs e)
        {
            if (HasItemSourceGroup)
            {
                // Both lists share the same header template, so a group looks the same in the
                // drop-down and in the selected list.
                foreach (var group in SearchableItemsControl.GroupStyle)
                    group.HeaderTemplate = HeaderTemplate;
                foreach (var group in SelectedList.GroupStyle)
                    group.HeaderTemplate = HeaderTemplate;
            }
            else
            {
                //If we have group-styles here and selectedItems aren't part of group, it will crash.
                SelectedList.GroupStyle.Clear();
                SearchableItemsControl.GroupStyle.Clear();
            }

            // Subscribes to the view model's SelectItem event on every Loaded; Loaded can fire
            // more than once, so the handler is removed first and attached once.
            if (this.DataContext is ISelectSearchableCombo dataContext)
            {
                dataContext.SelectItem -= SelectItemHandler;
                dataContext.SelectItem += SelectItemHandler;
            }

            // Runs after any subscription so the default-selection state reflects the current
            // checks on first display.
            UpdateDefaultSelection();
        }

        private void SelectItemHandler(object selectedItem)
        {
            //Perform after all other items are loaded.
            Dispatcher.BeginInvoke(DispatcherPriority.Input, new Action(() =>
            {
                // Queued at Input priority, so the handler returns at once and the check happens
                // on a later dispatcher pass.
                SelectItem(selectedItem);
            }));
        }

        private void SelectItem(object selectItem)
        {
            // ContainerFromItem returns null for items that have no container yet, so generation
            // is forced first.
            ForceGenerateItems(); //Forces containers to be generated

            var container = SearchableItemsControl.ItemContainerGenerator.ContainerFromItem(selectItem) as Control;
            // An item that is not in the drop-down has no container, and then nothing is checked
            // or moved.
            if (container != null)
            {
                var selectedCheckBox = container.Template.FindName("CheckBox", container) as CheckBox;
                selectedCheckBox.IsChecked = true;

                // Moves the newly checked entry into SelectedList immediately, without waiting for
                // the popup to close.
                _OnClosePopUp();
            }

            UpdateDefaultSelection();
        }

        /// <summary>
        /// Set by _OnClosePopUp and cleared whenever an entry is unchecked from SelectedList.
        /// </summary>
        private bool _isAllSelected;

        /// <summary>
        /// Is true when all items are selected.
        /// </summary>
        public bool IsAllSelected
        {
            get { return _isAllSelected; }
            set
            {
                _isAllSelected = value;
                RaisePropertyChanged("ShowSelectedDivider");
            }
        }

        /// <summary>
        /// Is true when at least one item is selected and not all.
        /// </summary>
        public bool ShowSelectedDivider
        {
            get
            {
                // For example, 3 selected and not all gives true; all selected or 0 selected gives
                // false.
                if (SelectedCount > 0 && !IsAllSelected)
                    return true;

                return false;
            }
        }

        protected override void OnPopupClosed(object sender, EventArgs e)
        {
            // Once the popup has closed, the checks made in the drop-down are moved into
            // SelectedList.
            RestorePopUpMaxHeight();
            _OnClosePopUp();
        }

        private void _OnClosePopUp()
        {
            // The count is rebuilt from scratch on every pass, so repeated calls do not
            // double-count.
            SelectedCount = 0;
            var allSelected = true;
            // Group entries are passed to CheckAndSelectItem themselves as well as their children.
            // With no items, allSelected stays true.
            foreach (var item in SearchableItemsControl.ItemContainerGenerator.Items)
            {
                if (item is CollectionViewGroup group)
                {
                    foreach (var subItem in group.Items)
                    {
                        // The &= operator on bool does not short-circuit, so every item is still
                        // moved across after the first unchecked one is seen.
                        allSelected &= CheckAndSelectItem(subItem);
                    }
                }

                allSelected &= CheckAndSelectItem(item);
            }

            // For example, three items with two checked give SelectedCount 2 and IsAllSelected
            // false.
            IsAllSelected = allSelected;
            UpdateDefaultSelection();
        }

        /// <summary>
        /// Returns the drop-down checkbox state. A checked group with EnableGroupCheckBox off hides
        /// its whole container instead of being counted; otherwise the entry swaps lists and adds
        /// one to SelectedCount, so with group checkboxes on, a checked group is counted alongside
        /// its children.
        /// </summary>
        private bool CheckAndSelectItem(object item)
        {
            var unselectedContainer = SearchableItemsControl.ItemContainerGenerator.ContainerFromItem(item) as Control;
            var unselectedCheckBox = unselectedContainer.Template.FindName("CheckBox", unselectedContainer) as CheckBox;

            var selectContainer = SelectedList.ItemContainerGenerator.ContainerFromItem(item) as Control;
            var selectedCheckBox = selectContainer.Template.FindName("CheckBox", selectContainer) as CheckBox;
            if (unselectedCheckBox.IsChecked.Value)
            {
                if (item is CollectionViewGroup && !EnableGroupCheckBox)
                {
                    unselectedContainer.Visibility = Visibility.Collapsed;
                }
                else
                {
                    unselectedCheckBox.Visibility = Visibility.Collapsed;
                    selectedCheckBox.Visibility = Visibility.Visible;
                    selectedCheckBox.IsChecked = true;
                    ++SelectedCount;
                }
            }
            return unselectedCheckBox.IsChecked.Value;
        }

        //Selected Changed event for Group CheckBox
        private void UnSelGroupCheckBox_Checked(object sender, RoutedEventArgs e)
        {
            CheckGroup(sender as CheckBox, true);
        }

        //Unselected Changed event for Group CheckBox
        private void UnSelGroupCheckBox_Unchecked(object sender, RoutedEventArgs e)
        {
            CheckGroup(sender as CheckBox, false);
        }

        /// <summary>
        /// Checking a group checks every child whose drop-down checkbox is still visible.
        /// Unchecking it clears the children only if they are all checked, which means the user
        /// unchecked the group box itself. For example, with A and B checked, unchecking B makes
        /// AutoCheckGroupFromChildren uncheck the group; B is then unchecked, so mustCheckChildren
        /// is false and A stays checked.
        /// </summary>
        private void CheckGroup(CheckBox sender, bool bCheck)
        {
            var group = SearchableItemsControl.ItemContainerGenerator.ItemFromContainer(sender.TemplatedParent) as CollectionViewGroup;
            //Only check/uncheck the others if current is checked or all are unchecked
            //If not all are unchecked, a 3-run will happen that will be handled in method SelectListBox_CheckBox_UncheckedGroup
            var mustCheckChildren = true;
            if (!bCheck)
            {
                foreach (var item in group.Items)
                {
                    Control itemContainer = SearchableItemsControl.ItemContainerGenerator.ContainerFromItem(item) as ListViewItem;
                    if (!(itemContainer.Template.FindName("CheckBox", itemContainer) as CheckBox).IsChecked.Value)
                    {
                        mustCheckChildren = false;
                        break;
                    }
                }
            }

            if (mustCheckChildren)
            {
                foreach (var item in group.Items)
                {
                    Control itemContainer = SearchableItemsControl.ItemContainerGenerator.ContainerFromItem(item) as ListViewItem;
                    var itemCheckbox = itemContainer.Template.FindName("CheckBox", itemContainer) as CheckBox;
                    // Children already moved to SelectedList have collapsed drop-down checkboxes
                    // and are left alone.
                    if (itemCheckbox.Visibility == Visibility.Visible)
                    {
                        itemCheckbox.IsChecked = bCheck;
                    }
                }
            }

            UpdateDefaultSelection();
        }

        //Selected CheckBox check changed. (Namely unchecked)
        private void SelectListBox_CheckBox_Unchecked(object sender, RoutedEventArgs e)
        {
            var selectedCheckBox = (sender as CheckBox);
            // Maps the twin back to its data item, then to that item's container in the drop-down.
            var selectItem = SelectedList.ItemContainerGenerator.ItemFromContainer(selectedCheckBox.TemplatedParent);
            var itemContainer = SearchableItemsControl.ItemContainerGenerator.ContainerFromItem(selectItem) as Control;
            var itemCheckbox = itemContainer.Template.FindName("CheckBox", itemContainer) as CheckBox;

            // If the drop-down checkbox is already unchecked, nothing is counted down, so an extra
            // Unchecked, such as one raised by Reset, cannot decrement twice.
            if (itemCheckbox.IsChecked.Value)
            {
                itemCheckbox.Visibility = Visibility.Visible;
                // Unchecking the drop-down checkbox raises its own Unchecked, which runs
                // DeselectedItemCommand and clears the group checkbox.
                itemCheckbox.IsChecked = false;

                selectedCheckBox.Visibility = Visibility.Collapsed;
                --SelectedCount;
                IsAllSelected = false;

                // CheckAndSelectItem collapsed the group container when group checkboxes are off,
                // so it is shown again here.
                if (HasItemSourceGroup && !EnableGroupCheckBox)
                {
                    //Show the header again.
                    var groupItem = ControlHelper.FindParent<GroupItem>(itemContainer);
                    if (groupItem != null)
                    {
                        var groupCheckbox = groupItem.Template.FindName("CheckBox", groupItem) as CheckBox;
                        groupItem.Visibility = Visibility.Visible;
                        groupCheckbox.IsChecked = false;
                    }
                }
            }
            UpdateDefaultSelection();
        }

        private void SelectListBox_CheckBox_UncheckedGroup(object sender, RoutedEventArgs e)
        {
            // With group checkboxes on, the group entry was counted like an item, so it is moved
            // back first.
            if (EnableGroupCheckBox)
                this.SelectListBox_CheckBox_Unchecked(sender, e);

            //Deselect all of the group
            var selectedCheckBox = (sender as CheckBox);
            var group = SelectedList.ItemContainerGenerator.ItemFromContainer(selectedCheckBox.TemplatedParent) as CollectionViewGroup;
            foreach (var item in group.Items)
            {
                var itemContainer = SelectedList.ItemContainerGenerator.ContainerFromItem(item) as ListViewItem;
                // Children that have no generated container in SelectedList are skipped. Each
                // uncheck raises that child's own Unchecked.
                if (itemContainer != null)
                {
                    var itemCheckBox = itemContainer.Template.FindName("CheckBox", itemContainer) as CheckBox;
                    itemCheckBox.IsChecked = false;
                }
            }
            UpdateDefaultSelection();
        }

        bool HasItemSourceGroup
        {
            get
            {
                var view = ItemsSource as CollectionView;
                // True only when ItemsSource is a CollectionView with grouping; any other
                // enumerable gives false.
                return view?.Groups != null;
            }
        }

        /// <summary>
        /// Keeps a group checkbox in line with its children. Checking a child checks the group once
        /// all siblings are checked, and unchecking a child clears the group at once. For example,
        /// with A and B checked, checking C checks the group. Setting the group box raises its
        /// Checked or Unchecked, which leads to CheckGroup.
        /// </summary>
        private void AutoCheckGroupFromChildren(CheckBox sender, bool bChildChecked)
        {
            if (HasItemSourceGroup)
            {
                //We need to take the items source to find the group so we can find its siblings
                var itemsSourceCollectionView = SearchableItemsControl.ItemsSource as CollectionView;
                var item = SearchableItemsControl.ItemContainerGenerator.ItemFromContainer(sender.TemplatedParent);
                foreach (CollectionViewGroup g in itemsSourceCollectionView.Groups)
                {
                    if (g.Items.Contains(item))
                    {
                        if (bChildChecked)
                        {
                            var allChecked = true;
                            foreach (var child in g.Items)
                            {
                                var childContainer = SearchableItemsControl.ItemContainerGenerator.ContainerFromItem(child) as ListViewItem;
                                var childChecker = childContainer.Template.FindName("CheckBox", childContainer) as CheckBox;
                                if (!childChecker.IsChecked.Value)
                                {
                                    allChecked = false;
                                    break;
                                }
                            }
                            //Its group CheckBox
                            if (allChecked)
                            {
                                var groupContainer = SearchableItemsControl.ItemContainerGenerator.ContainerFromItem(g) as GroupItem;
                                var groupChecker = groupContainer.Template.FindName("CheckBox", groupContainer) as CheckBox;
                                groupChecker.IsChecked = bChildChecked;
                            }
                        }
                        else //Auto-unselect group CheckBox if any child is unselected
                        {
                            var groupContainer = SearchableItemsControl.ItemContainerGenerator.ContainerFromItem(g) as GroupItem;
                            var groupChecker = groupContainer.Template.FindName("CheckBox", groupContainer) as CheckBox;
                            groupChecker.IsChecked = bChildChecked;
                        }
                        // An item is looked up only in the first group found to contain it.
                        break;
                    }
                }
            }
        }

        //Unselected CheckBox changed
        private void UnSelItemCheckBox_Checked(object sender, RoutedEventArgs e)
        {
            // The command receives the data item, not the checkbox, and runs only when CanExecute
            // allows it.
            if (SelectedItemCommand != null)
            {
                var item = SearchableItemsControl.ItemContainerGenerator.ItemFromContainer((sender as CheckBox).TemplatedParent);
                if (SelectedItemCommand.CanExecute(item))
                    SelectedItemCommand.Execute(item);
            }

            AutoCheckGroupFromChildren(sender as CheckBox, true);
            UpdateDefaultSelection();
        }

        //Unselected CheckBox changed
        private void UnSelItemCheckBox_Unchecked(object sender, RoutedEventArgs e)
        {
            if (DeselectedItemCommand != null)
            {
                var item = SearchableItemsControl.ItemContainerGenerator.ItemFromContainer((sender as CheckBox).TemplatedParent);
                if (DeselectedItemCommand.CanExecute(item))
                    DeselectedItemCommand.Execute(item);
            }

            AutoCheckGroupFromChildren(sender as CheckBox, false);
            UpdateDefaultSelection();
        }

        private void ClearSelection_Click(object sender, RoutedEventArgs e)
        {
            // Clears every entry held in SelectedList.
            Reset();
        }

        protected override void OnDefaultSelectionClicked() 
        {
            // When IsDefaultSelected is true, the current checks are cleared first; either way the
            // two lists are then resynchronized.
            if (IsDefaultSelected)
            {
                Reset();
            }
            _OnClosePopUp();
        }

        /// <summary>
        /// Clears the selected items by unchecking all checkboxes
        /// </summary>
        public void Reset()
        {
            // Only entries that have a container in SelectedList and a CheckBox part are touched.
            foreach (var item in SelectedList.ItemContainerGenerator.Items)
            {

                Control container = SelectedList.ItemContainerGenerator.ContainerFromItem(item) as Control;
                if (container != null)
                {
                    CheckBox cb = container.Template.FindName("CheckBox", container) as CheckBox;
                    if (cb != null)
                    {
                        cb.IsChecked = true;
                        // Setting true then false makes the checkbox raise Unchecked even if it
                        // was already unchecked, so the move-back logic runs for every entry.
                        cb.IsChecked = false;
                    }
                }
            }
        }

        protected override void OnItemsSourceChanged(System.Collections.IEnumerable oldValue, System.Collections.IEnumerable newValue)
        {
            // Clears the checks held for the previous source when the source is replaced.
            Reset();
        }
    }
}
