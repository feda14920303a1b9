/*
 * Web wrapper around the base handling of unauthorized presences. The constructor builds
 * work-time-change and vacation filters for a date range and a set of people. The static helpers
 * load records by id and pass them to the base authorization routines together with the logged-in
 * person.
 */
using System;
using System.Collections.Generic;
using System.Linq;
using System.Web;
using Csbehere.Utils;
using CSBeHereEFModel;
using MilaLio;
using CSBeHereSrvAccess;
using MilaLio.Modules;
using CSBeHereWEB.Extensions;



namespace CSBeHereWEB.Models.MonthEnd
{
    public class UnauthorizedPresenceModel : UnauthorizedPresenceBase
    {
        /// <summary>
        /// Both filters are built from the same from and to range before the base constructor runs.
        /// </summary>
        public UnauthorizedPresenceModel(DateTime from, DateTime to, IEnumerable<int> people) : base(
            Worktimechangefilter(from, to),  Vacationfilter(from, to), people)
        {
        }

        public static void authorizeWtc(CsbehereDbContext ctx, int[] wtcsid, int? loggedPersonId)
        {
            // The query filters on the given ids; ids with no matching row are simply not
            // included.
            var wtcs = ctx.worktimechanges.Where(x => wtcsid.Contains(x.worktimechangeid));
            authorizeWtcRun(ctx, wtcs, loggedPersonId);
        }

        public static void authorizeVacations(CsbehereDbContext ctx, int[] vacationsid,int? loggedPersonId)
        {
            var vacations = ctx.vacations.Where(x => vacationsid.Contains(x.vacationid));
            authorizeVacationsRun(ctx, vacations, loggedPersonId);
        }
    }
}
