/*
 * Turns a workspace-list message into preview rows in a Grid. The public overload reads one row
 * per workspace, each with a name and a nested command list, and builds a WorkspacePreview that
 * holds a set of CommandPreview name and icon pairs. Native icon handles from the message are
 * converted to bitmaps and then destroyed, and a bundled placeholder image stands in when no
 * handle is given. The private overload then clears the rows from an earlier call and adds, for
 * each workspace, a name cell and a wrap panel of command entries, alternating styles from row to
 * row.
 */
using ZALNORO.Client.Core.Cmd.Managed;
using ZALNORO.Client.Core.Cmd.Managed.FieldsAndTopics;
using System;
using System.Collections.Generic;
using System.Runtime.InteropServices;
using System.Windows;
using System.Windows.Automation;
using System.Windows.Controls;
using System.Windows.Interop;
using System.Windows.Media.Imaging;
using WPF.Common;

namespace WPF.Cmd.Workspace
{
    public class CommandPreview
    {
        public CommandPreview(String strName, BitmapSource icon)
        {
            Name = strName;
            Icon = icon;
        }

        /// <summary>
        /// Two previews are equal when their names match ignoring case, and GetHashCode uses the
        /// same comparer. As a result a HashSet keeps only the first of Copy and copy.
        /// </summary>
        public override bool Equals(Object obj)
        {
            var cobj = (CommandPreview)obj;
            return StringComparer.InvariantCultureIgnoreCase.Equals(cobj.Name, Name);
        }

        public override int GetHashCode()
        {
            return StringComparer.InvariantCultureIgnoreCase.GetHashCode(Name);
        }

        public String Name { get; set; }
        public BitmapSource Icon { get; set; }
    }

    /// <summary>
    /// One workspace's name together with its commands, with duplicate names already removed.
    /// </summary>
    public class WorkspacePreview
    {
        public WorkspacePreview(String strName, HashSet<CommandPreview> commands)
        {
            Name = strName;
            ListCommands = commands;
        }

        public String Name { get; set; }

        public HashSet<CommandPreview> ListCommands { get; set; }
    }

    public class LoadWorkspacePreview
    {
        private const SdoField FieldKeeperId = (SdoField)1097;
        private const SdoField FieldCmdInKeeperList = (SdoField)57047;
        private const SdoField FieldCommandId = (SdoField)9100;
        private const SdoField FieldCommandIconHandle = (SdoField)5073;

        /// <summary>
        /// Frees a native icon handle once CreateBitmapSourceFromHIcon has used it.
        /// </summary>
        [DllImport("user32.dll")]
        public static extern bool DestroyIcon(IntPtr hObject);

        public static void LoadPreviewPanelItems(SDO sdoWorkspace, Grid PreviewPanel)
        {
            var ListPreview = new List<WorkspacePreview>();
            for (int i = 0; i < sdoWorkspace.GetRowCount(FieldKeeperId); ++i)
            {
                var strName = sdoWorkspace.Query(FieldKeeperId, i, "");
                // A row without a command list reads as an empty SDO, which gives a workspace with
                // no commands.
                var commandList = sdoWorkspace.Query(FieldCmdInKeeperList, i, new SDO());

                var Commands = new HashSet<CommandPreview>();
                for (int nRow = 0; nRow < commandList.GetRowCount(FieldCommandId); ++nRow)
                {
                    string strCommand = commandList.Query(FieldCommandId, nRow, "");
                    // Rows with an empty command name are skipped before their icon handle is
                    // read.
                    if (strCommand.Length > 0)
                    {
                        BitmapSource bitmapSrc = null;
                        // The handle is destroyed in the finally block even if the conversion
                        // throws.
                        var hIcon = (IntPtr)commandList.Query(FieldCommandIconHandle, nRow, 0);

                        if (hIcon != IntPtr.Zero)
                        {
                            try
                            {
                                bitmapSrc = Imaging.CreateBitmapSourceFromHIcon(
                                    hIcon, System.Windows.Int32Rect.Empty, BitmapSizeOptions.FromEmptyOptions());
                            }
                            finally
                            {
                                DestroyIcon(hIcon);
                            }
                        }
                        // A zero handle leaves bitmapSrc null, and in that case the packaged
                        // NoIcon image is used instead.
                        if(bitmapSrc == null)
                        {
                            bitmapSrc = new BitmapImage(new Uri("/WPF;component/Resources/Images/NoIcon.png", UriKind.Relative));
                        }
                        Commands.Add(new CommandPreview(strCommand, bitmapSrc));
                    }
                }

                // A workspace with an empty name is dropped only after its commands have been
                // read, so its icon handles are still destroyed.
                if (strName.Length > 0)
                {
                    ListPreview.Add(new WorkspacePreview(strName, Commands));
                }
            }

            LoadPreviewPanelItems(ListPreview, PreviewPanel);
        }

        private static void LoadPreviewPanelItems(List<WorkspacePreview> ListPreview, Grid PreviewPanel)
        {
            // Keeps the first two children and the first row definition, which this method does
            // not create, and removes everything a previous call added.
            if (PreviewPanel.Children.Count > 2)
            {
                PreviewPanel.Children.RemoveRange(2, PreviewPanel.Children.Count - 2);
            }
            if(PreviewPanel.RowDefinitions.Count>1)
            {
                PreviewPanel.RowDefinitions.RemoveRange(1, PreviewPanel.RowDefinitions.Count - 1);
            }

            // Workspace rows start at grid row 1, below the row that was kept.
            int nRowCount = 1;
            foreach (WorkspacePreview item in ListPreview)
            {
                var name = item.Name;
                var commands = item.ListCommands;

                var currentRow = new RowDefinition();
                currentRow.Height = new GridLength(1, GridUnitType.Auto);
                PreviewPanel.RowDefinitions.Add(currentRow);

                // Odd rows take the plain styles and even rows the Alt styles: row 1 gets
                // WorkSheetTextBlock and row 2 gets WorkSheetTextBlockAlt.
                String templateName = (nRowCount & 1) == 1 ? "WorkSheetTextBlock" : "WorkSheetTextBlockAlt";
                var txtBlock = new TextBlock() { Style = PreviewPanel.FindResource(templateName) as Style, Text = name };
                Grid.SetRow(txtBlock, nRowCount);
                Grid.SetColumn(txtBlock, 0);
                PreviewPanel.Children.Add(txtBlock);

                templateName = (nRowCount & 1) == 1 ? "CommandsWrapPanel" : "CommandsWrapPanelAlt";
                var wrapPanel = new WrapPanel() { Style = PreviewPanel.FindResource(templateName) as Style };
                foreach (var command in commands)
                {
                    var stackPanel = new StackPanel();
                    stackPanel.Orientation = Orientation.Horizontal;
                    if (command.Icon != null)
                    {
                        var image = new Image() { Source = command.Icon };
                        stackPanel.Children.Add(image);
                    }
                    var txtCommand = new TextBlock();
                    // The command name also serves as its UI automation id.
                    txtCommand.SetValue(AutomationProperties.AutomationIdProperty, command.Name);
                    txtCommand.Style = PreviewPanel.FindResource("CommandsTextBlock") as Style;
                    txtCommand.Text = command.Name;
                    stackPanel.Children.Add(txtCommand);
                    wrapPanel.Children.Add(stackPanel);
                }
                // The name in column 0 and the commands in column 1 share the workspace's row.
                Grid.SetRow(wrapPanel, nRowCount);
                Grid.SetColumn(wrapPanel, 1);
                PreviewPanel.Children.Add(wrapPanel);
                ++nRowCount;
            }
        }
    }
}
