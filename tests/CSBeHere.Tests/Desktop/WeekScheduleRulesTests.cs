/*
 * Checks rules of the weekschedule and shift entities. A schedule counts as floating once a shift
 * has a start window, MakeNotFloating pins every window back to a single time, and a shift's
 * maxtime is its longest possible span.
 */
using System;
using CSBeHereEFModel;
using Xunit;

namespace CSBeHere.Tests.Desktop
{
    /// <summary>
    /// The week rules the shift editor (WeekScheduleVM) rests on: floating windows, fixing them, the longest shift.
    /// </summary>
    public class WeekScheduleRulesTests
    {
        /// <summary>
        /// Converts hours to a TimeSpan, and fractions work, so H(16.5) is 16:30.
        /// </summary>
        static TimeSpan H(double h) => TimeSpan.FromHours(h);

        [Fact]
        public void AStartWindowMakesTheScheduleFloatingAndFixingItCollapsesEveryWindowToItsEarliestTime()
        {
            var ws = new weekschedule();
            ws.shifts.Add(new shift { weekday = EnumDay.Mo, fromtime = H(8), totime = H(16.5), hours = 8 });
            Assert.False(ws.IsFloating);

            // This shift may start anywhere from 7:00 to 9:00, and that window is what makes the
            // schedule floating.
            ws.shifts.Add(new shift { weekday = EnumDay.Tu, minfromtime = H(7), maxfromtime = H(9), standardfromtime = H(8), mintotime = H(15), maxtotime = H(17), hours = 8 });
            Assert.True(ws.IsFloating);

            ws.MakeNotFloating();
            Assert.False(ws.IsFloating);
            Assert.All(ws.shifts, s =>
            {
                Assert.Equal(s.minfromtime, s.maxfromtime);
                Assert.Equal(s.minfromtime, s.standardfromtime);
                Assert.Equal(s.mintotime, s.maxtotime);
            });
        }

        [Fact]
        public void TheLongestShiftRunsFromTheEarliestStartToTheLatestEndAndPastMidnight()
        {
            // The earliest start is 7:00 and the latest end is 17:00, which gives 10 hours.
            Assert.Equal(H(10), new shift { minfromtime = H(7), maxfromtime = H(9), mintotime = H(15), maxtotime = H(17) }.maxtime);
            // From 22:00 to 6:00 the shift wraps past midnight: 2 hours before midnight plus 6
            // after make 8.
            Assert.Equal(H(8), new shift { fromtime = H(22), totime = H(6) }.maxtime);
        }
    }
}
