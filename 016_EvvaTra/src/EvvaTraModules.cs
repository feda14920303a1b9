using System.Collections.Generic;
using System.Reflection;
using Csbehere.AddInInterfaces;
using Lantavex.UI.Desktop;

namespace EvvaTra {
    public class EvvaTraModules : IModuleOwner {
        /// <summary>
        /// Evaluated again on every read of the property.
        /// </summary>
        public IEnumerable<System.Type> Modules => ModuleInfoAttribute.GetModulesInAssembly(Assembly.GetExecutingAssembly());
    }
}
