/*
 * Declares the ModuleAccesses module attribute with its tree position under Ostatni, its caption
 * and its access levels.
 */
using Lantavex.UI.Desktop;

namespace Csbehere.Modules.ModuleAccesses
{
    class ModuleAccessesModuleInfo : ModuleInfoAttribute
    {
        public ModuleAccessesModuleInfo() : base("ModuleAccesses", TreePositions.BazovaData.Ostatni, Properties.Labels.Moduly, AccessLevelNames.FullAndReadOnly)
        {
        }
    }
}
