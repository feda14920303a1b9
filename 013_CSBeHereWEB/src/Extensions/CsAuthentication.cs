/*
 * Sign-in and authorization built on forms authentication and the session. The authorize attribute
 * gets the person's id from the session extension, which maps the forms identity's nick to a
 * person and caches the id, then checks that one of the person's roles in person_allroles has web
 * access and, for a module, a rolemoduleaccesses row. The membership provider checks a nick and
 * password or finds a nick by login token. The session extensions also keep page filter values
 * between requests.
 */
using CSBeHereEFModel;
using MilaLio.Const;
using System;
using System.Configuration;
using System.Linq;
using System.Web;
using System.Web.Mvc;
using System.Web.Security;

namespace CSBeHereWEB.Extensions.CsAuthentication
{
    /// <summary>
    /// Modules a page can be authorized on (the desktop's module names).
    /// </summary>
    public enum Feature
    {
        Dashboard,
        DayOverview,
    }

    /// <summary>
    /// Lets in a signed-in person who may use the web (a role with swaccess_www) and, unless
    /// constructed with false, has a role with access to the module. One who may not use the web
    /// is signed out.
    /// </summary>
    [AttributeUsage(AttributeTargets.Class | AttributeTargets.Method, AllowMultiple = true)]
    public class CsAuthorizeAttribute : AuthorizeAttribute
    {
        /// <summary>
        /// Compared with rolemoduleaccesses.modulename; null skips the module check.
        /// </summary>
        private readonly string _module;

        public CsAuthorizeAttribute(string moduleName)
        {
            _module = moduleName;
        }

        /// <summary>
        /// Dashboard maps to DASHBOARD and every other value to DAY_OVERVIEW, so a member added
        /// later would map to DAY_OVERVIEW.
        /// </summary>
        public CsAuthorizeAttribute(Feature feature) : this(feature == Feature.Dashboard ? ModuleNames.DASHBOARD : ModuleNames.DAY_OVERVIEW)
        {
        }

        /// <summary>
        /// Leaves the module null, so AuthorizeCore checks only sign-in and web access.
        /// </summary>
        public CsAuthorizeAttribute(bool moduleCheck) : this((string)null)
        {
        }

        protected override bool AuthorizeCore(HttpContextBase httpContext)
        {
            // Null when no one is signed in or the forms nick matches no person; both refuse the
            // request and lead to HandleUnauthorizedRequest.
            var userId = httpContext.Session.UserID();
            if (userId == null)
                return false;
            using (var ctx = new CsbehereDbContext())
            {
                // Kept as a query: it runs once for the web-access test and again inside the
                // module join.
                var roles = ctx.person_allroles.Where(par => par.personid == userId);
                // A person with no role at all also lands here, is signed out and loses the
                // session, so the next request starts unauthenticated.
                if (!roles.Any(par => par.swaccess_www))
                {
                    AuthenticationUtils.Logout(httpContext.Response, httpContext.Session);
                    return false;
                }
                // Example: module DASHBOARD and the person's roles 3 and 7; a rolemoduleaccesses
                // row (7, DASHBOARD) lets him in, one for role 5 alone does not.
                return _module == null || ctx.rolemoduleaccesses.Where(rma => rma.modulename == _module).Join(roles, rma => rma.roleid, par => par.roleid, (rma, par) => rma).Any();
            }
        }

        protected override void HandleUnauthorizedRequest(AuthorizationContext filterContext)
        {
            // Ajax calls get JSON with HTTP 401 for the page's script; other requests are
            // redirected to the login page with reload=true.
            if (filterContext.HttpContext.Request.IsAjaxRequest())
                filterContext.Result = JsonResponse.Response(Sentences.PleaseLoginAgain, System.Net.HttpStatusCode.Unauthorized);
            else
                filterContext.Result = new RedirectResult("~/Login/Index?reload=true");
        }
    }

    /// <summary>
    /// Lets in a person who may edit his own presence or the presence of others.
    /// </summary>
    public class CsAuthorizeCanEditOwnPresenceAttribute : CsAuthorizeAttribute
    {
        /// <summary>
        /// Skips the module check; the presence condition below takes its place.
        /// </summary>
        public CsAuthorizeCanEditOwnPresenceAttribute() : base(false)
        {
        }

        protected override bool AuthorizeCore(HttpContextBase httpContext)
        {
            if (!base.AuthorizeCore(httpContext))
                return false;
            // Value can't throw here: the base check has already refused a null id.
            var userId = httpContext.Session.UserID().Value;
            // Passes with the person's own flag, or when CanPersonChangePassPresenceOfOtherPerson
            // holds with his id as both arguments.
            using (var ctx = new CsbehereDbContext())
                return ctx.persons.Find(userId).caneditownpresence || ctx.CanPersonChangePassPresenceOfOtherPerson(userId, userId);
        }
    }

    /// <summary>
    /// The web's membership provider: a person's nick and password, or his login token.
    /// </summary>
    public class CsMembership : MembershipProvider
    {
        public override bool ValidateUser(string username, string password)
        {
            using (var ctx = new CsbehereDbContext())
            {
                // An unknown nick gives false; SingleOrDefault throws if two persons share the
                // nick.
                var person = ctx.persons.SingleOrDefault(p => p.nick == username);
                return person != null && person.IsPasswordValid(password);
            }
        }

        /// <summary>
        /// Outside the provider contract: returns the nick of the token's person through username,
        /// and false with null when no person holds the token.
        /// </summary>
        public static bool ValidateUser(string logintoken, out string username)
        {
            using (var ctx = new CsbehereDbContext())
                username = ctx.persons.Where(p => p.logintoken == logintoken).Select(p => p.nick).SingleOrDefault();
            return username != null;
        }

        public override string ApplicationName { get; set; }
        public override bool EnablePasswordRetrieval => false;
        public override bool EnablePasswordReset => false;
        public override bool RequiresQuestionAndAnswer => false;
        public override int MaxInvalidPasswordAttempts => 0;
        public override int PasswordAttemptWindow => 0;
        public override bool RequiresUniqueEmail => false;
        /// <summary>
        /// Only reported to callers; passwords are checked by person.IsPasswordValid.
        /// </summary>
        public override MembershipPasswordFormat PasswordFormat => MembershipPasswordFormat.Hashed;
        public override int MinRequiredPasswordLength => 0;
        public override int MinRequiredNonAlphanumericCharacters => 0;
        public override string PasswordStrengthRegularExpression => null;
        /// <summary>
        /// This operation and each one below throw NotSupportedException, so only ValidateUser
        /// works through the provider.
        /// </summary>
        public override MembershipUser CreateUser(string username, string password, string email, string passwordQuestion, string passwordAnswer, bool isApproved, object providerUserKey, out MembershipCreateStatus status) => throw new NotSupportedException();
        public override bool ChangePasswordQuestionAndAnswer(string username, string password, string newPasswordQuestion, string newPasswordAnswer) => throw new NotSupportedException();
        public override string GetPassword(string username, string answer) => throw new NotSupportedException();
        public override bool ChangePassword(string username, string oldPassword, string newPassword) => throw new NotSupportedException();
        public override string ResetPassword(string username, string answer) => throw new NotSupportedException();
        public override void UpdateUser(MembershipUser user) => throw new NotSupportedException();
        public override bool UnlockUser(string userName) => throw new NotSupportedException();
        public override MembershipUser GetUser(object providerUserKey, bool userIsOnline) => throw new NotSupportedException();
        public override MembershipUser GetUser(string username, bool userIsOnline) => throw new NotSupportedException();
        public override string GetUserNameByEmail(string email) => throw new NotSupportedException();
        public override bool DeleteUser(string username, bool deleteAllRelatedData) => throw new NotSupportedException();
        public override MembershipUserCollection GetAllUsers(int pageIndex, int pageSize, out int totalRecords) => throw new NotSupportedException();
        public override int GetNumberOfUsersOnline() => throw new NotSupportedException();
        public override MembershipUserCollection FindUsersByName(string usernameToMatch, int pageIndex, int pageSize, out int totalRecords) => throw new NotSupportedException();
        public override MembershipUserCollection FindUsersByEmail(string emailToMatch, int pageIndex, int pageSize, out int totalRecords) => throw new NotSupportedException();
    }

    public static class AuthenticationUtils
    {
        /// <summary>
        /// Signs in a validated person: the forms ticket cookie for his nick.
        /// </summary>
        public static bool LoginValidatedUser(string username, HttpCookieCollection cookies)
        {
            // A non-persistent cookie, so the sign-in ends with the browser session; the name must
            // be the nick, as UserID looks the person up by it. Always returns true.
            cookies.Add(FormsAuthentication.GetAuthCookie(username, false));
            return true;
        }

        public static void Logout(HttpResponseBase response, HttpSessionStateBase session)
        {
            // Abandoning the session also drops the cached UserID and UserName.
            FormsAuthentication.SignOut();
            session.Abandon();
        }
    }
}

namespace CSBeHereWEB
{
    /// <summary>
    /// Values kept in the session between requests, under fixed or caller-given keys.
    /// </summary>
    public static class SessionExtensions
    {
        /// <summary>
        /// The signed-in person's id, looked up by the nick of the forms identity and kept in the
        /// session.
        /// </summary>
        public static int? UserID(this System.Web.HttpSessionStateBase session)
        {
            // The lookup runs once per session; a stored null is looked up again on every call.
            if (session["UserID"] == null)
            {
                // Read from HttpContext.Current, not from the session argument, so a live request
                // is needed.
                var identity = System.Web.HttpContext.Current?.User?.Identity;
                if (identity == null || !identity.IsAuthenticated)
                    return null;
                using (var ctx = new CsbehereDbContext())
                    session["UserID"] = ctx.persons.Where(p => p.nick == identity.Name).Select(p => (int?)p.personid).SingleOrDefault();
                // Stored next to the id, so UserName() needs no query.
                session["UserName"] = identity.Name;
            }
            return (int?)session["UserID"];
        }

        public static string UserName(this System.Web.HttpSessionStateBase session)
        {
            // Calls UserID first, so the name is filled in on first use.
            return session.UserID() != null ? (string)session["UserName"] : null;
        }

        /// <summary>
        /// The person has a duty, which block absences are entered for.
        /// </summary>
        public static bool HaveSchedule(this System.Web.HttpSessionStateBase session)
        {
            // Any duty row of the person counts, whatever its dates.
            var userId = session.UserID();
            using (var ctx = new CsbehereDbContext())
                return ctx.personduties.Any(pd => pd.personid == userId);
        }

        /// <summary>
        /// A given value is stored and returned; else the stored value; else the default.
        /// </summary>
        public static DateTime TryGetDate(this System.Web.HttpSessionStateBase session, string key, DateTime? value, DateTime defaultValue)
        {
            // Example: a call with value D stores and returns D; a later call with null returns D;
            // a session without the key gives defaultValue.
            if (value != null)
                session[key] = value.Value;
            return (DateTime?)session[key] ?? defaultValue;
        }

        /// <summary>
        /// As TryGetDate; with write the value is stored even when null.
        /// </summary>
        public static int? TryGetInt(this System.Web.HttpSessionStateBase session, string key, int? value = null, int? defaultValue = null, bool write = false)
        {
            // write lets a caller clear the key by passing null; a stored null then yields
            // defaultValue.
            if (value != null || write)
                session[key] = value;
            return (int?)session[key] ?? defaultValue;
        }

        /// <summary>
        /// The month's first day of a given date, stored; else the stored month; else this month.
        /// </summary>
        public static DateTime? TryGetMonth(this System.Web.HttpSessionStateBase session, string key, DateTime? month)
        {
            if (month != null)
                session[key] = new DateTime(month.Value.Year, month.Value.Month, 1);
            // Any day is stored as its month's 1st, so all stored months compare equal within a
            // month.
            return (DateTime?)session[key] ?? new DateTime(DateTime.Today.Year, DateTime.Today.Month, 1);
        }
    }
}
