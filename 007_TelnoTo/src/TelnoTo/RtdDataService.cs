using System;
using System.Collections.Generic;
using System.Linq;
using System.Text;
using System.Windows.Threading;

namespace TelnoTo
{
	///////////////////////////////////////////////////////////////////////////
	// data service
	// act as the bridge between excel add-in event loop and zalnoro api event loop
	// methods of this class runs on both excel add-in's main thread and zalnoro api
	// zalnoro api event loop, viz, zalnoro instance is NOT thread-safe and supported
	// runs in a dispatch at interval, have to be initialised at the excel add-in
	// main thread at initial interface C# implementation, and sent to this class
	// to make sure this code is run on zalnoro api event loop. In this implementation
	// it only remember the latest request or guess the IZalnoro instance should run
	// on excel add-in's main thread. This assumption may not work in some case that
	// user user activate different instances of excel. I found no way to detect
	// excel add-in main thread change.
	internal sealed partial class RtdDataService : IDisposable
	{
		/// <summary>
		/// Deferred work recorded while the API is busy. TimeEventHandler replays it when the
		/// service is free.
		/// </summary>
		internal class ServiceEvent
		{
			internal enum ServiceEventType
			{
				ServiceConnect,
				ServiceDisconnect,
				ServiceRefresh,
				ServiceReconnectAll,
				ServiceMethodReconnect
			}

			private ServiceEvent(ServiceEventType serviceEvent)
			{
				this.Type = serviceEvent;
			}

			public static ServiceEvent CreateServiceConnectEvent(string method, RequestTopic requestTopic)
			{
				ServiceEvent ret = new ServiceEvent(ServiceEventType.ServiceConnect);
				ret.Method = method;
				ret.RequestTopic = requestTopic;
				ret.TopicId = requestTopic.TopicId;
				return ret;
			}

			public static ServiceEvent CreateServiceDisconnectEvent(int topicId)
			{
				ServiceEvent ret = new ServiceEvent(ServiceEventType.ServiceDisconnect);
				ret.TopicId = topicId;
				return ret;
			}

			public static ServiceEvent CreateServiceRefreshEvent()
			{
				ServiceEvent ret = new ServiceEvent(ServiceEventType.ServiceRefresh);
				return ret;
			}

			public static ServiceEvent CreateServiceReconnectAllEvent()
			{
				ServiceEvent ret = new ServiceEvent(ServiceEventType.ServiceReconnectAll);
				return ret;
			}

			public static ServiceEvent CreateServiceMethodReconnectEvent(int topicId, Array request)
			{
				ServiceEvent ret = new ServiceEvent(ServiceEventType.ServiceMethodReconnect);
				ret.TopicId = topicId;
				ret.Request = request;
				return ret;
			}

			// common
			public ServiceEventType Type { get; private set; }
			public string Method { get; private set; }

			// ServiceConnect
			public RequestTopic RequestTopic { get; private set; }

			// ServiceDisconnect
			public int TopicId { get; private set; }

			// ServiceMethodReconnect
			public Array Request { get; set; }
		}

		/// <summary>
		/// Record separator (char 30) that joins multi-column values into one cell string.
		/// </summary>
		private static char ColumnDataDelimiter = Convert.ToChar(30);

		public RtdDataService(UpdateNotifyDelegate updateNotify)
		{
			mUpdateNotify = updateNotify;
			mProxies = new RtdDataProxies(updateNotify);
		}

		public void Dispose()
		{
			if (mTimer != null)
			{
				mTimer.Stop();
				mTimer.Dispose();
				mTimer = null;
			}
		}

		// called from RtdServer.ConnectData()
		// run on api event loop
		public object ConnectByDispatch(int topicId, Array strings)
		{
			return Connect(topicId, ref strings);
		}

		public object Connect(int topicId, ref Array strings, bool serviceAcquired = false)
		{
			// find method
			RtdServerMethod method = mMethods.FindMethod(strings.GetValue(0).ToString());

			// Returns false only after a method-reconnect event was queued. The same request is
			// retried later with serviceAcquired set.
			if (InitialiseWatchListColumns(topicId, strings, method, serviceAcquired) == false)
			{
				return "RtdServer method not initialised";
			}

			// details columns are from data columns
			ReplaceColumnIdentifier(method, ref strings);

			// parse strings
			List<int> cols;
			int row;
			Dictionary<string, string> methodParameters, parameters;
			if (ParseParameters(ref strings, method, out cols, out row, out methodParameters)
				&& method.ParseParameters(methodParameters, row, out parameters))
			{
				// save request topic
				RequestTopic requestTopic = new RequestTopic(topicId, parameters, cols);

				// need to connect zalnoro api, add to request topic list
				if (serviceAcquired || AcquireService())
				{
					try
					{
						InitService();

						// add request topic to following connect rqt topic list
						List<RequestTopic> list;
						if (mRequestingTopics.TryGetValue(method.Name, out list) == false)
						{
							list = new List<RequestTopic>();
							mRequestingTopics.Add(method.Name, list);
						}
						list.Add(requestTopic);
					}
					finally
					{
						// Releases only what this call acquired, so the timer's ownership stays
						// intact while the queue is still being replayed.
						if (serviceAcquired == false)
						{
							ReleaseService();
						}
					}
				}
				else
				{
					// zalnoro api is not available at this moment
					// schedule the job to run next time
					mServiceEventQueue.Add(ServiceEvent.CreateServiceConnectEvent(method.Name, requestTopic));
				}

				// return #N/A
				return RtdQuoteNotAvailable(cols.Count);
			}
			else
			{
				return "Invalid Request";
			}
		}

		// call being given to zalnoro iitialise in main thread
		public object InitialConnect(int topicId, ref Array strings)
		{
			// attempt to init zalnoro
			if (AcquireService())
			{
				try
				{
					InitService();
				}
				finally
				{
					ReleaseService();
				}
			}

			// schedule topic connect
			if (mMainThreadDispatcher != null)
			{
				Array strs = strings;
				// The array is copied into a local so the lambda does not capture the ref
				// parameter. The real connect runs later on the main dispatcher.
				mMainThreadDispatcher.BeginInvoke(DispatcherPriority.Normal, new Action(() => { ConnectByDispatch(topicId, strs); }));
			}

			// return #N/A
			return RtdQuoteNotAvailable(0);
		}

		public void ReplaceColumnIdentifier(RtdServerMethod method, ref Array strings)
		{
			if (method != null)
			{
				string part2 = strings.GetValue(1).ToString().Trim();
				int index = method.GetColumnIndex(part2);
				if (index != -1)
				{
					strings.SetValue(index.ToString(), 1);
				}
			}
		}

		// remove requested topics and invalid topics, and possibly connected topics
		public void Disconnect(int topicId)
		{
			if (AcquireService())
			{
				try
				{
					foreach (var list in mRequestingTopics.Values)
					{
						// remove request topic from following connect rqt topic list
						list.RemoveAll(x => x.TopicId == topicId);
					}

					// remove from scheduled job queue as well
					mServiceEventQueue.RemoveAll(x => x.TopicId == topicId);

					// disconnect any proxies
					mProxies.Disconnect(topicId);
				}
				finally
				{
					ReleaseService();
				}
			}
			else
			{
				mServiceEventQueue.Add(ServiceEvent.CreateServiceDisconnectEvent(topicId));
			}
		}

		// NOTE: already passed out to RtdServer unless throw exception
		// NOTE: not scheduled on main thread
		public void Refresh(List<UpdatedTopic> updatedTopics)
		{
			if (AcquireService())
			{
				try
				{
					mProxies.Refresh(updatedTopics);
				}
				finally
				{
					ReleaseService();
				}
			}
			else
			{
				// no need to lock object
				mServiceEventQueue.Add(ServiceEvent.CreateServiceRefreshEvent());
			}
		}

		// output dynamic output columns for method
		public Array GetMethodOutputColumn(string method)
		{
			return mMethods.GetMethodColumns(method);
		}

		public bool InitialiseWatchListColumns(int topicId, Array request, RtdServerMethod method, bool serviceAcquired = false)
		{
			// The WatchList columns are empty until first use. They are filled once from the API,
			// and then every existing proxy is reconnected.
			if (method != null && method.GetColumnCount() == 0 && method.Name == "WatchList")
			{
				if (serviceAcquired || AcquireService())
				{
					try
					{
						InitService();

						// to make watch list work, initial all possible column at this stage
						// need to reco all connected topics
						mProxies.ReconnectAll();

						// to support WatchList completely
						Array availableCols = (Array)mProxies.GetAPIAvailableColumns("PricingWatchListGet");
						for (int i = 0; i < availableCols.Length; i++)
						{
							string colName = (string)availableCols.GetValue(i);
							method.AddColumn(new RtdServerMethodColumn(colName, new ZalteRenColumn("PricingWatchListGet", colName)));
						}
					}
					finally
					{
						if (serviceAcquired == false)
						{
							ReleaseService();
						}
					}
				}
				else
				{
					// schedule job and return
					mServiceEventQueue.Add(ServiceEvent.CreateServiceMethodReconnectEvent(topicId, request));

					// return
					return false;
				}
			}

			return true;
		}

		private bool ParseParameters(ref Array strings, RtdServerMethod method, out List<int> cols, out int row, out Dictionary<string, string> methodParameters)
		{
			cols = null;
			row = -1;
			methodParameters = null;
			if (strings.Length > 3 && method != null)
			{
				if (ParseCols(method, strings.GetValue(1).ToString(), out cols) == false)
				{
					return false;
				}

				if (ParseRow(strings.GetValue(2).ToString(), out row) == false)
				{
					return false;
				}

				// After method, columns and row, the rest must be name/value pairs. An odd count
				// is rejected.
				if ((strings.Length - 3) % 2 != 0)
				{
					return false;
				}

				methodParameters = new Dictionary<string, string>();
				for (int i = 3; i < strings.Length; i += 2)
				{
					// A repeated parameter name is rejected.
					if (methodParameters.ContainsKey(strings.GetValue(i).ToString()))
					{
						return false;
					}
					methodParameters.Add(strings.GetValue(i).ToString(), strings.GetValue(i + 1).ToString());
				}

				return true;
			}
			return false;
		}

		private bool ParseCols(RtdServerMethod method, string s, out List<int> cols)
		{
			cols = null;
			string[] colStrs = s.Split('*');
			if (colStrs.Length == 0)
			{
				return false;
			}

			int colCount = method.GetColumnCount();
			cols = new List<int>();
			foreach (var colStr in colStrs)
			{
				int col;
				if (int.TryParse(colStr, out col) == false
					|| col < 0
					|| col >= colCount)
				{
					return false;
				}
				cols.Add(col);
			}

			return true;
		}

		private bool ParseRow(string s, out int row)
		{
			return int.TryParse(s, out row);
		}

		/// <summary>
		/// Runs only when the service is free. Otherwise the queue stays intact for the next tick.
		/// </summary>
		private void TimeEventHandler(object sender, EventArgs args)
		{
			if (AcquireService())
			{
				try
				{
					List<int> disconnectTopicIds = new List<int>();
					bool refreshRequested = false;

					// run queued jobs
					foreach (var item in mServiceEventQueue)
					{
						if (item.Type == ServiceEvent.ServiceEventType.ServiceConnect)
						{
							// connecting topics added to next request
							List<RequestTopic> list;
							if (mRequestingTopics.TryGetValue(item.Method, out list) == false)
							{
								list = new List<RequestTopic>();
								mRequestingTopics.Add(item.Method, list);
							}
							list.Add(item.RequestTopic);
						}
						else if (item.Type == ServiceEvent.ServiceEventType.ServiceDisconnect)
						{
							// call mProxies.Disconnect later after mServiceEventQueue is iterated
							// to make sure no new data is generated by the above requests
							// increases the chance
							disconnectTopicIds.Add(item.TopicId);
						}
						else if (item.Type == ServiceEvent.ServiceEventType.ServiceRefresh)
						{
							// new data coming anyway with update notify
							// call update notify later after mServiceEventQueue is iterated
							// to make sure no new data is omitted
							refreshRequested = true;
						}
						else if (item.Type == ServiceEvent.ServiceEventType.ServiceReconnectAll)
						{
							// reco all proxies according to connected proxy databases
							ReconnectAllImpl();
						}
						else if (item.Type == ServiceEvent.ServiceEventType.ServiceMethodReconnect)
						{
							Array request = item.Request;
							// Calls Connect with serviceAcquired true, because the flag is already
							// held and AcquireService would fail.
							Connect(item.TopicId, ref request, true);
						}
					}

					// The queue is cleared only after the whole pass, so nothing queued during it
					// is lost.
					mServiceEventQueue.Clear();

					// handle new request
					if (mRequestingTopics.Count > 0)
					{
						foreach (var pair in mRequestingTopics)
						{
							RtdServerMethod method = mMethods.FindMethod(pair.Key);

							// split request topics into 1000 per chunk
							foreach (var topics in pair.Value.ChunkBy(1000))
							{
								mProxies.CreateRtdDataProxy(method, topics, mUpdateNotify);
							}
						}

						mRequestingTopics.Clear();
					}

					// disconnect queueuing topics
					if (disconnectTopicIds.Count > 0)
					{
						foreach (var item in disconnectTopicIds)
						{
							mProxies.Disconnect(item);
						}
					}

					// call update notify
					if (refreshRequested)
					{
						mUpdateNotify();
					}
				}
				finally
				{
					ReleaseService();
				}
			}
		}

		private string RtdQuoteNotAvailable(int col)
		{
			// Zero or one column yields a single "#N/A". Three columns yield three "#N/A" joined
			// by char 30.
			if (col <= 1)
			{
				return "#N/A";
			}

			StringBuilder sb = new StringBuilder();
			sb.Append("#N/A");
			for (int i = 1; i < col; i++)
			{
				sb.Append(ColumnDataDelimiter);
				sb.Append("#N/A");
			}
			return sb.ToString();
		}

		/// <summary>
		/// A plain flag, not a lock. It only guards against re-entry on the same thread, and
		/// callers queue work when it is set.
		/// </summary>
		private bool AcquireService()
		{
			if (mServiceInUse)
			{
				return false;
			}
			mServiceInUse = true;
			return true;
		}

		private void ReleaseService()
		{
			mServiceInUse = false;
		}

		// so far the app will handle this event regardless of its state
		// first call run on zalnoro event loop
		private void ZalnoroProLoggedIn()
		{
			// Reconnect is posted to the main dispatcher so it runs on the thread that owns the
			// API instance.
			mMainThreadDispatcher.BeginInvoke(DispatcherPriority.Normal, new Action(() => { ReconnectAll(); }));
		}

		private void ReconnectAll()
		{
			if (AcquireService())
			{
				try
				{
					ReconnectAllImpl();
				}
				finally
				{
					ReleaseService();
				}
			}
			else
			{
				// wait until service is available
				mServiceEventQueue.Add(ServiceEvent.CreateServiceReconnectAllEvent());
			}
		}

		private void ReconnectAllImpl()
		{
			mProxies.ReconnectAll();
		}

		private bool IsZalnoroAppValid(DfsZalnoro.Application app)
		{
			try
			{
				bool br = app.IsLoggedIn;
				return true;
			}
			catch (Exception e)
			{
				return false;
			}
		}

		private Dispatcher mMainThreadDispatcher;
		private DfsZalnoro.Application mZalnoroApp;		// zalnoro instance in main thread

		private RtdServerMethods mMethods = new RtdServerMethods();
		private RtdDataProxies mProxies;

		private System.Windows.Forms.Timer mTimer;
		private UpdateNotifyDelegate mUpdateNotify;

		///////////////////////////////////////////////////////////////////////////
		// stuff of zalnoro access subscription one at a time
		private bool mServiceInUse;

		// new connect rtd topic list cached in task queue to be processed in next timer event
		private Dictionary<string, List<RequestTopic>> mRequestingTopics = new Dictionary<string, List<RequestTopic>>();

		// event queue that generated from all rtd api calls, run on mMainThreadDispatcher
		private List<ServiceEvent> mServiceEventQueue = new List<ServiceEvent>();
	}
}
