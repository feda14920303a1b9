/*
 * Provides the desktop screens for the Škola Online integration add-in. The list view model loads
 * every SOLSetting, and the editor view model drives the two manual actions. Person import runs in
 * steps: check the connection data, read persons, let the user map courses to person groups in a
 * dialog, import, then offer the detailed report. Presence export sends authentications from a
 * window that ends today. Two scheduler job editors let a job pick a setting by id, and the module
 * attribute together with SolModules exposes the management screen to the host.
 */
using CommunityToolkit.Mvvm.ComponentModel;
using Lantavex.Base;
using Lantavex.UI.Desktop;
using Lantavex.UI.Generic;
using CSBeHereEFModel;
using Csbehere;
using Csbehere.AddInInterfaces;
using Csbehere.Modules;
using Csbehere.Properties;
using CSBeHereReports;
using MilaLio.Scheduling.Jobs;
using MilaLio.Scheduling;
using ImportExportLib;
using ImportExportLib.Sol;
using System;
using System.Collections.Generic;
using System.Data.Entity;
using System.Linq;
using System.Windows;
using System.Windows.Controls;

namespace SolAddin
{
    #region Controllers

    #region Integration UI

    [SolIntegrationManagementModuleInfo]
    public partial class SOLListV
    {
        public SOLListV()
        {
            // InitializeComponent must run first, because maingrid is a field that the XAML
            // creates and it is null before this call.
            InitializeComponent();
            DataContext = new SOLListVM(maingrid);
        }
    }

    class SOLListVM : TableVMBaseNew<SOLSetting, SOLSettingFactory, SolIntegrationManagement, SolIntegrationManagementVM, CanDeleteResult>
    {
        public SOLListVM(DataGrid maingrid) : base(maingrid) { }

        protected override void FillItems()
        {
            // The context is disposed when this block ends, so persidset is loaded eagerly with
            // Include. The query is also enumerated inside the block by the ObservableCollection
            // constructor, so no query runs against a disposed context.
            using (var dbctx = new CsbehereDbContext())
            {
                this.Items = new System.Collections.ObjectModel.ObservableCollection<SOLSetting>(
                    dbctx.SOLSettings.Include(a => a.persidset)
                    .OrderBy(a => a.name));
            }
        }

        protected override CanDeleteResult DeleteWarning()
        {
            // Only an explicit Yes allows deletion; No or closing the box yields
            // CanDeleteResult(false).
            if (MessageBox.Show("Opravdu odstranit nastavení?", "Odstranit nastavení", MessageBoxButton.YesNo, MessageBoxImage.Warning) == MessageBoxResult.Yes)
                return new CanDeleteResult(true);
            else
                return new CanDeleteResult(false);
        }
        protected override string GenericTitle => "Integrace Škola Online";
    }

    // pro potomky
    public class SOLSettingFactory : SimpleEntityFactory<SOLSetting>
    {
        /// <summary>
        /// Defaults for a new setting: import name, course and chip, presence only, a one-day
        /// export window and the MIVEZO EM chip format.
        /// </summary>
        public override SOLSetting CreateAndRegisterNew(CsbehereDbContext dbctx)
        {
            var item = base.CreateAndRegisterNew(dbctx);
            item.name = "Škola OnLine";
            item.ImportName = true;
            item.ImportCourse = true;
            item.ImportChip = true;
            item.ImportPresenceOnly = true;
            item.DaysToExport = 1;
            item.ChipImportFormat = ChipImportFormat.FlipFull;
            return item;
        }
    }

    public class SolIntegrationManagementVM : ItemVMBaseNew<SOLSetting, SOLSettingFactory>
    {
        RelayCommand<object> _importPersonsCommand;
        /// <summary>
        /// The command is created on first access and then reused. Its CanExecute check is
        /// CanImportPersons, so import stays disabled until the current setting has teams.
        /// </summary>
        public RelayCommand<object> ImportPersonsCommand => _importPersonsCommand ?? (_importPersonsCommand = new RelayCommand<object>(ImportPersons, CanImportPersons));

        RelayCommand<object> _exportPresenceCommand;
        /// <summary>
        /// Unlike import, export has no CanExecute guard.
        /// </summary>
        public RelayCommand<object> ExportPresenceCommand => _exportPresenceCommand ?? (_exportPresenceCommand = new RelayCommand<object>(ExportPresence));
        public SolIntegrationManagementVM(Func<CsbehereDbContext, (SOLSetting, bool)> itemgetter) : base(itemgetter)
        {
            // Loads every person numbering set into this context, so the editor can offer them and
            // Validate can check the selected one.
            dbctx.persidsets.Load();
            // Shares this view model's context and the CurrentItem reference held at construction
            // time.
            ImportPeople = new SolImportPeopleVM(dbctx,CurrentItem);
        }
        public override string TabTitle => "Integrace Škola Online";
        public SolImportPeopleVM ImportPeople { get; }

        void ImportPersons(object o)
        {
            // Stops before any service call if the setting lacks the data needed to connect, and
            // shows the reason that was returned.
            var (ensure, message) = SolFunctions.EnsureConnectionInformation(CurrentItem);
            if (!ensure)
            {
                MessageBox.Show(message);
                return;
            }
            var importedpeople = SolFunctions.ReadPersons(CurrentItem);
            // An empty result ends the import without opening the mapping dialog. The message says
            // the filter may match nothing or the service call may have failed.
            if (importedpeople.Count() == 0)
            {
                MessageBox.Show("Nebyly importovány žádné záznamy. To může být způsobeno, že filtru neodpovídají žádné záznamy a nebo chybou volání služby SOL.");
                return;
            }

            var pgmapping = SolFunctions.CreatePersongroupMap(importedpeople);
            var pgmappingw = new Window() { Content = new CoursePersongroupMap(), DataContext = pgmapping, Width = 300, Height = 350 };
            // The mapping is edited in place through DataContext, so pgmapping already holds the
            // user's choices here. Anything but an explicit confirmation (Cancel, closing) aborts
            // the whole import.
            if (pgmappingw.ShowDialog() != true)
                return;


            // The success flag is not checked; the summary and the optional detailed report are
            // shown either way.
            var (succ, report) = SolFunctions.ImportPeople(CurrentItem, importedpeople, pgmapping, true);
            if (MessageBox.Show(report.Summary + "\nPřejete si zobrazit detailní zprávu o importu?", "Import osob ze systému Škola Online byl dokončen", MessageBoxButton.YesNo) == MessageBoxResult.Yes)
                ReportViewDialog.Show(report);
        }
        bool CanImportPersons(object o) => CurrentItem.HasTeams;
        void ExportPresence(object o)
        {
            // The window starts DaysToExport days before today's midnight. For example,
            // DaysToExport = 1 run on the 10th starts at the 9th, 00:00. The end is passed as
            // null, and the logged-in person is passed as the actor.
            var (succ, report) = SolFunctions.ExportAuthentications(CurrentItem, DateTime.Today.AddDays(-CurrentItem.DaysToExport), null, App.LoggedPersonId);
            // On failure the returned text is the error message, shown with an error icon. On
            // success the same text is shown as a plain report.
            if (!succ)
            {
                MessageBox.Show(report, "Chyba při exportu", MessageBoxButton.OK, MessageBoxImage.Error);
                return;
            }
            MessageBox.Show(report);
        }

        protected override bool Validate()
        {
            if (!base.Validate())
                return false;
            // A setting cannot be saved without a person numbering set, even when base validation
            // passes.
            if (CurrentItem.persidset is null)
            {
                MessageBox.Show("Není vybráno číslování osob.");
                return false;
            }
            return true;
        }
    }
    class SolIntegrationManagementModuleInfo : ModuleInfoAttribute
    {
        /// <summary>
        /// Registers the management screen under the add-in tree position with the Škola Online
        /// label and the simple access level. SolModules finds it by reflection through this
        /// attribute.
        /// </summary>
        public SolIntegrationManagementModuleInfo() : base("SolIntegrationManagement", TreePositions.Addiny, Labels.IntegraceSkolaOnline, AccessLevelNames.Simple, null)
        {
        }
    }

    /// <summary>
    /// Interaction logic for SolIntegrationManagment.xaml
    /// </summary>

    public partial class SolIntegrationManagement : UserControlBase
    {
        public SolIntegrationManagement()
        {
            InitializeComponent();
        }

        /// <summary>
        /// PasswordBox.Password cannot be data-bound in WPF, so each change is copied straight into
        /// the setting. This assumes DataContext is a SolIntegrationManagementVM.
        /// </summary>
        private void PasswordBox_PasswordChanged(object sender, RoutedEventArgs e)
        {
            (this.DataContext as SolIntegrationManagementVM).CurrentItem.APIPassword = ((PasswordBox)sender).Password;
        }
    }

    [MilaLio.Scheduling.JobMetadata(DisplayName = "Škola online - export průchodů", JobType = typeof(MilaLio.Scheduling.Jobs.SolExportAuthenticationsJob))]
    public partial class SolExportAuthenticationsJobV : UserControl
    {
        public SolExportAuthenticationsJobV()
        {
            InitializeComponent();
            Loaded += SolExportAuthenticationsJobV_Loaded;
        }

        private void SolExportAuthenticationsJobV_Loaded(object sender, RoutedEventArgs e)
        {
            // The view model is created on the first Loaded only. The handler then unsubscribes
            // itself, because Loaded fires again each time the control re-enters the visual tree.
            DataContext = new SolExportAuthenticationsJobVM();
            Loaded -= SolExportAuthenticationsJobV_Loaded;
        }
    }

    class SolExportAuthenticationsJobVM : AJobVMBase
    {
        public SolExportAuthenticationsJobVM()
        {
            using (var dbctx = new CsbehereDbContext())
            {
                // Loads a one-time snapshot of all settings for selection. The context is disposed
                // afterwards, so no navigation properties are loaded.
                SolSettings = dbctx.SOLSettings.ToList();
            }
        }
        /// <summary>
        /// Saved as the job parameter "solsettingid". It stays 0 until the user picks a setting.
        /// </summary>
        [MilaLio.Scheduling.JobParam(ParameterName = "solsettingid")]
        public int SolSettingId
        {
            get => _solsettingid;
            set
            {
                SetProperty(ref _solsettingid, value);
            }
        }
        int _solsettingid = 0;

        public List<SOLSetting> SolSettings { get; }
    }

    [MilaLio.Scheduling.JobMetadata(DisplayName = "Škola online - import osob", JobType = typeof(MilaLio.Scheduling.Jobs.SolDownloadPeopleJob))]
    public partial class SolImportPeopleJobV : UserControl
    {
        public SolImportPeopleJobV()
        {
            InitializeComponent();
            Loaded += SolImportPeopleJobV_Loaded;
        }

        private void SolImportPeopleJobV_Loaded(object sender, RoutedEventArgs e)
        {
            // Same one-time initialisation as the export job view.
            DataContext = new SolImportPeopleJobVM();
            Loaded -= SolImportPeopleJobV_Loaded;
        }
    }
    class SolImportPeopleJobVM : AJobVMBase
    {
        public SolImportPeopleJobVM()
        {
            using (var dbctx = new CsbehereDbContext())
            {
                SolSettings = dbctx.SOLSettings.ToList();
            }
        }
        /// <summary>
        /// Uses the same parameter name as the export job, so both jobs identify their setting the
        /// same way.
        /// </summary>
        [MilaLio.Scheduling.JobParam(ParameterName = "solsettingid")]
        public int SolSettingId
        {
            get => _solsettingid;
            set
            {
                SetProperty(ref _solsettingid, value);
            }
        }
        int _solsettingid = 0;

        public List<SOLSetting> SolSettings { get; }
    }

    #endregion
    public class SolModules : IModuleOwner
    {
        /// <summary>
        /// Scans this add-in's own assembly each time the property is read, so every type here
        /// carrying a ModuleInfoAttribute subclass is offered to the host.
        /// </summary>
        public IEnumerable<Type> Modules => ModuleInfoAttribute.GetModulesInAssembly(System.Reflection.Assembly.GetExecutingAssembly());
    }

    public class SolImportPeopleVM
    {
        private readonly CsbehereDbContext dbctx;

        public SolImportPeopleVM(CsbehereDbContext adbctx, SOLSetting asoldbctx)
        {
            dbctx = adbctx;
            soldbctx = asoldbctx;
        }
        
        public SOLSetting soldbctx { get; }

        List<team> _teams;
        /// <summary>
        /// Loaded on first access and cached for the life of this object, sorted by name; later
        /// changes in the database are not picked up.
        /// </summary>
        public List<team> AllTeams => _teams ?? (_teams = dbctx.teams.OrderBy(t => t.name).ToList());

        List<persongroup> _persongroups;
        public List<persongroup> AllPersonGroups => _persongroups ?? (_persongroups = dbctx.persongroups.OrderBy(pg => pg.name).ToList());

        public static KeyValueList<ChipImportFormat, string> ChipImportFormats { get; }

        /// <summary>
        /// Runs once per application domain, so the two format labels are built once and shared by
        /// all instances.
        /// </summary>
        static SolImportPeopleVM()
        {
            ChipImportFormats = new KeyValueList<ChipImportFormat, string>();
            ChipImportFormats.Add(ChipImportFormat.FlipFull, "MIVEZO EM");
            ChipImportFormats.Add(ChipImportFormat.Full, "MIVEZO obecný");
        }
    }
    #endregion
}
