/*
 * Serves the Agreement index page by rendering its conventionally named view.
 */
using System.Web.Mvc;

namespace JaldeTra.Controllers
{
    public class AgreementController : Controller
    {
        // GET: /Agreement/

        public ActionResult Index()
        {
            return View();
        }

    }
}
