/*
 * Groups the site's scripts and stylesheets into named bundles, so a view asks for each set by one
 * virtual path; with bundling optimizations on, System.Web.Optimization serves each bundle as a
 * single minified response.
 */
using System.Web;
using System.Web.Optimization;

namespace JaldeTra
{
    public class BundleConfig
    {
        public static void RegisterBundles(BundleCollection bundles)
        {
            // Common.js shares this bundle with jQuery, so any view that renders ~/Scripts/jquery
            // gets both files.
            bundles.Add(new ScriptBundle("~/Scripts/jquery").Include(
                        "~/Scripts/jquery-1.10.2.min.js",
                        "~/Scripts/Common.js"));

            bundles.Add(new ScriptBundle("~/Scripts/ajaxForm").Include(
                        "~/Scripts/jquery.unobtrusive-ajax.min.js"));

            bundles.Add(new ScriptBundle("~/Scripts/jscal2").Include(
                        "~/Scripts/jscal2.js",
                        "~/Scripts/jscalExpand.js"));
            bundles.Add(new ScriptBundle("~/Scripts/pageination").Include(
                        "~/Scripts/myPagination.js"));

            bundles.Add(new ScriptBundle("~/Scripts/reg").Include(
                        "~/Scripts/registerVerify.js"));

            bundles.Add(new ScriptBundle("~/Scripts/organictabs").Include(
                        "~/Scripts/organictabs.jquery.js"));

            // This is the one style bundle, and it holds three calendar stylesheets under
            // ~/Content/jscalcss.
            bundles.Add(new StyleBundle("~/Content/jscalcss").Include(
                        "~/Content/jscal2.css",
                        "~/Content/border-radius.css",
                        "~/Content/gold.css"));
        }
    }
}
