/*
 * Code-behind for the template list, which filters templates by the selected group and the search
 * text and sorts them with the blank worksheet first. Typing in the search box or changing the
 * group refreshes the default view of the list's source, so the filter runs again. A group change
 * also clears the view model's selection first. On load, the first group is picked and the custom
 * sorter is installed.
 */
using System;
using System.Collections;
using System.Windows;
using System.Windows.Controls;
using System.Windows.Data;
using System.Windows.Input;
using System.Windows.Threading;
using WPF.Common;

namespace WPF.Cmd.WorkspaceTemplate
{
    public partial class TemplateView : UserControl
    {
        public TemplateView()
        {
            InitializeComponent();

            this.Loaded += (s, e) => TemplateView_Loaded();
            SearchTextBox.TextChangeCommand = new DelegateCommand<string>(TextChanged);
        }

        private void TextChanged(string str)
        {
            CollectionViewSource.GetDefaultView(TemplateList.ItemsSource).Refresh();
        }

        private void TemplateView_Loaded()
        {
            // Queued rather than run at once, so it happens after this Loaded handler returns.
            this.Dispatcher.BeginInvoke(new Action(() =>
            {
                groupType.SelectedIndex = 0;

                ListCollectionView view = (ListCollectionView)((CollectionViewSource)this.Resources["cvsTemplates"]).View;
                // If the resource has no view yet, the list keeps its default order.
                if (view != null)
                {
                    view.CustomSort = new TemplateListSorter();
                }
            }), DispatcherPriority.Render);

            // Runs before the queued work above, moving keyboard focus to the next element.
            this.MoveFocus(new TraversalRequest(FocusNavigationDirection.Next));
        }

        private void groupType_SelectionChanged(object sender, SelectionChangedEventArgs e)
        {
            if (this.DataContext is TemplateViewModel vm)
            {
                vm.ClearSelection();
            }
            
            CollectionViewSource.GetDefaultView(TemplateList.ItemsSource).Refresh();
        }

        private void GroupFilter(object sender, FilterEventArgs e)
        {
            string group = (string)groupType.SelectedValue;
            Template template = (Template)e.Item;

            // A template is rejected only when a group is chosen, the template has a group, the
            // choice is not View All, and the two differ. Otherwise it passes if the search text
            // appears in Name or Description, ignoring case. An empty search text matches at index
            // 0, so every template passes. For example, group "Sales" rejects a template in group
            // "Ops".
            e.Accepted = (!(!string.IsNullOrEmpty(group) && !string.IsNullOrEmpty(template.Group) &&
                                                            group != Constants.viewAllOption && group != template.Group) &&
                            (template.Name.IndexOf(SearchTextBox.Text, 0, StringComparison.CurrentCultureIgnoreCase) > -1 ||
                            template.Description.IndexOf(SearchTextBox.Text, 0, StringComparison.CurrentCultureIgnoreCase) > -1)) ? true : false;
        }
    }

    public class TemplateListSorter : IComparer
    {
        public int Compare(object x, object y)
        {
            var left = (Template)x;
            var right = (Template)y;

            // The blank worksheet sorts before every other name, and two blank entries compare
            // equal; "Blank Worksheet" against "Alpha" returns -1.
            if (left.Name == Constants.blankWorkSheet || right.Name == Constants.blankWorkSheet)
            {
                if (left.Name == right.Name)
                    return 0;

                return left.Name == Constants.blankWorkSheet ? -1 : 1;
            }

            return left.Name.CompareTo(right.Name);
        }
    }
}
