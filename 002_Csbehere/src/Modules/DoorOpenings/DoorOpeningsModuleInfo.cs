/*
 * Registers the DoorOpenings module under the Prehledy overview branch, labelled from resources,
 * with simple access level.
 */
using Lantavex.UI.Desktop;

namespace Csbehere.Modules.DoorOpenings
{
    internal class DoorOpeningsModuleInfo : ModuleInfoAttribute
    {
        public DoorOpeningsModuleInfo() : base("DoorOpenings", TreePositions.Vyhodnoceni.Prehledy, Csbehere.Properties.Labels.DoorOpening, AccessLevelNames.Simple)
        {
        }
    }
}
