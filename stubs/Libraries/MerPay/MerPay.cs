// Stand-in for the _5dd.MerPay SDK of the BB (币币) gateway, which no registry serves: only the
// members that the site calls. Requests and notices are signed with an MD5 over the parameters
// sorted by name and the merchant key; the SDK's order cache holds what was put into it.
using System;
using System.Collections.Concurrent;
using System.Collections.Generic;
using System.Linq;
using System.Security.Cryptography;
using System.Text;

namespace _5dd.MerPay.Entity
{
    /// <summary>The fields of a payment request, p1_md to p12_ver.</summary>
    public class MerPayParameter
    {
        public string p1_md { get; set; }
        public string p2_xn { get; set; }
        public string p3_bn { get; set; }
        public int p4_pd { get; set; }
        public string p5_name { get; set; }
        public double p6_amount { get; set; }
        public int p7_cr { get; set; }
        public string p8_ex { get; set; }
        public string p9_url { get; set; }
        public int p10_reply { get; set; }
        public int p11_mode { get; set; }
        public int p12_ver { get; set; }
    }
}

namespace _5dd.MerPay.Service
{
    /// <summary>The SDK's entry point; the site only creates it.</summary>
    public class MerPayService
    {
    }

    /// <summary>Looks up withdrawal orders in the SDK's order cache.</summary>
    public class PayWithdrawalsOrderService
    {
        public static readonly PayWithdrawalsOrderService Instance = new PayWithdrawalsOrderService();

        private readonly ConcurrentDictionary<string, Cache.T_WithdrawalsOrder> orders = new ConcurrentDictionary<string, Cache.T_WithdrawalsOrder>(StringComparer.OrdinalIgnoreCase);

        /// <summary>The cached order with this id, or null.</summary>
        public Cache.T_WithdrawalsOrder GetWithdrawalsOrderInfo(string orderId)
        {
            Cache.T_WithdrawalsOrder order;
            return orderId != null && orders.TryGetValue(orderId, out order) ? order : null;
        }
    }
}

namespace _5dd.MerPay.Cache
{
    /// <summary>A withdrawal order as the SDK caches it.</summary>
    public class T_WithdrawalsOrder
    {
        public string OrderID { get; set; }
    }
}

namespace _5dd.MerPay.Util
{
    public static class EncryptionHelper
    {
        /// <summary>Signs a request: upper-case MD5 of "k1=v1&amp;k2=v2...&amp;key=KEY", names in ordinal order.</summary>
        public static string Sign(Dictionary<string, object> parameters, string key)
        {
            return Md5Encrypt(Join(parameters) + "&key=", key);
        }

        /// <summary>Signs a notice the same way, so that it can be compared with the notice's sign.</summary>
        public static string SignCallBack(Dictionary<string, object> parameters, string key)
        {
            return Sign(parameters, key);
        }

        /// <summary>Upper-case MD5 (UTF-8) of the text followed by the key.</summary>
        public static string Md5Encrypt(string text, string key)
        {
            using (MD5 md5 = MD5.Create())
            {
                StringBuilder hex = new StringBuilder();
                foreach (byte b in md5.ComputeHash(Encoding.UTF8.GetBytes(text + key)))
                    hex.Append(b.ToString("X2"));
                return hex.ToString();
            }
        }

        private static string Join(Dictionary<string, object> parameters)
        {
            return string.Join("&", parameters.OrderBy(p => p.Key, StringComparer.Ordinal)
                .Select(p => p.Key + "=" + Convert.ToString(p.Value, System.Globalization.CultureInfo.InvariantCulture)));
        }
    }
}
