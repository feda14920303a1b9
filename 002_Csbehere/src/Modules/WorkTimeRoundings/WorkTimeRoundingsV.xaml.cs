/*
 * Table module for worktimerounding records. The attribute class gives its module key, tree
 * position, label and access level, and the view passes its grid to WorkTimeRoundingsVM. The view
 * model loads rows ordered by name and guards deletion with a usage check followed by a
 * confirmation.
 */
using System;
using System.Windows.Controls;
using Lantavex.UI.Generic;
using CSBeHereEFModel;
using Lantavex.UI.Desktop;
using Csbehere.Dialogs.Filters;
using Csbehere.Dialogs;
using CSBeHereEFPlus;
using CSBeHereEFModel.FilterArgs;
using System.Windows;
using WorkTimeRounding = CSBeHereEFModel.worktimerounding;
using Csbehere.Utils;
using System.Collections.ObjectModel;
using System.Collections.Generic;
using System.Linq;
using Csbehere.Modules.TeamUserOrganizer;
using Lantavex.UI.Generic.Extensions;

namespace Csbehere.Modules.WorkTimeRoundings
{
	/// <summary>
	///   <para>Interaction logic for WorkTimeRoundingsV.xaml</para>
	/// </summary>
	internal class WorkTimeRoundingsModuleInfo
		: ModuleInfoAttribute
	{

		public WorkTimeRoundingsModuleInfo()
			: base(
				  "WorkTimeRoundings",
				  TreePositions.BazovaData.Cas,
				  Properties.Labels.ZaokrouhlovaniSmen,
				  AccessLevelNames.FullAndReadOnly)
		{ }
	}

    [WorkTimeRoundingsModuleInfo]
    public partial class WorkTimeRoundingsV
        : UserControl
    {

        public WorkTimeRoundingsV()
        {
            InitializeComponent();
            // The grid reaches TableVMBase through its DataGrid constructor.
            DataContext = new WorkTimeRoundingsVM(maingrid);
        }
    }

    public class WorkTimeRoundingsVM
		: TableVMBase<
			worktimerounding,
            WorkTimeRoundingV,
            WorkTimeRoundingVM>
	{
        protected override string GenericTitle { get; } = "Zaokrouhlování směn";


        public WorkTimeRoundingsVM(DataGrid maingrid)
			: base(maingrid)
		{ }

        protected override bool DeleteCheck(IEnumerable<worktimerounding> items)
        {
            // The ids are copied into a plain list so the query below can translate Contains into
            // an SQL IN list.
            var wtrids =
                items.Select(si => si.worktimeroundingid)
                .ToList();

            using (var dbctx = new CsbehereDbContext())
            {
                var usingentity =
                    dbctx.persons
                    .Where(p => wtrids.Contains(p.worktimeroundingid.Value))
                    .ToList();

                // If any person still references one of the roundings, deletion is refused and
                // those people are named. For example, ids 3 and 5, with one person on 5, give one
                // name and false.
                if (usingentity.Any())
                {
                    MessageBox.Show(
                        "Zaokrouhlení je použito u osob " +
                        string.Join(", ", usingentity.Select(a => a.firstnamelastname)) + ".",
                        "Odstranění zaokrouhlení směny", MessageBoxButton.OK, MessageBoxImage.Hand);
                    return false;
                }
            }

            // Otherwise the user must confirm, and only Yes returns true.
            return MessageBox.Show(
                    "Vážně si přejete odstranit zaokrouhlení směny " +
                    string.Join(", ", SelectedItemsTyped.Select(i => i.name)) + "?",
                    "Odstranění zaokrouhlení směny", MessageBoxButton.YesNo, MessageBoxImage.Exclamation)
                == MessageBoxResult.Yes;
        }

        protected override void FillItems()
        {
			// The ObservableCollection constructor enumerates the query while the context is still
			// open, because the rows are used after it is disposed.
			using (var c = new CsbehereDbContext())
				Items = new ObservableCollection<worktimerounding>(
						c.worktimeroundings
						.OrderBy(wtr => wtr.name));
		}

	}

}
