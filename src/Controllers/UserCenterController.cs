/*
 * Serves the logged-in player's account pages: login, balance refresh, moving gold between the
 * carried balance and the safe, password, bank and phone updates, recharge orders for several
 * payment channels, the pages that channels return to, and the mall exchange. Most actions read
 * the session user through UserCenterManage, run a query or stored procedure through DBHelper, and
 * render a partial view whose message depends on the procedure's return code. Each recharge action
 * loads both recharge configurations, checks the channel name and the amount, and inserts an order
 * through an AddOrder helper. Only when that helper returns 0 does it build and sign the channel
 * form and send the browser to the transfer page. Actions that change balances write the session
 * UserCenter back with SaveService so later views show the new figures.
 */
using System;
using System.Data.SqlClient;
using System.Web.Mvc;
using JaldeTra.Models.Partial;
using JaldeTra.Models.PayForm;
using JaldeTra.Filters;
using JaldeTra.Models;
using System.Text.RegularExpressions;
using Common;
using System.Text;
using System.Data;
using _5dd.MerPay;
using _5dd.MerPay.Service;
using _5dd.MerPay.Entity;
using System.Collections.Generic;
using _5dd;
using System.Web.Security;
using System.Configuration;
using _5dd.MerPay.Util;
using DBUtility;

namespace JaldeTra.Controllers
{
    /// <summary>
    /// HandleError shows the shared error view for uncaught exceptions when custom errors are
    /// enabled. That matters here because many actions call Convert.ToDecimal or int parsing on
    /// posted strings, which throw on text that is not a number.
    /// </summary>
    [HandleError]
    public class UserCenterController : BaseController
    {
        #region 登录相关

        /// <summary>
        /// Usernames must be 6 to 16 ASCII letters or digits, anchored at both ends. For example
        /// "abc123" passes, while "ab12" (four characters) and "abc_123" (underscore) fail.
        /// AjaxLogin applies this to the trimmed name before any database or cache access.
        /// </summary>
        public static string userNameRegex = "^[a-zA-Z0-9]{6,16}$";
        /// <summary>
        /// A mobile number is a "1" followed by exactly ten digits, eleven characters in all.
        /// "12345" fails, and PartialPhoneInfo turns any failure into status -1 without touching
        /// the database.
        /// </summary>
        public static string userMobileRegex = "^1\\d{10}$";
        /// <summary>
        /// Requires one or more word, hyphen or dot characters, an "@", then a host part that ends
        /// in at least one group made of a dot and word characters.
        /// </summary>
        public static string userEmailRegex = @"^[\w\-\.]+@[\w\-\.]+(\.\w+)+$";

        /// <summary>
        /// 个人中心
        /// </summary>
        /// <returns></returns>
        public ActionResult Center()
        {
            // The session check decides the whole result. A visitor without a login session never
            // reaches the view and is sent to the Login action of this controller instead.
            if (UserCenterManage.IsLogin())
            {
                return View();
            }
            return RedirectToAction("login", "UserCenter");
        }

        /// <summary>
        /// 个人中心左侧登陆状态 用户已经登录
        /// </summary>
        /// <returns></returns>
        public ActionResult UserLoginStatus()
        {
            // The model stays null for anonymous visitors, so the _UserLoginStatus partial has to
            // handle a null model in order to draw the logged-out state.
            UserCenter user = null;
            if (UserCenterManage.IsLogin())
            {
                // Reads the UserCenter kept in the session by SaveService, including any balances
                // that later actions have adjusted in place.
                user = UserCenterManage.GetUserCenter();
            }
            else
            {
                user = null;
            }
            return PartialView("_UserLoginStatus", user);
        }

        /// <summary>
        /// 登陆ajax action
        /// </summary>
        /// <returns></returns>
        [HttpPost]
        public ActionResult AjaxLogin()
        {

            // This check repeats the HttpPost attribute. The else branch at the end answers with a
            // failure and an errornum of 3.
            if (Request.HttpMethod == "POST")
            {
                // Credentials are read from the raw form fields rather than from bound parameters,
                // so the client must post exactly these field names.
                string login_username = Request.Form["login_username"];
                string login_password = Request.Form["login_password"];
                // Starts at 0 and is replaced below by the per-IP failure count from the cache.
                // Every JSON reply echoes it, so the client can tell how many failures have built
                // up for its address.
                int errornum = 0;
                if (string.IsNullOrWhiteSpace(login_username))
                {
                    return Json(new { status = 0, message = "请输入用户名", errornum = errornum });
                }
                else
                {
                    // Trimming comes before the regex, so leading and trailing spaces are
                    // tolerated, and the trimmed name is the one used for the lookup.
                    login_username = login_username.Trim();
                    // A malformed name gets the same reply as a wrong password. It returns before
                    // the cache is read, so it does not add to the failure count.
                    if (!Regex.IsMatch(login_username, userNameRegex, RegexOptions.Compiled | RegexOptions.IgnoreCase))
                    {
                        return Json(new { status = 0, message = "用户名或密码错误", errornum = errornum });
                    }
                } if (string.IsNullOrEmpty(login_password))
                {
                    // The password is only tested for null or empty. Spaces are kept and take part
                    // in the MD5 hash as posted.
                    return Json(new { status = 0, message = "请输入密码", errornum = errornum });
                }
                //判断验证码

                UserCenter oUC = new UserCenter(-1, login_username, ProcessManage.MD5(login_password), ProcessManage.UIP());//修改登陆的参数传递
                // The application cache is shared by every request to the site, so the counter
                // kept in it belongs to a client IP, not to a session or an account.
                System.Web.Caching.Cache cache = HttpContext.Cache;
                if (cache[oUC.Userip] != null)
                {
                    // The cached value is the int stored at the failure branch below.
                    // Convert.ToInt32 turns it back from the object held in the cache.
                    errornum = Convert.ToInt32(cache[oUC.Userip]);
                }
                // Each failure stores a count of 1, 2, 3 and then 4. The captcha is first demanded
                // on the attempt after the fourth failure, when the stored count is 4 and so
                // greater than 3.
                if (errornum > 3)//出现错误操作三次，启用验证码
                {
                    string captch = Request.Form["login_captcha"];
                    // A wrong captcha returns before the credentials are checked. It therefore
                    // neither increases the counter nor clears it.
                    if (!WebSiteVerificationCode.CheckVCode(captch))
                    {
                        return Json(new { status = 0, message = "验证码不正确", errornum = errornum });
                    }
                }
                // DAL_UserCenter matches the name and hashed password. The code then reads Nullity
                // and Userid from oUC, so it depends on this call filling in the same object when
                // it finds a match.
                DAL_UserCenter _dalUser = new DAL_UserCenter();
                if (_dalUser.GetUserCenter(oUC))
                {
                    // The lock check runs before SaveService, so a locked account with a correct
                    // password never gets a session. Its IP counter is left as it was.
                    if (oUC.Nullity == "锁定")
                    {
                        return Json(new { status = 0, message = "您的账号已被锁定,禁止登陆网站", errornum = errornum });
                    }

                    // From here on, IsLogin and GetUserCenter in later requests see this user.
                    // Every other action in this controller depends on this session entry.
                    UserCenterManage.SaveService(oUC);
                    // A successful login wipes the IP's failure count, so the next failure starts
                    // again at 1 and the captcha is no longer required.
                    if (cache[oUC.Userip] != null) { cache.Remove(oUC.Userip); }

                    //判断是否作弊
                   //需求说明：客户登录成功后查询消息，检查是否作弊
                    DateTime cheatTime = DateTime.MinValue;
                    // Takes the newest cheat row by highest id. If the user has no rows,
                    // ExecuteScalar yields null.
                    string str = "select top 1 usetime from usercheatList where userId=@userId order by id desc";
                    object cheatTimeValue = null;
                    // If the query fails, the error is only logged. cheatTimeValue stays null, so
                    // the login still succeeds as if there were no cheat record.
                    try
                    {
                        cheatTimeValue = DBHelper.ExecuteScalar(DBHelper.TreasureDBConnStr, CommandType.Text, str, new SqlParameter("@userId", oUC.Userid));
                    }
                    catch (Exception e)
                    {
                        CoSysLog.WriteErrorLog("UserCenterController-AjaxLogin", e);
                    }
                   
                    // An empty cheatmessage at the end chooses status 1; a filled one chooses
                    // status 2.
                    string cheatmessage = "";
                    // Both a missing row (null) and a NULL column (DBNull) leave cheatTime at
                    // DateTime.MinValue, which the next test treats as "no record".
                    if (cheatTimeValue != null && cheatTimeValue != DBNull.Value) {
                        cheatTime = Convert.ToDateTime(cheatTimeValue);
                    }
                    // MinValue serves only as the marker for "no cheat record". Any real usetime
                    // enters the notice logic.
                    if(cheatTime != DateTime.MinValue){
                        //获取时间戳
                        long cheatTimestamp = MyExtend.ToLongTime(cheatTime);
                        
                        //得到时间戳
                        string cookieValue = GetCookie("pj_alterCheat");
                        // A missing cookie gives "", and TryParse then leaves shownTimestamp at 0.
                        // So a cleared or garbled cookie counts as "notice not shown yet".
                        long shownTimestamp;
                        long.TryParse(cookieValue, out shownTimestamp);
                        // The notice is shown once per record. The cookie keeps the timestamp of
                        // the last record shown: if the cookie holds T1 and the newest record is
                        // T1, the reply is status 1; when a newer record T2 appears, the message
                        // is built and the cookie is rewritten to T2.
                        if (shownTimestamp != cheatTimestamp)
                        {
                            // Only the date part of usetime, as yyyy-MM-dd, goes into the notice
                            // text.
                            cheatmessage = string.Format("您有一次作弊记录，记录时间：{0}请遵守游戏规则",cheatTime.ToString("yyyy-MM-dd"));
                            // WriteCookie sets the cookie HttpOnly with a 365-day expiry, so the
                            // "already shown" mark survives browser restarts for a year.
                            WriteCookie("pj_alterCheat", cheatTimestamp.ToString(), 365);
                        }
                    
                    }
                      
                       
                         
                    // Status 1 means a plain success and status 2 means a success with a notice
                    // for the client to display. Both reset errornum to 0 in the reply, matching
                    // the cache entry removed above.
                    if (string.IsNullOrEmpty(cheatmessage))
                    {
                        return Json(new { status = 1, message = "", errornum = 0 }); 
                    }
                    else
                    {
                        return Json(new { status = 2, message = cheatmessage, errornum = 0 }); 
                    }
                }
                else
                {
                    // Only a credential mismatch adds to the count. The sliding 20-minute expiry
                    // restarts whenever the entry is read or rewritten, and every attempt reads
                    // it, so the count clears only after 20 minutes with no login attempt from
                    // that IP.
                    errornum = errornum + 1;
                    cache.Insert(oUC.Userip, errornum, null, System.Web.Caching.Cache.NoAbsoluteExpiration, TimeSpan.FromMinutes(20));

                    return Json(new { status = 0, message = "用户名或密码错误", errornum = errornum });
                }
            }
            else
            {
                // Non-POST requests get the generic failure reply with errornum fixed at 3.
                return Json(new { status = 0, message = "用户名或密码错误", errornum = 3 });
            }

        }

        public ActionResult Login()
        {
            return View();
        }

        /// <summary>
        /// 用户已登录 使用 补充注册信息 此页面目前已经不适用 项目中间增加了对密码的强制更改。
        /// </summary>
        /// <param name="regaccount"></param>
        /// <returns></returns>
        [HttpPost]
        [CheckUserLogon]
        public ActionResult PartialUserInfo(string regaccount)
        {
            // A non-empty regaccount is put into the RegSucceedMessage template through
            // string.Format, so that template must contain a {0} placeholder or the account name
            // is not shown.
            if (!string.IsNullOrEmpty(regaccount))
            {
                ViewData.Add("errormsg", string.Format(WebSitMessage.WriteSuccessMessage("RegSucceedMessage"), regaccount));
            }
            // The partial always gets the session user. CheckUserLogon is expected to have
            // rejected anonymous callers before this runs.
            return PartialView("_UserInfo", UserCenterManage.GetUserCenter());
        }

        /// <summary>
        /// 更新用户信息，
        /// </summary>
        /// <returns></returns>
        [HttpPost]
        [CheckUserLogon]
        public ActionResult UpdateUserinfo()
        {
            // Copies the current Score and InsureScore from AccountsInfo into the session user. If
            // the query fails or returns no row, the session copy is left as it was and the
            // partial still renders.
            try
            {
                // The using block disposes the reader, and with it whatever DBHelper opened for
                // it, even when the body throws.
                using (SqlDataReader reader = DBHelper.ExecuteReader(DBHelper.GameUserDBConnStr, CommandType.Text, "SELECT InsureScore,Score from AccountsInfo where userid = @userid",
                    new SqlParameter("@userid", UserCenterManage.GetUserID())))
                {
                    if (reader.Read())
                    {
                        UserCenter uc = UserCenterManage.GetUserCenter();
                        // Stored values pass through MyExtend.ToOutDecimal before reaching the
                        // session. PartialSaveScore and PartialGetScore later add and subtract
                        // amounts in these same converted units.
                        uc.Score = MyExtend.ToOutDecimal(Convert.ToDecimal(reader["Score"]));
                        uc.InsureScore = MyExtend.ToOutDecimal(Convert.ToDecimal(reader["InsureScore"]));
                        // The session object is changed in place and then saved again, so later
                        // views in this session show the refreshed balances.
                        UserCenterManage.SaveService(uc);
                    }
                }
            }
            catch (Exception e)
            {
                CoSysLog.WriteErrorLog("UserCenterController-UpdateUserinfo",e);
            }
            // The view is rendered from GetUserCenter rather than from the uc object above, which
            // gives the same result on success and the old session values on failure.
            return PartialView("_UserInfo", UserCenterManage.GetUserCenter());
        }

        #endregion

        #region 银行信息
        /// <summary>
        /// 更新银行信息
        /// </summary>
        /// <returns></returns>
        [HttpPost]
        [CheckUserLogon]
        public ActionResult PartialBankInfo()
        {
            // The model starts empty. When YB_CheckBindBank returns no row or throws, the fields
            // stay empty and the view shows the "not bound" tag.
            BankInfo exModel = new BankInfo();
            try
            {
                using (SqlDataReader reader = DBHelper.ExecuteReader(DBHelper.GameUserDBConnStr, CommandType.StoredProcedure, "YB_CheckBindBank",
                      new SqlParameter("@USERID", UserCenterManage.GetUserID())))
                {
                    if (reader.Read())
                    {
                        // The Compellation column fills BankAccount. UpdateBankInfo sends the same
                        // value back as @BankAccount.
                        exModel.BankAccount = Convert.ToString(reader["Compellation"]);
                        exModel.BankName = Convert.ToString(reader["BankName"]);
                        exModel.BankNum = Convert.ToString(reader["BankNum"]);
                        exModel.BankAddress = Convert.ToString(reader["BankAddress"]);
                    }
                }
            }
            catch (Exception e)
            {
                CoSysLog.WriteErrorLog("UserCenterController-PartialBankInfo",e);
            }
            // Only BankName decides the tag here, whereas PartialBindInfo needs all six fields to
            // be filled.
            if (!string.IsNullOrEmpty(exModel.BankName))
            {
                exModel.Tags = WebSitMessage.GetString("BankInfoIsBindTag");
            }
            else
            {
                exModel.Tags = WebSitMessage.GetString("BankInfoNotBindTag");
            }
            return PartialView("_BankInfo", exModel);
        }

        [CheckUserLogon]
        [HttpPost]
        public ActionResult UpdateBankInfo(string name_bankName, string name_bankNum, string name_bankOpenAddress, string hide_bankaccount)
        {
            // The model echoes the posted values, so the partial shows what the user typed
            // whatever the outcome.
            BankInfo exModel = new BankInfo();
            exModel.BankAccount = hide_bankaccount;
            exModel.BankAddress = name_bankOpenAddress;
            exModel.BankName = name_bankName;
            exModel.BankNum = name_bankNum;
            // The code reads the return value through parameters[0] by position, so the @return
            // parameter must stay first in this array.
            SqlParameter[] parameters = {
				        new SqlParameter("@return",SqlDbType.Int),
                        new SqlParameter("@BankAccount",exModel.BankAccount),
                         new SqlParameter("@BankName",name_bankName),
                          new SqlParameter("@BankNum",name_bankNum),
                           new SqlParameter("@BankAddress",name_bankOpenAddress),
                            new SqlParameter("@Userid",UserCenterManage.GetUserID())
                                        };
            // Marking the parameter as ReturnValue makes it receive the procedure's RETURN code
            // after ExecuteNonQuery instead of being sent as an input.
            parameters[0].Direction = ParameterDirection.ReturnValue;
            try
            {
                // If the call throws, the catch returns "fail" at once, with no Tags or
                // EerrorMessage set and without logging the exception.
                DBHelper.ExecuteNonQuery(DBHelper.GameUserDBConnStr, CommandType.StoredProcedure, "YB_UpdateBankInfo", parameters);
            }
            catch
            {
                ViewData.Add("errormsg", "fail");
                return PartialView("_BankInfo", exModel);
            }
            // Only a return code of 1 counts as bound. Every other code, including 0 from a
            // procedure that returns nothing, shows the "not bound" tag and the
            // UpdateBankInfoWrong message.
            int result = Convert.ToInt32(parameters[0].Value);
            if (result == 1)
            {
                exModel.Tags = WebSitMessage.GetString("BankInfoIsBindTag");
                exModel.EerrorMessage = WebSitMessage.WriteErrorMessageText("UpdareBankInfoSucess");
                ViewData.Add("errormsg", "succeed");
            }
            else
            {
                exModel.Tags = WebSitMessage.GetString("BankInfoNotBindTag");
                exModel.EerrorMessage = WebSitMessage.WriteErrorMessageText("UpdateBankInfoWrong");
                ViewData.Add("errormsg", "fail");
            }
            return PartialView("_BankInfo", exModel);
        }
        #endregion

        #region 游戏记录
        [HttpPost]
        [CheckUserLogon]
        public ActionResult PartialGameRecord()
        {
            return PartialView("_GameRecord");
        }

        [HttpPost]
        [CheckUserLogon]
        public ActionResult PartialUserGameRecord()
        {
            return PartialView("_UserGameRecord");
        }
        #endregion

        /// <summary>
        /// 退出登陆
        /// </summary>
        /// <returns></returns>
        public ActionResult PartialExit()
        {
            // Removes the session user, so every action marked CheckUserLogon rejects this client
            // from then on. The plain "0" body tells the AJAX caller that logout finished.
            UserCenterManage.Remove();
            return Content("0");
        }

        /// <summary>
        /// 登陆密码
        /// </summary>
        /// <returns></returns>
        [HttpPost]
        [CheckUserLogon]
        public ActionResult PartialULogonPass()
        {
            // The change runs only when current_password is posted. A post without it just renders
            // the empty form, which is how the page is first loaded.
            Models.Partial.ULogonPass exModel = new Models.Partial.ULogonPass();
            string currentpwd = Request.Form["current_password"];
            string newpwd1 = Request.Form["new_password"];
            string newpwd2 = Request.Form["new_password2"];
            if (!string.IsNullOrEmpty(currentpwd))
            {
                // New passwords shorter than 6 characters are refused before any database call.
                // Whitespace counts toward the length.
                if (string.IsNullOrEmpty(newpwd1) || newpwd1.Length < 6)
                {
                    exModel.EerrorMessage = "密码不能少于6位";
                    return PartialView("_ULogonPass", exModel);
                }
                // The confirmation must match the first new password exactly, with an ordinal,
                // case-sensitive comparison.
                if (string.IsNullOrEmpty(newpwd2) || newpwd2 != newpwd1)
                {
                    exModel.EerrorMessage = "两次输入的密码不一致";
                    return PartialView("_ULogonPass", exModel);
                }
                // Both passwords are sent as MD5 hashes. YB_UpdateLogonpass compares the old hash
                // itself and reports a mismatch with return code 2.
                SqlParameter[] parameters = {
				        new SqlParameter("@return",SqlDbType.Int),
                        new SqlParameter("@LOGONPASS",ProcessManage.MD5(newpwd2)),
                         new SqlParameter("@O_LOGONPASS",ProcessManage.MD5(currentpwd)),
                          new SqlParameter("@USERID",UserCenterManage.GetUserID())
                                        };
                parameters[0].Direction = ParameterDirection.ReturnValue;
                try
                {
                    // If the call throws, the error is logged, and the unset return value turns
                    // into 0 through Convert.ToInt32(null), which shows the UpLogonPassFail
                    // message.
                    DBHelper.ExecuteNonQuery(DBHelper.GameUserDBConnStr, CommandType.StoredProcedure, "YB_UpdateLogonpass", parameters);
                }
                catch (Exception e)
                {
                    CoSysLog.WriteErrorLog("UserCenterController-PartialULogonPass",e);
                }
                // Return codes: 1 means changed, 2 means the old password was wrong, and anything
                // else means a general failure.
                int result = Convert.ToInt32(parameters[0].Value);
                if (result == 1)
                {
                    exModel.EerrorMessage = WebSitMessage.WriteErrorMessageText("UpLogonPassSucess");
                }
                else if (result == 2)
                {
                    exModel.EerrorMessage = WebSitMessage.WriteErrorMessageText("OldLogonPassWrong");
                }
                else
                {
                    exModel.EerrorMessage = WebSitMessage.WriteErrorMessageText("UpLogonPassFail");
                }
            }
            return PartialView("_ULogonPass", exModel);
        }
        /// <summary>
        /// 朕金币放保险柜ajax方法
        /// </summary>
        /// <param name="amount"></param>
        /// <returns></returns>
        [HttpPost]
        [CheckUserLogon]
        public ActionResult PartialSaveScore(string amount)
        {
            // SaveScore is built with its tag text up front, so every early return still shows the
            // tag.
            SaveScore exModel = new SaveScore(WebSitMessage.GetString("SaveScoreTag"));
            // An empty amount skips every check and just draws the form. "12.5" fails int parsing
            // and gets the "must be a number" message; "0" or "-5" gets the "must be a positive
            // integer" message.
            if (!string.IsNullOrEmpty(amount))
            {
                int innum = 0;
                if (!int.TryParse(amount, out innum))
                {
                    exModel.EerrorMessage = "存入金额应为数字";
                    return PartialView("_SaveScore", exModel);
                }
                if (innum <= 0)
                {
                    exModel.EerrorMessage = "存入金额应为大于0的正整数";
                    return PartialView("_SaveScore", exModel);
                }
            }
            // By this point any non-empty amount is a positive integer. Convert.ToDecimal reads
            // the same text again for the stored procedure.
            if (!string.IsNullOrEmpty(amount) && Convert.ToDecimal(amount) > 0)
            {
                decimal _amount = Convert.ToDecimal(amount);
                // @SCORE is the amount converted through MyExtend.ToInDecimal. @UIP passes the
                // client IP from ProcessManage.UIP to the procedure.
                SqlParameter[] parameters = {
				        new SqlParameter("@return",SqlDbType.Int),
                        new SqlParameter("@SCORE",MyExtend.ToInDecimal(_amount)),
                        new SqlParameter("@USERID",UserCenterManage.GetUserID()),
                       // 新增参数
                        new SqlParameter("@UIP", ProcessManage.UIP()),
                                        };
                parameters[0].Direction = ParameterDirection.ReturnValue;
                // If YB_SaveInsureScore throws, the return value stays unset, Convert.ToInt32
                // turns it into 0, and the ServerError message is shown.
                try
                {
                    //存入单位是万，保险柜的的单位也一致
                    DBHelper.ExecuteNonQuery(DBHelper.GameUserDBConnStr, CommandType.StoredProcedure, "YB_SaveInsureScore", parameters);
                }
                catch (Exception e)
                {
                    CoSysLog.WriteErrorLog("UserCenterController-PartialSaveScore", e);
                }
                int result = Convert.ToInt32(parameters[0].Value);
                // Code 102 uses the GetScoreInfu message key, 200 uses IsGameLocker, and 1 is
                // success. Any other code falls through to ServerError.
                if (result == 102)
                {
                    exModel.EerrorMessage = WebSitMessage.WriteErrorMessageText("GetScoreInfu");
                }
                else if (result == 200)
                {
                    exModel.EerrorMessage = WebSitMessage.WriteErrorMessageText("IsGameLocker");
                }
                else if(result==1)
                {
                    exModel.EerrorMessage = WebSitMessage.WriteErrorMessageText("GoldReturnsSucess");
                    // The session is adjusted by the unconverted amount instead of being read
                    // again from the database. For example, Score 500 and InsureScore 100 with an
                    // amount of 200 become Score 300 and InsureScore 300.
                    UserCenter uc = UserCenterManage.GetUserCenter();
                    uc.InsureScore = uc.InsureScore + _amount;
                    uc.Score = uc.Score - _amount;
                    UserCenterManage.SaveService(uc);
                }
                else
                {
                    exModel.EerrorMessage = WebSitMessage.WriteErrorMessageText("ServerError");
                }

            }
            return PartialView("_SaveScore", exModel);
        }
        /// <summary>
        /// 从保险柜取出金币ajax方法
        /// </summary>
        /// <param name="amount"></param>
        /// <param name="login_pwd"></param>
        /// <param name="account_pwd"></param>
        /// <returns></returns>
        [HttpPost]
        [CheckUserLogon]
        public ActionResult PartialGetScore(string amount, string login_pwd, string account_pwd)
        {
            // The flow is: check whether withdrawals are allowed, validate the amount, require
            // both passwords, call YB_GetInsureScore_YS, and on success shift the session balances
            // the opposite way to PartialSaveScore.
            GetScore exModel = new GetScore(WebSitMessage.GetString("GetScoreTag"));

            #region 是否允许提取保险柜中的金币
            // IsInsureOperate is read per user from IndividualDatum, and its value controls
            // whether withdrawal from the safe is allowed at all.
            string sql = "select IsInsureOperate from IndividualDatum where UserID=@UserId";
            SqlParameter param = new SqlParameter("@UserId", UserCenterManage.GetUserID());
            int isInsureOperate = 0;
            object insureOperateValue = "";
            try
            {
                insureOperateValue = DBHelper.ExecuteScalar(DBHelper.GameUserDBConnStr, CommandType.Text, sql, param);
            }
            catch (Exception e)
            {
                CoSysLog.WriteErrorLog("GameapiController-PartialGetScore", e);
            }
            // A missing row or a NULL flag counts as allowed (1). Only an explicit 0 blocks
            // withdrawal.
            if (insureOperateValue == null || insureOperateValue == DBNull.Value)
            {
                isInsureOperate = 1;
            }
            else
            {
                isInsureOperate = Convert.ToInt32(insureOperateValue);
            }
            // A blocked user gets the refusal through ViewBag.IsAllowed rather than EerrorMessage,
            // and the form returns before the amount is looked at.
            if (isInsureOperate == 0)
            {
                ViewBag.IsAllowed = "不允许提取保险柜中的金币";
                return PartialView("_GetScore", exModel);
            }
            #endregion

            // Same amount rules as for deposits: empty shows the form, non-integer text is
            // refused, and zero or negative values are refused.
            if (!string.IsNullOrEmpty(amount))
            {
                int innum = 0;
                if (!int.TryParse(amount, out innum))
                {
                    exModel.EerrorMessage = "提取金额应为数字";
                    return PartialView("_GetScore", exModel);
                }
                if (innum <= 0)
                {
                    exModel.EerrorMessage = "提取金额应为大于0的正整数";
                    return PartialView("_GetScore", exModel);
                }
            }
            if (!string.IsNullOrEmpty(amount) && Convert.ToDecimal(amount) > 0)
            {
                // Both the login password and the safe password must be posted. Either one missing
                // gives the "enter both passwords" message without calling the procedure.
                if (!string.IsNullOrEmpty(login_pwd) && !string.IsNullOrEmpty(account_pwd))
                {
                    decimal _amount = Convert.ToDecimal(amount);
                    // Both passwords go to the procedure as MD5 hashes, and the procedure reports
                    // which one is wrong through return codes 100 and 101.
                    SqlParameter[] parameters = {
				        new SqlParameter("@return",SqlDbType.Int),
                        new SqlParameter("@SCORE",MyExtend.ToInDecimal(_amount)),
                        new SqlParameter("@USERID",UserCenterManage.GetUserID()),
                        new SqlParameter("@InsurePass",ProcessManage.MD5(account_pwd)),
                        new SqlParameter("@LogonPass",ProcessManage.MD5(login_pwd)),
                        new SqlParameter("@UIP",ProcessManage.UIP())
                                        };
                    parameters[0].Direction = ParameterDirection.ReturnValue;
                    try
                    {
                        DBHelper.ExecuteNonQuery(DBHelper.GameUserDBConnStr, CommandType.StoredProcedure, "YB_GetInsureScore_YS", parameters);
                    }
                    catch (Exception e)
                    {
                        CoSysLog.WriteErrorLog("GameapiController-PartialGetScore", e);
                    }
                    // Codes: 100 wrong safe password, 101 wrong login password, 102 GetScoreInfu,
                    // 200 IsGameLocker, 201 amount below zero, 202 no withdrawal permission, 1
                    // success. An exception yields 0 and shows ServerError.
                    int result = Convert.ToInt32(parameters[0].Value);
                    if (result == 100)
                    {
                        exModel.EerrorMessage = WebSitMessage.WriteErrorMessageText("InsurePassWrong");
                    }
                    else if (result == 101)
                    {
                        exModel.EerrorMessage = WebSitMessage.WriteErrorMessageText("LogonPassWrong");
                    }
                    else if (result == 102)
                    {
                        exModel.EerrorMessage = WebSitMessage.WriteErrorMessageText("GetScoreInfu");
                    }
                    else if (result == 200)
                    {
                        exModel.EerrorMessage = WebSitMessage.WriteErrorMessageText("IsGameLocker");
                    }
                    else if (result == 201)
                    {
                        exModel.EerrorMessage = "提取的金币不能小于0";
                    }
                    else if (result == 202)
                    {
                        exModel.EerrorMessage = "没有提取的权限";
                    }                    
                    else if (result == 1)
                    {
                        exModel.EerrorMessage = WebSitMessage.WriteErrorMessageText("GoldReturnsSucess");
                        // On success the session gains the amount in Score and loses it from
                        // InsureScore. For example, InsureScore 300 and Score 100 with an amount
                        // of 50 become 250 and 150.
                        UserCenter uc = UserCenterManage.GetUserCenter();
                        uc.InsureScore = uc.InsureScore - _amount;
                        uc.Score = uc.Score + _amount;
                        UserCenterManage.SaveService(uc);
                    }
                    else
                    {
                        exModel.EerrorMessage = WebSitMessage.WriteErrorMessageText("ServerError");
                    }
                }
                else
                {
                    exModel.EerrorMessage = "请输入登录密码和保险柜密码";
                }
            }
            return PartialView("_GetScore", exModel);
        }
        /// <summary>
        /// 绑定银行信息
        /// </summary>
        /// <returns></returns>
        [HttpPost]
        [CheckUserLogon]
        public ActionResult PartialBindInfo()
        {
            // Every field starts as "" rather than null, so the emptiness test below behaves the
            // same when YB_CheckBindBank returns no row or throws.
            BankInfo exModel = new BankInfo();
            exModel.Mobile = "";
            exModel.QQ = "";
            exModel.BankAccount = "";
            exModel.BankAddress = "";
            exModel.BankName = "";
            exModel.BankNum = "";
            try
            {
                using (SqlDataReader reader = DBHelper.ExecuteReader(DBHelper.GameUserDBConnStr, CommandType.StoredProcedure, "YB_CheckBindBank",
                      new SqlParameter("@USERID", UserCenterManage.GetUserID())))
                {
                    if (reader.Read())
                    {
                        exModel.BankAccount = Convert.ToString(reader["Compellation"]);
                        exModel.BankName = Convert.ToString(reader["BankName"]);
                        exModel.BankNum = Convert.ToString(reader["BankNum"]);
                        exModel.BankAddress = Convert.ToString(reader["BankAddress"]);
                        exModel.QQ = Convert.ToString(reader["QQ"]);
                        exModel.Mobile = Convert.ToString(reader["MobilePhone"]);
                    }
                }
            }
            catch (Exception e)
            {
                CoSysLog.WriteErrorLog("UserCenterController-PartialBindInfo", e);
            }
            // All six fields must be non-empty, including QQ and MobilePhone, before the "already
            // bound" tag is shown. One missing field gives the "please bind" tag.
            if (!string.IsNullOrEmpty(exModel.BankAccount) && !string.IsNullOrEmpty(exModel.BankName) && !string.IsNullOrEmpty(exModel.BankNum) && !string.IsNullOrEmpty(exModel.BankAddress) &&
                !string.IsNullOrEmpty(exModel.QQ) && !string.IsNullOrEmpty(exModel.Mobile))
            {
                //银行卡已绑定，如需修改请联系客服
                exModel.Tags = "银行卡已绑定，如需修改请联系客服";
            }
            else
            {
                exModel.Tags = "您还未绑定银行卡，请绑定";
            }
            return PartialView("_BindInfo", exModel);
        }
        /// <summary>
        /// 修改取金币保险柜密码
        /// </summary>
        /// <returns></returns>
        [HttpPost]
        [CheckUserLogon]
        public ActionResult PartialUInInsurePass()
        {
            // Same steps as PartialULogonPass, but it changes the safe password through
            // YB_UpdateInInsurePass. It reuses the login-password message keys, so the texts shown
            // are the ones for the login password.
            Models.Partial.UInInsurePass exModel = new Models.Partial.UInInsurePass();
            string currentpwd = Request.Form["current_password"];
            string newpwd1 = Request.Form["new_password"];
            string newpwd2 = Request.Form["new_password2"];
            if (!string.IsNullOrEmpty(currentpwd))
            {
                if (string.IsNullOrEmpty(newpwd1) || newpwd1.Length < 6)
                {
                    exModel.EerrorMessage = "密码不能少于6位";
                    return PartialView("_UInInsurePass", exModel);
                }
                // The second new password must equal the first exactly before the old one is
                // checked against the database.
                if (string.IsNullOrEmpty(newpwd2) || newpwd2 != newpwd1)
                {
                    exModel.EerrorMessage = "两次输入的密码不一致";
                    return PartialView("_UInInsurePass", exModel);
                }
                SqlParameter[] parameters = {
				        new SqlParameter("@return",SqlDbType.Int),
                        new SqlParameter("@InsurePassPASS",ProcessManage.MD5(newpwd2)),
                        new SqlParameter("@O_InsurePassPASS",ProcessManage.MD5(currentpwd)),
                        new SqlParameter("@USERID",UserCenterManage.GetUserID())
                                        };
                parameters[0].Direction = ParameterDirection.ReturnValue;
                try
                {
                    DBHelper.ExecuteNonQuery(DBHelper.GameUserDBConnStr, CommandType.StoredProcedure, "YB_UpdateInInsurePass", parameters);
                }
                catch (Exception e)
                {
                    CoSysLog.WriteErrorLog("UserCenterController-PartialUInInsurePass",e);
                }
                // If the procedure throws, Convert.ToInt32 on the unset value gives 0, which lands
                // in the UpLogonPassFail branch.
                int result = Convert.ToInt32(parameters[0].Value);
                if (result == 1)
                {
                    exModel.EerrorMessage = WebSitMessage.WriteErrorMessageText("UpLogonPassSucess");
                }
                else if (result == 2)
                {
                    exModel.EerrorMessage = WebSitMessage.WriteErrorMessageText("OldLogonPassWrong");
                }
                else
                {
                    exModel.EerrorMessage = WebSitMessage.WriteErrorMessageText("UpLogonPassFail");
                }
            }
            return PartialView("_UInInsurePass", exModel);
        }
        /// <summary>
        /// 手机信息
        /// </summary>
        /// <returns></returns>
        [HttpPost]
        [CheckUserLogon]
        public ActionResult PartialPhoneInfo()
        {
            // The same action both shows and updates the phone number. A post without name_mobile
            // only reads the stored number.
            string mobile = Request.Form["name_mobile"];
            string OldMobile = string.Empty;
            // Status values: 10 means no update was tried, -1 means the format was rejected, and
            // any other value is the count of rows the UPDATE changed.
            int status = 10;
            if (!string.IsNullOrEmpty(mobile))
            {
                // The number is checked against userMobileRegex. Letters cannot pass it, so
                // IgnoreCase has no effect here.
                if (!Regex.IsMatch(mobile, userMobileRegex, RegexOptions.Compiled | RegexOptions.IgnoreCase))
                {
                    status = -1;
                }
                else
                {
                    string strUpSql = "update IndividualDatum set MobilePhone = @MobilePhone where  UserID=@USERID";
                    SqlParameter[] parms = new SqlParameter[] {
                new SqlParameter("@MobilePhone", mobile),
				new SqlParameter("@USERID", UserCenterManage.GetUserID()) };
                    try
                    {
                        // ExecuteNonQuery returns the rows changed, so status 1 means exactly one
                        // IndividualDatum row got the new number. If the call throws, status stays
                        // 10.
                        status = DBHelper.ExecuteNonQuery(DBHelper.GameUserDBConnStr, CommandType.Text, strUpSql, parms);
                    }
                    catch (Exception e)
                    {
                        CoSysLog.WriteErrorLog("UserCenterController-PartialPhoneInfo", e);
                    }
                }
            }
            // With status still 10 (nothing posted, or the update threw), the stored number is
            // read back. With status 1 the posted number is shown. With -1, 0 or more than 1,
            // OldMobile stays empty.
            if (status == 10 && status != 1)
            {
                try
                {
                    using (SqlDataReader reader = DBHelper.ExecuteReader(DBHelper.GameUserDBConnStr, CommandType.Text, "select MobilePhone from IndividualDatum where UserID=@USERID",
                    new SqlParameter("@USERID", UserCenterManage.GetUserID())))
                    {
                        if (reader.Read())
                        {
                            OldMobile = Convert.ToString(reader["MobilePhone"]);
                        }
                    }
                }
                catch (Exception e)
                {
                    CoSysLog.WriteErrorLog("UserCenterController-PartialPhoneInfo", e);
                }
            }
            else if (status == 1)
            {
                // After a one-row update the posted number is the stored one, so the database is
                // not read again.
                OldMobile = mobile;
            }
            ViewBag.userMobile = OldMobile;
            // The view gets the raw status code and must tell apart 10, 1, -1 and 0 itself to
            // choose its message.
            ViewBag.status = status;
            return PartialView("_PhoneInfo");
        }

        /// <summary>
        /// 汇款充值申请
        /// </summary>
        /// <returns></returns>
        [HttpPost]
        [CheckUserLogon]
        public ActionResult PartialRemittance(string manual_order_amount, string recharge_transfer_mode, string recharge_other_transfer_mode, string recharge_holder_name, string recharge_transfer_time, string recharge_transTime_hour, string recharge_transTime_min, string recharge_transTime_sec, string recharge_transfer_address, string recharge_zz_checkcode)
        {
            // The Pay model is filled completely before the order is placed, so the _PayTotal view
            // can be drawn again with its configurations whatever the outcome.
            Models.Partial.Pay exModel = new Models.Partial.Pay();
            // RndCheckCode draws four characters from its list, and ToUpper turns letters such as
            // "k" into "K".
            exModel.CheckCode = RndCheckCode(4).ToUpper();
            exModel.PayAccount = UserCenterManage.GetUserCenter().Accounts;
            exModel.RechargeConfig = GetRechargeConfig(0);
            exModel.RechargeConfigCard = GetRechargeConfig(1);
            exModel.PayOrTradeDescription = GetPayOrTradeDescription();
            OnLineOrder oLineOrder = new OnLineOrder();
            UserCenter uc = UserCenterManage.GetUserCenter();
            // Remittance orders use ShareID 19 and the "HK" order-id prefix, which keeps them
            // apart from the online channels below that use ShareID 1 or 3.
            oLineOrder.ShareID = 19;
            oLineOrder.OrderID = CreateOrder.GetOrderIDByPrefix("HK");
            oLineOrder.OperUserID = uc.Userid;
            oLineOrder.Accounts = uc.Accounts;
            oLineOrder.CardTotal = 1;
            oLineOrder.CardTypeID = 0;
            // Non-numeric text makes Convert.ToDecimal throw, and the HandleError page is shown. A
            // null amount converts to 0.
            oLineOrder.OrderAmount = Convert.ToDecimal(manual_order_amount);
            oLineOrder.CardGold = MyExtend.ToInLong(Convert.ToDecimal(manual_order_amount));
            oLineOrder.IPAddress = ProcessManage.UIP();
            string ErrorMessage = string.Empty;
            // AddOrder returns 0 only when NET_PW_AddOnLineOrder accepts the order. Any other
            // value leaves ErrorMessage holding the procedure's error text or the ServerError
            // text.
            int result = AddOrder(oLineOrder, out ErrorMessage);
            if (result == 0)
            {
                YB_Remittance remittance = new YB_Remittance();
                // The remittance record is linked to the order through the OrderID just inserted,
                // so it has to be written after AddOrder succeeds.
                remittance.OrderID = oLineOrder.OrderID;
                remittance.RName = recharge_holder_name;
                //选择其他方式时使用填写的转账方式
                remittance.RType = recharge_transfer_mode == "0" ? recharge_other_transfer_mode : recharge_transfer_mode;
                remittance.RBank = "";
                // The posted date text is joined with hour, minute and second by colons. For
                // example hour "09", minute "05" and second "00" give "<date> 09:05:00". Nothing
                // here checks that the result is a valid time.
                remittance.RDate = recharge_transfer_time + " " + recharge_transTime_hour + ":" + recharge_transTime_min + ":" + recharge_transTime_sec;
                remittance.RSite = recharge_transfer_address;
                remittance.CheckCode = recharge_zz_checkcode;
                result = new YB_RemittanceService().AddRemittance(remittance);
                ErrorMessage = "申请提交成功，我们将尽快对您的申请进行审核。";
            }
            // The message is wrapped in a right5 div, with six ideographic spaces (U+3000) before
            // it for indentation, and is rendered inside _PayTotal.
            exModel.EerrorMessage = "<div id=right5>\u3000\u3000\u3000\u3000\u3000\u3000" + ErrorMessage + " </div>";
            return PartialView("_PayTotal", exModel);
        }

        /// <summary>
        /// 易宝提交银行方式充值
        /// </summary>
        /// <returns></returns>
        [HttpPost]
        [CheckUserLogon]
        public ActionResult PartialBanktransfer(string confirm_username, string recharge_amount, string channel_id)
        {
            // The Pay model is filled first so that every early return can draw the full recharge
            // page again, with both configurations and a new check code.
            Models.Partial.Pay exModel = new Models.Partial.Pay();
            exModel.CheckCode = RndCheckCode(4).ToUpper();
            exModel.PayAccount = UserCenterManage.GetUserCenter().Accounts;
            exModel.RechargeConfig = GetRechargeConfig(0);
            exModel.RechargeConfigCard = GetRechargeConfig(1);
            exModel.PayOrTradeDescription = GetPayOrTradeDescription();
            // BanktransferMin is the minimum amount. Non-numeric text makes Convert.ToDecimal
            // throw before any order exists.
            if (ProcessManage.BanktransferMin > Convert.ToDecimal(recharge_amount))
            {
                exModel.EerrorMessage = "充值金额不能少于" + ProcessManage.BanktransferMin.ToString();
                return PartialView("_PayTotal", exModel);
            }
            // The type-0 configuration must be named "YB", in any letter case because of ToUpper.
            // Otherwise this channel is treated as switched off.
            if (exModel.RechargeConfig.Name.ToUpper() != "YB")
            {
                exModel.EerrorMessage = "易宝网银充值没有启用";
                return PartialView("_PayTotal", exModel);
            }
            OnLineOrder oLineOrder = new OnLineOrder();

            //设置易宝的ShareId
            oLineOrder.ShareID = 3;
            oLineOrder.OrderID = CreateOrder.GetOrderIDByPrefix("YB");
            oLineOrder.OperUserID = UserCenterManage.GetUserID();
            // The order's account name is the posted confirm_username, while OperUserID records
            // the session user who placed the order.
            oLineOrder.Accounts = confirm_username;
            oLineOrder.CardTotal = 1;
            oLineOrder.CardTypeID = 0;
            oLineOrder.OrderAmount = Convert.ToDecimal(recharge_amount);
            // CardGold comes from the amount through MyExtend.ToInLong, but AddOrder computes its
            // own @orderScore from the gold ratio and does not send CardGold.
            oLineOrder.CardGold = MyExtend.ToInLong(Convert.ToDecimal(recharge_amount));
            oLineOrder.IPAddress = ProcessManage.UIP();
            string ErrorMessage = string.Empty;
            int result = AddOrder(oLineOrder, out ErrorMessage);
            if (result == 0)
            {
                // The form is filled field by field. PayBuilder.CreateTransferParms later turns
                // these fields into the query string for the transfer page.
                Yeepay_BankForm bankdf = new Yeepay_BankForm("Buy");
                bankdf.p1_MerId = exModel.RechargeConfig.MerNo;
                bankdf.p2_Order = oLineOrder.OrderID;
                // "f0" gives whole units, so an OrderAmount of 100 becomes "100".
                bankdf.p3_Amt = oLineOrder.OrderAmount.ToString("f0");
                bankdf.p4_Cur = "CNY";
                // p5_Pid carries the amount exactly as posted, not the rounded text sent in
                // p3_Amt.
                bankdf.p5_Pid = recharge_amount;
                bankdf.p6_Pcat = "";
                bankdf.p7_Pdesc = "";
                bankdf.p8_Url = exModel.RechargeConfig.PayBackURL;
                bankdf.p9_SAF = "0";
                // pa_MP carries the account name, so the same value travels with the payment
                // request.
                bankdf.pa_MP = oLineOrder.Accounts;
                bankdf.pd_FrpId = channel_id;
                bankdf.pr_NeedResponse = "1";

                //提交表单请求
                string wangguanurl = exModel.RechargeConfig.AuthorizationURL;
                // postUrl is the gateway address that the transfer page posts to.
                bankdf.postUrl = wangguanurl;
                string url = exModel.RechargeConfig.TransferURL;
                // With an empty TransferURL the order is already inserted, but the page is simply
                // drawn again with no error message.
                if (url.Length > 0)
                {
                    // The JavaScript result sends the browser to
                    // {TransferURL}/PayTransferBank.aspx, with the form fields in the query
                    // string.
                    return JavaScript(string.Format("window.location.href='{0}/PayTransferBank.aspx?{1}';", url, PayBuilder.CreateTransferParms<Yeepay_BankForm>(bankdf)));
                }
                else
                {
                    return PartialView("_PayTotal", exModel);
                }
            }
            else
            {
                exModel.EerrorMessage = ErrorMessage;
                return PartialView("_PayTotal", exModel);
            }
        }
        /// <summary>
        /// 易宝卡充值
        /// </summary>
        /// <param name="card_confirm_username">充值账号</param>
        /// <param name="card_recharge_select_amount">选择充值的金额</param>
        /// <param name="channel_token">易宝卡</param>
        /// <param name="card_cardnum">卡号</param>
        /// <param name="card_cardpwd">密码</param>
        /// <returns></returns>
        [HttpPost]
        [CheckUserLogon]
        public ActionResult PartialCardPay(string card_confirm_username, string card_recharge_select_amount, string channel_token, string card_cardnum, string card_cardpwd)
        {
            // Card recharge works like the bank flow, but uses the type-1 card configuration,
            // ShareID 1, and AddOrderYB to insert the order.
            Models.Partial.Pay exModel = new Models.Partial.Pay();

            exModel.CheckCode = RndCheckCode(4).ToUpper();
            exModel.PayAccount = UserCenterManage.GetUserCenter().Accounts;
            exModel.RechargeConfig = GetRechargeConfig(0);
            exModel.RechargeConfigCard = GetRechargeConfig(1);
            exModel.PayOrTradeDescription = GetPayOrTradeDescription();
            // RechargeConfigCard must be named "YB" for card payments to be accepted.
            if (exModel.RechargeConfigCard.Name.ToUpper() != "YB")
            {
                exModel.EerrorMessage = "易宝卡充值没有启用";
                return PartialView("_PayTotal", exModel);
            }

            OnLineOrder oLineOrder = new OnLineOrder();
            oLineOrder.ShareID = 1;
            oLineOrder.OrderID = CreateOrder.GetOrderIDByPrefix("YB");
            oLineOrder.OperUserID = UserCenterManage.GetUserID();
            oLineOrder.Accounts = card_confirm_username;
            oLineOrder.CardTotal = 1;
            oLineOrder.CardTypeID = 0;
            oLineOrder.OrderAmount = Convert.ToDecimal(card_recharge_select_amount);//充值金额
            // CardGold comes from GoldExtraction_YB for the chosen channel_token. AddOrderYB then
            // multiplies that figure by the gold ratio to get @orderScore.
            oLineOrder.CardGold = MyExtend.ToInLong(new GoldExtraction_YB(channel_token).GoldExtraction(Convert.ToDecimal(card_recharge_select_amount)));
            oLineOrder.IPAddress = ProcessManage.UIP();
            string ErrorMessage = string.Empty;
            // AddOrderYB follows the same 0-means-success rule as AddOrder.
            int result = AddOrderYB(oLineOrder, out ErrorMessage);
            #region MyRegion
            //惩赠卡支付方式
            if (result == 0)
            {
                Yeepay_CardForm cardfd = new Yeepay_CardForm();
                cardfd.p2_Order = oLineOrder.OrderID;
                cardfd.p3_Amt = oLineOrder.OrderAmount.ToString("f0");
                // p4_verifyAmt is sent as the string "true" together with the card face value in
                // pa7_cardAmt.
                cardfd.p4_verifyAmt = "true";
                cardfd.p5_Pid = card_recharge_select_amount;
                cardfd.p6_Pcat = string.Empty;
                cardfd.p7_Pdesc = string.Empty;
                cardfd.p8_Url = exModel.RechargeConfigCard.PayBackURL;
                cardfd.pa_MP = oLineOrder.Accounts;

                // The card's face value, number and password are put into the form, so they travel
                // in the query string to the transfer page.
                cardfd.pa7_cardAmt = card_recharge_select_amount;
                cardfd.pa8_cardNo = card_cardnum;
                cardfd.pa9_cardPwd = card_cardpwd;
                cardfd.pd_FrpId = channel_token;
                cardfd.pz_userId = string.Empty;
                cardfd.pz1_userRegTime = string.Empty;

                //提交表单请求
                string url = exModel.RechargeConfigCard.TransferURL;

                // Unlike the bank flow, the redirect script is returned as Content with its own
                // script tag rather than as a JavaScript result.
                if (url.Length > 0)
                {
                    return Content(string.Format("<script> window.location.href='{0}/PayYeepayCard.aspx?{1}';</script>", url, PayBuilder.CreateTransferParms<Yeepay_CardForm>(cardfd)));
                }
                else
                {
                    return PartialView("_PayTotal", exModel);
                }
            }
            else
            {
                exModel.EerrorMessage = ErrorMessage;
                return PartialView("_PayTotal", exModel);
            }
            #endregion 
        }
        /// <summary>
        /// 宝付卡充值
        /// </summary>
        /// <returns></returns>
        [HttpPost]
        [CheckUserLogon]
        public ActionResult PartialBaoFuCardPay(string card_confirm_username, string card_cardamount, string channel_token)
        {

            // PayAccount is filled only on the error returns of this action.
            Models.Partial.Pay exModel = new Models.Partial.Pay();
            exModel.CheckCode = RndCheckCode(4).ToUpper();
            exModel.RechargeConfig = GetRechargeConfig(0);
            exModel.RechargeConfigCard = GetRechargeConfig(1);
            exModel.PayOrTradeDescription = GetPayOrTradeDescription();
            // This card flow checks the same BanktransferMin as the bank flows.
            if (ProcessManage.BanktransferMin > Convert.ToDecimal(card_cardamount))
            {
                exModel.PayAccount = UserCenterManage.GetUserCenter().Accounts;
                exModel.EerrorMessage = "充值金额不能少于" + ProcessManage.BanktransferMin.ToString();
                return PartialView("_PayTotal", exModel);
            }
            // The card configuration must be named "BF".
            if (exModel.RechargeConfigCard.Name.ToUpper() != "BF")
            {
                exModel.PayAccount = UserCenterManage.GetUserCenter().Accounts;
                exModel.EerrorMessage = "宝付卡充值没有启用";
                return PartialView("_PayTotal", exModel);
            }

            OnLineOrder oLineOrder = new OnLineOrder();
            // Orders use ShareID 1 and the "BF" prefix, the same prefix as PartialBanktransferBF,
            // which uses ShareID 3.
            oLineOrder.ShareID = 1;
            oLineOrder.OrderID = CreateOrder.GetOrderIDByPrefix("BF");
            oLineOrder.OperUserID = UserCenterManage.GetUserID();
            oLineOrder.Accounts = card_confirm_username;
            oLineOrder.CardTotal = 1;
            oLineOrder.CardTypeID = 0;

            oLineOrder.OrderAmount = Convert.ToDecimal(card_cardamount);
            // Card gold is 80% of the face value: 100 gives ToInLong(80). AddOrder2 applies the
            // same 0.8 factor to @orderScore.
            oLineOrder.CardGold = MyExtend.ToInLong(Convert.ToDecimal(card_cardamount) * 0.8m);
            oLineOrder.IPAddress = ProcessManage.UIP();
            string ErrorMessage = string.Empty;

            // AddOrder2 differs from AddOrder only in that 0.8 factor.
            int result = AddOrder2(oLineOrder, out ErrorMessage);
            //调用宝付接口
            if (result == 0)
            {
                // BFForm receives the configuration's key when it is built, so the key is
                // available to it before any field is set.
                BFForm bankdf = new BFForm(exModel.RechargeConfigCard.KeyValue);
                bankdf.MemberID = exModel.RechargeConfigCard.MerNo;
                bankdf.PayID = channel_token;//支付方式
                // TradeDate uses the server's local clock in yyyyMMddHHmmss form.
                bankdf.TradeDate = System.DateTime.Now.ToString("yyyyMMddHHmmss");
                // TransID is the order id in lower case, so any later lookup by TransID has to
                // allow for the case change.
                bankdf.TransID = oLineOrder.OrderID.ToLower();
                // OrderMoney is the amount in hundredths: an amount of 50 becomes "5000".
                bankdf.OrderMoney = (oLineOrder.OrderAmount * 100).ToString();
                // ProductName carries the amount in whole units, such as "50".
                bankdf.ProductName = oLineOrder.OrderAmount.ToString("f0");
                bankdf.Amount = "1";
                bankdf.UserName = card_confirm_username;
                bankdf.AdditionalInfo = "";
                bankdf.PageUrl = exModel.RechargeConfigCard.ReturnURL;
                bankdf.ReturnUrl = exModel.RechargeConfigCard.PayBackURL;
                bankdf.TerminalID = exModel.RechargeConfigCard.TerminalID;
                bankdf.postUrl = exModel.RechargeConfigCard.AuthorizationURL;
                string url = exModel.RechargeConfigCard.TransferURL;
                if (url.Length > 0)
                {
                    // Same redirect as the bank flow, through the card configuration's
                    // TransferURL.
                    return JavaScript(string.Format("window.location.href='{0}/PayTransferBank.aspx?{1}';", url, PayBuilder.CreateTransferParms(bankdf)));
                }
                else
                {
                    return PartialView("_PayTotal", exModel);
                }
            }
            else
            {

                exModel.PayAccount = UserCenterManage.GetUserCenter().Accounts;
                exModel.EerrorMessage = ErrorMessage;
                return PartialView("_PayTotal", exModel);
            }
        }
        //添加易宝银行订单

        #region 充值订单加入时的存储过程
        /// <summary>
        /// 易宝网银充值调用的存储过程
        /// </summary>
        /// <param name="oLineOrder"></param>
        /// <param name="message"></param>
        /// <returns></returns>
        private int AddOrder(OnLineOrder oLineOrder, out string message)
        {
            // The @return name has a trailing space as written. Only the position of the
            // parameters matters to this method, which reads results through parameters[0] and
            // parameters[1].
            SqlParameter[] parameters = {
				        new SqlParameter("@return ",SqlDbType.Int),
                        new SqlParameter("@strErrorDescribe",SqlDbType.NVarChar,127),
                        new SqlParameter("@strOrderID ",oLineOrder.OrderID),
                        new SqlParameter("@dwOperUserID ",oLineOrder.OperUserID),
                        new SqlParameter("@dwShareID",oLineOrder.ShareID),
                        new SqlParameter("@strAccounts",oLineOrder.Accounts),
                        new SqlParameter("@dwCardTypeID",oLineOrder.CardTypeID),
                        new SqlParameter("@orderScore",MyExtend.ToInLong(GetGoldRatioFromDB() * oLineOrder.OrderAmount)),
                        new SqlParameter("@dwCardTotal",oLineOrder.CardTotal),
                        new SqlParameter("@dcOrderAmount",oLineOrder.OrderAmount),
                        new SqlParameter("@strIPAddress",oLineOrder.IPAddress)
                                        };
            // The first parameter receives the RETURN code, and the second, an nvarchar(127)
            // output, receives the procedure's error text.
            parameters[0].Direction = ParameterDirection.ReturnValue;
            parameters[1].Direction = ParameterDirection.Output;
            try
            {
                // Orders are written to the database behind TreasureDBConnStr, while account data
                // lives behind GameUserDBConnStr.
                DBHelper.ExecuteNonQuery(DBHelper.TreasureDBConnStr, CommandType.StoredProcedure, "NET_PW_AddOnLineOrder", parameters);
            }
            catch (Exception e)
            {
                // On an exception, the return code is forced to -1 and the message to the
                // ServerError text, so callers take their failure branch and show that text.
                CoSysLog.WriteErrorLog("UserCenterController-AddOrder", e);
                parameters[0].Value = -1;
                parameters[1].Value = WebSitMessage.GetString("ServerError");
            }
            // If the procedure leaves the output NULL, Convert.ToString gives "", and an error
            // branch then shows an empty message.
            message = Convert.ToString(parameters[1].Value);
            return Convert.ToInt32(parameters[0].Value);
        }
        /// <summary>
        ///  宝付,环讯,国付宝调用的存储过程
        /// </summary>
        /// <param name="oLineOrder"></param>
        /// <param name="message"></param>
        /// <returns></returns>
        private int AddOrder2(OnLineOrder oLineOrder, out string message)
        {
            // The score here is ToInLong(ratio × amount × 0.8). With a ratio of 10 and an amount
            // of 100, that gives 800 instead of AddOrder's 1000.
            SqlParameter[] parameters = {
				        new SqlParameter("@return ",SqlDbType.Int),
                        new SqlParameter("@strErrorDescribe",SqlDbType.NVarChar,127),
                        new SqlParameter("@strOrderID ",oLineOrder.OrderID),
                        new SqlParameter("@dwOperUserID ",oLineOrder.OperUserID),
                        new SqlParameter("@dwShareID",oLineOrder.ShareID),
                        new SqlParameter("@strAccounts",oLineOrder.Accounts),
                        new SqlParameter("@dwCardTypeID",oLineOrder.CardTypeID),
                        new SqlParameter("@orderScore",MyExtend.ToInLong(GetGoldRatioFromDB() * oLineOrder.OrderAmount * 0.8m)),
                        new SqlParameter("@dwCardTotal",oLineOrder.CardTotal),
                        new SqlParameter("@dcOrderAmount",oLineOrder.OrderAmount),
                        new SqlParameter("@strIPAddress",oLineOrder.IPAddress)
                                        };
            parameters[0].Direction = ParameterDirection.ReturnValue;
            parameters[1].Direction = ParameterDirection.Output;
            try
            {
                // Same procedure as AddOrder. Only the @orderScore value differs.
                DBHelper.ExecuteNonQuery(DBHelper.TreasureDBConnStr, CommandType.StoredProcedure, "NET_PW_AddOnLineOrder", parameters);
            }
            catch (Exception e)
            {
                CoSysLog.WriteErrorLog("UserCenterController-AddOrder2", e);
                parameters[0].Value = -1;
                parameters[1].Value = WebSitMessage.GetString("ServerError");
            }
            message = Convert.ToString(parameters[1].Value);
            return Convert.ToInt32(parameters[0].Value);
        }
        /// <summary>
        /// 易宝卡充值调用的方法
        /// </summary>
        /// <param name="oLineOrder"></param>
        /// <param name="message"></param>
        /// <returns></returns>
        private int AddOrderYB(OnLineOrder oLineOrder, out string message)
        {
            // @orderScore is the ratio times CardGold, which is already converted, and the product
            // is passed without ToInLong.
            SqlParameter[] parameters = {
				        new SqlParameter("@return ",SqlDbType.Int),
                        new SqlParameter("@strErrorDescribe",SqlDbType.NVarChar,127),
                        new SqlParameter("@strOrderID ",oLineOrder.OrderID),
                        new SqlParameter("@dwOperUserID ",oLineOrder.OperUserID),
                        new SqlParameter("@dwShareID",oLineOrder.ShareID),
                        new SqlParameter("@strAccounts",oLineOrder.Accounts),
                        new SqlParameter("@dwCardTypeID",oLineOrder.CardTypeID),
                        new SqlParameter("@orderScore",GetGoldRatioFromDB() * oLineOrder.CardGold),
                        new SqlParameter("@dwCardTotal",oLineOrder.CardTotal),
                        new SqlParameter("@dcOrderAmount",oLineOrder.OrderAmount),
                        new SqlParameter("@strIPAddress",oLineOrder.IPAddress)
                                        };
            parameters[0].Direction = ParameterDirection.ReturnValue;
            parameters[1].Direction = ParameterDirection.Output;
            try
            {
                // Writes to the same NET_PW_AddOnLineOrder procedure as the other two helpers, so
                // order ids from every channel share one table.
                DBHelper.ExecuteNonQuery(DBHelper.TreasureDBConnStr, CommandType.StoredProcedure, "NET_PW_AddOnLineOrder", parameters);
            }
            catch (Exception e)
            {
                CoSysLog.WriteErrorLog("UserCenterController-AddOrderYB", e);
                parameters[0].Value = -1;
                parameters[1].Value = WebSitMessage.GetString("ServerError");
            }
            message = Convert.ToString(parameters[1].Value);
            return Convert.ToInt32(parameters[0].Value);
        }
        /// <summary>
        /// 失败的充值订单
        /// </summary>
        /// <param name="oLineOrder"></param>
        /// <param name="message"></param>
        /// <returns></returns>
        private int AddSTCardOrder(OnLineOrder oLineOrder, long cardno, out string message)
        {
            // Unlike the other helpers, this one passes CardGold unchanged as @orderScore, adds
            // @cardNo, and calls NET_PW_AddOnLineOrder_YS_Card.
            SqlParameter[] parameters = {
				        new SqlParameter("@return ",SqlDbType.Int),
                        new SqlParameter("@strErrorDescribe",SqlDbType.NVarChar,127),
                        new SqlParameter("@strOrderID ",oLineOrder.OrderID),
                        new SqlParameter("@dwOperUserID ",oLineOrder.OperUserID),
                        new SqlParameter("@dwShareID",oLineOrder.ShareID),
                        new SqlParameter("@strAccounts",oLineOrder.Accounts),
                        new SqlParameter("@dwCardTypeID",oLineOrder.CardTypeID),
                        new SqlParameter("@orderScore",oLineOrder.CardGold),
                        new SqlParameter("@dwCardTotal",oLineOrder.CardTotal),
                        new SqlParameter("@dcOrderAmount",oLineOrder.OrderAmount),
                        new SqlParameter("@strIPAddress",oLineOrder.IPAddress),
                        new SqlParameter("@cardNo",cardno)
                                        };
            parameters[0].Direction = ParameterDirection.ReturnValue;
            parameters[1].Direction = ParameterDirection.Output;
            try
            {
                DBHelper.ExecuteNonQuery(DBHelper.TreasureDBConnStr, CommandType.StoredProcedure, "NET_PW_AddOnLineOrder_YS_Card", parameters);
            }
            catch (Exception e)
            {
                CoSysLog.WriteErrorLog("UserCenterController-AddSTCardOrder", e);
                parameters[0].Value = -1;
                parameters[1].Value = WebSitMessage.GetString("ServerError");
            }
            // Same return rules as the other helpers: 0 for success, -1 with the ServerError text
            // when the call throws.
            message = Convert.ToString(parameters[1].Value);
            return Convert.ToInt32(parameters[0].Value);
        }
        #endregion

        /// <summary>
        /// 环讯提交银行方式充值
        /// </summary>
        /// <param name="confirm_username"></param>
        /// <param name="recharge_amount"></param>
        /// <param name="channel_id"></param>
        /// <returns></returns>
        [HttpPost]
        [CheckUserLogon]
        public ActionResult PartialBanktransferHuanXun(string confirm_username, string recharge_amount, string channel_id)
        {
            // The HX bank flow: amount minimum first, then the type-0 configuration must be named
            // "HX", then AddOrder, then a signed HuanXunBankForm.
            Models.Partial.Pay exModel = new Models.Partial.Pay();
            exModel.CheckCode = RndCheckCode(4).ToUpper();
            exModel.PayAccount = UserCenterManage.GetUserCenter().Accounts;
            exModel.RechargeConfig = GetRechargeConfig(0);
            exModel.RechargeConfigCard = GetRechargeConfig(1);
            exModel.PayOrTradeDescription = GetPayOrTradeDescription();

            if (ProcessManage.BanktransferMin > Convert.ToDecimal(recharge_amount))
            {
                exModel.EerrorMessage = "充值金额不能少于" + ProcessManage.BanktransferMin.ToString();
                return PartialView("_PayTotal", exModel);
            }
            // Each bank channel compares the one type-0 configuration against its own name, so
            // only one bank channel can be active at a time.
            if (exModel.RechargeConfig.Name.ToUpper() != "HX")
            {
                exModel.EerrorMessage = "环讯网银充值没有启用";
                return PartialView("_PayTotal", exModel);
            }
            OnLineOrder oLineOrder = new OnLineOrder();
            oLineOrder.ShareID = 3;
            oLineOrder.OrderID = CreateOrder.GetOrderIDByPrefix("HX");
            oLineOrder.OperUserID = UserCenterManage.GetUserID();
            oLineOrder.Accounts = confirm_username;
            oLineOrder.CardTotal = 1;
            oLineOrder.CardTypeID = 0;
            oLineOrder.OrderAmount = Convert.ToDecimal(recharge_amount);
            oLineOrder.CardGold = MyExtend.ToInLong(Convert.ToDecimal(recharge_amount));
            oLineOrder.IPAddress = ProcessManage.UIP();
            string ErrorMessage = string.Empty;
            int result = AddOrder(oLineOrder, out ErrorMessage);
            if (result == 0)
            {
                // HuanXunBankForm receives the configuration key when it is built.
                HuanXunBankForm bankdf = new HuanXunBankForm(exModel.RechargeConfig.KeyValue);
                //设置参数
                bankdf.Mer_code = exModel.RechargeConfig.MerNo;
                bankdf.Billno = oLineOrder.OrderID;
                // The amount is sent with two decimals: 100 becomes "100.00".
                bankdf.Amount = oLineOrder.OrderAmount.ToString("f2");
                // Date carries only yyyyMMdd from the server clock.
                bankdf.Date = DateTime.Now.ToString("yyyyMMdd");
                // ReturnURL must hold at least two non-empty parts separated by "|": the first is
                // the success page and the second the failure page. With fewer, indexing
                // returnUrls[1] throws.
                string[] returnUrls = exModel.RechargeConfig.ReturnURL.Split(new char[] { '|' }, StringSplitOptions.RemoveEmptyEntries);
                bankdf.Merchanturl = returnUrls[0];
                bankdf.FailUrl = returnUrls[1];
                // Attach carries the account name through the channel.
                bankdf.Attach = confirm_username;

                bankdf.ServerUrl = exModel.RechargeConfig.PayBackURL;
                bankdf.postUrl = exModel.RechargeConfig.AuthorizationURL;
                // Bankco is the bank code that the user picked on the page.
                bankdf.Bankco = channel_id;
                bankdf.DoCredit = "1";

                //提交表单请求
                string url = exModel.RechargeConfig.TransferURL;
                if (url.Length > 0)
                {
                    return JavaScript(string.Format("window.location.href='{0}/PayTransferBank.aspx?{1}';", url, PayBuilder.CreateTransferParms<HuanXunBankForm>(bankdf)));
                }
                else
                {
                    return PartialView("_PayTotal", exModel);
                }
            }
            else
            {
                exModel.EerrorMessage = ErrorMessage;
                return PartialView("_PayTotal", exModel);
            }
        }
        /// <summary>
        /// 宝付提交银行方式充值
        /// </summary>
        /// <param name="confirm_username"></param>
        /// <param name="recharge_amount"></param>
        /// <param name="rblBankList"></param>
        /// <returns></returns>
        [HttpPost]
        [CheckUserLogon]
        public ActionResult PartialBanktransferBF(string confirm_username, string recharge_amount, string rblBankList)
        {
            // The BF bank flow matches the BF card flow but uses the type-0 configuration,
            // AddOrder without the 0.8 factor, and an empty PayID.
            Models.Partial.Pay exModel = new Models.Partial.Pay();
            exModel.CheckCode = RndCheckCode(4).ToUpper();
            exModel.RechargeConfig = GetRechargeConfig(0);
            exModel.RechargeConfigCard = GetRechargeConfig(1);
            exModel.PayOrTradeDescription = GetPayOrTradeDescription();

            if (ProcessManage.BanktransferMin > Convert.ToDecimal(recharge_amount))
            {
                exModel.PayAccount = UserCenterManage.GetUserCenter().Accounts;
                exModel.EerrorMessage = "充值金额不能少于" + ProcessManage.BanktransferMin.ToString();
                return PartialView("_PayTotal", exModel);
            }
            if (exModel.RechargeConfig.Name.ToUpper() != "BF")
            {
                exModel.PayAccount = UserCenterManage.GetUserCenter().Accounts;
                exModel.EerrorMessage = "宝付网银充值没有启用";
                return PartialView("_PayTotal", exModel);
            }
            OnLineOrder oLineOrder = new OnLineOrder();
            oLineOrder.ShareID = 3;
            oLineOrder.OrderID = CreateOrder.GetOrderIDByPrefix("BF");
            oLineOrder.OperUserID = UserCenterManage.GetUserID();
            oLineOrder.Accounts = confirm_username;
            oLineOrder.CardTotal = 1;
            oLineOrder.CardTypeID = 0;
            oLineOrder.OrderAmount = Convert.ToDecimal(recharge_amount);
            oLineOrder.CardGold = MyExtend.ToInLong(Convert.ToDecimal(recharge_amount));
            oLineOrder.IPAddress = ProcessManage.UIP();
            string ErrorMessage = string.Empty;

            int result = AddOrder(oLineOrder, out ErrorMessage);
            if (result == 0)
            {

                // The type-0 configuration's key goes to the form, where the card flow used the
                // card configuration's key.
                BFForm bankdf = new BFForm(exModel.RechargeConfig.KeyValue);
                bankdf.MemberID = exModel.RechargeConfig.MerNo;
                // PayID is empty here, whereas the card flow passes the chosen channel_token.
                bankdf.PayID = "";//支付方式
                bankdf.TradeDate = System.DateTime.Now.ToString("yyyyMMddHHmmss");
                bankdf.TransID = oLineOrder.OrderID.ToLower();
                // Hundredths again: 120 becomes "12000".
                bankdf.OrderMoney = (oLineOrder.OrderAmount * 100).ToString();
                bankdf.ProductName = oLineOrder.OrderAmount.ToString("f0");
                bankdf.Amount = "1";
                bankdf.UserName = confirm_username;
                bankdf.AdditionalInfo = "";
                // PageUrl is the configured ReturnURL and ReturnUrl is the PayBackURL, the same
                // mapping as in the card flow.
                bankdf.PageUrl = exModel.RechargeConfig.ReturnURL;
                bankdf.ReturnUrl = exModel.RechargeConfig.PayBackURL;
                bankdf.TerminalID = exModel.RechargeConfig.TerminalID;
                bankdf.postUrl = exModel.RechargeConfig.AuthorizationURL;
                string url = exModel.RechargeConfig.TransferURL;
                if (url.Length > 0)
                {

                    return JavaScript(string.Format("window.location.href='{0}/PayTransferBank.aspx?{1}';", url, PayBuilder.CreateTransferParms(bankdf)));
                }
                else
                {
                    return PartialView("_PayTotal", exModel);
                }
            }
            else
            {
                exModel.PayAccount = UserCenterManage.GetUserCenter().Accounts;
                exModel.EerrorMessage = ErrorMessage;
                return PartialView("_PayTotal", exModel);
            }
        }
        /// <summary>
        /// 国付宝提交银行方式充值
        /// </summary>
        /// <param name="confirm_username"></param>
        /// <param name="recharge_amount"></param>
        /// <param name="rblBankList"></param>
        /// <returns></returns>
        [HttpPost]
        [CheckUserLogon]
        public ActionResult PartialBanktransferGFB(string confirm_username, string recharge_amount, string rblBankList)
        {
            // The GFB flow signs its request locally by joining the fields into one source string
            // and hashing it.
            Models.Partial.Pay exModel = new Models.Partial.Pay();
            exModel.CheckCode = RndCheckCode(4).ToUpper();
            exModel.PayAccount = UserCenterManage.GetUserCenter().Accounts;
            exModel.RechargeConfig = GetRechargeConfig(0);
            exModel.RechargeConfigCard = GetRechargeConfig(1);
            exModel.PayOrTradeDescription = GetPayOrTradeDescription();

            if (ProcessManage.BanktransferMin > Convert.ToDecimal(recharge_amount))
            {
                exModel.EerrorMessage = "充值金额不能少于" + ProcessManage.BanktransferMin.ToString();
                return PartialView("_PayTotal", exModel);
            }
            // The type-0 configuration must be named "GFB".
            if (exModel.RechargeConfig.Name.ToUpper() != "GFB")
            {
                exModel.EerrorMessage = "国付宝网银充值没有启用";
                return PartialView("_PayTotal", exModel);
            }
            OnLineOrder oLineOrder = new OnLineOrder();
            oLineOrder.ShareID = 3;
            oLineOrder.OrderID = CreateOrder.GetOrderIDByPrefix("GFB");
            oLineOrder.OperUserID = UserCenterManage.GetUserID();
            oLineOrder.Accounts = confirm_username;
            oLineOrder.CardTotal = 1;
            oLineOrder.CardTypeID = 0;
            oLineOrder.OrderAmount = Convert.ToDecimal(recharge_amount);
            oLineOrder.CardGold = MyExtend.ToInLong(Convert.ToDecimal(recharge_amount));
            oLineOrder.IPAddress = ProcessManage.UIP();
            string ErrorMessage = string.Empty;

            int result = AddOrder(oLineOrder, out ErrorMessage);
            if (result == 0)
            {

                GFBForm bankdf = new GFBForm();
                bankdf.merchantID = exModel.RechargeConfig.MerNo;
                bankdf.merOrderNum = oLineOrder.OrderID;
                // tranAmt is the amount text as posted, not a formatted OrderAmount. The same text
                // appears in the signature, so both stay consistent.
                bankdf.tranAmt = recharge_amount.ToString();
                bankdf.feeAmt = "0";
                bankdf.frontMerUrl = exModel.RechargeConfig.ReturnURL;
                bankdf.backgroundMerUrl = exModel.RechargeConfig.PayBackURL;
                bankdf.tranDateTime = System.DateTime.Now.ToString("yyyyMMddHHmmss");
                // virCardNoIn takes the configuration's TerminalID.
                bankdf.virCardNoIn = exModel.RechargeConfig.TerminalID;
                bankdf.tranIP = oLineOrder.IPAddress;
                bankdf.isRepeatSubmit = "1";
                bankdf.goodsName = recharge_amount.ToString();//产品名称
                bankdf.goodsDetail = "";
                bankdf.buyerName = confirm_username;//购买名称
                bankdf.buyerContact = "";
                bankdf.merRemark1 = "";
                bankdf.merRemark2 = "";
                bankdf.bankCode = "";//选择银行
                bankdf.userType = "";
                // gopayServerTime is fetched before signing because it is part of the signed
                // string.
                bankdf.gopayServerTime = GFBForm.GetGopayServerTime();//获取国付宝服务器时间
                // Fields go in a fixed order, each as name=[value]. orderId, gopayOutOrderId and
                // respCode stay empty, and the configuration key is added under VerficationCode.
                string srcValue = "version=[" + bankdf.version + "]tranCode=[" + bankdf.tranCode + "]merchantID=[" + bankdf.merchantID + "]merOrderNum=[" + bankdf.merOrderNum + "]tranAmt=[" + bankdf.tranAmt + "]feeAmt=[" + bankdf.feeAmt + "]tranDateTime=[" + bankdf.tranDateTime + "]frontMerUrl=[" + bankdf.frontMerUrl + "]backgroundMerUrl=[" + bankdf.backgroundMerUrl + "]orderId=[]gopayOutOrderId=[]tranIP=[" + bankdf.tranIP + "]respCode=[]gopayServerTime=[" + bankdf.gopayServerTime + "]VerficationCode=[" + exModel.RechargeConfig.KeyValue + "]";
                // The hash covers the current field values, so changing any signed bankdf field
                // after this line would make the posted fields disagree with signValue.
                bankdf.signValue = GFBForm.md5(srcValue);//签名数据	详情请查看：网关接口\数字签名\签名格式说明.doc
                bankdf.PostUrl = exModel.RechargeConfig.AuthorizationURL;
                //提交表单请求
                string url = exModel.RechargeConfig.TransferURL;
                if (url.Length > 0)
                {
                    return JavaScript(string.Format("window.location.href='{0}/PayTransferBank.aspx?{1}';", url, PayBuilder.CreateTransferParms<GFBForm>(bankdf)));
                }
                else
                {
                    return PartialView("_PayTotal", exModel);
                }
            }
            else
            {
                exModel.EerrorMessage = ErrorMessage;
                return PartialView("_PayTotal", exModel);
            }
        }
        /// <summary>
        /// 双乾提交银行方式充值
        /// </summary>
        /// <param name="confirm_username"></param>
        /// <param name="recharge_amount"></param>
        /// <param name="channel_id"></param>
        /// <returns></returns>
        [HttpPost]
        [CheckUserLogon]
        public ActionResult PartialBanktransferSQ(string confirm_username, string recharge_amount, string channel_id)
        {
            // The SQ flow checks the channel name before the amount minimum, the reverse of the
            // YB, HX and GFB flows.
            Models.Partial.Pay exModel = new Models.Partial.Pay();
            exModel.CheckCode = RndCheckCode(4).ToUpper();
            exModel.RechargeConfig = GetRechargeConfig(0);
            exModel.RechargeConfigCard = GetRechargeConfig(1);
            exModel.PayOrTradeDescription = GetPayOrTradeDescription();

            if (exModel.RechargeConfig.Name.ToUpper() != "SQ")
            {
                exModel.PayAccount = UserCenterManage.GetUserCenter().Accounts;
                exModel.EerrorMessage = "双乾网银充值没有启用";
                return PartialView("_PayTotal", exModel);
            }
            if (ProcessManage.BanktransferMin > Convert.ToDecimal(recharge_amount))
            {
                exModel.PayAccount = UserCenterManage.GetUserCenter().Accounts;
                exModel.EerrorMessage = "充值金额不能少于" + ProcessManage.BanktransferMin.ToString();
                return PartialView("_PayTotal", exModel);
            }
            OnLineOrder oLineOrder = new OnLineOrder();
            oLineOrder.ShareID = 3;
            oLineOrder.OrderID = CreateOrder.GetOrderIDByPrefix("SQ");
            oLineOrder.OperUserID = UserCenterManage.GetUserID();
            oLineOrder.Accounts = confirm_username;
            oLineOrder.CardTotal = 1;
            oLineOrder.CardTypeID = 0;
            oLineOrder.OrderAmount = Convert.ToDecimal(recharge_amount);
            oLineOrder.CardGold = MyExtend.ToInLong(Convert.ToDecimal(recharge_amount));
            oLineOrder.IPAddress = ProcessManage.UIP();
            string ErrorMessage = string.Empty;
            int result = AddOrder(oLineOrder, out ErrorMessage);
            if (result == 0)
            {
                ShuangQianForm bankdf = new ShuangQianForm();
                bankdf.MerNo = exModel.RechargeConfig.MerNo;
                // Amount uses plain decimal ToString: 100 stays "100", while 100.50 gives
                // "100.50". That text is both posted and signed.
                bankdf.Amount = oLineOrder.OrderAmount.ToString();
                bankdf.BillNo = oLineOrder.OrderID;
                bankdf.ReturnURL = exModel.RechargeConfig.ReturnURL;
                bankdf.NotifyURL = exModel.RechargeConfig.PayBackURL;
                bankdf.postUrl = exModel.RechargeConfig.AuthorizationURL;
                bankdf.PayType = "CSPAY";
                string KeyValue = exModel.RechargeConfig.KeyValue;
                // The key is hashed first, and its uppercase MD5 closes the signature source.
                string keyMd5 = FormsAuthentication.HashPasswordForStoringInConfigFile(KeyValue, "MD5").ToUpper();
                // Signature source: Amount, BillNo, MerNo and ReturnURL as name=value pairs joined
                // by "&", then "&" and the hashed key. SQPayResult later checks the callback with
                // a different field set.
                string signSource = "Amount=" + bankdf.Amount + "&BillNo=" + bankdf.BillNo + "&MerNo=" + bankdf.MerNo + "&ReturnURL=" + bankdf.ReturnURL + "&" + keyMd5;
                // The signature is sent as uppercase hex MD5.
                bankdf.MD5info = FormsAuthentication.HashPasswordForStoringInConfigFile(signSource, "MD5").ToUpper();
                //提交表单请求
                string url = exModel.RechargeConfig.TransferURL;
                if (url.Length > 0)
                {
                    // This script has no trailing semicolon, unlike the YB and HX versions. A
                    // single statement still runs.
                    return JavaScript(String.Format("window.location.href='{0}/PayTransferBank.aspx?{1}'", url, PayBuilder.CreateTransferParms<ShuangQianForm>(bankdf)));
                }
                else
                {
                    return PartialView("_PayTotal", exModel);
                }
            }
            else
            {
                exModel.PayAccount = UserCenterManage.GetUserCenter().Accounts;
                // Here the procedure's error text is passed to WriteErrorMessageText rather than
                // shown directly, as the YB and HX flows do.
                exModel.EerrorMessage = WebSitMessage.WriteErrorMessageText(ErrorMessage);
                return PartialView("_PayTotal", exModel);
            }
        }


        /// <summary>
        /// 智付提交银行方式充值
        /// </summary>
        /// <param name="confirm_username"></param>
        /// <param name="recharge_amount"></param>
        /// <param name="channel_id"></param>
        /// <returns></returns>
        [HttpPost]
        [CheckUserLogon]
        public ActionResult PartialBanktransferZhiFu(string confirm_username, string recharge_amount, string channel_id)
        {
            // The ZF flow builds its signing string field by field from the form it has just
            // filled in.
            Models.Partial.Pay exModel = new Models.Partial.Pay();
            exModel.CheckCode = RndCheckCode(4).ToUpper();
            exModel.RechargeConfig = GetRechargeConfig(0);
            exModel.RechargeConfigCard = GetRechargeConfig(1);
            exModel.PayOrTradeDescription = GetPayOrTradeDescription();
            if (exModel.RechargeConfig.Name.ToUpper() != "ZF")
            {
                exModel.PayAccount = UserCenterManage.GetUserCenter().Accounts;
                exModel.EerrorMessage = "智付网银充值没有启用";
                return PartialView("_PayTotal", exModel);
            }
            if (ProcessManage.BanktransferMin > Convert.ToDecimal(recharge_amount))
            {
                exModel.PayAccount = UserCenterManage.GetUserCenter().Accounts;
                exModel.EerrorMessage = "充值金额不能少于" + ProcessManage.BanktransferMin.ToString();
                return PartialView("_PayTotal", exModel);
            }
            OnLineOrder oLineOrder = new OnLineOrder();
            oLineOrder.ShareID = 3;
            oLineOrder.OrderID = CreateOrder.GetOrderIDByPrefix("ZF");
            oLineOrder.OperUserID = UserCenterManage.GetUserID();
            oLineOrder.Accounts = confirm_username;
            oLineOrder.CardTotal = 1;
            oLineOrder.CardTypeID = 0;
            oLineOrder.OrderAmount = Convert.ToDecimal(recharge_amount);
            oLineOrder.CardGold = MyExtend.ToInLong(Convert.ToDecimal(recharge_amount));
            oLineOrder.IPAddress = ProcessManage.UIP();
            string ErrorMessage = string.Empty;
            int result = AddOrder(oLineOrder, out ErrorMessage);
            if (result == 0)
            {
                ZhiFuForm bankdf = new ZhiFuForm();
                bankdf.bank_code = "";
                bankdf.client_ip = oLineOrder.IPAddress;
                bankdf.extend_param = "";
                bankdf.extra_return_param = "";
                bankdf.input_charset = "UTF-8";
                bankdf.interface_version = "V3.0";
                bankdf.merchant_code = exModel.RechargeConfig.MerNo;
                bankdf.notify_url = exModel.RechargeConfig.PayBackURL;
                // Two-decimal amount, for example "100.00".
                bankdf.order_amount = oLineOrder.OrderAmount.ToString("F2");
                bankdf.order_no = oLineOrder.OrderID;
                bankdf.order_time = System.DateTime.Now.ToString("yyyy-MM-dd HH:mm:ss");
                bankdf.product_code = "";
                bankdf.product_desc = "";
                bankdf.product_name = "C001";// 商品的标题/交易标题/订单标题/订单关键字等。
                bankdf.product_num = "";
                bankdf.redo_flag = "1";
                bankdf.return_url = exModel.RechargeConfig.ReturnURL;
                // service_type is fixed to direct_pay.
                bankdf.service_type = "direct_pay";//W01: 借记卡（大额支付）W02: 借记卡（其他银行） W03: 信用卡（总是使用借记卡支付的商户，他们提交的订单中需要关注此参数）W04: 信用卡（其他银行）
                bankdf.show_url = "";
                bankdf.sign_type = "MD5";
                bankdf.postUrl = exModel.RechargeConfig.AuthorizationURL;
                string KeyValue = exModel.RechargeConfig.KeyValue;
                // Fields are added in alphabetical order of their names, each as "name=value&",
                // and empty ones are left out. With bank_code empty, the string starts at
                // "client_ip=...". Renaming or reordering these blocks changes the signature.
                StringBuilder prestr = new StringBuilder();
                if (!string.IsNullOrEmpty(bankdf.bank_code))
                {
                    prestr.AppendFormat("bank_code={0}&", bankdf.bank_code);
                }
                if (!string.IsNullOrEmpty(bankdf.client_ip))
                {
                    prestr.AppendFormat("client_ip={0}&", bankdf.client_ip);
                }
                if (!string.IsNullOrEmpty(bankdf.extend_param))
                {
                    prestr.AppendFormat("extend_param={0}&", bankdf.extend_param);
                }
                if (!string.IsNullOrEmpty(bankdf.extra_return_param))
                {
                    prestr.AppendFormat("extra_return_param={0}&", bankdf.extra_return_param);
                }
                if (!string.IsNullOrEmpty(bankdf.input_charset))
                {
                    prestr.AppendFormat("input_charset={0}&", bankdf.input_charset);
                }
                if (!string.IsNullOrEmpty(bankdf.interface_version))
                {
                    prestr.AppendFormat("interface_version={0}&", bankdf.interface_version);
                }
                if (!string.IsNullOrEmpty(bankdf.merchant_code))
                {
                    prestr.AppendFormat("merchant_code={0}&", bankdf.merchant_code);
                }
                if (!string.IsNullOrEmpty(bankdf.notify_url))
                {
                    prestr.AppendFormat("notify_url={0}&", bankdf.notify_url);
                }
                if (!string.IsNullOrEmpty(bankdf.order_amount))
                {
                    prestr.AppendFormat("order_amount={0}&", bankdf.order_amount);
                }
                if (!string.IsNullOrEmpty(bankdf.order_no))
                {
                    prestr.AppendFormat("order_no={0}&", bankdf.order_no);
                }
                if (!string.IsNullOrEmpty(bankdf.order_time))
                {
                    prestr.AppendFormat("order_time={0}&", bankdf.order_time);
                }
                if (!string.IsNullOrEmpty(bankdf.product_code))
                {
                    prestr.AppendFormat("product_code={0}&", bankdf.product_code);
                }
                if (!string.IsNullOrEmpty(bankdf.product_desc))
                {
                    prestr.AppendFormat("product_desc={0}&", bankdf.product_desc);
                }
                if (!string.IsNullOrEmpty(bankdf.product_name))
                {
                    prestr.AppendFormat("product_name={0}&", bankdf.product_name);
                }
                if (!string.IsNullOrEmpty(bankdf.product_num))
                {
                    prestr.AppendFormat("product_num={0}&", bankdf.product_num);
                }
                if (!string.IsNullOrEmpty(bankdf.redo_flag))
                {
                    prestr.AppendFormat("redo_flag={0}&", bankdf.redo_flag);
                }
                if (!string.IsNullOrEmpty(bankdf.return_url))
                {
                    prestr.AppendFormat("return_url={0}&", bankdf.return_url);
                }
                if (!string.IsNullOrEmpty(bankdf.service_type))
                {
                    prestr.AppendFormat("service_type={0}&", bankdf.service_type);
                }
                if (!string.IsNullOrEmpty(bankdf.show_url))
                {
                    prestr.AppendFormat("show_url={0}&", bankdf.show_url);
                }
                // The key comes last with no "&" after it, so the string ends in "key=<KeyValue>".
                prestr.AppendFormat("key={0}", KeyValue);
                // The MD5 is turned to lower case before going into sign. ZhiFuPayResult compares
                // callbacks in lower case as well.
                string signValue = FormsAuthentication.HashPasswordForStoringInConfigFile(prestr.ToString(), "MD5").ToLower();

                bankdf.sign = signValue;
                //提交表单请求
                string url = exModel.RechargeConfig.TransferURL;
                if (url.Length > 0)
                {
                    return JavaScript(String.Format("window.location.href='{0}/PayTransferBank.aspx?{1}'", url, PayBuilder.CreateTransferParms<ZhiFuForm>(bankdf)));
                }
                else
                {
                    return PartialView("_PayTotal", exModel);
                }
            }
            else
            {
                exModel.PayAccount = UserCenterManage.GetUserCenter().Accounts;
                exModel.EerrorMessage = WebSitMessage.WriteErrorMessageText(ErrorMessage);
                return PartialView("_PayTotal", exModel);
            }
        }



        /// <summary>
        /// 币币提交银行方式充值
        /// </summary>
        /// <param name="confirm_username"></param>
        /// <param name="recharge_amount"></param>
        /// <param name="channel_id"></param>
        /// <returns></returns>
        [HttpPost]
        [CheckUserLogon]
        public ActionResult PartialBanktransferBiBiZhiFu(string confirm_username, string recharge_amount, string channel_id)
        {
            // The BB flow signs through EncryptionHelper.Sign over a dictionary of the form
            // parameters.
            Models.Partial.Pay exModel = new Models.Partial.Pay();
            exModel.CheckCode = RndCheckCode(4).ToUpper();
            exModel.RechargeConfig = GetRechargeConfig(0);
            exModel.RechargeConfigCard = GetRechargeConfig(1);
            exModel.PayOrTradeDescription = GetPayOrTradeDescription();
            if (exModel.RechargeConfig.Name.ToUpper() != "BB")
            {
                exModel.PayAccount = UserCenterManage.GetUserCenter().Accounts;
                exModel.EerrorMessage = "币币网银充值没有启用";
                return PartialView("_PayTotal", exModel);
            }
            int iamount;
            // Only whole numbers pass: "100.00" fails int.TryParse and is refused before the
            // minimum is checked.
            bool isint = int.TryParse(recharge_amount, out iamount);
            if (!isint)
            {
                exModel.PayAccount = UserCenterManage.GetUserCenter().Accounts;
                exModel.EerrorMessage = "充值金额应为整数，例如100，不要包含小数点";
                return PartialView("_PayTotal", exModel);
            }
            if (ProcessManage.BanktransferMin > Convert.ToDecimal(recharge_amount))
            {
                exModel.PayAccount = UserCenterManage.GetUserCenter().Accounts;
                exModel.EerrorMessage = "充值金额不能少于" + ProcessManage.BanktransferMin.ToString();
                return PartialView("_PayTotal", exModel);
            }
            OnLineOrder oLineOrder = new OnLineOrder();
            oLineOrder.ShareID = 3;
            oLineOrder.OrderID = CreateOrder.GetOrderIDByPrefix("BB");
            oLineOrder.OperUserID = UserCenterManage.GetUserID();
            oLineOrder.Accounts = confirm_username;
            oLineOrder.CardTotal = 1;
            oLineOrder.CardTypeID = 0;
            oLineOrder.OrderAmount = Convert.ToDecimal(recharge_amount);
            oLineOrder.CardGold = MyExtend.ToInLong(Convert.ToDecimal(recharge_amount));
            oLineOrder.IPAddress = ProcessManage.UIP();
            string ErrorMessage = string.Empty;
            int result = AddOrder(oLineOrder, out ErrorMessage);
            if (result == 0)
            {
                // The dictionary holds exactly the twelve p-fields that are signed. The BiBiForm
                // filled below must carry the same values as text.
                Dictionary<string, object> objectData = new Dictionary<string, object>();
                //创建 服务实例
                MerPayService service = new MerPayService();
                //参数实体
                MerPayParameter parameters = new MerPayParameter();
                parameters.p1_md = "1"; //商户模式（1：即时到账）
                parameters.p2_xn = oLineOrder.OrderID;	//商户订单号
                parameters.p3_bn = exModel.RechargeConfig.MerNo;//商户编号
                parameters.p4_pd = 1;//商品分类
                parameters.p5_name = "cz"; //商品名称
                // The amount goes through an "f2" string into a double, so 100 becomes 100.0,
                // which prints as "100.00" again below.
                parameters.p6_amount = Convert.ToDouble(oLineOrder.OrderAmount.ToString("f2"));//商品总金额
                parameters.p7_cr = 1;//交易币种
                parameters.p8_ex = "cz";//商品描述
                parameters.p9_url = exModel.RechargeConfig.PayBackURL;//通知地址
                parameters.p10_reply = 1;//是否需要应答机制（应答机制只是针对商户返回的URL有效，平台会主动发给商户一定次数的支付信息）
                parameters.p11_mode = 1;//模式（1：借记卡支付（借记卡信息提交） 2： 信用卡支付（信用卡信息提交） 提交方平台会在借记卡支付和信用卡支付显示平台认证过的信用卡银行列表。 3： 借记卡网关（直接进入借记卡银行连接方式） 4： 信用卡网关（直接进入信用卡银行连接方式））
                parameters.p12_ver = 1;//固定值1


                // p6_amount is added as its "f2" string, while the other numeric fields are added
                // as typed values. The form below carries their ToString forms.
                objectData.Add("p1_md", parameters.p1_md);
                objectData.Add("p2_xn", parameters.p2_xn);
                objectData.Add("p3_bn", parameters.p3_bn);
                objectData.Add("p4_pd", parameters.p4_pd);
                objectData.Add("p5_name", parameters.p5_name);
                objectData.Add("p6_amount", parameters.p6_amount.ToString("f2"));
                objectData.Add("p7_cr", parameters.p7_cr);
                objectData.Add("p8_ex", parameters.p8_ex);
                objectData.Add("p9_url", parameters.p9_url);
                objectData.Add("p10_reply", parameters.p10_reply);
                objectData.Add("p11_mode", parameters.p11_mode);
                objectData.Add("p12_ver", parameters.p12_ver);

                string md5Key = exModel.RechargeConfig.KeyValue;
                // EncryptionHelper.Sign computes the signature from the dictionary and the
                // configured key.
                string signValue = EncryptionHelper.Sign(objectData, md5Key);

                BiBiForm bankdf = new BiBiForm();
                bankdf.p1_md = parameters.p1_md;
                bankdf.p2_xn = parameters.p2_xn;
                bankdf.p3_bn = parameters.p3_bn;
                bankdf.p4_pd = parameters.p4_pd.ToString();
                bankdf.p5_name = parameters.p5_name;
                // p6_amount is posted with the same "f2" text that was signed.
                bankdf.p6_amount = parameters.p6_amount.ToString("f2");
                bankdf.p7_cr = parameters.p7_cr.ToString();
                bankdf.p8_ex = parameters.p8_ex;
                bankdf.p9_url = parameters.p9_url;
                bankdf.p10_reply = parameters.p10_reply.ToString();
                bankdf.p11_mode = parameters.p11_mode.ToString();
                bankdf.p12_ver = parameters.p12_ver.ToString();
                bankdf.postUrl = exModel.RechargeConfig.AuthorizationURL;

                // The signature sent with the form comes from the dictionary above, so any change
                // to one set of values needs the same change to the other.
                bankdf.sign = signValue;
                #region MyRegion

                //提交表单请求
                string url = exModel.RechargeConfig.TransferURL;
                if (url.Length > 0)
                {
                    return JavaScript(String.Format("window.location.href='{0}/PayTransferBank.aspx?{1}'", url, PayBuilder.CreateTransferParms<BiBiForm>(bankdf)));
                }
                else
                {
                    return PartialView("_PayTotal", exModel);
                }
                #endregion

            }
            else
            {
                exModel.PayAccount = UserCenterManage.GetUserCenter().Accounts;
                exModel.EerrorMessage = WebSitMessage.WriteErrorMessageText(ErrorMessage);
                return PartialView("_PayTotal", exModel);
            }
        }
        /// <summary>
        /// 通汇卡提交银行方式充值
        /// </summary>
        /// <param name="thc_confirm_username"></param>
        /// <param name="thc_recharge_amount"></param>
        /// <returns></returns>
        [HttpPost]
        [CheckUserLogon]
        public ActionResult PartialBanktransferTongHui41(string thc_confirm_username, string thc_recharge_amount)
        {
            // The THK flow answers errors with a script that shows an alert and closes the window,
            // which suggests it runs in a window of its own.
            if (string.IsNullOrEmpty(thc_confirm_username) || string.IsNullOrEmpty(thc_recharge_amount))
            {
                return Content("<script>alert('请输入充值账号和金额');window.close();</script>");
            } int iamount;
            // Only whole amounts are accepted, for example "10".
            bool isint = int.TryParse(thc_recharge_amount, out iamount);
            if (!isint)
            {
                return Content("<script>alert('充值金额精确到元，例如：10');window.close();</script>");
            }
            // PayConfig.WangYinMin sets this channel's minimum, not ProcessManage.BanktransferMin.
            if (PayConfig.WangYinMin > Convert.ToDecimal(thc_recharge_amount))
            {
                return Content("<script>alert('充值金额不能少于" + PayConfig.WangYinMin + "');window.close();</script>");
            }
            OnLineOrder oLineOrder = new OnLineOrder();
            oLineOrder.ShareID = 3;
            // "THK" is the prefix for this channel's order ids.
            oLineOrder.OrderID = CreateOrder.GetOrderIDByPrefix("THK");
            oLineOrder.OperUserID = UserCenterManage.GetUserID();
            oLineOrder.Accounts = thc_confirm_username;
            oLineOrder.CardTotal = 1;
            oLineOrder.CardTypeID = 0;
            oLineOrder.OrderAmount = Convert.ToDecimal(thc_recharge_amount);
            oLineOrder.CardGold = MyExtend.ToInLong(Convert.ToDecimal(thc_recharge_amount));
            oLineOrder.IPAddress = ProcessManage.UIP();
            string errorMessage = string.Empty;
            // This calls the AddOrder overload that takes an extra false argument. Only 0 counts
            // as success.
            int result = AddOrder(oLineOrder, out errorMessage, false);
            if (result == 0)
            {
                TongHuiKa thk = new TongHuiKa();
                // This flow takes its merchant settings from AppSettings, not from the recharge
                // configuration used by the earlier channels.
                string payback_url = System.Configuration.ConfigurationManager.AppSettings["TongHuiKa_payback_url"];
                thk.bank_code = "";
                thk.customer_ip = oLineOrder.IPAddress;
                thk.customer_phone = "";
                thk.merchant_code = System.Configuration.ConfigurationManager.AppSettings["TongHuiKa_MerNo"];
                // The channel calls back to /PayCallBack/TongHuiKaCallBack on the configured
                // payback host.
                thk.notify_url = payback_url + "/PayCallBack/TongHuiKaCallBack";
                thk.order_amount = oLineOrder.OrderAmount.ToString("f2");
                thk.order_no = oLineOrder.OrderID;
                thk.order_time = DateTime.Now.ToString("yyyy-MM-dd HH:mm:ss");
                thk.product_name = "";
                thk.product_num = "";
                thk.receive_address = "";
                // req_referer is the configured transfer address, which is also where the browser
                // is sent below.
                thk.req_referer = System.Configuration.ConfigurationManager.AppSettings["TongHuiKa_transferurl"];
                thk.return_params = "";
                // The front-end return address uses the current request's host over http and leads
                // to TongHuiKaResult.
                thk.return_url = string.Format("http://{0}/{1}", HttpContext.Request.Url.Authority, "UserCenter/TongHuiKaResult");//同步充值前台URL

                // The sorted dictionary puts the fields in key order with the default string
                // comparer, and that order is the signing order.
                SortedDictionary<string, string> sortedDic = new SortedDictionary<string, string>();
                sortedDic.Add("bank_code", thk.bank_code);
                sortedDic.Add("customer_ip", thk.customer_ip);
                sortedDic.Add("customer_phone", thk.customer_phone);
                // input_charset and pay_type are not set in this method, so the values the
                // TongHuiKa object already holds are what get signed.
                sortedDic.Add("input_charset", thk.input_charset);
                sortedDic.Add("merchant_code", thk.merchant_code);
                sortedDic.Add("notify_url", thk.notify_url);
                sortedDic.Add("order_amount", thk.order_amount);
                sortedDic.Add("order_no", thk.order_no);
                sortedDic.Add("order_time", thk.order_time);
                sortedDic.Add("pay_type", thk.pay_type);
                sortedDic.Add("product_name", thk.product_name);
                sortedDic.Add("product_num", thk.product_num);
                sortedDic.Add("receive_address", thk.receive_address);
                sortedDic.Add("req_referer", thk.req_referer);
                sortedDic.Add("return_params", thk.return_params);
                sortedDic.Add("return_url", thk.return_url);
                //拼签名字符串
                StringBuilder prestr = new StringBuilder();
                // Empty values are left out of the signature, so the blank product_name,
                // product_num and the other blanks above do not appear in it.
                foreach (KeyValuePair<string, string> item in sortedDic)
                {
                    if (!string.IsNullOrEmpty(item.Value))
                    {
                        prestr.AppendFormat("{0}={1}&", item.Key, item.Value);
                    }
                }
                // The key is added last as "key=<value>", with no "&" after it.
                prestr.AppendFormat("{0}={1}", "key", System.Configuration.ConfigurationManager.AppSettings["TongHuiKa_Key"]);//商户KEY
                // The hash result goes into sign as returned, with no case change, unlike the ZF
                // and QianYiFu flows.
                string signValue = System.Web.Security.FormsAuthentication.HashPasswordForStoringInConfigFile(prestr.ToString(), "MD5");
                thk.sign = signValue;
                // The transfer address comes from AppSettings and is trimmed, so a value of only
                // spaces counts as unset.
                string url = System.Configuration.ConfigurationManager.AppSettings["TongHuiKa_transferurl"].ToString().Trim();
                if (url.Length > 0)
                {
                    // The script redirect goes to PayTransferBank.aspx on the transfer host, with
                    // the form fields in the query string.
                    return Content(string.Format("<script>window.location.href='{0}/PayTransferBank.aspx?{1}'</script>", url, PayBuilder.CreateTransferParms<TongHuiKa>(thk)));
                }
                else
                {
                    return Content("<script>alert('请设置充值中转地址');window.close();</script>");
                }
            }
            else
            {
                return Content("<script>alert('" + errorMessage + "');window.close();</script>");
            }
        }


        #region 乾易付支付


        /// <summary>
        /// 乾易付方式充值
        /// </summary>
        /// <param name="qyf_confirm_username"></param>
        /// <param name="qyf_recharge_amount"></param>
        /// <param name="bankid"></param>
        /// <returns></returns>
        public ActionResult PartialBanktransferQianyifu(string qyf_confirm_username, string qyf_recharge_amount, string bankid)
        {
            // Same checks as the THK flow: both fields required, whole amount, and
            // PayConfig.WangYinMin as the minimum.
            if (string.IsNullOrEmpty(qyf_confirm_username) || string.IsNullOrEmpty(qyf_recharge_amount))
            {
                return Content("<script>alert('请输入充值账号和金额');window.close();</script>");
            } int iamount;
            bool isint = int.TryParse(qyf_recharge_amount, out iamount);
            if (!isint)
            {
                return Content("<script>alert('充值金额精确到元，例如：10');window.close();</script>");
            }
            if (PayConfig.WangYinMin > Convert.ToDecimal(qyf_recharge_amount))
            {
                return Content("<script>alert('充值金额不能少于" + PayConfig.WangYinMin + "');window.close();</script>");
            }
            OnLineOrder oLineOrder = new OnLineOrder();
            oLineOrder.ShareID = 3;
            // The lower-case "qyf" prefix marks these order ids.
            oLineOrder.OrderID = CreateOrder.GetOrderIDByPrefix("qyf");
            oLineOrder.OperUserID = UserCenterManage.GetUserID();
            oLineOrder.Accounts = qyf_confirm_username;
            oLineOrder.CardTotal = 1;
            oLineOrder.CardTypeID = 0;
            oLineOrder.OrderAmount = Convert.ToDecimal(qyf_recharge_amount);
            oLineOrder.CardGold = MyExtend.ToInLong(Convert.ToDecimal(qyf_recharge_amount));
            oLineOrder.IPAddress = ProcessManage.UIP();
            string errorMessage = string.Empty;
            // Uses the AddOrder overload with a third false argument, like the THK and JFT flows.
            int result = AddOrder(oLineOrder, out errorMessage, false);
            if (result == 0)
            {
                QianYiFu qyfd = new QianYiFu();
                string hrefUrl = ConfigurationManager.AppSettings["QianYiFu_hrefurl"];
                qyfd.userid = ConfigurationManager.AppSettings["QianYiFu_UserID"];
                qyfd.orderid = oLineOrder.OrderID;
                qyfd.money = qyf_recharge_amount;
                // hrefurl is the page the browser comes back to, QianYiFuResult on the configured
                // host.
                qyfd.hrefurl = string.Format("{0}/{1}", hrefUrl, "UserCenter/QianYiFuResult");//同步充值前台URL
                // url is the server-to-server callback address, PayCallBack/QianYiFuBankCallBack.
                qyfd.url = string.Format("{0}/{1}", ConfigurationManager.AppSettings["QianYiFu_url"], "PayCallBack/QianYiFuBankCallBack");//异步充值后台URL
                qyfd.bankid = bankid;
                //商户密钥
                string key = ConfigurationManager.AppSettings["QianYiFu_Key"];
                //MD5(userid={用户编号}&orderid={订单编号}&bankid={银行编码}&keyvalue={md5密钥})
                string md5source = string.Format("userid={0}&orderid={1}&bankid={2}&keyvalue={3}", qyfd.userid, qyfd.orderid, qyfd.bankid, key);
                // Only userid, orderid, bankid and the key are signed, and the result is lower
                // case. The money field is sent without being signed.
                string signValue = FormsAuthentication.HashPasswordForStoringInConfigFile(md5source, "MD5").ToLower();
                qyfd.sign = signValue;
                qyfd.ext = "";
                qyfd.postUrl = ConfigurationManager.AppSettings["QianYiFu_authorizationURL"];
                // The request is built as a query string by plain concatenation in a fixed field
                // order.
                string url = qyfd.postUrl + "?userid=" + qyfd.userid + "&orderid=" + qyfd.orderid + "&money=" + qyfd.money + "&hrefurl=" + qyfd.hrefurl + "&url=" + qyfd.url + "&bankid=" + qyfd.bankid + "&sign=" + qyfd.sign;
                // RedirectResult sends an HTTP redirect, so the browser leaves the site right
                // away, instead of running a script as the other channels do.
                return new RedirectResult(url);
            }
            else
            {
                return Content("<script>alert('" + errorMessage + "');window.close();</script>");
            }
        }


        /// <summary>
        /// 乾易付支付返回结果处理
        /// </summary>
        /// <returns></returns>
        public ActionResult QianYiFuResult()
        {
            // Only returncode "1" counts as success. Any other value, including a missing one,
            // shows the failure text with the raw code.
            string orderid = base.Request.Params["orderid"];
            string amount = base.Request.Params["money"];
            string returncode = base.Request.Params["returncode"];
            if (returncode == "1")
            {
                ViewData["status"] = "订单支付成功!";
            }
            else
            {
                ViewData["status"] = "订单支付失败：returncode=" + returncode;
            }
            ViewData["orderid"] = orderid;
            ViewData["amount"] = amount;
            // The shared PayResult view is chosen by name, so it gets status, orderid and amount
            // from ViewData.
            return View("PayResult");
        }
        #endregion


        #region 君付通
        /// <summary>
        /// 君付通提交银行方式充值
        /// </summary>
        /// <param name="jft_confirm_username"></param>
        /// <param name="jft_recharge_amount"></param>
        /// <param name="jft_paymethod"></param>
        /// <returns></returns>
        [HttpPost]
        [CheckUserLogon]
        public ActionResult PartialBanktransferJunFuTong(string jft_confirm_username, string jft_recharge_amount, string jft_paymethod)
        {
            // The JFT flow uses the same checks and alert-and-close replies as the THK and
            // QianYiFu flows.
            if (string.IsNullOrEmpty(jft_confirm_username) || string.IsNullOrEmpty(jft_recharge_amount))
            {
                return Content("<script>alert('请输入充值账号和金额');window.close();</script>");
            }
            int iamount;
            bool isint = int.TryParse(jft_recharge_amount, out iamount);
            if (!isint)
            {
                return Content("<script>alert('充值金额精确到元，例如：10');window.close();</script>");
            }
            if (PayConfig.WangYinMin > Convert.ToDecimal(jft_recharge_amount))
            {
                return Content("<script>alert('充值金额不能少于" + PayConfig.WangYinMin + "');window.close();</script>");
            }
            OnLineOrder oLineOrder = new OnLineOrder();
            oLineOrder.ShareID = 3;
            // "JFT" is the prefix for this channel's order ids.
            oLineOrder.OrderID = CreateOrder.GetOrderIDByPrefix("JFT");
            oLineOrder.OperUserID = UserCenterManage.GetUserID();
            oLineOrder.Accounts = jft_confirm_username;
            oLineOrder.CardTotal = 1;
            oLineOrder.CardTypeID = 0;
            oLineOrder.OrderAmount = Convert.ToDecimal(jft_recharge_amount);
            oLineOrder.CardGold = MyExtend.ToInLong(Convert.ToDecimal(jft_recharge_amount));
            oLineOrder.IPAddress = ProcessManage.UIP();
            string ErrorMessage = string.Empty;
            int result = AddOrder(oLineOrder, out ErrorMessage, false);
            if (result == 0)
            {
                JunFuTong bankdf = new JunFuTong();
                string payback_url = System.Configuration.ConfigurationManager.AppSettings["JunFuTong_payback_url"];
                bankdf.p1_usercode = System.Configuration.ConfigurationManager.AppSettings["JunFuTong_MerNo"];
                bankdf.p2_order = oLineOrder.OrderID;
                // Amount with two decimals, for example "10.00".
                bankdf.p3_money = oLineOrder.OrderAmount.ToString("f2");
                // p6_ordertime is in yyyyMMddHHmmss form and is part of the signature.
                bankdf.p6_ordertime = DateTime.Now.ToString("yyyyMMddHHmmss");
                // The browser returns to JunFuTongResult on the current host over http.
                bankdf.p4_returnurl = string.Format("http://{0}/{1}", HttpContext.Request.Url.Authority, "UserCenter/JunFuTongResult");//同步充值前台URL
                bankdf.p5_notifyurl = payback_url + "/PayCallBack/JunFuTongBankCallBack";//异步充值后台URL
                bankdf.p9_paymethod = jft_paymethod;
                bankdf.p14_customname = jft_confirm_username;
                bankdf.p17_customip = oLineOrder.IPAddress.Replace(".", "_");
                bankdf.p18_product = "充值";
                //商户密钥
                string key = System.Configuration.ConfigurationManager.AppSettings["JunFuTong_Key"];
                // The first six p-fields are joined with "&" in numeric order, and the key is
                // added straight after p6_ordertime with no separator.
                string md5src = bankdf.p1_usercode + "&" + bankdf.p2_order + "&" + bankdf.p3_money + "&" + bankdf.p4_returnurl + "&" + bankdf.p5_notifyurl + "&" + bankdf.p6_ordertime + key;
                // The hash is used as returned, without a case change.
                string signValue = FormsAuthentication.HashPasswordForStoringInConfigFile(md5src, "MD5");
                bankdf.p7_sign = signValue;
                string url = System.Configuration.ConfigurationManager.AppSettings["JunFuTong_transferurl"].ToString().Trim();
                if (url.Length > 0)
                {
                    // The script redirect goes through the configured transfer host, as in the THK
                    // flow.
                    return Content(string.Format("<script>window.location.href='{0}/PayTransferBank.aspx?{1}'</script>", url, PayBuilder.CreateTransferParms<JunFuTong>(bankdf)));
                }
                else
                {
                    return Content("<script>alert('请设置充值中转地址');window.close();</script>");
                }
            }
            else
            {
                return Content("<script>alert('" + ErrorMessage + "');window.close();</script>");
            }
        }

        public ActionResult JunFuTongResult()
        {
            // The front-end return carries p2_order, p3_money and p4_status. Only a p4_status of
            // "1" is shown as success.
            string orderid = base.Request.Params["p2_order"];
            string amount = base.Request.Params["p3_money"];
            string status = base.Request.Params["p4_status"];
            if (status == "1")
            {
                ViewData["status"] = "订单支付成功!";
            }
            else
            {
                ViewData["status"] = "订单支付失败：p4_status=" + status;
            }
            ViewData["orderid"] = orderid;
            ViewData["amount"] = amount;
            return View("PayResult");
        }
        #endregion

        #region 交易结果

        public ActionResult CardPayResult()
        {
            // The query values are URL-decoded a second time before display.
            ViewData["mess"] = Server.UrlDecode(Request.QueryString["msg"]);
            ViewData["order"] = Server.UrlDecode(Request.QueryString["orid"]);
            ViewData["amt"] = Server.UrlDecode(Request.QueryString["amt"]);
            return View();
        }
        public ActionResult PayResult(string Succeed, string Amount, string BillNo)
        {
            // Succeed "88" means success. Any other value is shown with the code added.
            ViewData["status"] = Succeed == "88" ? "支付成功" : "支付失败 错误号" + Succeed;
            ViewData["orderid"] = BillNo;
            ViewData["amount"] = Amount;
            //tttt
            string formValues = string.Empty;
            // Every posted form value is joined in order with no separator and handed to the view
            // as ViewData["tttt"].
            for (int i = 0; i < Request.Form.Count; i++)
            {
                formValues = formValues + Request.Form[i];
            }
            ViewData["tttt"] = formValues;
            return View();
        }
        public ActionResult HuiChaoPayResult()
        {
            // The message always reads "submitted successfully". BillNo and Amount are read from
            // the form and URL-decoded.
            ViewData["mess"] = "订单提交成功!";
            ViewData["order"] = Server.UrlDecode(Request.Form["BillNo"]);
            ViewData["amt"] = Server.UrlDecode(Request.Form["Amount"]);
            return View();
        }
        /// <summary>
        /// id 1 shows "submitted", while any other id, or no id at all, shows "failed". billno goes
        /// to the view through ViewBag.
        /// </summary>
        public ActionResult HXPayResult(int? id)
        {
            string strbillno = Request.QueryString["billno"];
            ViewBag.orderNumber = strbillno;
            if (id.HasValue)
            {
                if (id.Value == 1)
                {
                    ViewData["mess"] = "订单提交成功!";
                }
                else
                {
                    ViewData["mess"] = "订单提交失败!";
                }
            }
            else
            {
                ViewData["mess"] = "订单提交失败!";
            }
            return View();
        }
        /// <summary>
        /// 宝付返回结果
        /// </summary>
        /// <returns></returns>
        public ActionResult BaoFuPayResult()
        {
            // The channel's return values are read from Request.Params, which covers the query
            // string, the form, cookies and server variables.
            string MemberID = Request.Params["MemberID"];
            string TerminalID = Request.Params["TerminalID"];
            string TransID = Request.Params["TransID"];
            string Result = Request.Params["Result"];
            string ResultDesc = Request.Params["ResultDesc"];
            string FactMoney = Request.Params["FactMoney"];
            string AdditionalInfo = Request.Params["AdditionalInfo"];
            string SuccTime = Request.Params["SuccTime"];
            // Md5Sign must be present: ToLower on a missing value throws before the page is built.
            string Md5Sign = Request.Params["Md5Sign"].ToLower();
            // Bank returns use the BF configuration of type 0, while BaoFuCardPayResult uses type
            // 2.
            Model.CXGameUserDB.RechargeConfig config = GetRechargeConfig("BF", 0);
            string key = config.KeyValue;
            string Split1 = "~|~";
            // Joins the returned fields in a fixed order with "~|~" between them, ending with the
            // key under the Md5Sign label.
            string MD5 = "MemberID=" + MemberID + Split1
            + "TerminalID=" + TerminalID + Split1
            + "TransID=" + TransID + Split1
            + "Result=" + Result + Split1
            + "ResultDesc=" + ResultDesc + Split1
            + "FactMoney=" + FactMoney + Split1
            + "AdditionalInfo=" + AdditionalInfo + Split1
            + "SuccTime=" + SuccTime + Split1
            + "Md5Sign=" + key;
            // FactMoney is in hundredths: "5000" is shown as "50 ", with a trailing space. A
            // missing or non-numeric value makes float.Parse throw.
            ViewData["amt"] = (float.Parse(FactMoney) / 100).ToString() + " ";
            // BFForm.GetErrorInfo turns the result code into text, and a null result is replaced
            // by "".
            ViewData["mess"] = BFForm.GetErrorInfo(Result, ResultDesc) ?? "";
            ViewData["order"] = TransID;
            return View();
        }
        /// <summary>
        /// 宝付卡返回结果
        /// </summary>
        /// <returns></returns>
        public ActionResult BaoFuCardPayResult()
        {
            string MemberID = Request.Params["MemberID"];
            string TerminalID = Request.Params["TerminalID"];
            string TransID = Request.Params["TransID"];
            string Result = Request.Params["Result"];
            string ResultDesc = Request.Params["ResultDesc"];
            string FactMoney = Request.Params["FactMoney"];
            string AdditionalInfo = Request.Params["AdditionalInfo"];
            string SuccTime = Request.Params["SuccTime"];
            string Md5Sign = Request.Params["Md5Sign"].ToLower();
            // The card return reads the BF configuration of type 2, the one difference from the
            // bank return above.
            Model.CXGameUserDB.RechargeConfig config = GetRechargeConfig("BF", 2);
            string key = config.KeyValue;
            string Split1 = "~|~";
            string MD5 = "MemberID=" + MemberID + Split1
            + "TerminalID=" + TerminalID + Split1
            + "TransID=" + TransID + Split1
            + "Result=" + Result + Split1
            + "ResultDesc=" + ResultDesc + Split1
            + "FactMoney=" + FactMoney + Split1
            + "AdditionalInfo=" + AdditionalInfo + Split1
            + "SuccTime=" + SuccTime + Split1
            + "Md5Sign=" + key;
            ViewData["amt"] = (float.Parse(FactMoney) / 100).ToString() + " ";
            ViewData["mess"] = BFForm.GetErrorInfo(Result, ResultDesc) ?? "";
            ViewData["order"] = TransID;
            // The card return reuses the BaoFuPayResult view by name.
            return View("BaoFuPayResult");
        }
        #region 国付宝在线支付后页面跳转同步通知页面时响应
        public ActionResult GuoFuBaoPayResult()
        {
            string r = Request.QueryString["r"];
            string MerOrderNum = Request.QueryString["merOrderNum"];
            string TranAmt = Request.QueryString["tranAmt"];
            // A missing r or an r of "0" counts as failure, and order and amount are then shown
            // blank.
            if (string.IsNullOrEmpty(r) || r == "0")
            {
                ViewData["mess"] = "订单提交失败!";
                ViewData["order"] = "";
                ViewData["amt"] = "";
            }
            else
            {
                ViewData["mess"] = "订单提交成功!";
                // On success the order number and amount are URL-decoded from the query string.
                ViewData["order"] = Server.UrlDecode(MerOrderNum);
                ViewData["amt"] = Server.UrlDecode(TranAmt);
            }
            return View();
        }
        #endregion

        public ActionResult RBPayResult()
        {
            return View();
        }

        public ActionResult SQPayResult()
        {
            // Loads the SQ configuration of type 0 to get the key used to check the returned
            // signature.
            Model.CXGameUserDB.RechargeConfig config = GetRechargeConfig("SQ", 0);
            // Each field must be present, because ToString on a missing Params value throws.
            string MerNo = System.Web.HttpContext.Current.Request.Params["MerNo"].ToString();
            string BillNo = System.Web.HttpContext.Current.Request.Params["BillNo"].ToString();
            string Amount = System.Web.HttpContext.Current.Request.Params["Amount"].ToString();
            string Succeed = System.Web.HttpContext.Current.Request.Params["Succeed"].ToString();
            string MD5info = System.Web.HttpContext.Current.Request.Params["MD5info"].ToString();


            string KeyValue = config.KeyValue;
            string keyMd5 = FormsAuthentication.HashPasswordForStoringInConfigFile(KeyValue, "MD5").ToUpper();

            // The callback signature covers Amount, BillNo, MerNo and Succeed and ends with the
            // hashed key. That differs from the request signature, which used ReturnURL instead of
            // Succeed.
            string signSource = "Amount=" + Amount + "&BillNo=" + BillNo + "&MerNo=" + MerNo + "&Succeed=" + Succeed + "&" + keyMd5;

            string expectedSign = FormsAuthentication.HashPasswordForStoringInConfigFile(signSource, "MD5").ToUpper();

            // The comparison is exact and case-sensitive against the uppercase hash. Only a
            // matching signature lets Succeed "88" show success.
            if (MD5info == expectedSign)
            {
                if (Succeed == "88")
                {
                    ViewData["mess"] = "订单提交成功";
                }
                else
                {
                    ViewData["mess"] = "订单提交失败";
                }
            }
            else
            {
                ViewData["mess"] = "验证失败";
            }
            ViewData["order"] = BillNo;
            ViewData["amt"] = Amount;
            return View();
        }


        public ActionResult ZhiFuPayResult()
        {
            // Loads the ZF configuration to get the notification key for checking the posted
            // fields.
            Model.CXGameUserDB.RechargeConfig config = GetRechargeConfig("ZF", 0);
            //获取网关返回的参数
            //商户号
            string merchant_code = Request.Form["merchant_code"];
            //通知类型
            string notify_type = Request.Form["notify_type"];
            //通知校验ID
            string notify_id = Request.Form["notify_id"];
            //接口版本
            string interface_version = Request.Form["interface_version"];
            //签名类型
            string sign_type = Request.Form["sign_type"];
            //签名
            string sign = Request.Form["sign"];
            //商户网站唯一订单号
            string order_no = Request.Form["order_no"];
            //商户订单时间
            string order_time = Request.Form["order_time"];
            //商户订单金额
            string order_amount = Request.Form["order_amount"];

            //商户回传参数
            string extra_return_param = Request.Form["extra_return_param"];
            //交易号
            string trade_no = Request.Form["trade_no"];
            //交易时间
            string trade_time = Request.Form["trade_time"];
            //交易状态
            string trade_status = Request.Form["trade_status"];
            //银行流水号
            string bank_seq_no = Request.Form["bank_seq_no"];


            //拼订单签名字符串
            string verifyStr = "";
            // The fields are joined in alphabetical order. Optional ones (bank_seq_no,
            // extra_return_param, notify_id, trade_time) are left out when null or empty, and
            // required ones are always added even when blank.
            if (bank_seq_no != null && bank_seq_no != "")
            {
                verifyStr = verifyStr + "bank_seq_no=" + bank_seq_no.ToString().Trim() + "&";
            }
            if (extra_return_param != null && extra_return_param != "")
            {
                verifyStr = verifyStr + "extra_return_param=" + extra_return_param + "&";
            }
            // The fixed value "V3.0" is used rather than the posted interface_version, matching
            // the value sent in the request.
            verifyStr = verifyStr + "interface_version=V3.0" + "&";
            verifyStr = verifyStr + "merchant_code=" + merchant_code + "&";
            if (notify_id != null && notify_id != "")
            {
                // notify_id and notify_type are added together only when notify_id has a value.
                verifyStr = verifyStr + "notify_id=" + notify_id + "&notify_type=" + notify_type + "&";
            }
            verifyStr = verifyStr + "order_amount=" + order_amount + "&";
            verifyStr = verifyStr + "order_no=" + order_no + "&";
            verifyStr = verifyStr + "order_time=" + order_time + "&";
            verifyStr = verifyStr + "trade_no=" + trade_no + "&";
            verifyStr = verifyStr + "trade_status=" + trade_status + "&";
            if (trade_time != null && trade_time != "")
            {
                verifyStr = verifyStr + "trade_time=" + trade_time + "&";
            }
            //商户秘钥，必须与智付控制台 系统设置->通知校验秘钥设置 中配置的通知秘钥一致。
            string key = config.KeyValue;

            // The key is added last without a trailing "&", as in the request signature.
            verifyStr = verifyStr + "key=" + key;

            //验证签名
            string mysign = FormsAuthentication.HashPasswordForStoringInConfigFile(verifyStr, "md5").ToLower();
            // The signature is compared as a lower-case hex MD5. On a match, trade_status decides
            // between success and failure, compared without regard to case.
            if (sign == mysign)
            {
                if (trade_status.ToUpper() == "SUCCESS")
                {
                    ViewData["mess"] = "订单提交成功";
                }
                else
                {
                    ViewData["mess"] = "订单提交失败";
                }
            }
            else
            {
                ViewData["mess"] = "验证失败";
            }
            ViewData["order"] = order_no;
            ViewData["amt"] = order_amount;
            return View();
        }


        /// <summary>
        /// s is a non-nullable int, so a request without it fails parameter binding before the
        /// method runs. s equal to 1 shows success, and any other value shows failure.
        /// </summary>
        public ActionResult BiBiZhiFuPayResult(int s, string orderId, string amount)
        {
            if (s == 1)
            {
                ViewData["mess"] = "支付成功";
            }
            else
            {
                ViewData["mess"] = "支付失败";
            }
            ViewData["order"] = orderId;
            ViewData["amt"] = amount;
            return View();
        }

        /// <summary>
        /// 通汇卡支付返回结果处理
        /// </summary>
        /// <returns></returns>
        public ActionResult TongHuiKaResult()
        {
            // The comparison is exact and lower case: "success", "failed" and "paying" are known,
            // and anything else, including a missing value, shows "could not read the parameters".
            string trade_status = base.Request.Params["trade_status"];
            if (trade_status == "success")
            {
                ViewData["mess"] = "订单支付成功!";
            }
            else if (trade_status == "failed")
            {
                ViewData["mess"] = "交易失败!";
            }
            else if (trade_status == "paying")
            {
                ViewData["mess"] = "交易中!";
            }
            else
            {
                ViewData["mess"] = "未能获取参数!";
            }
            ViewData["order"] = base.Request.Params["order_no"];
            ViewData["amt"] = base.Request.Params["order_amount"];
            // The CardPayResult view is reused, so ViewData uses its mess, order and amt keys.
            return View("CardPayResult");//跳转到页面视图
        }
        #endregion
        #region 交易记录

        /// <summary>
        /// 充值记录
        /// </summary>
        /// <returns></returns>
        [HttpPost]
        [CheckUserLogon]
        public ActionResult PartialPayRecord()
        {
            return PartialView("_PayRecord");
        }
        /// <summary>
        /// 充值提示
        /// </summary>
        /// <returns></returns>
        [HttpPost]
        [CheckUserLogon]
        public ActionResult PartialPayInfo(string regaccount)
        {
            if (!string.IsNullOrEmpty(regaccount))
            {
                // The regaccount text goes straight through WriteSuccessMessageText into the
                // errormsg entry.
                ViewData.Add("errormsg", WebSitMessage.WriteSuccessMessageText(regaccount));
            }
            return PartialView("_PayInfo");
        }
        /// <summary>
        /// 转账记录
        /// </summary>
        /// <returns></returns>
        [HttpPost]
        [CheckUserLogon]
        public ActionResult PartialTranRecord()
        {
            return PartialView("_TranRecord");
        }


        #endregion

        public ActionResult Register()
        {
            // The old registration address is sent on to the Index action of the Register
            // controller.
            return RedirectToAction("Index", "Register");
        }
        public ActionResult Payment()
        {
            return View();
        }
        #region 商城兑换

        /// <summary>
        /// 商城兑换
        /// </summary>
        /// <returns></returns>
        [HttpPost]
        [CheckUserLogon]
        public ActionResult PartialTradeMall(string amount, string login_pwd, string account_pwd, string opentime)
        {
            // The flow is: refresh balances and bank details, require bank binding, load the trade
            // settings, enforce the wagering requirement for an active first-recharge bonus, then
            // validate the amount and opening hours and call YB_SellScore.
            Models.Partial.TradeMall exModel = new Models.Partial.TradeMall();
            exModel.PayOrTradeDescription = GetPayOrTradeDescription();
            Models.Partial.BankInfo info = new Models.Partial.BankInfo();
            try
            {
                // A left join keeps the AccountsInfo row even without IndividualDatum. Missing
                // detail columns come back as DBNull, whose ToString is "", and that sends the
                // user to the binding form.
                using (SqlDataReader reader = DBHelper.ExecuteReader(DBHelper.GameUserDBConnStr, CommandType.Text, "SELECT InsureScore,Score,Compellation,BankName,BankNum,BankAddress,RegisterScore,QQ,MobilePhone from AccountsInfo a left join IndividualDatum i on i.userid = a.userid where a.userid = @userid",
                    new SqlParameter("@userid", UserCenterManage.GetUserID())))
                {
                    if (reader.Read())
                    {
                        exModel.Score = MyExtend.ToOutDecimal(Convert.ToDecimal(reader["Score"]));
                        exModel.InsureScore = MyExtend.ToOutDecimal(Convert.ToDecimal(reader["InsureScore"]));
                        exModel.RegisterScore = MyExtend.ToOutDecimal(Convert.ToDecimal(reader["RegisterScore"]));

                        // The session balances are refreshed here, so the check against uc.Score
                        // further down uses the current database value.
                        UserCenter uc = UserCenterManage.GetUserCenter();
                        uc.InsureScore = exModel.InsureScore;
                        uc.Score = exModel.Score;
                        UserCenterManage.SaveService(uc);
                        info.BankAccount = reader["Compellation"].ToString();
                        info.BankName = reader["BankName"].ToString();
                        info.BankAddress = reader["BankAddress"].ToString();
                        info.BankNum = reader["BankNum"].ToString();
                        info.QQ = reader["QQ"].ToString();
                        info.Mobile = reader["MobilePhone"].ToString();
                        exModel.BankInfo = info;
                    }
                }
            }
            catch (Exception e)
            {
                CoSysLog.WriteErrorLog("UserCenterController-PartialTradeMall", e);
            }
            // Any empty bank, QQ or mobile field stops the exchange and draws _BindInfo instead of
            // _TradeMall.
            if (info.BankName == "" || info.BankAccount == "" || info.BankAddress == "" || info.BankNum == "" || info.QQ == "" || info.Mobile == "")
            {
                info.EerrorMessage = WebSitMessage.WriteErrorMessageText("BankInfoNotBind");
                info.Tags = WebSitMessage.GetString("BankInfoNotBind");
                return PartialView("_BindInfo", info);
            }
            try
            {
                //获取兑换信息
                using (SqlDataReader reader = DBHelper.ExecuteReader(DBHelper.TreasureDBConnStr, CommandType.Text, @"SELECT [State],[OpenDate],[OpenTime],[SaleTimes],[Ratio],[LeastScore],[ServerChargeRatio],[LeastCharge],[LeastPower],[LeastCount],[IsEnable] FROM [CXTreasureDB].[dbo].[TradeSet]"))
                {
                    // Only the first TradeSet row is used, for the service charge ratio, the
                    // minimum score, the sale count and the opening hours.
                    if (reader.Read())
                    {
                        exModel.ServerChargeRatio = Convert.ToInt32(reader["ServerChargeRatio"]);
                        exModel.LeastScore = MyExtend.ToOutDecimal(Convert.ToDecimal(reader["LeastScore"]));
                        // A SaleTimes of "0" is shown as "unlimited"; other values are shown as
                        // stored.
                        exModel.SaleTimes = reader["SaleTimes"].ToString() == "0" ? "无限" : reader["SaleTimes"].ToString();
                        // OpenTime must have the form "start-end" in whole hours, for example
                        // "9-22", because it is split on "-" further down.
                        exModel.OpenTime = reader["OpenTime"].ToString();
                    }
                }
            }
            catch (Exception e)
            {
                CoSysLog.WriteErrorLog("UserCenterController-PartialTradeMall", e);
            }
            // Without an amount the method only draws the exchange page with the loaded figures.
            if (!string.IsNullOrEmpty(amount))
            {
                //变量保存在服务器上
                int izengsongzhouqi = 0;
                int istreamrate = 0;
                int iszhouqishouci = 0;//获取周期参与活动是一自然月还是30天
                string sql = "select top 1 * from rechargesetting";
                try
                {
                    using (SqlDataReader reader = DBHelper.ExecuteReader(DBHelper.TreasureDBConnStr, CommandType.Text, sql))
                    {
                        if (reader.Read())
                        {
                            if (reader["ZhuanZhangZengSong"] != DBNull.Value)
                            {
                                Convert.ToInt32(reader["ZhuanZhangZengSong"]);
                            }
                            if (reader["WangYinZengSong"] != DBNull.Value)
                            {
                                Convert.ToInt32(reader["WangYinZengSong"]);
                            }
                            // A NULL in ZengSongZhouQi (period in days), LiuShuiBeiShu (turnover
                            // multiplier) or IsEnable turns into 0.
                            izengsongzhouqi = reader["ZengSongZhouQi"] == DBNull.Value ? 0 : Convert.ToInt32(reader["ZengSongZhouQi"]);
                            istreamrate = reader["LiuShuiBeiShu"] == DBNull.Value ? 0 : Convert.ToInt32(reader["LiuShuiBeiShu"]);
                            iszhouqishouci = reader["IsEnable"] == DBNull.Value ? 0 : Convert.ToInt32(reader["IsEnable"]);
                            if (reader["StartTime"] != DBNull.Value)
                            {
                                Convert.ToDateTime(reader["StartTime"]);
                            }
                            else
                            {
                                DateTime.MaxValue.ToString("yyyy-MM-dd");
                            }
                        }
                    }
                }
                catch (Exception e)
                {
                    CoSysLog.WriteErrorLog("UserCenterController-PartialTradeMall", e);
                }
                ///检查是否参与过首次充值活动
                #region
                if (iszhouqishouci == 1 && izengsongzhouqi > 0)//周期内首次充值赠送
                {
                    decimal rechargeAmountsum = 0;//首次赠送时的充值金额
                    decimal wangyinzengsong = 0;//首次赠送的赠送金额
                    DateTime rechargeTime = DateTime.MaxValue;//首次赠送的时间
                    // Takes the newest award row whose reason is the first-recharge-in-period
                    // bonus.
                    sql = @"SELECT top 1 * FROM SystemAward(NOLOCK) WHERE UserID=@UserID and Reason='周期内首次充值赠送' order by id desc";
                    try
                    {
                        using (SqlDataReader reader = DBHelper.ExecuteReader(DBHelper.TreasureDBConnStr, CommandType.Text, sql, new SqlParameter("@UserID", UserCenterManage.GetUserCenter().Userid)))
                        {
                            if (reader.Read())
                            {
                                // The paid amount, the bonus score and the award date come from
                                // that row, with NULLs turned into 0 or DateTime.MaxValue.
                                rechargeAmountsum = reader["PayAmount"] == DBNull.Value ? 0 : Convert.ToInt32(reader["PayAmount"]);
                                wangyinzengsong = reader["Score"] == DBNull.Value ? 0 : Convert.ToDecimal(reader["Score"]);
                                rechargeTime = reader["CollectDate"] == DBNull.Value ? DateTime.MaxValue : Convert.ToDateTime(reader["CollectDate"]);
                            }
                        }
                    }
                    catch (Exception e)
                    {
                        CoSysLog.WriteErrorLog("UserCenterController-PartialTradeMall", e);
                    }
                    // The bonus is converted to display units and added to the paid amount,
                    // because the turnover target applies to both.
                    wangyinzengsong = MyExtend.ToOutDecimal(wangyinzengsong);
                    rechargeAmountsum += wangyinzengsong;
                    //明确表示存在首次充值记录才进行以下流程检查
                    if (rechargeAmountsum != 0)
                    {
                        //1判断在规定周期内
                        DateTime StartTime = rechargeTime.Date;//首次充值时间
                        // The period starts at midnight on the award day and ends at the current
                        // local time.
                        DateTime CurrentTime = System.DateTime.Now;//当前时间

                        // An award made three days ago at any hour gives TotalDays of about 3.x.
                        // With a 7-day period that is inside the window. A future-dated award
                        // gives a negative value and is skipped.
                        TimeSpan interval = CurrentTime.Subtract(StartTime);//时间间隔
                        double TotalDays = interval.TotalDays;//时间间隔 天
                        if (TotalDays <= izengsongzhouqi && TotalDays >= 0)//周期内
                        {
                            //获取用户流水
                            decimal streamScore = 0;//某段时间的流水
                            //统计用户的流水
                            sql = "select sum(abs(gamescore)) as liushui from recordusergameinfo where userid=@UserID and leavetime>=@LeaveTime";//统计充值截止时间后流水是否达到要求
                            // Turnover is the sum of absolute game scores from games that ended on
                            // or after the period start.
                            object getScore = "";
                            try
                            {
                                // LeaveTime is compared with StartTime converted by
                                // MyExtend.ToLongTime, the same conversion AjaxLogin uses for the
                                // cheat timestamp.
                                getScore = DBHelper.ExecuteScalar(DBHelper.TreasureDBConnStr, CommandType.Text, sql,
                                    new SqlParameter("@UserID", UserCenterManage.GetUserCenter().Userid),
                                    new SqlParameter("@LeaveTime", MyExtend.ToLongTime(StartTime)));
                            }
                            catch (Exception e)
                            {
                                CoSysLog.WriteErrorLog("UserCenterController-PartialTradeMall", e);
                            }
                            // No games, or a failed query, counts as zero turnover.
                            if (getScore == null || getScore == DBNull.Value)
                            {
                                streamScore = 0;
                            }
                            else
                            {
                                streamScore = MyExtend.ToOutDecimal(Convert.ToDecimal(getScore));
                            }
                            // Required turnover is (paid amount + bonus) × multiplier: 100 paid
                            // plus 20 bonus with a multiplier of 3 needs 360. A turnover of 300 is
                            // refused.
                            decimal requiredStreamScore = rechargeAmountsum * istreamrate;//周期内要达到的打码量

                            if (streamScore < requiredStreamScore)
                            {
                                exModel.EerrorMessage = string.Format("流水({0}金币)未达到兑换要求({1}金币),请您继续游戏", streamScore, requiredStreamScore);
                                return PartialView("_TradeMall", exModel);
                            }
                        }

                    }
                }
                #endregion
                decimal _amount = 0;
                string errorstr = string.Empty;
                //充值金币 如果是从网银购买或者使用商城
                if (!decimal.TryParse(amount, out _amount) || _amount < 1)
                {
                    // Text that is not a number, or an amount below 1, is refused before the hours
                    // and the balance are checked.
                    exModel.EerrorMessage = "兑换金额错误";
                    return PartialView("_TradeMall", exModel);
                }

                if (_amount >= 1)
                {
                    // From here _amount is in the units given by ToInDecimal, so the balance and
                    // minimum are converted the same way before they are compared.
                    _amount = MyExtend.ToInDecimal(_amount);
                    UserCenter uc = UserCenterManage.GetUserCenter();
                    // With "9-22", start is 9 and end is 22. The exchange is open while the
                    // current hour is between them: hour 22 is allowed and hour 23 is not.
                    string[] arropentime = exModel.OpenTime.Split(new char[] { '-' });
                    int start = Convert.ToInt32(arropentime[0]);
                    int end = Convert.ToInt32(arropentime[1]);
                    int now = DateTime.Now.Hour;
                    // The checks run in order: enough balance, then the minimum amount, then
                    // opening hours. Only the first failing check's message is shown.
                    if (_amount > MyExtend.ToInDecimal(uc.Score))
                    {
                        exModel.EerrorMessage = WebSitMessage.WriteErrorMessageText("GetScoreInfu");
                    }
                    else if (_amount < MyExtend.ToInDecimal(exModel.LeastScore))
                    {
                        exModel.EerrorMessage = WebSitMessage.WriteErrorMessageText("TradeMallAmountWrong");
                    }
                    else if (start > now || end < now)
                    {
                        exModel.EerrorMessage = WebSitMessage.WriteErrorMessageText("TradeMallClose");
                    }
                    else
                    {
                        // @Djm is "C" + user id + a yyMMddHHmmssff timestamp. @ScoreSell carries
                        // the converted amount and @GoldSell the same amount in display units.
                        SqlParameter[] parameters = {
				        new SqlParameter("@return",SqlDbType.Int),
                        new SqlParameter("@USERID",uc.Userid),
                        new SqlParameter("@ScoreSell",_amount),
                        new SqlParameter("@Djm","C"+uc.Userid+DateTime.Now.ToString("yyMMddHHmmssff")),//程序自动生成标记
                        new SqlParameter("@UserIP",ProcessManage.UIP()),
                        new SqlParameter("@GoldSell",MyExtend.ToOutDecimal(_amount)),//出售大额反货币 
                        new SqlParameter("@LogonPass",ProcessManage.MD5(login_pwd)), 
                        new SqlParameter("@InsurePass",ProcessManage.MD5(account_pwd)),
                        new SqlParameter("@AlipayID",""),
                        new SqlParameter("@TenpayID",""),
                        new SqlParameter("@SellType", 1)//充值方式:0-网银充值;1-商城兑换
                                        };
                        // Return code 0 means success for YB_SellScore, unlike the procedures
                        // above where 1 means success.
                        parameters[0].Direction = ParameterDirection.ReturnValue;
                        try
                        {
                            DBHelper.ExecuteNonQuery(DBHelper.TreasureDBConnStr, CommandType.StoredProcedure, "YB_SellScore", parameters);
                        }
                        catch (Exception e)
                        {
                            CoSysLog.WriteErrorLog("UserCenterController-PartialTradeMall", e);
                            // An exception forces -1, which the switch turns into the ServerError
                            // message.
                            parameters[0].Value = -1;
                        }
                        int result = Convert.ToInt32(parameters[0].Value);

                        if (result == 0)
                        {
                            // Only the model's score is lowered for display. The session balance
                            // is left as refreshed at the top.
                            exModel.Score = exModel.Score - MyExtend.ToOutDecimal(_amount);
                            exModel.EerrorMessage = WebSitMessage.WriteErrorMessageText("TradeMallSucess");
                        }
                        else
                        {
                            // Codes: 100 game locked, 101 wrong amount, 102 no exchanges left, 103
                            // sell error, 99 wrong login password, 98 wrong safe password, 106
                            // player count. Any other code gives ServerError.
                            switch (result)
                            {
                                case 100: errorstr = "IsGameLocker"; break;
                                case 101: errorstr = "TradeMallAmountWrong"; break;
                                case 102: errorstr = "TradeMallNoTimes"; break;
                                case 103: errorstr = "SellWrong"; break;
                                case 99: errorstr = "LogonPassWrong"; break;
                                case 98: errorstr = "InsurePassWrong"; break;
                                case 106: errorstr = "TradeMallPlayerCount"; break;
                                default: errorstr = "ServerError"; break;
                            }
                            exModel.EerrorMessage = WebSitMessage.WriteErrorMessageText(errorstr);
                        }
                    }
                }
                else
                {
                    exModel.EerrorMessage = WebSitMessage.WriteErrorMessageText("TradeMallAmountWrong");
                }
            }
            return PartialView("_TradeMall", exModel);
        }

        #endregion

        #region 登陆路由
        /// <summary>
        /// 登陆路由
        /// </summary>
        public void LoginRoute(string tag)
        {
            // Redirect with endResponse false does not stop the request. The Response.End call
            // after it does.
            Response.Redirect("~/UserCenter/Center#" + tag, false);
            Response.End();//使程序停止执行（相当于效率提高可以删除哈）
        }
        /// <summary>
        /// Picks len characters at random from a list of 31 symbols that leaves out 0, i, l, o and
        /// z. Callers ask for 4 and turn the result to upper case.
        /// </summary>
        private string RndCheckCode(int len)
        {
            string[] checkCode = { "1", "2", "3", "4", "5", "6", "7", "8", "9", "a", "b", "c", "d", "e", "f", "g", "h", "j", "k", "m", "n", "p", "q", "r", "s", "t", "u", "v", "w", "x", "y" };
            Random rm = new Random();
            int index;
            StringBuilder sb = new StringBuilder();
            for (int i = 0; i < len; i++)
            {
                // Next has an exclusive upper bound, so index runs from 0 to 30 and always falls
                // inside the array.
                index = rm.Next(0, checkCode.Length);
                sb.Append(checkCode[index]);
            }
            return sb.ToString();
        }
        #endregion

        #region Cookie
        /// <summary>
        /// 写入Cookie
        /// </summary>
        public void WriteCookie(string strName, string strValue, int expires)
        {
            // An existing request cookie of the same name is reused and overwritten, so only one
            // cookie of that name is sent back.
            System.Web.HttpCookie cookie = Request.Cookies[strName];
            if (cookie == null)
            {
                cookie = new System.Web.HttpCookie(strName);
            }
            cookie.Value = strValue;
            // expires counts days from now: AjaxLogin's 365 keeps the cheat notice mark for a
            // year.
            cookie.Expires = DateTime.Now.AddDays(expires);
            // HttpOnly keeps the cookie out of reach of page scripts, so only server code like
            // GetCookie reads it.
            cookie.HttpOnly = true;
            Response.AppendCookie(cookie);
        }

        /// <summary>
        /// 读取Cookie
        /// </summary>
        public string GetCookie(string strName)
        {
            // A missing cookie gives "", which AjaxLogin's TryParse turns into 0, the "never
            // shown" case.
            if (Request.Cookies != null && Request.Cookies[strName] != null)
            {
                return Request.Cookies[strName].Value.ToString();
            }
            return "";
        }
        #endregion

        /// <summary>
        /// 充值页面
        /// </summary>
        /// <returns></returns>
        [CheckUserLogon]
        public ActionResult PartialPayTotal()
        {
            // Builds the same Pay model as the recharge actions for first display, but returns it
            // with View rather than PartialView, so the layout can apply.
            Models.Partial.Pay exModel = new Models.Partial.Pay();
            exModel.PayAccount = UserCenterManage.GetUserCenter().Accounts;
            exModel.CheckCode = RndCheckCode(4).ToUpper();
            exModel.RechargeConfig = GetRechargeConfig(0);
            exModel.RechargeConfigCard = GetRechargeConfig(1);
            exModel.PayOrTradeDescription = GetPayOrTradeDescription();
            return View("_PayTotal", exModel);
        }
    }
}
