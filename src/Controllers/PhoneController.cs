/*
 * Serves the phone page by rendering its default view with no model or data.
 */
using System;
using System.Web;
using System.Web.Mvc;

namespace JaldeTra.Controllers
{
    public class PhoneController : Controller
    {
        //
        // GET: /Phone/

        public ActionResult Index()
        {
            return View();
        }

    }
}
