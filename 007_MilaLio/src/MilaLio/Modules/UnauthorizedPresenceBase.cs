/*
 * Loads, at construction, the work-time changes and vacations that have no presauthid and match
 * the given date filters and optional list of people. It keeps them on a context that the instance
 * owns and that Dispose releases. Static helpers build overlap filters for a date range and the
 * confirmation text for one or many items. The run helpers pass ids to TestAndAuthorizePresences
 * on a given context and then reload those entities.
 */
using CSBeHereEFModel;
using System;
using System.Linq;
using System.Linq.Expressions;
using System.Collections.Generic;
using System.Data.Entity;
using Csbehere.Properties;
using Lantavex.Base;

namespace MilaLio.Modules
{
    /// <summary>
    /// must read both lists at init
    /// </summary>
    public abstract class UnauthorizedPresenceBase: BaseModel, IDisposable
    {
        /// <summary>
        /// The context lives as long as the instance, so loaded entities stay tracked by it and can
        /// be reloaded later.
        /// </summary>
        protected readonly CsbehereDbContext _ctx;
        #region initlist configuration parameters
        /// <summary>
        /// A null worktimechangefilter leaves WorkTimeChanges null, while vacationfilter is always
        /// applied. A null people list turns off the person filter for both queries.
        /// </summary>
        protected UnauthorizedPresenceBase(Expression<Func<worktimechange, bool>> worktimechangefilter, Expression<Func<vacation, bool>> vacationfilter, IEnumerable<int> people)
        {
            _ctx = new();
            // The list is built once here and shared by both queries.
            var personids = people?.MakeNullable().ToList();
            // The included person2 is what the confirmation messages read for the name, and
            // results are ordered newest madeat first.
            if (worktimechangefilter != null)
                WorkTimeChanges = _ctx.worktimechanges
                    .Where(worktimechangefilter)
                    .Where(personids == null ? _ => true : w => personids.Contains(w.personid))
                    .Where(w => w.presauthid == null)
                    .Include(w => w.presauth.person).Include(w => w.person1).Include(w => w.person2)
                    .Include(w => w.area).Include(w => w.activity)
                    .OrderByDescending(w => w.madeat).ToList();
            // Vacations are matched through personduty.personid, because a vacation reaches its
            // person only through its personduty.
            Vacations = _ctx.vacations
                .Where(vacationfilter)
                .Where(personids == null ? _ => true : v => personids.Contains(v.personduty.personid))
                .Where(v => v.presauthid == null)
                .Include(v => v.personduty).Include(v => v.personduty.person)
                .Include(v => v.activity).Include(v => v.lastchangedbyperson)
                .ToList();
        }
        /// <summary>
        /// Unlike Vacations, this list can be replaced after construction.
        /// </summary>
        public IEnumerable<worktimechange> WorkTimeChanges { get; set; }
        /// <summary>
        /// Vacationfilter treats dateto as inclusive (from &lt;= dateto), while datefrom must fall
        /// before the exclusive to.
        /// </summary>
        public IEnumerable<vacation> Vacations { get; }
        /// <summary>
        /// Keeps changes that overlap the range [from, to): they start before to and are either
        /// open-ended or end after from. With from at a month's start, a change that runs from
        /// 22:00 the day before to 02:00 that day is included.
        /// </summary>
        protected static Expression<Func<worktimechange, bool>> Worktimechangefilter(
            DateTime from, DateTime to) =>
            w => w.startdatetime < to && (w.enddatetime == null || w.enddatetime > from);
        /// <summary>
        /// Filter to to between datefrom and dateto. Analogous to <see cref="Worktimechangefilter"/> because of its internal format - internal to is inclusive and to-from is 1day 0min 0s shorter
        /// </summary>
        /// <param name="from"></param>
        /// <param name="to"></param>
        /// <returns></returns>
        protected static Expression<Func<vacation, bool>> Vacationfilter(
            DateTime from, DateTime to) =>
            v => v.datefrom < to && from <= v.dateto;
        #endregion initlist configuration parameters

        /// <summary>
        /// Releases the context, after which the loaded entities can no longer be reloaded through
        /// it.
        /// </summary>
        public void Dispose() => _ctx.Dispose();
        /// <summary>
        /// user-info-message-template
        /// </summary>
        /// <param name="wtcs"></param>
        /// <returns></returns>
        public static string authorizeWtcMsg(IEnumerable<worktimechange> wtcs) =>
            wtcs.Count() == 1 ?
            string.Format(Labels.OpravduPotvrditPrezenciOdDo,
            wtcs.First().person2.firstnamelastname,
            wtcs.First().startdatetime, wtcs.First().enddatetime.HasValue ? string.Format(Labels.Do_Parametru, wtcs.First().enddatetime) : "") :
            string.Format(Labels.OpravduPotvrditVsechnyPrezence, wtcs.Count());
        /// <summary>
        /// user-info-message-template
        /// </summary>
        /// <param name="vacations"></param>
        /// <returns></returns>
        public static string authorizeVacationsMsg(IEnumerable<vacation> vacations) =>
            vacations.Count() == 1 ?
            string.Format(Labels.OpravduPotvrditBlokovouPrezenci,
            vacations.First().personduty.person.firstnamelastname,
            vacations.First().datefrom.ToShortDateString(),
            vacations.First().dateto.ToShortDateString()) :
            string.Format(Labels.OpravduPotvrditVsechnyBlokovePrezence, vacations.Count());
        /// <summary>
        /// Single-item text is used only when exactly one item exists across both lists. Any other
        /// case, zero included, reports the combined count with the "all presences" template.
        /// </summary>
        public static string authorizeAllMsg(
            IEnumerable<worktimechange> wtcs,
            IEnumerable<vacation> vacations) =>
            vacations.Count()== 1 && wtcs.Count()==0 ?
            string.Format(Labels.OpravduPotvrditBlokovouPrezenci,
            vacations.First().personduty.person.firstnamelastname,
            vacations.First().datefrom.ToShortDateString(),
            vacations.First().dateto.ToShortDateString()) :
            wtcs.Count()== 1 && vacations.Count()==0 ?
            string.Format(Labels.OpravduPotvrditPrezenciOdDo,
            wtcs.First().person2.firstnamelastname,
            wtcs.First().startdatetime, wtcs.First().enddatetime.HasValue ? string.Format(Labels.Do_Parametru, wtcs.First().enddatetime) : "") :
            string.Format(Labels.OpravduPotvrditVsechnyPrezence, vacations.Count()+ wtcs.Count());
        /// <summary>
        ///  run routine at application level
        /// </summary>
        /// <param name="ctx"></param>
        /// <param name="wtcs"></param>
        /// <param name="loggedPersonId"></param>
        protected static int[] authorizeWtcRun(CsbehereDbContext ctx, IEnumerable<worktimechange> wtcs, int? loggedPersonId)
        {
            // Ids are collected before the database call so they can be passed to it and returned.
            var updateids = wtcs.Select(wtc => wtc.worktimechangeid).ToArray();
            // An empty vacation id array limits the call to work-time changes, and loggedPersonId
            // is passed through unchanged.
            ctx.TestAndAuthorizePresences(updateids, new int[] { }, loggedPersonId);
            // Reloading makes the tracked entities pick up the values the database call changed.
            foreach (var wtc in wtcs) ctx.Entry(wtc).Reload();
            // The processed ids are handed back so the caller can tell which rows were submitted.
            return updateids;
        }
        /// <summary>
        /// run routine at application level
        /// </summary>
        /// <param name="ctx"></param>
        /// <param name="vacations"></param>
        protected static int[] authorizeVacationsRun(CsbehereDbContext ctx, IEnumerable<vacation> vacations, int? loggedPersonId)
        {
            var updateids = vacations.Select(wtc => wtc.vacationid).ToArray();
            // This mirrors authorizeWtcRun, with the work-time change id array left empty.
            ctx.TestAndAuthorizePresences(new int[] { }, updateids, loggedPersonId);
            // Each vacation is refreshed from the database so the in-memory state matches after
            // authorization.
            foreach (var wtc in vacations) ctx.Entry(wtc).Reload();
            return updateids;
        }
    }
}
