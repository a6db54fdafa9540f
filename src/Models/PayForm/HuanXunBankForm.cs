namespace JaldeTra.Models.PayForm
{
    /// <summary>
    /// An HX (环讯) online-bank payment. SignMD5 signs it as the gateway's notices are signed with
    /// retencodetype 17: lower-case MD5 of "billno{Billno}currencytype{Currency_Type}amount{Amount}
    /// date{Date}orderencodetype{OrderEncodeType}" followed by the key.
    /// </summary>
    public class HuanXunBankForm
    {
        private readonly string key;

        public HuanXunBankForm(string key)
        {
            this.key = key;
        }

        public string Mer_code { get; set; }
        public string Billno { get; set; }
        /// <summary>Yuan, two decimals.</summary>
        public string Amount { get; set; }
        /// <summary>yyyyMMdd.</summary>
        public string Date { get; set; }
        public string Currency_Type { get { return "RMB"; } }
        public string Merchanturl { get; set; }
        public string FailUrl { get; set; }
        public string Attach { get; set; }
        /// <summary>5: the order is signed with MD5.</summary>
        public string OrderEncodeType { get { return "5"; } }
        /// <summary>17: the gateway signs its notice with MD5 and our key.</summary>
        public string RetEncodeType { get { return "17"; } }
        public string ServerUrl { get; set; }
        public string Bankco { get; set; }
        public string DoCredit { get; set; }

        public string SignMD5
        {
            get
            {
                return ProcessManage.MD5("billno" + Billno + "currencytype" + Currency_Type + "amount" + Amount + "date" + Date
                    + "orderencodetype" + OrderEncodeType + key).ToLower();
            }
        }

        /// <summary>The gateway's address, for the transfer page.</summary>
        public string postUrl { get; set; }
    }
}
