/*
 * Code-behind for the workspace manager view, where the selected workspace's name and description
 * can be edited inline. Each keystroke in either text box is copied into the view model. An edit
 * session starts from an edit button and ends on Escape, Return (name only), a click elsewhere or
 * loss of focus; ending it resets the caret and runs SaveWorkspaceMetaDataCommand. Loaded hooks
 * the list selection and the view model's PropertyChanged, LoadPreview and GetEditingMode events.
 * Unloaded releases them through the remembered view model.
 */
using ZALNORO.Client.Core.Cmd.Managed;
using System;
using System.Windows;
using System.Windows.Controls;
using System.Windows.Input;
using System.Windows.Media.Animation;
using System.Windows.Threading;
using WPF.Common;

namespace WPF.Cmd.Workspace
{
    public partial class WorkspaceView : UserControl
    {
        /// <summary>
        /// Bindable command, run with a null parameter whenever an edit session ends with saving
        /// requested.
        /// </summary>
        public static readonly DependencyProperty SaveWorkspaceMetaDataCommandProperty =
            DependencyProperty.Register(
                "SaveWorkspaceMetaDataCommand",
                typeof(System.Windows.Input.ICommand),
                typeof(WorkspaceView),
                new UIPropertyMetadata(null));

        public static readonly DependencyProperty WorkspaceSelectionChangedCommandProperty =
            DependencyProperty.Register(
                "WorkspaceSelectionChangedCommand",
                typeof(System.Windows.Input.ICommand),
                typeof(WorkspaceView),
                new UIPropertyMetadata(null));

        public System.Windows.Input.ICommand SaveWorkspaceMetaDataCommand
        {
            get { return (System.Windows.Input.ICommand)GetValue(SaveWorkspaceMetaDataCommandProperty); }
            set { SetValue(SaveWorkspaceMetaDataCommandProperty, value); }
        }

        public System.Windows.Input.ICommand WorkspaceSelectionChangedCommand
        {
            get { return (System.Windows.Input.ICommand)GetValue(WorkspaceSelectionChangedCommandProperty); }
            set { SetValue(WorkspaceSelectionChangedCommandProperty, value); }
        }
        public WorkspaceView()
        {
            this.InitializeComponent();
            // Copying on every TextChanged keeps the view model's SelectedName, which it stores
            // trimmed, current before any save is triggered.
            SelectedName.TextChanged += (s, e) =>
            {
                WorkspaceViewModel viewModel = this.DataContext as WorkspaceViewModel;
                if (viewModel != null)
                {
                    viewModel.SelectedName = (s as TextBox).Text;
                }
            };
            SelectedDescription.TextChanged += (s, e) =>
            {
                WorkspaceViewModel viewModel = this.DataContext as WorkspaceViewModel;
                if (viewModel != null)
                {
                    // The view model stores a blank description as null.
                    viewModel.SelectedDescription = (s as TextBox).Text;
                }
            };
            this.Loaded += (s, e) =>  SubscribeOpenModeChanged();
            this.Unloaded += (s, e) => UnsubscribeOpenModeChanged();
        }

        /// <summary>
        /// The view model whose events are hooked, kept so that Unloaded unhooks the same instance
        /// even if DataContext has changed since.
        /// </summary>
        private WorkspaceViewModel subscribedViewModel;

        private void WorkspaceList_SelectionChanged(object sender, SelectionChangedEventArgs e)
        {
            if (this.WorkspaceSelectionChangedCommand.CanExecute(null))
            {
                this.WorkspaceSelectionChangedCommand.Execute(null);
            }
        }

        private void ViewModel_PropertyChanged(object sender, System.ComponentModel.PropertyChangedEventArgs e)
        {
            if(e.PropertyName == "Workspaces")
            {
                // The first row is selected after each Workspaces change, deferred to Render
                // priority.
                this.Dispatcher.BeginInvoke(System.Windows.Threading.DispatcherPriority.Render, (Action)(() =>
                {
                    WorkspaceGrid.WorkspaceList.SelectedIndex = 0;
                }));
            }
        }

        private void UnsubscribeOpenModeChanged()
        {
            if (WorkspaceGrid.WorkspaceList != null)
            {
                WorkspaceGrid.WorkspaceList.SelectionChanged -= WorkspaceList_SelectionChanged;
            }
            UnsubscribeViewModel();
        }

        private void SubscribeOpenModeChanged()
        {
            WorkspaceViewModel viewModel = this.DataContext as WorkspaceViewModel;
            if(viewModel != null)
            {
                // The list hook is deferred to Render priority; removing it first keeps a single
                // handler across repeated Loaded events.
                Dispatcher.BeginInvoke(System.Windows.Threading.DispatcherPriority.Render, (Action)(() => 
                {
                    WorkspaceGrid.WorkspaceList.SelectionChanged -= WorkspaceList_SelectionChanged;
                    WorkspaceGrid.WorkspaceList.SelectionChanged += WorkspaceList_SelectionChanged;
                }));

                // Releasing any earlier view model first avoids holding two sets of handlers after
                // a reload.
                UnsubscribeViewModel();
                subscribedViewModel = viewModel;
                viewModel.PropertyChanged += ViewModel_PropertyChanged;

                viewModel.LoadPreview += LoadItems;
                viewModel.GetEditingMode += GetEditingMode;

            }
            // Moves keyboard focus to the next element after this view.
            this.MoveFocus(new TraversalRequest(FocusNavigationDirection.Next));
        }

        private void UnsubscribeViewModel()
        {
            if (subscribedViewModel != null)
            {
                subscribedViewModel.PropertyChanged -= ViewModel_PropertyChanged;
                subscribedViewModel.LoadPreview -= LoadItems;
                subscribedViewModel.GetEditingMode -= GetEditingMode;
                subscribedViewModel = null;
            }
        }

        private void LoadItems(SDO sdoWorkspace)
        {
            LoadWorkspacePreview.LoadPreviewPanelItems(sdoWorkspace, WorkspaceGrid.PreviewPanel);
        }

        /// <summary>
        /// Answers the view model's GetEditingMode query: true while either edit box has focus.
        /// </summary>
        private bool GetEditingMode()
        {
            return SelectedName.IsFocused || SelectedDescription.IsFocused;
        }

        /// <summary>
        /// The box is enabled before Focus is called, since a disabled element cannot take focus.
        /// </summary>
        private void OnEditName(object sender, RoutedEventArgs e)
        {
            this.Enable_SelectedNameEditing(true);
            SelectedName.Focus();

        }

        private void OnEditDescription(object sender, RoutedEventArgs e)
        {
            this.Enable_SelectedDescEditing(true);
            SelectedDescription.Focus();
        }

        /// <summary>
        /// Focus moving to this box's own context menu does not count as leaving the box, so
        /// right-click commands keep the edit session open.
        /// </summary>
        private bool IsContextMenuInFocus(object sender, KeyboardFocusChangedEventArgs e)
        {
            TextBox text = sender as TextBox;
            if (e.NewFocus is ContextMenu && (e.NewFocus as ContextMenu).PlacementTarget == text)
            {
                return true;
            }
            return false;
        }

        private void SelectedName_LostFocus(object sender, KeyboardFocusChangedEventArgs e)
        {
            if (IsContextMenuInFocus(sender, e))
            {
                return;
            }
            this.Enable_SelectedNameEditing(false);
        }
        private void SelectedDescription_LostFocus(object sender, KeyboardFocusChangedEventArgs e)
        {
            if (IsContextMenuInFocus(sender, e))
            {
                return;
            }
            this.Enable_SelectedDescEditing(false);
        }

        /// <summary>
        /// The grid takes focus away from the boxes first. Description editing then ends without a
        /// save of its own, and name editing ends with the default save.
        /// </summary>
        private void WorkspaceView_MouseDown(object sender, MouseButtonEventArgs e)
        {
            MainGrid.Focus();
            Enable_SelectedDescEditing(false, false);
            Enable_SelectedNameEditing(false);
        }
        private void SelectedName_KeyDown(object sender, KeyEventArgs e)
        {
            // Escape first undoes the last change when possible; both Escape and Return then end
            // editing and save.
            if (e.Key == Key.Escape ||
                e.Key == Key.Return)
            {
                if (e.Key == Key.Escape && SelectedName.CanUndo)
                {
                    SelectedName.Undo();
                }

                Enable_SelectedNameEditing(false);
            }


        }

        private void SelectedDescription_KeyDown(object sender, KeyEventArgs e)
        {
            // Only Escape ends description editing; Return is left to the text box.
            if (e.Key == Key.Escape)
            {
                if (SelectedDescription.CanUndo)
                {
                    SelectedDescription.Undo();
                }

                Enable_SelectedDescEditing(false);
            }
        }

        /// <summary>
        /// The edit button is hidden rather than collapsed while editing, so its space in the
        /// layout is kept.
        /// </summary>
        private void Enable_SelectedNameEditing(bool bEnable, bool bSave = true)
        {
            SelectedName.IsEnabled = bEnable;


            EditNameBtn.Visibility = bEnable ? Visibility.Hidden : Visibility.Visible;

            if (!bEnable && EditNameBtn.IsEnabled)
            {

                // An emptied name is refilled with the selected workspace's name and the method
                // returns without saving. Without a WorkspaceViewModel, the empty text goes on to
                // the save.
                if (String.IsNullOrEmpty(SelectedName.Text))
                {
                    WorkspaceViewModel viewModel = this.DataContext as WorkspaceViewModel;
                    if (viewModel != null)
                    {
                        SelectedName.Text = viewModel.SelectedWorkspace.Name;
                        return;
                    }
                }
                // Moving the caret to 0 and scrolling home show the start of a long name once
                // editing closes.
                SelectedName.CaretIndex = 0;
                SelectedName.ScrollToHome();

                if (bSave)
                {
                    this.SaveNameAndDesc();
                }
            }
        }

        private void Enable_SelectedDescEditing(bool bEnable, bool bSave = true)
        {
            SelectedDescription.IsEnabled = bEnable;

            EditDescBtn.Visibility = bEnable ? Visibility.Hidden : Visibility.Visible;


            // Only while the edit button is enabled does closing reset the caret and save.
            if (!bEnable && EditDescBtn.IsEnabled)
            {

                SelectedDescription.CaretIndex = 0;
                SelectedDescription.ScrollToHome();

                if (bSave)
                {
                    this.SaveNameAndDesc();
                }
            }

        }

        /// <summary>
        /// Runs only when the bound command's CanExecute allows it.
        /// </summary>
        private void SaveNameAndDesc()
        {
            if (this.SaveWorkspaceMetaDataCommand.CanExecute(null))
            {
                this.SaveWorkspaceMetaDataCommand.Execute(null);
            }
        }
    }
}
