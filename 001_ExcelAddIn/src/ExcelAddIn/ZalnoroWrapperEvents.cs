using DfsZalnoro;

namespace ExcelAddIn
{
    public partial class ZalnoroWrapper
    {
        /// <summary>
        /// The terminal object whose events are hooked; a refresh creates a new one, so the old
        /// one is unhooked first and each event is heard once.
        /// </summary>
        private DfsZalnoro.Application mEventSource;

        private void RegisterEvents()
        {
            if(mEventSource != null)
            {
                mEventSource.LoggedIn -= OnLoggedInChanged;
                mEventSource.LoggedOff -= OnLoggedOff;
                mEventSource.ShutDown -= OnZalnoroClosed;
            }

            mEventSource = mZalnoroApp;
            mEventSource.LoggedIn += new IZalnoroApplicationEvents_LoggedInEventHandler(OnLoggedInChanged);
            mEventSource.LoggedOff += new IZalnoroApplicationEvents_LoggedOffEventHandler(OnLoggedOff);
            mEventSource.ShutDown += new IZalnoroApplicationEvents_ShutDownEventHandler(OnZalnoroClosed);
        }
    }
}
