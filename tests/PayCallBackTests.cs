/*
 * Drives the payment gateways' notification endpoints with notices signed the way each gateway
 * signs them, using keys from RechargeConfig, site settings or key files. CreditsOnce is the
 * shared check: it makes an order with NewOrder, sends a genuine notice twice and expects a single
 * credit of the order's gold. It then sends a forged notice for a second order and expects the
 * refusal and no change at all. Each test supplies a callback taking the order id and a forged
 * flag; forging appends x to the key or swaps in a fresh RSA key. State reads back the order
 * status, the paid amount and the player's score.
 */
using System;
using System.Collections.Generic;
using System.Data;
using System.Data.SqlClient;
using System.IO;
using System.Linq;
using System.Net;
using System.Net.Http;
using System.Security.Cryptography;
using System.Security.Cryptography.X509Certificates;
using System.Text;
using System.Threading.Tasks;
using Xunit;
using static Tests.Repo;

namespace Tests
{
    /// <summary>
    /// Job N1: the gateways' payment notifications. Each notice is signed as its gateway signs it, with the
    /// keys of the example RechargeConfig rows, Web.config settings and key files; a forged notice is the
    /// same notice signed with a key that is not the gateway's.
    /// </summary>
    public class PayCallBackTests
    {
        /// <summary>
        /// The column name is spliced into the SQL text, while the gateway name and Types are
        /// passed as parameters.
        /// </summary>
        private static string Config(string column, string name, int types) => Convert.ToString(Db.Scalar("CXGameUserDB",
            $"SELECT {column} FROM RechargeConfig WHERE Name = @n AND Types = @t", ("@n", name), ("@t", types)));

        /// <summary>The key of a gateway row, or a wrong one for a forged notice.</summary>
        private static string Key(string name, int types, bool forged) => Config("KeyValue", name, types) + (forged ? "x" : "");

        private static string Md5(string text) => Db.Md5(text);
        /// <summary>
        /// For gateways whose signature check compares lower-case hex. Md5 passes Db.Md5's output
        /// through unchanged.
        /// </summary>
        private static string Md5Lower(string text) => Db.Md5(text).ToLowerInvariant();

        /// <summary>The gateway's RSA key from a PEM file, or a key of nobody's for a forged notice.</summary>
        private static RSA PemKey(string path, bool forged) => forged ? RSA.Create(2048) : Pem(path);

        /// <summary>A new player's unpaid order of 50.00 through NET_PW_AddOnLineOrder, worth Gold.</summary>
        private static (string OrderId, int UserId, long Gold) NewOrder()
        {
            // A new player is used so that State can expect a score of exactly the order's gold,
            // or 0 when nothing is credited.
            var (userId, account) = Db.NewPlayer();
            // "T" plus 15 upper-case hex characters gives a 16-character order id.
            string orderId = "T" + Guid.NewGuid().ToString("N").Substring(0, 15).ToUpperInvariant();
            // Gold is a multiple of 10000, from 10000 to 9990000.
            long gold = Random.Shared.Next(1, 1000) * 10000L;
            using var connection = Db.Open("CXTreasureDB");
            using var command = new SqlCommand("NET_PW_AddOnLineOrder", connection) { CommandType = CommandType.StoredProcedure };
            // Only the return value is checked, and 0 means the order was created.
            // @strErrorDescribe is declared as an output but never read.
            command.Parameters.Add("@return", SqlDbType.Int).Direction = ParameterDirection.ReturnValue;
            command.Parameters.Add("@strErrorDescribe", SqlDbType.NVarChar, 127).Direction = ParameterDirection.Output;
            command.Parameters.AddWithValue("@strOrderID", orderId);
            command.Parameters.AddWithValue("@dwOperUserID", userId);
            command.Parameters.AddWithValue("@dwShareID", 1);
            command.Parameters.AddWithValue("@strAccounts", account);
            command.Parameters.AddWithValue("@dwCardTypeID", 0);
            command.Parameters.AddWithValue("@orderScore", gold);
            command.Parameters.AddWithValue("@dwCardTotal", 1);
            // The 50.00 here is the amount the notices report and the PayAmount that State expects
            // after a credit.
            command.Parameters.AddWithValue("@dcOrderAmount", 50m);
            command.Parameters.AddWithValue("@strIPAddress", "127.0.0.1");
            command.ExecuteNonQuery();
            Assert.Equal(0, command.Parameters["@return"].Value);
            return (orderId, userId, gold);
        }

        /// <summary>The order's status, the amount paid and the player's gold.</summary>
        private static (int Status, decimal Paid, long Score) State((string OrderId, int UserId, long Gold) order) => (
            Convert.ToInt32(Db.Scalar("CXTreasureDB", "SELECT OrderStatus FROM ONLINEORDER WHERE OrderID = @o", ("@o", order.OrderId))),
            Convert.ToDecimal(Db.Scalar("CXTreasureDB", "SELECT PayAmount FROM ONLINEORDER WHERE OrderID = @o", ("@o", order.OrderId))),
            Convert.ToInt64(Db.Scalar("CXGameUserDB", "SELECT Score FROM AccountsInfo WHERE UserID = @u", ("@u", order.UserId))));

        /// <summary>
        /// A paid notice of 50.00 for a new order, sent twice, gets the answer and credits the order's gold once;
        /// a forged one for another order gets the refusal and credits nothing.
        /// </summary>
        private static async Task CreditsOnce(Func<string, bool, Task<string>> notify, string answer, string refusal)
        {
            var paid = NewOrder();
            Assert.Equal(answer, await notify(paid.OrderId, false));
            // The repeated notice must get the same answer but add no gold, so the score still
            // equals one order's gold.
            Assert.Equal(answer, await notify(paid.OrderId, false));
            Assert.Equal((1, 50m, paid.Gold), State(paid));

            var forged = NewOrder();
            Assert.Equal(refusal, await notify(forged.OrderId, true));
            // A refused notice must leave OrderStatus 0, PayAmount 0 and the new player's score 0.
            Assert.Equal((0, 0m, 0L), State(forged));
        }

        /// <summary>
        /// Values are URL-escaped, and only the body is returned.
        /// </summary>
        private static async Task<string> Get(string action, params (string Name, string Value)[] query) =>
            (await new Site().Get("/PayCallBack/" + action + "?" + string.Join("&", query.Select(q => q.Name + "=" + Uri.EscapeDataString(q.Value))))).Body;

        private static async Task<string> Post(string action, params (string Name, string Value)[] form) =>
            (await new Site().Post("/PayCallBack/" + action, form)).Body;

        /// <summary>YB's hmac: lower-case hex HMAC-MD5 of the values joined.</summary>
        private static string Hmac(string key, params (string Name, string Value)[] fields) =>
            Db.HmacMd5(key, fields.Select(f => f.Value).ToArray());

        private static (string, string)[] YbBank(string order, string bType, bool forged)
        {
            // Hmac joins the values in array order, so this order and the empty r7_Uid and r8_MP
            // values are part of what is signed.
            var fields = new[] { ("p1_MerId", Config("MerNo", "YB", 0)), ("r0_Cmd", "Buy"), ("r1_Code", "1"), ("r2_TrxId", "Y" + order), ("r3_Amt", "50.00"),
                ("r4_Cur", "RMB"), ("r5_Pid", "gold"), ("r6_Order", order), ("r7_Uid", ""), ("r8_MP", ""), ("r9_BType", bType), ("rp_PayDate", "20260101120000") };
            // hmac is appended after signing, so it is not part of the signed text.
            return fields.Append(("hmac", Hmac(Key("YB", 0, forged), fields))).ToArray();
        }

        [Fact]
        public async Task N1_YBBankCallBack()
        {
            // r9_BType 2 is the server-to-server notice that credits the order.
            await CreditsOnce((order, forged) => Get("YBBankCallBack", YbBank(order, "2", forged)), "SUCCESS", "交易签名无效!");

            // r9_BType 1 is the payer's browser coming back: a page, and no credit.
            var browser = NewOrder();
            Assert.StartsWith("支付成功!<br>商品ID:gold<br>商户订单号:" + browser.OrderId, await Get("YBBankCallBack", YbBank(browser.OrderId, "1", false)));
            Assert.Equal((0, 0m, 0L), State(browser));
        }

        [Fact]
        public Task N1_YBBankCallBackWap() => CreditsOnce((order, forged) =>
        {
            // YbNotice comes from Repo and returns the encrypted data and its encryptkey; the
            // forged flag is passed on to it.
            var (data, encryptkey) = YbNotice(new Dictionary<string, object> { ["amount"] = 5000, ["orderid"] = order, ["status"] = 1, ["yborderid"] = "Y" + order }, forged);
            return Post("YBBankCallBackWap", ("data", data), ("encryptkey", encryptkey));
        }, "SUCCESS", "验签未通过！");

        [Fact]
        public Task N1_YBCardCallBack() => CreditsOnce((order, forged) =>
        {
            // Card notices are signed with the key of the YB row with Types 1, while bank notices
            // use Types 0.
            var fields = new[] { ("r0_Cmd", "ChargeCardDirect"), ("r1_Code", "1"), ("p1_MerId", Config("MerNo", "YB", 1)), ("p2_Order", order), ("p3_Amt", "50.00"),
                ("p4_FrpId", "SZX"), ("p5_CardNo", "1234567890"), ("p6_confirmAmount", "50.00"), ("p7_realAmount", "50.00"), ("p8_cardStatus", "0"),
                ("p9_MP", ""), ("pb_BalanceAmt", ""), ("pc_BalanceAct", "") };
            return Get("YBCardCallBack", fields.Append(("hmac", Hmac(Key("YB", 1, forged), fields))).ToArray());
        }, "SUCCESS", "交易签名无效!");

        [Fact]
        public Task N1_HCBankCallBack() => CreditsOnce((order, forged) => Post("HCBankCallBack", ("BillNo", order), ("Amount", "50.00"), ("Succeed", "88"),
            ("Result", "ok"), ("SignMD5info", Md5(order + "&50.00&88&" + Key("HC", 0, forged)))), "ok", "fail");

        [Fact]
        public Task N1_QianYiFuBankCallBack() => CreditsOnce((order, forged) => Post("QianYiFuBankCallBack", ("money", "50.00"), ("orderid", order),
            ("returncode", "1"), ("sign", Md5($"returncode=1&userid={Setting("QianYiFu_UserID")}&orderid={order}&money=50.00&keyvalue={Setting("QianYiFu_Key")}" + (forged ? "x" : "")))),
            "success", "fail");

        /// <summary>A normal QW notice has no ext and errtype (paycallback.md C5); the answer is "ok" whatever the signature.</summary>
        [Fact]
        public async Task N1_QWCardCallBack()
        {
            string last = null;
            await CreditsOnce((order, forged) =>
            {
                // The last call CreditsOnce makes is the forged one, so last ends up holding the
                // forged order's id.
                last = order;
                var fields = new[] { ("returncode", "1"), ("userid", Config("MerNo", "QW", 0)), ("orderid", order), ("typeid", "1"), ("productid", "50"),
                    ("cardno", "C123"), ("cardpwd", "P456"), ("money", "50"), ("realmoney", "50"), ("cardstatus", "1") };
                // The whole text, key included, is lower-cased before hashing.
                string text = string.Join("&", fields.Select(f => f.Item1 + "=" + f.Item2)) + "&keyvalue=" + Key("QW", 0, forged);
                return Get("QWCardCallBack", fields.Append(("sign", Md5Lower(text.ToLowerInvariant()))).ToArray());
            }, "ok", "ok");
            // the notice, card number included, is kept where the site does not serve it
            foreach (string folder in new[] { "/", "/App_Data/" })
                Assert.Equal(HttpStatusCode.NotFound, (await new Site().Get(folder + last.ToLower() + "QW_Retrun.txt")).Status);
        }

        /// <summary>retencodetype 16: RSA-MD5 with the gateway's key (checked by the COM library); 17: MD5 with the row's key.</summary>
        [Theory]
        [InlineData("16")]
        [InlineData("17")]
        public Task N1_HXBankCallBack(string retencodetype) => CreditsOnce((order, forged) =>
        {
            // Names and values are concatenated with no separators, in this fixed order.
            string text = $"billno{order}currencytypeRMBamount50.00date20260101succYipsbillnoI{order}retencodetype{retencodetype}";
            using RSA ips = PemKey("tests/Keys/ips_private.pem", forged);
            // Type 16 sends a Base64 PKCS#1 RSA signature over MD5, while type 17 sends lower-case
            // MD5 of the text with the key appended.
            string signature = retencodetype == "16"
                ? Convert.ToBase64String(ips.SignData(Encoding.UTF8.GetBytes(text), HashAlgorithmName.MD5, RSASignaturePadding.Pkcs1))
                : Md5Lower(text + Key("HX", 0, forged));
            return Post("HXBankCallBack", ("billno", order), ("amount", "50.00"), ("Currency_type", "RMB"), ("date", "20260101"), ("succ", "Y"),
                ("msg", "ok"), ("attach", ""), ("ipsbillno", "I" + order), ("retencodetype", retencodetype), ("signature", signature), ("bankbillno", "B1"));
        }, "ok", "交易签名无效!");

        /// <summary>MB signs the posted text before signMsg with its key; notifyType follows signMsg.</summary>
        [Fact]
        public Task N1_MbBankCallBack() => CreditsOnce((order, forged) =>
        {
            // Only these three fields are signed, in this order, with the key appended directly.
            string data = $"orderNo={order}&orderStatus=1&tradeAmt=50.00";
            return Post("MbBankCallBack", ("orderNo", order), ("orderStatus", "1"), ("tradeAmt", "50.00"),
                ("signMsg", Md5(data + Setting("Mobo360_Key") + (forged ? "x" : ""))), ("notifyType", "1"));
        }, "SUCCESS", "交易签名无效!");

        /// <summary>BF's FactMoney is in fen; bank notices use the web row's key, card notices the card row's.</summary>
        [Theory]
        [InlineData("BaoFuBankCallBack", 0)]
        [InlineData("BaoFuCardCallBack", 1)]
        public Task N1_BaoFu(string action, int types) => CreditsOnce((order, forged) =>
        {
            var fields = new[] { ("MemberID", Config("MerNo", "BF", types)), ("TerminalID", Config("TerminalID", "BF", types)), ("TransID", order),
                ("Result", "1"), ("ResultDesc", "01"), ("FactMoney", "5000"), ("AdditionalInfo", ""), ("SuccTime", "20260101120000") };
            // Fields are joined with "~|~", and the key is appended as Md5Sign=key.
            string text = string.Join("~|~", fields.Select(f => f.Item1 + "=" + f.Item2)) + "~|~Md5Sign=" + Key("BF", types, forged);
            return Post(action, fields.Append(("Md5Sign", Md5Lower(text))).ToArray());
        }, "OK", "Md5CheckFail");

        /// <summary>Both GFB notices use the web row; the answer sends the payer to the site's return page.</summary>
        [Theory]
        [InlineData("GuoFuBaoBankCallBack", "http://127.0.0.1:8080/UserCenter/GuoFuBaoPayResult")]
        [InlineData("GuoFuBaoBankWapCallBack", "http://127.0.0.1:8080/Wap/PayResult")]
        public Task N1_GuoFuBao(string action, string returnUrl) => CreditsOnce((order, forged) =>
        {
            // This is the list of fields that are signed; gopayServerTime is signed with an empty
            // value but is not posted.
            var signed = new[] { ("version", "2.1"), ("tranCode", "8888"), ("merchantID", Config("MerNo", "GFB", 0)), ("merOrderNum", order),
                ("tranAmt", "50.00"), ("feeAmt", "0"), ("tranDateTime", "20260101120000"), ("frontMerUrl", ""), ("backgroundMerUrl", ""),
                ("orderId", "G" + order), ("gopayOutOrderId", "O" + order), ("tranIP", "127.0.0.1"), ("respCode", "0000") };
            // Each field is written as name=[value]. The key goes last as VerficationCode, and
            // signValue is sent alongside the fields.
            string text = string.Concat(signed.Select(f => f.Item1 + "=[" + f.Item2 + "]")) + "gopayServerTime=[]VerficationCode=[" + Key("GFB", 0, forged) + "]";
            return Post(action, signed.Append(("signValue", Md5Lower(text))).ToArray());
        }, "RespCode=0000|JumpURL=" + returnUrl + "?r=1", "RespCode=9999|JumpURL=");

        [Fact]
        public Task N1_SQBankCallBack() => CreditsOnce((order, forged) => Post("SQBankCallBack", ("BillNo", order), ("Amount", "50.00"), ("Succeed", "88"),
            ("MD5info", Md5($"Amount=50.00&BillNo={order}&MerNo={Config("MerNo", "SQ", 0)}&Succeed=88&" + Md5(Key("SQ", 0, forged))))), "ok", "fail");

        [Theory]
        [InlineData("ZhiFuBankCallBack", 0)]
        [InlineData("ZhiFuWapCallBack", 2)]
        public Task N1_ZhiFu(string action, int types) => CreditsOnce((order, forged) =>
        {
            var fields = new[] { ("bank_seq_no", "S1"), ("interface_version", "V3.0"), ("merchant_code", Config("MerNo", "ZF", types)), ("notify_id", "N" + order),
                ("notify_type", "offline_notify"), ("order_amount", "50.00"), ("order_no", order), ("order_time", "2026-01-01 12:00:00"),
                ("trade_no", "Z" + order), ("trade_status", "SUCCESS"), ("trade_time", "2026-01-01 12:01:00") };
            // Each name=value is followed by "&", then key= is added. sign_type is appended after
            // signing and is not signed.
            string text = string.Concat(fields.Select(f => f.Item1 + "=" + f.Item2 + "&")) + "key=" + Key("ZF", types, forged);
            return Post(action, fields.Append(("sign_type", "MD5")).Append(("sign", Md5Lower(text))).ToArray());
        }, "SUCCESS", "FAILED");

        private static (string, string)[] BiBi(string order, string reply, int types, bool forged)
        {
            var fields = new[] { ("p1_md", Config("MerNo", "BB", types)), ("p2_sn", "B" + order), ("p3_xn", order), ("p4_amt", "50.00"), ("p5_ex", ""),
                ("p6_pd", ""), ("p7_st", "success"), ("p8_reply", reply) };
            // p8_reply is among the signed fields, so the browser notice below is signed just like
            // the server one.
            return fields.Append(("sign", Md5(string.Join("&", fields.Select(f => f.Item1 + "=" + f.Item2)) + "&key=" + Key("BB", types, forged)))).ToArray();
        }

        /// <summary>p8_reply other than 1 is the payer's browser: it goes to the result page with what the page reads (C3), no credit.</summary>
        [Theory]
        [InlineData("BiBiFuBankCallBack", 0)]
        [InlineData("BiBiFuWapCallBack", 2)]
        public async Task N1_BiBiFu(string action, int types)
        {
            await CreditsOnce((order, forged) => Post(action, BiBi(order, "1", types, forged)), "success", "签名失败");

            var browser = NewOrder();
            // Site.Post yields the status, body and Location. A reply of 0 must redirect rather
            // than answer with text.
            var (status, _, location) = await new Site().Post("/PayCallBack/" + action, BiBi(browser.OrderId, "0", types, false));
            Assert.Equal(HttpStatusCode.Redirect, status);
            // The result page gets s=1, the order id and the amount taken from the notice.
            Assert.Equal($"/UserCenter/BiBiZhiFuPayResult?s=1&orderId={browser.OrderId}&amount=50.00", location);
            Assert.Equal((0, 0m, 0L), State(browser));
        }

        /// <summary>
        /// JB encrypts its values for the merchant (AES-256-CBC, key and IV RSA-encrypted with the merchant's
        /// certificate) and signs them (RSA-SHA1); the site opens them with the keys of JB_KeyFolder (C4).
        /// </summary>
        [Theory]
        [InlineData("JBBankCallBack")]
        [InlineData("Fun_JBCallBack")]
        public Task N1_JuBao(string action) => CreditsOnce((order, forged) =>
        {
            byte[] text = Encoding.UTF8.GetBytes($"payid={order}&amount=50.00&state=2&payMethod=WANGYIN");
            using RSA merchant = X509CertificateLoader.LoadCertificateFromFile(Path.Combine(Root, "tests/Keys/JubaoPay/merchant.cer")).GetRSAPublicKey();
            using Aes aes = Aes.Create();
            // A 256-bit AES key; the IV is the one Aes.Create generated.
            aes.KeySize = 256;
            // The key followed by the IV is RSA-encrypted with the merchant certificate's public
            // key and forms the head of the message.
            byte[] head = merchant.Encrypt(aes.Key.Concat(aes.IV).ToArray(), RSAEncryptionPadding.Pkcs1);
            // The message is Base64 of the head followed by the AES-CBC ciphertext, which
            // EncryptCbc pads with PKCS7 by default.
            string message = Convert.ToBase64String(head.Concat(aes.EncryptCbc(text, aes.IV)).ToArray());
            using RSA gateway = forged ? RSA.Create(2048)
                : X509CertificateLoader.LoadPkcs12FromFile(Path.Combine(Root, "tests/Keys/JubaoPay/jubaopay.pfx"), "").GetRSAPrivateKey();
            // The plaintext, not the message, is signed with SHA-1. A forged notice is signed with
            // a fresh 2048-bit key.
            string signature = Convert.ToBase64String(gateway.SignData(text, HashAlgorithmName.SHA1, RSASignaturePadding.Pkcs1));
            return Post(action, ("message", message), ("signature", signature));
        }, "success", "接收到的消息不是来自聚宝支付的");

        /// <summary>Alipay's notice counts only when its sign is right and the gateway says it sent that notify_id.</summary>
        [Fact]
        public async Task N1_ZFBWapWebBankCallBack()
        {
            async Task<string> Notify(string order, bool forged, bool sent)
            {
                string notifyId = Guid.NewGuid().ToString("N");
                // Registers the notify_id with the service at the Alipay_VerifyURL host, so that
                // the site's check of the id succeeds.
                if (sent)
                    using (var client = new HttpClient())
                        await client.GetStringAsync(new Uri(new Uri(Setting("Alipay_VerifyURL")), "/test/paid?notify_id=" + notifyId));
                // Ordinal sorting makes the fields join in key order, which is the order the sign
                // is computed over.
                var fields = new SortedDictionary<string, string>(StringComparer.Ordinal)
                    { ["notify_id"] = notifyId, ["out_trade_no"] = order, ["total_fee"] = "50.00", ["trade_no"] = "A" + order, ["trade_status"] = "TRADE_SUCCESS" };
                string sign = Md5Lower(string.Join("&", fields.Select(f => f.Key + "=" + f.Value)) + Setting("Alipay_Key") + (forged ? "x" : ""));
                // sign_type and sign are appended after signing and are not part of the signed
                // text.
                return await Post("ZFBWapWebBankCallBack", fields.Select(f => (f.Key, f.Value)).Append(("sign_type", "MD5")).Append(("sign", sign)).ToArray());
            }
            await CreditsOnce((order, forged) => Notify(order, forged, true), "success", "fail!");

            var unsent = NewOrder();
            // The sign here is correct, yet an unregistered notify_id must still be refused
            // without a credit.
            Assert.Equal("fail!", await Notify(unsent.OrderId, false, false));
            Assert.Equal((0, 0m, 0L), State(unsent));
        }

        [Fact]
        public Task N1_TongHuiKaCallBack() => CreditsOnce((order, forged) =>
        {
            var fields = new[] { ("merchant_code", Setting("TongHuiKa_MerNo")), ("notify_type", "back_notify"), ("order_amount", "50.00"), ("order_no", order),
                ("order_time", "2026-01-01 12:00:00"), ("trade_no", "H" + order), ("trade_status", "success"), ("trade_time", "2026-01-01 12:01:00") };
            // The merchant code and key come from site settings, and the text ends with key=.
            string text = string.Concat(fields.Select(f => f.Item1 + "=" + f.Item2 + "&")) + "key=" + Setting("TongHuiKa_Key") + (forged ? "x" : "");
            return Post("TongHuiKaCallBack", fields.Append(("sign", Md5(text))).ToArray());
        }, "success", "签名验证失败!");

        [Fact]
        public Task N1_JunFuTongBankCallBack() => CreditsOnce((order, forged) =>
        {
            var fields = new[] { ("p1_usercode", Setting("JunFuTong_MerNo")), ("p2_order", order), ("p3_money", "50.00"), ("p4_status", "1"),
                ("p5_jtpayorder", "J" + order), ("p6_paymethod", "1"), ("p7_paychannelnum", "ICBC"), ("p8_charset", "UTF-8"), ("p9_signtype", "1") };
            // Only the values are signed, each followed by "&", then the key. p11_remark is added
            // after signing and is not signed.
            string sign = Md5(string.Concat(fields.Select(f => f.Item2 + "&")) + Setting("JunFuTong_Key") + (forged ? "x" : ""));
            return Post("JunFuTongBankCallBack", fields.Append(("p10_sign", sign)).Append(("p11_remark", "")).ToArray());
        }, "SUCCESS", "签名验证失败!");
    }
}
