/*
 * Returns the view for the download and trial page without passing it any model.
 */
using System;
using System.Web;
using System.Web.Mvc;

namespace JaldeTra.Controllers
{
    public class GameViewController : Controller
    {
        // GET: /GameView/
        #region 下载试玩
        public ActionResult Index()
        {
            return View();
        }
        #endregion
    }
}
