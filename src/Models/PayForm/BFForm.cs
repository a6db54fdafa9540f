using System.Collections.Generic;

namespace JaldeTra.Models.PayForm
{
    /// <summary>
    /// A BF (宝付) payment, bank or card. Md5Sign signs it as the gateway's notices are signed:
    /// MD5 of "MemberID=..~|~PayID=..~|~TradeDate=..~|~TransID=..~|~OrderMoney=..~|~PageUrl=..
    /// ~|~ReturnUrl=..~|~TerminalID=..~|~Md5Sign=KEY".
    /// </summary>
    public class BFForm
    {
        private static readonly Dictionary<string, string> results = new Dictionary<string, string>
        {
            { "1", "支付成功" },
            { "0", "支付失败" }
        };

        private readonly string key;

        public BFForm(string key)
        {
            this.key = key;
        }

        public string MemberID { get; set; }
        public string PayID { get; set; }
        public string TradeDate { get; set; }
        public string TransID { get; set; }
        /// <summary>In fen.</summary>
        public string OrderMoney { get; set; }
        public string ProductName { get; set; }
        public string Amount { get; set; }
        public string UserName { get; set; }
        public string AdditionalInfo { get; set; }
        public string PageUrl { get; set; }
        public string ReturnUrl { get; set; }
        public string TerminalID { get; set; }

        public string Md5Sign
        {
            get
            {
                string split = "~|~";
                return Md5Encrypt("MemberID=" + MemberID + split + "PayID=" + PayID + split + "TradeDate=" + TradeDate + split
                    + "TransID=" + TransID + split + "OrderMoney=" + OrderMoney + split + "PageUrl=" + PageUrl + split
                    + "ReturnUrl=" + ReturnUrl + split + "TerminalID=" + TerminalID + split + "Md5Sign=" + key);
            }
        }

        /// <summary>The gateway's address, for the transfer page.</summary>
        public string postUrl { get; set; }

        /// <summary>Lower-case hex MD5 of the UTF-8 text.</summary>
        public static string Md5Encrypt(string text)
        {
            return ProcessManage.MD5(text).ToLower();
        }

        /// <summary>
        /// The text of a result: Result 1 paid, 0 not paid, with the gateway's ResultDesc after a
        /// failure; null for a Result the gateway does not send.
        /// </summary>
        public static string GetErrorInfo(string result, string resultDesc)
        {
            string message;
            if (result == null || !results.TryGetValue(result, out message))
                return null;
            return result != "1" && !string.IsNullOrEmpty(resultDesc) ? message + "：" + resultDesc : message;
        }
    }
}
