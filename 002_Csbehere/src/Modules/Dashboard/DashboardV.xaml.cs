/*
 * Registers the dashboard in the module tree with a caption taken from the application resources,
 * and while the view is on screen it asks its view model once per second to recompute today's
 * presence. The timer is created once in the constructor. Its tick handler is attached and the
 * timer started on Loaded, then detached and stopped on Unloaded, so each Loaded/Unloaded pair
 * adds and removes exactly one handler.
 */
using Lantavex.UI.Desktop;
using System;
using System.Windows;
using System.Windows.Controls;
using System.Windows.Threading;

namespace Csbehere.Modules.Dashboard {
    class DashboardModuleInfo : ModuleInfoAttribute {
        public DashboardModuleInfo() : base(
            modulename: nameof(Dashboard),
            atreepos: TreePositions.Provoz,
            acaption: (string)Application.Current.FindResource("Label_dashboard"),
            aaccesslevelnames: AccessLevelNames.Simple) { }
    }

    [DashboardModuleInfo]
	public partial class DashboardV : UserModule {
        private readonly DashboardVM vm;
        /// <summary>
        /// A DispatcherTimer ticks on the UI thread, so the view model can update bound properties
        /// from the tick without marshalling.
        /// </summary>
        private readonly DispatcherTimer _updateTimeTimer;

        public DashboardV() {
			InitializeComponent();
            this.DataContext = vm = new DashboardVM();
            _updateTimeTimer = new DispatcherTimer {
                Interval = TimeSpan.FromSeconds(1)
            };
            Unloaded += DashboardV_Unloaded;
            Loaded += DashboardV_Loaded;
        }

        private void DashboardV_Unloaded(object sender, RoutedEventArgs e) {
            _updateTimeTimer.Tick -= _updateTimeTimer_Tick;
            _updateTimeTimer.Stop();
        }

        private void DashboardV_Loaded(object sender, RoutedEventArgs e) {
            _updateTimeTimer.Tick += _updateTimeTimer_Tick;
            _updateTimeTimer.Start();
        }

        private void _updateTimeTimer_Tick(object sender, EventArgs e) {
            vm.UpdateTodayPresence();
        }
    }

    class TitleTimeSpanAndNullableDays {
        public string Title { get; set; }
        public TimeSpan Timespan { get; set; }
        public double? Days { get; set; }
    }
}
