/*
 * Attribute giving the WeekSchedCats module key, a BazovaData.Cas tree position, a caption and
 * FullAndReadOnly access names.
 */
using Lantavex.UI.Desktop;
namespace Csbehere.Modules.WeekSchedCats
{
    class WeekSchedCatsModuleInfo : ModuleInfoAttribute
    {
        public WeekSchedCatsModuleInfo() : base("WeekSchedCats", TreePositions.BazovaData.Cas, acaption: "Kategorie rozvrhů", aaccesslevelnames: AccessLevelNames.FullAndReadOnly)
        {
        }
    }
}
