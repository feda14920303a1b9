using CSBeHereEFModel;
using Csbehere.Utils;
using Lantavex.Base;
using MilaLio.Data;
using System;
using System.Collections.Generic;
using System.Linq;

namespace MilaLio.Utils
{
    /// <summary>
    /// The attendance rules: from authentications to presences, blocks, rounding, pauses, and from
    /// those to counted presence, balances and month statistics.
    /// </summary>
    public static class PresenceUtils
    {
        /// <summary>
        /// One person's authentications in time order to presences. An entry (toareaid set) or an
        /// authentication with an activity starts a presence and ends the open one; a leave only ends
        /// it. A leave with nothing open gives a zero-length presence without a start authentication.
        /// The last presence stays open (to null).
        /// </summary>
        public static IEnumerable<presence> presencefromauthentications(IEnumerable<authforpresence> auths)
        {
            presence open = null;
            foreach (var a in auths)
            {
                var starts = a.toareaid != null || a.activity != null;
                if (open != null)
                {
                    open.to = a.requesttime;
                    open.endauthentication = a;
                    yield return open;
                    open = null;
                }
                else if (!starts)
                {
                    yield return new presence { endauthentication = a, from = a.requesttime, to = a.requesttime, personid = a.personid, personduty = a.personduty };
                }
                if (starts)
                {
                    open = new presence { startauthentication = a, from = a.requesttime, personid = a.personid, personduty = a.personduty, activity = a.activity, areaid = a.toareaid };
                }
            }
            if (open != null)
                yield return open;
        }

        private static bool SameBlock(presence a, presence b) =>
            a.activity?.activityid == b.activity?.activityid && a.areaid == b.areaid && a.personduty?.persondutyid == b.personduty?.persondutyid;

        /// <summary>
        /// Joins presences that follow each other without a gap and have the same activity, area and
        /// duty (e.g. passing a second door of the same area).
        /// </summary>
        public static IEnumerable<concatenatedpresence> concatenatesameblocks(IEnumerable<presence> presences)
        {
            concatenatedpresence block = null;
            foreach (var p in presences)
            {
                if (block != null && block.to != null && block.to == p.from && SameBlock(block, p))
                {
                    block.Append(p);
                    continue;
                }
                if (block != null)
                    yield return block;
                block = new concatenatedpresence(p);
            }
            if (block != null)
                yield return block;
        }

        /// <summary>
        /// Chains pieces that touch each other, work and non-work alike, so that rounding treats the
        /// chain as one stay: only its first start and last end are arrivals and leaves.
        /// </summary>
        public static IEnumerable<concatenatedpresence> concatenateworkandnonworkblocks(IEnumerable<concatenatedpresence> presences)
        {
            var list = presences.ToList();
            for (int i = 0; i < list.Count; i++)
            {
                list[i].joinedbefore = i > 0 && list[i - 1].to != null && list[i - 1].to == list[i].from;
                list[i].joinedafter = i < list.Count - 1 && list[i].to != null && list[i].to == list[i + 1].from;
            }
            return list;
        }

        /// <summary>
        /// Rounds counted pieces (presence mode to be included): an arrival up to the next multiple
        /// of roundstart, a leave down to the previous multiple of roundend, both counted from
        /// midnight. 7:52-16:07 with 15 minutes gives 8:00-16:00. A piece shorter than the rounding
        /// shrinks to zero length at its rounded start. Edges that touch another piece stay as they
        /// are.
        /// </summary>
        public static IEnumerable<roundedpresence> roundpresence(IEnumerable<concatenatedpresence> presences, worktimerounding wtr)
        {
            foreach (var p in presences)
            {
                var rf = p.from;
                var rt = p.to;
                if (wtr != null && p.presencemode.ToBeIncluded())
                {
                    if (!p.joinedbefore && rf.HasValue)
                        rf = Round(rf.Value, wtr.roundstart, true);
                    if (!p.joinedafter && rt.HasValue)
                        rt = Round(rt.Value, wtr.roundend, false);
                    if (rf.HasValue && rt.HasValue && rt.Value < rf.Value)
                        rt = rf;
                }
                yield return new roundedpresence(p, rf, rt);
            }
        }

        private static DateTime Round(DateTime t, TimeSpan? step, bool up)
        {
            if (step == null || step.Value <= TimeSpan.Zero)
                return t;
            var ticks = t.TimeOfDay.Ticks;
            var steps = ticks / step.Value.Ticks;
            if (up && ticks % step.Value.Ticks != 0)
                steps++;
            return t.Date.AddTicks(steps * step.Value.Ticks);
        }

        /// <summary>
        /// Cuts [from, to) (an open to runs to now) along the shifts: parts inside a shift come from
        /// inside, the parts between and around them from outside (an open end stays open there).
        /// Without a start, or with nothing to cut, the whole interval comes from whole.
        /// </summary>
        public static IEnumerable<T> flatten<T>(DateTime? from, DateTime? to, DateTime now, IEnumerable<PositiveInterval> shifts,
            Func<T> whole, Func<DateTime?, DateTime?, T> outside, Func<PositiveInterval, DateTime, DateTime, T> inside)
        {
            var end = to ?? now;
            if (from == null || end <= from.Value)
            {
                yield return whole();
                yield break;
            }
            var cur = from.Value;
            foreach (var s in shifts.Where(s => s.To > from.Value && s.From < end).OrderBy(s => s.From))
            {
                if (s.To <= cur)
                    continue;
                if (s.From > cur)
                {
                    yield return outside(cur, s.From);
                    cur = s.From;
                }
                var e = s.To < end ? s.To : end;
                yield return inside(s, cur, e);
                cur = e;
            }
            if (cur < end)
                yield return outside(cur, to == null ? (DateTime?)null : end);
        }

        /// <summary>
        /// Places pauses into the items' intervals (null: the item is no work): after each
        /// <paramref name="after"/> of work a pause of <paramref name="length"/>. A pause that does not
        /// fit into its item goes on at the start of the next work; time between work items counts
        /// as pause, and a gap at least as long as the pause starts the count anew.
        /// With 6 h / 30 min, work 7:00-15:00 gets the pause 13:00-13:30.
        /// </summary>
        public static IEnumerable<(T Item, IEnumerable<Interval> Intervals)> GeneratePauses<T>(IEnumerable<T> items, Func<T, Interval> interval, TimeSpan? after, TimeSpan? length)
        {
            var result = new List<(T Item, IEnumerable<Interval> Intervals)>();
            var worked = TimeSpan.Zero;
            var pending = TimeSpan.Zero;
            DateTime? lastend = null;
            foreach (var item in items)
            {
                var pauses = new List<Interval>();
                var iv = after > TimeSpan.Zero && length > TimeSpan.Zero ? interval(item) : null;
                if (iv != null && iv.To > iv.From)
                {
                    if (lastend != null && iv.From > lastend.Value)
                    {
                        var gap = iv.From - lastend.Value;
                        if (gap >= length.Value)
                        {
                            worked = TimeSpan.Zero;
                            pending = TimeSpan.Zero;
                        }
                        else
                        {
                            pending = pending > gap ? pending - gap : TimeSpan.Zero;
                        }
                    }
                    var cur = iv.From;
                    while (cur < iv.To)
                    {
                        if (pending > TimeSpan.Zero)
                        {
                            var pe = cur + pending < iv.To ? cur + pending : iv.To;
                            pauses.Add(new Interval(cur, pe));
                            pending -= pe - cur;
                            cur = pe;
                        }
                        else if (cur + (after.Value - worked) <= iv.To)
                        {
                            cur += after.Value - worked;
                            worked = TimeSpan.Zero;
                            pending = length.Value;
                        }
                        else
                        {
                            worked += iv.To - cur;
                            cur = iv.To;
                        }
                    }
                    lastend = iv.To;
                }
                result.Add((item, pauses));
            }
            return result;
        }

        /// <summary>
        /// The counted presence of each person and duty: the rounded presences without pauses and
        /// without time outside the fixed schedule, and the block presences.
        /// </summary>
        public static IEnumerable<combinedpresences> computecombinedpresence(PresenceComputer pc) => Combine(pc, false);

        /// <summary>
        /// As computecombinedpresence, plus the pauses (under the pause activity) and the time
        /// outside the fixed schedule (without an activity).
        /// </summary>
        public static IEnumerable<combinedpresences> computecombinedpresence_all(PresenceComputer pc) => Combine(pc, true);

        private static List<combinedpresences> Combine(PresenceComputer pc, bool all)
        {
            var now = DateTime.Now;
            var items = new List<(int personid, personduty duty, onepresence op)>();
            foreach (var (person, presences) in pc.presencesandpauses)
            {
                foreach (var (rp, xforms) in presences)
                {
                    var bp = rp.basepresence;
                    var end = rp.roundedto ?? now;
                    var cur = rp.roundedfrom.Value;
                    var missing = bp.authorizationmissing;
                    foreach (var x in xforms.Where(x => x.To > x.From).OrderBy(x => x.From))
                    {
                        if (x.From > cur)
                            items.Add((person.personid, bp.personduty, Piece(rp, cur, x.From < end ? x.From : end, missing)));
                        if (all)
                            items.Add((person.personid, bp.personduty, new onepresence(x.Activity, rp.from, rp.to, x.From, x.To, missing) { areaid = bp.areaid, note = bp.note }));
                        if (x.To > cur)
                            cur = x.To;
                    }
                    if (cur < end)
                        items.Add((person.personid, bp.personduty, Piece(rp, cur, rp.roundedto == null ? (DateTime?)null : end, missing)));
                }
            }
            foreach (var b in pc.blockpresences)
            {
                items.Add((b.bp.personid, b.personduty, new onepresence(b.act, b.bp.datetimefrom, b.bp.datetimeto, b.bp.datetimefrom, b.bp.datetimeto, b.vac != null && b.vac.presauthid == null)
                {
                    vacationid = b.vac?.vacationid,
                    holidayid = b.bp.holidayid,
                    note = b.vac?.note
                }));
            }
            return items
                .GroupBy(i => (i.personid, i.duty))
                .Select(g => new combinedpresences
                {
                    personid = g.Key.personid,
                    person = pc.persons[g.Key.personid],
                    personduty = g.Key.duty,
                    presence = g.Select(i => i.op).OrderBy(op => op.from).ToList()
                })
                .ToList();
        }

        private static onepresence Piece(roundedpresence rp, DateTime from, DateTime? to, bool missing) =>
            new onepresence(rp.activity, rp.from, rp.to, from, to, missing) { areaid = rp.basepresence.areaid, note = rp.basepresence.note };

        /// <summary>
        /// The combined presence with an activity of every duty of the computed persons that runs in
        /// the range, also of duties without any presence, with the duty's wage settings.
        /// </summary>
        public static IEnumerable<enrichedcombinedpresences> computeenrichedcombinedpresence(PresenceComputer pc) => Enrich(pc, false);

        private static List<enrichedcombinedpresences> Enrich(PresenceComputer pc, bool withoutactivity)
        {
            var combined = computecombinedpresence(pc).Where(c => c.personduty != null).ToDictionary(c => c.personduty);
            return pc.persons.Values
                .SelectMany(p => p.personduties)
                .Where(pd => pd.fromdate < pc.enddateplus1 && (pd.todate == null || pd.todate >= pc.startdate))
                .Select(pd => new enrichedcombinedpresences
                {
                    personid = pd.personid,
                    person = pc.persons[pd.personid],
                    personduty = pd,
                    presence = combined.TryGetValue(pd, out var c) ? c.presence.Where(p => withoutactivity || p.activity != null).ToList() : new List<onepresence>()
                })
                .ToList();
        }

        /// <summary>
        /// Statistics of every duty running in [from, toinclusive]: balance (counted time less
        /// shift hours), time and days per activity, the saved month sums (when from is the first
        /// of a month) and the activity funds.
        /// </summary>
        public static IEnumerable<personstat> computepersonstats(CsbehereDbContext ctx, DateTime from, DateTime toinclusive, int[] personids = null, bool evaluateauthorizations = true)
        {
            var endplus1 = toinclusive.AddDays(1);
            var pc = new PresenceComputer(ctx, from, endplus1, personids, evaluateauthorizations);
            var combined = Enrich(pc, true);

            var dutyids = combined.Select(c => c.personduty.persondutyid).ToList();
            var prevmonth = from.AddMonths(-1);
            var nextmonth = from.AddMonths(1);
            var worksums = ctx.persondutymonthworksums.Where(w => dutyids.Contains(w.persondutyid) && w.month >= prevmonth && w.month <= nextmonth).ToList();
            var activitysums = ctx.persondutymonthactivitysums.Where(w => dutyids.Contains(w.persondutyid) && w.month >= prevmonth && w.month <= nextmonth).ToList();
            var fundactivities = ctx.persondutyactivities.Where(pda => dutyids.Contains(pda.persondutyid) && pda.activity.fundmanagement)
                .Select(pda => new { pda.persondutyid, pda.activity }).ToList()
                .ToLookup(pda => pda.persondutyid, pda => pda.activity);

            return combined.Select(c => new personstat(c, pc.personshifts[c.personid].Where(s => s.persondutyid == c.personduty.persondutyid), from, endplus1,
                worksums.Where(w => w.persondutyid == c.personduty.persondutyid).ToList(),
                activitysums.Where(w => w.persondutyid == c.personduty.persondutyid).ToList(),
                fundactivities[c.personduty.persondutyid])).ToList();
        }

        /// <summary>
        /// The person's balance over [from, toinclusive], all duties together.
        /// </summary>
        public static TimeSpan computepersonbalance(this CsbehereDbContext ctx, DateTime from, DateTime toinclusive, int personid)
        {
            return computepersonstats(ctx, from, toinclusive, new[] { personid }, false).Sum(ps => ps.balance);
        }

        /// <summary>
        /// The person's balance up to yesterday, counted from the last saved month sum: from the end
        /// of that month when it is closed, otherwise from its start. Nothing saved gives nulls.
        /// </summary>
        public static (DateTime?, TimeSpan?) ComputeTotalSaldo(int personid)
        {
            using (var ctx = new CsbehereDbContext())
            {
                var sums = ctx.persondutymonthworksums.Where(w => w.personduty.personid == personid);
                var last = sums.OrderByDescending(w => w.month).FirstOrDefault();
                if (last == null)
                    return (null, null);
                var month = last.month;
                var lastsums = sums.Where(w => w.month == month).ToList();
                DateTime start;
                int minutes;
                if (lastsums.All(w => w.monthendminutes != null))
                {
                    start = month.AddMonths(1);
                    minutes = lastsums.Sum(w => w.monthendminutes.Value);
                }
                else
                {
                    start = month;
                    minutes = lastsums.Sum(w => w.monthstartminutes);
                }
                return (start, TimeSpan.FromMinutes(minutes) + ctx.computepersonbalance(start, DateTime.Today.AddDays(-1), personid));
            }
        }

        /// <summary>
        /// The presences of each person as rows for the grids; a person without presence looks up
        /// as null.
        /// </summary>
        public static DefaultingDictionary<int, List<PersonPresence>> FindPresenceAndPauses(this PresenceComputer pc)
        {
            var now = DateTime.Now;
            return pc.presencesandpauses.ToDefaultingDictionary(p => p.person.personid, p => p.presences.Select(pp =>
            {
                var bp = pp.presence.basepresence;
                return new PersonPresence(bp.authstate, bp.presencetype)
                {
                    IsAutoLeave = bp.isautoleave,
                    Activity = pp.presence.activity,
                    Area = bp.areaid != null && pc.areas.TryGetValue(bp.areaid.Value, out var area) ? area : null,
                    IsOpen = pp.presence.to == null,
                    Interval = new Interval(pp.presence.from.Value, pp.presence.to ?? now),
                    RoundedInterval = new Interval(pp.presence.roundedfrom.Value, pp.presence.roundedto ?? now),
                    Pauses = pp.presencexforms,
                    Presence = pp.presence
                };
            }).ToList(), null);
        }
    }
}
