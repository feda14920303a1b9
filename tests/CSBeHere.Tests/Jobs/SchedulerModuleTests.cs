/*
 * Saves a job through the scheduler module's JobVM editor model with two one-off triggers. It then
 * checks that the Quartz scheduler holds both triggers under the job's key.
 */
using System;
using System.Collections.ObjectModel;
using Csbehere.Modules.Scheduling;
using Csbehere.Modules.Scheduling.Quartz;
using MilaLio.Scheduling;
using MilaLio.Scheduling.Jobs;
using Xunit;

namespace CSBeHere.Tests.Jobs
{
    public partial class JobTests
    {
        /// <summary>
        /// The scheduler module's editor stores a planned action with each of its triggers.
        /// </summary>
        [Fact]
        public void SchedulerModuleSavesEveryTriggerOfAJob()
        {
            // The start is a day ahead, so neither trigger fires while the test runs.
            var start = DateTime.Now.AddDays(1);
            var job = new JobVM { Action = new JobAction { JobType = typeof(SolDownloadPeopleJob) } };
            job.ScheduledJob.friendlyname = U("Akce");
            // The two triggers start an hour apart, and the count below shows that Save stored
            // both, not just one.
            job.Triggers = new ObservableCollection<TriggerVM>
            {
                new TriggerVM { ScheduleType = ScheduleType.Interval, IsRepeated = false, StartDateTime = start },
                new TriggerVM { ScheduleType = ScheduleType.Interval, IsRepeated = false, StartDateTime = start.AddHours(1) }
            };
            job.Save();
            Assert.Equal(2, QuartzScheduler.Current.GetTriggersOfJob(job.Key).Result.Count);
        }
    }
}
