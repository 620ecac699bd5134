/*
 * Unit tests for the proxy layer that sits between RTD topics and ZalteRen data. They cover the
 * joining of values with GetArrayAsString, column tracking and row assembly in ProxyData, and
 * topic bookkeeping in Topics. TestProxyData runs in a fixed order. First it marks columns in use
 * and releases them to check which API methods are needed. Then it loads the main and extra data
 * sets with Init, and finally a single-row Update replaces one security's values. TestTopics adds,
 * finds and removes topics, then checks that marking topics updated (all, one, or by bookmark) is
 * drained by GetAndRemoveUpdatedTopics.
 */
using System;
using System.Collections.Generic;
using System.Linq;
using Microsoft.VisualStudio.TestTools.UnitTesting;
using TelnoTo;

namespace TelnoToTests {
    [TestClass]
    public class RtdDataProxyTest {
        /// <summary>
        /// Shared method catalogue; each test looks up the "Quote" method here to turn column names
        /// into indexes.
        /// </summary>
        RtdServerMethods mMethods = new RtdServerMethods();

        [TestMethod]
        public void TestGetArrayAsString() {
            Object[] inputs = new object[] {"BHP", "ASX", "AUX"}; 
            String output = RtdServerCommon.GetArrayAsString(inputs);
            // Elements are joined with character code 30 only between items, so three inputs give
            // two separators.
            Assert.AreEqual(String.Format("BHP{0}ASX{1}AUX", Convert.ToChar(30), Convert.ToChar(30)), output);
        }

        [TestMethod]
        public void TestProxyData() {
            RtdServerMethod quoteMethod = mMethods.FindMethod("Quote");
            // Bookmarks take the security|exchange|datasource|method form and name the rows, in
            // order, that this proxy expects.
            ProxyData proxyData = new ProxyData(quoteMethod, new String[] {"BHP|ASX|AUX|Quote", "NAB|ASX|AUX|Quote", "ANZ|ASX|AUX|Quote"});
            proxyData.UseColumn(quoteMethod.GetColumnIndex("Security"));
            proxyData.UseColumn(quoteMethod.GetColumnIndex("Last"));
            proxyData.UseColumn(quoteMethod.GetColumnIndex("Market Cap"));
            // Security and Last are served by PricingQuoteExGet and Market Cap by
            // PricingQuoteExtraGet, so the in-use set holds both method names.
            CollectionAssert.AreEqual(new HashSet<String>(new String[] {"PricingQuoteExGet", "PricingQuoteExtraGet"}).ToArray(), proxyData.GetMethodInUse().ToArray());
            // Releasing the two PricingQuoteExGet columns drops that method while Market Cap still
            // keeps PricingQuoteExtraGet; releasing the last column leaves the set empty.
            proxyData.ReleaseColumn(quoteMethod.GetColumnIndex("Security"));
            proxyData.ReleaseColumn(quoteMethod.GetColumnIndex("Last"));
            CollectionAssert.AreEqual(new HashSet<String>(new String[] { "PricingQuoteExtraGet" }).ToArray(), proxyData.GetMethodInUse().ToArray());
            proxyData.ReleaseColumn(quoteMethod.GetColumnIndex("Market Cap"));
            Assert.AreEqual(0, proxyData.GetMethodInUse().Count);

            ZalteRenData data = new ZalteRenData();
            // Main rows carry the key fields the row bookmark is built from, with LastPrice at
            // index 3.
            data.mData = new object[,] { { "BHP", "ASX", "AUX", 3564 }, { "NAB", "ASX", "AUX", 3487 }, { "ANZ", "ASX", "AUX", 3337 } };
            data.mMethod = "PricingQuoteExGet";
            data.mFields = new Dictionary<String, int>() {{ "SecurityCode", 0 }, { "Exchange", 1 }, { "DataSource", 2 }, { "LastPrice", 3 }};
            ZalteRenData extraData = new ZalteRenData();
            // Extra data has no key fields, only one market cap per row, so it lines up with main
            // rows by position: row 1 is NAB.
            extraData.mData = new object[,] { { 115594735640L }, { 82883225700L }, { 92360035920L } };
            extraData.mMethod = "PricingQuoteExtraGet";
            extraData.mFields = new Dictionary<String, int>() { { "MarketCapitalisationValue", 0 }};

            // Each Init call supplies one API method's result, named by mMethod, for the rows the
            // proxy was built with.
            proxyData.Init(data);
            proxyData.Init(extraData);

            // Columns are requested out of catalogue order (Last, Market Cap, Security) to check
            // that the result follows this list.
            List<int> columns = new List<int>() { quoteMethod.GetColumnIndex("Last"), quoteMethod.GetColumnIndex("Market Cap"), quoteMethod.GetColumnIndex("Security") };
            object[] unmatchedRow = proxyData.GetRow("NAB|ASX|AUX|Quote", columns);
            // "Market Cap" comes from the extra data by row position, and values from the main data
            // are returned in the requested column order.
            CollectionAssert.AreEqual(new object[] { 3487, 82883225700L, "NAB" }, unmatchedRow);

            ZalteRenData additionalData = new ZalteRenData();
            // The NAB row sits at position 0, where BHP would be if rows were matched by position,
            // so getting 3500 for NAB shows Update matches the row by its key fields.
            additionalData.mData = new object[,] { { "NAB", "ASX", "AUX", 3500 }};
            additionalData.mMethod = "PricingQuoteExGet";
            additionalData.mFields = new Dictionary<String, int>() { { "SecurityCode", 0 }, { "Exchange", 1 }, { "DataSource", 2 }, { "LastPrice", 3 } };
            proxyData.Update(additionalData);
            unmatchedRow = proxyData.GetRow("NAB|ASX|AUX|Quote", columns);
            // Only LastPrice changes; the market cap from the earlier extra data stays, so Update
            // leaves the other method's data in place.
            CollectionAssert.AreEqual(new object[] { 3500, 82883225700L, "NAB" }, unmatchedRow);
        }

        [TestMethod]
        public void TestTopics() {
            RtdServerMethod method = mMethods.FindMethod("Quote");
            Topics topics = new Topics();
            // FindTopic returns the stored id, bookmark and column list, and returns null once the
            // topic is removed.
            topics.AddTopic(0, "BHP|ASX|AUX", new List<int>() { 0, 1, 2, 3 });
            Topic topic = topics.FindTopic(0);
            Assert.AreEqual(0, topic.mTopicId);
            Assert.AreEqual("BHP|ASX|AUX", topic.mBookmark);
            CollectionAssert.AreEqual(new List<int>() { 0, 1, 2, 3 }, topic.mCols);
            topics.RemoveTopic(topic);
            Assert.IsNull(topics.FindTopic(0));

            // Id 0 can be added again after removal; topics 0 and 1 share a bookmark, so looking
            // up that bookmark returns both ids.
            topics.AddTopic(0, "BHP|ASX|AUX", new List<int>() { 0, 1, 2, 3 });
            topics.AddTopic(1, "BHP|ASX|AUX", new List<int>() { 2, 3, 4, 5 });
            topics.AddTopic(2, "ANZ|ASX|AUX", new List<int>() { 0, 1, 2, 3 });
            CollectionAssert.AreEqual(new List<int>() { 0, 1 }, topics.GetTopicIdsByBookmark("BHP|ASX|AUX"));
            topics.SetAllTopicUpdated();
            // Updated topics come back ordered by id and the updated state is cleared, so the next
            // call sees only later marks.
            List<Topic> updatedTopics = topics.GetAndRemoveUpdatedTopics();
            Assert.AreEqual(3, updatedTopics.Count);
            Assert.AreEqual(0, updatedTopics[0].mTopicId);
            Assert.AreEqual(1, updatedTopics[1].mTopicId);
            Assert.AreEqual(2, updatedTopics[2].mTopicId);
            // Marking the same topic twice still yields it once.
            topics.SetTopicUpdated(1);
            topics.SetTopicUpdated(1);
            updatedTopics = topics.GetAndRemoveUpdatedTopics();
            Assert.AreEqual(1, updatedTopics.Count);
            Assert.AreEqual(1, updatedTopics[0].mTopicId);
            // Check update BHP|ASX|AUX should affected topic 0, 1
            topics.SetUpdatedBookmarks(new List<String>() { "BHP|ASX|AUX" });
            updatedTopics = topics.GetAndRemoveUpdatedTopics();
            Assert.AreEqual(2, updatedTopics.Count);
            Assert.AreEqual(0, updatedTopics[0].mTopicId);
            Assert.AreEqual(1, updatedTopics[1].mTopicId);
        }
    }
}
