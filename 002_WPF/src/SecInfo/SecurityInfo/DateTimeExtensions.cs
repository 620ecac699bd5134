/*
 * Packs a date's year, month and day into one integer, laid out as year*10000 + month*100 + day.
 */
using System;

namespace WPF.SecInfo.SecurityInfo
{
    public static class DateTimeExtensions
    {
        public static int GetDateAsInt(this DateTime dt)
        {
            return dt.Year * 10000 + dt.Month * 100 + dt.Day;
        }
    }
}
