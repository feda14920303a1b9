/*
 * Hosts the maintenance view, tagged with the maintenance module attribute, and gives it a new
 * MaintenanceVM as its data context when it is constructed.
 */
using System.Windows.Controls;
using Lantavex.UI.Desktop;

namespace Csbehere.Modules.Maintenance
{
    /// <summary>
    /// Interaction logic for MaintenanceV.xaml
    /// </summary>
    [MaintenanceModuleInfo]
    public partial class MaintenanceV : UserControl
    {
        public MaintenanceV()
        {
            InitializeComponent();
            DataContext = new MaintenanceVM();
        }
    }
}
