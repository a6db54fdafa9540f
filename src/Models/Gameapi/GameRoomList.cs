using System.Web;

namespace JaldeTra.Models.Gameapi
{
    /// <summary>
    /// One game room. KindId and ServerId together identify a room, the same pair the match queries
    /// join GameRoomList on. DxServerAddr and WtServerAddr are long values, not text. RoomLessScore
    /// and CellScore are long, while Revenue is an int.
    /// </summary>
    public class GameRoomList
    {
        /// <summary>
        /// 服务内部索引
        /// </summary>
        public int ListIndex { get; set; }
        /// <summary>
        /// 开启状态
        /// </summary>
        public int StartStatus { get; set; }
        /// <summary>
        /// 排序ID
        /// </summary>
        public int SortID { get; set; }
        /// <summary>
        /// 玩法标识
        /// </summary>
        public int KindId { get; set; }
        /// <summary>
        /// 房间标识
        /// </summary>
        public int ServerId { get; set; }
        /// <summary>
        /// 节点ID
        /// </summary>
        public int StationID { get; set; }
        /// <summary>
        /// 房间端口
        /// </summary>
        public int ServerPort { get; set; }
        /// <summary>
        /// 当前在线人数
        /// </summary>
        public int OnLineCount { get; set; }
        /// <summary>
        /// 最低进入分数
        /// </summary>
        public long RoomLessScore { get; set; }
        /// <summary>
        /// 房间类型
        /// </summary>
        public int RoomType { get; set; }
        /// <summary>
        /// 游戏底注
        /// </summary>
        public long CellScore { get; set; }
        /// <summary>
        /// 游戏税收
        /// </summary>
        public int Revenue { get; set; }
        /// <summary>
        /// 游戏地址
        /// </summary>
        public long DxServerAddr { get; set; }
        /// <summary>
        /// 登录地址
        /// </summary>
        public long WtServerAddr { get; set; }
        /// <summary>
        /// 游戏名称
        /// </summary>
        public string ServerName { get; set; }
        /// <summary>
        /// 设置在线人数
        /// </summary>
        public int SetOnlineCount { get; set; }
    }
}
