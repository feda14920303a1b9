using CSBeHereEFModel;
using CSBeHereWEB.Models.Attendance;
using MilaLio.Data;
using System;
using System.Collections.Generic;
using System.Linq;

namespace CSBeHereWEB.Extensions
{
    /// <summary>
    /// Presences laid out by days for the pages' timelines: either the days of one person, or one
    /// day of many people (one Day per person).
    /// </summary>
    public class PresenceVisualizer
    {
        public class Day
        {
            public DateTime Date { get; set; }

            public person Person { get; set; }

            public personstate PersonState { get; set; }

            /// <summary>
            /// The day's balance text (PresenceGridUtils.ComputeBalances), or null.
            /// </summary>
            public string Balance { get; set; }

            public bool IsToday => Date == DateTime.Today;

            public bool IsWeekend => Date.DayOfWeek == DayOfWeek.Saturday || Date.DayOfWeek == DayOfWeek.Sunday;

            public List<VisualPresence> BlockPresences { get; } = new List<VisualPresence>();

            public List<VisualPresence> RegularPresences { get; } = new List<VisualPresence>();
        }

        public List<Day> Days { get; } = new List<Day>();

        /// <summary>
        /// The activities of the shown presences, in their order (null for a presence without one).
        /// </summary>
        public List<activity> ShowedActivities { get; } = new List<activity>();

        /// <summary>
        /// The days visibleFrom..visibleTo of a person's presences, computed (PresenceComputer) over
        /// rangeFrom..rangeToExcl: each regular presence carries the identifier that
        /// PresenceIdentifier.AssignPresence finds it again by.
        /// </summary>
        public PresenceVisualizer(List<PersonPresence> presences, List<PersonAndPersence> holidays, List<string> balance, DateTime visibleFrom, DateTime visibleTo,
            DateTime rangeFrom, DateTime rangeToExcl, int personId, bool withIdentifiers = true)
        {
            var blocks = holidays?.Where(h => h.Person.personid == personId).SelectMany(h => h.Presence).ToList() ?? new List<PersonPresence>();
            for (var date = visibleFrom.Date; date <= visibleTo.Date; date = date.AddDays(1))
            {
                var index = (date - rangeFrom.Date).Days;
                var day = new Day { Date = date, Balance = balance != null && index >= 0 && index < balance.Count ? balance[index] : null };
                for (int i = 0; i < (presences?.Count ?? 0); i++)
                    Add(day.RegularPresences, presences[i], date, withIdentifiers ? PresenceIdentifier.ToBase64Identifier(presences[i], i, rangeFrom, rangeToExcl) : null);
                foreach (var block in blocks)
                    Add(day.BlockPresences, block, date, null);
                Days.Add(day);
            }
        }

        /// <summary>
        /// One day of the given people, in their order.
        /// </summary>
        public PresenceVisualizer(DateTime day, IQueryable<personstate> people, IEnumerable<KeyValuePair<int, List<PersonPresence>>> presences, List<PersonAndPersence> holidays)
        {
            var byPerson = presences.ToDictionary(p => p.Key, p => p.Value);
            foreach (var state in people.OrderBy(p => p.lastname).ThenBy(p => p.firstname).ToList())
            {
                var row = new Day { Date = day.Date, Person = state.person, PersonState = state };
                if (byPerson.TryGetValue(state.personid, out var list) && list != null)
                    foreach (var presence in list)
                        Add(row.RegularPresences, presence, day.Date, null);
                foreach (var block in holidays.Where(h => h.Person.personid == state.personid).SelectMany(h => h.Presence))
                    Add(row.BlockPresences, block, day.Date, null);
                Days.Add(row);
            }
        }

        /// <summary>
        /// The presence's part within the day, if it has one.
        /// </summary>
        private void Add(List<VisualPresence> list, PersonPresence presence, DateTime date, string identifier)
        {
            var end = date.AddDays(1);
            if (presence.Interval.From >= end || presence.Interval.To < date || (presence.Interval.To == date && presence.Interval.From < date))
                return;
            DateTime Clip(DateTime t) => t < date ? date : t > end ? end : t;
            list.Add(new VisualPresence(presence, Clip(presence.Interval.From), Clip(presence.Interval.To),
                Clip(presence.RoundedInterval.From), Clip(presence.RoundedInterval.To), identifier));
            ShowedActivities.Add(presence.Activity);
        }

        /// <summary>
        /// A presence shown on several days once: the part of its first day stands for it.
        /// </summary>
        public static IEnumerable<VisualPresence> MergeMultipleDaysPresences(IEnumerable<VisualPresence> block, IEnumerable<VisualPresence> regular)
        {
            return block.Concat(regular ?? Enumerable.Empty<VisualPresence>()).GroupBy(v => v.Presence).Select(g => g.First());
        }
    }
}
