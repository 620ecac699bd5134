/*
 * Adds to WorkspaceViewModel the commands that send workspace metadata, new-workspace and
 * authorise requests. Each request is a CmdCommand-topic SDO with one flag field set at row 0,
 * passed through SendCmdMessage. The metadata save sends the current SelectedName and
 * SelectedDescription. Its CanExecute also records SelectedName as the value the WorkspaceSave
 * button depends on.
 */
using ZALNORO.Client.Core.Cmd.Managed;
using ZALNORO.Client.Core.Cmd.Managed.FieldsAndTopics;
using System.Collections.Generic;
using System.Windows.Input;
using WPF.Common;

namespace WPF.Cmd.Workspace
{
    public partial class WorkspaceViewModel : WorkspaceViewModelBase
    {
        protected void SaveMetaData()
        {
            SDO sdoActionMessage = new SDO();
            SDO sdoResponse = new SDO();

            sdoActionMessage.Topic = SdoTopic.CmdCommand;
            sdoActionMessage.SetAtGrow(SdoField.WorkspaceMetadataSave, 0, true);
            sdoActionMessage.SetAtGrow(SdoField.WorkspaceName, 0, SelectedName);
            // SelectedDescription is null when blank, so null is passed in that case.
            sdoActionMessage.SetAtGrow(SdoField.WorkspaceDesc, 0, SelectedDescription);

            this.SendCmdMessage(sdoActionMessage, sdoResponse);
        }

        protected void AddWorkspace()
        {
            SDO sdoWorkspaceClicked = new SDO();
            SDO sdoResponse = new SDO();

            sdoWorkspaceClicked.Topic = SdoTopic.CmdCommand;
            sdoWorkspaceClicked.SetAtGrow(SdoField.CmdNew, 0, true);

            this.SendCmdMessage(sdoWorkspaceClicked, sdoResponse);
        }

        protected void AuthoriseWorkspace()
        {
            SDO sdoWorkspaceClicked = new SDO();
            SDO sdoResponse = new SDO();

            sdoWorkspaceClicked.Topic = SdoTopic.CmdCommand;
            sdoWorkspaceClicked.SetAtGrow(SdoField.WorkspaceAuthorised, 0, true);

            this.SendCmdMessage(sdoWorkspaceClicked, sdoResponse);
        }

        /// <summary>
        /// Also refreshes button state each time the save command's CanExecute is queried.
        /// </summary>
        protected bool SaveMetaDataCanUpdateState()
        {
            Dictionary<string, string> buttonAllocations = new Dictionary<string, string>();
            // Example: SelectedName "" (a whitespace-only name is trimmed to empty) makes
            // CanUpdateState false; "Q1" makes it true if no other recorded button holds a blank
            // value.
            buttonAllocations.Add("WorkspaceSave", SelectedName);
            UpdateActionButtonState("WorkspaceSave", buttonAllocations);

            return base.CanUpdateState();
        }

        /// <summary>
        /// Tagged for the host's Synchronisation call; the data goes through ProcessData, which
        /// reads the list nested in WORKSPACELIST.
        /// </summary>
        [ZalnoroComponent(ZalnoroComponentMethod.Synchronisation)]
        public override bool WorkspaceInit(SDO sdo, int? nRequestID = null)
        {
            return base.WorkspaceInit(sdo, nRequestID);
        }

        public ICommand SaveWorkspaceMetaDataCommand { get; private set; }

        public ICommand AddWorkspaceCommand { get; private set; }

        public ICommand AuthoriseWorkspaceCommand { get; private set; }
    }
}
