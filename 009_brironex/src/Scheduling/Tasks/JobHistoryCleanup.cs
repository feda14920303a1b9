using CSBeHereEFModel;
using System;

namespace brironex.Scheduling.Tasks
{
    /// <summary>
    /// Removes the runs of scheduled jobs (executioninfoes, with their exceptions) older than
    /// DaysKept, once a day.
    /// </summary>
    class JobHistoryCleanup : AScheduledTask
    {
        const int DaysKept = 30;

        public JobHistoryCleanup() : base(TimeSpan.FromDays(1))
        {
        }

        protected override void ScheduledTask(DateTime executionStartedAt)
        {
            using var db = new CsbehereDbContext();
            db.deletejobhistory(DaysKept);
        }
    }
}
