using System.Web;

namespace JaldeTra.Models
{
    /// <summary>
    /// 比赛排名信息
    /// </summary>
    public class MatchRankInfo
    {
        /// <summary>
        /// 玩家ID
        /// </summary>
        public int Userid { set; get; }

        /// <summary>
        /// 排名
        /// </summary>
        public int RankNum { set; get; }

        /// <summary>
        /// 奖励
        /// </summary>
        public decimal Reward { set; get; }

        /// <summary>
        /// 玩家账户
        /// </summary>
        public string Account { set; get; }

        /// <summary>
        /// 任务进度
        /// </summary>
        public decimal Progress { set; get; }

        /// <summary>
        /// 任务状态
        /// </summary>
        public string Status { set; get; }
    }
}
