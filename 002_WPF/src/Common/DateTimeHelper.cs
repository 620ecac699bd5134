/*
 * Supplies fixed lower and upper date bounds, built new on each call. The upper bound stops at
 * whole minutes, short of DateTime.MaxValue.
 */
using System;

namespace WPF.Common
{
    public static class DateTimeHelper
    {
        public static DateTime MinValue()
        {
            return new DateTime(1900, 01, 01, 00, 00, 00);
        }

        public static DateTime MaxValue()
        {
            return new DateTime(9999, 12, 31, 23, 59, 00);
        }
    }
}
