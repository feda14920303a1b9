/*
 * Registers StravneImportV as a module through an attribute that gives its name, tree position,
 * label and access level. The view is a plain UserControl.
 */
using Csbehere.Modules;
using Csbehere.Properties;
using Lantavex.UI.Desktop;
using System.Windows.Controls;

namespace Skola.StravneImport {
	class StravneImportModuleInfo : ModuleInfoAttribute {
		public StravneImportModuleInfo()
			: base("StravneImport", TreePositions.Addiny, Csbehere.Properties.Labels.IntegraceSystemuStravne4, AccessLevelNames.Simple) {
		}
	}

	/// <summary>
	/// Interaction logic for StravneImport.xaml
	/// </summary>
	[StravneImportModuleInfo]
	public partial class StravneImportV : UserControl {
	}
}
