/*
 * Hosts the migration status screen by creating a MigrationView, giving it a new
 * MigrationViewModel as its DataContext and making that view the component's content.
 */
using System.Windows.Markup;
using ZALNORO.Client.Core.Cmd.Managed;
using ZALNORO.Client.Core.Cmd.Managed.FieldsAndTopics;
using System.Windows;
using WPF.Common;

namespace WPF.Cmd.Migration
{
    public class MigrationStatusComponent : ZalnoroComponent
    {
        private MigrationView mView;

        public MigrationStatusComponent()
        {
            mView = new MigrationView();
            mView.DataContext = new MigrationViewModel();
            this.Content = mView;
        }
    }
}
