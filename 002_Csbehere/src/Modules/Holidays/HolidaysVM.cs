/*
 * Lists holidays in a grid and asks for confirmation before deleting the selected ones.
 * TableVMBase's type arguments tie the list to HolidayV and HolidayVM.
 */
using Csbehere.CommonControls;
using CSBeHereEFModel;
using MilaLio.Modules;
using Lantavex.UI.Desktop;
using System.Collections.ObjectModel;
using System.Data.Entity;
using System.Linq;
using System.Windows;

namespace Csbehere.Modules.Holidays
{
    class HolidaysVM : TableVMBase<holiday, HolidayV, HolidayVM>
    {
        public HolidaysVM(System.Windows.Controls.DataGrid maingrid) : base(maingrid)
        {
        }

        /// <summary>
        /// Loads holidays with their activity in a short-lived context ordered by date, so
        /// the rows are detached.
        /// </summary>
        protected override void FillItems()
        {
            using var csbctx = new CsbehereDbContext();
            // Include loads each activity eagerly, because the context is disposed when the method
            // returns and the activity could not be loaded afterwards.
            Items = new ObservableCollection<holiday>(
                csbctx.holidays.Include(h => h.activity).OrderBy(h => h.dt));
        }

        protected override string GenericTitle => Properties.Labels.Svatky;

        /// <summary>
        /// Selected names are joined with ", ", so picking two holidays puts both names into the
        /// OpravduOdstranitSvatek text; only a Yes answer returns true.
        /// </summary>
        protected override bool DeleteWarning() => MessageBox.Show(string.Format(Properties.Labels.OpravduOdstranitSvatek, string.Join(", ", SelectedItemsTyped.Select(i => i.name)))
                            , Properties.Labels.OdstraneniSvatku, MessageBoxButton.YesNo, MessageBoxImage.Warning) == MessageBoxResult.Yes;
    }
}
