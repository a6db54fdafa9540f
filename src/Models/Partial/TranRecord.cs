using System.Web;

namespace JaldeTra.Models.Partial
{
    /// <summary>
    /// 取款明细
    /// </summary>
    public class TranRecord
    {
        /// <summary>
        /// 取款序列号
        /// </summary>
        public string OrderID { set; get; }

        /// <summary>
        /// 取款德分数
        /// </summary>
        public string ScoreSell { set; get; }

        /// <summary>
        /// 取款的pdb数
        /// </summary>
        public string GoldSell { set; get; }

        /// <summary>
        /// 取款手续费
        /// </summary>
        public string ServerCharge { set; get; }

        /// <summary>
        /// 取款终端金额
        /// </summary>
        public string ReGold { set; get; }

        /// <summary>
        /// 取款日期
        /// </summary>
        public string SaleDate { set; get; }

        /// <summary>
        /// 取款状态  @1=0 取款处理中   @1=2 完成付款  @1=4 付款失败
        /// </summary>
        public string State { set; get; }

        /// <summary>
        /// 取款原因
        /// </summary>
        public string RefuseReason { set; get; }

    }
}
