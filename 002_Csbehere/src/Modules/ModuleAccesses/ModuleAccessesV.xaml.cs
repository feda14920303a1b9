/*
 * Code-behind for the module access list view; its DataContext is a ModuleAccessesVM working on
 * the view's maingrid.
 */
using Lantavex.UI.Desktop;
using System.Windows.Controls;

namespace Csbehere.Modules.ModuleAccesses
{
    /// <summary>
    /// Interaction logic for ModuleAccessesV.xaml
    /// </summary>
    [ModuleAccessesModuleInfo()]
    public partial class ModuleAccessesV : UserControl
    {
        public ModuleAccessesV()
        {
            InitializeComponent();
            DataContext = new ModuleAccessesVM(this.maingrid);
        }
    }

}
