/*
 * Reports the module types of this assembly by passing the executing assembly to
 * ModuleInfoAttribute.GetModulesInAssembly.
 */
using System.Collections.Generic;
using System.Reflection;
using Csbehere.AddInInterfaces;
using Lantavex.UI.Desktop;

namespace Skola
{
    public class SkolaModules: IModuleOwner
    {
        public IEnumerable<System.Type> Modules
        {
            get
            {
                return ModuleInfoAttribute.GetModulesInAssembly(Assembly.GetExecutingAssembly());
            }
        }
    }
}
