/*
 * Provides the editor for a scheduled job that imports people through the webservice settings. The
 * view creates its view model on the first Loaded event only. The view model loads all
 * Stravne5WSSettings rows in a short-lived context and exposes the chosen row's id as job
 * parameter "s5wssettingid". It reports a validation error while no row is chosen.
 */
using System.Collections.Generic;
using System.Linq;
using System.Windows;
using System.Windows.Controls;
using System.Windows.Documents;
using Csbehere.Properties;
using Csbehere.Modules;
using CSBeHereEFModel;
using Lantavex.UI.Generic;
using Csbehere;
using MilaLio.Scheduling;
using MilaLio.Scheduling.Jobs;

namespace Skola.StravneImport
{
    /// <summary>
    /// Interakční logika pro Stravne5WSImportPeopleJobV.xaml
    /// </summary>
    [JobMetadataAttribute(DisplayName = "Stravné 5 webservice - import osob", JobType = typeof(Stravne5WSImportPeopleJob))]
    public partial class Stravne5WSImportPeopleJobV : UserControl
    {
        public Stravne5WSImportPeopleJobV()
        {
            InitializeComponent();

            this.Loaded += Stravne5WSImportPeopleJobV_Loaded;
        }

        private void Stravne5WSImportPeopleJobV_Loaded(object sender, RoutedEventArgs e)
        {
            this.DataContext = new Stravne5WSImportPeopleJobVM();
            // Unhooking the handler keeps a later Loaded from replacing the view model and losing
            // the selection.
            this.Loaded -= Stravne5WSImportPeopleJobV_Loaded;
        }
    }



    class Stravne5WSImportPeopleJobVM : AJobVMBase
    {
        int? _s5wssettingid;

        public Stravne5WSImportPeopleJobVM()
        {
            // The context is disposed right after ToList, so the listed settings are only for
            // display and selection.
            using (var dbctx=new CSBeHereEFModel.CsbehereDbContext())
            {
                this.S5WSSettings = dbctx.Stravne5WSSettings.ToList();
            }
        }

        [JobParam(ParameterName = "s5wssettingid")]
        public int? S5wssettingid
        {
            get
            {
                return _s5wssettingid;
            }
            set
            {
                SetProperty(ref _s5wssettingid, value);
            }
        }

        public List<Stravne5WSSettings> S5WSSettings { get; }

        public override IEnumerable<string> ValidationErrors
        {
            get
            {
                // Yields exactly one error while no settings row is chosen, and none otherwise.
                if (S5wssettingid==null)
                    yield return "Není vybraná instance Stravné";
            }
        }

    }

}
