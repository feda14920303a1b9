/*
 * Holds the parameters of the people-import job: which Bakaláři setting to use and how to treat
 * people whose class is missing. The settings list is read from the database when the view model
 * is built. The job reads two string-or-int parameters through the JobParam properties, while the
 * UI binds to SelectedStrategy. ValidationErrors blocks saving until a setting is chosen.
 */
using System.Collections.Generic;
using System.Linq;
using CSBeHereEFModel;
using static ImportExportLib.Import;
using MilaLio.Scheduling;

namespace BakalariAddin
{
    internal class BakalariDownloadPeopleVM : AJobVMBase
    {
        /// <summary>
        /// Starts at the first entry of the static strategy map, which is initialised before any
        /// instance exists.
        /// </summary>
        private KeyValuePair<MissingCourseHandlingStrategy, string> _selectedStrategy = MissingCourseHandlingStrategies.First();

        public BakalariDownloadPeopleVM()
        {
            using (var dbctx = new CsbehereDbContext())
            {
                // The context is disposed right after, so the list is a fixed snapshot and does
                // not track later database changes.
                this.BakalariSettings = dbctx.BakalariSettings.OrderBy(bs => bs.name).ToList();
            }
        }

        public override IEnumerable<string> ValidationErrors
        {
            get
            {
                // An empty sequence means the parameters are valid.
                if (!this.BakalariSettingId.HasValue)
                    yield return "Není vybraná instance Bakalářů";
            }
        }

        public List<BakalariSetting> BakalariSettings { get; }

        public static Dictionary<MissingCourseHandlingStrategy, string> MissingCourseHandlingStrategies { get; } = new Dictionary<MissingCourseHandlingStrategy, string>()
        {
            { ImportExportLib.Import.MissingCourseHandlingStrategy.Stop, "Přerušit import" },
            { ImportExportLib.Import.MissingCourseHandlingStrategy.Create, "Založit třídu" },
            { ImportExportLib.Import.MissingCourseHandlingStrategy.Skip, "Přeskočit záznam" }

        };


        public KeyValuePair<MissingCourseHandlingStrategy, string> SelectedStrategy
        {
            get
            {
                return this._selectedStrategy;
            }
            set
            {
                SetProperty(ref _selectedStrategy, value);
            }
        }

        [JobParam(ParameterName = "missingCourseHandlingStrategy")]
        public string MissingCourseHandlingStrategy
        {
            // The stored job parameter is the enum's numeric value written as text, not its label.
            get => ((int)this.SelectedStrategy.Key).ToString();
            set
            {
                // Text that is not a number makes int.Parse throw, and a number outside the three
                // mapped members makes the dictionary lookup throw.
                var i = (MissingCourseHandlingStrategy)int.Parse(value);
                this.SelectedStrategy = new KeyValuePair<MissingCourseHandlingStrategy, string>(i, MissingCourseHandlingStrategies[i]);
            }
        }

        [JobParam(ParameterName = "bakalarisettingid")]
        public int? BakalariSettingId
        {
            get => _bakalariSettingId;
            set => SetProperty(ref _bakalariSettingId, value);
        }
        private int? _bakalariSettingId;
    }
}
