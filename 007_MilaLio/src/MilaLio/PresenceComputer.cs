/*
 * Loads a person's authentications, block presences, shifts, holidays and rounding rules for a
 * date range, and turns the raw authentications into rounded presences with their uncounted parts
 * and generated pauses. All database queries are registered as Z.EntityFramework.Plus futures and
 * run in one batch when the first is materialized. Each person's authentications then pass through
 * a fixed pipeline: first transformers, concatenation, duty and schedule transformers, rounding,
 * range clipping, fixed-schedule splitting and pause generation. GetNotAuthPersons reads the
 * finished instance afterwards.
 */
using System;
using System.Collections.Generic;
using System.Linq;
using CSBeHereEFModel;
using System.Data.Entity;
using System.Windows.Documents;
using System.Windows.Controls;
using Csbehere.Utils;
using MilaLio.Utils;
using MilaLio.Data;
using Z.EntityFramework.Plus;
using Lantavex.Base;


namespace MilaLio
{
    public class PresenceComputer
    {
        /// <summary>
        /// Inclusive start of the evaluated range; authentications, shift and holiday queries all
        /// use it together with enddateplus1.
        /// </summary>
        public readonly DateTime startdate;
        /// <summary>
        /// Exclusive end of the range; the block presence query instead receives the day before it
        /// as its end.
        /// </summary>
        public readonly DateTime enddateplus1;

        /// <summary>
        /// TimeSpan.Days truncates, so day 1 00:00 to day 31 00:00 yields 30, while a range ending
        /// at day 31 12:00 still yields 30.
        /// </summary>
        public int daycount => (enddateplus1 - startdate).Days;

        /// <summary>
        /// Keyed by personid; holds only the ids in personids when a filter is given, otherwise
        /// every person, each with duties and duty transforms already loaded.
        /// </summary>
        public Dictionary<int, person> persons;
        /// <summary>
        /// Null means no filtering; when set it restricts authentications, block presences and
        /// persons, but not shifts, holidays or person shifts.
        /// </summary>
        public readonly int[] personids;

        /// <summary>
        /// One entry per person with authentications; each rounded presence carries its uncounted
        /// pieces (null activity) and generated pauses (rounding activity), sorted by From.
        /// </summary>
        public readonly IEnumerable<(person person, List<(roundedpresence presence, List<simplefromtoactivity> presencexforms)> presences)> presencesandpauses;
        public readonly List<blockpresence_etc> blockpresences;
        public readonly ILookup<person,blockpresence_etc> blockpresenceslook;

        public readonly Dictionary<int, area> areas;
        /// <summary>
        /// Person shift instances grouped by personid; used to cut activities that count only
        /// inside a fixed schedule.
        /// </summary>
        public readonly ILookup<int,computepersonshifts_Result> personshifts;
        

        /// <summary>
        /// Does all work eagerly: every result is materialized before the constructor returns.
        /// </summary>
        public PresenceComputer(CsbehereDbContext dbctx,DateTime startdate,DateTime enddateplus1,int[] personids = null,bool evaluateauthorizations=true)
        {
            this.startdate = startdate;
            this.enddateplus1 = enddateplus1;
            this.personids = personids;

            // The ordering matters: GroupBy below keeps each person's authentications in this
            // order, so the presence builder sees them chronologically, with dbwritetime breaking
            // ties.
            var authq = (from a in dbctx.computeauthentications(startdate, enddateplus1)
                         orderby a.personid, a.requesttime,a.dbwritetime
                         select new
                                { authenticationid = a.authenticationid,
                                  personid = a.personid.Value, requesttime = a.requesttime,
                                  toareaid = a.toareaid,
                                  persondutyid = a.persondutyid,
                                  activityid = a.activityid,
                                  note = a.note,
                                  createdwtcid = a.createdwtcid,
                                  presauthid = (int?)null,
                                  authstate = AuthorizationState.NotEvaluated,
                                  authtype = a.authtype,
                                  authentdeviceid = a.authentdeviceid
                                });

            // Both projections must have identical member names, types and order so the anonymous
            // types match and authq can be reassigned; hence the (int?)null cast above.
            // Authentications without createdwtcid become NotToAuthorize; otherwise presauthid
            // decides Authorized versus NotAuthorized.
            if(evaluateauthorizations)
            {
                authq= from a in dbctx.computeauthenticationsext(startdate, enddateplus1)
                       orderby a.personid, a.requesttime,a.dbwritetime
                       select    new
                                { authenticationid = a.authenticationid,
                                  personid = a.personid.Value, requesttime = a.requesttime,
                                  toareaid = a.toareaid,
                                  persondutyid = a.persondutyid,
                                  activityid = a.activityid,
                                  note = a.note,
                                  createdwtcid = a.createdwtcid,
                                  presauthid = a.presauthid,
                                  authstate = a.createdwtcid != null ? (a.presauthid != null ? AuthorizationState.Authorized : AuthorizationState.NotAuthorized) : AuthorizationState.NotToAuthorize,
                                  authtype=a.authtype,
                                  authentdeviceid = a.authentdeviceid
                                };
            }

            // For a range of days 1 to 30, enddateplus1 is day 31 and this query receives day 30,
            // i.e. an inclusive end.
            var pbq = from bp in dbctx.computeblockpresence(startdate, enddateplus1.AddDays(-1))
                      join vac2 in dbctx.vacations on bp.vacationid equals vac2.vacationid into vac2join
                      from vac in vac2join.DefaultIfEmpty()
                      select new
                      {
                          bp=bp,vac = vac,vacpresauth=vac.presauth                   
                      };

            var personsq = dbctx.persons.AsQueryable();

            // Filtering is applied before the futures are registered so it becomes part of the
            // batched SQL.
            if (personids != null)
            {
                authq = authq.Where(a => personids.Contains(a.personid));
                pbq = pbq.Where(bp2 => personids.Contains(bp2.bp.personid));
                personsq = personsq.Where(a => personids.Contains(a.personid));
            }

            // Include loads duties and their transforms up front, because the grouping code below
            // reads them for every person.
            var personsfuture = personsq.Include(p => p.personduties.Select(pd => pd.personduty_activityxforms)).Future();
            // Starts one day before startdate so shift instances beginning the previous day are
            // also available to the schedule transformers.
            var shiftsfuture = dbctx.computeshiftinstances(startdate.AddDays(-1), enddateplus1).OrderBy(s => s.weekscheduleid).ThenBy(s => s.mindatetimefrom).Future();
            var holidaysfuture = dbctx.holidays.Where(h => startdate <= h.dt && h.dt < enddateplus1).OrderBy(h => h.dt).Future();
            var activitiesfuture = dbctx.activities.Future();
            var areasfuture = dbctx.areas.Future();
            var teamsfuture = dbctx.teams.Future();
            var worktimeroundinsfuture = dbctx.worktimeroundings.Include(wtr=>wtr.activityxforms).Future();
            var personshiftsfuture=dbctx.computepersonshiftsreal(startdate,enddateplus1).Future();

            var pbqfuture = pbq.Future();

            var authqfuture = authq.Future();

            var query = authqfuture; 

            // Materializing the first future executes every registered future in a single round
            // trip.
            var activities=activitiesfuture.ToDictionary(a => a.activityid);
            var shifts=shiftsfuture.ToLookup(s=>s.weekscheduleid);
            var holidays=holidaysfuture.ToList();
            persons = personsfuture.ToDictionary(p => p.personid);
            // Flattens all loaded duties by id; ToDictionary throws if two persons share a duty
            // id.
            var personduties = persons.SelectMany(p => p.Value.personduties).ToDictionary(pd=>pd.persondutyid);
            // Captured once so every transformer, open interval and pause calculation uses the
            // same instant.
            var now = DateTime.Now;

            this.areas=areasfuture.ToDictionary(a => a.areaid);
            this.personshifts=personshiftsfuture.ToLookup(ps=>ps.personid);
            
            // Keyed by the rounding objects themselves, with transforms sorted by activityxformid;
            // a person's effworktimerounding must match one of these keys or the lookup below
            // throws.
            var wtrxformdict=worktimeroundinsfuture.ToDictionary(wtr=>wtr,wtr=>wtr.activityxforms.OrderBy(ax=>ax.activityxformid).ToList());

            //now creating list ordered by person
            presencesandpauses = query.Select(a => new authforpresence
                {
                    authenticationid = a.authenticationid,
                    personid = a.personid,
                    requesttime = a.requesttime,
                    toareaid = a.toareaid,
                    personduty = a.persondutyid == null
                                    ? this.persons[a.personid].personduties.Where(pd => pd.fromdate <= a.requesttime && (pd.todate == null || pd.todate >= a.requesttime.Date)).DefaultIfNotSingle()
                                    : personduties[a.persondutyid.Value],
                    activity = a.activityid != null ? activities[a.activityid.Value] : null,
                    note = a.note,
                    createdwtcid = a.createdwtcid,
                    presauthid = a.presauthid,
                    authstate = a.authstate,
                    authtype = a.authtype,
                    authentdeviceid = a.authentdeviceid
                })
                .GroupBy(au => au.personid, (key, items) =>
                {
                    // Each item here already has a duty: the explicit one by id, or
                    // DefaultIfNotSingle over the person's duties whose date range covers the
                    // request time.
                    var person = this.persons[key];

                    var wtr = person.effworktimerounding;

                    List<PresenceXForms.IFirstTransformer> firsttransformers = new List<PresenceXForms.IFirstTransformer>();

                    List<PresenceXForms.ITransformer> nexttransformers = new List<PresenceXForms.ITransformer>();


                    // Transformers are added in activityxformid order, which is the order they run
                    // in.
                    foreach (var ax in wtrxformdict[wtr])
                    {
                        switch (ax.condition)
                        {
                            case ActivityXFormCondition.OverMidnight:
                            {
                                firsttransformers.Add(new PresenceXForms.OverMidnightTransformer(ax.fromactivity, ax.toactivity));
                                break;
                            }
                            case ActivityXFormCondition.Schedule:
                            {
                                // Reading .Value on weekscheduleid or the shift times throws if
                                // any of them is null.
                                nexttransformers.Add(new PresenceXForms.ScheduleTransformer(shifts[ax.weekscheduleid.Value].Select(s => new PresenceXForms.shiftinstance(s.mindatetimefrom.Value, s.maxdatetimeto.Value)), ax.fromactivity, ax.toactivity, now));
                                break;
                            }
                            case ActivityXFormCondition.Holidays:
                            {
                                // Holidays reuse ScheduleTransformer with each holiday's from/to
                                // as a shift instance.
                                nexttransformers.Add(new PresenceXForms.ScheduleTransformer(holidays.Select(h => new PresenceXForms.shiftinstance(h.datetimefrom, h.datetimeto)), ax.fromactivity, ax.toactivity, now));
                                break;
                            }
                            // Any other condition aborts the whole constructor, not just this
                            // person.
                            default: throw new System.Exception("unsupported transformation condition!");
                        }
                    }

                    // Per-duty schedule transforms, ordered by pdactxformid and applied only to
                    // presences carrying that duty.
                    var persondutyxforms = person.personduties.ToDictionary(pd => pd, pd => pd.personduty_activityxforms.OrderBy(pax => pax.pdactxformid)
                    .Select(ax => new PresenceXForms.ScheduleTransformer(shifts[ax.weekscheduleid.NotNullFK()].Select(s => new PresenceXForms.shiftinstance(s.mindatetimefrom.Value, s.maxdatetimeto.Value)),
                                ax.fromactivity, ax.toactivity, now)).ToList());


                    // OverMidnight transformers act on single presences before identical blocks
                    // are concatenated.
                    var presxforms = MilaLio.Utils.PresenceUtils.presencefromauthentications(items)
                            .SelectMany(p => PresenceXForms.xformactivities_all(p, firsttransformers));

                    // Presences without a duty skip the duty transforms unchanged; all next
                    // transformers then apply to every presence.
                    var presxforms2 = PresenceUtils.concatenatesameblocks(presxforms)
                                                .SelectMany(p => p.personduty != null ? PresenceXForms.xformactivities_ordered(p, persondutyxforms[p.personduty]) : new concatenatedpresence[] { p })
                                                .SelectMany(p => PresenceXForms.xformactivities_all(p, nexttransformers));

                    // Keeps presences overlapping the range; open ends never exclude. A presence
                    // ending exactly at startdate, or starting exactly at enddateplus1, is
                    // dropped.
                    var roundp = PresenceUtils.roundpresence(PresenceUtils.concatenateworkandnonworkblocks(presxforms2), wtr)
                        .Where(rp => !(rp.from.HasValue && rp.from.Value >= enddateplus1) && !(rp.to.HasValue && rp.to.Value <= startdate));

                    // Activities flagged countonlyinfixedschedule are split against the person's
                    // shifts; only pieces made by the third factory keep the original mode and
                    // count, the rest become NonRelevant and uncounted.
                    var ptimes = roundp.SelectMany(rp =>
                    {
                        if (rp.activity == null || !rp.activity.countonlyinfixedschedule)
                        {
                            return new[] { new { rp = rp, f = rp.roundedfrom, t = rp.roundedto, pm = rp.presencemode, docount = true } };
                        }
                        return PresenceUtils.
                            flatten(rp.roundedfrom, rp.roundedto, now,
                                     personshifts[person.personid].Select(s => new PositiveInterval(s.maxdatetimefrom.Value, s.mindatetimeto.Value)),
                                        () => new { rp = rp, f = rp.roundedfrom, t = rp.roundedto, pm = PresenceMode.NonRelevant, docount = false },
                                        (f, t) => new { rp = rp, f = f, t = t, pm = PresenceMode.NonRelevant, docount = false },
                                        (_, pfrom, pto) => new { rp = rp, f = (DateTime?)pfrom, t = (DateTime?)pto, pm = rp.presencemode, docount = true });
                    });

                    // Only counted Level1active pieces with from <= to feed pause generation, an
                    // open end using now. Results are regrouped per rounded presence, joining
                    // uncounted pieces with generated pause intervals.
                    var presls = PresenceUtils.GeneratePauses(ptimes,
                                        i => i.pm == PresenceMode.Level1active && (!i.t.HasValue || i.f.Value <= i.t.Value) ? new Interval(i.f.Value, i.t.GetValueOrDefault(now)) : null,
                                        wtr.createpause_after, wtr.createpause_length)
                                    .GroupBy(i => i.Item.rp, (rp, g) =>
                                        (rp,
                                         g.Where(i => !i.Item.docount)
                                          .Select(p => new simplefromtoactivity(p.Item.f.Value, p.Item.t.GetValueOrDefault(now), null))
                                          .Concat(g.SelectMany(i2 => i2.Intervals).Select(i3 => new simplefromtoactivity(i3.From, i3.To, wtr.activity)))
                                          .OrderBy(i => i.From)
                                          .ToList()));

                    return (person:person, presences:presls.ToList());

                    }
                ).ToList();

            //now the same for blocks
            blockpresences = pbqfuture.Select(bp => new blockpresence_etc
                                    {
                                        bp=bp.bp,
                                        vac=bp.vac,
                                        act=activities[bp.bp.activityid],
                                        personduty=personduties[bp.bp.persondutyid]
                                    }).ToList();


            // Keyed by person object; persons[...] throws if a block's personid was not loaded,
            // and activities and personduties lookups above throw likewise.
            blockpresenceslook = this.blockpresences.ToLookup(bp => persons[bp.bp.personid]);

        }


        /// <summary>
        /// this method returns a list of person,where this person is missing its presence authorization on one or more intervals (ie. its presence does not exactly match the intervals authorized)
        /// </summary>
        public List<person> GetNotAuthPersons()
        {
            // Presences without a duty are included; Distinct ensures each person appears once
            // however many presences lack authorization.
            return MilaLio.Utils.PresenceUtils.computecombinedpresence(this).ToList().Where(p=>(p.personduty==null || p.personduty.reportingtype!=ReportingType.NotReporting) && p.presence.Any(pr => pr.authorizationmissing()))
                                                    .Select(p => p.personid)
                                                    .Distinct()
                                                    .Select(p => persons[p])
                                                    .ToList();
            


        }


    }

    

    
}
