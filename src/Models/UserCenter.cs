using System.Web;

namespace JaldeTra.Models
{
    /// <summary>The logged-in player, as the site keeps him in the session.</summary>
    public class UserCenter
    {
        public UserCenter() { }

        public UserCenter(int userid, string accounts, string md5Pass, string ip)
        {
            Userid = userid;
            Accounts = accounts;
            LogonPass = md5Pass;
            Userip = ip;
        }

        public int Userid { get; set; }
        public string Accounts { get; set; }
        /// <summary>The password hash, as AccountsInfo keeps it.</summary>
        public string LogonPass { get; set; }
        public string Userip { get; set; }
        /// <summary>男 or 女.</summary>
        public string Gender { get; set; }
        public string LastLogonDate { get; set; }
        public string RegisterDate { get; set; }
        /// <summary>正常, or 锁定 for a locked account.</summary>
        public string Nullity { get; set; }
        public decimal Score { get; set; }
        public decimal InsureScore { get; set; }
        public decimal RegisterScore { get; set; }
    }

    /// <summary>The login: the player kept in the ASP.NET session.</summary>
    public static class UserCenterManage
    {
        private const string SessionKey = "UserCenter";

        public static bool IsLogin()
        {
            return GetUserCenter() != null;
        }

        public static UserCenter GetUserCenter()
        {
            return HttpContext.Current.Session[SessionKey] as UserCenter;
        }

        /// <summary>The logged-in player's user id, 0 without a login.</summary>
        public static int GetUserID()
        {
            UserCenter user = GetUserCenter();
            return user == null ? 0 : user.Userid;
        }

        public static void SaveService(UserCenter user)
        {
            HttpContext.Current.Session[SessionKey] = user;
        }

        public static void Remove()
        {
            HttpContext.Current.Session.Remove(SessionKey);
        }
    }
}
