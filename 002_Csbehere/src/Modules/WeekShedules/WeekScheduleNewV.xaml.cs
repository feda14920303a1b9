/*
 * Code-behind that only loads its XAML, next to an empty view model class.
 */
using CSBeHereEFModel;
using Lantavex.UI.Desktop;
using System.Windows;
using System.Windows.Controls;

namespace Csbehere.Modules.WeekShedules {
    public partial class WeekScheduleNewV {
        public WeekScheduleNewV() {
            this.InitializeComponent();
        }

    }

    internal class WeekScheduleNewVM {
        public WeekScheduleNewVM() {
        }
    }
}
