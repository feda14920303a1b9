using System;
using System.ComponentModel;
using System.Threading.Tasks;
using CSBeHereEFModel;
using Quartz;

namespace MilaLio.Scheduling
{
	/// <summary>
	/// A job run by the scheduler. Its key name is the scheduledjobid and its triggers are numbered
	/// 0, 1, 2… (see JobVM.Save); each run is written to executioninfo, and an exception also to
	/// exceptionlog.
	/// </summary>
	public abstract class AJobBase : IJob
	{
		protected abstract (bool success, string message) Run(JobDataMap map);

		public Task Execute(IJobExecutionContext context)
		{
			var info = new executioninfo
			{
				scheduledjobid = int.Parse(context.JobDetail.Key.Name),
				start = DateTime.Now,
				scheduled = context.ScheduledFireTimeUtc?.LocalDateTime,
				triggerno = int.TryParse(context.Trigger.Key.Name, out int triggerno) ? triggerno : (int?)null
			};
			try
			{
				(info.success, info.result) = Run(context.MergedJobDataMap);
			}
			catch (Exception ex)
			{
				info.success = false;
				info.result = ex.Message;
				info.exceptionlog = new exceptionlog
				{
					exdatetime = DateTime.Now,
					msg = ex.Message,
					exceptionlog1 = ex.ToString(),
					computername = Environment.MachineName
				};
			}
			info.finish = DateTime.Now;
			using (var ctx = new CsbehereDbContext())
			{
				ctx.executioninfoes.Add(info);
				ctx.SaveChanges();
			}
			return Task.CompletedTask;
		}

		/// <summary>
		/// The job data entry named like parameter no. index of the DoJob(signature) that the job
		/// overrides. Entries are strings (AJobVMBase.SaveTo); an empty or missing one gives default(T).
		/// </summary>
		protected T Parameter<T>(JobDataMap map, int index, params Type[] signature)
		{
			string name = GetType().GetMethod("DoJob", signature).GetParameters()[index].Name;
			if (!map.TryGetValue(name, out object value) || value == null || value as string == "")
				return default(T);
			return value is string s ? (T)TypeDescriptor.GetConverter(typeof(T)).ConvertFromInvariantString(s) : (T)value;
		}
	}

	public abstract class ATypedBase : AJobBase
	{
		public abstract (bool success, string message) DoJob();

		protected override (bool success, string message) Run(JobDataMap map) => DoJob();
	}

	public abstract class ATypedBase<T1> : AJobBase
	{
		public abstract (bool success, string message) DoJob(T1 p1);

		protected override (bool success, string message) Run(JobDataMap map) =>
			DoJob(Parameter<T1>(map, 0, typeof(T1)));
	}

	public abstract class ATypedBase<T1, T2> : AJobBase
	{
		public abstract (bool success, string message) DoJob(T1 p1, T2 p2);

		protected override (bool success, string message) Run(JobDataMap map) =>
			DoJob(Parameter<T1>(map, 0, typeof(T1), typeof(T2)), Parameter<T2>(map, 1, typeof(T1), typeof(T2)));
	}
}
