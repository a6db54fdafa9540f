using System.Web;

namespace JaldeTra.Models.Partial
{
    public class BankInfo : PartialModelBase
    {
        /// <summary>
        /// 存款人拼英姓名
        /// </summary>
        public string BankAccount { set;  get; }

        /// <summary>
        /// 开户行地址
        /// </summary>
        public string BankName { set; get; }

        /// <summary>
        /// 银行卡号
        /// </summary>
        public string BankNum { set; get; }

        /// <summary>
        /// 支行地址
        /// </summary>
        public string BankAddress { set; get; }

        /// <summary>
        /// QQ号
        /// </summary>
        public string QQ { set; get; }

        /// <summary>
        /// 手机号码
        /// </summary>
        public string Mobile { set; get; }

        /// <summary>
        /// false为是否readonly
        /// </summary>
        /// <param name="str"></param>
        /// <returns></returns>
        public string IsReadOnly(string str)
        {
            // Any non-empty value yields the attribute text readonly=readonly for the input. Null
            // or empty yields an empty string and leaves the field editable.
            if (!string.IsNullOrEmpty(str))
                return "readonly=readonly";
            else
                return string.Empty;
        }

    }
}
