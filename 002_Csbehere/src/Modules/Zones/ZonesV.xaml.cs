/*
 * Table module for zones. The attribute classes describe the module and mark the view with
 * ItemShower for zone, and the view passes its grid to ZonesVM. ZonesVM loads zones with their
 * areas, ordered by name, and confirms deletion with a yes/no box.
 */
using System.Windows.Controls;
using CSBeHereEFModel;
using System.Windows;
using CSBeHereEFPlus;
using System.Collections.ObjectModel;
using System.Linq;
using Csbehere.Properties;
using System.Windows.Threading;
using Lantavex.UI.Generic;
using Lantavex.UI.Desktop;
using Labels = Csbehere.Properties.Labels;
using Z.EntityFramework.Plus;

namespace Csbehere.Modules.Zones
{
	/// <summary>
	///   <para>Interaction logic for ZonesV.xaml</para>
	/// </summary>
	internal class ZonesModuleInfo
		: ModuleInfoAttribute
	{

		public ZonesModuleInfo()
			: base(
				  "Zones",
				  TreePositions.BazovaData.Prostredi,
				  Labels.Zony,
				  AccessLevelNames.FullAndReadOnly)
		{ }
	}

	[ZonesModuleInfo]
	[Csbehere.Utils.ItemShower(typeof(zone))]
	public partial class ZonesV
		: UserControl
	{

		public ZonesV()
		{
			InitializeComponent();
			DataContext = new ZonesVM(maingrid);
		}
	}

    public class ZonesVM
        : TableVMBaseNew
        <
            zone,
            SimpleEntityFactory<zone>,
            ZoneV,
            ZoneVM,
            CanDeleteResult
        >
    {

        public ZonesVM(DataGrid maingrid)
        : base(maingrid)
        { }

        protected override void FillItems()
        {
            using (var c = new CsbehereDbContext())
            {
                // IncludeOptimized loads each zone's areas in the same pass. This is needed
                // because the context is disposed before the items are used.
                Items = new ObservableCollection<zone>(
                    c.zones
                    .IncludeOptimized(z => z.areas)
                    .OrderBy(z => z.name));
            }
        }


        protected override string GenericTitle
        {
            get { return Labels.Zony; }
        }
        
        /// <summary>
        /// Wraps the user's answer: Yes gives a CanDeleteResult built from true, and any other
        /// answer gives one built from false. The message is VazneOdstranitZonuy formatted with the
        /// selected names joined by commas.
        /// </summary>
        protected override CanDeleteResult DeleteWarning() =>
            new CanDeleteResult(
                MessageBox.Show(
                    string.Format(Csbehere.Properties.Labels.VazneOdstranitZonuy,
                        string.Join(", ", SelectedItemsTyped.Select(i => i.name))),
                    Csbehere.Properties.Labels.OdstraneniZony,
                    MessageBoxButton.YesNo, MessageBoxImage.Exclamation) == MessageBoxResult.Yes);
    }
}
