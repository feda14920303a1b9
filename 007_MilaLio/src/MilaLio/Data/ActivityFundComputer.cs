/*
 * Computes, for each person duty and activity, the time spent before a reference date, the time
 * planned from it, and the fund balance at that date. The constructor builds a deferred query that
 * joins fund reference rows for the reference date with duty activities, filtered by optional
 * person and activity ids. Compute enumerates that query and combines each row with presence
 * statistics over three kinds of date range, so the constructor's fields must be set first.
 */
using Lantavex.Base;
using CSBeHereEFModel;
using System;
using System.Collections.Generic;
using System.Linq;
using Z.EntityFramework.Plus;

namespace MilaLio.Data
{
    public class ActivityFundComputer
    {
        CsbehereDbContext _dbctx;

        int[] personids;

        DateTime startdate;

        DateTime enddate;

        DateTime referencedate;

        Z.EntityFramework.Plus.QueryFutureEnumerable<actrefvalue> actrefvaluesfut;

        private class actrefvalue
        {
            public required persondutyactivity pda { get; set; }

            public required int personid { get; set; }

            public required int activityid { get; set; }

            public required DateTime refdate { get; set; }

            public required decimal refhours { get; set; }
        }

        public ActivityFundComputer(CsbehereDbContext adbctx, DateTime astartdate, DateTime aenddate, DateTime areferencedate, int[] apersonids, int[] activityids = null)
        {

            _dbctx = adbctx;
            startdate = astartdate;
            enddate = aenddate;
            referencedate = areferencedate;
            personids = apersonids;

            // Each reference row is matched to its duty activity on the (persondutyid, activityid)
            // pair, and the person id is taken through the duty so the person filter below can use
            // it.
            var q = _dbctx.persondutyactivityfundreferences(referencedate).Join
            (
                _dbctx.persondutyactivities, 
                pafd => new { pafd.persondutyid, pafd.activityid }, 
                pda => new { pda.persondutyid, pda.activityid }, 
                (pafd, pda) => new actrefvalue
                {
                    pda = pda,
                    personid = pda.personduty.personid,
                    refdate = pafd.refdate!.Value,
                    refhours = pafd.refhours!.Value,
                    activityid = pafd.activityid
                }
            );
            
            if (personids != null)
                q = q.Where(arv => personids.Contains(arv.personid));

            if (activityids != null)
                q = q.Where(arv => activityids.Contains(arv.activityid));

            // Future defers execution, so the query runs only when Compute first enumerates it.
            actrefvaluesfut = q.Future();
        }


        public IEnumerable<activityvalues> Compute()
        {

            // Builds one statistics set per distinct reference date, running from that date to the
            // day before the reference date, for only the persons whose rows carry it, keyed by
            // person duty id.
            var statsfromdates = actrefvaluesfut.GroupBy(a => a.refdate).ToDictionary(d => d.Key, d => MilaLio.Utils.PresenceUtils.computepersonstats(_dbctx, d.Key, referencedate.AddDays(-1), d.Select(i => i.personid).ToArray(), false).ToDefaultingDictionary(ps => ps.personduty.persondutyid, ps => ps, null));

            // The two ranges meet without overlap: start up to the day before the reference date,
            // then the reference date through the end date.
            var year_totoday = MilaLio.Utils.PresenceUtils.computepersonstats(_dbctx, startdate, referencedate.AddDays(-1), personids!, false).ToDefaultingDictionary(ps => ps.personduty.persondutyid, ps => ps, null);

            var year_fromtoday = MilaLio.Utils.PresenceUtils.computepersonstats(_dbctx, referencedate, enddate, personids!, false).ToDefaultingDictionary(ps => ps.personduty.persondutyid, ps => ps, null);

            // The fund is the reference hours plus nextyearfund hours for each calendar-year step
            // between the two dates (none when nextyearfund is null), minus activity time since
            // the reference row's date; e.g. 40 h, two years apart, 20 h per year and 30 h used
            // gives 40 + 40 − 30 = 50 h. A null statistics entry or sum falls back to zero.
            return actrefvaluesfut.Select(arv => new activityvalues
            {
                personduty = arv.pda.personduty,
                activity = arv.pda.activity,
                lastdays_ts = year_totoday[arv.pda.persondutyid.NotNullFK()]?.activitysums?[arv.pda.activityid.NotNullFK()] ?? TimeSpan.Zero,
                planned_ts = year_fromtoday[arv.pda.persondutyid.NotNullFK()]?.activitysums?[arv.pda.activityid.NotNullFK()] ?? TimeSpan.Zero,
                fundtodayearly_ts = TimeSpan.FromHours((double)arv.refhours) + TimeSpan.FromHours((double)((referencedate.Year - arv.refdate.Year) * arv.pda.nextyearfund).GetValueOrDefault()) - (statsfromdates[arv.refdate][arv.pda.persondutyid.NotNullFK()]?.activitysums?[arv.pda.activityid.NotNullFK()] ?? TimeSpan.Zero) 
            });
        }

    }
}
