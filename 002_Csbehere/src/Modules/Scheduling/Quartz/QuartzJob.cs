/*
 * Wraps one Quartz job key. Its job detail and triggers are fetched from the shared
 * QuartzScheduler.Current on first access and then cached. The previous and next fire times are
 * aggregated over the cached triggers, so they reflect the scheduler state at the first read of
 * Triggers.
 */
using System;
using System.Collections.Generic;
using System.Linq;
using Quartz;
using MilaLio.Scheduling;

namespace Csbehere.Modules.Scheduling.Quartz
{
    public class QuartzJob
    {
        public JobKey Key { get; private set; }
        public QuartzJobGroup Group { get; private set; }
        private IJobDetail _detail;
        /// <summary>
        /// Blocks on the async scheduler call through Result, so the scheduler must already be
        /// built before this is first read.
        /// </summary>
        public IJobDetail Detail => _detail ?? (_detail = QuartzScheduler.Current.GetJobDetail(Key).Result);
        
        public string Description => Detail?.Description;
        private List<QuartzTrigger> _triggers;

        /// <summary>
        /// Max and Min over nullable dates skip nulls and return null when the job has no triggers.
        /// </summary>
        public DateTime? PreviousFireTime => Triggers.Max(t => t.PreviousFireTime);
        public DateTime? NextFireTime => Triggers.Min(t => t.NextFireTime);

        public string Name => Key.Name;
        public QuartzJob(JobKey jobKey)
        {
            Key = jobKey;
            // Creates a new group wrapper from the key's group name instead of sharing an existing
            // one.
            Group = new QuartzJobGroup(jobKey.Group);
        }
        public QuartzJob(QuartzJobGroup group, JobKey jobKey)
        {
            Group = group;
            Key = jobKey;
        }
        /// <summary>
        /// ToList materializes the triggers so each QuartzTrigger is created once, with this job as
        /// its parent.
        /// </summary>
        public IEnumerable<QuartzTrigger> Triggers => _triggers ?? (_triggers = GetTriggers().ToList());
        private IEnumerable<QuartzTrigger> GetTriggers()
        {
            return QuartzScheduler.Current.GetTriggersOfJob(Key).Result.Select(t => new QuartzTrigger(this, t));
        }
    }
}
