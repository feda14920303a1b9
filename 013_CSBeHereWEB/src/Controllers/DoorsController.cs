/*
 * Serves the door pages for the signed-in person. Doors records the current page in session and
 * returns the full view. DoorList asks the database which controllers the session's user ID may
 * use, loads each one by ID and returns them to a partial view.
 */
using CSBeHereEFModel;
using CSBeHereEFPlus;
using CSBeHereWEB.Extensions.CsAuthentication;
using CSBeHereWEB.Models;
using System.Collections.Generic;
using System.Data.Entity;
using System.Linq;
using System.Linq.Expressions;
using System.Web;
using System.Web.Mvc;

namespace CSBeHereWEB.Controllers
{
    [CsAuthorize(false)]
    public class DoorsController : Controller
    {
        public ActionResult DoorList()
        {
            using (var database = new CsbehereDbContext())
            {
                // The set drops repeated controller IDs from the per-person query, so each
                // controller is loaded with Find and listed only once.
                var personControllerIDs = new HashSet<int>
                     (
                     database.AllowedControllersForPerson(Session.UserID().Value)
                         .Select(c => c.controllerid)
                     );
                List<controller> result = new List<controller>();
                foreach (var controllerID in personControllerIDs)
                {
                    result.Add(database.controllers.Find(controllerID));
                }
                return PartialView(result);
            }
        }

        public ActionResult Doors()
        {
            Session["CurrentPage"] = WebConst.Doors;
            return View();
        }
    }
}
