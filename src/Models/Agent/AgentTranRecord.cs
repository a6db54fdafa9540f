using System.Web;

namespace JaldeTra.Models.Agent
{
    /// <summary>
    /// Every field, amounts and time included, is a string. Values arrive ready for display and
    /// must be parsed before any sum or comparison.
    /// </summary>
    public class AgentTranRecord
    {
        /// <summary>
        /// 订单编号
        /// </summary>
        public string OrderId { set; get; }

        /// <summary>
        /// 交易游戏币
        /// </summary>
        public string TradeGold { set; get; }

        /// <summary>
        /// 交易金额
        /// </summary>
        public string TradeMoney { set; get; }

        /// <summary>
        /// 手续费
        /// </summary>
        public string Fee { set; get; }

        /// <summary>
        /// 实际到账金额
        /// </summary>
        public string CanGetMoney { set; get; }

        /// <summary>
        /// 申请时间
        /// </summary>
        public string PostTime { set; get; }

        /// <summary>
        /// 交易状态
        /// </summary>
        public string Status { set; get; }

        /// <summary>
        /// 交易描述
        /// </summary>
        public string Memo { set; get; }
    }
}
