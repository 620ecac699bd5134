/*
 * Defines the server methods that Excel may request and indexes them by name. The constructor
 * calls Load, which builds the "Quote" and "WatchList" definitions once. Each Quote column pairs
 * an Excel heading with a provider: a ZalteRenColumn copies one named field from a given API
 * call's result, and an RtdQuoteCalculatedColumn derives its value. The order of the AddColumn
 * calls fixes each column's index, and AddColumn groups those indexes by API method so that each
 * API result can fill every column that depends on it. Lookups return null for names that are not
 * defined here.
 */
using System;
using System.Collections.Generic;

namespace TelnoTo
{
    class RtdServerMethods
    {
        /// <summary>
        /// Keys are the method names ("Quote", "WatchList"), and the lookup is case-sensitive, so
        /// "quote" is not found.
        /// </summary>
        private Dictionary<string, RtdServerMethod> mMethods = new Dictionary<string, RtdServerMethod>();

        public RtdServerMethods()
        {
            Load();
        }

        /// <summary>
        /// Returns null, not an exception, when the name is unknown.
        /// </summary>
        public RtdServerMethod FindMethod(string methodName)
        {
            RtdServerMethod method;
            mMethods.TryGetValue(methodName, out method);
            return method;
        }

        /// <summary>
        /// Returns the column names for the specified method (if that method name is valid)
        /// </summary>
        /// <param name="methodName">The method we want to return columns for</param>
        /// <returns>The column names for the method</returns>
        public Array GetMethodColumns(string methodName)
        {
            RtdServerMethod rtdServerMethod = FindMethod(methodName);
            // An unknown method gives null here; a known method with no columns, such as
            // WatchList, also gives null, because GetMethodColumns returns null for an empty
            // column list.
            if (rtdServerMethod != null)
            {
                return rtdServerMethod.GetMethodColumns();
            }
            return null;
        }
        
        /// <summary>
        /// Runs once from the constructor. Adding a method name or a column heading a second time
        /// throws ArgumentException from Dictionary.Add, so every heading in Quote must stay
        /// distinct.
        /// </summary>
        private void Load()
        {
            // Add the methods
            RtdServerMethod quote = new RtdServerMethod("Quote", new HashSet<string> { "SecurityText"});
            // WatchList is given no columns, so it has no column indexes and belongs to no API
            // method group.
            RtdServerMethod watchlist = new RtdServerMethod("WatchList", new HashSet<string> { "SecurityText" });

            // First define the columns we expect to return, and the parameters that can be passed to the xll.

            // The _Basis_ column in Excel contains the _QuotationBasisCode_ (returned in the PricingQuoteExGet API call).
            quote.AddColumn(new RtdServerMethodColumn("Ask Flag", new RtdQuoteCalculatedColumn(RtdQuoteCalculatedColumn.CalculatedColumn.eAskFlag)));
            // Quote columns get indexes in call order starting at 0: "Ask Flag" above is index 0,
            // so "Ask #" is 1 and "Ask" is 2.
            quote.AddColumn(new RtdServerMethodColumn("Ask #", new ZalteRenColumn("PricingQuoteExGet", "AskCount")));
            quote.AddColumn(new RtdServerMethodColumn("Ask", new ZalteRenColumn("PricingQuoteExGet", "AskPrice")));
            quote.AddColumn(new RtdServerMethodColumn("Ask Vol", new ZalteRenColumn("PricingQuoteExGet", "AskVolume")));

            // Like "Ask Flag", this calculated kind reports no API method, so it joins no API
            // group and its default is null.
            quote.AddColumn(new RtdServerMethodColumn("Bid Flag", new RtdQuoteCalculatedColumn(RtdQuoteCalculatedColumn.CalculatedColumn.eBidFlag)));
            quote.AddColumn(new RtdServerMethodColumn("Bid #", new ZalteRenColumn("PricingQuoteExGet", "BidCount")));
            quote.AddColumn(new RtdServerMethodColumn("Bid", new ZalteRenColumn("PricingQuoteExGet", "BidPrice")));
            quote.AddColumn(new RtdServerMethodColumn("Bid Vol", new ZalteRenColumn("PricingQuoteExGet", "BidVolume")));
            // The SecurityCode, Exchange and DataSource fields used here, at indexes 8, 37 and 44,
            // are the same fields GenerateRowBookmark looks up to build a row bookmark.
            quote.AddColumn(new RtdServerMethodColumn("Security", new ZalteRenColumn("PricingQuoteExGet", "SecurityCode")));
            // Reads ExerciseDate from the PricingQuoteExtraGet result and shows the placeholder
            // when it is not a DateTime.
            quote.AddColumn(new RtdServerMethodColumn("Ex Date", new RtdQuoteCalculatedColumn(RtdQuoteCalculatedColumn.CalculatedColumn.eExDate)));
            // Columns bound to PricingQuoteExtraGet form a second group: indexes 9, 10, 12, 15,
            // 17, 19, 24, 25, 26, 27 and 29.
            quote.AddColumn(new RtdServerMethodColumn("Ex Price", new ZalteRenColumn("PricingQuoteExtraGet", "ExercisePrice")));
            quote.AddColumn(new RtdServerMethodColumn("High", new ZalteRenColumn("PricingQuoteExGet", "HighPrice")));
            quote.AddColumn(new RtdServerMethodColumn("Indicative Volatility", new ZalteRenColumn("PricingQuoteExtraGet", "IndicativeVolatility")));
            quote.AddColumn(new RtdServerMethodColumn("Last", new ZalteRenColumn("PricingQuoteExGet", "LastPrice")));
            quote.AddColumn(new RtdServerMethodColumn("Low", new ZalteRenColumn("PricingQuoteExGet", "LowPrice")));
            quote.AddColumn(new RtdServerMethodColumn("Market Cap", new ZalteRenColumn("PricingQuoteExtraGet", "MarketCapitalisationValue")));
            quote.AddColumn(new RtdServerMethodColumn("+/-", new ZalteRenColumn("PricingQuoteExGet", "Movement")));
            quote.AddColumn(new RtdServerMethodColumn("Market Weight", new ZalteRenColumn("PricingQuoteExtraGet", "MarketWeightPercent")));
            quote.AddColumn(new RtdServerMethodColumn("Open", new ZalteRenColumn("PricingQuoteExGet", "OpenPrice")));
            quote.AddColumn(new RtdServerMethodColumn("Open Interest", new ZalteRenColumn("PricingQuoteExtraGet", "OpenInterest")));
            quote.AddColumn(new RtdServerMethodColumn("Previous Close", new ZalteRenColumn("PricingQuoteExGet", "PreviousClosePrice")));
            quote.AddColumn(new RtdServerMethodColumn("% Change", new ZalteRenColumn("PricingQuoteExGet", "MovementPercent")));
            quote.AddColumn(new RtdServerMethodColumn("Basis", new ZalteRenColumn("PricingQuoteExGet", "QuotationBasisCode")));
            // Reads CompanyReportCode from the PricingQuoteExGet result and turns its bits into
            // the letters R, A and Z.
            quote.AddColumn(new RtdServerMethodColumn("Report Flag", new RtdQuoteCalculatedColumn(RtdQuoteCalculatedColumn.CalculatedColumn.eReportFlag)));
            quote.AddColumn(new RtdServerMethodColumn("Description", new ZalteRenColumn("PricingQuoteExtraGet", "SecurityShortDescription")));
            quote.AddColumn(new RtdServerMethodColumn("Short%", new ZalteRenColumn("PricingQuoteExtraGet", "ShortSoldPercent")));
            quote.AddColumn(new RtdServerMethodColumn("SPC", new ZalteRenColumn("PricingQuoteExtraGet", "SharesPerContract")));
            quote.AddColumn(new RtdServerMethodColumn("Settle", new ZalteRenColumn("PricingQuoteExtraGet", "SettlementPrice")));
            quote.AddColumn(new RtdServerMethodColumn("Status", new ZalteRenColumn("PricingQuoteExGet", "TradingStatus")));
            quote.AddColumn(new RtdServerMethodColumn("ShortSold", new ZalteRenColumn("PricingQuoteExtraGet", "ShortSold")));
            // Reports no API method, so it never receives data and always falls back to its
            // default of 0.
            quote.AddColumn(new RtdServerMethodColumn("ShortLimit", new RtdQuoteCalculatedColumn(RtdQuoteCalculatedColumn.CalculatedColumn.eShortLimit)));
            // The date and time columns for updates both read UpdateDateTime; one keeps the date
            // part and the other the time part.
            quote.AddColumn(new RtdServerMethodColumn("Update Date", new RtdQuoteCalculatedColumn(RtdQuoteCalculatedColumn.CalculatedColumn.eUpdateDate)));
            quote.AddColumn(new RtdServerMethodColumn("Update Time", new RtdQuoteCalculatedColumn(RtdQuoteCalculatedColumn.CalculatedColumn.eUpdateTime)));
            quote.AddColumn(new RtdServerMethodColumn("Unadjusted Last Price", new ZalteRenColumn("PricingQuoteExGet", "UnadjustedLastPrice")));
            quote.AddColumn(new RtdServerMethodColumn("Value", new ZalteRenColumn("PricingQuoteExGet", "TotalValue")));
            quote.AddColumn(new RtdServerMethodColumn("Volume", new ZalteRenColumn("PricingQuoteExGet", "TotalVolume")));
            quote.AddColumn(new RtdServerMethodColumn("VWAP", new ZalteRenColumn("PricingQuoteExGet", "MarketVWAP")));
            quote.AddColumn(new RtdServerMethodColumn("Exchange", new ZalteRenColumn("PricingQuoteExGet", "Exchange")));
            quote.AddColumn(new RtdServerMethodColumn("MatchPrice", new ZalteRenColumn("PricingQuoteExGet", "MatchPrice")));
            quote.AddColumn(new RtdServerMethodColumn("SurplusVolume", new ZalteRenColumn("PricingQuoteExGet", "SurplusVolume")));
            // Trade Date and Trade Time, at indexes 40 and 41, split TradeDateTime the same way.
            quote.AddColumn(new RtdServerMethodColumn("Trade Date", new RtdQuoteCalculatedColumn(RtdQuoteCalculatedColumn.CalculatedColumn.eTradeDate)));
            quote.AddColumn(new RtdServerMethodColumn("Trade Time", new RtdQuoteCalculatedColumn(RtdQuoteCalculatedColumn.CalculatedColumn.eTradeTime)));
            quote.AddColumn(new RtdServerMethodColumn("MatchVolume", new ZalteRenColumn("PricingQuoteExGet", "MatchVolume")));
            quote.AddColumn(new RtdServerMethodColumn("StatusNotes", new ZalteRenColumn("PricingQuoteExGet", "SecurityStatusNotes")));
            quote.AddColumn(new RtdServerMethodColumn("DataSource", new ZalteRenColumn("PricingQuoteExGet", "DataSource")));
            quote.AddColumn(new RtdServerMethodColumn("Board", new ZalteRenColumn("PricingQuoteExGet", "Board")));
            quote.AddColumn(new RtdServerMethodColumn("TotVWAP", new ZalteRenColumn("PricingQuoteExGet", "TotalVWAP")));
            quote.AddColumn(new RtdServerMethodColumn("MarketValue", new ZalteRenColumn("PricingQuoteExGet", "MarketValue")));
            quote.AddColumn(new RtdServerMethodColumn("MarketVolume", new ZalteRenColumn("PricingQuoteExGet", "MarketVolume")));
            quote.AddColumn(new RtdServerMethodColumn("ErrorNo", new ZalteRenColumn("PricingQuoteExGet", "ErrorNumber")));
            // Quote ends with 51 columns (indexes 0–50). Of these, 37 read PricingQuoteExGet, 11
            // read PricingQuoteExtraGet, and 3 (indexes 0, 4 and 30) use no API call.
            quote.AddColumn(new RtdServerMethodColumn("Number Of Trades", new ZalteRenColumn("PricingQuoteExGet", "TradeCount")));

            // Now store and index the methods

            mMethods.Add(quote.Name, quote);

            // The map holds exactly these two methods; any other name makes FindMethod return
            // null.
            mMethods.Add(watchlist.Name, watchlist);
        }

    }
}
