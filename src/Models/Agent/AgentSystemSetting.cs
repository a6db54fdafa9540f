using System.Web;

namespace JaldeTra.Models.Agent
{
    /// <summary>
    /// Deposit and withdrawal window and limits. BeginTime and EndTime are plain integers, not
    /// times; the fee rate and the amount limits are doubles.
    /// </summary>
    public class AgentSystemSetting
    {
        /// <summary>
        /// 可操作存取款时间
        /// </summary>
        public string SystemOpen { set; get; }

        /// <summary>
        /// 开始时间
        /// </summary>
        public int BeginTime { set; get; }

        /// <summary>
        /// 结束时间
        /// </summary>
        public int EndTime { set; get; }

        /// <summary>
        /// 可操作时间
        /// </summary>
        public string OpenWeek { set; get; }

        /// <summary>
        /// 每日可操作次数
        /// </summary>
        public int ApplyNum { set; get; }

        /// <summary>
        /// 可操作手续费率
        /// </summary>
        public double ApplyRate { set; get; }

        /// <summary>
        /// 操作最低额度
        /// </summary>
        public double MinApplyScore { set; get; }

        /// <summary>
        /// 操作最高额度
        /// </summary>
        public double ApplyEndRate { set; get; }

        /// <summary>
        /// 最低额
        /// </summary>
        public double MinScore { set; get; }
    }
}
