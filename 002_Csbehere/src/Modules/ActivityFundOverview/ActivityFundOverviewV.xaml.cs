/*
 * Code-behind for the activity fund overview module. The constructor only loads the XAML, and the
 * attribute registers the module under the overview tree position with a fixed title and the
 * Simple access level.
 */
using AvalonDock.Controls;
using Lantavex.Base;
using Lantavex.UI.Desktop;
using Csbehere.Utils;
using Csbehere.Utils.Custom;
using MilaLio.Data;
using MilaLio.Logging;
using System.Windows;
using System.Windows.Controls;

namespace Csbehere.Modules.ActivityFundOverview
{
	[ActivityFundOverviewModuleInfo]
	public partial class ActivityFundOverviewV : UserModule
	{
		public ActivityFundOverviewV()
		{
			InitializeComponent();
		}
	}

	class ActivityFundOverviewModuleInfoAttribute : ModuleInfoAttribute
	{
		public ActivityFundOverviewModuleInfoAttribute() : base("ActivityFundOverview", TreePositions.Vyhodnoceni.Prehledy, "Přehled fondů aktivit", AccessLevelNames.Simple) { }
	}
}
