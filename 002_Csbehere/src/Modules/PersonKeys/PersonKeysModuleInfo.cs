/*
 * Attribute that registers the "PersonKeys" module, titled "Přístupové klíče", at
 * TreePositions.Vyhodnoceni.Prehledy with full and read-only access levels.
 */
using Lantavex.UI.Desktop;
using Csbehere.Utils;

namespace Csbehere.Modules.PersonKeys
{
    class PersonKeysModuleInfo : ModuleInfoAttribute
    {
        public PersonKeysModuleInfo() : base("PersonKeys",
            TreePositions.Vyhodnoceni.Prehledy, "Přístupové klíče",
            AccessLevelNames.FullAndReadOnly, null)
        {
        }
    }
}
