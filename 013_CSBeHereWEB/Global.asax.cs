/*
 * Sets up the application at start: the model's connection name, areas, a global authorization
 * filter, and routes whose default leads to the login page. Each request takes its culture from
 * the Language cookie, and unhandled errors are logged and, except 404s, shown by UserHome's Error
 * action.
 */
using CSBeHereEFModel;
using CSBeHereWEB.Extensions;
using CSBeHereWEB.Extensions.CsAuthentication;
using System;
using System.Globalization;
using System.Threading;
using System.Web;
using System.Web.Mvc;
using System.Web.Routing;

namespace CSBeHereWEB
{
    public class MvcApplication : HttpApplication
    {
        protected void Application_Start()
        {
            // Conns.config (written by the installer) holds the model's connection under this name.
            CsbehereDbContext.GlobalConnectionString = "name=CsbehereDbContext";
            AreaRegistration.RegisterAllAreas();
            // The global filter has no module, so it checks only sign-in and web access on each
            // request.
            GlobalFilters.Filters.Add(new CsAuthorizeAttribute(false));
            RouteTable.Routes.IgnoreRoute("{resource}.axd/{*pathInfo}");
            // Attribute routes are mapped before the default route, which only matches what they
            // leave.
            RouteTable.Routes.MapMvcAttributeRoutes();
            RouteTable.Routes.MapRoute("Default", "{controller}/{action}/{id}", new { controller = WebConst.Login.This, action = WebConst.Login.Index, id = UrlParameter.Optional });
        }

        /// <summary>
        /// The language chosen in Settings (the Language cookie) for every request.
        /// </summary>
        protected void Application_BeginRequest()
        {
            var language = Request.Cookies["Language"]?.Value;
            if (!string.IsNullOrEmpty(language))
                Thread.CurrentThread.CurrentCulture = Thread.CurrentThread.CurrentUICulture = new CultureInfo(language);
        }

        protected void Application_Error()
        {
            var exception = Server.GetLastError();
            LogSingleton.Instance.AddLog(DateTime.Now + " " + Request.RawUrl + ": " + exception);
            // A 404 is only logged; the error stays set, so ASP.NET's own error handling answers
            // it.
            if (exception is HttpException http && http.GetHttpCode() == 404)
                return;
            Response.Clear();
            var route = new RouteData();
            route.Values["controller"] = WebConst.UserHome;
            route.Values["action"] = "Error";
            ((IController)new Controllers.UserHomeController()).Execute(new RequestContext(new HttpContextWrapper(Context), route));
            // Cleared after the Error page is written; otherwise ASP.NET would replace that
            // response with its own error page.
            Server.ClearError();
        }
    }
}
