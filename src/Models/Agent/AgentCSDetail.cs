using System.Web;

namespace JaldeTra.Models.Agent
{
    /// <summary>
    /// RegisterDate is held as text, so it compares and sorts as a string, not as a date.
    /// </summary>
    public class AgentCSDetail
    {
        /// <summary>
        /// 玩家账户
        /// </summary>
        public string PlayAccount { set; get; }

        /// <summary>
        /// 玩家充值金币
        /// </summary>
        public decimal CsGold { set; get; }

        /// <summary>
        /// 注册时间
        /// </summary>
        public string RegisterDate { set; get; }

        /// <summary>
        /// Ip地址
        /// </summary>
        public string Ip { set; get; }
    }
}
