using System.Configuration;
using System.Net;
using System.Text;

namespace JaldeTra.Models.PayForm
{
    /// <summary>A GFB (国付宝) online-bank payment; the caller signs it (signValue).</summary>
    public class GFBForm
    {
        public string version { get { return "2.1"; } }
        /// <summary>1: UTF-8.</summary>
        public string charset { get { return "2"; } }
        /// <summary>1: Chinese.</summary>
        public string language { get { return "1"; } }
        /// <summary>1: MD5.</summary>
        public string signType { get { return "1"; } }
        /// <summary>8888: a payment through the gateway.</summary>
        public string tranCode { get { return "8888"; } }
        public string merchantID { get; set; }
        public string merOrderNum { get; set; }
        public string tranAmt { get; set; }
        public string feeAmt { get; set; }
        /// <summary>156: yuan.</summary>
        public string currencyType { get { return "156"; } }
        public string frontMerUrl { get; set; }
        public string backgroundMerUrl { get; set; }
        public string tranDateTime { get; set; }
        public string virCardNoIn { get; set; }
        public string tranIP { get; set; }
        public string isRepeatSubmit { get; set; }
        public string goodsName { get; set; }
        public string goodsDetail { get; set; }
        public string buyerName { get; set; }
        public string buyerContact { get; set; }
        public string merRemark1 { get; set; }
        public string merRemark2 { get; set; }
        public string bankCode { get; set; }
        public string userType { get; set; }
        public string gopayServerTime { get; set; }
        public string signValue { get; set; }
        /// <summary>The gateway's address, for the transfer page.</summary>
        public string PostUrl { get; set; }

        /// <summary>The gateway's current time (yyyyMMddHHmmss), asked at the address of setting GFB_ServerTimeURL.</summary>
        public static string GetGopayServerTime()
        {
            using (WebClient client = new WebClient())
            {
                client.Encoding = Encoding.UTF8;
                return client.DownloadString(ConfigurationManager.AppSettings["GFB_ServerTimeURL"]).Trim();
            }
        }

        /// <summary>Lower-case hex MD5 of the UTF-8 text.</summary>
        public static string md5(string text)
        {
            return ProcessManage.MD5(text).ToLower();
        }
    }
}
