/*
 * Holds the single parameter of the authentication-export job, the id of the chosen Bakaláři
 * setting. The constructor reads the settings sorted by name for the picker, and validation
 * reports an error until one is selected.
 */
using System.Collections.Generic;
using System.Linq;
using CSBeHereEFModel;
using MilaLio.Scheduling;

namespace BakalariAddin
{
    internal class BakalariExportAuthenticationsJobVM : AJobVMBase
    {
        public BakalariExportAuthenticationsJobVM()
        {
            using(var dbctx = new CsbehereDbContext())
            {
                // The list is loaded once and stays detached from the disposed context.
                this.BakalariSettings = dbctx.BakalariSettings.OrderBy(bs => bs.name).ToList();
            }
        }

        public override IEnumerable<string> ValidationErrors
        {
            get
            {
                if (!this.BakalariSettingId.HasValue)
                    yield return "Není vybraná instance Bakalářů";
            }
        }

        public List<BakalariSetting> BakalariSettings { get; }

        [JobParam(ParameterName = "bakalarisettingid")]
        public int? BakalariSettingId
        {
            get => _bakalariSettingId;
            set => SetProperty(ref _bakalariSettingId, value);
        }
        private int? _bakalariSettingId;
    }
}
