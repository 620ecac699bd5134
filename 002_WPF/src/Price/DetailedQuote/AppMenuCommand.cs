namespace WPF.Price.DetailedQuote
{
    /// <summary>
    /// The menu that the host opens for the detailed quote (the AppMenuCommand field).
    /// </summary>
    public enum AppMenuCommand : ushort
    {
        ContextMenu,
        ReportMenu
    }
}
