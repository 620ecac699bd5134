/*
 * View model for choosing a workspace template. It keeps the template list and the group names
 * offered as filters, and sends open and close requests out through the CmdMessage event. The list
 * starts with a blank worksheet entry. A WorkspaceTemplate data object updates the list from
 * CMD_TEMPLATE_NAME rows, with a per-row test that reads the show-in-cmd flag and defaults to
 * false, and then collects the view-all option and each distinct non-empty group.
 * SelectTemplateCommand sets SelectedTemplate, which OnOpen reads to build its request.
 */
using ZALNORO.Client.Core.Cmd.Managed;
using System;
using System.Collections.ObjectModel;
using System.ComponentModel;
using System.Linq;
using WPF.Common;
using FieldsAndTopics = ZALNORO.Client.Core.Cmd.Managed.FieldsAndTopics;

namespace WPF.Cmd.WorkspaceTemplate
{
    class TemplateViewModel : ViewModelBase, ICmdMessage
    {
        /// <summary>
        /// Raised with the request object and a second, empty object; OnOpen and OnCancel invoke it
        /// with no null check, so a handler must already be attached.
        /// </summary>
        public event CmdMessageHandler CmdMessage;


        public System.Windows.Input.ICommand OpenCommand { get; private set; }
        public System.Windows.Input.ICommand CancelCommand { get; private set; }
        public System.Windows.Input.ICommand SelectTemplateCommand { get; private set; }

        private ObservableCollection<Template> mTemplates = new ObservableCollection<Template>();
        public ObservableCollection<Template> Templates
        {
            get
            {
                return mTemplates;
            }
        }

        private Template mSelectedTemplate;

        public Template SelectedTemplate
        {
            get { return mSelectedTemplate; }
            // Notifies on every set, even when the value has not changed.
            set { mSelectedTemplate = value; RaisePropertyChanged("SelectedTemplate"); }
        }

        private ObservableCollection<string> groupTypes = new ObservableCollection<string>();
        public ObservableCollection<string> GroupTypes
        {
            get { return groupTypes; }
            // Only replacing the collection raises this notification; items added to it notify
            // through the collection itself.
            set { if (groupTypes != value) { groupTypes = value; RaisePropertyChanged("GroupTypes"); } }
        }


        public TemplateViewModel()
        {
            OpenCommand = new DelegateCommand(OnOpen, null);
            CancelCommand = new DelegateCommand(OnCancel, null);
            SelectTemplateCommand = new DelegateCommand<Template>(OnSelectTemplate);
            // The blank worksheet entry has an empty description and group, so its group never
            // becomes a filter option.
            mTemplates.Add(new Template(Constants.blankWorkSheet, "", ""));
        }

        [ZalnoroComponent(ZalnoroComponentMethod.OnData)]
        public bool OnData(SDO sdo, int? nRequestID)
        {
            // Other topics change nothing but still return true.
            if (sdo.Topic == FieldsAndTopics.SdoTopic.WorkspaceTemplate)
            {
                mTemplates.ReflectObservableCollectionFromSdoField<Template>(sdo, FieldsAndTopics.SdoField.CMD_TEMPLATE_NAME,
                    (data, row) =>
                    {
                        return data.Query<bool>(FieldsAndTopics.SdoField.CMD_FILTER_TEMPLATE_SHOW_IN_CMD, row, false);
                    });

                groupTypes.Add(Constants.viewAllOption);

                foreach (Template template in mTemplates)
                {
                    // Empty groups are skipped, and the Contains check lists each group only once.
                    if (template.Group.Count() > 0 && !groupTypes.Contains(template.Group))
                    {
                        groupTypes.Add(template.Group);
                    }
                }
            }
            return true;
        }

        public void ClearSelection()
        {
            SelectedTemplate = null;
        }

        /// <summary>
        /// SelectedTemplate must be set before this runs, since its members are read without a null
        /// check.
        /// </summary>
        public void OnOpen()
        {
            SDO sdoOpen = new SDO();
            SDO sdoDiscard = new SDO();

            sdoOpen.Topic = FieldsAndTopics.SdoTopic.CMD_TOPIC_SCREEN_WORKSPACE;
            sdoOpen.SetAtGrow<string>(FieldsAndTopics.SdoField.CMD_TEMPLATE_NAME, 0, SelectedTemplate.Name);
            sdoOpen.SetAtGrow(FieldsAndTopics.SdoField.CMD_SCREEN_DESCRIPTION, 0, SelectedTemplate.Description);
            sdoOpen.SetAtGrow(FieldsAndTopics.SdoField.CMD_WORKSPACE_SHOW_OPTION, 0, true);
            // The show-only-components flag is true only for the blank worksheet.
            sdoOpen.SetAtGrow(FieldsAndTopics.SdoField.CMD_WORKSPACE_TEMPLATE_SHOW_ONLY_COMPONENTS, 0, SelectedTemplate.Name == Constants.blankWorkSheet);
            CmdMessage(sdoOpen, sdoDiscard);
        }

        private void OnSelectTemplate(Template selectedItem)
        {
            SelectedTemplate = selectedItem;
        }

        /// <summary>
        /// Sends the same screen topic as OnOpen, but with the close flag set in place of a
        /// template.
        /// </summary>
        public void OnCancel()
        {
            SDO sdoData = new SDO();
            SDO sdoDiscard = new SDO();
            sdoData.Topic = FieldsAndTopics.SdoTopic.CMD_TOPIC_SCREEN_WORKSPACE;
            sdoData.SetAtGrow(FieldsAndTopics.SdoField.CMD_SCREEN_CLOSE, 0, true);
            CmdMessage(sdoData, sdoDiscard);
        }
    }

    /// <summary>
    /// Adds sample entries on top of the blank worksheet, and group names without the view-all
    /// option, for design-time display.
    /// </summary>
    class TemplateViewModelDesign : TemplateViewModel
    {
        public TemplateViewModelDesign():base()
        {
            this.Templates.Add(new Template("Workspace Template1", "Test description 12 3 5. This is a test, and haas alot of lines", "Group 1"));
            this.GroupTypes.Add("Finance");
            this.GroupTypes.Add("Equity");
            this.GroupTypes.Add("Trader");

        }
    }
}
