namespace WPF.Cmd.SecuritySearch
{
    /// <summary>The request that a security search SDO header carries (HeaderRequestID).</summary>
    public enum RequestType_e : ushort
    {
        GET_PAGE_REQUEST,
        RESET_FORMAT_REQUEST,
        SECURITY_GUESS_REQUEST,
        SEC_SEARCH_ADV_GET_PAGE,
        SET_SECURITY_SEARCH
    }

    /// <summary>How a header's data changes the host's (HeaderMsgType).</summary>
    public enum SdoHeaderUpdateType_e
    {
        ADD
    }

    /// <summary>What the security search was opened for.</summary>
    public enum SecuritySearchLaunchMode_e
    {
        SECURITY_SEARCH_MODE,
        UNDERLYING_SEARCH_MODE,
        WATCHLIST_SEARCH_MODE
    }

    /// <summary>The security search topics that the filters answer.</summary>
    public enum TopicType : ushort
    {
        SECURITY_SEARCH,
        SECURITY_SEARCH_FILTER,
        SECURITY_SELECTION
    }

    /// <summary>The command of a security search request (COMMAND_TYPE).</summary>
    public enum SecuritySearchCommand : ushort
    {
        FILTER_SEARCH
    }

    /// <summary>Where a security search request comes from (its SubTopic).</summary>
    public enum SdoSource : ushort
    {
        Pwspec
    }

    /// <summary>The filter boxes of the security search, by their numeric id (FilterCam).</summary>
    public enum FilterBox : ushort
    {
        ExchangeFilterCam
    }
}
