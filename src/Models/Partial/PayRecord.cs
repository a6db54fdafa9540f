using System;

namespace JaldeTra.Models.Partial
{
    /// <summary>
    /// Marked serializable, so added fields must be serializable too. Amounts, dates and status are
    /// all held as display strings.
    /// </summary>
    [Serializable]
    public class PayRecord
    {
        /// <summary>
        /// 订单ID
        /// </summary>
        public string Orderid { set; get; }

        /// <summary>
        /// 充值账户
        /// </summary>
        public string ShareName { set; get; }

        /// <summary>
        /// 支付金额
        /// </summary>
        public string PayAmount { set; get; }

        /// <summary>
        /// 充值游戏币金额
        /// </summary>
        public string Cardgold { set; get; }

        /// <summary>
        /// 提交时间
        /// </summary>
        public string ApplyDate { set; get; }

        /// <summary>
        /// 订单状态
        /// </summary>
        public string OrderStatus { set; get; }

        /// <summary>
        /// 姓名
        /// </summary>
        public string Compellation { set; get; }

    }
}
