using System;
using System.Configuration;
using System.Text;
using System.Web;

namespace JaldeTra.Models
{
    /// <summary>
    /// Site-wide helpers: the password hash, the client's address, and the settings of Web.config
    /// that the pages use (JBBILI, BanktransferMin).
    /// </summary>
    public static class ProcessManage
    {
        /// <summary>Gold per shown unit: 10000 means the site shows 1 for 10000 gold.</summary>
        public static int JBBILI = Convert.ToInt32(ConfigurationManager.AppSettings["JBBILI"]);

        /// <summary>The smallest online recharge, in yuan.</summary>
        public static int BanktransferMin = Convert.ToInt32(ConfigurationManager.AppSettings["BanktransferMin"]);

        /// <summary>The hash kept in AccountsInfo: MD5 of the UTF-8 text, 32 upper-case hex digits.</summary>
        public static string MD5(string text)
        {
            using (System.Security.Cryptography.MD5 md5 = System.Security.Cryptography.MD5.Create())
            {
                StringBuilder hex = new StringBuilder();
                foreach (byte b in md5.ComputeHash(Encoding.UTF8.GetBytes(text)))
                    hex.Append(b.ToString("X2"));
                return hex.ToString();
            }
        }

        public static string UIP()
        {
            return HttpContext.Current.Request.UserHostAddress;
        }

        /// <summary>
        /// The number a player is shown instead of the user id, the same every time for the same
        /// id; the game client shows and sends the same number.
        /// </summary>
        public static int RandomId(long userId)
        {
            return (int)(userId * 7919 % 8999999 + 1000000);
        }

        public static string GetPlayerTimeStr(int seconds)
        {
            TimeSpan time = TimeSpan.FromSeconds(seconds);
            return string.Format("{0}小时{1}分钟{2}秒", (int)time.TotalHours, time.Minutes, time.Seconds);
        }
    }
}
