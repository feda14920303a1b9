using System;

namespace MilaLio.Scheduling
{
	/// <summary>
	/// Marks a property of an AJobVMBase kept in the job data; ParameterName is the name of the
	/// job's DoJob parameter that receives it.
	/// </summary>
	[AttributeUsage(AttributeTargets.Property)]
	public class JobParamAttribute : Attribute
	{
		public string ParameterName { get; set; }
	}
}
