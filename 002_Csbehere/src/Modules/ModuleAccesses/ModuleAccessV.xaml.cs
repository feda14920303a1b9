using Lantavex.UI.Desktop;

namespace Csbehere.Modules.ModuleAccesses
{
    /// <summary>
    /// Interaction logic for ModuleAccessV.xaml
    /// </summary>
    public partial class ModuleAccessV : UserControlBase
    {
        public ModuleAccessV() : base()
        {
            InitializeComponent();
        }
    }
}
