/*
 * Public state enums and callback delegate types for request handling. Each enum is COM-visible
 * with a fixed Guid. The delegates are signatures only: one reports a new UpdateState, one stops
 * update watching, one signals an update error, and one builds an error string from an ErrorId, a
 * method name and optional arguments.
 */
using System;

using System.Runtime.InteropServices;

namespace ZalteRen
{
    [ComVisible(true)]
    [Guid("7677EE98-4946-3435-B030-08108A55CC3C")]
    public enum RequestDataType
    {
        HistoricalOnly,
        HistoricalAndUpdates,
        UpdatesOnly
    }

    [ComVisible(true)]
    [Guid("4BBEC9F9-DB07-33EA-AF32-3FDEABA413F4")]
    public enum PagingState
    {
        /// <summary>
        /// The members start at 1, so default(PagingState), which is 0, has no name.
        /// </summary>
        MoreDataAvailable = 1,
        NoMoreData = 2
    }

    [ComVisible(true)]
    [Guid("6917148D-4AB4-355C-B9A1-58483555E687")]
    public enum UpdateState
    {
        NoUpdatePending = 0,
        WaitingForUpdates = 1,
        UpdateReady = 2,
        UpdateError = 3
    }

    [ComVisible(true)]
    [Guid("F5151925-E0DF-3E38-AF47-3BE4EE074A11")]
    public enum RequestState
    {
        NoRequestPending = 0,
        RequestPending = 1,
        DataReady = 2,
        DataError = 3
    }

    public delegate void SetUpdateStateDelegate(UpdateState newUpdateState);
    public delegate void StopWatchingForUpdatesDelegate();
    public delegate void UpdateErrorDelegate();
    /// <summary>
    /// Because args is a params array, callers may pass any number of extra strings, including
    /// none.
    /// </summary>
    public delegate string PopulateErrorComponentDelegate(ErrorId errID, string strMethod, params string[] args);
}
