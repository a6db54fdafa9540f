/*
 * Builds ranking lists for matches from GameUserTask rows joined to account names and to the
 * AwardTop reward table. Each method strips an "Android_" prefix from the account, keeps the first
 * half of it (rounded up) followed by "***", and passes the user ID through
 * ProcessManage.RandomId. GetMatchRankAllInfo first runs the Admin_CheckTaskOver stored procedure
 * for the task and only then reads the full ranking, so its list reflects whatever that procedure
 * changed. The parameterless GetMatchRankInfo returns the top 10 rows across all tasks rather than
 * one task.
 */
using System;
using System.Collections.Generic;
using System.Web;
using DBUtility;
using System.Data.SqlClient;

namespace JaldeTra.Models
{
    /// <summary>
    /// 比赛奖励
    /// </summary>
    public class DAL_MatchRankInfo
    {
        /// <summary>
        /// 根据任务ID获取任务排行信息
        /// </summary>
        /// <param name="taskid"></param>
        /// <returns></returns>
        public List<MatchRankInfo> GetMatchRankInfo(int taskid)
        {
            // The WHERE on AT.TASKID drops users whose Counts has no matching reward rank for the
            // task, so here the left join to AwardTop acts like an inner join.
            string sql = @" SELECT
                        ACCOUNTS,
                        TopScore,
                        TopNum,
                        Progress,
                        GU.USERID,
                        GU.Status
                        FROM
                        GameUserTask GU
                        LEFT JOIN CXGameUserDB..Accountsinfo AI ON GU.USERID =  AI.USERID
                        LEFT JOIN CXTreasureDB.dbo.AwardTop AT ON AT.TOPNUM = GU.Counts AND AT.TASKID = GU.TASKID
                        WHERE AT.TASKID = @TASKID ORDER  BY GU.TASKID DESC,Counts ASC";
            List<MatchRankInfo> ml = new List<MatchRankInfo>();
            
            SqlParameter[] para = { 
                                      new SqlParameter("@TASKID",taskid) 
                                  };
            using (SqlDataReader sdr = DBHelper.ExecuteReader(DBHelper.TreasureDBConnStr, System.Data.CommandType.Text, sql, para))
            {
                while (sdr.Read())
                {
                    MatchRankInfo mri = new MatchRankInfo();
                    string account = sdr[0] == DBNull.Value ? string.Empty : sdr[0].ToString().Replace("Android_", "");
                    int length = account.Length;
                    // Example: "abcdef" (length 6) keeps 6 - 3 = 3 characters, giving "abc***";
                    // "abcde" (length 5) keeps 5 - 2 = 3, also "abc***"; an empty or NULL account
                    // yields just "***".
                    mri.Account = account.Substring(0, length - length / 2) + "***";
                    mri.Reward = MyExtend.ToOutDecimal(Convert.ToDecimal(sdr[1]));
                    mri.RankNum = sdr.GetInt32(2);
                    mri.Progress = MyExtend.ToOutDecimal(Convert.ToInt64(sdr[3]));
                    // The stored user ID is passed through ProcessManage.RandomId before it is put
                    // on the result.
                    mri.Userid = ProcessManage.RandomId(Convert.ToInt64(sdr[4]));
                    // Status codes 0, 2 and 4 get fixed labels; any other value, including 1, gets
                    // the catch-all label.
                    switch (Convert.ToInt32(sdr["Status"]))
                    {
                        case 0: mri.Status = "暂未发放";
                            break;
                        case 2: mri.Status = "奖励已发放";
                            break;
                        case 4: mri.Status = "被拒绝发放奖励";
                            break;
                        default: mri.Status = "其他";
                            break;
                    }
                    ml.Add(mri);
                }
            }
            return ml;
        }


        /// <summary>
        /// 检查活动结束并派发奖励
        /// </summary>
        /// <param name="taskid"></param>
        private void CheckTaskOver(int taskid)
        {
            // Runs the Admin_CheckTaskOver stored procedure for the given task and does not use
            // its affected-row count.
            DBHelper.ExecuteNonQuery(DBHelper.TreasureDBConnStr, System.Data.CommandType.StoredProcedure, "Admin_CheckTaskOver", new SqlParameter[]{
                new SqlParameter("@taskid",taskid)
            });
        }

        /// <summary>
        /// 获取比赛全部排名
        /// </summary>
        /// <param name="taskid"></param>
        /// <returns></returns>
        public List<MatchRankInfo> GetMatchRankAllInfo(int taskid)
        {
            // Runs before the select so that the ranking reads rows after the procedure has acted
            // on them.
            CheckTaskOver(taskid);
            // Filters on GT.TaskID instead of AwardTop, so every participant of the task is listed
            // whether or not a reward rank exists; NOLOCK lets the read proceed without waiting on
            // locks.
            string sql = @"SELECT  GT.UserID ,Accounts ,TopScore , GT.Counts ,GT.TaskID ,GT.ServerID ,Progress ,STATUS,GT.ServerID                                FROM    CXTreasureDB.dbo.GameUserTask (NOLOCK) GT LEFT JOIN CXGameUserDB..AccountsInfo AI ON GT.UserID = AI.UserID LEFT JOIN CXTreasureDB.dbo.AwardTop AW ON AW.TaskID = GT.TaskID AND GT.Counts = TopNum WHERE GT.TaskID = @TASKID order by Counts";
            List<MatchRankInfo> ml = new List<MatchRankInfo>();

            SqlParameter[] para = { 
                                      new SqlParameter("@TASKID",taskid) 
                                  };
            using (SqlDataReader sdr = DBHelper.ExecuteReader(DBHelper.TreasureDBConnStr, System.Data.CommandType.Text, sql, para))
            {
                while (sdr.Read())
                {
                    MatchRankInfo mri = new MatchRankInfo();
                    string account = sdr[0] == DBNull.Value ? string.Empty : sdr["Accounts"].ToString().Replace("Android_", "");
                    int length = account.Length;
                    mri.Account = account.Substring(0, length - length / 2) + "***";
                    // A participant with no reward row has TopScore NULL, which is turned into 0
                    // before conversion.
                    mri.Reward = MyExtend.ToOutDecimal(Convert.ToDecimal(sdr["TopScore"] == DBNull.Value ? 0 : sdr["TopScore"]));
                    mri.RankNum = Convert.ToInt32(sdr["Counts"]);
                    // The converted progress is cast back to long, so any fraction ToOutDecimal
                    // produces is dropped.
                    mri.Progress = (long)MyExtend.ToOutDecimal(Convert.ToInt64(sdr["Progress"]));
                    mri.Userid = ProcessManage.RandomId(Convert.ToInt32(sdr["UserID"]));
                    mri.Status = "暂未发放";
                    ml.Add(mri);
                }
            }
            return ml;
        }

        /// <summary>
        /// 获取比赛排名
        /// </summary>
        /// <param name="taskid"></param>
        /// <returns></returns>
        public List<MatchRankInfo> GetMatchRankInfo()
        {
            // With no task filter, TOP 10 takes rows from the highest task IDs first, then by
            // Counts ascending; ISNULL gives a reward and rank of 0 to users without a matching
            // AwardTop row.
            string sql = @"SELECT TOP 10 ACCOUNTS,ISNULL(TopScore,0),ISNULL(TopNum,0),Progress,GU.USERID FROM GameUserTask GU LEFT JOIN CXGameUserDB..Accountsinfo AI ON GU.USERID =  AI.USERID LEFT JOIN CXTreasureDB.dbo.AwardTop AT ON AT.TOPNUM = GU.Counts AND AT.TASKID = GU.TASKID ORDER BY GU.TASKID DESC,Counts ASC";
            List<MatchRankInfo> ml = new List<MatchRankInfo>();
            using (SqlDataReader sdr = DBHelper.ExecuteReader(DBHelper.TreasureDBConnStr, System.Data.CommandType.Text, sql))
            {
                while (sdr.Read())
                {
                    MatchRankInfo mri = new MatchRankInfo();
                    string account = sdr[0] == DBNull.Value ? string.Empty : sdr[0].ToString().Replace("Android_", "");
                    int length = account.Length;
                    mri.Account = account.Substring(0, length - length / 2) + "***";
                    mri.Reward = MyExtend.ToOutDecimal(Convert.ToDecimal(sdr[1] == DBNull.Value ? 0 : sdr[1]));
                    mri.RankNum = sdr.GetInt32(2);
                    // Progress is taken as stored here, without the ToOutDecimal step the per-task
                    // methods apply.
                    mri.Progress = Convert.ToInt64(sdr[3]);
                    mri.Userid = ProcessManage.RandomId(Convert.ToInt64(sdr[4]));
                    ml.Add(mri);
                }
            }
            return ml;
        }
    }
}
