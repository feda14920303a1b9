using System;
using System.Collections.Generic;
using System.ComponentModel;
using System.Globalization;
using System.Linq;
using System.Reflection;
using Lantavex.Base;
using Quartz;

namespace MilaLio.Scheduling
{
	/// <summary>
	/// Parameters of a job editor: each property marked JobParam is kept in the job data as text
	/// (invariant culture, null as an empty string) under its ParameterName.
	/// </summary>
	public abstract class AJobVMBase : VMBase, IPersistableModel
	{
		public virtual IEnumerable<string> ValidationErrors => Enumerable.Empty<string>();

		private IEnumerable<(PropertyInfo property, string name)> JobParams =>
			GetType().GetProperties()
				.Select(p => (p, p.GetCustomAttribute<JobParamAttribute>()?.ParameterName))
				.Where(p => p.Item2 != null);

		public bool LoadFrom(JobDataMap map)
		{
			foreach (var (property, name) in JobParams)
			{
				if (map.TryGetValue(name, out object value))
					property.SetValue(this, value as string == "" ? null : TypeDescriptor.GetConverter(property.PropertyType).ConvertFromInvariantString((string)value));
			}
			return true;
		}

		public bool SaveTo(JobDataMap map)
		{
			foreach (var (property, name) in JobParams)
				map.Put(name, Convert.ToString(property.GetValue(this), CultureInfo.InvariantCulture));
			return true;
		}
	}
}
