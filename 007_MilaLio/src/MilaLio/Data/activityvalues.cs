/*
 * Groups a person duty and an activity with time totals, and derives the remaining yearly time
 * from two of them.
 */
using System;
using CSBeHereEFModel;

namespace MilaLio.Data
{
    public class activityvalues
    {
        public required personduty personduty { get; set; }
        public required activity activity { get; set; }
        public TimeSpan lastdays_ts { get; set; }
        public TimeSpan planned_ts { get; set; }
        public TimeSpan fundtodayearly_ts { get; set; }
        /// <summary>
        /// Example: a yearly fund of 40 hours with 30 hours planned leaves 10 hours.
        /// </summary>
        public TimeSpan futurefundyearly_ts => fundtodayearly_ts - planned_ts;
    }
}
