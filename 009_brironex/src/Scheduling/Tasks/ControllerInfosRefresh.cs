using CSBeHereEFModel;
using System;
using System.Linq;

namespace brironex.Scheduling.Tasks
{
    /// <summary>
    /// Gives the listeners the controllers of the database (name, whether being offline is
    /// reported), so that one that never sends anything is known too.
    /// </summary>
    class ControllerInfosRefresh : AScheduledTask
    {
        public ControllerInfosRefresh() : base(TimeSpan.FromMinutes(1))
        {
        }

        protected override void ScheduledTask(DateTime executionStartedAt)
        {
            using var db = new CsbehereDbContext();
            LantavexCommunication.UpdateControllerInfos(db.controllers.ToList());
        }
    }
}
