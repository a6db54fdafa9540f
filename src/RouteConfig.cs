/*
 * Sends MVC requests to controllers by path; .axd handler requests are left to their handlers.
 */
using System;
using System.Web;
using System.Web.Mvc;
using System.Web.Routing;

namespace JaldeTra
{
    public class RouteConfig
    {
        public static void RegisterRoutes(RouteCollection routes)
        {
            routes.IgnoreRoute("{resource}.axd/{*pathInfo}");

            // "/" goes to Index.Index, while "/Pay/Notify/5" reaches Pay.Notify with id 5, and id
            // may be left off.
            routes.MapRoute(
                name: "Default",
                url: "{controller}/{action}/{id}",
                defaults: new { controller = "Index", action = "Index", id = UrlParameter.Optional }
            );
        }
    }
}
