/*
 * Wraps WorkspaceView for the host, giving it a new WorkspaceViewModel as DataContext and showing
 * it as Content.
 */
using ZALNORO.Client.Core.Cmd.Managed;
using WPF.Common;

namespace WPF.Cmd.Workspace
{
    public class WorkspaceComponent : ZalnoroComponent
    {
        private WorkspaceView mView;
        public WorkspaceComponent()
        {
            mView = new WorkspaceView();
            mView.DataContext = new WorkspaceViewModel();

            this.Content = mView;
        }
    }
}
