/*
 * Serves download pages: DL and APP each render the view named after the action, without a model.
 */
namespace JaldeTra.Controllers
{
    using System.Web.Mvc;

    public class DownLoadController : Controller
    {
        public ActionResult DL()
        {
            return View();
        }
        public ActionResult APP()
        {
            return View();
        }
    }
}
