/*
 * Provides the edit view and view model for a single device group, using dbctx and CurrentItem
 * from ItemVMBase. The view model lazily lists devices outside the group, all activities marked
 * passpresence in their normal order, and the group's current activities. MoveHere moves a device
 * into the group and removes it from the outside list. Save rewrites the group's activity links so
 * that each activity's position in DevActivities becomes its priority.
 */
using Lantavex.Base;
using Lantavex.UI.Desktop;
using Lantavex.UI.Generic;
using CSBeHereEFModel;
using System.Collections.Generic;
using System.Collections.ObjectModel;
using System.Linq;

namespace Csbehere.Modules.DeviceGroups {
    public partial class DeviceGroupV : UserControlBase {
        public DeviceGroupV() {
            InitializeComponent();
        }
    }
    public class DeviceGroupVM : ItemVMBase<devicegroup> {
        private ObservableCollection<authentdevice> _notGroupDeviceDevices;
        /// <summary>
        /// Loaded on first read, excluding devices whose devicegroupid already equals this group's.
        /// </summary>
        public ICollection<authentdevice> NotGroupDeviceDevices => _notGroupDeviceDevices ??
                (_notGroupDeviceDevices = new ObservableCollection<authentdevice>(dbctx.authentdevices.Where(a => a.devicegroupid != CurrentItem.devicegroupid)));

        private ObservableCollection<activity> _allActivities;
        private ObservableCollection<activity> _devActivities;

        public ObservableCollection<activity> AllActivities =>
                _allActivities ?? (_allActivities = new ObservableCollection<activity>(
                    dbctx.activities.Where(a => a.passpresence).OrderBy(a => a.normalordering)));
        public ObservableCollection<activity> DevActivities =>
                _devActivities ?? (_devActivities = new ObservableCollection<activity>(CurrentItem.devgroupactivities.Select(d => d.activity)));

        public RelayCommand<authentdevice> MoveHere
            => _moveHere ?? (_moveHere = new RelayCommand<authentdevice>(ad => {
                CurrentItem.authentdevices.Add(ad);
                // Removing the device keeps the displayed list of outside devices in step with the
                // group's collection.
                _notGroupDeviceDevices.Remove(ad);
            }));
        private RelayCommand<authentdevice> _moveHere;
        public override string TabTitle => "Skupina zařízení: " + CurrentItem.name;

        protected override bool Save() {
            // The links are rebuilt from scratch, so reordering or removing entries in
            // DevActivities takes effect. For example, the order [A, B, C] is saved with
            // priorities 0, 1 and 2.
            CurrentItem.devgroupactivities.Clear();
            for(short i = 0; i < DevActivities.Count; i++) {
                CurrentItem.devgroupactivities.Add(new devgroupactivity { activity = DevActivities[i], priority = i });
            }
            return base.Save();
        }
    }
}
