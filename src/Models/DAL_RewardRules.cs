/*
 * Lists the rank-to-reward pairs in AwardTop for one task, converting each reward score through
 * MyExtend.ToOutDecimal.
 */
using DBUtility;
using System.Collections.Generic;
using System.Data.SqlClient;

namespace JaldeTra.Models
{
    public class DAL_RewardRules
    {
        public List<RewardRules> GetRewardRules(int taskid)
        {
            List<RewardRules> rl = new List<RewardRules>();
            // The query has no ORDER BY, so rows come back in whatever order the database returns
            // them.
            string sql = "SELECT [TopNum],[TopScore] FROM [AwardTop] WHERE [TaskID] = @TASKID";
            SqlParameter[] para = { new SqlParameter("@TASKID", taskid) };
            using (SqlDataReader sdr = DBHelper.ExecuteReader(DBHelper.TreasureDBConnStr, System.Data.CommandType.Text, sql, para))
            {
                while (sdr.Read())
                {
                    RewardRules rr = new RewardRules();
                    rr.TopNum = sdr.GetInt32(0);
                    rr.TopScore = MyExtend.ToOutDecimal(System.Convert.ToDecimal(sdr[1]));
                    rl.Add(rr);
                }
            };
            return rl;
        }


    }
}
