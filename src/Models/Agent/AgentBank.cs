using System.Web;

namespace JaldeTra.Models.Agent
{
    /// <summary>
    /// 代理用用户银行信息
    /// </summary>
    public class AgentBank
    {
        /// <summary>
        /// 姓名
        /// </summary>
        public string RealName { set; get; }

        /// <summary>
        /// 银行名称
        /// </summary>
        public string BankName { set; get; }

        /// <summary>
        /// 银行卡号
        /// </summary>
        public string CardNumber { set; get; }

        /// <summary>
        /// 银行地址
        /// </summary>
        public string Address { set; get; }

    }
}
