using System;
using System.Collections.Generic;
using System.Configuration;
using System.Linq;
using System.Net;
using System.Text;
using System.Web;

namespace JaldeTra.Models.PayForm
{
    /// <summary>
    /// The ZFB (支付宝) mobile-site gateway. Requests and notices are signed alike: lower-case MD5
    /// (UTF-8) of the non-empty parameters other than sign and sign_type, as "k=v&amp;..." with the
    /// names in ordinal order, followed by our key (setting Alipay_Key).
    /// </summary>
    public class AlipayWapHelper
    {
        public class Config
        {
            public static string Partner { get { return ConfigurationManager.AppSettings["Alipay_Partner"]; } }
            /// <summary>The seller is the partner itself.</summary>
            public static string Seller_id { get { return Partner; } }
            public static string Input_charset { get { return "utf-8"; } }
            public static string Key { get { return ConfigurationManager.AppSettings["Alipay_Key"]; } }
        }

        public class Submit
        {
            /// <summary>A page whose form sends the signed parameters to the gateway (setting Alipay_GatewayURL) at once.</summary>
            public static string BuildRequest(SortedDictionary<string, string> sParaTemp, string strMethod, string strButtonValue)
            {
                Dictionary<string, string> sPara = Filter(sParaTemp);
                sPara.Add("sign", Sign(sPara));
                sPara.Add("sign_type", "MD5");
                StringBuilder sbHtml = new StringBuilder();
                sbHtml.Append("<form id='alipaysubmit' name='alipaysubmit' action='" + HttpUtility.HtmlAttributeEncode(ConfigurationManager.AppSettings["Alipay_GatewayURL"])
                    + "' method='" + HttpUtility.HtmlAttributeEncode(strMethod) + "'>");
                foreach (KeyValuePair<string, string> item in sPara)
                {
                    sbHtml.Append("<input type='hidden' name='" + HttpUtility.HtmlAttributeEncode(item.Key) + "' value='" + HttpUtility.HtmlAttributeEncode(item.Value) + "'/>");
                }
                sbHtml.Append("<input type='submit' value='" + HttpUtility.HtmlAttributeEncode(strButtonValue) + "' style='display:none;'></form>");
                sbHtml.Append("<script>document.forms['alipaysubmit'].submit();</script>");
                return sbHtml.ToString();
            }
        }

        public class Notify
        {
            /// <summary>
            /// Whether a notice is genuine: sign is the signature of its parameters, and the gateway
            /// (setting Alipay_VerifyURL) answers "true" for its notify_id.
            /// </summary>
            public bool Verify(SortedDictionary<string, string> inputPara, string notify_id, string sign)
            {
                if (!string.Equals(Sign(Filter(inputPara)), sign, StringComparison.OrdinalIgnoreCase))
                    return false;
                string url = ConfigurationManager.AppSettings["Alipay_VerifyURL"] + "?partner=" + HttpUtility.UrlEncode(Config.Partner)
                    + "&notify_id=" + HttpUtility.UrlEncode(notify_id);
                using (WebClient client = new WebClient())
                {
                    client.Encoding = Encoding.UTF8;
                    return client.DownloadString(url).Trim() == "true";
                }
            }
        }

        private static Dictionary<string, string> Filter(SortedDictionary<string, string> parameters)
        {
            return parameters.Where(p => p.Key != "sign" && p.Key != "sign_type" && !string.IsNullOrEmpty(p.Value))
                .ToDictionary(p => p.Key, p => p.Value);
        }

        private static string Sign(Dictionary<string, string> parameters)
        {
            string signSource = string.Join("&", parameters.OrderBy(p => p.Key, StringComparer.Ordinal).Select(p => p.Key + "=" + p.Value));
            return ProcessManage.MD5(signSource + Config.Key).ToLower();
        }
    }
}
