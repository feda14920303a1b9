/*
 * Registers the day overview screen under TreePositions.Vyhodnoceni.Prehledy and gives every
 * control instance its own new DayOverviewVM, so date and filter state are not shared between
 * instances.
 */
using Lantavex.UI.Desktop;
using System.Windows.Controls;

namespace Csbehere.Modules.DayOverview {
    class DayOverviewModuleInfo : ModuleInfoAttribute {
        public DayOverviewModuleInfo() : base(
            modulename: nameof(DayOverview),
            atreepos: TreePositions.Vyhodnoceni.Prehledy,
            acaption: Properties.Labels.TAB_DAY_View,
            aaccesslevelnames: AccessLevelNames.Simple) { }
    }

    [DayOverviewModuleInfo]
    public partial class DayOverview : UserControl {
        public DayOverview() {
            InitializeComponent();
            DataContext = new DayOverviewVM();
        }
    }
}
