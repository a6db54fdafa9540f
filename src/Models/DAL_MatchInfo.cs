/*
 * Loads active match tasks (TaskType 1, StartStatus 1) from the treasure database, joined to their
 * game room names, both as a total count and as pages of MatchInfo. Paging numbers rows with
 * ROW_NUMBER over TaskID descending, so the newest task IDs come first. For each match that has
 * already ended, a second query counts user task rows with status 1 or more and stores that count
 * as the award status. A page therefore costs one query plus one more per ended match on it.
 */
using System;
using System.Collections.Generic;
using System.Web;
using DBUtility;
using System.Data.SqlClient;

namespace JaldeTra.Models
{
    public class DAL_MatchInfo
    {
        /// <summary>
        /// 获取比赛总数
        /// </summary>
        /// <returns></returns>
        public int GetMatchInfoCount()
        {
            // Uses the same join and filter as the page query, so the count matches the number of
            // rows paging can return.
            return Convert.ToInt32(DBHelper.ExecuteScalar(DBHelper.TreasureDBConnStr, System.Data.CommandType.Text, "SELECT COUNT(1) FROM TaskInfo TK LEFT JOIN CXServerInfoDB.dbo.GameRoomList GK ON TK.KindID = GK.KindID AND GK.ServerId = TK.ServerID  WHERE TaskType=1 AND StartStatus = 1 "));
        }

        /// <summary>
        /// 获取任务完成状态
        /// </summary>
        /// <param name="taskid"></param>
        /// <returns></returns>
        private int GetTaskStatus(int taskid)
        {
            // The count of rows whose Status is 1 or higher becomes AwardStatus; zero means no
            // such row exists.
            return Convert.ToInt32(DBHelper.ExecuteScalar(DBHelper.TreasureDBConnStr, System.Data.CommandType.Text, "SELECT COUNT(1) FROM GameUserTask WHERE TaskID = @TaskID AND Status >= 1",
                new SqlParameter[]{
                    new SqlParameter("@TaskID",taskid)
                }));
        }

        /// <summary>
        /// 分页 获取比赛列表
        /// </summary>
        /// <param name="pageIndex"></param>
        /// <param name="pageSize"></param>
        /// <returns></returns>
        public List<MatchInfo> GetMatchInfoByPage(int pageIndex, int pageSize)
        {
            string sql = string.Empty;
            List<MatchInfo> ml = new List<MatchInfo>();
            // Page 1 covers row numbers 1 to pageSize, the same bounds the general formula below
            // would give.
            if (pageIndex == 1)
            {
                sql = @"SELECT * FROM (SELECT TaskID,TaskName,ServerName,StartDate,EndDate,CellScore,ROW_NUMBER() OVER(Order by TaskID DESC ) AS RNum FROM CXTreasureDB..TaskInfo TK LEFT JOIN CXServerInfoDB.dbo.GameRoomList GK ON TK.KindID = GK.KindID AND GK.ServerId = TK.ServerID  WHERE TaskType=1 AND StartStatus = 1 )T   WHERE RNum > 0 and RNum <= " + pageSize;
            }
            else
            {
                // Example: pageIndex 3 with pageSize 10 gives RNum > 20 and RNum <= 30, which is
                // rows 21 to 30.
                sql = string.Format("SELECT * FROM (SELECT TaskID,TaskName,ServerName,StartDate,EndDate,CellScore,ROW_NUMBER() OVER(Order by TaskID DESC ) AS RNum FROM CXTreasureDB..TaskInfo TK LEFT JOIN CXServerInfoDB.dbo.GameRoomList GK ON TK.KindID = GK.KindID AND GK.ServerId = TK.ServerID  WHERE TaskType=1 AND StartStatus = 1 )T   WHERE RNum >{0}  and RNum <= {1}", pageSize * (pageIndex - 1), pageSize * pageIndex);
            }
            using (SqlDataReader sdr = DBHelper.ExecuteReader(DBHelper.TreasureDBConnStr, System.Data.CommandType.Text,sql))
            {
                while (sdr.Read())
                {
                    MatchInfo mi = new MatchInfo();
                    mi.TaskID = sdr.GetInt32(0);
                    mi.TaskName = sdr.GetString(1);
                    mi.ServerName = sdr.GetString(2);
                    // Raw long start and end values are kept because IsEnd compares them; the
                    // formatted strings are for display.
                    mi.StartDate_L = Convert.ToInt64(sdr[3]);
                    mi.EndDate_L = Convert.ToInt64(sdr[4]);
                    mi.StartDate = MyExtend.ToDateStr(mi.StartDate_L);
                    mi.EndDate = MyExtend.ToDateStr(mi.EndDate_L);
                    mi.CellScore = MyExtend.ToOutDecimal(Convert.ToDecimal(sdr["CellScore"]));
                    // IsEnd compares EndDate_L with the current time, so the end date must be
                    // assigned before this check.
                    if(mi.IsEnd=="已结束")
                    {
                        mi.AwardStatus = GetTaskStatus(mi.TaskID);
                    }
                    ml.Add(mi);
                }
            }
            return ml;
        }
    }
}
