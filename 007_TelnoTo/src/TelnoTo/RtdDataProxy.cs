/*
 * Serves row-and-column subscriptions, called topics, for one set of row bookmarks. Connect
 * records a topic, claims its columns in ProxyData and starts one request for each API method that
 * is newly needed. The invoker's ready and update callbacks write into ProxyData and mark the
 * affected topics, and Refresh then drains the marked topics into UpdatedTopic entries with their
 * cells joined into a string. Topics indexes topic ids by bookmark and by bookmark-column cell,
 * and Requests keeps one request id per API method. Disconnect releases columns and stops the
 * requests whose method no claimed column still uses. Every data change ends with a call to the
 * update-notify delegate.
 */
using System;
using System.Collections.Generic;
using System.Linq;

namespace TelnoTo
{
    /// <summary>
    /// One subscription: its id, the row bookmark it reads and the columns it reads from that row,
    /// in output order.
    /// </summary>
    class Topic
    {
        public int mTopicId;
        public string mBookmark;
        public List<int> mCols;

        public Topic(int topicId, string bookmark, List<int> cols)
        {
            mTopicId = topicId;
            mBookmark = bookmark;
            mCols = cols;
        }
    }
    class Topics
    {
        Dictionary<int, Topic> mTopics = new Dictionary<int, Topic>();                      // topic by topic id
        Dictionary<string, HashSet<int>> mTopicsByBookmark = new Dictionary<string, HashSet<int>>(); // topics by row bookmark
        Dictionary<ColumnBookMark, HashSet<int>> mTopicsByBookMarkCols = new Dictionary<ColumnBookMark, HashSet<int>>(); // topics by row bookmark and column
        HashSet<int> mUpdatedTopics = new HashSet<int>();                                   // topics updated since the previous round

        /// <summary>
        /// Registers the topic in all three indexes. Re-adding a present id overwrites mTopics but
        /// keeps the old cell entries, so callers remove an existing id first, as Connect does
        /// through Disconnect.
        /// </summary>
        public Topic AddTopic(int topicId, string bookmark, List<int> cols)
        {
            Topic topic = new Topic(topicId, bookmark, cols);
            mTopics[topic.mTopicId] = topic;
            HashSet<int> topicsForBookmark;
            mTopicsByBookmark.TryGetValue(topic.mBookmark, out topicsForBookmark);
            if (topicsForBookmark == null)
            {
                topicsForBookmark = new HashSet<int>();
                mTopicsByBookmark.Add(topic.mBookmark, topicsForBookmark);
            }
            topicsForBookmark.Add(topic.mTopicId);
            foreach (var col in cols)
            {
                HashSet<int> topicsForBookMarkCol;
                // A fresh ColumnBookMark works as the lookup key because its Equals and
                // GetHashCode compare both bookmark and column.
                mTopicsByBookMarkCols.TryGetValue(new ColumnBookMark(bookmark, col), out topicsForBookMarkCol);
                if (topicsForBookMarkCol == null)
                {
                    topicsForBookMarkCol = new HashSet<int>();
                    mTopicsByBookMarkCols.Add(new ColumnBookMark(bookmark, col), topicsForBookMarkCol);
                }
                topicsForBookMarkCol.Add(topic.mTopicId);
            }
            return topic;
        }
        public void RemoveTopic(Topic topic)
        {
            mTopics.Remove(topic.mTopicId);

            HashSet<int> topicsForBookmark;
            if (mTopicsByBookmark.TryGetValue(topic.mBookmark, out topicsForBookmark))
            {
                topicsForBookmark.Remove(topic.mTopicId);
            }

            foreach (var col in topic.mCols)
            {
                HashSet<int> topicsForBookMarkCol;
                mTopicsByBookMarkCols.TryGetValue(new ColumnBookMark(topic.mBookmark, col), out topicsForBookMarkCol);
                if (topicsForBookMarkCol != null)
                {
                    topicsForBookMarkCol.Remove(topic.mTopicId);
                    // Empty cell sets are dropped, so the map holds only cells that some topic
                    // reads.
                    if (topicsForBookMarkCol.Count() == 0)
                    {
                        mTopicsByBookMarkCols.Remove(new ColumnBookMark(topic.mBookmark, col));
                    }
                }
            }
        }

        public bool HasTopics()
        {
            return mTopics.Count() > 0;
        }

        /// <summary>
        /// Returns a copy of the ids, or null when the bookmark has none.
        /// </summary>
        public List<int> GetTopicIdsByBookmark(string bookmark)
        {
            HashSet<int> topics;
            mTopicsByBookmark.TryGetValue(bookmark, out topics);
            return topics == null ? null : topics.ToList();
        }
        public List<int> GetTopicIdsByBookmarkCols(ColumnBookMark bookMarkColumn)
        {
            HashSet<int> topics;
            mTopicsByBookMarkCols.TryGetValue(new ColumnBookMark(bookMarkColumn.BookMark, bookMarkColumn.Column), out topics);
            return topics == null ? null : topics.ToList();
        }
        public Topic FindTopic(int topicId)
        {
            Topic topic;
            mTopics.TryGetValue(topicId, out topic);
            return topic;
        }
        public void SetAllTopicUpdated()
        {
            foreach (var topic in mTopics)
            {
                mUpdatedTopics.Add(topic.Key);
            }
        }
        public void SetTopicUpdated(int topicId)
        {
            mUpdatedTopics.Add(topicId);
        }
        public void SetUpdatedBookmarks(List<string> updatedBookmarks)
        {
            // A null list is treated as empty.
            foreach (var updatedBookmark in updatedBookmarks ?? Enumerable.Empty<string>())
            {
                var updatedTopics = GetTopicIdsByBookmark(updatedBookmark);
                if (updatedTopics != null)
                {
                    mUpdatedTopics.UnionWith(updatedTopics);
                }
            }
        }
        public void SetUpdatedColumns(List<ColumnBookMark> updatedBookMarkCols)
        {
            // Each changed cell marks only the topics that read that exact cell, so a topic on
            // other columns of the same row is not refreshed.
            foreach (var bcol in updatedBookMarkCols)
            {
                var updatedTopics = GetTopicIdsByBookmarkCols(bcol);
                if (updatedTopics != null)
                {
                    mUpdatedTopics.UnionWith(updatedTopics);
                }
            }
        }
        /// <summary>
        /// Ids of topics removed after being marked are skipped, and the marked set is cleared in
        /// every case, so each mark is reported once.
        /// </summary>
        public List<Topic> GetAndRemoveUpdatedTopics()
        {
            var topics = new List<Topic>();
            foreach (var topicId in mUpdatedTopics)
            {
                Topic topic;
                if (mTopics.TryGetValue(topicId, out topic))
                {
                    topics.Add(topic);
                }
            }
            mUpdatedTopics.Clear();
            return topics;
        }
    }
    /// <summary>
    /// Holds at most one request per API method, all sharing one parameter set.
    /// </summary>
    class Requests
    {
        ZalteRenInvoker mInvoker;
        Dictionary<string, string[]> mParameters;
        Dictionary<string, int> mRequestIds = new Dictionary<string, int>(); // request id by api method

        public Requests(ZalteRenInvoker invoker, Dictionary<string, string[]> parameters)
        {
            mInvoker = invoker;
            mParameters = parameters;
        }

        /// <summary>
        /// Stops and forgets every request whose method is not in the given set; keys are collected
        /// first because the dictionary can't change while it is being enumerated.
        /// </summary>
        public void RemoveUnusedMethod(HashSet<string> methodinUse)
        {
            List<string> methodsToRemove = new List<string>();
            foreach (var reqid in mRequestIds)
            {
                if (!methodinUse.Contains(reqid.Key))
                {
                    mInvoker.StopWatchingUpdates(reqid.Value);
                    methodsToRemove.Add(reqid.Key);
                }
            }
            foreach (var method in methodsToRemove)
            {
                mRequestIds.Remove(method);
            }
        }
        public bool IsDisconnected()
        {
            return mRequestIds.Count == 0;
        }

        public void Request(string apiMethod, RtdDataReadyDelegate OnDataReady, RtdDataUpdateDelegate OnDataUpdate)
        {
            // A negative id from the invoker means failure, so nothing is stored and a later call
            // for the same method tries again.
            if (!mRequestIds.ContainsKey(apiMethod))
            {
                int reqId = mInvoker.RequestData(apiMethod, mParameters, OnDataReady, OnDataUpdate);
                if (reqId >= 0)
                {
                    mRequestIds.Add(apiMethod, reqId);
                }
            }
        }
    }
    class RtdDataProxy
    {
        RtdServerMethod mMethod;
        ProxyData mProxyData;
        Topics mTopics = new Topics();
        Requests mRequests;
        UpdateNotifyDelegate mUpdateNotify;

        public RtdDataProxy(ZalteRenInvoker invoker, RtdServerMethod method, Dictionary<string, string[]> parameters, UpdateNotifyDelegate updateNotify)
        {
            mMethod = method;
            // The Bookmark entry must be present; it becomes the row list and is removed from the
            // caller's dictionary, so the remaining entries are the request parameters.
            var bookmarks = parameters["Bookmark"];
            parameters.Remove("Bookmark");
            mProxyData = new ProxyData(mMethod, bookmarks);
            mRequests = new Requests(invoker, parameters);
            mUpdateNotify = updateNotify;
        }
        /// <summary>
        /// Hash and equality both use GetKey, which joins the bookmarks without a separator in set
        /// order; bookmarks A and B give AB.
        /// </summary>
        public override int GetHashCode()
        {
            return GetKey().GetHashCode();
        }
        #region IEquitable overloads
        public override bool Equals(object obj)
        {
            if (obj is RtdDataProxy)
            {
                RtdDataProxy dataProxy = (RtdDataProxy)obj;
                return GetKey() == dataProxy.GetKey();
            }
            return false;
        }
        #endregion
        public void Connect(int topicId, string bookmark, List<int> cols)
        {
            // Disconnecting first releases any columns the same id held, so reconnecting with
            // other columns keeps the reference counts right.
            Disconnect(topicId);

            var topic = mTopics.AddTopic(topicId, bookmark, cols);
            this.RequestTopic(topic);
            // Marked right away so the next Refresh returns the topic's current cells, defaults
            // included, before any data arrives.
            mTopics.SetTopicUpdated(topicId);
            mUpdateNotify();
        }

        public void Disconnect(int topicId)
        {
            var topic = mTopics.FindTopic(topicId);
            if (topic != null)
            {
                var removemethod = false;
                foreach(var col in topic.mCols)
                {
                    // Uses a non-short-circuit or, so every column is released even after one has
                    // reported it is free.
                    removemethod |= mProxyData.ReleaseColumn(col);
                }
                mTopics.RemoveTopic(topic);
                if(removemethod)
                {
                    // A method can only become unused when some column lost its last user, so the
                    // cleanup runs only then.
                    RemoveUnusedMethod();
                }
            }
        }

        public bool IsDisconnected()
        {
            return mRequests.IsDisconnected();
        }
        public bool HasTopics()
        {
            return mTopics.HasTopics();
        }

        /// <summary>
        /// The caller's list is appended to, not cleared.
        /// </summary>
        public void Refresh(List<UpdatedTopic> updatedTopics)
        {
            var topics = mTopics.GetAndRemoveUpdatedTopics();
            foreach (var topic in topics)
            {
                updatedTopics.Add(new UpdatedTopic(topic.mTopicId, GetTopicDataAsString(topic)));
            }
        }

        public HashSet<string> GetBookmarks()
        {
            return mProxyData.GetBookmarks();
        }
        string GetKey()
        {
            return string.Join("", GetBookmarks());
        }

        /// <summary>
        /// Initial load: every topic is marked, since any cell may have changed.
        /// </summary>
        void OnDataReady(ZalteRenData data)
        {
            mProxyData.Init(data);
            mTopics.SetAllTopicUpdated();
            mUpdateNotify();
        }
        void OnDataUpdate(ZalteRenData data)
        {
            // Only topics that read a cell whose value changed are marked.
            mTopics.SetUpdatedColumns(mProxyData.Update(data));
            mUpdateNotify();
        }

        private void RequestTopic(Topic topic)
        {
            HashSet<string> methods = new HashSet<string>();
            foreach (var col in topic.mCols)
            {
                // Only columns claimed for the first time lead to a request, and the set merges
                // columns that share a method into one request.
                if (mProxyData.UseColumn(col))
                {
                    var apiMehtod = mMethod.GetApiMethodForColumn(col);
                    if (!string.IsNullOrEmpty(apiMehtod))
                    {
                        methods.Add(apiMehtod);
                    }
                }
            }
            foreach (var method in methods)
            {
                mRequests.Request(method, OnDataReady, OnDataUpdate);
            }
        }

        private object[] GetTopicData(Topic topic)
        {
            return mProxyData.GetRow(topic.mBookmark, topic.mCols);
        }

        /// <summary>
        /// A null row from GetRow gives an empty string.
        /// </summary>
        string GetTopicDataAsString(Topic topic)
        {
            var data = GetTopicData(topic);
            return RtdServerCommon.GetArrayAsString(data);
        }

        void RemoveUnusedMethod()
        {
            // Compares the methods still used by claimed columns with the ones requested and stops
            // the rest.
            var methodinUse = mProxyData.GetMethodInUse();
            mRequests.RemoveUnusedMethod(methodinUse);
        }
    }
}
