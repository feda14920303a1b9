/*
 * Handles sign-in, sign-out and password recovery. Sign-in works either by a login token in the
 * query string or by a posted nick and password. Both paths finish through
 * AuthenticationUtils.LoginValidatedUser and then redirect to the user home. Failures come back to
 * the Index view, either rendered directly with an error message or through the reload and invalid
 * query flags that Index turns into messages. Recovery posts e-mail a reset link. RecoveryPassword
 * accepts that link's token only while it still validates, then changes the password from the
 * posted model.
 */
using CSBeHereWEB.Extensions.CsAuthentication;
using System;
using System.Configuration;
using System.Linq;
using System.Web;
using System.Web.Mvc;
using System.Web.Security;
using CSBeHereEFModel;
using CSBeHereWEB.Helper;
using CSBehereRes;

namespace CSBeHereWEB.Controllers
{
    [AllowAnonymous]
    public partial class LoginController : Controller
    {
        // GET: Login
        public ActionResult Index(bool? reload, bool? invalid, string logintoken)
        {
            // A session that already has a user ID skips the login page entirely, including any
            // token in the URL.
            if (Session.UserID() != null)
            {
                return Redirect("~/UserHome/UserHome");
            }

            // Login by logintoken
            if (!string.IsNullOrWhiteSpace(logintoken))
            {
                string username;
                // The token is validated and resolved to a username. If validation fails or the
                // validated user cannot be logged in, control falls through to the TokenInvalid
                // redirect.
                if (CsMembership.ValidateUser(logintoken, out username))
                {
                    if (AuthenticationUtils.LoginValidatedUser(username, Response.Cookies))
                    {
                        return Redirect("~/UserHome/UserHome");
                    }
                }

                return RedirectToAction(WebConst.Login.TokenInvalid);
            }

            // These flags come from this controller's own redirects: reload after a forced logout,
            // invalid after a failed anti-forgery check.
            if (reload == true)
            {
                ViewBag.LoginErrorMsg = Sentences.PleaseLoginAgain;
            }
            else if (invalid == true)
            {
                ViewBag.LoginErrorMsg = Sentences.LoginTokenError;
            }

            return View();
        }

        [HttpPost]
        public ActionResult Authorise(CSBeHereWEB.Models.LoginVM model)
        {
            // A sign-in may have completed in another tab after this form loaded. The same nick
            // just goes home, while a different nick is logged out first so the new credentials
            // start clean.
            if (User.Identity.IsAuthenticated)
            {
                // if user logged after page load, logout and reload page
                if (User.Identity.Name == model.nick)
                {
                    return RedirectToAction(WebConst.UserHome, WebConst.UserHome);
                }
                else
                {
                    AuthenticationUtils.Logout(Response, Session);
                    return RedirectToAction(WebConst.Login.Index, WebConst.Login.This, new { reload = true });
                }
            }

            try
            {
                // The check is done by hand rather than by attribute, so a failure becomes a
                // redirect with invalid=true instead of an error page. The authenticated-user
                // branches above return before it runs.
                System.Web.Helpers.AntiForgery.Validate();
            }
            catch (HttpAntiForgeryException)
            {
                return RedirectToAction(WebConst.Login.Index, WebConst.Login.This, new { invalid = true });
            }

            if (ModelState.IsValid)
            {
                // A non-null license message is shown as the login error, and the password is then
                // never checked.
                string licenseError = CheckLicense(model);
                if (licenseError != null)
                {
                    ViewBag.LoginErrorMsg = licenseError;
                    return View(WebConst.Login.Index, model);
                }
                // An invalid model, wrong credentials or a failed login all end at the generic
                // invalid-username message below.
                if (Membership.ValidateUser(model.nick, model.Password))
                {
                    if (AuthenticationUtils.LoginValidatedUser(model.nick, Response.Cookies))
                    {
                        return RedirectToAction("UserHome", "UserHome");
                    }
                }
            }

            // if user not found or created or not activated
            ViewBag.LoginErrorMsg = Sentences.InvalidUsernameOP;
            return View(WebConst.Login.Index, model);

        }

        /// <summary>
        /// A GET on this action has no form data, so it just goes back to the login page.
        /// </summary>
        public ActionResult Authorise()
        {
            return RedirectToAction(WebConst.Login.Index);
        }

        public ActionResult Logout()
        {
            AuthenticationUtils.Logout(Response, Session);
            return RedirectToAction(WebConst.Login.Index, WebConst.Login.This);
        }

        public ActionResult TokenInvalid()
        {
            return View();
        }

        #region Recovery 
        public ActionResult Recovery(bool? invalid)
        {
            if (Session.UserID() != null)
            {
                return Redirect("~/UserHome/UserHome");
            }

            if (invalid == true)
            {
                ViewBag.ErrorMsg = Sentences.LoginTokenError;
            }
            return View(new CSBeHereWEB.Models.RecoveryModel());
        }

        [HttpPost]
        [ValidateAntiForgeryToken]
        public ActionResult Recovery(CSBeHereWEB.Models.RecoveryModel model)
        {
            // Someone already signed in is logged out and sent back to the login page rather than
            // given a recovery form.
            if (User.Identity.IsAuthenticated)
            {
                AuthenticationUtils.Logout(Response, Session);
                return RedirectToAction(WebConst.Login.Index, WebConst.Login.This, new { reload = true });
            }

            // The reset link is absolute: scheme, host and port are the site's address from the
            // WebUrl setting, not from the request, then the action path with the token is appended.
            model.SendEmail(ModelState.IsValid,
                token => ConfigurationManager.AppSettings["WebUrl"] + Url.Action(WebConst.Login.RecoveryPassword, WebConst.Login.This, new { token = token }));
            return View(WebConst.Login.Recovery, model);
        }

        public ActionResult RecoveryPassword(string token)
        {
            var userID = Session.UserID();

            if (userID != null)
            {
                return Redirect("~/UserHome/UserHome");
            }

            string username;
            // A blank or no longer valid token sends the visitor to the login page. A valid one is
            // carried into the form model so the POST can use it.
            if (!string.IsNullOrWhiteSpace(token) && CsMembership.ValidateUser(token, out username))
            {
                return View("RecoveryPassword", new CSBeHereWEB.Models.RecoveryPasswordModel(token));
            }

            return Redirect("~/Login/Index");

        }

        [HttpPost]
        [ValidateAntiForgeryToken]
        public ActionResult RecoveryPassword(CSBeHereWEB.Models.RecoveryPasswordModel model)
        {
            // Model validity is passed in, and the same view is re-rendered with the model whether
            // or not the password changed.
            model.TryChangePassword(ModelState.IsValid);

            return View("RecoveryPassword", model);
        }

        #endregion
    }
}
