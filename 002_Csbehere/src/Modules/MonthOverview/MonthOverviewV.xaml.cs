/*
 * Registers the month overview view as a module under TreePositions.Vyhodnoceni.Prehledy with the
 * caption Labels.TAB_MONTH_View and simple access levels, and gives each new view a new
 * MonthOverviewVM.
 */
using Csbehere.Properties;
using Lantavex.UI.Desktop;
using MilaLio.Const;

namespace Csbehere.Modules.MonthOverview
{
    class MonthOverviewModuleInfo : ModuleInfoAttribute
    {
        public MonthOverviewModuleInfo() : base(ModuleNames.MONTH_OVERVIEW, TreePositions.Vyhodnoceni.Prehledy, Labels.TAB_MONTH_View, AccessLevelNames.Simple) { }
    }

    [MonthOverviewModuleInfo]
    public partial class MonthOverviewV : UserModule
    {
        public MonthOverviewV()
        {
            InitializeComponent();
            DataContext = new MonthOverviewVM();
        }
    }
}
