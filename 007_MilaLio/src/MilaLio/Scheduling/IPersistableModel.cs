/*
 * A model that loads and saves itself through a Quartz JobDataMap and reports validation errors.
 */
using System.Collections.Generic;
using Csbehere.Utils;
using Quartz;

namespace MilaLio.Scheduling
{
	public interface IPersistableModel {
		IEnumerable<string> ValidationErrors { get; }

		bool LoadFrom(JobDataMap map);
		bool SaveTo(JobDataMap map);
	}
}
