/*
 * Produces Excel quote columns that are derived from an API result rather than copied straight
 * from it. Each instance holds one CalculatedColumn kind. GetApiMethod names the API call whose
 * result the column reads, and GetColumnData pulls one field out of that result's row-by-field
 * table as a fresh per-row array. It then rewrites that array: it splits date-times into date or
 * time, turns report codes into letter flags, or replaces missing dates with a placeholder. Kinds
 * with no API method get no data and fall back to GetColumnDefault.
 */
using System;
using System.Linq;

namespace TelnoTo
{
    /// <summary>
    /// Implementation of IColumnProvider that get a calculated column for a PricingQuoteExGet method call
    /// </summary>
    class RtdQuoteCalculatedColumn : IColumnProvider
    {
        /// <summary>
        /// The numeric values follow declaration order; the switch statements below select
        /// behaviour by these members.
        /// </summary>
        public enum CalculatedColumn
        {
            eTradeDate = 0,
            eTradeTime = 1,
            eUpdateDate = 2,
            eUpdateTime = 3,
            eAskFlag = 4,
            eBidFlag = 5,
            eReportFlag = 6,
            eExDate = 7,
            eShortLimit = 8
        }

        /// <summary>
        /// Placeholder shown in date cells whose source value is not a DateTime, including null.
        /// </summary>
        const string InvalidDateString = "00/00/0000";
        CalculatedColumn mColumn;

        public RtdQuoteCalculatedColumn(CalculatedColumn column)
        {
            mColumn = column;
        }

        #region IColumnProvider Members

        /// <summary>
        /// The returned name decides which API result set is passed to GetColumnData; null means
        /// the column reads no API data at all.
        /// </summary>
        public string GetApiMethod()
        {
            if ((mColumn == CalculatedColumn.eTradeDate)
                || (mColumn == CalculatedColumn.eTradeTime)
                || (mColumn == CalculatedColumn.eUpdateDate)
                || (mColumn == CalculatedColumn.eUpdateTime)
                || (mColumn == CalculatedColumn.eReportFlag))
            {
                return "PricingQuoteExGet";
            }
            else if (mColumn == CalculatedColumn.eExDate)
            {
                return "PricingQuoteExtraGet";
            }
            // Ask flag, bid flag and short limit reach this point.
            return null;
        }

        public object[] GetColumnData(ZalteRenData data)
        {
            switch (mColumn)
            {
                case CalculatedColumn.eTradeDate:
                    return GetDateOrTime(data, "TradeDateTime", DateTimePart.eDatePart);
                case CalculatedColumn.eTradeTime:
                    return GetDateOrTime(data, "TradeDateTime", DateTimePart.eTimePart);
                case CalculatedColumn.eUpdateDate:
                    return GetDateOrTime(data, "UpdateDateTime", DateTimePart.eDatePart);
                case CalculatedColumn.eUpdateTime:
                    return GetDateOrTime(data, "UpdateDateTime", DateTimePart.eTimePart);
                case CalculatedColumn.eReportFlag:
                    return GetReportFlag(data);
                case CalculatedColumn.eExDate:
                    return GetExDate(data);
                // eBidFlag also lands here.
                default:                                // Including eShortLimit and eAskFlag
                    return null;    // Should never get here as GetApiMethod() returns null for these columns.
            }
        }

        /// <summary>
        /// Of all kinds, only eShortLimit has a non-null fallback; it is 0, boxed as an int.
        /// </summary>
        public object GetColumnDefault()
        {
            if (mColumn == CalculatedColumn.eShortLimit)
            {
                return 0;
            }
            return null;
        }

        #endregion

        #region Private methods

        enum DateTimePart
        {
            eDatePart,
            eTimePart
        }

        /// <summary>
        /// Overwrites elements of the copy returned by GetFieldData, so the source table is left
        /// unchanged. A value at 14:30 on some day becomes that day at midnight in date mode and
        /// TimeSpan 14:30:00 in time mode. A non-DateTime value becomes the placeholder in date
        /// mode but is left as it is in time mode.
        /// </summary>
        private object[] GetDateOrTime(ZalteRenData data, string field, DateTimePart dateTimePart)
        {
            object[] dateOrTime = GetFieldData(data, field);
            if (dateOrTime != null)
            {
                for (int i = 0; i < dateOrTime.Length; i++)
                {
                    object datetime = dateOrTime[i];
                    if (datetime is DateTime)
                    {
                        DateTime date = (DateTime) datetime;
                        if (dateTimePart == DateTimePart.eDatePart)
                        {
                            dateOrTime[i] = date.Date;
                        }
                        else
                        {
                            dateOrTime[i] = date.TimeOfDay;
                        }
                    }
                    else if (dateTimePart == DateTimePart.eDatePart)
                    {
                        dateOrTime[i] = InvalidDateString;
                    }
                }
            }
            return dateOrTime;
        }

        /// <summary>
        /// Converts the _code_ values to a string consisting of 'R', 'A' and 'Z' as follows:
        /// &_code_ = 8 -> 'R'
        /// &_code_ = 16 -> 'A'
        /// &_code_ = 128 -> 'Z'
        /// </summary>
        /// <param name="data"></param>
        /// <returns></returns>
        private object[] GetReportFlag(ZalteRenData data)
        {
            // Convert the value in CompanyReportCode from a number to a string of reports.
            object[] reports = GetFieldData(data, "CompanyReportCode");
            if (reports != null)
            {
                for (int i = 0; i < reports.Length; i++)
                {
                    if (reports[i] != null)
                    {
                        int code;
                        // Non-null values are cast to string before parsing; each one that parses
                        // is passed to GetReportCode, and each one that does not becomes null.
                        if (Int32.TryParse((string)reports[i], out code))
                        {
                            reports[i] = GetReportCode(code);
                        }
                        else
                        {
                            reports[i] = null;
                        }
                    }
                }
            }

            return reports;
        }

        /// <summary>
        /// Converts the _code_ values to a string consisting of 'R', 'A' and 'Z' as follows:
        /// &_code_ = 8 -> 'R'
        /// &_code_ = 16 -> 'A'
        /// &_code_ = 128 -> 'Z'
        /// </summary>
        /// <param name="val"></param>
        /// <returns></returns>
        private string GetReportCode(int val)
        {
            // Bits are tested in the fixed order R, A, Z and every other bit is ignored: 24 (8+16)
            // gives "RA", 136 (128+8) gives "RZ", and 0 or 1 gives the empty string.
            string report = "";
            if ((val & 0x08) != 0)
            {
                report = "R";
            }
            if ((val & 0x10) != 0)
            {
                report += "A";
            }
            if ((val & 0x80) != 0)
            {
                report += "Z";
            }
            return report;
        }

        private object[] GetExDate(ZalteRenData data)
        {
            // Replace the value returned in the API call with 00/00/0000 if the
            // date is not defined.
            object[] exdates = GetFieldData(data, "ExerciseDate");
            if (exdates != null)
            {
                for (int i = 0; i < exdates.Length; i++)
                {
                    // Null and every non-DateTime value, such as a string, are replaced, so the
                    // cell always shows either a DateTime or the placeholder.
                    if (!(exdates[i] is DateTime))
                    {
                        exdates[i] = InvalidDateString;
                    }
                }
            }

            return exdates;
        }

        /// <summary>
        /// Copies column fieldIndex out of mData, which is indexed [row, field], using mFields to
        /// map the field name to its column. The result is null when there is no table, when the
        /// table has zero rows, or when the field is absent from the result.
        /// </summary>
        private object[] GetFieldData(ZalteRenData data, string fieldName)
        {
            if (data.mData == null)
            {
                return null;
            }
            int nRows = data.mData.GetLength(0);
            if (nRows <= 0)
            {
                return null;
            }

            int fieldIndex;
            if (data.mFields.TryGetValue(fieldName, out fieldIndex))
            {
                object[] fieldData = new object[nRows];
                for (int i = 0; i < nRows; i++)
                {
                    fieldData[i] = data.mData[i, fieldIndex];
                }

                return fieldData;
            }
            return null;
        }

        #endregion
    }
}
