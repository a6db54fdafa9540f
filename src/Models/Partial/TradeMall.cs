using System.Web;

namespace JaldeTra.Models.Partial
{
    /// <summary>
    /// Withdrawal page model. Scores are decimal, while ServerChargeRatio is a whole-number int.
    /// SaleTimes and OpenTime are display text, and SMSCountDown is an int.
    /// </summary>
    public class TradeMall : PartialModelBase
    {
        /// <summary>
        /// 取款托管
        /// </summary>
        public decimal InsureScore { set; get; }

        /// <summary>
        /// 我的分数
        /// </summary>
        public decimal Score { set; get; }

        /// <summary>
        /// 绑定银行卡信息
        /// </summary>
        public BankInfo BankInfo { set; get; }

        /// <summary>
        /// 取款时 取注册赠送金额 此余额需平衡掉
        /// </summary>
        public decimal RegisterScore { set; get; }

        /// <summary>
        /// 今日取款次数
        /// </summary>
        public string SaleTimes { set; get; }

        /// <summary>
        /// 最小取款额度 
        /// </summary>
        public decimal LeastScore { set; get; }

        /// <summary>
        /// 取款费比例
        /// </summary>
        public int ServerChargeRatio { set; get; }

        /// <summary>
        /// 取款开放时间
        /// </summary>
        public string OpenTime { set; get; }

        /// <summary>
        /// 获取验证码倒计时
        /// </summary>
        public int SMSCountDown { set; get; }

        /// <summary>
        /// 交易与充值的描述 参数1为最小交易或充值比例  参数2为比率 后期配置文件改变后都改为文件读取
        /// </summary>
        public string[] PayOrTradeDescription { set; get; }
    }
}
