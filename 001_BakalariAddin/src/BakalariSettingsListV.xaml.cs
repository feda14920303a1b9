/*
 * Code-behind for a user control that builds its view-model from the XAML-named grid.
 */
using System.Windows;
using System.Windows.Controls;

using Lantavex.UI.Desktop;

using Csbehere.Modules;

namespace BakalariAddin
{

    [BakalariIntegrationManagementModuleInfo]
    public partial class BakalariSettingsListV : UserControl
    {
        public BakalariSettingsListV()
        {
            InitializeComponent();
            // InitializeComponent must run first, because it assigns maingrid, which would
            // otherwise be null here.
            this.DataContext = new BakalariSettingsListVM(maingrid);
        }
    }
}
