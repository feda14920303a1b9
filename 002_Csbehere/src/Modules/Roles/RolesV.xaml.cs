using System.Collections.ObjectModel;
using System.Linq;
using System.Windows;
using System.Windows.Controls;
using CSBeHereEFModel;
using Lantavex.UI.Desktop;
using MilaLio.Const;

namespace Csbehere.Modules.Roles
{
    class RolesModuleInfo : ModuleInfoAttribute
    {
        public RolesModuleInfo() : base(ModuleNames.ROLES, TreePositions.BazovaData.Lide, "Role", AccessLevelNames.FullAndReadOnly) { }
    }

    [RolesModuleInfo]
    public partial class RolesV : UserControl
    {
        public RolesV()
        {
            InitializeComponent();
            DataContext = new RolesVM(maingrid);
        }
    }

    public class RolesVM : TableVMBase<role, RoleV, RoleVM>
    {
        public RolesVM(DataGrid maingrid) : base(maingrid) { }

        protected override string GenericTitle => "Role";

        protected override void FillItems()
        {
            using var ctx = new CsbehereDbContext();
            Items = new ObservableCollection<role>(ctx.roles.OrderBy(r => r.name));
        }

        protected override bool DeleteWarning()
            => MessageBox.Show($"Opravdu odstranit role {string.Join(", ", SelectedItemsTyped.Select(r => r.name))}?", "Odstranění rolí",
                MessageBoxButton.YesNo, MessageBoxImage.Exclamation) == MessageBoxResult.Yes;
    }
}
