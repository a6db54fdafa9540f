using System;
using System.Collections.Generic;
using System.Data.SqlClient;
using DBUtility;

namespace JaldeTra.Models
{
    public class DAL_TempMatch
    {
        /// <summary>
        /// The running ranking of a match that is not over yet, best score first, with the accounts
        /// masked as the final ranking masks them (DAL_MatchRankInfo).
        /// </summary>
        public List<TempMatch> GetTempMatchRankInfo(int taskid)
        {
            string sql = "SELECT TMUserID,TMScore,Accounts,ROW_NUMBER() OVER(ORDER BY TM.TMScore DESC) AS RankNum FROM CXTreasureDB..TempMatch TM INNER JOIN CXGameUserDB..AccountsInfo AI ON AI.UserID = TM.TMUserID WHERE TMTaskID = @TaskID ORDER BY RankNum";
            List<TempMatch> ml = new List<TempMatch>();
            using (SqlDataReader sdr = DBHelper.ExecuteReader(DBHelper.TreasureDBConnStr, System.Data.CommandType.Text, sql, new SqlParameter("@TaskID", taskid)))
            {
                while (sdr.Read())
                {
                    string account = sdr["Accounts"].ToString().Replace("Android_", "");
                    ml.Add(new TempMatch
                    {
                        TMUserID = ProcessManage.RandomId(Convert.ToInt64(sdr["TMUserID"])),
                        Account = account.Substring(0, account.Length - account.Length / 2) + "***",
                        TMScore = (long)MyExtend.ToOutDecimal(Convert.ToDecimal(sdr["TMScore"])),
                        RankNum = Convert.ToInt32(sdr["RankNum"])
                    });
                }
            }
            return ml;
        }
    }
}
