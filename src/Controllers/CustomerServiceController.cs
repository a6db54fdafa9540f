/*
 * Five actions serve customer-service pages, and each returns its default view, named after the
 * action, with no model or data access.
 */
namespace JaldeTra.Controllers
{
    using System;
    using System.Web.Mvc;

    public class CustomerServiceController : Controller
    {
        public ActionResult Index()
        {
            return View();
        }
        public ActionResult FAQ()
        {
            return View();
        }
        // 在线客服
        public ActionResult OnlineServer()
        {
            return View();
        }
        public ActionResult CunKuan()
        {
            return View();
        }
        public ActionResult QuKuan()
        {
            return View();
        }
    }
}
