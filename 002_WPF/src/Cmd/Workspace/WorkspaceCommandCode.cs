namespace WPF.Cmd.Workspace
{
    /// <summary>
    /// The command that a WORKSPACECOMMAND field asks the host to carry out on the named layouts.
    /// </summary>
    public enum WorkspaceCommandCode
    {
        WSCDELETE
    }
}
