/*
 * Drives the ribbon through ExcelHost, which exposes the button ids, their enabled, visible and
 * supertip callbacks, and a Click that runs the bound macro. Tests change what the data server
 * answers through the static DataServer: SetRegion publishes the global region user setting, and
 * SetEntitled adds the entitlement method to DataServer.NotEntitled or removes it. Because this
 * state is static and shared, Restore puts both back after every test. State changes reach the
 * ribbon later rather than at once, so each test clicks a button to prompt a refresh and then
 * pumps with ZalteRenTests.PumpUntil until the expected state shows.
 */
using System.Collections.Generic;
using System.Linq;
using DfsCmd;
using Host;
using Microsoft.VisualStudio.TestTools.UnitTesting;

namespace Enterprise.Tests {
    /// <summary>001's ribbon and wrapper driven by the example host's Excel part, the terminal stand-ins behind them.</summary>
    [TestClass]
    public class RibbonTests {
        const string Estimates = "btn_estimatesData";
        static readonly string[] RegionButtons = { "btn_marketShare", "btn_stockShareAnalysis", "btn_brokerActivityAnalysis", "btn_brokerStockDetail" };
        /// <summary>
        /// Method name whose presence in DataServer.NotEntitled makes the estimates button go
        /// disabled, as the entitlement test shows.
        /// </summary>
        const string EntitlementCheck = "SecurityConsensusEstimatesForecastPeriodTypeGet";

        static void SetRegion(string region) {
            DataServer.Publish("UserSettingGet", @"CommonSettings\GlobalRegion", "SettingValue", region);
        }

        static void SetEntitled(bool entitled) {
            lock (DataServer.NotEntitled) {
                if (entitled) DataServer.NotEntitled.Remove(EntitlementCheck);
                else DataServer.NotEntitled.Add(EntitlementCheck);
            }
        }

        [TestCleanup]
        public void Restore() {
            // AU is the region under which all four region buttons show, so a test that fails
            // midway leaves no changed region or entitlement behind for the next one.
            SetRegion("AU");
            SetEntitled(true);
        }

        [TestMethod]
        public void RibbonXmlNamesEveryButtonAndItsCallbacks() {
            ExcelHost excel = new ExcelHost();
            List<string> ids = excel.ButtonIds.ToList();
            // The ribbon defines 30 buttons, and every one starts enabled, visible and with a
            // supertip.
            Assert.AreEqual(30, ids.Count);
            foreach (string id in ids) {
                Assert.IsTrue(excel.Enabled(id));
                Assert.IsTrue(excel.Visible(id));
                Assert.IsNotNull(excel.Supertip(id));
            }
            StringAssert.Contains(excel.Supertip(Estimates), "Estimates measures");
            Assert.AreEqual("LoadImages", (string)excel.CustomUI.Attribute("loadImage"));
        }

        [TestMethod]
        public void ClickRunsTheMacroAndRefreshesTheStates() {
            ExcelHost excel = new ExcelHost();
            SetRegion("");
            excel.Click("btn_depth");
            CollectionAssert.AreEqual(new[] { "DepthRequest" }, excel.MacrosRun);
            // An empty region hides the region buttons, but the new state arrives after the click
            // returns, so the test pumps instead of checking at once.
            Assert.IsTrue(ZalteRenTests.PumpUntil(() => !excel.Visible("btn_marketShare")));
        }

        [TestMethod]
        public void EntitlementCheckEnablesOrDisablesEstimates() {
            ExcelHost excel = new ExcelHost();
            SetEntitled(false);
            // The about button click serves to prompt a fresh entitlement check, whose result also
            // arrives asynchronously.
            excel.Click("btn_aboutZALNOROAddIn");
            Assert.IsTrue(ZalteRenTests.PumpUntil(() => !excel.Enabled(Estimates)));
            // When not entitled, the supertip gives a message naming the Account Executive instead
            // of the estimates description.
            StringAssert.Contains(excel.Supertip(Estimates), "Account Executive");
            SetEntitled(true);
            excel.Click("btn_aboutZALNOROAddIn");
            Assert.IsTrue(ZalteRenTests.PumpUntil(() => excel.Enabled(Estimates)));
        }

        [TestMethod]
        public void RegionSettingShowsItsButtons() {
            ExcelHost excel = new ExcelHost();
            // Expected visibility of RegionButtons in order: CA hides only market share, AU shows
            // all four, and an empty region hides all of them.
            var expected = new Dictionary<string, bool[]> {
                { "CA", new[] { false, true, true, true } },
                { "AU", new[] { true, true, true, true } },
                { "", new[] { false, false, false, false } },
            };
            foreach (var region in expected) {
                SetRegion(region.Key);
                excel.Click("btn_preferences");
                Assert.IsTrue(ZalteRenTests.PumpUntil(() => RegionButtons.Select(excel.Visible).SequenceEqual(region.Value)), "region " + region.Key);
            }
        }

        [TestMethod]
        public void UnknownControlIdThrows() {
            // An id that is not in the ribbon is not ignored; Click raises KeyNotFoundException.
            Assert.ThrowsException<KeyNotFoundException>(() => new ExcelHost().Click("btn_unknown"));
        }

        [TestMethod]
        public void LogOffShowsAndEnablesEveryButton() {
            ExcelHost excel = new ExcelHost();
            SetEntitled(false);
            SetRegion("");
            excel.Click("btn_preferences");
            Assert.IsTrue(ZalteRenTests.PumpUntil(() => !excel.Enabled(Estimates) && !excel.Visible("btn_marketShare")));
            // Logging off returns every button to shown and enabled, overriding the denied
            // entitlement and the empty region set just before.
            DfsZalnoro.Application.LogOff();
            try {
                Assert.IsTrue(ZalteRenTests.PumpUntil(() => excel.ButtonIds.All(id => excel.Enabled(id) && excel.Visible(id))));
            } finally {
                // LogIn runs in finally so the terminal is logged in again even when the assertion
                // fails.
                DfsZalnoro.Application.LogIn();
            }
        }
    }
}
