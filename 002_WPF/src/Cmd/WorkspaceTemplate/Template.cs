/*
 * Describes one workspace template as a bindable list item. Name, description and group can only
 * be set through the constructor, while IsSelected stays writable from outside. The first three
 * properties carry SDOField attributes that tie them to SdoField values.
 */
using ZALNORO.Client.Core.Cmd.Managed;
using WPF.Common;

namespace WPF.Cmd.WorkspaceTemplate
{
    internal class Template : ViewModelBase
    {
        /// <summary>
        /// Leaves Name, Description and Group null, because their setters are private.
        /// </summary>
        public Template() { }

        public Template(string name, string description, string group)
        {
            Name = name;
            Description = description;
            Group = group;
        }

        private string _name;
        [SDOField((ushort)ZALNORO.Client.Core.Cmd.Managed.FieldsAndTopics.SdoField.WORKSPACENAME)]
        public string Name
        {
            get => _name;
            private set => SetField(ref _name, value);
        }

        private string _description;
        [SDOField((ushort)ZALNORO.Client.Core.Cmd.Managed.FieldsAndTopics.SdoField.DESCRIPTION)]
        public string Description
        {
            get => _description;
            private set => SetField(ref _description, value);
        }

        private string _group;
        [SDOField((ushort)ZALNORO.Client.Core.Cmd.Managed.FieldsAndTopics.SdoField.WORKSPACETEMPLATE_GROUP)]
        public string Group
        {
            get => _group;
            private set => SetField(ref _group, value);
        }

        /// <summary>
        /// Unlike the other values, this one has no SDOField attribute and has a public setter.
        /// </summary>
        private bool _isSelected;
        public bool IsSelected
        {
            get => _isSelected;
            set => SetField(ref _isSelected, value);
        }
    }
}
