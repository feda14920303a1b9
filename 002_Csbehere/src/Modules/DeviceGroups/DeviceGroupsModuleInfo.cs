/*
 * Declares the DeviceGroups module attribute: its key, tree position under Prostredi, caption
 * label and access levels.
 */
using Lantavex.UI.Desktop;

namespace Csbehere.Modules.DeviceGroups
{
    class DeviceGroupsModuleInfo : ModuleInfoAttribute
    {
        public DeviceGroupsModuleInfo() : base("DeviceGroups", TreePositions.BazovaData.Prostredi, Properties.Labels.SkupinyZarizeni, AccessLevelNames.FullAndReadOnly)
        {
        }
    }
}
