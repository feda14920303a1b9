/*
 * Tests of the attendance utilities on objects held in memory, each checking one step of the
 * presence pipeline. Authentications are turned into presences, joined into blocks, rounded, cut
 * along shifts or at midnight, and given pauses or meal tickets. Auth builds an authentication for
 * person 7 on a fixed day with an id from a shared counter. Block wraps a ready presence in area 1
 * for the steps that start from blocks. No test touches the database.
 */
using System;
using System.Collections.Generic;
using System.Linq;
using CSBeHereEFModel;
using Csbehere.Utils;
using MilaLio.Data;
using MilaLio.Utils;
using Xunit;

namespace CSBeHere.Tests.MilaLio
{
    /// <summary>
    /// The attendance rules that need no database: presences from authentications, blocks,
    /// transformations, rounding, schedule cuts, pauses, meal tickets.
    /// </summary>
    public class PresenceRulesTests
    {
        static readonly DateTime Day = new DateTime(2024, 3, 4);
        /// <summary>
        /// The activity ids 1, 2 and 3 are what the assertions compare. Work alone is in
        /// Level1active mode.
        /// </summary>
        static readonly activity Work = new activity { activityid = 1, name = "Práce", presencemode = PresenceMode.Level1active };
        static readonly activity Doctor = new activity { activityid = 2, name = "Lékař", presencemode = PresenceMode.Normal };
        static readonly activity Night = new activity { activityid = 3, name = "Noční", presencemode = PresenceMode.Normal };

        /// <summary>
        /// Shared by every test and never reset, so the ids keep rising across tests. Tests compare
        /// against their own authentications' ids rather than fixed numbers.
        /// </summary>
        static int _authid;

        /// <summary>
        /// A null area makes the authentication a leave.
        /// </summary>
        static authforpresence Auth(int h, int m, int? area, activity act = null) =>
            new authforpresence { authenticationid = ++_authid, personid = 7, requesttime = Day.AddHours(h).AddMinutes(m), toareaid = area, activity = act };

        /// <summary>
        /// Every block is in area 1 and has a start authentication that is not null.
        /// </summary>
        static concatenatedpresence Block(DateTime from, DateTime? to, activity act) =>
            new concatenatedpresence(new presence { from = from, to = to, personid = 7, activity = act, areaid = 1, startauthentication = new authforpresence() });

        [Fact]
        public void AuthenticationsMakePresencesAndALoneLeaveIsAMoment()
        {
            var p = PresenceUtils.presencefromauthentications(new[]
            {
                Auth(6, 0, null),            // leave with nothing open
                Auth(8, 0, 1, Work),         // entry
                Auth(12, 0, null, Doctor),   // leave for the doctor: starts the doctor's presence
                Auth(13, 0, 1, Work),        // back
                Auth(16, 0, null),           // leave
                Auth(18, 0, 2)               // entry, still open
            }).ToList();

            // Six authentications give five presences. The lone leave at 6:00 becomes a moment
            // with no start authentication, and its start equals its end.
            Assert.Equal(5, p.Count);
            Assert.Null(p[0].startauthentication);
            Assert.Equal(p[0].from, p[0].to);
            // The entry from 8:00 to 12:00 on Work.
            Assert.Equal((Day.AddHours(8), Day.AddHours(12), 1), (p[1].from.Value, p[1].to.Value, p[1].activity.activityid));
            // Leaving for the doctor at 12:00 opens the doctor's presence outside any area, and
            // coming back at 13:00 ends it.
            Assert.Equal((Day.AddHours(12), Day.AddHours(13), 2), (p[2].from.Value, p[2].to.Value, p[2].activity.activityid));
            Assert.Null(p[2].areaid);
            // The leave at 16:00 closes the presence that started at 13:00.
            Assert.Equal(Day.AddHours(16), p[3].to);
            // The entry at 18:00 into area 2 has no end.
            Assert.Null(p[4].to);
            Assert.Equal(2, p[4].areaid);
        }

        [Fact]
        public void SameBlocksJoinOnlyWithoutGapAndInTheSameArea()
        {
            // Three presences: 8:00 to 10:00 and 10:00 to 12:00 in area 1, then 12:00 to 14:00 in
            // area 2.
            var auths = new[] { Auth(8, 0, 1, Work), Auth(10, 0, 1, Work), Auth(12, 0, 2, Work), Auth(14, 0, null) };
            var blocks = PresenceUtils.concatenatesameblocks(PresenceUtils.presencefromauthentications(auths)).ToList();

            // The first two join because one ends where the next starts in the same area. The
            // third starts a new block because its area differs.
            Assert.Equal(2, blocks.Count);
            Assert.Equal((Day.AddHours(8), Day.AddHours(12)), (blocks[0].originalfrom.Value, blocks[0].originalto.Value));
            // The joined block keeps its first authentication as its start and the one at 10:00 as
            // an inner authentication. The second block is deleted through its own start
            // authentication.
            Assert.Equal(auths[0].authenticationid, blocks[0].GetstartauthenticationidForEditing());
            Assert.Equal(new[] { auths[1].authenticationid }, blocks[0].GetinnerauthenticationidsForEditing());
            Assert.Equal(auths[2].authenticationid, blocks[1].GetAuthenticationIdForDeleting());
        }

        [Fact]
        public void UnauthorizedEditsAreReportedForAuthorization()
        {
            var auths = new[]
            {
                new authforpresence { authenticationid = 1, requesttime = Day.AddHours(8), toareaid = 1, createdwtcid = 11, authstate = AuthorizationState.NotAuthorized },
                new authforpresence { authenticationid = 2, requesttime = Day.AddHours(12), toareaid = 1, createdwtcid = 12, presauthid = 5, authstate = AuthorizationState.Authorized },
                new authforpresence { authenticationid = 3, requesttime = Day.AddHours(16), authstate = AuthorizationState.NotToAuthorize }
            };
            // The three authentications join into one block in area 1, ended by the leave at
            // 16:00.
            var block = PresenceUtils.concatenatesameblocks(PresenceUtils.presencefromauthentications(auths)).Single();

            // Only the change whose authentication is NotAuthorized still needs authorizing, while
            // both change ids stay on the block.
            Assert.Equal(new[] { 11 }, block.GetWtcidsToReallyAuthorize());
            Assert.Equal(new[] { 11, 12 }, block.worktimechangeids.OrderBy(i => i));
            Assert.Equal(new[] { 5 }, block.presauthids);
            Assert.True(block.isauthorized);
        }

        [Fact]
        public void RoundingMovesArrivalUpAndLeaveDownButNotInnerEdges()
        {
            // Both the start and the end round to 15 minutes.
            var wtr = new worktimerounding { roundstart = TimeSpan.FromMinutes(15), roundend = TimeSpan.FromMinutes(15) };
            var pieces = PresenceUtils.concatenateworkandnonworkblocks(new[]
            {
                Block(Day.AddHours(7).AddMinutes(52), Day.AddHours(12).AddMinutes(7), Work),
                Block(Day.AddHours(12).AddMinutes(7), Day.AddHours(16).AddMinutes(7), Work),
                Block(Day.AddHours(17).AddMinutes(1), Day.AddHours(17).AddMinutes(10), Work)
            });
            var r = PresenceUtils.roundpresence(pieces, wtr).ToList();

            // The arrival at 7:52 rounds up to 8:00. The inner edge at 12:07 stays where it is.
            // The final leave at 16:07 rounds down to 16:00.
            Assert.Equal((Day.AddHours(8), Day.AddHours(12).AddMinutes(7)), (r[0].roundedfrom.Value, r[0].roundedto.Value));
            Assert.Equal((Day.AddHours(12).AddMinutes(7), Day.AddHours(16)), (r[1].roundedfrom.Value, r[1].roundedto.Value));
            // shorter than the rounding: shrinks to nothing at its rounded start
            Assert.Equal((Day.AddHours(17).AddMinutes(15), Day.AddHours(17).AddMinutes(15)), (r[2].roundedfrom.Value, r[2].roundedto.Value));
        }

        [Fact]
        public void RoundingLeavesUncountedAndOpenEndsAlone()
        {
            var wtr = new worktimerounding { roundstart = TimeSpan.FromMinutes(15), roundend = TimeSpan.FromMinutes(15) };
            var pause = new activity { activityid = 4, presencemode = PresenceMode.NonRelevant };
            var r = PresenceUtils.roundpresence(new[]
            {
                Block(Day.AddHours(7).AddMinutes(52), Day.AddHours(9).AddMinutes(7), pause),
                Block(Day.AddHours(10).AddMinutes(1), null, Work)
            }, wtr).ToList();

            // The NonRelevant pause keeps its exact times.
            Assert.Equal((Day.AddHours(7).AddMinutes(52), Day.AddHours(9).AddMinutes(7)), (r[0].roundedfrom.Value, r[0].roundedto.Value));
            // The open block's start still rounds up from 10:01 to 10:15, and its missing end
            // stays null.
            Assert.Equal(Day.AddHours(10).AddMinutes(15), r[1].roundedfrom);
            Assert.Null(r[1].roundedto);
        }

        [Fact]
        public void FlattenCutsAlongShiftsAndKeepsAnOpenEndOpen()
        {
            var shifts = new[] { new PositiveInterval(Day.AddHours(8), Day.AddHours(12)), new PositiveInterval(Day.AddHours(13), Day.AddHours(16)) };
            // Starting at 7:00 with no end and cut up to 17:00, the presence is split along the
            // shifts from 8:00 to 12:00 and from 13:00 to 16:00. The three callbacks build a whole
            // piece, an outside piece and an inside piece.
            var parts = PresenceUtils.flatten(Day.AddHours(7), (DateTime?)null, Day.AddHours(17), shifts,
                () => "whole", (f, t) => $"out {f:HH}-{t:HH}", (s, f, t) => $"in {f:HH}-{t:HH}").ToList();

            // The missing end makes the last outside piece open, so its end formats as empty.
            Assert.Equal(new[] { "out 07-08", "in 08-12", "out 12-13", "in 13-16", "out 16-" }, parts);
            // Without a start, only the whole piece is produced.
            Assert.Equal(new[] { "whole" }, PresenceUtils.flatten(null, Day, Day, shifts, () => "whole", (f, t) => "out", (s, f, t) => "in"));
        }

        [Fact]
        public void PauseComesAfterSixHoursOfWork()
        {
            var items = new[] { new Interval(Day.AddHours(7), Day.AddHours(15)) };
            // Worked through: from 7:00, six hours of work end at 13:00, so the 30-minute pause
            // runs from 13:00 to 13:30.
            var p = PresenceUtils.GeneratePauses(items, i => i, TimeSpan.FromHours(6), TimeSpan.FromMinutes(30)).Single();

            Assert.Equal((Day.AddHours(13), Day.AddHours(13).AddMinutes(30)), (p.Intervals.Single().From, p.Intervals.Single().To));
        }

        [Fact]
        public void PauseGoesOnInTheNextWorkAndShortGapsCountAsPause()
        {
            var items = new[]
            {
                new Interval(Day.AddHours(7), Day.AddHours(13)),                                   // 6 h: pause due at its end
                new Interval(Day.AddHours(13).AddMinutes(20), Day.AddHours(15)),                   // 20 min gap counts, 10 min left
                new Interval(Day.AddHours(16), Day.AddHours(21).AddMinutes(59))                    // 1 h gap: count starts anew
            };
            var p = PresenceUtils.GeneratePauses(items, i => i, TimeSpan.FromHours(6), TimeSpan.FromMinutes(30)).ToList();

            // The first interval reaches exactly 6 hours. Its pause is due at its end, so none
            // falls inside it.
            Assert.Empty(p[0].Intervals);
            // The 20-minute gap counts toward the pause, which leaves 10 minutes at the start of
            // the next interval.
            Assert.Equal((Day.AddHours(13).AddMinutes(20), Day.AddHours(13).AddMinutes(30)), (p[1].Intervals.Single().From, p[1].Intervals.Single().To));
            // After a gap of an hour the count starts again, and 16:00 to 21:59 stays under 6
            // hours.
            Assert.Empty(p[2].Intervals);
            // When the selector returns null for every item, no pauses are made.
            Assert.All(PresenceUtils.GeneratePauses(items, i => (Interval)null, TimeSpan.FromHours(6), TimeSpan.FromMinutes(30)), x => Assert.Empty(x.Intervals));
        }

        [Fact]
        public void OverMidnightCutsAtMidnightOnlyTheFromActivity()
        {
            // Work crossing midnight switches to Night after it.
            var x = new PresenceXForms.OverMidnightTransformer(Work, Night);
            var p = new presence { from = Day.AddHours(22), to = Day.AddHours(30), activity = Work };
            // A presence from 22:00 to 6:00 the next day.
            var cut = PresenceXForms.xformactivities_all(p, new PresenceXForms.IFirstTransformer[] { x }).ToList();

            // It is cut at midnight. The part before midnight stays Work and the part after
            // becomes Night.
            Assert.Equal(2, cut.Count);
            Assert.Equal((Day.AddHours(22), Day.AddDays(1), 1), (cut[0].from.Value, cut[0].to.Value, cut[0].activity.activityid));
            Assert.Equal((Day.AddDays(1), Day.AddHours(30), 3), (cut[1].from.Value, cut[1].to.Value, cut[1].activity.activityid));

            var other = new presence { from = Day.AddHours(22), to = Day.AddHours(30), activity = Doctor };
            // A presence on another activity is returned as the same object, uncut.
            Assert.Same(other, PresenceXForms.xformactivities_all(other, new PresenceXForms.IFirstTransformer[] { x }).Single());
        }

        [Fact]
        public void ScheduleTransformsThePartInsideAndTheFirstDutyTransformerWins()
        {
            var evening = new[] { new PresenceXForms.shiftinstance(Day.AddHours(18), Day.AddHours(22)) };
            var late = new[] { new PresenceXForms.shiftinstance(Day.AddHours(20), Day.AddHours(23)) };
            var holiday = new activity { activityid = 5, presencemode = PresenceMode.Normal };
            // A Work block from 16:00 to 23:00.
            var b = Block(Day.AddHours(16), Day.AddHours(23), Work);

            var pieces = PresenceXForms.xformactivities_ordered(b, new List<PresenceXForms.ScheduleTransformer>
            {
                new PresenceXForms.ScheduleTransformer(evening, Work, Night, Day),
                new PresenceXForms.ScheduleTransformer(late, Work, holiday, Day)
            }).ToList();

            // Worked through: 18:00 to 22:00 becomes Night. The late transformer's shift from
            // 20:00 to 23:00 overlaps it, but only its part from 22:00 to 23:00 becomes the
            // holiday activity. The time before 18:00 stays Work.
            Assert.Equal(new[] { (16, 18, 1), (18, 22, 3), (22, 23, 5) },
                pieces.Select(p => ((int)(p.from.Value - Day).TotalHours, (int)(p.to.Value - Day).TotalHours, p.activity.activityid)));
            // Every piece still reports the block's original activity and original start.
            Assert.All(pieces, p => Assert.Equal(Work, p.getoriginalactivity()));
            Assert.All(pieces, p => Assert.Equal(Day.AddHours(16), p.originalfrom));
        }

        [Fact]
        public void ScheduleKeepsTheLastPieceOfAnOpenBlockOpen()
        {
            // One shift from 10:00 to 11:00 turns Work into Night.
            var x = new PresenceXForms.ScheduleTransformer(new[] { new PresenceXForms.shiftinstance(Day.AddHours(10), Day.AddHours(11)) }, Work, Night, Day.AddHours(12));
            var pieces = PresenceXForms.xformactivities_all(Block(Day.AddHours(9), null, Work), new PresenceXForms.ITransformer[] { x }).ToList();

            // The open block from 9:00 splits into three pieces: before the shift, the Night part,
            // and the rest, which stays open.
            Assert.Equal(3, pieces.Count);
            Assert.Equal(3, pieces[1].activity.activityid);
            Assert.Null(pieces[2].to);
        }

        [Fact]
        public void MealTicketForADayWithEnoughWork()
        {
            // On the first day, 7:00 to 10:00 and 11:00 to 12:00 add up to 4 hours, which meets
            // the limit.
            var longday = new onepresence(Work, null, null, Day.AddHours(7), Day.AddHours(10), false);
            var longday2 = new onepresence(Work, null, null, Day.AddHours(11), Day.AddHours(12), false);
            var shortday = new onepresence(Work, null, null, Day.AddDays(1).AddHours(7), Day.AddDays(1).AddHours(9), false);
            // A full 8 hours, but it is marked as a vacation.
            var vacation = new onepresence(Work, null, null, Day.AddDays(2).AddHours(7), Day.AddDays(2).AddHours(15), false) { vacationid = 1 };

            // The presences are passed out of order.
            mealticketcomputations.fillmealtickes(new[] { longday2, longday, shortday, vacation }, 4m);

            // Worked through: the first day's 4 hours earn one ticket, which lands on its earliest
            // presence even though that presence was listed second. The 2-hour day earns nothing,
            // and the vacation day earns nothing despite its 8 hours.
            Assert.Equal(new int?[] { 1, 0, 0, 0 }, new[] { longday.mealtickets, longday2.mealtickets, shortday.mealtickets, vacation.mealtickets });
        }

        [Fact]
        public void OnSundayThisWeekIsTheWeekEndingThatSunday()
        {
            var sunday = new DateTime(2024, 3, 10);
            var q = IntervalAndCaption.QuickSelection(sunday, "vše");

            // On a Sunday, the fourth entry is the week from the Monday six days earlier to that
            // Sunday, and the third entry is the week before it.
            Assert.Equal((new DateTime(2024, 3, 4), new DateTime(2024, 3, 10)), (q[3].From.Value, q[3].To.Value));
            Assert.Equal((new DateTime(2024, 2, 26), new DateTime(2024, 3, 3)), (q[2].From.Value, q[2].To.Value));
        }
    }
}
