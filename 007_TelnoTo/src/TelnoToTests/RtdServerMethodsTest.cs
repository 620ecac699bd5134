/*
 * Tests the Quote method definition in RtdServerMethods: its column catalogue, argument parsing,
 * bookmark building, column extraction from ZalteRen data and the API method behind each column.
 * GetColumnIndex returns a name's position in the catalogue. The helpers at the end turn a column
 * name into that index before calling the method under test.
 */
using System;
using System.Collections.Generic;
using Microsoft.VisualStudio.TestTools.UnitTesting;
using TelnoTo;

namespace TelnoToTests {
    [TestClass]
    public class RtdServerMethodsTest {
        RtdServerMethods mMethods = new RtdServerMethods();

        [TestMethod]
        public void TestRtdServerMethods() {
            Assert.IsNotNull(mMethods.FindMethod("Quote"));

            // Catalogue order matters: GetColumnIndex returns positions in this array, e.g.
            // Security is index 8, as the name checks below confirm.
            String[] expectedColumns = new[] { "Ask Flag", "Ask #", "Ask", "Ask Vol", "Bid Flag", "Bid #", "Bid", "Bid Vol", "Security",
                "Ex Date", "Ex Price", "High", "Indicative Volatility", "Last", "Low", "Market Cap", "+/-", "Market Weight", "Open",
                "Open Interest", "Previous Close", "% Change", "Basis", "Report Flag", "Description", "Short%", "SPC", "Settle", "Status",
                "ShortSold", "ShortLimit", "Update Date", "Update Time", "Unadjusted Last Price", "Value", "Volume", "VWAP", "Exchange",
                "MatchPrice", "SurplusVolume", "Trade Date", "Trade Time", "MatchVolume", "StatusNotes", "DataSource", "Board", "TotVWAP",
                "MarketValue", "MarketVolume", "ErrorNo", "Number Of Trades" };
            String[] columns = (String[])mMethods.GetMethodColumns("Quote");
            CollectionAssert.AreEqual(expectedColumns, columns);
        }

        [TestMethod]
        public void TestRtdServerMethod() {
            RtdServerMethod method = mMethods.FindMethod("Quote");
            Assert.AreEqual("Quote", method.Name);

            Dictionary<String, String> arguments = new Dictionary<string, string>() { {"SecurityText", "BHP.ASX,ANZ.ASX,CBA.ASX"}};
            Dictionary<String, String> result = new Dictionary<string, string>();
            // Item index 1 picks the second entry of the comma list, so the parsed SecurityText is
            // ANZ.ASX alone.
            Assert.IsTrue(method.ParseParameters(arguments, 1, out result));
            Assert.AreEqual("ANZ.ASX", result["SecurityText"]);

            SecurityGuessResult securityResult = new SecurityGuessResult("BHP", "ASX", "AUX", "D", 0);
            // The bookmark joins security, exchange and data source with '|' and appends the
            // method name; board D and the error number are left out.
            Assert.AreEqual("BHP|ASX|AUX|Quote", method.GenerateBookmark(securityResult));

            ZalteRenData data = new ZalteRenData();
            // The key columns are stored in reverse order, so GenerateRowBookmark has to go
            // through mFields rather than fixed positions: row 1 gives ANZ, ASX, TM.
            data.mData = new object[,] {{"AUX", "ASX", "BHP" }, { "TM", "ASX", "ANZ" }};
            data.mFields = new Dictionary<string, int>() { { "SecurityCode", 2 }, { "Exchange", 1 }, { "DataSource", 0 }};
            Assert.AreEqual("ANZ|ASX|TM|Quote", method.GenerateRowBookmark(data, 1));

            String[] columnNames = (String[])mMethods.GetMethodColumns("Quote");
            Assert.AreEqual("Security", columnNames[method.GetColumnIndex("Security")]);
            Assert.AreEqual("Exchange", columnNames[method.GetColumnIndex("Exchange")]);
            Assert.AreEqual("DataSource", columnNames[method.GetColumnIndex("DataSource")]);

            // Security reads the SecurityCode field at index 2 and returns one value per row: BHP,
            // then ANZ.
            object[] columnData = GetColumnData(method, "Security", data);
            Assert.AreEqual("BHP", columnData[0]);
            Assert.AreEqual("ANZ", columnData[1]);
        }

        [TestMethod]
        public void TestRtdQuoteCalculatedColumn() {
            RtdServerMethod method = mMethods.FindMethod("Quote");
            ZalteRenData data = new ZalteRenData();
            // Although the row has Ask Flag and Bid Flag fields, those columns give null. The date
            // and time columns are derived by splitting TradeDateTime and UpdateDateTime.
            data.mData = new object[,] {{ 8, 8, new DateTime(2014, 9, 5, 10, 0, 0), new DateTime(2014, 9, 5, 10, 10, 0)}};
            data.mFields = new Dictionary<string, int>() { { "Ask Flag", 0 }, { "Bid Flag", 1 }, { "TradeDateTime", 2 }, { "UpdateDateTime", 3 }};
            Assert.IsNull(GetColumnData(method, "Ask Flag", data));
            Assert.IsNull(GetColumnData(method, "Bid Flag", data));

            object[] tradeDates = GetColumnData(method, "Trade Date", data);
            object[] tradeTimes = GetColumnData(method, "Trade Time", data);
            // The 10:00 TradeDateTime splits into its midnight Date and a 10:00 TimeOfDay;
            // UpdateDateTime, ten minutes later, splits the same way.
            Assert.AreEqual(new DateTime(2014, 9, 5, 10, 0, 0).Date, tradeDates[0]);
            Assert.AreEqual(new DateTime(2014, 9, 5, 10, 0, 0).TimeOfDay, tradeTimes[0]);

            object[] updateDates = GetColumnData(method, "Update Date", data);
            object[] updateTimes = GetColumnData(method, "Update Time", data);
            Assert.AreEqual(new DateTime(2014, 9, 5, 10, 10, 0).Date, updateDates[0]);
            Assert.AreEqual(new DateTime(2014, 9, 5, 10, 10, 0).TimeOfDay, updateTimes[0]);
        }

        [TestMethod]
        public void TestApiMethodForColumn() {
            RtdServerMethod method = mMethods.FindMethod("Quote");
            // Security maps to PricingQuoteExGet and Short% to PricingQuoteExtraGet, the two flags
            // map to no method (null), and the four split date/time columns map to
            // PricingQuoteExGet.
            Assert.AreEqual("PricingQuoteExGet", GetApiMethodForColumn(method, "Security"));
            Assert.AreEqual("PricingQuoteExtraGet", GetApiMethodForColumn(method, "Short%"));
            Assert.IsNull(GetApiMethodForColumn(method, "Ask Flag"));
            Assert.IsNull(GetApiMethodForColumn(method, "Bid Flag"));
            Assert.AreEqual("PricingQuoteExGet", GetApiMethodForColumn(method, "Trade Date"));
            Assert.AreEqual("PricingQuoteExGet", GetApiMethodForColumn(method, "Trade Time"));
            Assert.AreEqual("PricingQuoteExGet", GetApiMethodForColumn(method, "Update Date"));
            Assert.AreEqual("PricingQuoteExGet", GetApiMethodForColumn(method, "Update Time"));
        }

        /// <summary>
        /// Resolves the name to its catalogue index, so the tests can read by column name while
        /// GetColumnData takes an index.
        /// </summary>
        private object[] GetColumnData(RtdServerMethod method, String columnName, ZalteRenData zalteRenData) {
            return method.GetColumnData(method.GetColumnIndex(columnName), zalteRenData);
        }

        /// <summary>
        /// Same name-to-index step for GetApiMethodForColumn, which returns null for columns with
        /// no API method.
        /// </summary>
        private String GetApiMethodForColumn(RtdServerMethod method, String columnName) {
            return method.GetApiMethodForColumn(method.GetColumnIndex(columnName));
        }
    }
}
