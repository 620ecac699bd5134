/*
 * Shows a watchlist search tree and turns clicks and arrow keys on its nodes into watchlist search
 * requests on the view model in DataContext. Load and visibility changes refill BgHolder with one
 * false per visible TreeViewItem, and loading also attaches an import context menu to the first
 * top-level item. WLSearchTreeNodeViewModel nodes hold a description, field/value pairs
 * accumulated from themselves and their ancestors, and IsMatch/IsSelected flags that notify on
 * every set.
 */
using System;
using System.Collections.Generic;
using System.Collections.ObjectModel;
using System.ComponentModel;
using System.Linq;
using System.Windows;
using System.Windows.Controls;
using System.Windows.Documents;
using System.Windows.Input;
using System.Windows.Media;
using ZALNORO.Client.Core.Cmd.Managed.FieldsAndTopics;

namespace WPF.Cmd.SecuritySearch.WatchlistSearch
{
    /// <summary>
    /// Interaction logic for WatchlistSearchView.xaml
    /// </summary>
    public partial class WatchlistSearchView : UserControl
    {
        /// <summary>
        /// One entry per visible TreeViewItem, all false; rebuilt on load and whenever item
        /// visibility changes.
        /// </summary>
        public ObservableCollection<bool> BgHolder { get; set; }

        public WatchlistSearchView()
        {
            BgHolder = new ObservableCollection<bool>();
            InitializeComponent();
        }

        /// <summary>
        /// Counts TreeViewItems in the visual subtree, nested ones included; a child that is not
        /// Visible is skipped with its whole subtree, so items inside collapsed parents are not
        /// counted.
        /// </summary>
        private static int GetAllTreeViewItem(Visual control)
        {
            if (control == null)
                return 0;

            int childCount = VisualTreeHelper.GetChildrenCount(control);
            int cnt = 0;

            for (int i = 0; i < childCount; i++)
            {
                Visual child = (Visual)VisualTreeHelper.GetChild(control, i);

                if (child is UIElement)
                {
                    if ((child as UIElement).Visibility != System.Windows.Visibility.Visible)
                        continue;
                }

                if (child is TreeViewItem)
                    cnt++; //+1
                cnt += GetAllTreeViewItem(child);
            }

            return cnt;
        }

        #region IsVisible_Changed
        private void tvi_IsVisibleChanged(object sender, DependencyPropertyChangedEventArgs e)
        {
            // Cleared first so the count always matches the current tree, not an earlier one.
            BgHolder.Clear();

            if (treeView == null)
                return;

            int TVI_TOTAL_COUNT = GetAllTreeViewItem(treeView);

            for (int j = 0; j < TVI_TOTAL_COUNT; ++j)
            {
                BgHolder.Add(false);
            }
        }
        #endregion

        #region Set Background
        private void treeView_Loaded(object sender, RoutedEventArgs e)
        {
            BgHolder.Clear();

            if (treeView == null)
                return;

            #region Bg
            int TVI_TOTAL_COUNT = GetAllTreeViewItem(treeView);
            for (int i = 0; i < TVI_TOTAL_COUNT; ++i)
            {
                BgHolder.Add(false);
            }
            #endregion

            ContextMenu cm = new ContextMenu();
            MenuItem mi = new MenuItem();
            mi.Header = "Import Watchlist";
            cm.Items.Add(mi);

            // The menu goes on the first top-level container, which must already be generated; if
            // ContainerFromIndex(0) returns null, the property assignment throws.
            mi.Click += WlImport_Click;
            ( treeView.ItemContainerGenerator.ContainerFromIndex(0) as TreeViewItem ).ContextMenu = cm;
        }

        /// <summary>
        /// The import itself is left to the view model, so DataContext must be a
        /// WatchlistSearchViewModel.
        /// </summary>
        private void WlImport_Click(object sender, RoutedEventArgs e)
        {
            (this.DataContext as WatchlistSearchViewModel).RequestWlImport();
        }
        #endregion

        #region Scroll-Related
        private void treeView_PreviewMouseWheel(object sender, MouseWheelEventArgs e)
        {
            // Scrolls scv by the wheel delta instead of letting the tree scroll: offset 300 with
            // delta 120 becomes 180, and marking the event handled keeps it from reaching the
            // tree's own wheel handling.
            scv.ScrollToVerticalOffset(scv.VerticalOffset - e.Delta);
            e.Handled = true;
        }
        #endregion

        #region select watchlist treeview item and request wl
        /// <summary>
        /// Sender must be the TreeView; returns false with no selected node, otherwise optionally
        /// sets IsMatch and asks the view model to search that node's watchlist.
        /// </summary>
        private bool SelectTreeviewItem(object sender, bool isMatch)
        {
            WLSearchTreeNodeViewModel lastSelectedTVI = (sender as TreeView).SelectedItem as WLSearchTreeNodeViewModel;
            if (lastSelectedTVI == null) return false;

            if (isMatch)
                lastSelectedTVI.IsMatch = true;
            (this.DataContext as WatchlistSearchViewModel).RequestWlSearch(lastSelectedTVI);
            return true;
        }

        private void TreeViewItem_MLU(object sender, MouseButtonEventArgs e)
        {
            // Skips events already handled and marks the event handled after a request, so later
            // handlers of the same event do not send a second search.
            if (e.Handled) return;

            if (SelectTreeviewItem(sender, true)) e.Handled = true;
        }

        private void treeView_KeyUp(object sender, KeyEventArgs e)
        {
            if (e.Handled) return;

            switch (e.Key)
            {
                // Only Up and Down arrows follow the moved selection, and they leave IsMatch
                // unchanged.
                case Key.Up:
                case Key.Down:
                    if (SelectTreeviewItem(sender, false)) e.Handled = true;
                    break;
            }
        }

        private void treeView_Selected(object sender, RoutedEventArgs e)
        {
            // Selection changes request a search with IsMatch set; the result is ignored, so
            // nothing is marked handled.
            SelectTreeviewItem(sender, true);
        }
        #endregion
    }

    public class WatchlistSearchNodeBase
    {
        public string Description { get; set; }
        /// <summary>
        /// Field/value pairs describing a node; children inherit their parents' pairs through
        /// AddToTree.
        /// </summary>
        public List<Tuple<SdoField, string>> NodeProperties { get; set; }

        public WatchlistSearchNodeBase(string s)
            : base()
        {
            Description = s;
            NodeProperties = new List<Tuple<SdoField, string>>();
        }

        public WatchlistSearchNodeBase()
        {
            Description = "";
            NodeProperties = new List<Tuple<SdoField, string>>();
        }

        public bool IsMyWatchList { get; set; }
        public bool IsSystemWatchlistNode { get; set; }
    }

    public class WLSearchTreeNodeViewModel : WatchlistSearchNodeBase, INotifyPropertyChanged
    {
        public ObservableCollection<WLSearchTreeNodeViewModel> ObservableChildren { get; set; }

        public WLSearchTreeNodeViewModel()
            : base("")
        {
            this.ObservableChildren = new ObservableCollection<WLSearchTreeNodeViewModel>();
            ObservableChildren.CollectionChanged += new System.Collections.Specialized.NotifyCollectionChangedEventHandler(ObservableCollection_CollectionChanged);
        }

        /// <summary>
        /// Stores (t, s) as the node's own pair; Description falls back to s when desc is empty, so
        /// ("ABC", t) is shown as ABC.
        /// </summary>
        public WLSearchTreeNodeViewModel(string s, SdoField t, string desc = "")
            : base(string.IsNullOrEmpty(desc) ? s : desc)
        {
            this.NodeProperties.Add(new Tuple<SdoField, string>(t, s));
            this.ObservableChildren = new ObservableCollection<WLSearchTreeNodeViewModel>();
            ObservableChildren.CollectionChanged += new System.Collections.Specialized.NotifyCollectionChangedEventHandler(ObservableCollection_CollectionChanged);
        }

        /// <summary>
        /// Nodes are keyed by Description: a child with the same text is returned untouched and
        /// node is not added. A new node gets the parent's pairs after its own, so it carries its
        /// whole ancestor chain, then IsMatch is set to isExpand.
        /// </summary>
        public WLSearchTreeNodeViewModel AddToTree(WLSearchTreeNodeViewModel node, bool isExpand, bool bAddToTop = false)
        {
            // check if exist already
            foreach (WLSearchTreeNodeViewModel child in this.ObservableChildren)
            {
                if (string.Compare(child.Description, node.Description) == 0)
                    return child;
            }

            // append all params
            node.NodeProperties.AddRange(this.NodeProperties);

            // add new
            if (bAddToTop)
                this.ObservableChildren.Insert(0, node);
            else
                this.ObservableChildren.Add(node);

            node.IsMatch = isExpand;
            return node;
        }

        #region IsMatch
        private bool isMatch;
        public bool IsMatch
        {
            get { return this.isMatch; }
            set
            {
                // Raises PropertyChanged on every set, even when the value is unchanged.
                this.isMatch = value;
                RaisePropertyChanged("IsMatch");
            }
        }
        #endregion

        #region IsSelected
        private bool isSelected;
        //bind with ui
        public bool IsSelected
        {
            get { return this.isSelected; }
            set
            {
                this.isSelected = value;
                RaisePropertyChanged("IsSelected");
            }
        }
        #endregion

        #region RaisePropertyChanged Implementation
        public event PropertyChangedEventHandler PropertyChanged;
        void RaisePropertyChanged(String v)
        {
            if (this.PropertyChanged != null)
            {
                this.PropertyChanged(this, new PropertyChangedEventArgs(v));
            }
        }
        /// <summary>
        /// Any add, remove or reset in the children raises a change for ObservableChildren itself.
        /// </summary>
        private void ObservableCollection_CollectionChanged(object sender, System.Collections.Specialized.NotifyCollectionChangedEventArgs e)
        {
            RaisePropertyChanged("ObservableChildren");
        }
        #endregion
    }
}
