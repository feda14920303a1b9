/*
 * Serves the signed-in user's dashboard pages: the home view, which records itself as the current
 * page in session, a demo view also routed at "demo", the menu partial, and an error page.
 */
using CSBeHereEFModel;
using CSBeHereWEB.Extensions.CsAuthentication;
using System;
using System.Web.Mvc;

namespace CSBeHereWEB.Controllers
{
    [CsAuthorize("Dashboard")]
    public class UserHomeController : Controller
    {
        public ActionResult UserHome()
        {
            Session["CurrentPage"] = WebConst.UserHome;
            return View();
        }

        [System.Web.Mvc.Route("demo")]
        public ActionResult Demo()
        {
            return View("Demo");
        }

        public ActionResult MenuItems()
        {
            return PartialView();
        }

        public ActionResult Error()
        {
            // The view gets the last server error's message, or an empty string when no error is
            // recorded.
            Exception exception = Server.GetLastError();
            if (exception != null)
            {
                ViewBag.Error = exception.Message;
            }
            else
            {
                ViewBag.Error = "";
            }
            return View("Error");
        }
    }
}
