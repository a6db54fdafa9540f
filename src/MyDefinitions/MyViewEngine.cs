using System.Web.Mvc;

namespace MyDefinitions
{
    public class MyViewEngine : RazorViewEngine
    {

        public MyViewEngine()
            : base()
        {
            // Views are looked up in order: the controller folder, then Shared, then the Views
            // root. No area paths are searched.
            ViewLocationFormats = new[]{
            "~/Views/{1}/{0}.cshtml",
            "~/Views/Shared/{0}.cshtml",
              "~/Views/{0}.cshtml",
            };
        }

        /// <summary>
        /// Passes the lookup through unchanged, so results come only from the formats above.
        /// </summary>
        public override ViewEngineResult FindView(ControllerContext controllerContext, string viewName, string masterName, bool useCache)
        {
            return base.FindView(controllerContext, viewName, masterName, useCache);
        }
    }
}
