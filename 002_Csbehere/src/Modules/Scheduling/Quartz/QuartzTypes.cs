using System;
using MilaLio.Scheduling;
using Quartz;

namespace Csbehere.Modules.Scheduling.Quartz
{
    /// <summary>
    /// A kind of planned action: the job the scheduler runs, its name and the view of its parameters.
    /// </summary>
    public class JobAction
    {
        public Type JobType { get; set; }
        public string Name { get; set; }
        public Type ViewType { get; set; }
    }

    public enum JobState { Unknown, LoadingFailed, New, Expired, OK, NotFoundInQuartz }

    public enum ScheduleType { Interval, Day, Week, Month }

    public class QuartzJobGroup
    {
        public QuartzJobGroup(string name) => Name = name;

        public string Name { get; }
    }

    /// <summary>
    /// A trigger of the scheduler, its times in local time.
    /// </summary>
    public class QuartzTrigger
    {
        public QuartzTrigger(TriggerKey key)
        {
            Key = key;
            Trigger = QuartzScheduler.Current.GetTrigger(key).Result;
        }

        public QuartzTrigger(QuartzJob job, ITrigger trigger)
        {
            Job = job;
            Key = trigger.Key;
            Trigger = trigger;
        }

        public QuartzJob Job { get; }
        public TriggerKey Key { get; }
        public ITrigger Trigger { get; }

        public DateTime StartTime => Trigger.StartTimeUtc.LocalDateTime;
        public DateTime? NextFireTime => Trigger.GetNextFireTimeUtc()?.LocalDateTime;
        public DateTime? PreviousFireTime => Trigger.GetPreviousFireTimeUtc()?.LocalDateTime;
    }
}
