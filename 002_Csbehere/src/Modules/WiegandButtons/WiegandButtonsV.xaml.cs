using Lantavex.UI.Desktop;

namespace Csbehere.Modules.WiegandButtons
{
    class WiegandButtonsModuleInfo : ModuleInfoAttribute
    {
        public WiegandButtonsModuleInfo() : base("WiegandButtons", TreePositions.BazovaData.Prostredi, "Wiegand tlačítka", AccessLevelNames.Simple) { }
    }

    [WiegandButtonsModuleInfo]
    public partial class WiegandButtonsV : UserControlBase
    {
        public WiegandButtonsV()
        {
            InitializeComponent();
            DataContext = new WiegandButtonsVM();
        }
    }
}
