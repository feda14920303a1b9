/*
 * Flattens an activityvalues record into a transferable summary: the duty and activity names plus
 * four durations, each paired with a day count.
 */
using System;
using System.Runtime.Serialization;
using MilaLio.Data;

namespace brironex
{
    [Serializable]
    [DataContract]
    public class FundedActivitySum
    {
        [DataMember] public string dutyname;
        [DataMember] public string activityname;
        [DataMember] public TimeSpanAndDays lastdays;
        [DataMember] public TimeSpanAndDays planned;
        [DataMember] public TimeSpanAndDays fundtoday;
        [DataMember] public TimeSpanAndDays futurefund;

        /// <summary>
        /// All four TimeSpanAndDays values divide by the dayhours of the same av.personduty, so
        /// their day counts share one day length and can be compared directly.
        /// </summary>
        public FundedActivitySum(activityvalues av)
        {
            dutyname = av.personduty.name;
            activityname = av.activity.name;
            lastdays = new TimeSpanAndDays(av.lastdays_ts, av.personduty);
            planned = new TimeSpanAndDays(av.planned_ts, av.personduty);
            fundtoday = new TimeSpanAndDays(av.fundtodayearly_ts, av.personduty);
            futurefund = new TimeSpanAndDays(av.futurefundyearly_ts, av.personduty);
        }
    }

}
