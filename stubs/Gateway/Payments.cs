// The payment gateways' services that the site's helpers call over HTTP: GFB's clock, the Alipay
// check of a notice's notify_id, and JFT's payment token. A notify_id is genuine only after a
// test registered it through /test/paid.
using System.Collections.Concurrent;
using System.Security.Cryptography;
using System.Text;
using System.Text.Json;

namespace GatewayStandIn
{
    public static class Payments
    {
        /// <summary>The example JFT merchant of the site's Web.config (JunFuTong_MerNo, JunFuTong_Key).</summary>
        private static readonly Dictionary<string, string> jftMerchants = new() { ["20001"] = "jft-example-key" };

        private static readonly ConcurrentDictionary<string, bool> paidNotifyIds = new();

        /// <summary>GFB: the gateway's current time, yyyyMMddHHmmss.</summary>
        [Route("/gopay/time")]
        public static Reply GopayTime(Request request) => new(DateTime.Now.ToString("yyyyMMddHHmmss"));

        /// <summary>A test says that the notice with this notify_id was really sent by the gateway.</summary>
        [Route("/test/paid")]
        public static Reply Paid(Request request)
        {
            paidNotifyIds[request["notify_id"] ?? ""] = true;
            return new("ok");
        }

        /// <summary>Alipay: "true" for a notify_id that a test registered, otherwise "false".</summary>
        [Route("/alipay/notify_verify")]
        public static Reply AlipayNotifyVerify(Request request) =>
            new(paidNotifyIds.ContainsKey(request["notify_id"] ?? "") ? "true" : "false");

        /// <summary>
        /// JFT: a payment token for a request that a known merchant signed: p7_sign is the MD5 of
        /// "p1&amp;p2&amp;p3&amp;p4&amp;p5&amp;p6" followed by the merchant's key (any case).
        /// </summary>
        [Route("/junfutong/token")]
        public static Reply JunFuTongToken(Request request)
        {
            string merchant = request["p1_usercode"] ?? "";
            bool signed = jftMerchants.TryGetValue(merchant, out string key)
                && string.Equals(Md5(string.Join("&", request["p1_usercode"], request["p2_order"], request["p3_money"],
                    request["p4_returnurl"], request["p5_notifyurl"], request["p6_ordertime"]) + key), request["p7_sign"],
                    StringComparison.OrdinalIgnoreCase);
            var answer = new Dictionary<string, string>
            {
                ["HasError"] = signed ? "False" : "True",
                ["Message"] = signed ? "" : "签名错误",
                ["TokenID"] = signed ? Guid.NewGuid().ToString("N") : "",
                ["AgentBillID"] = signed ? request["p2_order"] : "",
                ["AgentID"] = signed ? merchant : "",
            };
            return new(JsonSerializer.Serialize(answer, new JsonSerializerOptions { Encoder = System.Text.Encodings.Web.JavaScriptEncoder.UnsafeRelaxedJsonEscaping }),
                "application/json; charset=utf-8");
        }

        private static string Md5(string text) => Convert.ToHexString(MD5.HashData(Encoding.UTF8.GetBytes(text)));
    }
}
