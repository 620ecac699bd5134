/*
 * Hosts the template picker: builds a TemplateView, gives it a new TemplateViewModel as data
 * context, and shows it as content.
 */
using WPF.Common;

namespace WPF.Cmd.WorkspaceTemplate
{
    internal class TemplateComponent : ZalnoroComponent
    {
        private readonly TemplateView mView = null;

        public TemplateComponent()
        {
            mView = new TemplateView();
            mView.DataContext = new TemplateViewModel();

            this.Content = mView;
        }
    }
}
