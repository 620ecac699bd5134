/*
 * View model for saving the current workspace under a name and an optional description. Its
 * commands send CmdCommand, CmdCancel or CmdExpand messages through the base class's
 * SendCmdMessage. The host's OnData call fills Name and Description from the initial workspace
 * message and passes every message on to the shared ProcessData. Choosing a workspace in the list
 * copies its name and description into the editable fields before the base class reports the
 * selection. The expander state recorded by OnExpand picks the wording of the replace prompt.
 */
using ZALNORO.Client.Core.Cmd.Managed;
using ZALNORO.Client.Core.Cmd.Managed.FieldsAndTopics;
using System;
using System.Windows.Input;
using WPF.Common;

namespace WPF.Cmd.Workspace
{
    class SaveWorkspaceViewModel : WorkspaceViewModelBase
    {
        public SaveWorkspaceViewModel()
            : base()
        {
            this.SaveCommand = new DelegateCommand(this.OnActionClicked, null);
            this.CancelCommand = new DelegateCommand(this.OnCancel, null);
            this.SelectionChangedCommand = new DelegateCommand(this.WorkspaceListSelectionChanged, null);
            // The parameter is unboxed as bool, so it must be the bool the view passes with
            // Execute.
            this.ExpandCommand = new DelegateCommand<object>((val) => this.OnExpand((bool)val));
        }

        protected override void OnActionClicked()
        {
            SDO sdoActionMessage = new SDO();
            SDO sdoResponse = new SDO();

            sdoActionMessage.Topic = SdoTopic.CmdCommand;
            sdoActionMessage.SetAtGrow(SdoField.EmptyIfPresentElseError, 0, true);

            // The collapsed state uses the already-exists prompt and the expanded state the
            // confirm-replace prompt; the %s in each is sent as part of the text.
            if (!IsExpanded)
            {
                sdoActionMessage.SetAtGrow(SdoField.PromptIfPresentElseError, 0, "\"%s\" already exists. Do you want to replace it ?");
            }
            else
            {
                sdoActionMessage.SetAtGrow(SdoField.PromptIfPresentElseError, 0, "Are you sure you wish to replace \"%s\"?");
            }
            sdoActionMessage.SetAtGrow(SdoField.WorkspaceName, 0, this.Name);
            // A blank or whitespace-only description is left out of the message rather than sent
            // empty.
            if (!String.IsNullOrWhiteSpace(this.Description))
            {
                sdoActionMessage.SetAtGrow(SdoField.WorkspaceDesc, 0, this.Description);
            }

            this.SendCmdMessage(sdoActionMessage, sdoResponse);
        }

        public override void WorkspaceListSelectionChanged()
        {
            // With no selection, nothing is copied and nothing is sent to the host.
            if (this.SelectedWorkspace != null)
            {
                Name = SelectedWorkspace.Name;
                Description = SelectedWorkspace.Description;
                base.WorkspaceListSelectionChanged();
            }
        }

        public void OnCancel()
        {
            SDO sdoActionMessage = new SDO();
            SDO sdoResponse = new SDO();

            sdoActionMessage.Topic = SdoTopic.CmdCommand;
            sdoActionMessage.SetAtGrow(SdoField.CmdCancel, 0, true);

            this.SendCmdMessage(sdoActionMessage, sdoResponse);
        }

        public void OnExpand(bool isExpand)
        {
            IsExpanded = isExpand;

            SDO sdoExpand = new SDO();
            SDO sdoResponse = new SDO();

            sdoExpand.Topic = SdoTopic.CmdExpand;
            // The expanded state travels in the ITSName field of the CmdExpand message.
            sdoExpand.SetAtGrow(SdoField.ITSName, 0, isExpand);
            this.SendCmdMessage(sdoExpand, sdoResponse);
        }

        /// <summary>
        /// Set only by OnExpand, so it stays false until the first expand or collapse.
        /// </summary>
        private bool IsExpanded;

        [ZalnoroComponent(ZalnoroComponentMethod.OnData)]
        public bool OnData(SDO sdo, int? nRequestID)
        {
            // Description is assigned before Name, and missing fields fall back to empty strings.
            // ProcessData still runs afterwards for every topic.
            if ((SdoTopic)sdo.Topic == SdoTopic.CmdWorkspaceInitial)
            {
                Description = SdoHelper.Query<string>(sdo, SdoField.WorkspaceDesc, 0, String.Empty);
                Name = SdoHelper.Query<string>(sdo, SdoField.WorkspaceName, 0, String.Empty);
            }

            ProcessData(sdo, nRequestID);

            return true;
        }

        #region Properties

        private string _description;
        public string Description
        {
            get { return _description; }
            set
            {
                // Leading whitespace of any kind is trimmed, because an empty trim set means
                // whitespace. Only newline, carriage return and space are trimmed from the end: "
                // notes\t\r\n" becomes "notes\t". Null stays null.
                _description = value?.TrimStart(new char[] { }).TrimEnd(new char[] { '\n', '\r', ' ' });
                RaisePropertyChanged("Description");
            }
        }

        private string _name;
        public string Name
        {
            get { return _name; }
            set
            {
                // Stored trimmed, so the saved name carries no surrounding whitespace.
                _name = value.Trim();
                RaisePropertyChanged("Name");
            }
        }

        /// <summary>
        /// Computed from Workspaces with no notification of its own. UpdateIsEnabled raises the
        /// change, which the view does after each Workspaces change.
        /// </summary>
        public bool IsEnabled
        {
            get
            {
                return this.Workspaces.Count > 0;
            }
        }

        public void UpdateIsEnabled()
        {
            this.RaisePropertyChanged("IsEnabled");
        }

        public ICommand SaveCommand { get; private set; }

        public ICommand CancelCommand { get; private set; }

        public ICommand SelectionChangedCommand { get; private set; }

        public ICommand ExpandCommand { get; private set; }

        #endregion
    }
}
