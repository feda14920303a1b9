/*
 * Table screen for device groups that loads them ordered by name, uses DeviceGroupV and
 * DeviceGroupVM for single items through TableVMBase, and asks for confirmation before deleting.
 */
using Lantavex.UI.Desktop;
using Csbehere.Utils;
using CSBeHereEFModel;
using System.Collections.ObjectModel;
using System.Data.Entity;
using System.Linq;
using System.Windows;
using System.Windows.Controls;

namespace Csbehere.Modules.DeviceGroups {
    [DeviceGroupsModuleInfo]
    [ItemShowerAttribute(typeof(devicegroup))]
    public partial class DeviceGroupsV : UserControl {
        public DeviceGroupsV() {
            InitializeComponent();
            DataContext = new DeviceGroupsVM(maingrid);
        }
    }

    public class DeviceGroupsVM : TableVMBase<devicegroup, DeviceGroupV, DeviceGroupVM> {
        protected override string GenericTitle { get; } = "Skupiny zařízení";

        public DeviceGroupsVM(DataGrid maingrid) : base(maingrid) { }

        protected override void FillItems() {
            // The context is disposed after loading, so authentdevices must be included eagerly
            // because lazy loading cannot run on a disposed context.
            using (CsbehereDbContext dbctx = new CsbehereDbContext()) {
                Items = new ObservableCollection<devicegroup>(
                    dbctx.devicegroups
                    .Include(d => d.authentdevices)
                    .OrderBy(dg => dg.name));
            }
        }

        /// <summary>
        /// The prompt lists the selected names joined by commas, for example "A, B". Deletion goes
        /// ahead only when the user answers Yes.
        /// </summary>
        protected override bool DeleteWarning()
            => MessageBox.Show(
                $"Opravdu si přejete odstranit skupinu/y {string.Join(", ", SelectedItemsTyped.Select(i => i.name))}?",
                "Odstranění skupiny zařízení",
                MessageBoxButton.YesNo,
                MessageBoxImage.Exclamation) == MessageBoxResult.Yes;
    }
}
