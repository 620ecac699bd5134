/**
   1.This file will determines the range of the replay data.

   2.The range is for slider to moving, to replay the data.

*/


using System;

using System.Windows;
using System.Windows.Controls;

using System.Security;
using System.Runtime.ConstrainedExecution;


using ZALNORO.Client.Core.Cmd.Managed;

using Visifire.Charts;
using Visifire.Gauges;

namespace WPF.PriceExtra.MarketReplay
{
    /// <summary>
    /// Maps scale values from 0 to 100 linearly onto the Start to End window. On 08:00 to 16:00,
    /// the value 50 is 12:00.
    /// </summary>
    public class DateTimeLinearScale : Visifire.Gauges.LinearScale
    {
        // Properties...
        public DateTime Start { get; set; }

        public DateTime End { get; set; }
        
        #region Constructor & Destructor...

        /// <summary>
        /// Defaults the range to 8:00 to 16:00 of today
        /// </summary>
        public DateTimeLinearScale()
        {
            DateTime dtTemp = DateTime.Now;

            // 8:00 AM
            Start = new DateTime(dtTemp.Year, dtTemp.Month, dtTemp.Day,
                                   8, 0, 0);

            // 16:00 PM
            End = new DateTime(dtTemp.Year, dtTemp.Month, dtTemp.Day,
                                   16, 0, 0);

        }

        #endregion


        #region Methods...

        public void Redraw()
        {
            UpdateElementsWithRespectToScale(true);
        }

        public void SetRange(DateTime dtStart, DateTime dtEnd)
        {
            this.Start = dtStart;
            this.End = dtEnd;
        }

        public long GetTicksToTarget(double value)
        {
            // The value is a percentage of the window: 25 on an eight-hour window gives two hours
            // of ticks. Values outside 0 to 100 land before Start or after End.
            return (long)((End - Start).Ticks * (value / 100.0));
        }

        public double GetValueFromTime(int nTime)
        {
            // first, split all the time into its componants
            Int32 nHour= nTime / 10000000;

            // nTime is HHmmssfff. For example, 93015250 splits into 9 h, 30 min, 15 s and 250 ms.
            // The date is taken from Start, and a time outside the window gives a result below 0
            // or above 100.
            Int32 nMin = (nTime / 100000 - nHour * 100);

            Int32 nSec = (nTime / 1000 - nHour * 10000 - nMin * 100);

            Int32 nHourShifted = (nHour * 10000000) + (nMin * 100000) + nSec * 1000;
            Int32 nMilliseconds = (nTime - nHourShifted);

            DateTime dt = new DateTime(this.Start.Year, this.Start.Month, this.Start.Day,
                                        nHour, nMin, nSec, nMilliseconds);
            TimeSpan ts = dt.Subtract(this.Start);

            TimeSpan tsDiff = this.End.Subtract(this.Start);


            return ((double)ts.Ticks / (double)tsDiff.Ticks * 100.0);
        }

        public long GetTimeAsLong(double value)
        {
            TimeSpan ts = new TimeSpan(GetTicksToTarget(value));

            // now turn that back into a ZALNORO time value
            DateTime dtCur = Start.Add(ts);
            // String format that time value
            return Convert.ToInt32(dtCur.ToString("HHmmssfff"));

        }


        /// <summary>
        /// This method is override.
        /// </summary>
        /// <param name="value"></param>
        /// <returns></returns>
        public override string GetFormattedString(double value)
        {
            TimeSpan ts = new TimeSpan(GetTicksToTarget(value));

            // now turn that back into a ZALNORO time value
            DateTime dtCur = Start.Add(ts);

            return dtCur.ToString("HH:mm:ss");
        }

        #endregion
    }
}
