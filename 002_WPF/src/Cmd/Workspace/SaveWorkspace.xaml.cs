/*
 * Hosts the save-workspace panel, whose expander reveals a list of existing workspaces with a
 * preview. Once loaded, the control listens to its view model's property changes. Whenever
 * Workspaces changes, it refreshes IsEnabled and closes an open expander if the list has become
 * empty. Expanding resizes the grid rows, hooks the list's selection and the view model's preview
 * event, and selects the first row; collapsing unhooks both. The new expander state then goes to
 * ExpandCommand, and list selections go to WorkspaceSelectionChangedCommand.
 */
using ZALNORO.Client.Core.Cmd.Managed;
using ZALNORO.Client.Core.Cmd.Managed.FieldsAndTopics;
using System;
using System.Windows;
using System.Windows.Controls;
using System.Windows.Input;
using System.Windows.Media.Animation;
using WPF.Common;

namespace WPF.Cmd.Workspace
{
    public partial class SaveWorkspace : UserControl
    {
        /// <summary>
        /// Bindable command, run with a null parameter whenever the workspace list selection
        /// changes while the expander is open.
        /// </summary>
        public static readonly DependencyProperty WorkspaceSelectionChangedCommandProperty =
            DependencyProperty.Register(
                "WorkspaceSelectionChangedCommand",
                typeof(System.Windows.Input.ICommand),
                typeof(SaveWorkspace),
                new UIPropertyMetadata(null));

        /// <summary>
        /// Bindable command, run with the expander's new IsExpanded value as a boxed bool after
        /// every expand or collapse.
        /// </summary>
        public static readonly DependencyProperty ExpandCommandProperty =
           DependencyProperty.Register(
               "ExpandCommand",
               typeof(System.Windows.Input.ICommand),
               typeof(SaveWorkspace),
               new UIPropertyMetadata(null));
        public SaveWorkspace()
        {
            this.InitializeComponent();

            // Subscription waits for Loaded because the hosting component assigns DataContext only
            // after this constructor returns.
            this.Loaded += (s, e) => this.SubscribeOpenModeChanged();
        }

        public System.Windows.Input.ICommand WorkspaceSelectionChangedCommand
        {
            get { return (System.Windows.Input.ICommand)GetValue(WorkspaceSelectionChangedCommandProperty); }
            set { SetValue(WorkspaceSelectionChangedCommandProperty, value); }
        }

        public System.Windows.Input.ICommand ExpandCommand
        {
            get { return (System.Windows.Input.ICommand)GetValue(ExpandCommandProperty); }
            set { SetValue(ExpandCommandProperty, value); }
        }

        private void SubscribeOpenModeChanged()
        {
            SaveWorkspaceViewModel viewModel = this.DataContext as SaveWorkspaceViewModel;
            if (viewModel != null)
            {
                // Removing before adding keeps a single handler when Loaded fires more than once,
                // for example when the control is attached to the tree again.
                viewModel.PropertyChanged -= ViewModel_PropertyChanged;
                viewModel.PropertyChanged += ViewModel_PropertyChanged;
            }
        }

        private void ViewModel_PropertyChanged(object sender, System.ComponentModel.PropertyChangedEventArgs e)
        {
            SaveWorkspaceViewModel viewModel = sender as SaveWorkspaceViewModel;
            if (e.PropertyName == "Workspaces")
            {
                // Deferred to Render priority. IsEnabled is true only while Workspaces has items,
                // so an open expander collapses once the list empties and is otherwise left open.
                this.Dispatcher.BeginInvoke(System.Windows.Threading.DispatcherPriority.Render, (Action)(() =>
                {
                    viewModel.UpdateIsEnabled();
                    if (Expander.IsExpanded)
                    {
                        Expander.IsExpanded = viewModel.IsEnabled;
                    }
                }));
            }
        }

        private void Expanded_Collapsed_Event(object sender, RoutedEventArgs e)
        {
            Expander expand = sender as Expander;
            SaveWorkspaceViewModel viewModel = this.DataContext as SaveWorkspaceViewModel;
            if (viewModel != null && expand != null)
            {

                if (expand.IsExpanded)
                {
                    //expand
                    MainGrid.RowDefinitions[0].Height = new GridLength(150);
                    // Expanded: the top row is fixed at 150 pixels and the list row below takes
                    // the remaining space. The collapsed branch reverses this, so the top row
                    // fills and the bottom row shrinks to its content.
                    MainGrid.RowDefinitions[1].Height = new GridLength(1, GridUnitType.Star);
                    // The handlers are attached at Render priority. SelectedIndex is set to 0
                    // after the selection handler is in place, so selecting the first row reaches
                    // WorkspaceSelectionChangedCommand; if row 0 was already selected, no
                    // SelectionChanged fires.
                    Dispatcher.BeginInvoke(System.Windows.Threading.DispatcherPriority.Render,
                        (Action)(() =>
                        {
                            viewModel.LoadPreview += LoadItems;
                            WorkspaceGrid.WorkspaceList.SelectionChanged += SelectionListChanged;
                            WorkspaceGrid.WorkspaceList.SelectedIndex = 0;

                        }));
                }
                else
                {
                    MainGrid.RowDefinitions[0].Height = new GridLength(1, GridUnitType.Star);
                    MainGrid.RowDefinitions[1].Height = new GridLength(1, GridUnitType.Auto);
                    //collapsed
                    Dispatcher.BeginInvoke(System.Windows.Threading.DispatcherPriority.Render,
                        (Action)(() =>
                        {
                            viewModel.LoadPreview -= LoadItems;
                            if (WorkspaceGrid.WorkspaceList != null)
                            {
                                WorkspaceGrid.WorkspaceList.SelectionChanged -= SelectionListChanged;
                            }

                        }));

                }

                // CanExecute is asked with null, while Execute receives the bool expander state
                // that the view model's expand command unboxes.
                if (this.ExpandCommand.CanExecute(null))
                {
                    this.ExpandCommand.Execute(expand.IsExpanded);
                }
            }
        }
        private void SelectionListChanged(object sender, SelectionChangedEventArgs e)
        {
            if (this.WorkspaceSelectionChangedCommand.CanExecute(null))
            {
                this.WorkspaceSelectionChangedCommand.Execute(null);
            }
        }

        /// <summary>
        /// Target of the view model's LoadPreview event while expanded; the workspace SDO is drawn
        /// into the grid's preview panel.
        /// </summary>
        private void LoadItems(SDO sdoWorkspace)
        {
            LoadWorkspacePreview.LoadPreviewPanelItems(sdoWorkspace, WorkspaceGrid.PreviewPanel);
        }
    }
}
