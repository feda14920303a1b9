using CSBeHereEFModel;
using System;

namespace brironex.Scheduling.Tasks
{
    /// <summary>
    /// Removes the controller communication log older than deleteoldudpdata keeps, once a day.
    /// </summary>
    class UdpDataCleanup : AScheduledTask
    {
        public UdpDataCleanup() : base(TimeSpan.FromDays(1))
        {
        }

        protected override void ScheduledTask(DateTime executionStartedAt)
        {
            using var db = new CsbehereDbContext();
            db.deleteoldudpdata();
        }
    }
}
