/*
 * Registers this WPF control as a user module through the UDPCommModuleInfo attribute, and binds
 * it to a UDPCommunicationLogVM built around its maingrid DataGrid.
 */
using System.Windows.Controls;
using Lantavex.UI.Desktop;

namespace Csbehere.Modules.UDPCommunicationLog
{
    class UDPCommModuleInfo : ModuleInfoAttribute
    {
        public UDPCommModuleInfo()
            : base("UDPCommunicationLog", TreePositions.Vyhodnoceni.Prehledy, "UDP protokol", AccessLevelNames.Simple)
        { }
    }

    [UDPCommModuleInfo]
    public partial class UDPCommunicationLogV : UserModule
    {
        public UDPCommunicationLogV()
        {
            InitializeComponent();
            // InitializeComponent must run first, because maingrid is only assigned once the XAML
            // is loaded.
            DataContext = new UDPCommunicationLogVM(maingrid);
        }
	}
}
