using System.Web;

namespace JaldeTra.Models
{
    public class BankCardInfo
    {
        /// <summary>
        /// 序号
        /// </summary>
        public  int Id { set; get; }

        /// <summary>
        /// 银行名称
        /// </summary>
        public string BankName { set; get; }

        /// <summary>
        /// 银行账号
        /// </summary>
        public string BankCardId { set; get; }
        /// <summary>
        /// 开户人账户
        /// </summary>
        public string AcountName { set; get; }
    }
}
