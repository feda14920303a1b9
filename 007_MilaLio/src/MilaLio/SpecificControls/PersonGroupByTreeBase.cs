using System;
using System.Collections.Generic;
using System.Data.Entity;
using System.Linq;
using System.Linq.Expressions;
using CSBeHereEFModel;
using MilaLio.Utils;

namespace MilaLio.SpecificControls
{
    /// <summary>
    /// The people a person filter tree offers, with their team and group loaded.
    /// </summary>
    public static class PersonGroupByTreeBase
    {
        /// <summary>
        /// The people the logged person may see that pass filter (none: all of them).
        /// </summary>
        public static List<person> GetSelectablePersons(int? loggedPersonId, Expression<Func<person, bool>> filter)
        {
            using (var ctx = new CsbehereDbContext())
            {
                var people = ctx.GetVisiblePersons(loggedPersonId);
                if (filter != null)
                    people = people.Where(filter);
                return people.Include(p => p.team).Include(p => p.persongroup).OrderBy(p => p.lastname).ThenBy(p => p.firstname).ToList();
            }
        }

        /// <summary>
        /// Of selectable (null: all the logged person may see), those with a duty running today
        /// (withDutyOnly) and those now present (presentOnly), by last and first name.
        /// </summary>
        public static List<person> FilterPersons(int? loggedPersonId, List<person> selectable, bool withDutyOnly, bool presentOnly)
        {
            using (var ctx = new CsbehereDbContext())
            {
                var ids = ctx.GetVisiblePeople(loggedPersonId).FilterEmployed(withDutyOnly).FilterPresent(presentOnly).Select(ps => ps.personid);
                if (selectable != null)
                {
                    var selectableids = selectable.Where(p => p != null).Select(p => p.personid).ToList();
                    ids = ids.Where(id => selectableids.Contains(id));
                }
                return ctx.persons.Include(p => p.team).Include(p => p.persongroup).Where(p => ids.Contains(p.personid))
                    .OrderBy(p => p.lastname).ThenBy(p => p.firstname).ToList();
            }
        }
    }
}
