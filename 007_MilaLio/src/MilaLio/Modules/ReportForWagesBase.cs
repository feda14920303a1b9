/*
 * Builds monthly wage-support report data for the month that starts at DisplayDate. PrepareSums
 * computes presence for the chosen people, fills in meal tickets, totals time per activity for
 * each person and pads every person with the activities that pass IsAlways. Reportdata takes the
 * PresenceComputer and sums returned by PrepareSums, adds shift counts and hours, sorts the people
 * and turns each into one text line. GenerateReport then binds those lines to a ReportViewer. All
 * three steps read the same DisplayDate, so it should not change between them.
 */
using Csbehere.Properties;
using System.Runtime.CompilerServices;
using CSBeHereEFModel;
using System.Linq;
using System;
using System.Collections.Generic;
using Z.EntityFramework.Plus;
using Microsoft.Reporting.WinForms;

namespace MilaLio.Modules
{
    public abstract class ReportForWagesBase
    {
        /// <summary>
        /// Derived classes supply change notification, and DisplayDate passes its name explicitly.
        /// </summary>
        protected abstract void RaisePropertyChanged([CallerMemberName] string name = null);

        #region configuration parameters
        public string TabTitle => Labels.PodkladyKeMzdam;
        private DateTime _displaydate;
        /// <summary>
        /// from
        /// </summary>
        public DateTime DisplayDate
        {
            get => _displaydate;
            set
            {
                // Only midnight on the first day of a month is accepted, so the 15th, or the 1st
                // at 08:00, throws.
                if (new DateTime(value.Year, value.Month, 1) != value)
                    throw new InvalidOperationException("First day of month expected");
                // Notification is raised only on a real change, so setting the same month twice
                // stays silent.
                if (_displaydate != value)
                {
                    _displaydate = value;
                    RaisePropertyChanged(nameof(DisplayDate));
                }
            }
        }
        public int PersonGroupingIndex { get; set; } = 0;
        #endregion configuration parameters

        /// <summary>
        /// Returns the PresenceComputer as well, because Reportdata reads its personshifts, plus
        /// the exclusive end of the period.
        /// </summary>
        protected (List<Sum>, PresenceComputer, DateTime) PrepareSums(int[] checkedPeopleId)
        {
            // The period is half-open, from DisplayDate up to but not including the same day one
            // month later.
            var daytodate = DisplayDate.AddMonths(1);
            var ctx = new CsbehereDbContext();

            // Future from Z.EntityFramework.Plus defers this query so it can be batched with other
            // pending futures, and it runs when first enumerated below.
            var clientActivityFuture = ctx.activities.Future();

            var pc = new PresenceComputer(ctx, DisplayDate, daytodate, checkedPeopleId, true);
            var combinedpresence = Utils.PresenceUtils.computeenrichedcombinedpresence(pc).ToList();
            // Meal tickets are filled into each item's presence records in place, and the Sum
            // constructor call below reads mealtickets.Value from them.
            foreach (var item in combinedpresence)
                Csbehere.Utils.mealticketcomputations.fillmealtickes(item.presence, item.mealticketsafterhours);
            // People whose reporting type is ReportingWithoutCount are dropped. For the rest,
            // presence is grouped by activity and the lengths from getlength(DisplayDate) are
            // added as ticks.
            var sums =
                combinedpresence
                .Where(s => s.reportingtype != ReportingType.ReportingWithoutCount)
                .Select(s =>
                new
                {
                    s,
                    activitysums = s.presence
                    .GroupBy(p => p.activity)
                    .Select(ga => new activityandtime()
                    {
                        activity = ga.Key,
                        presences = ga.ToList(),
                        ts = TimeSpan.FromTicks(ga.Sum(i2 => i2.getlength(DisplayDate).Ticks))
                    })
                })
                .Select(a => new Sum(a.s.persondutyid, a.s.person, a.s.reportingtype, a.s.dayhours, a.s.hourlywage, a.s.fixedwage,
                    a.activitysums.ToList(),
                    a.s.GetUnauthorized(),
                    a.s.presence.Sum(p => p.mealtickets.Value))
                ).ToList();
            // The deferred activities query executes here, and only activities whose presencemode
            // passes IsAlways are kept.
            var clientActivities = clientActivityFuture
                .Where(a => a.presencemode.IsAlways())
                .ToList();
            // Each person gets a zero-time entry for every kept activity they lack. With kept
            // activities A and B and a person who only has A, B is added with TimeSpan.Zero and no
            // presences.
            foreach (var s in sums)
                s.Activitysums.AddRange(clientActivities
                    .Where(ra => !s.Activitysums.Any(acts => acts.activity == ra))
                    .Select(ra => new activityandtime()
                    {
                        activity = ra,
                        presences = new(),
                        ts = TimeSpan.Zero
                    })
                );
            return (sums, pc, daytodate);
        }

        protected List<reportitem> Reportdata(PresenceComputer pc, List<Sum> sums)
        {
            // Shifts from all people are flattened and keyed by persondutyid into a count and a
            // total of hours.
            var shifts = pc.personshifts
                .SelectMany(p => p)
                .GroupBy(ps => ps.persondutyid)
                .ToDictionary(g => g.Key, g => new
                {
                    cnt = g.Count(),
                    sum = (double)g.Sum(s => s.hours)
                });

            // Rows are ordered by reporting type, then last name, then first name. The description
            // depends on the reporting type: the day-based form needs Dayhours, the
            // substituting-wage form needs Hourlywage and the fixed form needs Fixedwage. When the
            // needed value is null, or the type is none of these, the hours form with the shift
            // hour total is used.
            return
                sums
                .Select(s =>
                {
                    // A missing persondutyid, or one with no shifts, gets a zero count and a sum
                    // of 0.0.
                    return new
                    {
                        s,
                        sh = s.Persondutyid == null || !shifts.ContainsKey(s.Persondutyid.Value) ? new { cnt = 0, sum = 0.0 } : shifts[s.Persondutyid.Value]
                    };
                })
                .OrderBy(a => a.s.Reportingtype)
                .ThenBy(a => a.s.Person.lastname)
                .ThenBy(a => a.s.Person.firstname)

                .Select(a => new reportitem()
                {
                    personname = a.s.Person.lastname + " " + a.s.Person.firstname,
                    activityname = (
                        a.s.Reportingtype == ReportingType.ReportingWithCountInDays && a.s.Dayhours.HasValue ? activityandtime.GetDescriptionFor_Days(a.s.Activitysums, (double)a.s.Dayhours.Value, a.sh.cnt, a.s.Mealtickets) :
                        a.s.Reportingtype == ReportingType.ReportingWithCountInSubstitutingWage && a.s.Hourlywage.HasValue ? activityandtime.GetDescriptionFor_WageByHours(a.s.Activitysums, (double)a.s.Hourlywage.Value, a.s.Mealtickets) :
                        a.s.Reportingtype == ReportingType.ReportingWithFixedWage && a.s.Fixedwage.HasValue ? activityandtime.GetDescriptionFor_FixedWage((double)a.s.Fixedwage.Value, a.s.Mealtickets) :
                        activityandtime.GetDescriptionFor_Hours(a.s.Activitysums, a.sh.sum, a.s.Mealtickets)
                    )
                }
                ).ToList();
        }
        /// <summary>
        /// "DataSet1", "Obdobi" and "PodkladyKeMzdam" must match the names declared in the report
        /// definition, and clearing first keeps old data sources from staying bound.
        /// </summary>
        protected void GenerateReport(ReportViewer rv, List<reportitem> reportdata)
        {
            rv.LocalReport.DataSources.Clear();
            rv.LocalReport.DataSources.Add(new ReportDataSource("DataSet1", reportdata));
            rv.LocalReport.SetParameters(new[] {
                    new ReportParameter("Obdobi",string.Format(Labels.Obdobi_0, DisplayDate)),
                    new ReportParameter("PodkladyKeMzdam",Labels.PodkladyKeMzdam)
            });
            rv.RefreshReport();
        }
    }
}
