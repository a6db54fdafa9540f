using System;
using System.Data;
using System.Data.SqlClient;

namespace JaldeTra.Models
{
    public class DAL_UserCenter
    {
        /// <summary>
        /// Looks the player up by Accounts and LogonPass (the MD5 hash) and fills the rest of him in;
        /// false when no account matches.
        /// </summary>
        public bool GetUserCenter(UserCenter user)
        {
            string strQuery = "SELECT UserID,Accounts,Gender,InsureScore,LastLogonDate,RegisterDate,Score,RegisterScore,Nullity FROM AccountsInfo WHERE Accounts=@Accounts AND LogonPass=@LogonPass";
            using (SqlDataReader reader = DBUtility.DBHelper.ExecuteReader(DBUtility.DBHelper.GameUserDBConnStr, CommandType.Text, strQuery,
                new SqlParameter("@Accounts", user.Accounts),
                new SqlParameter("@LogonPass", user.LogonPass)))
            {
                if (!reader.Read())
                    return false;
                user.Userid = Convert.ToInt32(reader["UserID"]);
                user.Accounts = reader["Accounts"].ToString();
                user.Gender = Convert.ToInt32(reader["Gender"]) == 1 ? "男" : "女";
                user.InsureScore = Convert.ToDecimal(reader["InsureScore"]).ToOutDecimal();
                user.LastLogonDate = Convert.ToInt64(reader["LastLogonDate"]).ToDateStr();
                user.RegisterDate = Convert.ToInt64(reader["RegisterDate"]).ToDateStr();
                user.Score = Convert.ToDecimal(reader["Score"]).ToOutDecimal();
                user.RegisterScore = Convert.ToDecimal(reader["RegisterScore"]).ToOutDecimal();
                user.Nullity = Convert.ToInt32(reader["Nullity"]) == 0 ? "正常" : "锁定";
                return true;
            }
        }
    }
}
