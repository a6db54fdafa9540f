/*
 * Bundles what an agent withdrawal form needs (limit settings, gold balance, agent account and
 * bank details) on top of the inherited tags and error message.
 */
using System.Web;
using JaldeTra.Models.Partial;

namespace JaldeTra.Models.Agent
{
    public class AgentWithdrawal : PartialModelBase
    {
        public AgentSystemSetting Setting { set; get; }

        /// <summary>
        /// 用户金币
        /// </summary>
        public decimal Gold { set; get; }

        public string AgentAccount { set; get; }

        /// <summary>
        /// 银行
        /// </summary>
        public AgentBank Bank { set; get; }
    }
}
