/*
 * Serves the home page and sign-out. Exit calls UserCenterManage.Remove before redirecting to the
 * Index controller.
 */
using DBUtility;
using System;
using System.Collections.Generic;
using System.Data.SqlClient;
using System.Web;
using System.Web.Mvc;
using JaldeTra.Models;

namespace JaldeTra.Controllers
{
    /// <summary>
    /// 首页控制器
    /// </summary>
    public class IndexController : Controller
    {
        #region 首页
        public ActionResult Index()
        {
            return View();
        }
        #endregion 

        #region 退出
        public ActionResult Exit()
        {
            // 注销登录信息
            UserCenterManage.Remove();
            // The redirect is issued only after Remove has run.
            return RedirectToAction("", "Index");
        }
        #endregion

    }
}
