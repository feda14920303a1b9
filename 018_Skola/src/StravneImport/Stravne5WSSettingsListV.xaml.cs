/*
 * Registers a module that lists Stravne5WSSettings rows for editing. The view passes its maingrid
 * to the list view model, which TableVMBaseNew parameterizes with the factory, editor view, editor
 * view model and CanDeleteResult types. FillItems loads the rows ordered by name in a short-lived
 * context, and DeleteWarning asks the user to confirm before a row is removed.
 */
using System.Linq;
using System.Windows;
using System.Windows.Controls;
using Lantavex.UI.Desktop;
using Csbehere.Modules;
using Csbehere.Properties;
using System.Data.Entity;
using CSBeHereEFModel;
using Csbehere;

namespace Skola.StravneImport
{
    /// <summary>
    /// Module registration under the key "Stravne5WSSettings" in the Addiny tree position with
    /// Simple access.
    /// </summary>
    internal class Stravne5WSSettingsModuleInfo : ModuleInfoAttribute
    {
        public Stravne5WSSettingsModuleInfo()
            : base("Stravne5WSSettings", Csbehere.Modules.TreePositions.Addiny, "Integrace Stravné 5 (webservice)", AccessLevelNames.Simple, null)
        {

        }
    }

    /// <summary>
    /// Interakční logika pro Stravne5WSSettingsListV.xaml
    /// </summary>
    [Stravne5WSSettingsModuleInfo()]
    public partial class Stravne5WSSettingsListV : UserControl
    {
        public Stravne5WSSettingsListV()
        {
            InitializeComponent();

            this.DataContext = new Stravne5WSSettingsListVM(this.maingrid);
        }
    }

    class Stravne5WSSettingsListVM: TableVMBaseNew<Stravne5WSSettings, Stravne5WSSettingsFactory, Stravne5WSSettingsV, Stravne5WSSettingsVM, CanDeleteResult>
    {
        public Stravne5WSSettingsListVM(DataGrid maingrid): base(maingrid)
        {
        }

        protected override void FillItems()
        {
            using (CsbehereDbContext ctx = new CsbehereDbContext())
            {
                // Person id sets and teams are loaded first into the same context, so that related
                // entities of the settings are already present when the settings are read.
                ctx.persidsets.Load();
                ctx.teams.Load();
                // The ObservableCollection constructor enumerates the query while the context is
                // still open. The context is disposed after the using block ends.
                this.Items = new System.Collections.ObjectModel.ObservableCollection<Stravne5WSSettings>(ctx.Stravne5WSSettings.OrderBy(a => a.name));
            }
        }

        protected override string GenericTitle
        {
            get
            {
                return "Integrace Stravné 5 (webservice)";
            }
        }


        protected override CanDeleteResult DeleteWarning()
        {
            // Only a Yes answer allows deletion, and closing the box counts as No.
            if (MessageBox.Show("Opravdu odstranit nastavení?", "Odstranit nastavení", MessageBoxButton.YesNo, MessageBoxImage.Warning) == MessageBoxResult.Yes)
                return new CanDeleteResult(true);
            return new CanDeleteResult(false);
        }
    }
}
