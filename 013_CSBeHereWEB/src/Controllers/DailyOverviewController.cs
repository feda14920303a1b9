/*
 * Serves the daily overview page and its presence table, both gated by the DayOverview
 * authorization feature. The full page builds a person/group tree filtered by a single date. The
 * presence partial is rendered either with default settings or with the filter values posted back
 * from that tree.
 */
using CSBeHereEntity.Core;
using CSBeHereWEB.Extensions;
using CSBeHereWEB.Extensions.CsAuthentication;
using CSBeHereWEB.Models.DailyOverview;
using CSBeHereWEB.Models.Shared;
using System.Web;
using System.Web.Mvc;

namespace CSBeHereWEB.Controllers
{
    [CsAuthorize(Feature.DayOverview)]
    public class DailyOverviewController : Controller
    {
        public DailyOverviewController()
        {
        }

        public ActionResult DailyOverview()
        {
            Session[WebConst.CurrentPage] = WebConst.DailyOverview;
            PersonGroupByTreeModel model = new PersonGroupByTreeModel(Session, FilterDateType.Date);
            model.EmployedAndPresentOptions = true;
            model.Get();
            return View(model);
        }

        public ActionResult Presence()
        {
            // Presence rows are generated for the signed-in user's id read from session, so this
            // action relies on that id being present.
            int UserID = Session.UserID().Value;
            DailyOverviewPresenceModel presenceModel = new DailyOverviewPresenceModel(Session, true);
            presenceModel.GenerateRows(UserID);
            return PartialView("Presence", presenceModel);
        }

        /// <summary>
        /// MVC binds these parameters by name, so they must match the keys the filter form sends;
        /// repeated persons values are collected into the array.
        /// </summary>
        public ActionResult PresenceFilter(string selectDate, int treeVariant, bool onlyEmployed=false, bool onlyPresnet = false, bool selectAll = false, params int[] persons)
        {
            int UserID = Session.UserID().Value;
            DailyOverviewPresenceModel presenceModel = new DailyOverviewPresenceModel(Session, selectDate, treeVariant, onlyEmployed, onlyPresnet, persons);
            presenceModel.GenerateRows(UserID);
            return PartialView("Presence", presenceModel);
        }

    }
}
