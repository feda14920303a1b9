/*
 * Registers Stravne5ImportV as a module and gives it a view model that edits the single
 * Stravne5Settings row and runs an import of people from a DBF file. On construction the view
 * model loads that row or creates and adds one. It wraps six nullable chip format properties in
 * ChipImportVM objects, so UI edits write straight into the tracked entity. SelectFile stores the
 * chosen DBF path. ImportPeopleCommand is enabled only when a path and both teams are set, and it
 * hands the settings to Stravne5Import, then shows the returned log. Validate also requires a
 * person id set.
 */
using System;
using System.Collections.Generic;
using System.Linq;
using System.Windows;
using System.Windows.Controls;
using Lantavex.UI.Desktop;
using Csbehere.Modules;
using Csbehere.Properties;
using System.IO;
using Lantavex.UI.Generic;
using Lantavex.Base;
using System.Data.Entity;
using CSBeHereEFModel;
using System.Collections;
using Microsoft.Win32;
using CSBeHereReports;
using ImportExportLib.Stravne;
using static ImportExportLib.Import;

namespace Skola.StravneImport
{
    /// <summary>
    /// Module registration under the key "Stravne5Import" in the Addiny tree position with Simple
    /// access, applied to Stravne5ImportV below.
    /// </summary>
    internal class Stravne5ImportModuleInfo : ModuleInfoAttribute
    {
        public Stravne5ImportModuleInfo()
            : base("Stravne5Import", Csbehere.Modules.TreePositions.Addiny, Csbehere.Properties.Labels.IntegraceSystemuStravne5, AccessLevelNames.Simple, null)
        {

        }
    }

    [Stravne5ImportModuleInfo]
    /// <summary>
    /// Interakční logika pro Stravne5Import.xaml
    /// </summary>
    public partial class Stravne5ImportV : UserControl
    {
        public Stravne5ImportV()
        {
            InitializeComponent();
            // Each view instance gets a fresh view model, which loads or creates the settings row
            // in its constructor.
            this.DataContext = new Stravne5ImportVM();
        }
    }

    /// <summary>
    /// Binds a checkbox (ImportKey) and a format choice (ChipFormat) to one nullable setting
    /// through the getter and setter delegates. The setting holds a format only while ImportKey is
    /// on, and null stands for off.
    /// </summary>
    class ChipImportVM : VMBase
    {
        private readonly Func<ChipImportFormat?> getter;
        private readonly Action<ChipImportFormat?> setter;

        bool _importkey;
        ChipImportFormat? _chipformat;

        public ChipImportVM(Func<ChipImportFormat?> agetter, Action<ChipImportFormat?> asetter)
        {
            this.getter = agetter;
            this.setter = asetter;

            // Initial state comes from the stored value: a null setting gives ImportKey false and
            // ChipFormat null, and a stored FlipFull gives true and FlipFull.
            this._importkey = getter().HasValue;
            this._chipformat = getter();
        }

        public bool ImportKey
        {
            get
            {
                return _importkey;
            }
            set
            {
                _importkey = value;
                // Turning on writes the remembered format and turning off writes null, while
                // keeping the remembered format. Example: with ChipFormat FlipFull, setting false
                // stores null, and setting true again stores FlipFull. If no format was ever
                // chosen, turning on still stores null.
                if (value)
                {
                    setter(_chipformat);
                }
                else
                {
                    setter(null);
                }
                RaisePropertyChanged();
            }
        }
        
        public ChipImportFormat? ChipFormat
        {
           get
            {
                return _chipformat;
            }
            set
            {
                _chipformat = value;
                // While ImportKey is off, a new format is only remembered and reaches the setting
                // when ImportKey is turned on.
                if (_importkey)
                {
                    setter(_chipformat);
                }
                RaisePropertyChanged();
            }
        }
    }
    class Stravne5ImportVM : DBBasedVM_WithNotifications
    {
        public override string TabTitle
        {
            get
            {
                return "Integrace systému Stravné 5";
            }
        }

        public Stravne5Settings stravnectx { get; }

        public ChipImportVM ChipImport1 { get; }
        public ChipImportVM ChipImport2 { get; }
        public ChipImportVM ChipImport3 { get; }

        public ChipImportVM ChipImport1_D { get; }
        public ChipImportVM ChipImport2_D { get; }
        public ChipImportVM ChipImport3_D { get; }

        public Stravne5ImportVM()
        {
            // Loads every persidsets row into this context before the settings are read.
            this.dbctx.persidsets.Load();

            // SingleOrDefault returns null when no row exists and throws if more than one row
            // exists.
            this.stravnectx = this.dbctx.Stravne5Settings.SingleOrDefault();
            if(this.stravnectx==null)
            {
                // With no row yet, a new entity is added to the context and is stored only when
                // the context is later saved.
                this.stravnectx = new Stravne5Settings()
                {
                    name="Stravné 5", // default name in the case of first instance -creation from this place
                };
                this.dbctx.Stravne5Settings.Add(this.stravnectx);
            }

            // Each ChipImportVM reads and writes one of the six format properties of stravnectx
            // through lambdas. Because the lambdas read the property, they always reach the
            // current entity.
            this.ChipImport1 = new ChipImportVM(() => this.stravnectx.ChipImportFormat1, (f) => this.stravnectx.ChipImportFormat1 = f);
            this.ChipImport2 = new ChipImportVM(() => this.stravnectx.ChipImportFormat2, (f) => this.stravnectx.ChipImportFormat2 = f);
            this.ChipImport3 = new ChipImportVM(() => this.stravnectx.ChipImportFormat3, (f) => this.stravnectx.ChipImportFormat3 = f);

            this.ChipImport1_D = new ChipImportVM(() => this.stravnectx.ChipImportFormat1_D, (f) => this.stravnectx.ChipImportFormat1_D = f);
            this.ChipImport2_D = new ChipImportVM(() => this.stravnectx.ChipImportFormat2_D, (f) => this.stravnectx.ChipImportFormat2_D = f);
            this.ChipImport3_D = new ChipImportVM(() => this.stravnectx.ChipImportFormat3_D, (f) => this.stravnectx.ChipImportFormat3_D = f);

        }

        public RelayCommand SelectFile
        {
            get
            {
                // A new command instance is created on every read of the property.
                return new RelayCommand(() =>
                {
                    var dlg = new OpenFileDialog();
                    dlg.CheckFileExists = true;
                    dlg.Filter = "Soubory DBF (*.dbf)|*.dbf|Všechny soubory (*.*)|*.*";
                    // Opens the dialog in the folder of the current path when that folder exists.
                    // Malformed paths make GetDirectoryName or GetFullPath throw, and the empty
                    // catch lets the dialog still open.
                    if (this.stravnectx.DBFFile != null)
                    {
                        try
                        {
                                                // sanitize throug FullPath, expand "." "..", because GetDirectoryName did return a real directory, whereas the BrowseForFolderDialog does not accept "drive:\path\..\something".
                            var fulldir = Path.GetFullPath(Path.GetDirectoryName(this.stravnectx.DBFFile));
                            if(System.IO.Directory.Exists(fulldir))
                                dlg.InitialDirectory = fulldir;
                        }
                        catch { }
                    }
                    try
                    {
                        // Pre-fills the current file name, and any exception from an invalid path
                        // is ignored.
                        dlg.FileName = Path.GetFileName(this.stravnectx.DBFFile);
                    }
                    catch { }
                    var res = dlg.ShowDialog();
                    // ShowDialog returns bool?, and only true (OK) stores the chosen path. Cancel
                    // or close leaves the setting unchanged.
                    if (res == true)
                    {
                        this.stravnectx.DBFFile = dlg.FileName;
                    }
                });
            }
        }

        public RelayCommand ImportPeopleCommand
        {
            get
            {
                return new RelayCommand(
                    () =>
                    {
                        this.ImportPeople();
                    }
                    ,
                    () =>
                    {
                        // Can-execute check: the DBF path must be non-empty and both DefaultTeam
                        // and DiscardedTeam must be chosen.
                        return !String.IsNullOrEmpty(this.stravnectx.DBFFile) && this.stravnectx.DefaultTeam!=null && this.stravnectx.DiscardedTeam!=null;
                    }
                    );
            }
        }


        public IEnumerable<team> AvailableTeams
        {
            get
            {
                // Queries the database again on each read and returns a list ordered by name.
                return this.dbctx.teams.OrderBy(t => t.name).ToList();
            }
        }


        /// <summary>
        /// A shared list of chip formats with their display labels, filled once by the static
        /// constructor.
        /// </summary>
        public static KeyValueList<ChipImportFormat, string> ChipImportFormats { get; }

        static Stravne5ImportVM()
        {
            var v = new KeyValueList<ChipImportFormat, string>();
            v.Add(ChipImportFormat.FlipFull, "MIVEZO EM");
            v.Add(ChipImportFormat.Full, "MIVEZO obecný");
            ChipImportFormats = v;
        }


        public void ImportPeople()
        {
            // A missing file is reported and the import does not start.
            if (!File.Exists(this.stravnectx.DBFFile))
            {
                MessageBox.Show("Soubor " + this.stravnectx.DBFFile + " nebyl nalezen!");
                return;
            }

            Stravne5Import impo;
            try
            {
                // An IOException from opening the import is shown and ends the method. Other
                // exceptions propagate to the caller.
                impo = new Stravne5Import(this.stravnectx);
            }
            catch(IOException ex)
            {
                MessageBox.Show("Nepodařilo se zahájit import: " + ex.Message);
                return;
            }
            // The using block disposes the importer after the import and the optional report, even
            // when ImportPeople throws.
            using (impo)
            {
                var log = impo.ImportPeople(true);

                // A null log means nothing is shown to the user.
                if (log != null)
                {
                    if (MessageBox.Show(log.Summary + "\nPřejete si zobrazit detailní zprávu o importu?", "Import osob byl dokončen", MessageBoxButton.YesNo) == MessageBoxResult.Yes)
                    {
                        ReportViewDialog.Show(log.GenerateReport());
                    }
                }
            }

        }

        protected override bool Validate()
        {
            // Base validation runs first, and any failure there stops the check before the person
            // id set test.
            if (!base.Validate())
                return false;

            if (this.stravnectx.persidset == null)
            {
                // person id set is required
                MessageBox.Show("Není vybráno číslování osob.");
                return false;
            }
            return true;
        }
    }
}
