/*
 * Serves the game bulletin pages. Every action takes no input, reads no data and returns the view
 * named after itself, so all bulletin content lives in the views. A new bulletin needs only a new
 * action and a matching view.
 */
using System;
using System.Web;
using System.Web.Mvc;

namespace JaldeTra.Controllers
{
    public class GameBulletinController : Controller
    {
        // GET: /GameBulletin/
        #region 游戏公告
        public ActionResult Index()
        {
            return View();
        }

        public ActionResult Pk()
        {
            return View();
        }
        public ActionResult Exercise()
        {
            return View();
        }
        public ActionResult Game_ZJH()
        {
            return View();
        }
        public ActionResult Game_BJL()
        {
            return View();
        }
        public ActionResult Game_DZPK()
        {
            return View();
        }
        public ActionResult Game_GSWZ()
        {
            return View();
        }
        public ActionResult Game_NN()
        {
            return View();
        }
        #endregion
    }
}
