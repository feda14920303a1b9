using CSBeHereEFModel;
using CSBeHereEFPlus;
using MilaLio;
using System.Collections.Generic;
using System.Linq;

namespace brironex
{
    static class PersonUtils
    {
        /// <summary>
        /// The person and the people in its NotificationPersons setting (set in the person
        /// editor): whose accesses and door openings the person is told about.
        /// </summary>
        public static HashSet<int> GetNotificationPersonsFor(CsbehereDbContext ctx, person person)
        {
            var personids = new HashSet<int>(ctx.PersonSettingsPersonList(person.personid, SettingsNames.NotificationPersons).Immediate_Empty().Select(p => p.personid));
            personids.Add(person.personid);
            return personids;
        }
    }
}
