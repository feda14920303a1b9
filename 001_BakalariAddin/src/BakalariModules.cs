/*
 * Reports this add-in's module types to the host by asking ModuleInfoAttribute to scan the
 * executing assembly, on every access of Modules.
 */
using Lantavex.UI.Desktop;
using Lantavex.UI.Generic;
using Csbehere.AddInInterfaces;
using CSBeHereEFModel;
using System.Collections.Generic;
using System.Reflection;

namespace BakalariAddin
{
    public class BakalariModules : IModuleOwner
    {
        public IEnumerable<System.Type> Modules => ModuleInfoAttribute.GetModulesInAssembly(Assembly.GetExecutingAssembly());
    }//eo class BakalariModules();
}
