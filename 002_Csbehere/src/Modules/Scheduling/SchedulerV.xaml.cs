/*
 * The module's view builds its XAML tree, then binds a SchedulerVM that is given the main grid.
 */
namespace Csbehere.Modules.Scheduling {
    using System.Windows.Controls;

    [SchedulerModuleInfo]
    public partial class SchedulerV : UserControl {
        public SchedulerV() {
            InitializeComponent();
            this.DataContext = new SchedulerVM(this.maingrid);
        }
    }
}
