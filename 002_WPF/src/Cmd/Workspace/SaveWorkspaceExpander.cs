/*
 * Expander with a bindable IsExpanderEnabled flag. Its constructor loads
 * SaveWorkspaceExpander.style.xaml from the assembly as its resource dictionary, replacing any
 * Resources set earlier.
 */
using System;
using System.Windows;
using System.Windows.Controls;

namespace WPF.Cmd.Workspace
{
    public class SaveWorkspaceExpander : Expander
    {
        /// <summary>
        /// Registered without metadata, so the flag defaults to false and a change triggers no
        /// callback.
        /// </summary>
        public static readonly DependencyProperty IsExpanderEnabledProperty = DependencyProperty.Register("IsExpanderEnabled", typeof(bool), typeof(SaveWorkspaceExpander));

        public bool IsExpanderEnabled
        {
            get { return (bool)GetValue(IsExpanderEnabledProperty); }
            set { SetValue(IsExpanderEnabledProperty, value); }
        }
        private void Initialize()
        {
            var resources = new ResourceDictionary();
            resources.Source = new Uri("pack://application:,,,/WPF;component/Cmd/Workspace/SaveWorkspaceExpander.style.xaml", UriKind.RelativeOrAbsolute);
            this.Resources = resources;
        }

        public SaveWorkspaceExpander()
        {
            Initialize();
        }
    }
}
