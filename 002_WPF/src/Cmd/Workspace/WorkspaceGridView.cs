/*
 * Templated control for the workspace list. It exposes bindable properties for the item source,
 * the selected item and three commands, and hands its named template parts out as properties. The
 * constructor assigns a resource dictionary loaded from WorkspaceGridView.style.xaml.
 * OnApplyTemplate then looks up WorkspaceList, PreviewPanel and RightPanel in the applied template
 * and stores them. Every property here is registered with no metadata, so each starts null and
 * changes without a callback.
 */
using System.Collections;
using System.Windows;
using System.Windows.Controls;
using System.Windows.Input;

namespace WPF.Cmd.Workspace
{
    public class WorkspaceGridView : UserControl
    {
        /// <summary>
        /// Items the control shows; any IEnumerable is accepted, and null is the default.
        /// </summary>
        public static readonly DependencyProperty CollectionSourceProperty =
            DependencyProperty.Register(
                "CollectionSource",
                typeof(IEnumerable),
                typeof(WorkspaceGridView),
                null);

        public IEnumerable CollectionSource
        {
            get { return (IEnumerable)GetValue(CollectionSourceProperty); }
            set { SetValue(CollectionSourceProperty, value); }
        }


        /// <summary>
        /// With no metadata, bindings to this property are one-way by default, so a binding that
        /// must push the selection back has to request TwoWay.
        /// </summary>
        public static readonly DependencyProperty SelectedItemProperty =
            DependencyProperty.Register(
                "SelectedItem",
                typeof(object),
                typeof(WorkspaceGridView),
                null);

        public object SelectedItem
        {
            get { return GetValue(SelectedItemProperty); }
            set { SetValue(SelectedItemProperty, value); }
        }



        /// <summary>
        /// The control stores its three commands but runs none of them itself; whatever binds them
        /// or uses them in the template decides when they fire.
        /// </summary>
        public static readonly DependencyProperty DeleteSelectedCommandProperty =
            DependencyProperty.Register(
                "DeleteSelectedCommand",
                typeof(ICommand),
                typeof(WorkspaceGridView),
                null);

        public ICommand DeleteSelectedCommand
        {
            get { return (ICommand)GetValue(DeleteSelectedCommandProperty); }
            set { SetValue(DeleteSelectedCommandProperty, value); }
        }


        public static readonly DependencyProperty DeleteCommandProperty =
            DependencyProperty.Register(
                "DeleteCommand",
                typeof(ICommand),
                typeof(WorkspaceGridView),
                null);

        public ICommand DeleteCommand
        {
            get { return (ICommand)GetValue(DeleteCommandProperty); }
            set { SetValue(DeleteCommandProperty, value); }
        }


        public static readonly DependencyProperty ActionCommandProperty =
            DependencyProperty.Register(
                "ActionCommand",
                typeof(ICommand),
                typeof(WorkspaceGridView),
                null);

        public ICommand ActionCommand
        {
            get { return (ICommand)GetValue(ActionCommandProperty); }
            set { SetValue(ActionCommandProperty, value); }
        }



        /// <summary>
        /// OnApplyTemplate sets this from the template part of the same name. The setter is public,
        /// so a binding or a caller can overwrite it until the template is applied again.
        /// </summary>
        public static readonly DependencyProperty RightPanelProperty =
            DependencyProperty.Register(
                "RightPanel",
                typeof(DockPanel),
                typeof(WorkspaceGridView),
                null);

        public DockPanel RightPanel
        {
            get { return (DockPanel)GetValue(RightPanelProperty); }
            set { SetValue(RightPanelProperty, value); }
        }

        public static readonly DependencyProperty WorkspaceListProperty =
            DependencyProperty.Register(
                "WorkspaceList",
                typeof(ListBox),
                typeof(WorkspaceGridView),
                null);

        public ListBox WorkspaceList
        {
            get { return (ListBox)GetValue(WorkspaceListProperty); }
            set { SetValue(WorkspaceListProperty, value); }
        }

        public static readonly DependencyProperty PreviewPanelProperty =
            DependencyProperty.Register(
                "PreviewPanel",
                typeof(Grid),
                typeof(WorkspaceGridView),
                null);

        public Grid PreviewPanel
        {
            get { return (Grid)GetValue(PreviewPanelProperty); }
            set { SetValue(PreviewPanelProperty, value); }
        }



        

        public override void OnApplyTemplate()
        {
            base.OnApplyTemplate();

            // FindName combined with as gives null when a part is missing or is of another type,
            // so these three properties can be null after such a template is applied.
            WorkspaceList = this.Template.FindName("WorkspaceList", this) as ListBox;
            PreviewPanel = this.Template.FindName("PreviewPanel", this) as Grid;
            RightPanel = this.Template.FindName("RightPanel", this) as DockPanel;
        }

        private void Initialize()
        {
            var resources = new ResourceDictionary();
            resources.Source = new System.Uri("pack://application:,,,/WPF;component/Cmd/Workspace/WorkspaceGridView.style.xaml", System.UriKind.RelativeOrAbsolute);
            this.Resources = resources;
        }

        /// <summary>
        /// The style dictionary is loaded here, before any template is applied, and it replaces
        /// Resources as a whole.
        /// </summary>
        public WorkspaceGridView()
        {
            Initialize();
        }
    }
}
