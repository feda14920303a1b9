using Lantavex.UI.Desktop;
using System.Windows.Controls;

namespace Csbehere.Modules.DayOverview {
    class DayOverviewModuleInfo : ModuleInfoAttribute {
        public DayOverviewModuleInfo() : base(
            moduleName: nameof(DayOverview),
            position: TreePositions.Vyhodnoceni.Prehledy,
            name: Properties.Labels.TAB_DAY_View,
            accessLevelName: AccessLevelNames.Simple) { }
    }

    [DayOverviewModuleInfo]
    public partial class DayOverview : UserControl {
        public DayOverview() {
            InitializeComponent();
            // Each instance of the control gets its own view model, and a new one reloads today's
            // data.
            DataContext = new DayOverviewVM();
        }
    }
}
