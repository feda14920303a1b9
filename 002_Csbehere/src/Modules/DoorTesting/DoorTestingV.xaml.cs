using Lantavex.UI.Desktop;
using System.Windows;

namespace Csbehere.Modules.DoorTesting
{
    /// <summary>
    /// View modulu pro tesovani vsech dveri nebo oteviracich mechanismu
    /// </summary>
    public partial class DoorTestingV : UserModule
    {
        public DoorTestingV()
        {
            // Loads the XAML layout of the module.
            InitializeComponent();
        }
    }
}
