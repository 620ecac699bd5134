/*
 * Defines the five selectable periods, each with a label, a date format, a series type, a span in
 * months and an interval. Instances come only from the static Periods array, because the
 * constructor is private. GetStartDate turns an end date into a start date for a request, and
 * ToString(DateTime) builds a label for one period ending on a given date.
 */
using System;

namespace WPF.SecInfo.SecurityInfo
{
    public class TimePeriod
    {
        private TimePeriod(String comboBoxString, String valueFormatString, TimeSeriesType tsType, int numMonths, int interval)
        {
            ComboBoxString = comboBoxString;
            TimeSeriesType = tsType;
            // The span in months; 0 means all available data.
            m_numMonths = numMonths;
            ValueFormatString = valueFormatString;
            Interval = interval;
        }

        public int Interval { get; set; }
        public String ValueFormatString { get; set; }
        public String ComboBoxString { get; set; }
        public TimeSeriesType TimeSeriesType { get; set; }

        private int m_numMonths;
        /// <summary>
        /// Spans of 3, 12, 36, 120 and 0 months for days, weeks, months, quarters and years.
        /// </summary>
        static private TimePeriod[] s_timePeriods = new TimePeriod[]
        {
            new TimePeriod("the days for the past 3 months",  "dd/MM/yyyy", TimeSeriesType.Days,      3,   7),
            new TimePeriod("the weeks for the past year",     "dd/MM/yyyy", TimeSeriesType.Weeks,    12,   4),
            new TimePeriod("the months for the past 3 years", "MM/yyyy",    TimeSeriesType.Months,   36,   3),
            new TimePeriod("the quarters for the past 10 years","MM/yyyy",   TimeSeriesType.Quarters, 120,   4),
            new TimePeriod("the years for all available data","yyyy",       TimeSeriesType.Years,     0,   4),
        };

        static public TimePeriod[] Periods
        {
            get
            {
                return s_timePeriods;
            }
        }

        /// <summary>
        /// Moves the end date back by the span, e.g. 12 months for the weekly period, where
        /// AddMonths clamps the day to the end of a shorter month. A span of 0 gives the fixed
        /// early date below.
        /// </summary>
        public DateTime GetStartDate(DateTime endDate)
        {
            if (m_numMonths > 0)
            {
                return endDate.AddMonths(-m_numMonths);
            }
            return new DateTime(1902, 1, 1);
        }

    /// <summary>
    /// An overload, not an override of object.ToString; it pairs a word for the series type with
    /// the end date in this period's format, and returns an empty string for any other type.
    /// </summary>
    public String ToString(DateTime periodEnd)
        {
            switch (TimeSeriesType)
            {
                case TimeSeriesType.Days:
                    return "day of " + periodEnd.ToString(ValueFormatString);
                case TimeSeriesType.Weeks:
                    return "week ending " + periodEnd.ToString(ValueFormatString);
                case TimeSeriesType.Months:
                    return "month of " + periodEnd.ToString(ValueFormatString);
                case TimeSeriesType.Quarters:
                    return "quarter ending " + periodEnd.ToString(ValueFormatString);
                case TimeSeriesType.Years:
                    return "year " + periodEnd.ToString(ValueFormatString);
                default:
                    return "";
            }
        }
    }
}
