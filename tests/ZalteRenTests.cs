/*
 * Exercises RequestManager and Request as a COM client would. Quote builds a PricingQuoteExGet
 * request with one SecurityText parameter per security, and the tests run it in blocking,
 * asynchronous, watched, updates-only and paged form. Answers and later updates come from
 * DataServer, whose Publish changes a field for watching requests. Events are raised on the
 * calling thread's dispatcher, so PumpUntil, which the ribbon and RTD tests also use, keeps that
 * queue running while a condition is awaited. Tests that log off through DfsZalnoro.Application
 * log back in within finally, so later tests find the terminal logged in.
 */
using System;
using System.Runtime.InteropServices;
using System.Threading;
using System.Windows.Threading;
using DfsCmd;
using Microsoft.VisualStudio.TestTools.UnitTesting;
using ZalteRen;

namespace Enterprise.Tests {
    /// <summary>005's requests as a COM caller makes them, answered by the data server stand-in.</summary>
    [TestClass]
    public class ZalteRenTests {
        /// <summary>Runs the caller's dispatcher queue, where 005 raises its events, until done or 10 s.</summary>
        internal static bool PumpUntil(Func<bool> done, double seconds = 10) {
            // The wait uses wall-clock time, and the condition is checked once more after the loop
            // so success on the final pass still counts.
            DateTime end = DateTime.Now.AddSeconds(seconds);
            while (!done() && DateTime.Now < end) {
                DispatcherFrame frame = new DispatcherFrame();
                // A background-priority item ends the frame, so PushFrame returns only after work
                // queued at higher priority has run.
                Dispatcher.CurrentDispatcher.BeginInvoke(DispatcherPriority.Background, new Action(() => frame.Continue = false));
                Dispatcher.PushFrame(frame);
                // DoEvents also processes Windows Forms messages waiting on this thread, which the
                // dispatcher frame does not cover.
                System.Windows.Forms.Application.DoEvents();
                // The short sleep keeps the loop from spinning while it waits.
                Thread.Sleep(20);
            }
            return done();
        }

        static Request Quote(RequestManager manager, RequestDataType type, params string[] securities) {
            // CreateMethod already checks the method name and the login state, as
            // UnknownMethodIsRefused and LoggedOffTerminalIsReported show.
            Request request = manager.CreateMethod("ZALNORO", "", "PricingQuoteExGet", type);
            foreach (string security in securities)
                request.Input.Parameters.Add("SecurityText", security);
            return request;
        }

        [TestMethod]
        public void BlockingRequestReturnsTheMatchingRows() {
            Request request = Quote(new RequestManager(), RequestDataType.HistoricalOnly, "ANZ.ASX", "CBA.ASX");
            request.Execute();
            Assert.AreEqual(RequestState.DataReady, request.RequestState);
            // Row indexes are zero-based and follow the order of the SecurityText parameters: ANZ
            // is row 0 and CBA is row 1.
            Assert.AreEqual(2, request.Output.DataRows.GetCount());
            Assert.AreEqual("ANZ", request.Output.DataRows.Get("SecurityCode", 0));
            Assert.AreEqual(120.3, request.Output.DataRows.Get("LastPrice", 1));
        }

        [TestMethod]
        public void AsynchronousRequestRaisesDataReadyOrDataError() {
            RequestManager manager = new RequestManager();
            Request good = Quote(manager, RequestDataType.HistoricalOnly, "BHP.ASX");
            Request bad = Quote(manager, RequestDataType.HistoricalOnly, "NOSUCH.ASX");
            int ready = 0, errors = 0;
            good.DataReady += () => ready++;
            bad.DataError += () => errors++;
            // With WaitForResponse false, Execute returns at once, so results arrive only through
            // the events, which need pumping.
            good.Input.Header.Set("WaitForResponse", false);
            bad.Input.Header.Set("WaitForResponse", false);
            good.Execute();
            bad.Execute();
            Assert.IsTrue(PumpUntil(() => ready == 1 && errors == 1));
            Assert.AreEqual(45.1, good.Output.DataRows.Get("LastPrice"));
            Assert.AreEqual(RequestState.DataError, bad.RequestState);
            // The error message names the security that failed.
            StringAssert.Contains((string)bad.Output.Error.Get("Message"), "NOSUCH.ASX");
        }

        [TestMethod]
        public void WatchedRequestGetsUpdatesUntilItStops() {
            Request request = Quote(new RequestManager(), RequestDataType.HistoricalAndUpdates, "NAB.ASX");
            int updates = 0;
            request.DataUpdate += () => updates++;
            request.Execute();
            // HistoricalAndUpdates keeps the request watching after the first rows arrive.
            Assert.AreEqual(UpdateState.WaitingForUpdates, request.UpdateState);

            DataServer.Publish("PricingQuoteExGet", "NAB", "LastPrice", "35.5");
            Assert.IsTrue(PumpUntil(() => updates == 1));
            // GetRowsAndRemove takes the queued update rows out; after one publish there is
            // exactly one, holding 35.5 as a number.
            object[,] rows = (object[,])request.Output.UpdateRows.GetRowsAndRemove(-1);
            Assert.AreEqual(1, rows.GetLength(0));
            CollectionAssert.Contains(rows, 35.5);

            request.StopWatchingUpdates();
            DataServer.Publish("PricingQuoteExGet", "NAB", "LastPrice", "36");
            // After StopWatchingUpdates no event may follow, and a 1 second pump is enough to show
            // that none arrives.
            Assert.IsFalse(PumpUntil(() => updates > 1, 1));
        }

        [TestMethod]
        public void UpdatesOnlyRequestGetsNoRowsButLaterUpdates() {
            Request request = Quote(new RequestManager(), RequestDataType.UpdatesOnly, "ANZ.ASX");
            int updates = 0;
            request.DataUpdate += () => updates++;
            request.Execute();
            // UpdatesOnly returns no initial rows; the first data comes with the next published
            // change.
            Assert.AreEqual(0, request.Output.DataRows.GetCount());
            Assert.AreEqual(UpdateState.WaitingForUpdates, request.UpdateState);

            DataServer.Publish("PricingQuoteExGet", "ANZ", "BidPrice", "28.46");
            Assert.IsTrue(PumpUntil(() => updates == 1));
            CollectionAssert.Contains((object[,])request.Output.UpdateRows.GetRowsAndRemove(-1), 28.46);
            request.StopWatchingUpdates();
        }

        [TestMethod]
        public void SecondExecuteReturnsTheNextPage() {
            Request request = Quote(new RequestManager(), RequestDataType.HistoricalOnly, "BHP.ASX", "ANZ.ASX", "CBA.ASX", "NAB.ASX");
            // With a page size of 3 and four securities, the first Execute returns three rows and
            // a bookmark at NAB, and the second Execute on the same request carries on from it and
            // returns only NAB.
            request.Input.Header.Set("PageSizeMaximum", 3);
            request.Execute();
            Assert.AreEqual(PagingState.MoreDataAvailable, request.PagingState);
            Assert.AreEqual(3, request.Output.DataRows.GetCount());
            Assert.AreEqual("NAB", request.Output.NextBookmark.Get("SecurityCode"));
            request.Execute();
            Assert.AreEqual(PagingState.NoMoreData, request.PagingState);
            Assert.AreEqual(1, request.Output.DataRows.GetCount());
            Assert.AreEqual("NAB", request.Output.DataRows.Get("SecurityCode"));
        }

        [TestMethod]
        public void UnknownMethodIsRefused() {
            COMException e = Assert.ThrowsException<COMException>(() => new RequestManager().CreateMethod("ZALNORO", "", "NoSuchGet", RequestDataType.HistoricalOnly));
            // The COM error code is the ErrorId value with the HRESULT failure bit 0x80000000
            // added; unchecked lets that constant be cast to int.
            Assert.AreEqual(unchecked((int)0x80000000) + (int)ErrorId.InvalidMethod, e.ErrorCode);
        }

        [TestMethod]
        public void LoggedOffTerminalIsReported() {
            DfsZalnoro.Application.LogOff();
            try {
                COMException e = Assert.ThrowsException<COMException>(() => new RequestManager().CreateMethod("ZALNORO", "", "PricingQuoteExGet", RequestDataType.HistoricalOnly));
                Assert.AreEqual(unchecked((int)0x80000000) + (int)ErrorId.ZalnoroProLoggedOff, e.ErrorCode);
            } finally {
                DfsZalnoro.Application.LogIn();
            }
        }

        [TestMethod]
        public void ExpiredSessionIsStartedAgain() {
            RequestManager manager = new RequestManager();
            Quote(manager, RequestDataType.HistoricalOnly, "BHP.ASX").Execute();
            // The first Execute starts a session, and its key is kept to show later that it
            // changed.
            string firstKey = manager.ZalnoroSessionKey;

            DfsZalnoro.Application.LogIn(); // a new desktop token: the old session key is no longer valid
            // This method has not been used on this manager before, unlike the method in the next
            // test, whose metadata is already known.
            Request request = manager.CreateMethod("ZALNORO", "", "PricingQuoteExtraGet", RequestDataType.HistoricalOnly);
            request.Input.Parameters.Add("SecurityText", "BHP.ASX");
            request.Execute();
            // Execute still succeeds, and the caller sees the restart only as a new session key.
            Assert.AreNotEqual(firstKey, manager.ZalnoroSessionKey);
            Assert.AreEqual("BHP GROUP", request.Output.DataRows.Get("SecurityShortDescription"));
        }

        [TestMethod]
        public void RequestAfterReLoginRestartsItsSession() {
            RequestManager manager = new RequestManager();
            Quote(manager, RequestDataType.HistoricalOnly, "BHP.ASX").Execute();
            string firstKey = manager.ZalnoroSessionKey;

            DfsZalnoro.Application.LogOff();
            DfsZalnoro.Application.LogIn();
            // The method's metadata is known, so the data request itself meets the old key and restarts.
            Request request = Quote(manager, RequestDataType.HistoricalOnly, "CBA.ASX");
            request.Execute();
            Assert.AreNotEqual(firstKey, manager.ZalnoroSessionKey);
            Assert.AreEqual("CBA", request.Output.DataRows.Get("SecurityCode"));

            // A restarted request whose resent answer is an error reports it at once, not as a timeout.
            DfsZalnoro.Application.LogIn();
            Request unknown = Quote(manager, RequestDataType.HistoricalOnly, "NOSUCH.ASX");
            // With the timeout limited to 5, an error lost in the restart would surface as a
            // timeout whose message lacks the security name.
            unknown.Input.Header.Set("TimeOut", 5);
            StringAssert.Contains(Assert.ThrowsException<COMException>(() => unknown.Execute()).Message, "NOSUCH.ASX");
        }
    }
}
