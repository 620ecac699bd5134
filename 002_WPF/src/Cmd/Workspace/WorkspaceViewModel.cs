/*
 * Drives the workspace manager: a list of workspaces, a current selection, and commands to open,
 * delete, rename, import and export them. Each request is an SDO passed with an empty response SDO
 * to the CmdMessage event; import and export read their results from that response once the send
 * returns. Host messages arrive through OnData, which fills the list, forwards previews and
 * answers edit-mode queries. WorkspaceViewModelBase holds the list, selection, delete and open
 * commands and ProcessData, which both workspace screens share.
 */
using ZALNORO.Client.Core.Cmd.Managed;
using ZALNORO.Client.Core.Cmd.Managed.FieldsAndTopics;
using Microsoft.Win32;
using System;
using System.Collections.Generic;
using System.Collections.ObjectModel;
using System.IO;
using System.Linq;
using System.Windows;
using WPF.Common;

namespace WPF.Cmd.Workspace
{
    public partial class WorkspaceViewModel : WorkspaceViewModelBase
    {
        public WorkspaceViewModel():base()
        {
            CancelCommand = new DelegateCommand(OnCancelClicked);
            // Export is enabled only while a workspace is selected, the same rule as
            // ActionCommand.
            ExportCommand = new DelegateCommand(OnExportClicked, OnActionCanExecute);
            ImportCommand = new DelegateCommand(OnImportClicked);
            SaveMetadataCommand = new DelegateCommand(SaveWorkspaceMetaData);
            SelectionChangedCommand = new DelegateCommand(WorkspaceListSelectionChanged);
            CloseMessageBoxCommand = new DelegateCommand(OnMessageBoxCloseClicked);
            // CanExecute here records SelectedName for the save button as well as answering.
            this.SaveWorkspaceMetaDataCommand = new DelegateCommand(SaveMetaData, SaveMetaDataCanUpdateState);
            this.AddWorkspaceCommand = new DelegateCommand(AddWorkspace, null);
            this.AuthoriseWorkspaceCommand = new DelegateCommand(AuthoriseWorkspace, null);
        }

        [ZalnoroComponent(ZalnoroComponentMethod.OnData)]
        public bool OnData(SDO sdo, int? nRequestID)
        {
            switch (sdo.Topic)
            {
                // The list is read from the top level of this message, whereas ProcessData reads
                // it from the nested WORKSPACELIST SDO.
                case (SdoTopic)ZALNORO.Client.Core.Cmd.Managed.FieldsAndTopics.SdoTopic.WORKSPACERESPONSE:
                    SdoHelper.ReflectObservableCollectionFromSdoField(mWorkspaces, sdo, (SdoField)ZALNORO.Client.Core.Cmd.Managed.FieldsAndTopics.SdoField.WORKSPACENAME,
                        (data, row) =>
                        {
                            // The row predicate is false for rows flagged WORKSPACEHIDDEN.
                            return !SdoHelper.Query<bool>(data, (SdoField)ZALNORO.Client.Core.Cmd.Managed.FieldsAndTopics.SdoField.WORKSPACEHIDDEN, row);
                        });

                    // The folder in the response seeds the import dialog's starting directory; if
                    // the field is missing, it becomes an empty string.
                    workingDir = SdoHelper.Query<string>(sdo, (SdoField)ZALNORO.Client.Core.Cmd.Managed.FieldsAndTopics.SdoField.WORKSPACE_PATH, 0, "");
                    RaisePropertyChanged(nameof(Workspaces));
                    break;

                case (SdoTopic)ZALNORO.Client.Core.Cmd.Managed.FieldsAndTopics.SdoTopic.WORKSPACEPREVIEW:
                    LoadPreviewHandler(sdo);
                    break;

                case (SdoTopic)ZALNORO.Client.Core.Cmd.Managed.FieldsAndTopics.SdoTopic.COMMANDCONTRACT:
                    // The edit-mode answer is written into the incoming message itself at row 0;
                    // it is true while the view's name or description box has focus.
                    sdo.SetAtGrow((SdoField)ZALNORO.Client.Core.Cmd.Managed.FieldsAndTopics.SdoField.COMMANDCONTRACTDOCANEDIT, 0, GetEditingMode());
                    break;
            }

            return true;
        }
        
        public System.Windows.Input.ICommand CancelCommand { get; private set; }
        public System.Windows.Input.ICommand ExportCommand { get; private set; }
        public System.Windows.Input.ICommand ImportCommand { get; private set; }
        public System.Windows.Input.ICommand CloseMessageBoxCommand { get; private set; }
        public System.Windows.Input.ICommand SelectionChangedCommand { get; private set; }
        public System.Windows.Input.ICommand SaveMetadataCommand { get; private set; }

        /// <summary>
        /// Backs ShowMessageBox, which together with MessageBoxMsg drives the in-view message box
        /// that OnMessageBoxCloseClicked dismisses.
        /// </summary>
        private bool mShowMessageBox;
        public bool ShowMessageBox 
        { 
            get => mShowMessageBox;
            set
            {
                SetField(ref mShowMessageBox, value);
            }           
        }

        private string mMessageBoxMsg = "";
        public string MessageBoxMsg 
        { 
            get => mMessageBoxMsg; 
            set
            {
                SetField(ref mMessageBoxMsg, value);
            }
        }

        /// <summary>
        /// Stored trimmed and starts empty; the view pushes every keystroke into it.
        /// </summary>
        private string mSelectedName = "";
        public string SelectedName
        {
            get => mSelectedName;
            set
            {
                mSelectedName = value.Trim();
            }
        }

        /// <summary>
        /// Set from WORKSPACE_PATH on each list response and read only by the import dialog.
        /// </summary>
        private string mWorkingDir = "";
        public string workingDir
        {
            get => mWorkingDir;
            set
            {
                mWorkingDir = value;
            }
        }

        private string mSelectedDescription;
        public string SelectedDescription
        {
            get => mSelectedDescription;
            set
            {
                // Trimmed the same way as the save screen's Description, then an empty result is
                // stored as null, so a value made only of spaces and line breaks becomes null.
                mSelectedDescription = value?.TrimStart(Array.Empty<char>()).TrimEnd('\n', '\r', ' ');
                
                if (string.IsNullOrEmpty(mSelectedDescription))
                {
                    mSelectedDescription = null;
                }
            }
        }

        private void OnCancelClicked()
        {
            var sdoCmd = new SDO();
            var sdoResp = new SDO();
            sdoCmd.Topic = (SdoTopic)ZALNORO.Client.Core.Cmd.Managed.FieldsAndTopics.SdoTopic.WORKSPACE;
            sdoCmd.SetAtGrow((SdoField)ZALNORO.Client.Core.Cmd.Managed.FieldsAndTopics.SdoField.WORKSPACECLOSEONLY, 0, true);
            SendCmdMessage(sdoCmd, sdoResp);
        }

        private void OnImportClicked()
        {
            var fileDialog = new System.Windows.Forms.OpenFileDialog();

            fileDialog.Multiselect = true;
            fileDialog.Filter = "Workspace files (*.wsp)|*.wsp";
            // Starts in the working folder reported by the host, or in the user's documents folder
            // when that folder is empty or does not exist.
            fileDialog.InitialDirectory = string.IsNullOrEmpty(workingDir) || !Directory.Exists(workingDir) ?
                Environment.GetFolderPath(Environment.SpecialFolder.Personal) :
                workingDir;

            // Cancelling the dialog sends nothing.
            if (fileDialog.ShowDialog() != System.Windows.Forms.DialogResult.OK)
            {
                return;
            }
            var sdoCmd = new SDO();
            var sdoResp = new SDO();
            sdoCmd.Topic = (SdoTopic)ZALNORO.Client.Core.Cmd.Managed.FieldsAndTopics.SdoTopic.IMPORTWORKSPACE;

            // All chosen paths go into one request, one PATHNAME row per accepted file.
            foreach (var fileName in fileDialog.FileNames)
            {
                // The workspace name is the file name without its extension: Sales.wsp gives
                // Sales.
                string workspaceName = Path.GetFileNameWithoutExtension(fileName);

                // A file is added when no listed workspace has that name, ignoring case, or when
                // the user does not answer No to the replace prompt.
                if (!mWorkspaces.Any(p => string.Equals(p.Name, workspaceName, StringComparison.OrdinalIgnoreCase)) ||
                    MessageBox.Show(workspaceName + " already exists. Do you want to replace it?",
                    "Confirm Save As", 
                    MessageBoxButton.YesNo, 
                    MessageBoxImage.Question) 
                    != MessageBoxResult.No)
                {
                    sdoCmd.Add((SdoField)ZALNORO.Client.Core.Cmd.Managed.FieldsAndTopics.SdoField.PATHNAME, fileName);
                }
            }
            SendCmdMessage(sdoCmd, sdoResp);

            // Each returned WORKSPACENAME row is merged into the list before the message is built.
            UpdateOrAddObservableWorkspace(sdoResp);

            int rowCount = sdoResp.GetRowCount((SdoField)ZALNORO.Client.Core.Cmd.Managed.FieldsAndTopics.SdoField.WORKSPACENAME);
            if (rowCount > 0)
            {

                string msg = "Successfully imported ";
                // Up to three names are listed by name: two rows give Successfully imported "A",
                // "B", while five give Successfully imported (5) workspace files.
                if (rowCount <= MAX_WORKSPACE_NAME_IN_MESSAGE)
                {
                    for (int i = 0; i < sdoResp.GetRowCount((SdoField)ZALNORO.Client.Core.Cmd.Managed.FieldsAndTopics.SdoField.WORKSPACENAME); ++i)
                    {
                        if (i > 0)
                            msg += ", ";
                        msg += "\"" + SdoHelper.Query<string>(sdoResp, (SdoField)ZALNORO.Client.Core.Cmd.Managed.FieldsAndTopics.SdoField.WORKSPACENAME, i, "") + "\"";
                    }
                }
                else
                {
                    msg += $"({rowCount.ToString()}) workspace files";
                }
                ShowMessage(msg);
            }
        }

        /// <summary>
        /// Setting false before true means every call changes the flag to true, even when a message
        /// box was already showing, so listeners see it open again.
        /// </summary>
        private void ShowMessage(string strMessage)
        {
            ShowMessageBox = false;
            ShowMessageBox = true;
            MessageBoxMsg = strMessage;
        }

        private void OnMessageBoxCloseClicked()
        {
            ShowMessageBox = false;
        }

        /// <summary>
        /// Names are matched exactly, case-sensitive, against the list.
        /// </summary>
        private void UpdateOrAddObservableWorkspace(SDO sdoData)
        {
            var rowCount = sdoData.GetRowCount((SdoField)ZALNORO.Client.Core.Cmd.Managed.FieldsAndTopics.SdoField.WORKSPACENAME);
            for (int i = 0; i < rowCount; ++i)
            {
                var workspaceName = SdoHelper.Query<string>(sdoData, (SdoField)ZALNORO.Client.Core.Cmd.Managed.FieldsAndTopics.SdoField.WORKSPACENAME, i, "");
                var existingWorkspace = mWorkspaces.FirstOrDefault(x => x.Name == workspaceName);
                if (existingWorkspace != null)
                {
                    // An existing row is refreshed from the response row, moved to the end of the
                    // list and selected.
                    sdoData.ReflectTo(existingWorkspace, i);
                    mWorkspaces.Remove(existingWorkspace);
                    mWorkspaces.Add(existingWorkspace);
                    SelectedWorkspace = existingWorkspace;
                }
                else
                {
                    var workspace = new WPF.Cmd.Workspace.Workspace();
                    sdoData.ReflectTo(workspace, i);
                    // A new row is selected before it is added; after the loop, the last response
                    // row is the selection.
                    SelectedWorkspace = workspace;
                    mWorkspaces.Add(workspace);
                }
            }
        }

        private void OnExportClicked()
        {
            var sdoCmd = new SDO();
            var sdoResp = new SDO();
            sdoCmd.Topic = (SdoTopic)ZALNORO.Client.Core.Cmd.Managed.FieldsAndTopics.SdoTopic.EXPORTWORKSPACE;
            // Only rows with IsSelected set are exported, one WORKSPACENAME row each. With none
            // selected, the request is still sent with no names.
            foreach (var o in mWorkspaces.Where(o => o.IsSelected))
            {
                sdoCmd.Add((SdoField)ZALNORO.Client.Core.Cmd.Managed.FieldsAndTopics.SdoField.WORKSPACENAME, o.Name);
            }

            SendCmdMessage(sdoCmd, sdoResp);

			//WORKSPACENAME use for message only so no need to add new field (fyi )
            int rowCount = sdoResp.GetRowCount((SdoField)ZALNORO.Client.Core.Cmd.Managed.FieldsAndTopics.SdoField.WORKSPACENAME);
            if (rowCount > 0)
            {
                // Same three-name rule as import: four exported give Successfully exported  (4)
                // workspaces.
                string msg = "Successfully exported  ";
                if (rowCount <= MAX_WORKSPACE_NAME_IN_MESSAGE)
                {
                    for (int i = 0; i < sdoResp.GetRowCount((SdoField)ZALNORO.Client.Core.Cmd.Managed.FieldsAndTopics.SdoField.WORKSPACENAME); ++i)
                    {
                        if (i > 0)
                            msg += ", ";
                        msg += "\"" + SdoHelper.Query<string>(sdoResp, (SdoField)ZALNORO.Client.Core.Cmd.Managed.FieldsAndTopics.SdoField.WORKSPACENAME, i, "") + "\"";
                    }
                }
                else
                {
                    msg += $"({rowCount.ToString()}) workspaces";
                }
                ShowMessage(msg);
            }
        }

        /// <summary>
        /// The most names a result message lists one by one; above this, only the count is shown.
        /// </summary>
        const int MAX_WORKSPACE_NAME_IN_MESSAGE = 3;

        /// <summary>
        /// Renames or re-describes the selected workspace from SelectedName and
        /// SelectedDescription. Nothing happens with an empty list, with no selection, or when both
        /// values match the selection. A new name that another row already has, ignoring case,
        /// needs confirmation, and that row is then removed. The selected row is replaced at the
        /// end of the list by a new Workspace that keeps its LastAccessed and sets LastUpdated to
        /// now. The host then receives the new name, the old name and the timestamp.
        /// </summary>
        public void SaveWorkspaceMetaData()
        {
            var name = "";
            var desc = "";
            var lastAccessed = DateTime.Now;
            var dateCreated = DateTime.Now;

            if (mWorkspaces.Count == 0)
            {
                return;
            }

            if (SelectedWorkspace != null)
            {
                name = SelectedWorkspace.Name;
                desc = SelectedWorkspace.Description;
                lastAccessed = SelectedWorkspace.LastAccessed;
            }
            else
            {
                return;
            }

            // no changes detected
            if (SelectedName == name && SelectedDescription == desc)
            {
                return;
            }

            Workspace existingWorkspace = null;
            if (SelectedName != name)
            {
                existingWorkspace = mWorkspaces.FirstOrDefault(x => string.Compare(x.Name, SelectedName, StringComparison.OrdinalIgnoreCase) == 0);
                if (existingWorkspace != null)
                {
                    if (MessageBox.Show(existingWorkspace.Name + " already exists. Do you want to replace?",
                    "Confirm Save As", MessageBoxButton.YesNo, MessageBoxImage.Question) == MessageBoxResult.No)
                    {
                        return;
                    }

                }
            }

            // The replacement's LastUpdated is the time this method started.
            Workspace newWorkspace = new Workspace(SelectedName, SelectedDescription, lastAccessed, dateCreated);

            if (existingWorkspace != null)
            {
                mWorkspaces.Remove(existingWorkspace);
            }

            var currentSelectedWorkspace = SelectedWorkspace;
            if (currentSelectedWorkspace != null)
            {
                mWorkspaces.Remove(currentSelectedWorkspace);
            }

            mWorkspaces.Add(newWorkspace);

            var request = new SDO();
            var response = new SDO();

            request.Topic = (SdoTopic)ZALNORO.Client.Core.Cmd.Managed.FieldsAndTopics.SdoTopic.WORKSPACE;
            request.SetAtGrow((SdoField)2243, 0, 1);
            request.SetAtGrow((SdoField)ZALNORO.Client.Core.Cmd.Managed.FieldsAndTopics.SdoField.WORKSPACENAME, 0, newWorkspace.Name);
            // The previous name goes into the OLDDESCRIPTION field, alongside the new name in
            // WORKSPACENAME.
            request.SetAtGrow((SdoField)ZALNORO.Client.Core.Cmd.Managed.FieldsAndTopics.SdoField.OLDDESCRIPTION, 0, name);
            request.SetAtGrow((SdoField)ZALNORO.Client.Core.Cmd.Managed.FieldsAndTopics.SdoField.EDITINGLASTTIMESTAMP, 0, dateCreated);
            // A null description, which means blank, is left out of the request.
            if (newWorkspace.Description != null)
            {
                request.SetAtGrow((SdoField)ZALNORO.Client.Core.Cmd.Managed.FieldsAndTopics.SdoField.DESCRIPTION, 0, newWorkspace.Description);
            }

            SendCmdMessage(request, response);
            // The new row becomes the selection after the send, which also refreshes command
            // availability.
            SelectedWorkspace = newWorkspace;
        }

        /// <summary>
        /// Export shares OnActionCanExecute with ActionCommand, so both are refreshed on every
        /// selection change.
        /// </summary>
        protected override void RaiseActionCanExecuteChanged()
        {
            if (ActionCommand is DelegateCommand cmd)
            {
                cmd.RaiseCanExecuteChanged();
            }
            if (ExportCommand is DelegateCommand cmd2)
            {
                cmd2.RaiseCanExecuteChanged();
            }
        }

        /// <summary>
        /// Asked by OnData for COMMANDCONTRACT messages; the view answers whether one of its edit
        /// boxes has focus.
        /// </summary>
        public delegate bool WorkspaceHandler();
        
        public event WorkspaceHandler GetEditingMode;

    }

    /// <summary>
    /// Shared by both workspace screens: the list, the selection, the open and delete commands, the
    /// outgoing CmdMessage event, the LoadPreview event, and ProcessData for list and preview
    /// messages.
    /// </summary>
    public class WorkspaceViewModelBase : ViewModelBase, ICmdMessage
    {
        public WorkspaceViewModelBase():base()
        {
            ActionCommand = new DelegateCommand(OnActionClicked, OnActionCanExecute);
            DeleteCommand = new DelegateCommand<Workspace>(OnDeleteClicked);
            DeleteSelectedCommand = new DelegateCommand(DeleteSelectedItems);
        }

        protected void SendCmdMessage(SDO request, SDO response)
        {
            // With no CmdMessage subscriber, nothing is sent and the response stays empty.
            CmdMessage?.Invoke(request, response);
        }

        /// <summary>
        /// The host's synchronisation call: the workspace data, as ProcessData takes it.
        /// </summary>
        public virtual bool WorkspaceInit(SDO sdo, int? nRequestID = null)
        {
            return ProcessData(sdo, nRequestID);
        }

        /// <summary>
        /// Per-button map of named values that must all be non-blank; CanUpdateState reads it.
        /// </summary>
        private readonly Dictionary<string, Dictionary<string, string>> mActionButtonValues = new Dictionary<string, Dictionary<string, string>>();

        /// <summary>
        /// Records the values (by name) that an action button's state depends on.
        /// </summary>
        protected void UpdateActionButtonState(string button, Dictionary<string, string> values)
        {
            // A later call for the same button replaces its earlier values.
            mActionButtonValues[button] = values;
        }

        /// <summary>
        /// An update can be sent when every value that the action buttons depend on is filled in.
        /// </summary>
        protected bool CanUpdateState()
        {
            // True when no button has been recorded. Example: {WorkspaceSave: {WorkspaceSave:
            // "Q1"}} gives true, while a value of "  " gives false.
            return mActionButtonValues.Values.All(values => values.Values.All(value => !string.IsNullOrWhiteSpace(value)));
        }

        /// <summary>
        /// Forwards a preview SDO to the view, which draws it in its preview panel; with no
        /// listener, the SDO is dropped.
        /// </summary>
        protected void LoadPreviewHandler(SDO sdo)
        {
            LoadPreview?.Invoke(sdo);
        }

        protected void DeleteSelectedItems()
        {
            // The selection is copied into a list first because rows are removed from the
            // collection during the loop below.
            List<Workspace> workspacesToDelete = mWorkspaces.Where(o => o.IsSelected).ToList();

            if (workspacesToDelete.Count() > 0)
            {
                // Answering No leaves both the list and the host unchanged.
                if (MessageBox.Show("Do you wish to delete selected items ?",
               "Confirm Delete", MessageBoxButton.YesNo, MessageBoxImage.Question) == MessageBoxResult.No)
                {
                    return;
                }
                int count = 0;
                var request = new SDO();
                var response = new SDO();

                request.Topic = (SdoTopic)ZALNORO.Client.Core.Cmd.Managed.FieldsAndTopics.SdoTopic.WORKSPACEDELETE;
                // One command code at row 0 and the names at rows 0, 1, 2 and so on: selecting A
                // and B gives WORKSPACENAME row 0 = A and row 1 = B. Rows leave the list before
                // the request is sent.
                request.SetAtGrow((SdoField)ZALNORO.Client.Core.Cmd.Managed.FieldsAndTopics.SdoField.WORKSPACECOMMAND, 0, (int)WorkspaceCommandCode.WSCDELETE);
                workspacesToDelete.ForEach(item =>
                {
                    request.SetAtGrow((SdoField)ZALNORO.Client.Core.Cmd.Managed.FieldsAndTopics.SdoField.WORKSPACENAME, count++, item.Name);
                    mWorkspaces.Remove(item);
                });

                SendCmdMessage(request, response);
            }

            // Runs even when nothing was selected, resetting the selection to the first row, or
            // null, and raising the list change.
            SelectedWorkspace = mWorkspaces.Count > 0 ? mWorkspaces[0] : null;
            RaisePropertyChanged(nameof(Workspaces));
        }

        /// <summary>
        /// Deletes one workspace after confirmation, then selects the first remaining row, or none.
        /// </summary>
        protected void OnDeleteClicked(Workspace workspace)
        {
            if (workspace == null)
                return;

            if (MessageBox.Show("Do you wish to delete " + workspace.Name + "?",
                "Confirm Delete", MessageBoxButton.YesNo, MessageBoxImage.Question) == MessageBoxResult.No)
            {
                return;
            }

            var request = new SDO();
            var response = new SDO();

            request.Topic = (SdoTopic)ZALNORO.Client.Core.Cmd.Managed.FieldsAndTopics.SdoTopic.WORKSPACEDELETE;
            request.SetAtGrow((SdoField)ZALNORO.Client.Core.Cmd.Managed.FieldsAndTopics.SdoField.WORKSPACENAME, 0, workspace.Name);
            request.SetAtGrow((SdoField)ZALNORO.Client.Core.Cmd.Managed.FieldsAndTopics.SdoField.WORKSPACECOMMAND, 0, (int)WorkspaceCommandCode.WSCDELETE);

            CmdMessage(request, response);
            mWorkspaces.Remove(workspace);
            SelectedWorkspace = mWorkspaces.Count > 0 ? mWorkspaces[0] : null;
            RaisePropertyChanged(nameof(Workspaces));
        }

        /// <summary>
        /// Sends a WORKSPACE message with WORKSPACECLOSE set, FLAGS 0 and the selected workspace's
        /// name; ActionCommand's CanExecute requires a selection before this runs.
        /// </summary>
        protected virtual void OnActionClicked()
        {
            var sdo = new SDO();
            var response = new SDO();

            sdo.Topic = (SdoTopic)ZALNORO.Client.Core.Cmd.Managed.FieldsAndTopics.SdoTopic.WORKSPACE;
            sdo.SetAtGrow((SdoField)ZALNORO.Client.Core.Cmd.Managed.FieldsAndTopics.SdoField.WORKSPACECLOSE, 0, true);
            sdo.SetAtGrow((SdoField)ZALNORO.Client.Core.Cmd.Managed.FieldsAndTopics.SdoField.FLAGS, 0, 0);
            sdo.SetAtGrow((SdoField)ZALNORO.Client.Core.Cmd.Managed.FieldsAndTopics.SdoField.WORKSPACENAME, 0, SelectedWorkspace.Name);

            SendCmdMessage(sdo, response);
        }

        protected bool OnActionCanExecute()
        {
            return SelectedWorkspace != null;
        }

        /// <summary>
        /// Tells the host which workspace is now selected through WORKSPACENAMETEXT; with no
        /// selection, nothing is sent.
        /// </summary>
        public virtual void WorkspaceListSelectionChanged()
        {
            if (SelectedWorkspace != null)
            {
                var sdo = new SDO();
                var response = new SDO();

                sdo.Topic = (SdoTopic)ZALNORO.Client.Core.Cmd.Managed.FieldsAndTopics.SdoTopic.WORKSPACE;

                sdo.SetAtGrow((SdoField)ZALNORO.Client.Core.Cmd.Managed.FieldsAndTopics.SdoField.WORKSPACENAMETEXT, 0, SelectedWorkspace.Name);
                SendCmdMessage(sdo, response);
            }
        }

        /// <summary>
        /// The collection the views bind to; it is filled and edited in place rather than replaced,
        /// so bindings keep seeing the same instance.
        /// </summary>
        protected ObservableCollection<Workspace> mWorkspaces = new ObservableCollection<Workspace>();
        public ObservableCollection<Workspace> Workspaces => mWorkspaces;
        public event CmdMessageHandler CmdMessage;

        public delegate void CommandPreviewHandler(SDO sdoWorkspace);
        public event CommandPreviewHandler LoadPreview;

        public System.Windows.Input.ICommand DeleteCommand { get; private set; }
        public System.Windows.Input.ICommand DeleteSelectedCommand { get; private set; }
        
        public System.Windows.Input.ICommand ActionCommand { get; private set; }

        protected Workspace mSelectedWorkspace;
        public Workspace SelectedWorkspace
        {
            get => mSelectedWorkspace;
            set
            {
                mSelectedWorkspace = value;
                RaisePropertyChanged(nameof(SelectedWorkspace));
                // Can-execute is refreshed on every change, so clearing the selection disables
                // the commands.
                RaiseActionCanExecuteChanged();
            }
        }

        /// <summary>
        /// Derived screens extend this to refresh their own selection-dependent commands.
        /// </summary>
        protected virtual void RaiseActionCanExecuteChanged()
        {
            if (ActionCommand is DelegateCommand cmd)
            {
                cmd.RaiseCanExecuteChanged();
            }
        }

        /// <summary>
        /// Handles list responses and preview messages, leaving out rows flagged WORKSPACEHIDDEN;
        /// other topics are ignored, and true is returned in every case.
        /// </summary>
        public bool ProcessData(SDO sdo, int? nRequestID)
        {
            switch (sdo.Topic)
            {
                case (SdoTopic)ZALNORO.Client.Core.Cmd.Managed.FieldsAndTopics.SdoTopic.WORKSPACERESPONSE:
                    // A missing WORKSPACELIST gives an empty SDO.
                    var listSDO = SdoHelper.Query<SDO>(sdo, (SdoField)ZALNORO.Client.Core.Cmd.Managed.FieldsAndTopics.SdoField.WORKSPACELIST, 0, new SDO());
                    SdoHelper.ReflectObservableCollectionFromSdoField(mWorkspaces, listSDO, (SdoField)ZALNORO.Client.Core.Cmd.Managed.FieldsAndTopics.SdoField.WORKSPACENAME,
                        (data, row) =>
                        {
                            return !SdoHelper.Query<bool>(data, (SdoField)ZALNORO.Client.Core.Cmd.Managed.FieldsAndTopics.SdoField.WORKSPACEHIDDEN, row);
                        });
                    RaisePropertyChanged(nameof(Workspaces));
                    break;

                case (SdoTopic)ZALNORO.Client.Core.Cmd.Managed.FieldsAndTopics.SdoTopic.WORKSPACEPREVIEW:
                    LoadPreviewHandler(sdo);
                    break;
            }

            return true;
        }
    }
}
