/*
 * Marks a module through an attribute. Its constructor passes ModuleInfoAttribute the module key,
 * a tree position, a caption and an access-level set, and PersonDayActivitiesV carries this
 * attribute.
 */
using System.Windows.Controls;
using System.Windows.Markup;
using Lantavex.UI.Desktop;
using Lantavex.Base;
using Lantavex.Log;
using System.Windows;
using System.Windows.Controls.Ribbon;
using System.Windows.Media.Animation;
using CSBeHereEFModel;

namespace Csbehere.Modules.PersonDayActivities
{
    class PersonDayActivitiesModuleInfo : ModuleInfoAttribute
    {
        public PersonDayActivitiesModuleInfo() : base("PersonDayActivities", TreePositions.Vyhodnoceni.Prehledy, acaption: "Osoba/datum/aktivita", aaccesslevelnames: AccessLevelNames.Simple)
        {
        }
    }
}
