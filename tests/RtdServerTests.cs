/*
 * Plays the host's side of the RTD protocol against RtdServer. Each test starts a fresh server
 * with an UpdateEvent that counts notifications, connects topics by id with formula strings, and
 * reads values back through RefreshData. WaitForValue repeats the host's cycle: it sees a
 * notification, calls RefreshData and stores each returned topic id and value in mValues, so
 * values stay cached across waits within one test. Prices come from DataServer, whose Publish
 * changes a field for anything watching it.
 */
using System;
using System.Collections.Generic;
using DfsCmd;
using Microsoft.VisualStudio.TestTools.UnitTesting;
using TelnoTo;

namespace Enterprise.Tests {
    /// <summary>007's RTD server driven as Excel drives it, with the data server stand-in behind it.</summary>
    [TestClass]
    public class RtdServerTests {
        /// <summary>
        /// Counts UpdateNotify calls so WaitForValue knows when RefreshData has something to
        /// return; the other members do nothing.
        /// </summary>
        class UpdateEvent : IRTDUpdateEvent {
            public int Notified;
            public void UpdateNotify() { Notified++; }
            public int HeartbeatInterval { get; set; }
            public void Disconnect() { }
        }

        /// <summary>
        /// Last value seen for each topic id, filled only by WaitForValue; MSTest makes a new
        /// instance per test, so it starts empty each time.
        /// </summary>
        readonly Dictionary<int, object> mValues = new Dictionary<int, object>();
        readonly UpdateEvent mEvent = new UpdateEvent();
        RtdServer mServer;

        [TestInitialize]
        public void Start() {
            mServer = new RtdServer();
            mServer.ServerStart(mEvent);
        }

        [TestCleanup]
        public void Stop() {
            mServer.ServerTerminate();
            mServer.Dispose();
        }

        object Connect(int topicId, params string[] formula) {
            // ConnectData takes the formula strings as a ref Array, so the params array is passed
            // through an Array variable.
            Array strings = formula;
            bool newValues = false;
            return mServer.ConnectData(topicId, ref strings, ref newValues);
        }

        /// <summary>Waits for UpdateNotify and calls RefreshData as Excel does, until the topic shows the value.</summary>
        bool WaitForValue(int topicId, string expected) {
            return ZalteRenTests.PumpUntil(() => {
                if (mEvent.Notified > 0) {
                    // The counter is cleared before RefreshData, so a notification raised during
                    // the refresh triggers another refresh on a later pass.
                    mEvent.Notified = 0;
                    int count = 0;
                    // RefreshData returns a 2 by count array with topic ids in row 0 and their
                    // values in row 1.
                    object[,] data = (object[,])mServer.RefreshData(ref count);
                    for (int i = 0; i < count; i++)
                        mValues[(int)data[0, i]] = data[1, i];
                }
                object value;
                return mValues.TryGetValue(topicId, out value) && Equals(value, expected);
            });
        }

        [TestMethod]
        public void QuoteFormulaShowsItsValues() {
            // A new topic answers #N/A at once; its real value comes later through RefreshData.
            Assert.AreEqual("#N/A", Connect(1, "Quote", "Last", "0", "SecurityText", "ANZ.ASX"));
            Connect(2, "Quote", "Security", "1", "SecurityText", "BHP.ASX,ANZ.ASX");
            Assert.IsTrue(WaitForValue(1, "28.5"));
            // Topic 2 asks for index 1 of two securities, which is the second one, ANZ.
            Assert.IsTrue(WaitForValue(2, "ANZ"));
            mServer.DisconnectData(1);
            mServer.DisconnectData(2);
        }

        [TestMethod]
        public void WatchListFormulaShowsItsRow() {
            Connect(3, "WatchList", "LastPrice", "0", "SecurityText", "CBA.ASX");
            Assert.IsTrue(WaitForValue(3, "120.3"));
        }

        [TestMethod]
        public void PublishedChangeReachesRefreshData() {
            Connect(4, "Quote", "Ask", "0", "SecurityText", "CBA.ASX");
            Assert.IsTrue(WaitForValue(4, "120.32"));
            // The first WatchList topic fills that method's columns, which reconnects every topic.
            Connect(7, "WatchList", "LastPrice", "0", "SecurityText", "NAB.ASX");
            Assert.IsTrue(WaitForValue(7, "34.2"));
            // The published ask price for CBA must reach the already connected topic 4 without
            // connecting it again.
            DataServer.Publish("PricingQuoteExGet", "CBA", "AskPrice", "121.5");
            Assert.IsTrue(WaitForValue(4, "121.5"));
        }

        [TestMethod]
        public void UnknownSecurityShowsItsErrorNumber() {
            // An invalid topic's error row goes out with the next refresh, which a valid topic brings.
            Connect(5, "Quote", "ErrorNo", "0", "SecurityText", "XYZ.ASX");
            Connect(6, "Quote", "Security", "0", "SecurityText", "BHP.ASX");
            // The expected value is DataServer's error number as text, because topic values are
            // compared as strings.
            Assert.IsTrue(WaitForValue(5, DataServer.ErrorInvalidParameterValue.ToString()));
        }

        [TestMethod]
        public void ComRegistrationAddsAndRemovesTheProgrammableKey() {
            // The key path puts the class GUID, upper-cased and in braces, under CLSID, as
            // registration writes it.
            string key = "CLSID\\{" + typeof(RtdServer).GUID.ToString().ToUpper() + "}\\Programmable";
            RtdServer.RegisterFunction(typeof(RtdServer));
            Assert.IsNotNull(Microsoft.Win32.Registry.ClassesRoot.OpenSubKey(key));
            RtdServer.UnregisterFunction(typeof(RtdServer));
            // Unregistering must remove the Programmable key again, so the test leaves the
            // registry as it found it.
            Assert.IsNull(Microsoft.Win32.Registry.ClassesRoot.OpenSubKey(key));
        }
    }
}
