/*
 * Wraps the save-workspace control for the host: it builds the view, gives it a new
 * SaveWorkspaceViewModel as DataContext and shows it as Content.
 */
using ZALNORO.Client.Core.Cmd.Managed;
using ZALNORO.Client.Core.Cmd.Managed.FieldsAndTopics;
using System.Windows;
using WPF.Common;

namespace WPF.Cmd.Workspace
{
    class SaveWorkspaceComponent : ZalnoroComponent
    {
        private SaveWorkspace mView;
        public SaveWorkspaceComponent()
        {
            mView = new SaveWorkspace();
            mView.DataContext = new SaveWorkspaceViewModel();

            this.Content = mView;
        }
    }
}
