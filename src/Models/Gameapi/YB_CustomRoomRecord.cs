using System.Web;

namespace JaldeTra.Models.Gameapi{
    /// <summary>
    /// 鱼币房卡游戏桌子日志
    /// </summary>
    public class YB_CustomRoomRecord
    {
        /// <summary>
        /// 自增ID
        /// </summary>
        public int CCID { set; get; }

        /// <summary>
        /// 玩法标识
        /// </summary>
        public int KindID { set; get; }

        /// <summary>
        /// 房间标识
        /// </summary>
        public int ServerID { set; get; }

        /// <summary>
        /// 房间端口
        /// </summary>
        public int Prot { set; get; }

        /// <summary>
        /// 进入条件
        /// </summary>
        public long ReScore { set; get; }

        /// <summary>
        /// 玩家数量
        /// </summary>
        public int PlayerCount { set; get; }

        /// <summary>
        /// 游戏规则
        /// </summary>
        public string RuleNum { set; get; }

        /// <summary>
        /// 房间号码
        /// </summary>
        public string RoomID { set; get; }

        /// <summary>
        /// 玩家ID
        /// </summary>
        public int Userid { set; get; }

        /// <summary>
        /// 创建时间
        /// </summary>
        public long STime { set; get; }

       
        /// <summary>
        /// 结束时间
        /// </summary>
        public long ETime { set; get; }
    }
}
