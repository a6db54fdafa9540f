using System;
using System.Collections.Generic;
using System.Security.Cryptography;
using System.Text;
using System.Web;
using JaldeTra.Controllers;

namespace JaldeTra.Models.PayForm
{
    /// <summary>
    /// A YB online-bank payment; p0_Cmd is the command ("Buy"). hmac signs it: HMAC-MD5, with the
    /// key of the YB bank row of RechargeConfig (Types 0), of p0_Cmd to pr_NeedResponse in order.
    /// </summary>
    public class Yeepay_BankForm
    {
        private readonly string key;

        public Yeepay_BankForm(string cmd)
        {
            p0_Cmd = cmd;
            key = BaseController.GetRechargeConfig("YB", 0).KeyValue;
        }

        public string p0_Cmd { get; private set; }
        public string p1_MerId { get; set; }
        public string p2_Order { get; set; }
        public string p3_Amt { get; set; }
        public string p4_Cur { get; set; }
        public string p5_Pid { get; set; }
        public string p6_Pcat { get; set; }
        public string p7_Pdesc { get; set; }
        public string p8_Url { get; set; }
        public string p9_SAF { get; set; }
        public string pa_MP { get; set; }
        public string pd_FrpId { get; set; }
        public string pr_NeedResponse { get; set; }

        public string hmac
        {
            get { return Buy.Hmac(key, p0_Cmd, p1_MerId, p2_Order, p3_Amt, p4_Cur, p5_Pid, p6_Pcat, p7_Pdesc, p8_Url, p9_SAF, pa_MP, pd_FrpId, pr_NeedResponse); }
        }

        /// <summary>The gateway's address, for the transfer page.</summary>
        public string postUrl { get; set; }
    }

    /// <summary>
    /// A YB prepaid-card payment (command ChargeCardDirect) for the merchant of the YB card row of
    /// RechargeConfig (Types 1); hmac is HMAC-MD5, with that row's key, of p0_Cmd to pz1_userRegTime in order.
    /// </summary>
    public class Yeepay_CardForm
    {
        private readonly string key;

        public Yeepay_CardForm()
        {
            Model.CXGameUserDB.RechargeConfig config = BaseController.GetRechargeConfig("YB", 1);
            p1_MerId = config.MerNo;
            key = config.KeyValue;
        }

        public string p0_Cmd { get { return "ChargeCardDirect"; } }
        public string p1_MerId { get; private set; }
        public string p2_Order { get; set; }
        public string p3_Amt { get; set; }
        public string p4_verifyAmt { get; set; }
        public string p5_Pid { get; set; }
        public string p6_Pcat { get; set; }
        public string p7_Pdesc { get; set; }
        public string p8_Url { get; set; }
        public string pa_MP { get; set; }
        public string pa7_cardAmt { get; set; }
        public string pa8_cardNo { get; set; }
        public string pa9_cardPwd { get; set; }
        public string pd_FrpId { get; set; }
        public string pr_NeedResponse { get { return "1"; } }
        public string pz_userId { get; set; }
        public string pz1_userRegTime { get; set; }

        public string hmac
        {
            get { return Buy.Hmac(key, p0_Cmd, p1_MerId, p2_Order, p3_Amt, p4_verifyAmt, p5_Pid, p6_Pcat, p7_Pdesc, p8_Url, pa_MP, pa7_cardAmt, pa8_cardNo, pa9_cardPwd, pd_FrpId, pr_NeedResponse, pz_userId, pz1_userRegTime); }
        }
    }

    /// <summary>What a prepaid card of a YB card channel (pd_FrpId) is worth: the amount less the channel's fee.</summary>
    public class GoldExtraction_YB
    {
        private static readonly Dictionary<string, decimal> rates = new Dictionary<string, decimal>(StringComparer.OrdinalIgnoreCase)
        {
            { "SZX", 0.96m },       // 神州行 (China Mobile)
            { "UNICOM", 0.95m },    // 联通
            { "TELECOM", 0.95m },   // 电信
            { "JUNNET", 0.85m },    // 骏网一卡通
            { "SNDACARD", 0.85m },  // 盛大卡
            { "QQCARD", 0.85m }     // Q币卡
        };

        private readonly decimal rate;

        /// <summary>A channel that the table lacks keeps the whole amount.</summary>
        public GoldExtraction_YB(string frpId)
        {
            if (frpId == null || !rates.TryGetValue(frpId, out rate))
                rate = 1m;
        }

        /// <summary>The card amount (yuan) after the channel's fee.</summary>
        public decimal GoldExtraction(decimal amount)
        {
            return amount * rate;
        }
    }

    /// <summary>A value of the current request's query string, "" when it has none.</summary>
    public static class FormatQueryString
    {
        public static string GetQueryString(string name)
        {
            return HttpContext.Current.Request.QueryString[name] ?? "";
        }
    }

    /// <summary>The notices of YB online-bank payments.</summary>
    public static class Buy
    {
        /// <summary>Writes a notice about an order to the site's log.</summary>
        public static void logstr(string orderId, string query, string message)
        {
            CoSysLog.WriteInfoLog("YB order " + orderId + ": " + query + " " + message);
        }

        /// <summary>
        /// Checks a notice: hmac must be the HMAC-MD5, with the key of the YB bank row, of the other
        /// values in the order given; otherwise ErrMsg says so.
        /// </summary>
        public static BuyCallbackResult VerifyCallback(string p1_MerId, string r0_Cmd, string r1_Code, string r2_TrxId, string r3_Amt, string r4_Cur, string r5_Pid, string r6_Order, string r7_Uid, string r8_MP, string r9_BType, string rp_PayDate, string hmac)
        {
            string key = BaseController.GetRechargeConfig("YB", 0).KeyValue;
            BuyCallbackResult result = new BuyCallbackResult
            {
                R1_Code = r1_Code,
                R2_TrxId = r2_TrxId,
                R3_Amt = r3_Amt,
                R5_Pid = r5_Pid,
                R6_Order = r6_Order,
                R9_BType = r9_BType,
                ErrMsg = ""
            };
            if (!string.Equals(Hmac(key, p1_MerId, r0_Cmd, r1_Code, r2_TrxId, r3_Amt, r4_Cur, r5_Pid, r6_Order, r7_Uid, r8_MP, r9_BType, rp_PayDate), hmac, StringComparison.OrdinalIgnoreCase))
                result.ErrMsg = "交易签名无效";
            return result;
        }

        /// <summary>Lower-case hex HMAC-MD5 (UTF-8) of the values joined without separators.</summary>
        internal static string Hmac(string key, params string[] values)
        {
            using (HMACMD5 hmac = new HMACMD5(Encoding.UTF8.GetBytes(key ?? "")))
            {
                StringBuilder hex = new StringBuilder();
                foreach (byte b in hmac.ComputeHash(Encoding.UTF8.GetBytes(string.Concat(values))))
                    hex.Append(b.ToString("x2"));
                return hex.ToString();
            }
        }
    }

    public class BuyCallbackResult
    {
        /// <summary>Empty when the notice's signature is right.</summary>
        public string ErrMsg { get; set; }
        /// <summary>"1" when paid.</summary>
        public string R1_Code { get; set; }
        public string R2_TrxId { get; set; }
        public string R3_Amt { get; set; }
        public string R5_Pid { get; set; }
        public string R6_Order { get; set; }
        /// <summary>"1" the browser's return, "2" the server's notice.</summary>
        public string R9_BType { get; set; }
    }

    /// <summary>The notices of YB prepaid-card payments.</summary>
    public static class SZX
    {
        /// <summary>
        /// Checks a notice: hmac must be the HMAC-MD5, with the key of the YB card row (Types 1), of
        /// the other values in the order given; otherwise ErrMsg says so.
        /// </summary>
        public static SZXCallbackResult VerifyCallback(string r0_Cmd, string r1_Code, string p1_MerId, string p2_Order, string p3_Amt, string p4_FrpId, string p5_CardNo, string p6_confirmAmount, string p7_realAmount, string p8_cardStatus, string p9_MP, string pb_BalanceAmt, string pc_BalanceAct, string hmac)
        {
            string key = BaseController.GetRechargeConfig("YB", 1).KeyValue;
            SZXCallbackResult result = new SZXCallbackResult
            {
                R1_Code = r1_Code,
                P2_Order = p2_Order,
                P3_Amt = p3_Amt,
                ErrMsg = ""
            };
            if (!string.Equals(Buy.Hmac(key, r0_Cmd, r1_Code, p1_MerId, p2_Order, p3_Amt, p4_FrpId, p5_CardNo, p6_confirmAmount, p7_realAmount, p8_cardStatus, p9_MP, pb_BalanceAmt, pc_BalanceAct), hmac, StringComparison.OrdinalIgnoreCase))
                result.ErrMsg = "交易签名无效";
            return result;
        }
    }

    public class SZXCallbackResult
    {
        /// <summary>Empty when the notice's signature is right.</summary>
        public string ErrMsg { get; set; }
        /// <summary>"1" when paid.</summary>
        public string R1_Code { get; set; }
        public string P2_Order { get; set; }
        public string P3_Amt { get; set; }
    }

    /// <summary>The JSON of a YB mobile payment's result; amount is in fen.</summary>
    public class YBCallBack
    {
        /// <summary>1 when paid.</summary>
        public int status { get; set; }
        public string orderid { get; set; }
        public decimal amount { get; set; }
    }
}
