/*
 * Returns the header frame view with no model and no request data read.
 */
using System.Web;
using System.Web.Mvc;
using JaldeTra.Models;

namespace JaldeTra.Controllers
{
    /// <summary>
    /// 框架控制器
    /// </summary>
    public class IframeController : Controller
    {
        #region 头部框架
        public ActionResult Head()
        {
            return View();
        }
        #endregion
    }
}
