/*
 * Adds HandleErrorAttribute to every action, so unhandled exceptions show the error view when
 * custom errors are on.
 */
using System.Web;
using System.Web.Mvc;

namespace JaldeTra
{
    public class FilterConfig
    {
        public static void RegisterGlobalFilters(GlobalFilterCollection filters)
        {
            filters.Add(new HandleErrorAttribute());
        }
    }
}
