/*
 * Turns a link opened from the game client into a stored UserCenter model and a redirect. Transfer
 * reads a numeric user id, a password and a numeric tag from the query string, then loads the
 * matching AccountsInfo row and converts it into a UserCenter. It passes that model to
 * UserCenterManage.SaveService and picks a destination from the tag. Missing, malformed or
 * unmatched input, or a database error, keeps the default redirect to the Index controller's index
 * action.
 */
using DBUtility;
using System;
using System.Data.SqlClient;
using System.Web;
using System.Web.Mvc;
using JaldeTra.Models;

namespace JaldeTra.Controllers
{
    /// <summary>
    /// 游戏进来 的路由控制器
    /// </summary>
    public class GameRouteController : Controller
    {
        // GET: /GameRoute/

        #region 页面跳转方式

        #region 用户路由
        /// <summary>
        /// 游戏跳转请求地址
        /// </summary>
        /// <returns></returns>
        public ActionResult Transfer()
        {
            // Default result, returned unchanged whenever a later check fails, so a bad link still
            // ends in a redirect rather than an error.
            RedirectToRouteResult redirectResult = RedirectToAction("index", "index");
            // Only the number of query string keys is checked here, not which keys they are. A
            // link with four unrelated keys passes this test and is then stopped by the parsing
            // below.
            if (Request.QueryString.Count >= 4)
            {
                string username = Request.QueryString["uname"];
                string password = Request.QueryString["pwd"];
                string tag = Request.QueryString["tag"];

                int tagValue = 0; int userId = 0;
                // Both tag and uname must parse as int, because uname carries the numeric user id
                // rather than an account name. For example uname=1001&tag=1 continues, while
                // uname=abc keeps the default redirect.
                if (int.TryParse(tag, out tagValue) && int.TryParse(username, out userId))
                {

                    #region 验证查询数据

                    UserCenter model = null;
                    try
                    {
                        // The row must match both the user id and LogonPass, so pwd has to equal
                        // the stored text exactly. When no row comes back, model stays null.
                        using (SqlDataReader reader = DBHelper.ExecuteReader(DBHelper.GameUserDBConnStr, System.Data.CommandType.Text,
                            "select Accounts,Gender,InsureScore,LastLogonDate,RegisterDate,Score,Nullity FROM AccountsInfo where userid = @uname and LogonPass = @LogonPass",
                            new SqlParameter("@uname", userId),
                            new SqlParameter("@LogonPass", password)))
                        {
                            if (reader.Read())
                            {
                                model = new UserCenter();
                                // Gender 1 maps to 男 and every other value to 女. The dates are
                                // stored as Int64 and formatted by ToDateStr, and the scores are
                                // formatted by ToOutDecimal.
                                model.Gender = Convert.ToInt32(reader["Gender"]) == 1 ? "男" : "女";
                                model.InsureScore = Convert.ToDecimal(reader["InsureScore"]).ToOutDecimal();
                                model.LastLogonDate = Convert.ToInt64(reader["LastLogonDate"]).ToDateStr();
                                model.RegisterDate = Convert.ToInt64(reader["RegisterDate"]).ToDateStr();
                                model.Score = Convert.ToDecimal(reader["Score"]).ToOutDecimal();
                                // Nullity 0 is shown as 正常 and any other value as 锁定.
                                model.Nullity = Convert.ToInt32(reader["Nullity"]) == 0 ? "正常" : "锁定";
                                model.Accounts = reader["Accounts"].ToString();
                                model.LogonPass = password;
                                model.Userid = userId;
                            }
                        }
                    }
                    catch (Exception ex)
                    {
                        // A failed query is only logged, so the request still ends in a redirect
                        // rather than an error page.
                        CoSysLog.WriteErrorLog("GameRouteController-Transfer", ex);
                    }
                    #endregion

                    // Only a matched account is saved and routed; otherwise the default redirect
                    // set at the top is returned.
                    if (model != null)
                    {
                        // Saving happens before the tag is examined. A tag outside 0 to 6
                        // therefore still stores the model and then falls back to the default
                        // redirect, because no case replaces it.
                        UserCenterManage.SaveService(model);

                        switch (tagValue)
                        {
                            case 0:
                                // Tag 0 lands on the same ShowAwards page as tag 4 with activtype
                                // 4.
                                redirectResult = RedirectToAction("ShowAwards", "ActivityCenter");
                                break;
                            case 1:
                                redirectResult = RedirectToAction("Center", "UserCenter");
                                break;
                            case 2:
                                // Tags 2 and 3 both go through UserCenter.LoginRoute and differ
                                // only in the tag route value passed along.
                                redirectResult = RedirectToAction("LoginRoute", "UserCenter", new { tag = "PayTotal" });
                                break;
                            case 3:
                                redirectResult = RedirectToAction("LoginRoute", "UserCenter", new { tag = "TradeMall" });
                                break;
                            case 4:    //优惠活动 		 类型[ 0:新手指引 1:新手体验 2:签到有礼 3:天天有任务 4:天天领取 5：充值达标送元宝 6:斯卡卡排行榜 7：绑定有礼 8:分享有礼 ]
                                // Tag 4 reads an extra key, activtype, that no check above looks
                                // at. When it is absent or empty, the activity centre index is
                                // used.
                                string activtype = Request.QueryString["activtype"];
                                if (string.IsNullOrEmpty(activtype))
                                {
                                    redirectResult = RedirectToAction("index", "ActivityCenter");
                                    break;
                                }
                                int at;
                                // A non-numeric activtype becomes -1 and falls to the default
                                // case. For example, activtype=x and activtype=9 both end at
                                // ActivityCenter index.
                                if (!int.TryParse(activtype, out at)) at = -1;
                                switch (at)
                                {
                                    case 0:    //新手指引
                                        redirectResult = RedirectToAction("Index", "Register");
                                        break;
                                    case 1:    //新手体验
                                        redirectResult = RedirectToAction("TrialActivity", "ActivityCenter");
                                        break;
                                    case 2:    //签到有礼
                                        redirectResult = RedirectToAction("SignActivity", "ActivityCenter");
                                        break;
                                    case 3:    //天天有任务
                                        redirectResult = RedirectToAction("DayTask", "ActivityCenter");
                                        break;
                                    case 4:    //天天领取 
                                        redirectResult = RedirectToAction("ShowAwards", "ActivityCenter");
                                        break;
                                    case 5:    //充值达标送元宝 
                                        redirectResult = RedirectToAction("RechargeAward", "ActivityCenter");
                                        break;
                                    case 6:   //斯卡卡排行榜
                                        redirectResult = RedirectToAction("PaiXing", "ActivityCenter");
                                        break;
                                    case 7:   //绑定有礼
                                        redirectResult = RedirectToAction("BindingActive", "ActivityCenter");
                                        break;
                                    case 8:   //分享有礼
                                        redirectResult = RedirectToAction("game", "Spread");
                                        break;
                                    default:
                                        redirectResult = RedirectToAction("index", "ActivityCenter");
                                        break;
                                }
                                break;
                            case 5:    //联系客服
                                redirectResult = RedirectToAction("index", "Contact");
                                break;
                            case 6:    //绑定手机
                                redirectResult = RedirectToAction("index", "Phone");
                                break;
                        }
                    }
                }
            }
            return redirectResult;
        }

      
        #endregion

        #endregion
    }
}
