/*
 * Serves the contact page: Index renders its default view.
 */
namespace JaldeTra.Controllers
{
    using System;
    using System.Web.Mvc;

    public class ContactController : Controller
    {
        public ActionResult Index()
        {
            return View();
        }
    }
}
