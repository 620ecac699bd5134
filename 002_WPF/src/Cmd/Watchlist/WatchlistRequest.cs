namespace WPF.Cmd.Watchlist
{
    /// <summary>
    /// The watchlist action that an SDO's FIELD_GENERIC_VALUE_1 carries between the view model and
    /// the host, both ways.
    /// </summary>
    public enum WatchlistRequest
    {
        AUTOSAVE,
        CONFIG,
        CONFIGUPDATE,
        DELETEWL,
        LIVESORT,
        LOAD,
        LOADALL,
        LOADFILE,
        POPUPMESSAGE,
        SAVEONLINE,
        TABCHANGE,
        TABCLEAR,
        TABDELETE,
        TABGETCURSEL,
        TABGETINFO,
        TABGETSELECTEDITEM,
        TABLOAD,
        TABNEW,
        TABSAVE,
        TABSAVEAS,
        TABSETCURSEL,
        TABUPDATE,
        TABUPDATEGRIDSORTING,
        WATCHLISTSTATE,
        WLEXPORT,
        WLHISTORY
    }
}
