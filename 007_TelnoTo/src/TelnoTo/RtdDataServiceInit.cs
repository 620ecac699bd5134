using System.Windows.Threading;

namespace TelnoTo
{
	internal sealed partial class RtdDataService
	{
		/// <summary>
		/// Milliseconds between runs of the queued service events and new topic requests.
		/// </summary>
		private const int TimerInterval = 100;

		/// <summary>
		/// Binds the service to the calling (main) thread: remembers its dispatcher, creates the
		/// terminal instance there, hooked to reconnect every topic on log-in, and starts the timer
		/// that runs TimeEventHandler. Only the dispatcher is taken again on later calls.
		/// </summary>
		private void InitService()
		{
			mMainThreadDispatcher = Dispatcher.CurrentDispatcher;

			if (mZalnoroApp == null || !IsZalnoroAppValid(mZalnoroApp))
			{
				mZalnoroApp = new DfsZalnoro.Application();
				mZalnoroApp.LoggedIn += new DfsZalnoro.IZalnoroApplicationEvents_LoggedInEventHandler(ZalnoroProLoggedIn);
			}

			if (mTimer == null)
			{
				mTimer = new System.Windows.Forms.Timer();
				mTimer.Interval = TimerInterval;
				mTimer.Tick += TimeEventHandler;
				mTimer.Start();
			}
		}
	}
}
