using System;
using System.Linq;
using Quartz;
using Quartz.Spi;

namespace brironex.Scheduling
{
    /// <summary>
    /// The desktop stores a job by its abstract type (MilaLio.Scheduling.Jobs.*); the server runs
    /// the one class of this assembly that derives from it. A concrete job type runs as it is.
    /// </summary>
    class JobFactory : IJobFactory
    {
        public IJob NewJob(TriggerFiredBundle bundle, IScheduler scheduler)
        {
            Type jobtype = bundle.JobDetail.JobType;
            if (jobtype.IsAbstract)
                jobtype = typeof(JobFactory).Assembly.GetTypes().Single(t => !t.IsAbstract && jobtype.IsAssignableFrom(t));
            return (IJob)Activator.CreateInstance(jobtype);
        }

        public void ReturnJob(IJob job)
        {
        }
    }
}
