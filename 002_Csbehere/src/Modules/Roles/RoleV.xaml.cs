using System.Windows.Controls;
using Lantavex.UI.Desktop;

namespace Csbehere.Modules.Roles
{
    public partial class RoleV : UserControlBase
    {
        public RoleV()
        {
            InitializeComponent();
        }

        private void KeepVacationIntervals_AddingNewItem(object sender, AddingNewItemEventArgs e) => ((RoleVM)DataContext).NewKeepVacationInterval(sender, e);
    }
}
