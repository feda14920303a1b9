using System;

namespace Lantavex.Base
{
    public static class DateTimeExtensions
    {
        /// <summary>
        /// Time of day is dropped, and Kind becomes Unspecified.
        /// </summary>
        public static DateTime StartOfMonth(this DateTime dt)
        {
            return new DateTime(dt.Year, dt.Month, 1);
        }

        /// <summary>
        /// This is the first of the next month minus one day, so February of a leap year gives the
        /// 29th.
        /// </summary>
        public static DateTime LastDayOfMonth(this DateTime dt)
        {
            return dt.StartOfMonth().AddMonths(1).AddDays(-1);
        }

        public static DateTime EndOfMonth(this DateTime dt)
        {
            // The result is midnight of the last day, not the end of that day.
            return dt.LastDayOfMonth();
        }

        public static DateTime FirstDayOfYear(this DateTime dt)
        {
            return new DateTime(dt.Year, 1, 1);
        }

        public static DateTime LastDayOfYear(this DateTime dt)
        {
            return new DateTime(dt.Year, 12, 31);
        }
    }
}
