/*
 * Gives the site's MVC controllers a shared set of data helpers. They read payment gateway
 * settings, help texts, a coin ratio and activity text from SQL Server, build order numbers and
 * save online orders. The two GetRechargeConfig overloads fill a RechargeConfig from the game-user
 * database, one by name and one from the first row with Isable = 0. AddOrder prices an order in
 * coins with the ratio from GetGoldRatioFromDB, then calls a stored procedure in the treasure
 * database. Query failures are logged and give default results, except in GetGoldRatioFromDB: it
 * rethrows, and because AddOrder reads the ratio before its try block, that exception also leaves
 * AddOrder.
 */
using System;
using System.Linq;
using System.Web;
using System.Web.Mvc;
using DBUtility;
using System.Web.Script.Serialization;
using System.Security.Cryptography;
using System.Data;
using System.Data.SqlClient;
using System.Text;
using System.Web.Configuration;
using System.Net;
using JaldeTra.Models;

namespace JaldeTra.Controllers
{
    public class BaseController : Controller
    {
        #region 数据库操作方法

        /// <summary>
        /// 根据类型获取商户配置信息
        /// </summary>
        /// <param name="cTypeAbbr"></param>
        /// <returns></returns>
        public static Model.CXGameUserDB.RechargeConfig GetRechargeConfig(string cTypeAbbr, int rechargeType = 0)
        {
            // This object is returned even when no row matches or the query fails, so callers get
            // an unfilled RechargeConfig rather than null.
            Model.CXGameUserDB.RechargeConfig config = new Model.CXGameUserDB.RechargeConfig();
            string strQuery = "";
            // A rechargeType of 0 or 2 selects that Types value; every other value, such as 1 or
            // 7, falls to Types = 1.
            if (rechargeType == 0)
            {
                strQuery = "SELECT * from RechargeConfig where Types = 0 and Name=@Name";
            }
            else if (rechargeType == 2)
            {
                strQuery = "SELECT * from RechargeConfig where Types = 2 and Name=@Name";
            }
            else
            {
                strQuery = "SELECT * from RechargeConfig where Types = 1 and Name=@Name";
            }
            try
            {
                // A null name is sent as an empty string, so it matches only a row whose Name is
                // empty; only the first matching row is read.
                using (SqlDataReader reader = DBHelper.ExecuteReader(DBHelper.GameUserDBConnStr, CommandType.Text, strQuery, new SqlParameter("@Name", cTypeAbbr ?? "")))
                {
                    if (reader.Read())
                    {
                        // Convert.ToString turns a NULL column into an empty string, but a NULL
                        // ID, Isable or Types makes Convert.ToInt32 throw; the catch then leaves
                        // the config with only the fields set before that column.
                        config.ID = Convert.ToInt32(reader["ID"]);
                        config.Name = Convert.ToString(reader["Name"]);
                        config.MerNo = Convert.ToString(reader["MerNo"]);
                        config.KeyValue = Convert.ToString(reader["KeyValue"]);
                        config.AuthorizationURL = Convert.ToString(reader["AuthorizationURL"]);
                        config.TransferURL = Convert.ToString(reader["TransferURL"]);
                        config.APIName = Convert.ToString(reader["APIName"]);
                        config.APIVersion = Convert.ToString(reader["APIVersion"]);
                        config.PlatFormID = Convert.ToString(reader["PlatFormID"]);
                        config.PfxFile = Convert.ToString(reader["PfxFile"]);
                        config.CerFile = Convert.ToString(reader["CerFile"]);
                        config.Password = Convert.ToString(reader["Password"]);
                        config.TerminalID = Convert.ToString(reader["TerminalID"]);
                        config.ReturnURL = Convert.ToString(reader["ReturnURL"]);
                        config.WapReturnURL = Convert.ToString(reader["WapReturnURL"]);
                        config.Isable = Convert.ToInt32(reader["Isable"]);
                        config.Types = Convert.ToInt32(reader["Types"]);
                        config.PayBackURL = Convert.ToString(reader["PayBackURL"]);
                    }
                    reader.Close();
                }
            }
            catch (Exception e)
            {
                CoSysLog.WriteErrorLog("BaseController-GetRechargeConfig", e);
            }
            return config;
        }


        /// <summary>
        /// 获取一个可用的配置信息
        /// </summary>
        /// <returns></returns>
        public static Model.CXGameUserDB.RechargeConfig GetRechargeConfig(int rechargeType)
        {
            Model.CXGameUserDB.RechargeConfig config = new Model.CXGameUserDB.RechargeConfig();
            string strQuery = "";
            // This uses the same mapping as the name overload: 0 and 2 as given, anything else as
            // Types = 1.
            if (rechargeType == 0)
            {
                // Only rows with Isable = 0 qualify; with no ORDER BY, TOP 1 takes whichever
                // qualifying row the server returns first.
                strQuery = "SELECT top 1 * from RechargeConfig where Isable = 0 and Types = 0";
            }
            else if (rechargeType == 2)
            {
                strQuery = "SELECT top 1 * from RechargeConfig where Isable = 0 and Types = 2";
            }
            else
            {
                strQuery = "SELECT top 1 * from RechargeConfig where Isable = 0 and Types = 1";
            }
            try
            {
                using (SqlDataReader reader = DBHelper.ExecuteReader(DBHelper.GameUserDBConnStr, CommandType.Text, strQuery))
                {
                    if (reader.Read())
                    {
                        config.ID = Convert.ToInt32(reader["ID"]);
                        config.Name = Convert.ToString(reader["Name"]);
                        config.MerNo = Convert.ToString(reader["MerNo"]);
                        config.KeyValue = Convert.ToString(reader["KeyValue"]);
                        config.AuthorizationURL = Convert.ToString(reader["AuthorizationURL"]);
                        config.TransferURL = Convert.ToString(reader["TransferURL"]);
                        config.APIName = Convert.ToString(reader["APIName"]);
                        config.APIVersion = Convert.ToString(reader["APIVersion"]);
                        config.PlatFormID = Convert.ToString(reader["PlatFormID"]);
                        config.PfxFile = Convert.ToString(reader["PfxFile"]);
                        config.CerFile = Convert.ToString(reader["CerFile"]);
                        config.Password = Convert.ToString(reader["Password"]);
                        config.TerminalID = Convert.ToString(reader["TerminalID"]);
                        config.ReturnURL = Convert.ToString(reader["ReturnURL"]);
                        config.WapReturnURL = Convert.ToString(reader["WapReturnURL"]);
                        config.Isable = Convert.ToInt32(reader["Isable"]);
                        config.Types = Convert.ToInt32(reader["Types"]);
                        config.PayBackURL = Convert.ToString(reader["PayBackURL"]);
                    }
                    reader.Close();
                }
            }
            catch (Exception e)
            {
                CoSysLog.WriteErrorLog("BaseController-GetRechargeConfig", e);
            }
            return config;
        }


        /// <summary>
        /// 获取充值说明或提现说明
        /// </summary>
        /// <returns></returns>
        public string[] GetPayOrTradeDescription()
        {
            // All five slots start empty, so a missing row or failed query still yields five
            // non-null strings: index 0 Recharge, 1 Exchange, 2 Hk, 3 Card, 4 GoldCard.
            string[] strDescription = new string[5];
            string strQuery = "SELECT top 1 * from PhoneInfo";
            strDescription[0] = "";
            strDescription[1] = "";
            strDescription[2] = "";
            strDescription[3] = "";
            strDescription[4] = "";
            try
            {
                // NULL columns come back as empty strings, because DBNull.ToString gives an empty
                // string.
                using (SqlDataReader reader = DBHelper.ExecuteReader(DBHelper.TreasureDBConnStr, CommandType.Text, strQuery))
                {
                    if (reader.Read())
                    {
                        strDescription[0] = reader["Recharge"].ToString();
                        strDescription[1] = reader["Exchange"].ToString();
                        strDescription[2] = reader["Hk"].ToString();
                        strDescription[3] = reader["Card"].ToString();
                        strDescription[4] = reader["GoldCard"].ToString();
                    }
                    reader.Close();
                }
            }
            catch (Exception e)
            {
                CoSysLog.WriteErrorLog("BaseController-GetPayOrTradeDescription", e);
            }
            return strDescription;
        }


        /// <summary>
        /// 获取OrderID
        /// </summary>
        /// <param name="prefix"></param>
        /// <returns></returns>
        public static string HGetOrderIDByPrefix(string prefix)
        {
            // The ID is the prefix, then a 14-character time stamp, then random characters that
            // fill it up to 20 characters.
            int CODE_SIZE = 20;
            int MAX_RANDOM_CODE = 6;

            StringBuilder codeBuilder = new StringBuilder();
            codeBuilder.Append(prefix);
            codeBuilder.Append(HGetDateTimeLongString());
            // With prefix "AB" the builder holds 16 characters, so 20 - 16 = 4 random characters
            // follow. A prefix of six or more characters makes the count zero or negative, so no
            // random characters are added.
            if (codeBuilder.Length + MAX_RANDOM_CODE > CODE_SIZE) MAX_RANDOM_CODE = CODE_SIZE - codeBuilder.Length;
            codeBuilder.Append(HCreateRandom(MAX_RANDOM_CODE, 1, 1, 0, 0, ""));
            return codeBuilder.ToString();

        }

        private static string HCreateRandom(int length, int useNum, int useLow, int useUpp, int useSpe, string custom)
        {
            byte[] b = new byte[4];
            // The Random is seeded from four bytes of the cryptographic generator, so two calls in
            // the same tick still get different seeds.
            new System.Security.Cryptography.RNGCryptoServiceProvider().GetBytes(b);
            Random r = new Random(BitConverter.ToInt32(b, 0));
            string s = null, str = custom;
            // Each flag adds its character set only when it equals 1; HGetOrderIDByPrefix passes
            // digits and lowercase, a pool of 36 characters.
            if (useNum == 1) str += "0123456789";
            if (useLow == 1) str += "abcdefghijklmnopqrstuvwxyz";
            if (useUpp == 1) str += "ABCDEFGHIJKLMNOPQRSTUVWXYZ";
            if (useSpe == 1) str += "!\"#$%&'()*+,-./:;<=>?@[\\]^_`{|}~";
            // A length of zero or less skips the loop, and the method returns null; appending that
            // null to a StringBuilder adds nothing.
            for (int i = 0; i < length; i++)
                s += str.Substring(r.Next(0, str.Length), 1);
            return s;

        }

        private static string HGetDateTimeLongString()
        {
            DateTime dt = DateTime.Now;
            int month = dt.Month;
            string newMonth = "";
            // Months 10 to 12 become A, B and C, so the month always takes exactly one character
            // and the stamp keeps a fixed width.
            switch (month)
            {
                case 10: newMonth = "A"; break;
                case 11: newMonth = "B"; break;
                case 12: newMonth = "C"; break;
                default: newMonth = month.ToString(); break;
            }
            // yy gives two digits, then the month character, then ddHHmmssfff gives eleven digits,
            // for 14 characters; in month 11, B follows the year digits.
            string resultStr = string.Format("{0}{1}{2}", dt.ToString("yy"), newMonth, dt.ToString("ddHHmmssfff"));
            return resultStr;
        }

        //保存订单
        protected int AddOrder(OnLineOrder oLineOrder, out string message, bool isRealGold)
        {
            long addScore = 0;

            // Gateway orders earn the ratio times the money amount; with a ratio of 100, an amount
            // of 12.5 gives 1250 coins.
            if (!isRealGold)//如果是财付通、网银则金币按金额设置
            {
                addScore = MyExtend.ToInLong(GetGoldRatioFromDB() * oLineOrder.OrderAmount);
            }
            else//如果是实物订单，则从卡种带来的金币计算
            {
                // Real-gold orders earn coins from the card's gold; the cast drops any fraction,
                // so a ratio of 1.5 times 3 gives 4.
                addScore = (long)(GetGoldRatioFromDB() * oLineOrder.CardGold);
            }
            // The first two parameters are set up by index below, so they must stay at positions 0
            // and 1.
            SqlParameter[] parameters = {
                    new SqlParameter("@return ", SqlDbType.Int),
                   new SqlParameter("@strErrorDescribe", SqlDbType.NVarChar,127),
                    new SqlParameter("@strOrderID ", oLineOrder.OrderID ),
			        new SqlParameter("@dwOperUserID ", oLineOrder.OperUserID ),
			        new SqlParameter("@dwShareID", oLineOrder.ShareID ),
			        new SqlParameter("@strAccounts", oLineOrder.Accounts ),
			        new SqlParameter("@dwCardTypeID", oLineOrder.CardTypeID ),
                    new SqlParameter("@orderScore", addScore ),//计后台配置的金币兑换比获取的金币
                    new SqlParameter("@dwCardTotal", oLineOrder.CardTotal ),
			        new SqlParameter("@dcOrderAmount", oLineOrder.OrderAmount ),
			        new SqlParameter("@strIPAddress", oLineOrder.IPAddress )  };

            // Position 0 receives the procedure's return code and position 1 its error text; both
            // are read after the call.
            parameters[0].Direction = ParameterDirection.ReturnValue;
            parameters[1].Direction = ParameterDirection.Output;
            try
            {
                DBHelper.ExecuteNonQuery(DBHelper.TreasureDBConnStr, CommandType.StoredProcedure, "NET_PW_AddOnLineOrder", parameters);
            }
            catch (Exception e)
            {
                CoSysLog.WriteErrorLog("BaseController-AddOrder", e);
                // On an exception the method reports -1 and the ServerError message, just as if
                // the procedure had failed.
                parameters[0].Value = -1;
                parameters[1].Value = WebSitMessage.GetString("ServerError");
            }
            // A NULL output turns into an empty message through Convert.ToString.
            message = Convert.ToString(parameters[1].Value);

            return Convert.ToInt32(parameters[0].Value);
        }

        /// <summary>Writes a gateway's notice about an order to the site's log.</summary>
        protected void RecordChargeLog(string payFrom, string orderId, string status, string message)
        {
            // For example, payFrom "bank", orderId "A1", status "fail" and message "timeout"
            // produce "bank order A1: fail (timeout)".
            CoSysLog.WriteInfoLog(string.Format("{0} order {1}: {2} ({3})", payFrom, orderId, status, message));
        }

        //金币兑换比获取
        public decimal GetGoldRatioFromDB()
        {
            // Only the first row is read, across databases in CXTreasureDB. An empty table gives
            // null, which converts to 0, and that makes every order worth 0 coins. A failed query
            // is logged and thrown, so no order is saved.
            string strQueryString = "SELECT TOP 1 [configscore] FROM CXTreasureDB..[Setscore]";
            object ratio = null;
            try
            {
                ratio = DBHelper.ExecuteScalar(DBHelper.TreasureDBConnStr, CommandType.Text, strQueryString);
            }
            catch (Exception e)
            {
                CoSysLog.WriteErrorLog("BaseController-GetGoldRatioFromDB", e);
                throw;
            }
            return Convert.ToDecimal(ratio);
        }

        /// <summary>
        /// 根据 host 截取域名
        /// </summary>
        public string GetTopDomain()
        {
            // DnsSafeHost leaves out the port, and lowercasing makes the com.cn checks below
            // case-insensitive.
            string strDomain = Request.Url.DnsSafeHost.ToLower();

            string[] groups = strDomain.Split('.');
            string topDomain = "";
            try
            {
                topDomain = groups[groups.Length - 2] + "." + groups[groups.Length - 1];
                //如果 com.cn 和 com.net
                if (topDomain == "com.cn" || topDomain == "com.net")
                    topDomain = groups[groups.Length - 3] + "." + groups[groups.Length - 2] + "." + groups[groups.Length - 1];
            }
            catch//如果host err则返回空
            {
                // A host with too few labels, such as "localhost", indexes before the array start
                // and lands here, giving an empty string.
                topDomain = "";
            }
            return topDomain;
        }

        /// <summary>
        /// 根据活动Code获取活动信息
        /// </summary>
        public string GetActivityInfo(string code)
        {
            string strInfo = "";

            // The code goes in as a parameter, not as part of the SQL text.
            string strQuery = "SELECT ActiveInfo FROM ActivityShowSetting WHERE ActiveCode=@Code";
            try
            {
                using (SqlDataReader reader = DBUtility.DBHelper.ExecuteReader(DBUtility.DBHelper.TreasureDBConnStr, CommandType.Text, strQuery, new SqlParameter("@Code", code)))
                {
                    // If no row matches or the query fails, the result stays an empty string; only
                    // the first matching row is read.
                    if (reader.Read())
                    {
                        strInfo = reader["ActiveInfo"].ToString();
                    }
                }
            }
            catch (Exception e)
            {
                CoSysLog.WriteErrorLog("BaseController-GetActivityInfo", e);
            }
            return strInfo;
        }

        #endregion
    }
}
