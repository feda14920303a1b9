/*
 * Edits one BakalariSetting and runs its two jobs by hand: importing people from Bakaláři and
 * exporting authentications to it. The view model gets its item from the base class and adds team
 * and person-group lists for pickers. ImportPeople loads people, asks the user to map classes to
 * person groups in a modal window, then hands them to ImportExportLib.Import.
 * ExportAuthentications queries recent authentications for the setting's persidset and uploads
 * them. Each command has a running flag that disables it while its work runs.
 */
using Lantavex.Base;
using Lantavex.UI.Generic;
using Csbehere;
using Csbehere.Dialogs.ExceptionViewer;
using Csbehere.Modules;
using CSBeHereEFModel;
using CSBeHereReports;
using ImportExportLib;
using ImportExportLib.Bakalari;
using ImportExportLib.Bakalari.EntityTypes;
using static ImportExportLib.Import;
using System;
using System.Collections.Generic;
using System.Data.Entity;
using System.Linq;
using System.Security;
using System.Threading.Tasks;
using System.Windows;

namespace BakalariAddin
{
    public static class PwdHelper
    {
        /// <summary>
        /// Each character is appended and the result made read-only, so callers cannot add to it; a
        /// null string throws when enumerated.
        /// </summary>
        public static SecureString Secure(this string str)
        {
            SecureString secure = new SecureString();
            foreach (char c in str)
            {
                secure.AppendChar(c);
            }
            secure.MakeReadOnly();
            return secure;
        }//eo Secure();

        public static string Unsecure(this SecureString sstring)
        {
            IntPtr ptr = IntPtr.Zero;
            try
            {
                // The text is copied to an unmanaged Unicode buffer so a managed string can be
                // built from it; the finally block zeroes and frees that buffer even if building
                // the string fails.
                ptr = System.Runtime.InteropServices.Marshal.SecureStringToGlobalAllocUnicode(sstring);
                return System.Runtime.InteropServices.Marshal.PtrToStringUni(ptr);
            }
            finally
            {
                System.Runtime.InteropServices.Marshal.ZeroFreeGlobalAllocUnicode(ptr);
            }

        }//eo Unsecure();
    }

    /// <summary>
    /// New settings start with these defaults: one day of export, MIVEZO EM chips read from the
    /// MIVEZO_KARTA field, people kept rather than discarded.
    /// </summary>
    internal class BakalariSettingsFactory : SimpleEntityFactory<BakalariSetting>
    {
        public override BakalariSetting CreateAndRegisterNew(CsbehereDbContext dbctx)
        {
            // The base creates and registers the entity in the context; the defaults below also
            // set the display name, turn key import on and keep ExportIdsInclusiveFirstChar off.
            var bs = base.CreateAndRegisterNew(dbctx);
            bs.name = "Bakaláři";
            bs.DaysToExport = 1;
            bs.ChipImportFormat = ChipImportFormat.FlipFull;
            bs.DoImportKeys = true;
            bs.FieldWithChip = "MIVEZO_KARTA";
            bs.ExportIdsInclusiveFirstChar = false;
            bs.DiscardPeople = false;
            return bs;
        }//eo CreateAndRegisterNew();
    }

    internal class BakalariIntegrationManagementVM : ItemVMBaseNew<BakalariSetting, BakalariSettingsFactory>
    {
        /// <summary>
        /// Set for the duration of ImportPeople so SyncCommand reports it cannot execute while the
        /// import's modal dialogs are open.
        /// </summary>
        private bool _importRunning;
        private RelayCommand _syncCommand;
        /// <summary>
        /// Set only around the upload call in ExportAuthentications, not during the preceding
        /// query.
        /// </summary>
        private bool _exportRunning;
        private RelayCommand _exportPresenceCommand;

        public override string TabTitle
        {
            get
            {
                return "Integrace systému Bakaláři";
            }
        }

        public BakalariIntegrationManagementVM(
            Func<CsbehereDbContext, (BakalariSetting item,
                bool newWasCreated)
                > itemgetter)
                : base(itemgetter)
        {
            // Loads every persidset into the context's tracked set so they are available locally
            // to the editor.
            dbctx.persidsets.Load();
            AllTeams = dbctx.teams.OrderBy(t => t.name).ToList();
            AllPersonGroups = dbctx.persongroups.OrderBy(pg => pg.name).ToList();
        }
        public RelayCommand SyncCommand
        {
            get
            {
                // Created on first access and then reused; it can run only when the pupils,
                // teachers and ambiguous teams are all set and no import is running.
                return _syncCommand ?? (_syncCommand = new RelayCommand(() =>
                {
                    _importRunning = true;
                    try
                    {
                        ImportPeople();
                    }
                    finally
                    {
                        _importRunning = false;
                    }

                }, () => this.CurrentItem.PupilsTeam != null && this.CurrentItem.TeachersTeam != null && this.CurrentItem.AmbiguousTeam != null && !_importRunning));
            }
        }//eo SyncCommand;
        public RelayCommand ExportPresenceCommand
        {
            get
            {
                // The async lambda returns to the command at the first await, so the flag inside
                // ExportAuthentications is what keeps the command disabled during the upload.
                return _exportPresenceCommand ?? (_exportPresenceCommand =
                    new RelayCommand(async () => { await ExportAuthentications(); }, () => !_exportRunning));
            }
        }
        public List<team> AllTeams { get; }
        public List<persongroup> AllPersonGroups { get; }

        public async Task ExportAuthentications()
        {
            if (!CurrentItem.ConnectionDataValid())
            {
                MessageBox.Show("Chybí přihlašovací údaje k systému Bakaláři");
                return;
            }

            IEnumerable<IAuthentication> auths;
            string result;
            using (var dbctx = new CsbehereDbContext())
            {
                // The window runs from DaysToExport days before now until now; with DaysToExport 1
                // at 10:00 it covers yesterday 10:00 to today 10:00.
                auths = PresenceExport.QueryAuthentications(dbctx, CurrentItem.persidset.persidsetid, DateTime.Now.AddDays(-CurrentItem.DaysToExport), DateTime.Now);
            }

            if (!auths.Any())
            {
                MessageBox.Show("Žádné průchody k exportování");
                return;
            }

            var bakalariContext = new BakalariContext(CurrentItem.APIURL, CurrentItem.APIUser,
                                                        CurrentItem.APIPassword);

            // The inner finally resets the flag whether the upload succeeds or throws; the outer
            // catch then shows the error with the record count and ends without the success
            // message.
            try
            {
                _exportRunning = true;
                try
                {
                    result = await bakalariContext.PrepareAndUploadPresence(this.CurrentItem, auths, App.LoggedPersonId);
                }
                finally
                {
                    _exportRunning = false;
                }
            }
            catch (Exception ex)
            {
                ExceptionViewerPrompt.PromptUser(ex, ex.ToString(), $"Nepodařilo se exportovat {auths.Count()} průchodů", ExceptionPropagation.Quit);
                return;
            }

            MessageBox.Show($"Exportováno {auths.Count()} záznamů: {result}");
        }//eo ExportAuthentications();

        public void ImportPeople()
        {
            // Only the three connection fields are checked here; the team requirements are
            // enforced by the command's CanExecute.
            if (string.IsNullOrEmpty(this.CurrentItem.APIURL) || string.IsNullOrEmpty(this.CurrentItem.APIUser) || string.IsNullOrEmpty(this.CurrentItem.APIPassword))
            {
                MessageBox.Show("Chybí přihlašovací údaje k systému Bakaláři");
                return;
            }

            IEnumerable<ImportExportLib.Bakalari.EntityTypes.Person> people;
            try
            {
                // The discarded team is passed only when DiscardPeople is set, otherwise null is
                // passed.
                people = new BakalariContext(this.CurrentItem.APIURL, this.CurrentItem.APIUser, this.CurrentItem.APIPassword).LoadPeople(this.CurrentItem.PupilsTeam, this.CurrentItem.TeachersTeam, this.CurrentItem.DoImportKeys, this.CurrentItem.ChipImportFormat, this.CurrentItem.FieldWithChip, this.CurrentItem.DiscardPeople ? this.CurrentItem.DiscardedTeam : null);
            }
            catch (Exception ex)
            {
                ExceptionViewerPrompt.PromptUser(ex, ex.ToString(), "Import osob ze systému Bakaláři selhal", ExceptionPropagation.Quit);
                return;
            }

            if (!people.Any())
            {
                MessageBox.Show("Nebyly importovány žádné záznamy. To může být způsobeno, že filtru neodpovídají žádné záznamy a nebo chybou volání služby.", "Nebyly importovány žádné záznamy", MessageBoxButton.OK, MessageBoxImage.Exclamation);
                return;
            }

            // The HashSet gives the mapping dialog each non-empty class name once, however many
            // people share it.
            var coursepersongroupmapvm = new CoursePersongroupMapVM(new HashSet<string>(people.Where(p => !string.IsNullOrEmpty(p.ClassName)).Select(p => p.ClassName)));
            var coursepersongroupmapv = new Window() { Content = new CoursePersongroupMap(), DataContext = coursepersongroupmapvm, Width = 300, Height = 350 };
            //-importer is created only after we can be sure that mapping is valid
            if (coursepersongroupmapv.ShowDialog() != true)
                return;

            // Reached only after the user confirmed the dialog; closing or cancelling it returns
            // before any record is changed.
            if (!coursepersongroupmapvm.MappingValid)
            {
                throw new InvalidOperationException("Persongroup mapping could not be unambiguously resolved");
            }

            // Mutates the loaded records, so a person of type X with ID 42 is imported as X42;
            // this runs only after the mapping is confirmed.
            foreach (var p in people)
            {
                //-show type of records in the ID because of collision
                p.ID = p.PersonType + p.ID;
            }

            // The missing-course strategy is fixed to Create here, unlike the scheduled job, which
            // lets the user choose; unset optional team and group pass null through the
            // null-conditional ids.
            var log = ImportExportLib.Import.ImportPeople(
                people,
                new ImportOptions() { ImportChip = this.CurrentItem.DoImportKeys },
                this.CurrentItem.persidsetid,
                this.CurrentItem.AmbiguousTeam?.teamid,
                this.CurrentItem.ObligatoryButEmptyPersonGroup?.persongroupid,
                MissingCourseHandlingStrategy.Create,
                true);

            //-let user know
            var peopleWithEmptyKey = people.Where(i => !string.IsNullOrEmpty(i.PersonKeyCode) && i.Keys.Length == 0);
            // People whose source carried a key code but ended with no keys are added to the log
            // after the import, so they appear in the summary and report.
            foreach (var pwek in peopleWithEmptyKey)
            {
                log.AddMessage($"Člověk {pwek.FirstName} {pwek.LastName} ({pwek.ID}) má neplatné číslo karty {pwek.PersonKeyCode}, importován bez této karty");
            }

            if (MessageBox.Show(log.Summary + "\nPřejete si zobrazit detailní zprávu o importu?", "Import osob ze systému Bakaláři byl dokončen", MessageBoxButton.YesNo) == MessageBoxResult.Yes)
            {
                ReportViewDialog.Show(log.GenerateReport());
            }
        }//eo ImportPeople();

        /// <summary>
        /// The base checks run first; a setting without a persidset is rejected because both jobs
        /// depend on it.
        /// </summary>
        protected override bool Validate()
        {
            if (!base.Validate())
                return false;
            if (this.CurrentItem.persidset == null)
            {
                MessageBox.Show("Není vybráno číslování osob.");
                return false;
            }
            return true;

        }//eo Validate();

        /// <summary>
        /// Labels for the chip format picker, in the order shown to the user.
        /// </summary>
        public static KeyValueList<ChipImportFormat, string> ChipImportFormats { get; } = new KeyValueList<ChipImportFormat, string>()
        {
            { ChipImportFormat.FlipFull, "MIVEZO EM"},
            { ChipImportFormat.Full, "MIVEZO obecný"},
            { ChipImportFormat.Mifare, "Hex Mifare"}
        };
    }
}
