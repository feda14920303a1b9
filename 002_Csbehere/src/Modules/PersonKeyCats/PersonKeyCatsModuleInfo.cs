/*
 * Attribute that registers the "PersonKeyCats" module, titled "Kategorie klíčů", at
 * TreePositions.BazovaData.Lide with full and read-only access levels.
 */
using Lantavex.UI.Desktop;
using Csbehere.Utils;
using CSBeHereEFModel;

namespace Csbehere.Modules.PersonKeyCats
{
    class PersonKeyCatsModuleInfo : ModuleInfoAttribute
    {
        public PersonKeyCatsModuleInfo() : base("PersonKeyCats",
            TreePositions.BazovaData.Lide, "Kategorie klíčů", 
            AccessLevelNames.FullAndReadOnly, null)
        {
        }
    }
}
