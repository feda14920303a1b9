/*
 * Pairs a duration with its length in duty days.
 */
using System;
using System.Runtime.Serialization;
using CSBeHereEFModel;

namespace brironex
{
    [Serializable]
    [DataContract]
    public class TimeSpanAndDays
    {
        [DataMember] public TimeSpan timespan;
        [DataMember] public double? days;

        public TimeSpanAndDays(TimeSpan atimespan, personduty pd)
        {
            timespan = atimespan;
            // Example: 12 hours with dayhours 8 gives 1.5 days. A null dayhours gives null days.
            days = atimespan.TotalHours / (double?)pd.dayhours;
        }
    }
}
