/*
 * Routes Web API requests under api/; the path picks the controller, the HTTP method picks the
 * action, and id is optional.
 */
using System.Web.Http;

namespace JaldeTra
{
    public static class WebApiConfig
    {
        public static void Register(HttpConfiguration config)
        {
            config.Routes.MapHttpRoute(
                name: "DefaultApi",
                routeTemplate: "api/{controller}/{id}",
                defaults: new { id = RouteParameter.Optional }
            );
        }
    }
}
