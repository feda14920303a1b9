using Csbehere.Properties;
using Lantavex.UI.Desktop;
using MilaLio.Const;

namespace Csbehere.Modules.MonthSaldos
{
    class MonthSaldosModuleInfo : ModuleInfoAttribute
    {
        public MonthSaldosModuleInfo() : base(ModuleNames.MONTH_SALDOS, TreePositions.Vyhodnoceni.Prehledy, Labels.MesicniPrehledSalda, AccessLevelNames.Simple) { }
    }

    [MonthSaldosModuleInfo]
    public partial class MonthSaldosV : UserModule
    {
        public MonthSaldosV()
        {
            InitializeComponent();
            DataContext = new MonthSaldosVM(maingrid);
        }
    }
}
