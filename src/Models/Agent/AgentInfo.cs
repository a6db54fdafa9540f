using System;
using System.Web;

namespace JaldeTra.Models.Agent
{
    /// <summary>
    /// Agent row with its parent account. Gold is decimal, so fractional balances are kept, and
    /// RegisterTime is a real DateTime, not text.
    /// </summary>
    public class AgentInfo
    {
        /// <summary>
        /// 上级账户
        /// </summary>
        public string UperAgentAccount { set; get; }

        /// <summary>
        /// 代理账户
        /// </summary>
        public string AgentAccount { set; get; }

        /// <summary>
        /// 金币余额
        /// </summary>
        public decimal Gold { set; get; }

        /// <summary>
        /// 注册时间
        /// </summary>
        public DateTime RegisterTime { set; get; }

        /// <summary>
        /// ID
        /// </summary>
        public int AgentId { set; get; }
    }
}
