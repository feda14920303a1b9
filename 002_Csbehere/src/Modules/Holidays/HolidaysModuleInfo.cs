/*
 * Declares the Holidays module attribute with its tree position under Cas, its caption and its
 * access levels.
 */
using Lantavex.UI.Desktop;

namespace Csbehere.Modules.Holidays
{
    class HolidaysModuleInfo : ModuleInfoAttribute
    {
        public HolidaysModuleInfo() : base("Holidays", TreePositions.BazovaData.Cas, Properties.Labels.Svatky, AccessLevelNames.FullAndReadOnly)
        {
        }
    }
}
