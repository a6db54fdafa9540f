using System.Web;

namespace JaldeTra.Models.Partial
{
    /// <summary>
    /// 游戏战绩
    /// </summary>
    public class RecordUserGameInfo
    {
        /// <summary>
        /// 玩法记录ID
        /// </summary>
        public int RecordID { set; get; }

        /// <summary>
        /// 房间名称 从房间缓存中取
        /// </summary>
        public string ServerName { set; get; }

        /// <summary>
        /// 游戏名称 从游戏缓存中取
        /// </summary>
        public string KindName { set; get; }

        /// <summary>
        /// 服务费税收
        /// </summary>
        public decimal Revenue { set; get; }

        /// <summary>
        /// 输赢分数
        /// </summary>
        public decimal GameScore { set; get; }

        /// <summary>
        /// 离开时间
        /// </summary>
        public string LeaveTime { set; get; }
    }
}
