using System;
using System.Linq;
using CSBeHereEFModel;

namespace MilaLio.Utils
{
    public static class PersonstateUtils
    {
        /// <summary>
        /// With employed, only people with a duty running today.
        /// </summary>
        public static IQueryable<personstate> FilterEmployed(this IQueryable<personstate> people, bool employed)
        {
            var today = DateTime.Today;
            return employed ? people.Where(ps => ps.person.personduties.Any(pd => pd.fromdate <= today && (pd.todate == null || pd.todate >= today))) : people;
        }

        /// <summary>
        /// With present, only people now in some area.
        /// </summary>
        public static IQueryable<personstate> FilterPresent(this IQueryable<personstate> people, bool present)
        {
            return present ? people.Where(ps => ps.toareaid != null) : people;
        }
    }
}
