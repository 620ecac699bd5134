using System;
using System.Collections.Generic;
using System.Linq;
using System.Windows.Threading;
using System.Linq.Expressions;

namespace TelnoTo
{
	///////////////////////////////////////////////////////////////////////////
	// data proxy for a group of rtd topics sharing same request
	// this class runs purely on zalnoro api event loop
	// all edit operations happen on events
	// all access operations happened at refresh times
	internal class RtdDataProxies
	{
		public RtdDataProxies(UpdateNotifyDelegate updateNotfy)
		{
			mUpdateNotify = updateNotfy;
		}

		public void CreateRtdDataProxy(RtdServerMethod method, List<RequestTopic> requestTopics, UpdateNotifyDelegate updateNotify)
		{
			// skip already requested topic
			requestTopics.RemoveAll(x => mRequestedTopics.ContainsKey(x.TopicId));

			// Returns when every topic was already requested, or the list was empty, so no
			// security guess call is made with nothing to resolve.
			if (requestTopics.Count <= 0)
			{
				return;
			}

			// save requested topics
			AddRequestedTopics(method, requestTopics);

			// create rtd data proxy
			CreateRtdDataProxyImpl(method, requestTopics, updateNotify);
		}

		public void Disconnect(int topicId)
		{
			RtdDataProxy rtdDataProxy;
			// An unknown topic id is not an error. Only the invalid and updated topic sets below
			// are still cleaned.
			if (mRtdDataProxyTopic.TryGetValue(topicId, out rtdDataProxy))
			{
				// disconnect in data proxy
				rtdDataProxy.Disconnect(topicId);

				// remove connected topic
				mRtdDataProxyTopic.Remove(topicId);

				// Bookmarks are dropped only once the proxy reports itself disconnected. Until
				// then a later request for the same security can still reuse this proxy.
				if (rtdDataProxy.IsDisconnected())
				{
					foreach (var bookmark in rtdDataProxy.GetBookmarks())
					{
						mProxyBookmarks.Remove(bookmark);
					}
				}

				// remove requested topic
				RemoveRequestedTopic(topicId);

				// if all connected topics are removed, then remove rtd data proxy
				if (rtdDataProxy.HasTopics() == false)
				{
					// The proxy leaves the refresh list only when no topics remain on it.
					mRtdDataProxies.Remove(rtdDataProxy);
				}
			}

			// lastly remove invalid topic anyway
			mInvalidTopics.Remove(topicId);

			// lastly remove updated topic anyway
			mUpdatedTopics.Remove(topicId);
		}

		/// <summary>
		/// Proxies append their own rows to updatedTopics. Invalid topics then get one error row
		/// each, and are removed so the error is written only once.
		/// </summary>
		public void Refresh(List<UpdatedTopic> updatedTopics)
		{
			// refresh valid topics
			foreach (var rtdDataProxy in mRtdDataProxies)
			{
				rtdDataProxy.Refresh(updatedTopics);
			}

			// refresh invalid topics
			foreach (var topicId in mUpdatedTopics)
			{
				InvalidTopic invalidTopic;
				if (mInvalidTopics.TryGetValue(topicId, out invalidTopic))
				{
					updatedTopics.Add(new UpdatedTopic(topicId, GetInvalidTopicDataAsString(invalidTopic)));
					mInvalidTopics.Remove(topicId);
				}
			}
		}

		/// <summary>
		/// Resets every proxy and then rebuilds them from mRequestedTopics. That dictionary
		/// survives Reset, so every topic still connected is requested again, grouped by method.
		/// </summary>
		public void ReconnectAll()
		{
			// reset proxies
			Reset();

			// reco by methods
			Dictionary<RtdServerMethod, List<RequestTopic>> methodList = new Dictionary<RtdServerMethod, List<RequestTopic>>();
			foreach (var requestedTopic in mRequestedTopics.Values)
			{
				List<RequestTopic> topics;
				if (methodList.TryGetValue(requestedTopic.Method, out topics) == false)
				{
					topics = new List<RequestTopic>();
					methodList.Add(requestedTopic.Method, topics);
				}

				topics.Add(requestedTopic.Topic);
			}

			// create rtd data proxies
			foreach (var pair in methodList)
			{
				RtdServerMethod method = pair.Key;
				List<RequestTopic> requestTopics = pair.Value;
				if (requestTopics.Count > 0)
				{
					// split request topics into 1000 per chunk
					foreach (var topics in requestTopics.ChunkBy(1000))
					{
						// recreate
						CreateRtdDataProxyImpl(method, topics, mUpdateNotify);
					}
				}
			}
		}

		public void Reset()
		{
			// The invoker is reset before the local maps, so no proxy keeps reading from an old
			// API session.
			mInvoker.Reset();

			mUpdatedTopics.Clear();
			mInvalidTopics.Clear();
			mProxyBookmarks.Clear();
			mRtdDataProxyTopic.Clear();
			mRtdDataProxies.Clear();
		}

		// to support WatchList completely
		// PricingWatchListGet
		public object GetAPIAvailableColumns(string strAPIMethod)
		{
			return mInvoker.GetAPIAvailableColumns(strAPIMethod);
		}

		private string GetInvalidTopicDataAsString(InvalidTopic invalidTopic)
		{
			RtdServerMethod method = invalidTopic.Method;
			// WatchList columns are loaded at run time, so its error row is built from column
			// names instead of fixed indexes.
			if (method.Name == "WatchList")
			{
				// special handling for watch list since we don't know the columns
				return GetWLDataForInvalidTopic(invalidTopic);
			}

			// NORMAL HANDLING

			int errorNoColumn = method.GetColumnIndex("ErrorNo");
			int securityCodeColumn = method.GetColumnIndex("Security");

			List<int> columns = invalidTopic.Topic.Columns;
			if (columns != null && columns.Count > 0)
			{
				object[] data = new object[columns.Count];
				for (int i = 0; i < columns.Count; i++)
				{
					// Only the ErrorNo and Security cells are filled. All other cells stay null in
					// the joined string.
					if (columns[i] == errorNoColumn)
					{
						data[i] = invalidTopic.ErrorNo;
					}
					else if (columns[i] == securityCodeColumn)
					{
						data[i] = invalidTopic.SecurityCode;
					}
				}

				return RtdServerCommon.GetArrayAsString(data);
			}

			// An empty string is returned when the topic asked for no columns.
			return "";
		}

		// WatchList.[watchlist_safety]@1:2.getnext 
		// WatchList.[watchlist_safety]@1:2.getnext 
		// WatchList.[watchlist_safety]@1:2.getnext 
		// SecurityCode.Exchange.DataSource bookmark has only 3 segments
		private string GetWLDataForInvalidTopic(InvalidTopic invalidTopic)
		{
			RtdServerMethod method = invalidTopic.Method;

			string securityCode = "#N/A";
			string exchange = "#N/A";
			string dataSource = "#N/A";

			// The text is split on both '.' and '@'. "ABC.XASX@Feed" fills code, exchange and data
			// source, while a text with fewer segments leaves the remaining fields as "#N/A".
			string[] segments = invalidTopic.SecurityCode.Split('.', '@');
			int i = 0;
			if (i < segments.Count())
				securityCode = segments[i++];

			if (i < segments.Count())
				exchange = segments[i++];

			if (i < segments.Count())
				dataSource = segments[i++];

			List<int> columns = invalidTopic.Topic.Columns;
			if (columns != null && columns.Count > 0)
			{
				object[] data = new object[columns.Count];
				for (i = 0; i < columns.Count; i++)
				{
					data[i] = "#N/A";
					if (method.GetColumnName(columns[i]) == "SecurityCode")
					{
						data[i] = securityCode;
					}
					else if (method.GetColumnName(columns[i]) == "Exchange")
					{
						data[i] = exchange;
					}
					else if (method.GetColumnName(columns[i]) == "DataSource")
					{
						data[i] = dataSource;
					}
				}

				return RtdServerCommon.GetArrayAsString(data);
			}

			return "";
		}

		private void Connect(RtdDataProxy rtdDataProxy, int topicId, string bookmark, List<int> cols)
		{
			// disconnect first if already connected
			Disconnect(topicId);

			// connect with topic info
			mRtdDataProxyTopic.Add(topicId, rtdDataProxy);
			rtdDataProxy.Connect(topicId, bookmark, cols);
		}

		private void CreateRtdDataProxyImpl(RtdServerMethod method, List<RequestTopic> requestTopics, UpdateNotifyDelegate updateNotify)
		{
			// step 1: fill securitytext
			List<string> securityTexts = new List<string>();
			foreach (RequestTopic topic in requestTopics)
			{
				string securityText;
				topic.Parameters.TryGetValue("SecurityText", out securityText);
				securityTexts.Add(securityText);
			}

			// step 2: guess security
			List<string> guessCodes = new List<string>();
			List<string> guessExchanges = new List<string>();
			List<string> guessDataSource = new List<string>();
			List<string> guessBookmarks = new List<string>();
			Dictionary<string, List<RequestTopic>> bookmarkRequestTopics = new Dictionary<string, List<RequestTopic>>();

			// A null result drops the whole batch without recording it as invalid. Those topics
			// stay in mRequestedTopics and will only return on ReconnectAll.
			List<SecurityGuessResult> guessResult = mInvoker.SecurityGuess(securityTexts.ToArray());
			if (guessResult == null)
			{
				return;
			}
			// guessResult is indexed in step with requestTopics and securityTexts, so the guess
			// call must return one result per text, in the same order.
			for (int i = 0; i < guessResult.Count; i++)
			{
				if (guessResult[i].ErrorNo == 0)
				{
					// check if securitytext has been guessed before
					RequestTopic rt = requestTopics[i];
					string bookmark = method.GenerateBookmark(guessResult[i]);
					RtdDataProxy rtdDataProxy;
					if (mProxyBookmarks.TryGetValue(bookmark, out rtdDataProxy))
					{
						// reuse guessed security
						mRtdDataProxyTopic.Add(rt.TopicId, rtdDataProxy);
						// Unlike Connect, this path does not disconnect first, so Add throws if
						// the topic id is already mapped.
						rtdDataProxy.Connect(rt.TopicId, bookmark, rt.Columns);
					}
					else
					{
						List<RequestTopic> topics;
						if (bookmarkRequestTopics.TryGetValue(bookmark, out topics))
						{
							// no API api call
							// reuse guessed security security
							// add the request topic to same bookmark
							// add new data proxy later
							topics.Add(rt);
						}
						else
						{
							// handle new bookmark
							guessCodes.Add(guessResult[i].SecurityCode);
							guessExchanges.Add(guessResult[i].Exchange);
							guessDataSource.Add(guessResult[i].DataSource);
							guessBookmarks.Add(bookmark);
							bookmarkRequestTopics.Add(bookmark, new List<RequestTopic>() { rt });
						}
					}
				}
				else
				{
					// guess failed, keep invalid topic to produce output at next refresh
					InvalidTopic invalidTopic = new InvalidTopic(requestTopics[i], method, securityTexts[i], guessResult[i].ErrorNo);
					// Add throws on a duplicate topic id. Earlier filtering against
					// mRequestedTopics keeps the ids unique per call.
					mInvalidTopics.Add(requestTopics[i].TopicId, invalidTopic);
					mUpdatedTopics.Add(requestTopics[i].TopicId);
				}
			}

			// step 3: create rtd data proxy
			if (guessCodes.Count > 0)
			{
				Dictionary<String, String[]> parameters = new Dictionary<String, String[]>();
				parameters.Add("SecurityCode", guessCodes.ToArray());
				parameters.Add("Exchange", guessExchanges.ToArray());
				parameters.Add("DataSource", guessDataSource.ToArray());
				parameters.Add("Bookmark", guessBookmarks.ToArray());

				// A single proxy serves every new bookmark in this batch, so one API request
				// covers the whole chunk.
				RtdDataProxy rtdDataProxy = new RtdDataProxy(mInvoker, method, parameters, updateNotify);
				mRtdDataProxies.Add(rtdDataProxy);

				// connect topic to rtd data proxies
				foreach (KeyValuePair<string, List<RequestTopic>> p1 in bookmarkRequestTopics)
				{
					string bookmark = p1.Key;
					foreach (RequestTopic rt in p1.Value)
					{
						// reuse newly added security
						Connect(rtdDataProxy, rt.TopicId, bookmark, rt.Columns);
					}
					// Registered only after connecting, so later batches reuse this proxy for the
					// same security.
					mProxyBookmarks.Add(bookmark, rtdDataProxy);
				}
			}
			else
			{
				if (mInvalidTopics.Count > 0 && method.Name == "WatchList")
				{
					// watchlist has no valid topics, call update notify at least once
					updateNotify();
				}
			}
		}

		private void AddRequestedTopics(RtdServerMethod method, List<RequestTopic> requestTopics)
		{
			foreach (var requestTopic in requestTopics)
			{
				mRequestedTopics.Add(requestTopic.TopicId, new RequestedTopic(requestTopic, method));
			}
		}

		private void RemoveRequestedTopic(int topicId)
		{
			mRequestedTopics.Remove(topicId);
		}

		internal class InvalidTopic
		{
			public RequestTopic Topic { get; private set; }
			public RtdServerMethod Method { get; private set; }
			public string SecurityCode { get; private set; }
			public int ErrorNo { get; private set; }
			public InvalidTopic(RequestTopic topic, RtdServerMethod method, string securityCode, int errorNo)
			{
				this.Topic = topic;
				this.Method = method;
				this.SecurityCode = securityCode;
				this.ErrorNo = errorNo;
			}
		}

		internal class RequestedTopic
		{
			public RequestTopic Topic { get; private set; }
			public RtdServerMethod Method { get; private set; }
			public RequestedTopic(RequestTopic topic, RtdServerMethod method)
			{
				this.Topic = topic;
				this.Method = method;
			}
		}

		internal class RtdDataProxyRequest
		{
			public RtdServerMethod Method { get; private set; }
			public List<RequestTopic> RequestTopics { get; private set; }
			public UpdateNotifyDelegate UpdateNotify { get; private set; }
			public RtdDataProxyRequest(RtdServerMethod method, List<RequestTopic> requestTopics, UpdateNotifyDelegate updateNotify)
			{
				this.Method = method;
				this.RequestTopics = requestTopics;
				this.UpdateNotify = updateNotify;
			}
		}

		private UpdateNotifyDelegate mUpdateNotify;

		// unhendled requests recorded for future use
		private List<RtdDataProxyRequest> mUnhandledRequests = new List<RtdDataProxyRequest>();

		// all requested rtd topics
		private Dictionary<int, RequestedTopic> mRequestedTopics = new Dictionary<int, RequestedTopic>();
		// all updated rtd topicids
		private HashSet<int> mUpdatedTopics = new HashSet<int>();
		// invalide rtd topics due to securityguess failure
		private Dictionary<int, InvalidTopic> mInvalidTopics = new Dictionary<int, InvalidTopic>();

		// rtd data proxies, can cache to increase performance
		// remove proxy if no topics, just the reverse of below
		private Dictionary<string, RtdDataProxy> mProxyBookmarks = new Dictionary<string, RtdDataProxy>();
		// rtd data proxies, can cache to increase performance
		// remove proxy if no bookmarks, just the reverse of above
		private List<RtdDataProxy> mRtdDataProxies = new List<RtdDataProxy>();

		// cached rtd data proxies per topic
		private Dictionary<int, RtdDataProxy> mRtdDataProxyTopic = new Dictionary<int, RtdDataProxy>();

		private ZalteRenInvoker mInvoker = new ZalteRenInvoker();
	}
}
