/*
 * Attribute giving module metadata: a fixed identifier, the Addiny tree position, a label resource
 * and the Simple access level.
 */
using Lantavex.UI.Desktop;
using Csbehere.Modules;
using Csbehere.Properties;

namespace BakalariAddin
{
    class BakalariIntegrationManagementModuleInfo : ModuleInfoAttribute
    {
        public BakalariIntegrationManagementModuleInfo() : base("BakalariIntegrationManagement", TreePositions.Addiny, Labels.IntegraceSystemuBakalari, AccessLevelNames.Simple)
        {
        }
    }
}
