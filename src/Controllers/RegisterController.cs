/*
 * Handles player sign-up. Index checks the posted form one field at a time and stops at the first
 * failure with a message in the partial model. It then works out the spreader (parent agent) and
 * calls a stored procedure that creates the account. On success it hands the new user to
 * UserCenterManage.SaveService and redirects to the download page. A request with no login_name
 * only renders the form, with the agent id from the route. DES holds static helpers for DES
 * encryption with a text key and for URL-safe Base64.
 */
using System;
using System.Linq;
using System.Web;
using System.Web.Mvc;
using DBUtility;
using System.Data.SqlClient;
using JaldeTra.Models.Partial;
using System.Data;
using System.Text.RegularExpressions;
using System.Configuration;
using JaldeTra.Models;
using System.IO;
using System.IO.Compression;
using System.Security.Cryptography;

namespace JaldeTra.Controllers
{
    public class RegisterController : BaseController
    {
        /// <summary>
        /// Six to sixteen ASCII letters or digits, so "abc123" passes while "ab12" or "abc_12"
        /// fails.
        /// </summary>
        public static string userNameRegex = @"^[a-zA-Z0-9]{6,16}$";
        public static string userEmailRegex = @"^[\w\-\.]+@[\w\-\.]+(\.\w+)+$";
        /// <summary>
        /// Five to sixteen digits only; applied to the required QQ number.
        /// </summary>
        public static string userQQRegex = @"^\d{5,16}$";
        public static string userMobileRegex = @"^\d{11,16}$";
        /// <summary>
        /// Two to ten characters, each a Latin letter or a character in the CJK range 一 to 龥;
        /// digits, spaces and dots fail.
        /// </summary>
        public static string userTrueNameRegex = @"^([A-Za-z]|[一-龥]){2,10}$";


        /// <summary>
        /// Serves both the empty form and its postback: the form counts as submitted only when
        /// login_name is non-empty. id is echoed to the view as agentid, while parent_id and
        /// agentVal feed the spreader resolution below.
        /// </summary>
        public ActionResult Index(string id, string login_name, string true_name, string login_pwd, string Insure_pwd,
            string player_sex, string extra_email, string extra_mobile, string extra_qq, string parent_id, string verify_code, string agentVal)
        {
            PartialModelBase partialModel = new PartialModelBase();
            if (string.IsNullOrEmpty(id))
            {
                ViewData["agentid"] = "";
            }
            else
            {
                ViewData["agentid"] = id;
            }
            // Checks run in a fixed order and the first failing one returns the form with its
            // message; the verification code is checked before any other input.
            if (!string.IsNullOrEmpty(login_name))
            {

                //先验证输入状态。必填项
                //验证码验证
                if (!WebSiteVerificationCode.CheckVCode(verify_code))
                {
                    partialModel.EerrorMessage = "验证码不正确。";
                    return View(partialModel);
                }

                //验证登录用户名
                if (!Regex.IsMatch(login_name, userNameRegex, RegexOptions.IgnoreCase | RegexOptions.Compiled))
                {
                    partialModel.EerrorMessage = "用户名格式不正确。";
                    return View(partialModel);
                }
                //验证真实姓名
                if (string.IsNullOrWhiteSpace(true_name) || true_name.Length < 1 || true_name.Length > 18)
                {
                    partialModel.EerrorMessage = "请输入正确的真实姓名。";
                    return View(partialModel);
                }
                // The 1 to 18 length check above only rules out blank or very long input; this
                // regex then caps the length at 10 and limits the characters, so a 12-character
                // name passes the first check but fails here.
                if (!Regex.IsMatch(true_name, userTrueNameRegex, RegexOptions.IgnoreCase | RegexOptions.Compiled))
                {
                    partialModel.EerrorMessage = "真是姓名格式不正确。";
                    return View(partialModel);
                }
                //登录密码，强制验证
                if (string.IsNullOrEmpty(login_pwd) || login_pwd.Length < 6)
                {
                    partialModel.EerrorMessage = "请输入登录密码，至少6位";
                    return View(partialModel);
                }
                //保险柜密码，强制验证
                if (string.IsNullOrEmpty(Insure_pwd) || Insure_pwd.Length < 6)
                {
                    partialModel.EerrorMessage = "请输入保险柜密码，至少6位";
                    return View(partialModel);
                }

                //验证qq号码
                if (string.IsNullOrWhiteSpace(extra_qq))
                {
                    partialModel.EerrorMessage = "请输入QQ号码。";
                    return View(partialModel);
                }
                if (!Regex.IsMatch(extra_qq, userQQRegex, RegexOptions.IgnoreCase | RegexOptions.Compiled))
                {
                    partialModel.EerrorMessage = "QQ号码格式不正确。";
                    return View(partialModel);
                }
                // Whatever email was posted is discarded, so the procedure always receives an
                // empty email; mobile is likewise sent as an empty string below.
                extra_email = "";

                // Any gender value other than "1" or "2", including null, falls back to "1".
                if (player_sex != "1" && player_sex != "2")
                {
                    player_sex = "1";
                }
                // Compares the character count with the byte count in the system default encoding,
                // so a character taking more than one byte makes them differ. This path sets the
                // message but, unlike the checks above, falls through to the final view.
                if (login_name.Length != System.Text.Encoding.Default.GetByteCount(login_name))
                {
                    partialModel.EerrorMessage = "用户名格式不正确。";
                }
                else
                {
                    // Spreader priority: a configured RegisterAgentName wins outright. Otherwise
                    // an AgentDomain match on the top domain is used, then the posted parent_id,
                    // then agentVal, then DomainManage's result for the request host.
                    string RegisterAgentName = ConfigurationManager.AppSettings["RegisterAgentName"];
                    if (string.IsNullOrEmpty(RegisterAgentName))
                    {
                        string Domain = GetTopDomain();
                        if (!string.IsNullOrEmpty(Domain))
                        {
                            string GetParentIDSql = "SELECT AgentID FROM Agent WHERE ID in (select AgentID from AgentDomain where AgentDomain=@Domain)";

                            object GetParentIDResult = DBHelper.ExecuteScalar(DBHelper.CXAgentDBConnStr, CommandType.Text, GetParentIDSql,
                                   new SqlParameter("@Domain", Domain)
                               );
                            // When the top domain is known but maps to no agent, parent_id is
                            // blanked, so any posted parent_id is dropped and the agentVal or host
                            // fallback applies.
                            if (GetParentIDResult == DBNull.Value || GetParentIDResult == null)
                            {
                                parent_id = "";
                            }
                            else
                            {
                                parent_id = GetParentIDResult.ToString();
                            }
                        }
                        // The posted parent_id can still be set here only when GetTopDomain
                        // returned nothing.
                        if (string.IsNullOrEmpty(parent_id))
                        {

                            if (string.IsNullOrEmpty(agentVal))
                            {
                                parent_id = DomainManage.GetDomain(Request.Url.DnsSafeHost);
                            }
                            else
                            {
                                parent_id = agentVal;
                            }
                        }
                    }
                    else
                    {
                        parent_id = RegisterAgentName;
                    }
                    // The same client address goes to the procedure and into the user record built
                    // below.
                    string UIP = ProcessManage.UIP();
                    SqlParameter[] SqlParame = new SqlParameter[] 
            { 
                 new SqlParameter("@return", SqlDbType.Int),              
                 new SqlParameter("@ERRORMESSAGE", SqlDbType.NVarChar, 100),
                 new SqlParameter( "@ACCOUNTS",   login_name),
                 new SqlParameter( "@Compellation",   true_name),
                 new SqlParameter( "@LOGONPASS",   ProcessManage.MD5(login_pwd)),
                 new SqlParameter( "@INSUREPASS",  ProcessManage.MD5(Insure_pwd)),
                 new SqlParameter( "@GENDER",   player_sex),
                 new SqlParameter( "@SPREADERID",   parent_id),
                 new SqlParameter( "@EMAIL",   extra_email),
                 new SqlParameter( "@MOBILEPHONE",   ""),
                 new SqlParameter( "@QQ",   extra_qq),
                 new SqlParameter("@UIP",UIP)
            };

                    // Slot 0 receives the procedure's return code and slot 1 its error text (up to
                    // 100 characters). Both are read back by index, so these two entries must stay
                    // first and in this order.
                    SqlParame[0].Direction = ParameterDirection.ReturnValue;
                    SqlParame[1].Direction = ParameterDirection.Output;

                    UserCenter userCenter = new UserCenter();
                    // The procedure returns the new account as a row; the user record is filled
                    // only if a row comes back.
                    using (SqlDataReader reader = DBHelper.ExecuteReader(DBHelper.GameUserDBConnStr, CommandType.StoredProcedure, "YB_WebSitUserRegister_YS", SqlParame))
                    {
                        if (reader.Read())
                        {
                            userCenter.Accounts = reader["ACCOUNTS"].ToString();
                            userCenter.Userid = Convert.ToInt32(reader["USERID"]);
                            userCenter.Userip = UIP;
                            userCenter.Gender = player_sex == "1" ? "男" : "女";
                            userCenter.InsureScore = 0m;
                            userCenter.LastLogonDate = DateTime.Now.ToString("yyyy-MM-dd HH:mm:ss");
                            // Stores the same MD5 hash that was sent as @LOGONPASS, not the plain
                            // password.
                            userCenter.LogonPass = ProcessManage.MD5(login_pwd);
                            userCenter.Nullity = "正常";
                            userCenter.RegisterDate = DateTime.Now.ToString("yyyy-MM-dd HH:mm:ss");
                            userCenter.Score = Convert.ToDecimal(reader["Score"]).ToOutDecimal();

                        }
                    }
                    // ADO.NET fills return and output parameters only once the reader is closed,
                    // so this read must stay after the using block.
                    int result = Convert.ToInt32(SqlParame[0].Value);
                    // Only 1 counts as success. Any other code shows the procedure's @ERRORMESSAGE
                    // text on the form.
                    if (result == 1)
                    {
                        // On success the verification code is cleared before the user is saved and
                        // the browser is sent to the dl action of DownLoad.
                        WebSiteVerificationCode.ClearWebVCode();
                        UserCenterManage.SaveService(userCenter);
                        return RedirectToAction("dl","DownLoad");
                    }
                    partialModel.EerrorMessage = SqlParame[1].Value.ToString();
                }
            }

            return View(partialModel);
        }



        public ActionResult ForgetPassword()
        {
            return View();
        }


    }


    /// <summary>
    /// Encode and Decode run DES over UTF-8 text with a key built from a string, producing or
    /// taking Base64. The URL helpers convert UTF-8 text to and from URL-token Base64.
    /// </summary>
    public class DES
    {
        /// <summary>
        /// IV shared by Encode and Decode; text encoded under one IV decodes correctly only with
        /// the same one.
        /// </summary>
        private static byte[] Keys = { 0x00, 0x00, 0x00, 0x00, 0x00, 0x00, 0x00, 0x00 };
        public static string Encode(string encryptString, string encryptKey)
        {
            // The key is space-padded and cut to 8 characters: "abc" becomes "abc" plus five
            // spaces, and "abcdefghij" becomes "abcdefgh". Keys that share their first eight
            // characters therefore act alike.
            encryptKey = encryptKey.PadRight(8, ' ');
            byte[] rgbKey = System.Text.Encoding.UTF8.GetBytes(encryptKey.Substring(0, 8));
            byte[] rgbIV = Keys;
            byte[] inputByteArray = System.Text.Encoding.UTF8.GetBytes(encryptString);
            DESCryptoServiceProvider dCSP = new DESCryptoServiceProvider();
            MemoryStream mStream = new MemoryStream();
            CryptoStream cStream = new CryptoStream(mStream, dCSP.CreateEncryptor(rgbKey, rgbIV), CryptoStreamMode.Write);
            cStream.Write(inputByteArray, 0, inputByteArray.Length);
            // FlushFinalBlock writes the padded last block; without it the final block would be
            // missing from the output.
            cStream.FlushFinalBlock();
            // Unlike Decode, Encode has no catch, so a null text or key throws to the caller.
            return Convert.ToBase64String(mStream.ToArray());
        }

        public static string Decode(string decryptString, string decryptKey)
        {
            // Any failure, such as invalid Base64, a wrong key or bad padding, yields an empty
            // string, so callers cannot tell it from a decoded empty string.
            try
            {
                decryptKey = decryptKey.PadRight(8, ' ');
                byte[] rgbKey = System.Text.Encoding.UTF8.GetBytes(decryptKey.Substring(0, 8));
                byte[] rgbIV = Keys;
                byte[] inputByteArray = Convert.FromBase64String(decryptString);
                DESCryptoServiceProvider DCSP = new DESCryptoServiceProvider();
                MemoryStream mStream = new MemoryStream();
                CryptoStream cStream = new CryptoStream(mStream, DCSP.CreateDecryptor(rgbKey, rgbIV), CryptoStreamMode.Write);
                cStream.Write(inputByteArray, 0, inputByteArray.Length);
                cStream.FlushFinalBlock();
                return System.Text.Encoding.UTF8.GetString(mStream.ToArray());
            }
            catch
            {
                return "";
            }
        }

        public static string Base64ForUrlEncode(string str)
        {
            try
            {
                byte[] bytes = System.Text.Encoding.UTF8.GetBytes(str);
                // UrlTokenEncode swaps '+' and '/' for '-' and '_' and replaces the trailing '='
                // padding with a digit giving its count, so the result can sit in a URL; any
                // failure returns an empty string.
                return HttpServerUtility.UrlTokenEncode(bytes);
            }
            catch
            {
                return "";
            }
        }

        public static string Base64ForUrlDecode(string str)
        {
            try
            {
                // Expects the UrlTokenEncode form; malformed input ends in the catch and returns
                // an empty string.
                var bytes = HttpServerUtility.UrlTokenDecode(str);
                return System.Text.Encoding.UTF8.GetString(bytes);
            }
            catch
            {
                return "";
            }
        }
    }
}
