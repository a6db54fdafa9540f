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

        /// <summary>
        /// Builds a view under the case of its file, as the path provider in Global.asax finds it
        /// ("dl" is DL.cshtml): Mono's build manager keeps a compiled view under that path.
        /// </summary>
        protected override IView CreateView(ControllerContext controllerContext, string viewPath, string masterPath)
        {
            return base.CreateView(controllerContext, VirtualPathProvider.GetFile(viewPath).VirtualPath, masterPath);
        }
    }
}
