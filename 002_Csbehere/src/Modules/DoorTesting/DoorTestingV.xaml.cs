/*
 * Registers the door test module under Provoz with simple access; the view hands every controller,
 * sorted by name, to DoorTestingVM.
 */
using Lantavex.UI.Desktop;
using System.Linq;
using System.Windows;
using CSBeHereEFModel;

namespace Csbehere.Modules.DoorTesting
{
    class DoorTestingModuleInfo : ModuleInfoAttribute
    {
        public DoorTestingModuleInfo() : base("DoorTesting", TreePositions.Provoz, "Test dveří", AccessLevelNames.Simple) { }
    }

    /// <summary>
    /// View modulu pro tesovani vsech dveri nebo oteviracich mechanismu
    /// </summary>
    [DoorTestingModuleInfo]
    public partial class DoorTestingV : UserModule
    {
        public DoorTestingV()
        {
            InitializeComponent();
            using var ctx = new CsbehereDbContext();
            // ToList loads the controllers before the context is disposed at the end of the
            // constructor.
            DataContext = new DoorTestingVM(ctx.controllers.OrderBy(c => c.name).ToList());
        }
    }
}
