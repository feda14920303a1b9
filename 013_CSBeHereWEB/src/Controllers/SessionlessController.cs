/*
 * Hosts the lightweight partial-view actions that render the dashboard balance boxes and rebuild
 * the person/group filter tree for several pages, plus a log page switched on by configuration.
 * Session state is read-only, so these requests can read the user id and filter context without
 * taking the exclusive session lock and can run alongside other requests; anything written to
 * Session here would not persist. The filter actions differ only in the date granularity they give
 * PersonGroupByTreeModel, the extra checkbox options they enable and the flags they forward to
 * Rerender. Every filter action returns the same PersonGroupByTree partial.
 */
using CSBeHereWEB.Extensions;
using CSBeHereWEB.Extensions.CsAuthentication;
using CSBeHereWEB.Models.Attendance;
using CSBeHereWEB.Models.Overtime;
using CSBeHereWEB.Models.Shared;
using CSBeHereWEB.Models.Sheild;
using System.Configuration;
using System.Net;
using System.Web.Mvc;
using System.Web.SessionState;

namespace CSBeHereWEB.Controllers
{
    [SessionState(SessionStateBehavior.ReadOnly)]
    public class SessionlessController : Controller
    {
        [CsAuthorize(Feature.Dashboard)]
        public ActionResult ThisMonthPresence(int? activityId)
        {
            // Both box actions build the same model for the current user and optional activity;
            // only the Generate call chooses which set of boxes fills the shared SaldoBoxes
            // partial.
            SaldoBoxesModel saldoBoxesModel = new SaldoBoxesModel(Session.UserID().Value, activityId);
            saldoBoxesModel.GenerateTopBoxes();
            return PartialView("SaldoBoxes", saldoBoxesModel);
        }

        [CsAuthorize(Feature.Dashboard)]
        public ActionResult TotalSaldo(int? activityId)
        {
            SaldoBoxesModel saldoBoxesModel = new SaldoBoxesModel(Session.UserID().Value, activityId);
            saldoBoxesModel.GenerateBottomBoxes();
            return PartialView("SaldoBoxes", saldoBoxesModel);
        }

        [Route(RouteName.Log)]
        public ActionResult Index()
        {
            // The setting must be exactly the string "true": a missing key yields null and a value
            // such as "True" also falls through, and both cases answer 403 Forbidden.
            if (ConfigurationManager.AppSettings["LogPage"] == "true")
            {
                return View("Logs");
            }
            return new HttpStatusCodeResult(System.Net.HttpStatusCode.Forbidden);
        }


        #region Filters

        public ActionResult BlockAuthorizationFilterRerender(string selectDate, int treeVariant, bool onlyEmployed = false, bool onlyPresnet = false, bool onlyUnauthorized = false, bool onlyWithRights = false, params int[] persons)
        {
            // Uses range dating and is the only filter that switches on the
            // unauthorized/with-rights checkboxes; the daily and wages filters forward those flags
            // but leave the options off.
            PersonGroupByTreeModel model = new PersonGroupByTreeModel(Session, FilterDateType.Range);
            model.UnauthorizedAndWithRightsOptions = true;
            model.Rerender(selectDate, treeVariant, onlyEmployed, onlyPresnet, onlyUnauthorized, onlyWithRights, persons);
            return PartialView("PersonGroupByTree", model);
        }

        public ActionResult DailyOverviewFilterRerender(string selectDate, int treeVariant, bool onlyEmployed = false, bool onlyPresnet = false, bool onlyUnauthorized = false, bool onlyWithRights = false, params int[] persons)
        {
            PersonGroupByTreeModel model = new PersonGroupByTreeModel(Session, FilterDateType.Date);
            model.EmployedAndPresentOptions = true;
            model.Rerender(selectDate, treeVariant, onlyEmployed, onlyPresnet, onlyUnauthorized, onlyWithRights, persons);
            return PartialView("PersonGroupByTree", model);
        }

        public ActionResult ReportForWagesFilterRerender(string selectDate, int treeVariant, bool onlyEmployed = false, bool onlyPresnet = false, bool onlyUnauthorized = false, bool onlyWithRights = false, params int[] persons)
        {
            PersonGroupByTreeModel model = new PersonGroupByTreeModel(Session, FilterDateType.Month);
            model.EmployedAndPresentOptions = true;
            model.Rerender(selectDate, treeVariant, onlyEmployed, onlyPresnet, onlyUnauthorized, onlyWithRights, persons);
            return PartialView("PersonGroupByTree", model);
        }

        public ActionResult MonthTableFilterRerender(string selectDate, int treeVariant, bool onlyEmployed = false, bool onlyPresnet = false, params int[] persons)
        {
            PersonGroupByTreeModel model = new PersonGroupByTreeModel(Session, FilterDateType.Month);
            model.EmployedAndPresentOptions = true;
            // The month table has no unauthorized/with-rights filters, so those two Rerender flags
            // are fixed to false whatever the request holds.
            model.Rerender(selectDate, treeVariant, onlyEmployed, onlyPresnet, false, false, persons);
            return PartialView("PersonGroupByTree", model);
        }

        public ActionResult MonthSaldosFilterRerender(string selectDate, int treeVariant, params int[] persons)
        {
            PersonGroupByTreeModel model = new PersonGroupByTreeModel(Session, FilterDateType.Month);
            // All four boolean filters are forced off, so only the date, the tree variant and the
            // selected persons affect the result.
            model.Rerender(selectDate, treeVariant, false, false, false, false, persons);
            return PartialView("PersonGroupByTree", model);
        }

        public ActionResult ShiftEnumeratorFilterRerender(string selectDate, int treeVariant)
        {
            PersonGroupByTreeModel model = new PersonGroupByTreeModel(Session, FilterDateType.Range);
            // No persons are passed, and the filter button and people selection flags are cleared
            // on the model after Rerender has run.
            model.Rerender(selectDate, treeVariant, false, false, false, false, null);
            model.FilterButton = false;
            model.PeopleSelect = false;
            return PartialView("PersonGroupByTree", model);
        }


        public ActionResult WorkReportsFilterRerender(int treeVariant, bool onlyEmployed = false, bool onlyPresnet = false, params int[] persons)
        {
            PersonGroupByTreeModel model = new PersonGroupByTreeModel(Session, FilterDateType.None);
            model.EmployedAndPresentOptions = true;
            // FilterDateType.None is paired with a null date, so work reports filter only by tree
            // variant, the employment/presence flags and persons.
            model.Rerender(null, treeVariant, onlyEmployed, onlyPresnet, false, false, persons);
            return PartialView("PersonGroupByTree", model);
        }

        #endregion
    }
}
