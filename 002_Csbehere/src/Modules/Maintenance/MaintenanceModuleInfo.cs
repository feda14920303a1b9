/*
 * Fixes the arguments of the base ModuleInfoAttribute so the maintenance view can be tagged with
 * it.
 */
namespace Csbehere.Modules.Maintenance
{
    class MaintenanceModuleInfo : Lantavex.UI.Desktop.ModuleInfoAttribute
    {
        public MaintenanceModuleInfo() : base("Maintenance", TreePositions.BazovaData.Ostatni, Properties.Labels.UdrzbaRidicichJednotek, AccessLevelNames.Simple, null)
        {

        }
    }
}
