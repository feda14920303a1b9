/*
 * Serves the settings page and stores two user preferences in cookies: the UI language and whether
 * school notifications are enabled. ChangeLanguage also sets the current thread's culture and may
 * be called without signing in. The notification switch is read back by Settings to pre-check its
 * box.
 */
using CSBeHereEFModel;
using CSBeHereWEB.Extensions.CsAuthentication;
using System.Linq;
using System.Web.Mvc;
using System.Web;
using System.Net;
using CSBehereRes;
using System.Globalization;
using System.Threading;
using System;
using CSBeHereWEB.Extensions;

namespace CSBeHereWEB.Controllers
{
    [CsAuthorize("Dashboard")]
    public class SettingsController : Controller
    {
        public ActionResult Settings()
        {
            // A missing cookie, or any value other than "0", counts as enabled, so notifications
            // default to on.
            ViewBag.SchoolNotifiChecked = Request.Cookies.Get("EnableSchoolNotifi")?.Value != "0" ? "checked" : "";
            return View();
        }

        [AllowAnonymous]
        public ActionResult ChangeLanguage(string LanguageAbbrevation)
        {
            string[] availableLanguages = new string[] { "en", "cs", "sk"};
            // Only en, cs and sk are accepted. Null or any other code returns 400 and sets no
            // cookie.
            if (LanguageAbbrevation != null && availableLanguages.Contains(LanguageAbbrevation))
            {

                System.Threading.Thread.CurrentThread.CurrentCulture = System.Globalization.CultureInfo.CreateSpecificCulture(LanguageAbbrevation);
                System.Threading.Thread.CurrentThread.CurrentCulture = new CultureInfo(LanguageAbbrevation);
                HttpCookie cookie = new HttpCookie("Language");
                cookie.Value = LanguageAbbrevation;
                Response.Cookies.Add(cookie);

                return RedirectToAction("Settings", "Settings");
            }
            else
            {
                return new HttpStatusCodeResult(HttpStatusCode.BadRequest, "Invalid Language");
            }
        }

        public ActionResult ChangeSchoolNotifi(bool enable)
        {
            HttpCookie cookie = new HttpCookie("EnableSchoolNotifi");
            // The cookie lasts ten years. The JSON reply echoes the stored value, "1" or "0".
            cookie.Expires = DateTime.Now.AddYears(10);
            cookie.Value = enable ? "1" : "0";
            Response.Cookies.Set(cookie);
            return JsonResponse.Response(enable ? "1" : "0", HttpStatusCode.OK);
        }

        public ActionResult ManageRole()
        {
            return View();
        }
    }
}
