/*
 * Registers the duty templates module under BazovaData.Lide, labelled SablonyUvazku, with full and
 * read-only access.
 */
using Lantavex.UI.Desktop;
using Csbehere.Properties;

namespace Csbehere.Modules.PersonDutyTemplates
{
    internal class PersonDutyTemplatesModuleInfo : ModuleInfoAttribute
    {
        public PersonDutyTemplatesModuleInfo() : base("PersonDutyTemplates", TreePositions.BazovaData.Lide, Labels.SablonyUvazku, AccessLevelNames.FullAndReadOnly, null)
        { }
    }
}
