using System;

namespace MilaLio.Scheduling
{
	/// <summary>
	/// Marks the editor (a UserControl) of a job's parameters: JobType is the job that the scheduler
	/// stores, DisplayName the action's name in the scheduler module.
	/// </summary>
	[AttributeUsage(AttributeTargets.Class)]
	public class JobMetadataAttribute : Attribute
	{
		public Type JobType { get; set; }
		public string DisplayName { get; set; }
	}
}
