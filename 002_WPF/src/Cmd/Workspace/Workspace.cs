/*
 * Holds one workspace row: its name, its description and two timestamps, each raising change
 * notification through SetField. An IsSelected flag marks rows for export and multi-delete. Each
 * of the four data properties is tagged with the SDO field it pairs with, which the view model
 * relies on when it reflects a response row onto an instance.
 */
using System;
using WPF.Common;

namespace WPF.Cmd.Workspace
{
    public class Workspace : ViewModelBase
    {
        public Workspace()
            : base()
        {
            IsSelected = false;
            // A new empty workspace starts with LastUpdated at the current local time, while
            // LastAccessed stays at DateTime.MinValue.
            LastUpdated = DateTime.Now;
        }

        public Workspace(string name, string description, DateTime lastAccessed, DateTime lastUpdated)
        {
            Name = name;
            Description = description;
            LastAccessed = lastAccessed;
            LastUpdated = lastUpdated;
            IsSelected = false;
        }

        private string _name;
        [ZALNORO.Client.Core.Cmd.Managed.SDOField((ushort)ZALNORO.Client.Core.Cmd.Managed.FieldsAndTopics.SdoField.WorkspaceName)]
        public string Name
        {
            get { return _name; }
            set
            {
                this.SetField(ref this._name, value, "Name");
            }
        }

        private string _description;
        [ZALNORO.Client.Core.Cmd.Managed.SDOField((ushort)ZALNORO.Client.Core.Cmd.Managed.FieldsAndTopics.SdoField.WorkspaceDesc)]
        public string Description
        {
            get { return _description; }
            set
            {
                this.SetField(ref this._description, value, "Description");
            }
        }

        private DateTime _lastAccessed;
        [ZALNORO.Client.Core.Cmd.Managed.SDOField((ushort)ZALNORO.Client.Core.Cmd.Managed.FieldsAndTopics.SdoField.WorkspaceLastAccessed)]
        public DateTime LastAccessed
        {
            get { return _lastAccessed; }
            set
            {
                this.SetField(ref this._lastAccessed, value, "LastAccessed");
            }
        }

        private DateTime _lastUpdated;
        [ZALNORO.Client.Core.Cmd.Managed.SDOField((ushort)ZALNORO.Client.Core.Cmd.Managed.FieldsAndTopics.SdoField.WorkspaceLastUpdated)]
        public DateTime LastUpdated
        {
            get { return _lastUpdated; }
            // Private setter, so callers supply this value through the four-argument constructor.
            private set
            {
                this.SetField(ref this._lastUpdated, value, "LastUpdated");
            }
        }

        /// <summary>
        /// Plain property with no change notification; the view model reads it when exporting or
        /// deleting the selected rows.
        /// </summary>
        public bool IsSelected { get; set; }
    }
}
