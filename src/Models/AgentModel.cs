using System.Web;

namespace JaldeTra.Models
{
    public class AgentModel
    {
        private double agentNum;

        /// <summary>
        /// 帐号
        /// </summary>
        public string AgentName { set; get; }

        /// <summary>
        /// 密码
        /// </summary>
        public string AgentPwd { set; get; }

        /// <summary>
        /// 电话
        /// </summary>
        public double AgentNum
        {
            set
            {
                // Negative values are stored as zero, so AgentNum is never below zero; setting -5
                // leaves 0, while 0 and any positive value are kept as given.
                agentNum = value < 0 ? 0 : value;
            }
            get { return agentNum; }
        }

        /// <summary>
        /// 真实姓名
        /// </summary>
        public string AgentTrueName { set; get; }

        /// <summary>
        /// QQ号
        /// </summary>
        public string QQ { set; get; }

        public string EerrorMessage { set; get; }

        /// <summary>
        /// 验证码
        /// </summary>
        public string Verifycode { set; get; }
    }
}
