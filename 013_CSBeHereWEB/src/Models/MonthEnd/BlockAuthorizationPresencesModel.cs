/*
 * Builds the vacations overview. The filter model holds the date range, the checked tree entries
 * and the options, and GenerateRows makes one PresenceVisualizer per shown person with block
 * presences only, keyed by the person. Who appears depends on what the signed-in user may see and
 * edit and on the two filter options.
 */
using System;
using System.Collections.Generic;
using System.Linq;
using System.Web;
using CSBeHereEFModel;
using CSBeHereWEB.Extensions;
using CSBeHereWEB.Models.Shared;
using MilaLio;
using MilaLio.Data;
using MilaLio.Utils;

namespace CSBeHereWEB.Models.MonthEnd
{
    /// <summary>
    /// Block presences (vacations) of the checked people whose vacations the user may see, day by
    /// day over the filter's range (both ends included).
    /// </summary>
    public class BlockAuthorizationPresencesModel
    {
        public PersonGroupByTreeModel FilterModel { get; }

        public Dictionary<person, PresenceVisualizer> Rows { get; } = new Dictionary<person, PresenceVisualizer>();

        private int? LoggedPersonId { get; }

        public BlockAuthorizationPresencesModel(HttpSessionStateBase session, bool get = true)
        {
            LoggedPersonId = session.UserID();
            // A range filter: Date and DateTo are the two ends of the shown period.
            FilterModel = new PersonGroupByTreeModel(session, FilterDateType.Range);
            FilterModel.UnauthorizedAndWithRightsOptions = true;
            if (get)
            {
                FilterModel.Get(true);
            }
        }

        /// <summary>
        /// Skips FilterModel.Get, so Set alone fills the filter from the arguments.
        /// </summary>
        public BlockAuthorizationPresencesModel(HttpSessionStateBase session, string selectDate, int treeVariant, bool onlyUnauthorized, bool onlyWithRights, params int[] persons) : this(session, false)
        {
            FilterModel.Set(selectDate, treeVariant, null, null, onlyUnauthorized, onlyWithRights, persons);
        }

        public void GenerateRows()
        {
            GenerateRows(FilterModel.CheckBoxTree.Checked);
        }

        public void GenerateRows(int personid)
        {
            GenerateRows(new List<int> { personid });
        }

        /// <summary>
        /// With WebOnlyUnauthorized only people with an unauthorized block presence get a row,
        /// with WebOnlyWithRights only people whose vacations the user may edit.
        /// </summary>
        private void GenerateRows(List<int> personids)
        {
            var from = FilterModel.Date.Date;
            // Exclusive end. Example: a filter from the 1st to the 3rd gives from = 1st and to =
            // 4th, so the holidays cover three whole days and the visualizer shows up to to minus
            // one day, the 3rd.
            var to = FilterModel.DateTo.Date.AddDays(1);
            using (var ctx = new CsbehereDbContext())
            {
                // Loaded once into a list and checked in memory for each person.
                var editable = ctx.persons.Where(person.VacationCanBeEditedBy_Expression(LoggedPersonId)).Select(p => p.personid).ToList();
                // Checked ids of people the user may not see are dropped here.
                var people = ctx.persons.Where(person.VacationCanBeSeenBy_Expression(LoggedPersonId)).Where(p => personids.Contains(p.personid))
                    .OrderBy(p => p.lastname).ThenBy(p => p.firstname).ToList();
                var holidays = new PresenceComputer(ctx, from, to, people.Select(p => p.personid).ToArray()).FindHolidayPresence();
                foreach (var p in people)
                {
                    var personHolidays = holidays.Where(h => h.Person.personid == p.personid).ToList();
                    if (FilterModel.Settings.WebOnlyUnauthorized && !personHolidays.SelectMany(h => h.Presence).Any(pp => pp.AuthorizationState == AuthState.NotAuthorized))
                        continue;
                    if (FilterModel.Settings.WebOnlyWithRights && !editable.Contains(p.personid))
                        continue;
                    // An empty regular list and no balances, so only block presences are drawn.
                    Rows.Add(p, new PresenceVisualizer(new List<PersonPresence>(), personHolidays, null, from, to.AddDays(-1), from, to, p.personid));
                }
            }
        }
    }
}
