/*
 * Attribute that registers the "PersonNumberings" module, titled "Číslování osob", at
 * TreePositions.BazovaData.Lide with full and read-only access levels.
 */
using Lantavex.UI.Desktop;
using Csbehere.Utils;
using CSBeHereEFModel;

namespace Csbehere.Modules.PersonNumbering
{
    class PersonNumberingsModuleInfo : ModuleInfoAttribute
    {
        public PersonNumberingsModuleInfo() : base("PersonNumberings",
            TreePositions.BazovaData.Lide, "Číslování osob", 
            AccessLevelNames.FullAndReadOnly, null)
        {
        }
    }
}
