/*
 * Checks that the scheduling module's trigger form model builds the Quartz triggers it is stored
 * with. A monthly form becomes a cron trigger, and a non-repeating interval becomes a simple
 * trigger that fires a single time.
 */
using System;
using System.Collections.ObjectModel;
using Csbehere.Modules.Scheduling;
using Csbehere.Modules.Scheduling.Quartz;
using MilaLio.Scheduling;
using Quartz;
using Xunit;

namespace CSBeHere.Tests.Desktop
{
    /// <summary>
    /// The scheduling module's trigger form turns into the trigger a planned action is stored with (no WPF type is loaded).
    /// </summary>
    public class TriggerScheduleTests
    {
        [Fact]
        public void MonthlyDaysBecomeCronRangesWithTheLastDayFirst()
        {
            // The days are given unsorted. The expected cron string lists them sorted, merges the
            // consecutive 1, 2 and 3 into the range 1-3, and takes seconds, minutes and hours from
            // StartTime 6:30:05.
            var days = new TriggerVM { ScheduleType = ScheduleType.Month, StartTime = new TimeSpan(6, 30, 5), DaysOfMonth = new ObservableCollection<int> { 7, 1, 3, 2, 20 } };
            Assert.Equal("5 30 6 1-3,7,20 * ?", ((ICronTrigger)days.Builder.Build()).CronExpressionString);

            var last = new TriggerVM { ScheduleType = ScheduleType.Month, DaysOfMonth = new ObservableCollection<int> { QuartzScheduler.LastDayOfMonth } };
            // With StartTime left unset, the time fields are all 0, and the LastDayOfMonth marker
            // becomes L in the day-of-month field.
            Assert.Equal("0 0 0 L * ?", ((ICronTrigger)last.Builder.Build()).CronExpressionString);
        }

        [Fact]
        public void AnIntervalThatDoesNotRepeatFiresOnceAtItsStart()
        {
            var start = DateTime.Now.AddHours(1);
            var once = (ISimpleTrigger)new TriggerVM { ScheduleType = ScheduleType.Interval, IsRepeated = false, StartDateTime = start }.Builder.Build();
            // The comparison allows one second, because the trigger keeps its start in UTC and the
            // test converts it back to local time.
            Assert.Equal(start, once.StartTimeUtc.LocalDateTime, TimeSpan.FromSeconds(1));
            // No fire time exists a day after the start, so the trigger fires just the once.
            Assert.Null(once.GetFireTimeAfter(once.StartTimeUtc.AddDays(1)));
        }
    }
}
