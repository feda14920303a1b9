/*
 * Holds a personduty together with a DefaultingDictionary of activityvalues keyed by int. The
 * class has no logic of its own and only carries these two properties so the module can use them
 * as one row.
 */
using MilaLio.Logging;
using Lantavex.Base;
using CSBeHereEFModel;
using Csbehere.CommonControls;
using Csbehere.CompositeConverters;
using MilaLio.Data;
using Csbehere.SpecificControls;
using Csbehere.Converters;
using Lantavex.UI.Generic.FilterMapping;
using Csbehere.Properties;
using Csbehere.Renderers.DataGrids;
using System.Data.Entity;
using System.Windows;
using DataGridExtensions;
using System.Data.Entity.SqlServer;
using Lantavex.UI.Desktop;

namespace Csbehere.Modules.ActivityFundOverview
{
	public class persondutyactivityfunds
	{
		public personduty PersonDuty { get; set; }
		public DefaultingDictionary<int, activityvalues> ActivityValues { get; set; }
	}
}
