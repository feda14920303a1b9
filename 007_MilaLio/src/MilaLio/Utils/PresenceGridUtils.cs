using CSBeHereEFModel;
using Csbehere.Utils;
using MilaLio.Data;
using MilaLio.Utils.Converters;
using System;
using System.Collections.Generic;
using System.Linq;

namespace MilaLio.Utils
{
    public static class PresenceGridUtils
    {
        /// <summary>
        /// The block presences (vacations, holidays) of each person that has any, as grid rows.
        /// </summary>
        public static List<PersonAndPersence> FindHolidayPresence(this PresenceComputer pc)
        {
            return pc.blockpresenceslook.Select(g => new PersonAndPersence
            {
                Person = g.Key,
                Presence = g.Select(b => new PersonPresence(b.vac)
                {
                    Activity = b.act,
                    Interval = new Interval(b.bp.datetimefrom, b.bp.datetimeto),
                    RoundedInterval = new Interval(b.bp.datetimefrom, b.bp.datetimeto)
                }).ToList()
            }).ToList();
        }

        /// <summary>
        /// For each computed person one text per day of the range: the day's counted time less the
        /// hours of the shifts starting that day, empty for a day with neither.
        /// </summary>
        public static Dictionary<int, List<string>> ComputeBalances(this PresenceComputer pc)
        {
            var presence = PresenceUtils.computecombinedpresence(pc).ToLookup(c => c.personid);
            return pc.persons.Keys.ToDictionary(personid => personid, personid => Enumerable.Range(0, pc.daycount).Select(i =>
            {
                var day = pc.startdate.AddDays(i);
                var shifts = pc.personshifts[personid].Where(s => s.mindatetimefrom >= day && s.mindatetimefrom < day.AddDays(1)).ToList();
                var counted = presence[personid].SelectMany(c => c.presence)
                    .Where(p => (p.activity?.presencemode ?? PresenceMode.PresenceMode).ToBeIncluded())
                    .Aggregate(TimeSpan.Zero, (sum, p) => sum + p.getlength(day, day.AddDays(1)));
                if (!shifts.Any() && counted == TimeSpan.Zero)
                    return "";
                return TimeSpanHMSConverterLib.ToString(counted - TimeSpan.FromHours((double)shifts.Sum(s => s.hours)));
            }).ToList());
        }
    }
}
