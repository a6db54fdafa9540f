using System.Web;

namespace JaldeTra.Models.Gameapi
{
    /// <summary>
    /// Number of players for one game kind, keyed by KindID.
    /// </summary>
    public class PlayerCount
    {
        /// <summary>
        /// 数量
        /// </summary>
        public int Count { get; set; }
        /// <summary>
        /// 玩法ID
        /// </summary>
        public int KindID { get; set; }
    }
}
