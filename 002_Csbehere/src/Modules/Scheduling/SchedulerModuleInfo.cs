/*
 * Registers the scheduler module under the Ostatni tree node, labelled PlanovaneAkce, with simple
 * access level.
 */
namespace Csbehere.Modules.Scheduling {
    using Csbehere.Modules;
    using Csbehere.Properties;

    using Lantavex.UI.Desktop;

    internal class SchedulerModuleInfo : ModuleInfoAttribute {
        public SchedulerModuleInfo() : base("JobScheduler", TreePositions.BazovaData.Ostatni, Labels.PlanovaneAkce, AccessLevelNames.Simple) { }
    }
}
