/*
 * Registers the person groups module under BazovaData.Lide with full and read-only access. The
 * label comes from the Label_persongroups application resource, so Application.Current must exist
 * when the attribute is constructed.
 */
using Lantavex.UI.Desktop;
using System.Windows;

namespace Csbehere.Modules.Persongroups
{
    class PersonGroupsModuleInfo : ModuleInfoAttribute
    {
        public PersonGroupsModuleInfo() :
            base("PersonGroups",
                TreePositions.BazovaData.Lide,
                (string)Application.Current.FindResource("Label_persongroups"),
                AccessLevelNames.FullAndReadOnly,
                null)
        { }
    }
}
