namespace WPF.Cmd.Watchlist
{
    /// <summary>
    /// Where a watchlist comes from: the user's online watchlists or the system's.
    /// </summary>
    public enum WLTYPE
    {
        ONLINE,
        SYSTEM
    }

    /// <summary>
    /// The state of a watchlist's live sort.
    /// </summary>
    public enum LiveSortStates
    {
        Paused,
        Running
    }
}
