/*
 * Drives the mobile site end to end and checks it against the CXTreasureDB and CXGameUserDB rows
 * and the settings it reads. Deposit tests post a Pay form for a new player and take the order id
 * from the redirect or page. They then rebuild what the gateway would receive by decrypting,
 * sorting and hashing the parameters, and check both the signature and the ONLINEORDER row.
 * Return-page tests work the other way round: they build a signed gateway result with the test
 * keys and read the page it yields. Activity and user-centre tests log a Site in by user id and
 * password hash, seed task, award or bank rows directly, and match the HTML. The A13 test briefly
 * changes the shared TradeSet opening hours and resets them in a finally block.
 */
using System;
using System.Collections.Generic;
using System.Collections.Specialized;
using System.IO;
using System.Linq;
using System.Net;
using System.Net.Http;
using System.Security.Cryptography;
using System.Security.Cryptography.X509Certificates;
using System.Text;
using System.Text.Json;
using System.Text.RegularExpressions;
using System.Threading.Tasks;
using System.Web;
using Xunit;
using static Tests.Repo;

namespace Tests
{
    /// <summary>Jobs W1-W3 of the mobile site, and its parts of A7, A8, A9 and A13.</summary>
    public class WapTests
    {
        // ---- helpers ----

        private static NameValueCollection Query(string location) =>
            HttpUtility.ParseQueryString(new Uri(new Uri(Site.Url), location).Query);

        /// <summary>The order row: amount and the user it recharges.</summary>
        private static (decimal Amount, int UserId) Order(string orderId) =>
            (Convert.ToDecimal(Db.Scalar("CXTreasureDB", "SELECT OrderAmount FROM ONLINEORDER WHERE OrderID = @o", ("@o", orderId))),
             Convert.ToInt32(Db.Scalar("CXTreasureDB", "SELECT UserID FROM ONLINEORDER WHERE OrderID = @o", ("@o", orderId))));

        /// <summary>
        /// ZhiFu, QianYiFu and Alipay signatures are compared with this lowercase form, while BiBi,
        /// JunFuTong and the password columns are compared with Db.Md5 unchanged, so the two
        /// helpers can't be swapped.
        /// </summary>
        private static string LowerMd5(string text) => Db.Md5(text).ToLowerInvariant();

        /// <summary>The non-empty values but sign and sign_type as "k=v" in name order (what ZhiFu and Alipay sign).</summary>
        private static string SortedPairs(IEnumerable<KeyValuePair<string, string>> values, string separator) =>
            string.Join(separator, values.Where(v => !string.IsNullOrEmpty(v.Value) && v.Key != "sign" && v.Key != "sign_type")
                .OrderBy(v => v.Key, StringComparer.Ordinal).Select(v => v.Key + "=" + v.Value));

        /// <summary>
        /// A name that appears twice in the query yields one entry whose value is the
        /// NameValueCollection's comma-joined values.
        /// </summary>
        private static Dictionary<string, string> Pairs(NameValueCollection q) => q.AllKeys.ToDictionary(k => k, k => q[k]);

        /// <summary>
        /// Joins only the values, with no names or separators, in ordinal name order and without
        /// sign. Strings are unquoted, null becomes empty and numbers keep their raw JSON text, so
        /// {"amount":5000,"orderid":"YB1","sign":"s"} gives "5000YB1". The YB merchant signature is
        /// verified over this text.
        /// </summary>
        private static string Ordered(JsonElement json) =>
            string.Concat(json.EnumerateObject().Where(p => p.Name != "sign").OrderBy(p => p.Name, StringComparer.Ordinal)
                .Select(p => p.Value.ValueKind switch { JsonValueKind.String => p.Value.GetString(), JsonValueKind.Null => "", _ => p.Value.GetRawText() }));

        /// <summary>
        /// Loaded from a PFX with an empty password. It opens the key block of messages the site
        /// sends to JB and signs the return messages the tests build.
        /// </summary>
        private static RSA JbGatewayKey() =>
            X509CertificateLoader.LoadPkcs12FromFile(Path.Combine(Root, "tests/Keys/JubaoPay/jubaopay.pfx"), "").GetRSAPrivateKey();

        /// <summary>
        /// The public half of the site's JB key. It verifies what the site signs and encrypts the
        /// AES key for return messages, which the site must open with its private key.
        /// </summary>
        private static RSA JbMerchantCert() =>
            X509CertificateLoader.LoadCertificateFromFile(Path.Combine(Root, "tests/Keys/JubaoPay/merchant.cer")).GetRSAPublicKey();

        /// <summary>Posts a deposit form of the Pay page for a new player; gives the player and the answer.</summary>
        private static async Task<(int UserId, string Account, HttpStatusCode Status, string Body, string Location)> Deposit(
            string action, string prefix, string amount, params (string, string)[] more)
        {
            // Each call makes a new player, so a lookup of an order by account can only find
            // orders that this call produced.
            var (userId, account) = Db.NewPlayer();
            // The forms name their fields differently; the prefix "jft_", for example, turns
            // puserid into jft_puserid.
            var form = new List<(string, string)> { (prefix + "puserid", userId.ToString()), (prefix + "accounts_input", account), (prefix + "amount_input", amount) };
            form.AddRange(more);
            // Post gives the status, body and Location without following the redirect, which is
            // where most gateways' parameters are read from.
            var (status, body, location) = await new Site().Post(action, form.ToArray());
            return (userId, account, status, body, location);
        }

        // ---- W1: deposit ----

        [Fact]
        public async Task W1_DepositPageCarriesThePlayerAndAsksForOneWithout()
        {
            // The query puts the player into the page's hidden fields.
            var site = new Site();
            string page = await site.Page("/Wap/BankPay?userid=71&account=wapacc");
            Assert.Contains("name=\"puserid\" value=\"71\"", page);
            // The account fills the JunFuTong form's field as well, which carries the jft_ prefix.
            Assert.Contains("name=\"jft_accounts_input\" value=\"wapacc\"", page);
            // The minimum shown is the BanktransferMin setting, word for word.
            Assert.Contains($"<span id=\"minmoney\">{Setting("BanktransferMin")}</span>", page);
            // Without a userid the page shows its read error in place of the form.
            Assert.Contains("用户信息读取错误，请重试!", await site.Page("/Wap/BankPay?account=wapacc"));
        }

        /// <summary>
        /// Every deposit form must send a bad amount back to /Wap/BankPay with its own message, and
        /// must not create an order.
        /// </summary>
        [Fact]
        public async Task W1_AmountMistakesGetEachFormsOwnMessage()
        {
            // The amount just under the minimum is built from the setting, so a minimum of 10
            // gives "9".
            int min = int.Parse(Setting("BanktransferMin"));
            string below = (min - 1).ToString(), tooLow = "充值金额不能少于" + min;
            // action, field prefix, amount, the other field filled in (if any), message
            var cases = new (string, string, string, string, string)[]
            {
                ("BankPayForm", "", "", null, "充值金额不正确"), ("BankPayForm", "", below, null, tooLow),
                ("BankPayFormJB", "", "10.5", null, "充值金额不正确,请输入整数"), ("BankPayFormJB", "", below, null, tooLow),
                ("BankPayFormBiBiZhiFu", "", "10.5", null, "充值金额应为整数，例如100，不要包含小数点"), ("BankPayFormZhiFu", "", below, null, tooLow),
                ("PartialBanktransferQianyifu", "qyf_", "10.5", "bankid", "充值金额精确到元，例如：10"),
                ("PartialBanktransferQianyifu", "qyf_", "100000", "bankid", "充值金额不能超过99999"),
                ("PartialBanktransferQianyifu", "qyf_", "100", null, "请选择支付方式"),
                ("BankPayFormJunFuTong", "jft_", below, "jft_paymethod", tooLow), ("BankPayFormJunFuTong", "jft_", "100", null, "请选择支付方式"),
                ("BankPayFormZFBWAPWEB", "", "", null, "充值金额不正确"), ("BankPayFormZFBWAPWEB", "", below, null, tooLow),
            };
            // When a case names another field, it is set to "1" so that only the amount is wrong.
            // Leaving it out triggers the "choose a payment method" message.
            foreach (var (action, prefix, amount, other, error) in cases)
            {
                var (userId, account, _, _, location) = await Deposit("/Wap/" + action, prefix, amount, other == null ? new (string, string)[0] : new[] { (other, "1") });
                // Every refusal redirects to /Wap/BankPay and carries the error, userid and
                // account, so the form can be filled again.
                var q = Query(location);
                Assert.Equal(("/Wap/BankPay", error, userId.ToString(), account), (location.Split('?')[0], q["error"], q["userid"], q["account"]));
                // Because the account is new, any ONLINEORDER row for it would have to come from
                // this refused post.
                Assert.Null(Db.Scalar("CXTreasureDB", "SELECT OrderID FROM ONLINEORDER WHERE Accounts = @a", ("@a", account)));
            }
        }

        [Fact]
        public async Task W1_YB_OrderAndTheEncryptedSignedRequest()
        {
            // 50 is accepted, so the response redirects to the YB mobile pay page, with the
            // parameters in its query.
            var (userId, account, _, _, location) = await Deposit("/Wap/BankPayForm", "", "50");
            Assert.StartsWith(Setting("YB_PayMobilePrefix") + Setting("YB_WebpayURI") + "?", location);
            var q = Query(location);
            Assert.Equal(Setting("YB_MerchantAccount"), q["merchantaccount"]);

            using RSA gateway = Pem("tests/Keys/yeepay_gateway_private.pem");
            using Aes aes = Aes.Create();
            // encryptkey is the AES key encrypted with RSA PKCS#1, and only the gateway's private
            // key can open it.
            aes.Key = gateway.Decrypt(Convert.FromBase64String(q["encryptkey"]), RSAEncryptionPadding.Pkcs1);
            // data is AES-ECB with PKCS#7 padding over a JSON object; orderid, amount, the
            // callback URLs and sign are read from it.
            JsonElement json = JsonDocument.Parse(aes.DecryptEcb(Convert.FromBase64String(q["data"]), PaddingMode.PKCS7)).RootElement;
            string orderId = json.GetProperty("orderid").GetString();
            Assert.StartsWith("YB", orderId);
            // The order row keeps 50, while the request carries 5000, a hundred times as much.
            Assert.Equal((50m, userId), Order(orderId));
            Assert.Equal(5000, json.GetProperty("amount").GetInt32());
            // The callback URLs come from the YB gateway row: callbackurl is PayBackURL and
            // fcallbackurl is WapReturnURL.
            var row = Db.Gateway("YB", 2);
            Assert.Equal((row["PayBackURL"], row["WapReturnURL"]), (json.GetProperty("callbackurl").GetString(), json.GetProperty("fcallbackurl").GetString()));

            using RSA merchant = Pem("src/App_Data/Keys/yeepay_merchant_public.pem");
            // The sign is SHA-1 with PKCS#1 over Ordered(json), checked with the merchant public
            // key stored beside the site.
            Assert.True(merchant.VerifyData(Encoding.UTF8.GetBytes(Ordered(json)), Convert.FromBase64String(json.GetProperty("sign").GetString()),
                HashAlgorithmName.SHA1, RSASignaturePadding.Pkcs1));

            // Unlike the JB and BiBi forms, which reject 10.5, this form passes a fractional
            // amount on to the gateway.
            var (_, _, _, _, cents) = await Deposit("/Wap/BankPayForm", "", "50.5");   // an amount with cents, which the checks take
            Assert.StartsWith(Setting("YB_PayMobilePrefix") + Setting("YB_WebpayURI") + "?", cents);
        }

        /// <summary>The YB return page for a result as the gateway sends it (Repo.YbNotice).</summary>
        private static string YbReturn(Dictionary<string, object> values, bool signRight)
        {
            // The second argument is the negation of signRight, so a false signRight asks YbNotice
            // for a result whose sign does not match.
            var (data, encryptKey) = YbNotice(values, !signRight);
            // Both values are base64, whose '+', '/' and '=' would be mangled in a query unless
            // URL-encoded.
            return $"/Wap/ResultYB?data={HttpUtility.UrlEncode(data)}&encryptkey={HttpUtility.UrlEncode(encryptKey)}";
        }

        [Fact]
        public async Task W1_YB_ReturnPageShowsTheGatewaysSignedResult()
        {
            var site = new Site();
            // A fresh id with no order row is enough, because the return page only shows what the
            // signed result says.
            string orderId = "YB" + Guid.NewGuid().ToString("N").Substring(0, 12);
            // The amount is in cents: 8800 must be shown as 88.
            var values = new Dictionary<string, object> { ["merchantaccount"] = Setting("YB_MerchantAccount"), ["orderid"] = orderId, ["amount"] = 8800, ["status"] = 1, ["yborderid"] = "411" };
            string page = await site.Page(YbReturn(values, true));
            Assert.Contains("支付成功", page);
            Assert.Contains($"<span id=\"orderid\">{orderId}</span>", page);
            Assert.Contains("<span id=\"amount\">88</span>", page);

            // With a bad sign, the whole page is just the failure text.
            Assert.Equal("支付失败！", await site.Page(YbReturn(values, false)));
            // With encryptkey missing, the page refuses before any decryption.
            Assert.Equal("参数不正确！", await site.Page("/Wap/ResultYB?data=x"));
        }

        [Fact]
        public async Task W1_JB_OrderAndTheEncryptedSignedMessage()
        {
            var (userId, account, _, _, location) = await Deposit("/Wap/BankPayFormJB", "", "100");
            // The redirect goes to a transfer page on JB_TransferURL, which receives the real
            // gateway address in postUrl and the method WANGYIN in payMethod.
            Assert.StartsWith(Setting("JB_TransferURL") + "/PayJuBaoYunTransferBank.aspx?", location);
            var q = Query(location);
            Assert.Equal((Setting("JB_AuthorizationURL"), "WANGYIN"), (q["postUrl"], q["payMethod"]));

            // message is one RSA block followed by AES-CBC ciphertext, all in base64.
            byte[] data = Convert.FromBase64String(q["message"]);
            using RSA gateway = JbGatewayKey();
            // The RSA block is as long as the key in bytes, so a 2048-bit key gives a 256-byte
            // head.
            int head = gateway.KeySize / 8;
            // The opened block holds 48 bytes: a 32-byte AES-256 key, then the 16-byte IV.
            byte[] keyAndIV = gateway.Decrypt(data[..head], RSAEncryptionPadding.Pkcs1);
            using Aes aes = Aes.Create();
            aes.Key = keyAndIV[..32];
            byte[] plain = aes.DecryptCbc(data[head..], keyAndIV[32..48]);
            using RSA merchant = JbMerchantCert();
            // The signature covers the plaintext, not the ciphertext, and is SHA-1 with PKCS#1
            // under the merchant certificate.
            Assert.True(merchant.VerifyData(plain, Convert.FromBase64String(q["signature"]), HashAlgorithmName.SHA1, RSASignaturePadding.Pkcs1));

            // The plaintext is query-string text, so its fields are read the same way as a URL's.
            var values = HttpUtility.ParseQueryString(Encoding.UTF8.GetString(plain));
            Assert.StartsWith("JB", values["payid"]);
            // The amount text is "100" with no decimals; payerName carries the account, and the
            // callback path is fixed under JB_Payback_Url.
            Assert.Equal((100m, userId), Order(values["payid"]));
            Assert.Equal((Setting("JB_MerNo"), "100", account), (values["partnerid"], values["amount"], values["payerName"]));
            Assert.Equal(Setting("JB_Payback_Url") + "/PayCallBack/JBBankCallBack", values["callBackURL"]);
        }

        [Fact]
        public async Task W1_JB_ReturnPageOpensTheGatewaysMessage()
        {
            string orderId = "JB" + Guid.NewGuid().ToString("N").Substring(0, 12);
            byte[] plain = Encoding.UTF8.GetBytes($"payid={orderId}&amount=120&state=2");
            using Aes aes = Aes.Create();
            // A 256-bit key makes Key and IV 48 bytes together, which matches the 32/16 split the
            // site uses.
            aes.KeySize = 256;
            using RSA merchant = JbMerchantCert();
            // The key block is encrypted for the merchant key, so only the site can open it.
            byte[] head = merchant.Encrypt(aes.Key.Concat(aes.IV).ToArray(), RSAEncryptionPadding.Pkcs1);
            string message = Convert.ToBase64String(head.Concat(aes.EncryptCbc(plain, aes.IV)).ToArray());
            using RSA gateway = JbGatewayKey();
            string signature = Convert.ToBase64String(gateway.SignData(plain, HashAlgorithmName.SHA1, RSASignaturePadding.Pkcs1));

            var site = new Site();
            // The page must open the message, check the signature against the plaintext and show
            // payid and amount unchanged.
            var (_, page, _) = await site.Post("/Wap/JBPayResult", ("message", message), ("signature", signature));
            Assert.Contains("订单提交成功", page);
            Assert.Contains($"<span id=\"orderid\">{orderId}</span>", page);
            Assert.Contains("<span id=\"amount\">120</span>", page);

            // This is a valid gateway signature, but over other text, so the only thing that fails
            // is the match between signature and message.
            string forged = Convert.ToBase64String(gateway.SignData(Encoding.UTF8.GetBytes("payid=x"), HashAlgorithmName.SHA1, RSASignaturePadding.Pkcs1));
            (_, page, _) = await site.Post("/Wap/JBPayResult", ("message", message), ("signature", forged));
            Assert.Contains("验证失败", page);
        }

        [Fact]
        public async Task W1_BiBi_OrderAndTheSignedTransfer()
        {
            var (userId, _, _, _, location) = await Deposit("/Wap/BankPayFormBiBiZhiFu", "", "30");
            var row = Db.Gateway("BB", 2);
            // The BiBi gateway row supplies the transfer host, merchant number, callback, gateway
            // address and key.
            Assert.StartsWith(row["TransferURL"] + "/PayTransferBank.aspx?", location);
            var q = Query(location);
            // p2_xn is the order id.
            Assert.Equal((30m, userId), Order(q["p2_xn"]));
            // The amount is written with two decimals, so 30 becomes "30.00".
            Assert.Equal((row["MerNo"], "30.00", row["PayBackURL"], row["AuthorizationURL"]), (q["p3_bn"], q["p6_amount"], q["p9_url"], q["postUrl"]));
            // The signed text is every parameter whose name starts with "p" except postUrl, in
            // ordinal order. Empty values are kept, unlike in SortedPairs. sign itself is left out
            // because it doesn't start with "p".
            string signed = string.Join("&", Pairs(q).Where(p => p.Key.StartsWith("p")).Where(p => p.Key != "postUrl")
                .OrderBy(p => p.Key, StringComparer.Ordinal).Select(p => p.Key + "=" + p.Value));
            // "&key=" plus KeyValue is appended before hashing, and the hash is compared in
            // Db.Md5's own case.
            Assert.Equal(Db.Md5(signed + "&key=" + row["KeyValue"]), q["sign"]);
        }

        [Fact]
        public async Task W1_ZhiFu_OrderAndTheSignedTransfer()
        {
            var (userId, _, _, _, location) = await Deposit("/Wap/BankPayFormZhiFu", "", "40");
            var row = Db.Gateway("ZF", 2);
            Assert.StartsWith(row["TransferURL"] + "/PayTransferBank.aspx?", location);
            var q = Query(location);
            // ZhiFu order ids start with "ZFM", and the amount is again written with two decimals.
            Assert.StartsWith("ZFM", q["order_no"]);
            Assert.Equal((40m, userId), Order(q["order_no"]));
            Assert.Equal((row["MerNo"], "40.00", row["WapReturnURL"], row["AuthorizationURL"]), (q["merchant_code"], q["order_amount"], q["return_url"], q["postUrl"]));
            // postUrl is a hint for the transfer page rather than a gateway field, so it is
            // removed before the pairs are signed.
            string signed = SortedPairs(Pairs(q).Where(p => p.Key != "postUrl"), "&");
            Assert.Equal(LowerMd5(signed + "&key=" + row["KeyValue"]), q["sign"]);
        }

        [Fact]
        public async Task W1_ZhiFu_ReturnPageChecksTheGatewaysSign()
        {
            string orderId = "ZFM" + Guid.NewGuid().ToString("N").Substring(0, 12);
            var form = new Dictionary<string, string>
            {
                ["merchant_code"] = Db.Gateway("ZF", 2)["MerNo"], ["notify_type"] = "page_notify", ["notify_id"] = "n1", ["interface_version"] = "V3.0",
                ["sign_type"] = "MD5", ["order_no"] = orderId, ["order_time"] = "2026-01-02 03:04:05", ["order_amount"] = "40.00",
                ["trade_no"] = "T1", ["trade_time"] = "2026-01-02 03:05:00", ["trade_status"] = "SUCCESS",
            };
            // The sign is built the way the site must check it. sign_type is present but excluded
            // by SortedPairs, and "&key=" plus the gateway key is appended.
            form["sign"] = LowerMd5(SortedPairs(form, "&") + "&key=" + Db.Gateway("ZF", 2)["KeyValue"]);
            var site = new Site();
            // The signed form is posted as the gateway's page notice.
            var (_, page, _) = await site.Post("/Wap/ZhiFuPayResult", form.Select(f => (f.Key, f.Value)).ToArray());
            Assert.Contains("订单提交成功", page);
            Assert.Contains($"<span id=\"orderid\">{orderId}</span>", page);

            // Changing a signed field after signing must make the page fail, which shows that the
            // amount is covered by the sign.
            form["order_amount"] = "4000.00";
            (_, page, _) = await site.Post("/Wap/ZhiFuPayResult", form.Select(f => (f.Key, f.Value)).ToArray());
            Assert.Contains("验证失败", page);
        }

        [Fact]
        public async Task W1_QianYiFu_OrderSignedRedirectAndReturnPage()
        {
            // The QianYiFu form takes its fields with the qyf_ prefix and a bank code.
            var (userId, _, _, _, location) = await Deposit("/Wap/PartialBanktransferQianyifu", "qyf_", "60", ("bankid", "ICBC"));
            Assert.StartsWith(Setting("QianYiFu_authorizationURL") + "?", location);
            var q = Query(location);
            // The order prefix is lowercase "qyf", and money keeps the amount without decimals.
            Assert.StartsWith("qyf", q["orderid"]);
            Assert.Equal((60m, userId), Order(q["orderid"]));
            Assert.Equal((Setting("QianYiFu_UserID"), "60", "ICBC"), (q["userid"], q["money"], q["bankid"]));
            // The return address is built from the site's own URL.
            Assert.Equal(Site.Url + "/wap/QianYiFuResult", q["hrefurl"]);
            // The sign covers only userid, orderid, bankid and the key, in that fixed order; money
            // isn't in it.
            Assert.Equal(LowerMd5($"userid={q["userid"]}&orderid={q["orderid"]}&bankid=ICBC&keyvalue={Setting("QianYiFu_Key")}"), q["sign"]);

            // The return page is called with returncode=1 and no signature, and reports the order
            // as paid.
            string page = await new Site().Page($"/Wap/QianYiFuResult?orderid={q["orderid"]}&money=60&returncode=1");
            Assert.Contains("订单支付成功!", page);
            Assert.Contains($"<span id=\"orderid\">{q["orderid"]}</span>", page);
        }

        [Fact]
        public async Task W1_JunFuTong_OrderSignedTransferAndReturnPage()
        {
            // This form answers with a page rather than a redirect, so the gateway URL has to be
            // taken from its script.
            var (userId, _, _, body, _) = await Deposit("/Wap/BankPayFormJunFuTong", "jft_", "70", ("jft_paymethod", "2"));
            // The greedy group runs to the last "'</script>", and Regex.Unescape undoes the
            // backslash escapes in the script string.
            string url = Regex.Unescape(Regex.Match(body, "href='(.*)'</script>").Groups[1].Value);
            Assert.StartsWith(Setting("JunFuTong_transferurl") + "/PayTransferBank.aspx?", url);
            var q = Query(url);
            Assert.Equal((70m, userId), Order(q["p2_order"]));
            // The amount has two decimals, and the chosen payment method is passed through as
            // p9_paymethod.
            Assert.Equal((Setting("JunFuTong_MerNo"), "70.00", "2"), (q["p1_usercode"], q["p3_money"], q["p9_paymethod"]));
            Assert.Equal(Setting("JunFuTong_WapReturnUrl") + "/Wap/JunFuTongResult", q["p4_returnurl"]);
            // the order time is on the 24-hour clock
            DateTime ordered = DateTime.ParseExact(q["p6_ordertime"], "yyyyMMddHHmmss", null);
            // The time must be within five minutes of the test machine's clock; a 12-hour value
            // for an afternoon order would be twelve hours off and fail.
            Assert.True(Math.Abs((DateTime.Now - ordered).TotalMinutes) < 5, q["p6_ordertime"]);
            // Only the values p1 to p6 are signed, joined by "&" without names.
            string signed = string.Join("&", q["p1_usercode"], q["p2_order"], q["p3_money"], q["p4_returnurl"], q["p5_notifyurl"], q["p6_ordertime"]);
            // The key is appended with no separator, and the MD5 is compared in Db.Md5's own case.
            Assert.Equal(Db.Md5(signed + Setting("JunFuTong_Key")), q["p7_sign"]);

            // The return page is given the order and status 1 with no sign, and shows the order as
            // paid.
            string page = await new Site().Page($"/Wap/JunFuTongResult?p1_usercode={q["p1_usercode"]}&p2_order={q["p2_order"]}&p3_money=70.00&p4_status=1");
            Assert.Contains("订单支付成功!", page);
            Assert.Contains($"<span id=\"orderid\">{q["p2_order"]}</span>", page);
        }

        [Fact]
        public async Task W1_JunFuTong_TokenFromTheGatewayForANewOrder()
        {
            var (userId, account) = Db.NewPlayer();
            var site = new Site();
            // The token action answers JSON for a new order, with HasError as the text "False" or
            // "True".
            var token = JsonDocument.Parse(await site.Page($"/Wap/GetJunFuTongTokenID?userid={userId}&account={account}&amount=90&paymethod=1")).RootElement;
            Assert.Equal("False", token.GetProperty("HasError").GetString());
            Assert.NotEqual("", token.GetProperty("TokenID").GetString());
            // AgentBillID is the id of the ONLINEORDER row it made.
            Assert.Equal((90m, userId), Order(token.GetProperty("AgentBillID").GetString()));

            // A made-up account that belongs to no player makes the insert fail and returns the
            // error message.
            token = JsonDocument.Parse(await site.Page($"/Wap/GetJunFuTongTokenID?userid={userId}&account=nobody{Guid.NewGuid():N}&amount=90&paymethod=1")).RootElement;
            Assert.Equal(("True", "插入充值记录出错！"), (token.GetProperty("HasError").GetString(), token.GetProperty("Message").GetString()));
        }

        [Fact]
        public async Task W1_Alipay_OrderAndTheSignedAutoPostingForm()
        {
            // Alipay gets a 200 page whose form posts itself, not a redirect.
            var (userId, _, status, body, _) = await Deposit("/Wap/BankPayFormZFBWAPWEB", "", "80");
            Assert.Equal(HttpStatusCode.OK, status);
            Assert.Contains($"action='{Setting("Alipay_GatewayURL")}'", body);
            Assert.Contains("document.forms['alipaysubmit'].submit()", body);
            // Each hidden field is read from its name='…' value='…' pair, and its value is
            // HTML-decoded. A repeated name would make ToDictionary throw.
            var fields = Regex.Matches(body, "name='([^']*)' value='([^']*)'")
                .ToDictionary(m => m.Groups[1].Value, m => HttpUtility.HtmlDecode(m.Groups[2].Value));
            Assert.StartsWith("ZFB", fields["out_trade_no"]);
            Assert.Equal((80m, userId), Order(fields["out_trade_no"]));
            var row = Db.Gateway("ZFB", 2);
            Assert.Equal((Setting("Alipay_Partner"), row["PayBackURL"], row["WapReturnURL"]), (fields["partner"], fields["notify_url"], fields["return_url"]));
            // The key is appended straight after the sorted pairs, with no "&key=", and the
            // lowercase MD5 must equal sign.
            Assert.Equal(LowerMd5(SortedPairs(fields, "&") + Setting("Alipay_Key")), fields["sign"]);
        }

        [Fact]
        public async Task W1_Alipay_ReturnPageChecksSignAndNotifyId()
        {
            // A new notify_id per run keeps this test's notice apart from any earlier one.
            string orderId = "ZFB" + Guid.NewGuid().ToString("N").Substring(0, 12), notifyId = Guid.NewGuid().ToString("N");
            var values = new Dictionary<string, string> { ["out_trade_no"] = orderId, ["trade_no"] = "A1", ["trade_status"] = "TRADE_SUCCESS", ["total_fee"] = "80.00", ["notify_id"] = notifyId };
            // sign_type is added after signing; SortedPairs would skip it anyway.
            values["sign"] = LowerMd5(SortedPairs(values, "&") + Setting("Alipay_Key"));
            values["sign_type"] = "MD5";
            // Values are URL-encoded, so that the sign and the times survive in the query.
            string path = "/Wap/BankPayFormZFBWAPWEBReturn?" + string.Join("&", values.Select(v => v.Key + "=" + HttpUtility.UrlEncode(v.Value)));
            var site = new Site();
            Assert.Contains("验证失败", await site.Page(path));   // the gateway does not know the notify_id yet

            // The path begins with '/', so the Uri constructor keeps only the scheme and host of
            // Alipay_VerifyURL; the call registers the notify_id as paid there.
            using (var gateway = new HttpClient())
                await gateway.GetStringAsync(new Uri(new Uri(Setting("Alipay_VerifyURL")), "/test/paid?notify_id=" + notifyId));
            // The same request now passes both the sign check and the notify_id check.
            string page = await site.Page(path);
            Assert.Contains("支付完成", page);
            Assert.Contains($"<span id=\"orderid\">{orderId}</span>", page);
            // total_fee is shown as sent, with its decimals.
            Assert.Contains("<span id=\"amount\">80.00</span>", page);
            // With no query at all, the page shows its no-parameters message.
            Assert.Contains("无参数", await site.Page("/Wap/BankPayFormZFBWAPWEBReturn"));
        }

        [Fact]
        public async Task W1_PayResultShowsSucceedCode()
        {
            var site = new Site();
            // Succeed=88 is the success code; any other value is shown as a failure with its
            // number, as 12 is below.
            string page = await site.Page("/Wap/PayResult?Succeed=88&Amount=15&BillNo=B7");
            Assert.Contains("支付成功", page);
            Assert.Contains("<span id=\"orderid\">B7</span>", page);
            Assert.Contains("支付失败 错误号12", await site.Page("/Wap/PayResult?Succeed=12&Amount=15&BillNo=B7"));
        }

        // ---- W2: activities ----

        private static readonly string Hash = Db.Md5("pass123");

        /// <summary>A browser logged in through the activity landing page (user id and password hash).</summary>
        private static async Task<Site> ActivityLogin(int userId)
        {
            // The returned Site is reused by callers, so later pages see this login.
            var site = new Site();
            // Logs in through the query; the page's content isn't needed.
            await site.Page($"/Wap/Activity_Index?userid={userId}&password={Hash}");
            return site;
        }

        [Fact]
        public async Task W2_ActivityIndexLogsInByIdAndHash()
        {
            var (userId, account) = Db.NewPlayer();
            var site = new Site();
            // A wrong hash, or none at all, makes the whole page just the not-logged-in text.
            Assert.Equal("未登录", await site.Page($"/Wap/Activity_Index?userid={userId}&password={Db.Md5("other")}"));
            Assert.Equal("未登录", await site.Page($"/Wap/Activity_Index?userid={userId}"));
            // ShowAwards still renders without a login, with an empty account.
            Assert.Contains("<p id=\"accounts\"></p>", await site.Page("/Wap/ShowAwards"));

            Assert.Contains($"<p id=\"accounts\">{account}</p>", await site.Page($"/Wap/Activity_Index?userid={userId}&password={Hash}"));
            Assert.Contains($"<p id=\"accounts\">{account}</p>", await site.Page("/Wap/ShowAwards"));
            Assert.Contains($"<p id=\"accounts\">{account}</p>", await site.Page("/Wap/Activity_Sign"));
            // These two pages are only requested; nothing in their content is checked.
            await site.Page("/Wap/SignActivity");
            await site.Page("/Wap/Iframe");
        }

        [Fact]
        public async Task W2_TrialActivityShowsPlayTimeAndTheClaimOnceItIsEnough()
        {
            // The required play time in seconds is read from the first config row.
            int needed = Convert.ToInt32(Db.Scalar("CXTreasureDB", "SELECT TOP 1 PlayTime FROM YB_TrialActivityConfig"));
            // One case is above the need (3725 more seconds is 1 hour, 2 minutes and 5 seconds)
            // and one is a second short of it.
            foreach (int played in new[] { needed + 3725, needed - 1 })
            {
                var (userId, _) = Db.NewPlayer();
                // Play time is seeded directly, in seconds, for the new player.
                Db.Exec("CXTreasureDB", "INSERT INTO RecordUserGameInfo (UserID, KindID, ServerID, PlayTimeCount) VALUES (@u, 1, 1, @t)", ("@u", userId), ("@t", played));
                string page = await (await ActivityLogin(userId)).Page("/Wap/Activity_TrialActivity");
                var span = TimeSpan.FromSeconds(played);
                // The time is shown as whole hours, then minutes and seconds, so 3725 seconds
                // would read 1小时2分钟5秒.
                Assert.Contains($"试玩房间游戏时长&nbsp;&nbsp;{(int)span.TotalHours}小时{span.Minutes}分钟{span.Seconds}秒", page);
                // The claim button must appear exactly when the played time reaches the config
                // value.
                Assert.Equal(played >= needed, page.Contains("onclick=\"javascript:GetTrial()\""));
            }
            // Without a login the page shows its read error.
            Assert.Contains("用户信息读取错误 请重试.", await new Site().Page("/Wap/Activity_TrialActivity"));
        }

        [Fact]
        public async Task W2_RechargeAwardListsTheUnclaimedDraws()
        {
            var (userId, account) = Db.NewPlayer();
            // There are two paid rows: status 1 (88) is unclaimed and status 2 (77) is not.
            Db.Exec("CXTreasureDB", "INSERT INTO TaskUserPay (TaskID, UserID, Accounts, PayAmount, Status) VALUES (1, @u, @a, 88, 1), (1, @u, @a, 77, 2)", ("@u", userId), ("@a", account));
            int id = Convert.ToInt32(Db.Scalar("CXTreasureDB", "SELECT ID FROM TaskUserPay WHERE UserID = @u AND Status = 1", ("@u", userId)));
            var site = await ActivityLogin(userId);
            string page = await site.Page("/Wap/Activity_RechargeAward");
            // The amount is shown with two decimals.
            Assert.Contains("您成功充值了 88.00  元", page);
            // The claim button carries the row's ID.
            Assert.Contains($"onclick=\"GetRechargeAward({id})\"", page);
            Assert.DoesNotContain("77.00", page);

            // Once the row has status 2, there is nothing left to claim.
            Db.Exec("CXTreasureDB", "UPDATE TaskUserPay SET Status = 2 WHERE ID = @id", ("@id", id));
            Assert.Contains("您没有要领取的充值奖励！", await site.Page("/Wap/Activity_RechargeAward"));
        }

        /// <summary>An open room of a new game, and a task in it; gives the task's id.</summary>
        private static (int TaskId, string Room) NewTask(int taskType, string name, int complete)
        {
            // A random server number makes the room name and the KindID/ServerID unique across
            // runs; both ids take the same value.
            int server = Random.Shared.Next(100000, 2000000000);
            string room = "room" + server;
            // StartStatus 1 lists the room as open.
            Db.Exec("CXServerInfoDB", "INSERT INTO GameRoomList (StartStatus, KindID, ServerID, ServerName) VALUES (1, @s, @s, @n)", ("@s", server), ("@n", room));
            // AwardValue 50000 and Counts 2 are what the pages show as the reward and the daily
            // count. StartDate is stored as Unix seconds.
            Db.Exec("CXTreasureDB", "INSERT INTO TaskInfo (TaskName, TaskType, KindID, ServerID, Effective, AwardValue, Counts, Complete, Describe, StartDate) VALUES (@n, @t, @s, @s, 1, 50000, 2, @c, N'rule', @d)",
                ("@n", name), ("@t", taskType), ("@s", server), ("@c", complete), ("@d", DateTimeOffset.Now.ToUnixTimeSeconds()));
            // The id is read as the largest TaskID, which is the new row as long as no other task
            // is inserted between the two statements.
            return (Convert.ToInt32(Db.Scalar("CXTreasureDB", "SELECT MAX(TaskID) FROM TaskInfo")), room);
        }

        /// <summary>
        /// Links a player to a task, with a status (1 or 2 in these tests) and a progress count.
        /// </summary>
        private static void UserTask(int userId, int taskId, int status, int progress) =>
            Db.Exec("CXTreasureDB", "INSERT INTO GameUserTask (UserID, TaskID, Status, Progress, Counts) VALUES (@u, @t, @s, @p, 1)", ("@u", userId), ("@t", taskId), ("@s", status), ("@p", progress));

        [Fact]
        public async Task W2_DayTaskShowsEachTaskUnderItsRoomWithItsState()
        {
            var (userId, _) = Db.NewPlayer();
            // Task type 3 with a need of 10 games; the player's progress of 10 with status 1 makes
            // it claimable.
            var (claimable, room) = NewTask(3, "daytask-a", 10);
            // With no GameUserTask row, the second task shows as not started.
            var (notStarted, _) = NewTask(3, "daytask-b", 20);
            UserTask(userId, claimable, 1, 10);
            string page = await (await ActivityLogin(userId)).Page("/Wap/Activity_DayTask");
            Assert.Contains($"<span style=\" font-size:16px; font-weight:bold;\">{room}</span>", page);
            // The 50000 award is shown as 5.0000, and Counts 2 as twice a day.
            Assert.Contains("daytask-a  满 10 局，奖励 5.0000 金币，每天奖励 2 次", page);
            Assert.Contains($"onclick=\"DrawDayTask({claimable})\" id=\"drawButton_{claimable}\"><img src=\"/images/jiangli.png\"", page);
            Assert.Contains($"id=\"drawButton_{notStarted}\"><img src=\"/images/renwu1.png\"", page);
            // Without a login, the page links to the UserCenter login.
            Assert.Contains("href=\"/UserCenter/Login\"", await new Site().Page("/Wap/Activity_DayTask"));
        }

        [Fact]
        public async Task W2_PaiXingShowsEachTasksStep()
        {
            var (userId, _) = Db.NewPlayer();
            // Task type 2: with no user row the player must take the task, so GetTask and
            // renwu.png are shown.
            var (toTake, _) = NewTask(2, "paixing-a", 10);
            // Status 1 at full progress offers the award, with GetAward and jiangli.png.
            var (toClaim, _) = NewTask(2, "paixing-b", 10);
            // Status 2 counts as claimed. It is checked in the PaiXingData fragment: an empty
            // onclick and jiangli1.png.
            var (claimed, _) = NewTask(2, "paixing-c", 10);
            UserTask(userId, toClaim, 1, 10);
            UserTask(userId, claimed, 2, 10);
            var site = await ActivityLogin(userId);
            string page = await site.Page("/Wap/PaiXing");
            Assert.Contains($"onclick=\"GetTask({toTake})\" ><img src=\"/images/renwu.png\"", page);
            Assert.Contains($"onclick=\"GetAward({toClaim})\" ><img src=\"/images/jiangli.png\"", page);
            Assert.Contains("活动名称：paixing-b&nbsp;&nbsp;奖励 5.0000 金币", page);
            // Progress is shown as progress over the task's need, here 10/10.
            Assert.Contains("任务进度：10/10", page);
            // The fragment is fetched with a POST that has no fields.
            var (_, fragment, _) = await site.Post("/Wap/PaiXingData");
            Assert.Contains($"onclick=\"\" id=\"btn_{claimed}\" ><img src=\"/images/jiangli1.png\"", fragment);
        }

        [Fact]
        public async Task W2_BindingActiveOffersTheRewardOnceEverythingIsBound()
        {
            var (userId, _) = Db.NewPlayer();
            string machine = Guid.NewGuid().ToString("N");
            // Binds the player to a machine serial, which YB_BindingActive later matches.
            Db.Exec("CXGameUserDB", "UPDATE AccountsInfo SET MoorMachine = 1, MachineSerial = @m WHERE UserID = @u", ("@m", machine), ("@u", userId));
            var site = await ActivityLogin(userId);
            // With the machine bound but no personal data, the binding counts as incomplete.
            Assert.Contains("你还没有完成绑定。", await site.Page("/Wap/BindingActive"));

            // Fills the email, bank, name and mobile fields; together with the machine this makes
            // the binding complete.
            Db.Exec("CXGameUserDB", "UPDATE IndividualDatum SET EMail = N'a@b.c', BankName = N'bank', BankNum = N'6222', BankAddress = N'addr', Compellation = N'name', MobilePhone = N'13800000000' WHERE UserID = @u", ("@u", userId));
            string page = await site.Page("/Wap/BindingActive");
            Assert.Contains("领取绑定奖励", page);
            Assert.Contains("onclick=\"javascript:GetBindingAward()\"", page);

            // A row for this user and serial marks the reward as already taken.
            Db.Exec("CXGameUserDB", "INSERT INTO YB_BindingActive (USERID, MachineSerial) VALUES (@u, @m)", ("@u", userId), ("@m", machine));
            Assert.Contains("您已经领取过奖励。", await site.Page("/Wap/BindingActive"));
        }

        // ---- W3, A7, A8, A9, A13: user centre ----

        [Fact]
        public async Task W3_CenterIndexLogsInByIdAndHashAndOpensItsPages()
        {
            // Score and bank score are stored raw; the page divides them by 10000 and drops
            // fractions, so 1230000 shows as 123 and 40000 as 4.
            var (userId, account) = Db.NewPlayer(score: 1230000, insureScore: 40000);
            var site = new Site();
            // Centre pages answer with the login text when there is no login, and Center_Index
            // uses a different text for a wrong hash.
            Assert.Equal("请登录", await site.Page("/Wap/Center_GameRecord"));
            Assert.Equal("请登录", await site.Page("/Wap/Center_ModifyBankPassword"));
            Assert.Equal("未登陆", await site.Page($"/Wap/Center_Index?userid={userId}&password={Db.Md5("other")}"));

            string page = await site.Page($"/Wap/Center_Index?userid={userId}&password={Hash}");
            Assert.Contains($"<span id=\"accounts\">{account}</span>", page);
            Assert.Contains("<span id=\"score\">123</span>", page);
            Assert.Contains("<span id=\"insureScore\">4</span>", page);
            Assert.Contains($"<p id=\"accounts\">{account}</p>", await site.Page("/Wap/Center_GameRecord"));
            Assert.Contains("name=\"txtNewpwd2\"", await site.Page("/Wap/Center_ModifyBankPassword"));
        }

        /// <summary>The checks and the change of one password through its JSON action; gives the new hash in the column.</summary>
        private static async Task PasswordChange(string action, string old, string column)
        {
            // A new player is used, so the password column only changes through this test's posts.
            var (userId, _) = Db.NewPlayer();
            var site = new Site();
            // Before a login, the JSON action redirects to the login page instead of answering
            // JSON.
            var (status, _, location) = await site.Post(action, ("txtOldpwd", old), ("txtNewpwd1", "newpass1"), ("txtNewpwd2", "newpass1"));
            Assert.Equal((HttpStatusCode.Redirect, "/UserCenter/Login"), (status, location));
            await site.Page($"/Wap/Center_Index?userid={userId}&password={Hash}");
            // The cases run in order. The first four are refused and leave the password as it was,
            // so the correct old password still works for the last, which changes it and gets
            // errorID 1.
            var cases = new[]
            {
                ("12345", "newpass1", "newpass1", 0, "请输入原密码"),
                (old, "12345", "12345", 0, "请输入6-16位新密码"),
                (old, "newpass1", "newpass2", 0, "两次输入的密码不致"),
                ("wrong12", "newpass1", "newpass1", 0, "原密码不正确。"),
                (old, "newpass1", "newpass1", 1, "密码修改成功。"),
            };
            foreach (var (oldPwd, new1, new2, errorId, message) in cases)
            {
                var (_, body, _) = await site.Post(action, ("txtOldpwd", oldPwd), ("txtNewpwd1", new1), ("txtNewpwd2", new2));
                var json = JsonDocument.Parse(body).RootElement;
                Assert.Equal((errorId, message), (json.GetProperty("errorID").GetInt32(), json.GetProperty("errorMessage").GetString()));
            }
            // The column holds the MD5 of the new password in Db.Md5's own case.
            Assert.Equal(Db.Md5("newpass1"), Db.Scalar("CXGameUserDB", $"SELECT {column} FROM AccountsInfo WHERE UserID = @u", ("@u", userId)));
        }

        /// <summary>
        /// The login password column is LogonPass; the test expects a new player's login password
        /// to be pass123.
        /// </summary>
        [Fact]
        public Task A8_WapLoginPasswordChange() => PasswordChange("/Wap/Center_ModLoginPasswordSave", "pass123", "LogonPass");

        /// <summary>
        /// The bank password column is InsurePass; the test expects a new player's bank password to
        /// be safe123.
        /// </summary>
        [Fact]
        public Task A9_WapBankPasswordChange() => PasswordChange("/Wap/Center_ModifyBankPasswordSave", "safe123", "InsurePass");

        [Fact]
        public async Task A7_WapBindBankAfterTheTradeMallAsksForIt()
        {
            var (userId, _) = Db.NewPlayer();
            var site = new Site();
            // Get doesn't follow the redirect, so the Location can be checked.
            var (_, _, location) = await site.Get($"/Wap/TradeMall_Index?userid={userId}&password={Hash}");
            // A player with no bank card is sent to BindBank first.
            Assert.StartsWith("/Wap/BindBank?", location);
            Assert.Contains("您还没有绑定银行卡，请先绑定银行卡。", await site.Page(location));

            // The fields go to IndividualDatum, and success redirects on to TradeMall.
            var (status, _, next) = await site.Post("/Wap/BindBank", ("BankAccount", "Zhang San"), ("BankName", "ICBC"), ("BankNum", "6222020200001234"),
                ("BankAddress", "Beijing"), ("QQ", "10001"), ("Mobile", "13900000001"));
            Assert.Equal(HttpStatusCode.Redirect, status);
            Assert.StartsWith("/Wap/TradeMall?", next);
            Assert.Equal("6222020200001234", Db.Scalar("CXGameUserDB", "SELECT BankNum FROM IndividualDatum WHERE UserID = @u", ("@u", userId)));
            Assert.Equal("13900000001", Db.Scalar("CXGameUserDB", "SELECT MobilePhone FROM IndividualDatum WHERE UserID = @u", ("@u", userId)));
            Assert.Contains("<span id=\"bankNum\">6222020200001234</span>", await site.Page(next));

            // A Site with no login that sends only BankNum is refused with the failure message.
            var (_, refused, _) = await new Site().Post("/Wap/BindBank", ("BankNum", "1"));
            Assert.Contains("银行卡绑定失败。", refused);
        }

        /// <summary>A player with gold and a bound bank card, logged in through TradeMall_Index; gives the trade page.</summary>
        private static async Task<(int UserId, Site Site, string Page)> TradeMallPlayer(long score)
        {
            // The score is passed in raw units.
            var (userId, _) = Db.NewPlayer(score);
            // Bank details are filled, so TradeMall_Index redirects to TradeMall rather than
            // BindBank.
            Db.Exec("CXGameUserDB", "UPDATE IndividualDatum SET Compellation = N'Li Si', BankName = N'ICBC', BankNum = N'6222', BankAddress = N'Shanghai', QQ = N'10002', MobilePhone = N'13900000002' WHERE UserID = @u", ("@u", userId));
            var site = new Site();
            var (_, _, location) = await site.Get($"/Wap/TradeMall_Index?userid={userId}&password={Hash}");
            Assert.StartsWith("/Wap/TradeMall?", location);
            return (userId, site, await site.Page(location));
        }

        /// <summary>
        /// Reads the hidden opentime field; if the field is missing, the failed match gives an
        /// empty string.
        /// </summary>
        private static string OpenTime(string page) => Regex.Match(page, "name=\"opentime\" value=\"([^\"]*)\"").Groups[1].Value;


        [Fact]
        public async Task A13_WapTradeMallSellsGoldWithBothPasswords()
        {
            // least is the TradeSet minimum in raw units, and unit is JBBILI, the raw units per
            // amount typed in the form.
            long least = Convert.ToInt64(Db.Scalar("CXTreasureDB", "SELECT TOP 1 LeastScore FROM TradeSet")), unit = long.Parse(Setting("JBBILI"));
            long score = least * 3;
            var (userId, site, page) = await TradeMallPlayer(score);
            // The page shows the score divided by unit, so three times a least of 1000000 with a
            // unit of 10000 shows 300.
            Assert.Contains($"<span id=\"score\">{score / unit}</span>", page);
            string open = OpenTime(page);
            // The hidden hours take the form "start-end".
            Assert.Matches("^[0-9]+-[0-9]+$", open);
            // Posts an amount in form units with both passwords and the page's hours, and returns
            // the body.
            async Task<string> Sell(string amount, string login = "pass123") =>
                (await site.Post("/Wap/TradeMall", ("amount", amount), ("login_pwd", login), ("account_pwd", "safe123"), ("opentime", open))).Body;

            // One unit more than the player owns is refused as insufficient gold, and one below
            // the minimum or a non-number is refused as a wrong amount.
            Assert.Contains("金币不足。", await Sell((score / unit + 1).ToString()));
            Assert.Contains("出售金额不正确。", await Sell((least / unit - 1).ToString()));
            Assert.Contains("出售金额不正确。", await Sell("many"));
            // A wrong login password is refused even when the amount is valid.
            Assert.Contains("登录密码不正确。", await Sell((least / unit).ToString(), "wrong12"));
            int hour = DateTime.Now.Hour + 1;
            // Opens trading only in the next hour, so the current hour is outside it: at 14:xx the
            // hours become "15-15", and after 23:00 "24-24" never opens.
            Db.Exec("CXTreasureDB", "UPDATE TradeSet SET OpenTime = @o", ("@o", $"{hour}-{hour}"));
            try { Assert.Contains("不在交易时间内。", await Sell((least / unit).ToString())); }   // the page's hours in the form don't open it
            finally { Db.Exec("CXTreasureDB", "UPDATE TradeSet SET OpenTime = N'0-23'"); }
            // None of the refused sales may have touched the score.
            Assert.Equal(score, Db.Score(userId));

            // Selling least/unit in form units takes least raw units off the score and records
            // least in the Trade row.
            Assert.Contains("出售成功。", await Sell((least / unit).ToString()));
            Assert.Equal(score - least, Db.Score(userId));
            Assert.Equal(least, Convert.ToInt64(Db.Scalar("CXTreasureDB", "SELECT ScoreSell FROM Trade WHERE Userid = @u", ("@u", userId))));
        }

        [Fact]
        public async Task A13_WapTradeMallStopsASaleShortOfTheTurnoverRuleOnTheFullPage()
        {
            long least = Convert.ToInt64(Db.Scalar("CXTreasureDB", "SELECT TOP 1 LeastScore FROM TradeSet")), unit = long.Parse(Setting("JBBILI"));
            // The turnover multiple is read from the first RechargeSetting row.
            int times = Convert.ToInt32(Db.Scalar("CXTreasureDB", "SELECT TOP 1 LiuShuiBeiShu FROM RechargeSetting"));
            var (userId, site, page) = await TradeMallPlayer(least * 3);
            // A first-recharge award with PayAmount 50 and a score of 10 form units raises the
            // turnover the player needs.
            Db.Exec("CXTreasureDB", "INSERT INTO SystemAward (UserID, Reason, Score, PayAmount, CollectDate) VALUES (@u, N'周期内首次充值赠送', @s, 50, GETDATE())", ("@u", userId), ("@s", 10 * unit));
            var (_, body, _) = await site.Post("/Wap/TradeMall", ("amount", (least / unit).ToString()), ("login_pwd", "pass123"), ("account_pwd", "safe123"), ("opentime", OpenTime(page)));
            // The required turnover is (50 + 10) times the multiple, so a multiple of 3 asks for
            // 180; a new player has 0.
            Assert.Contains($"流水(0金币)未达到兑换要求({(50 + 10) * times}金币),请您继续游戏", body);
            // The refusal comes back inside the full trade page, not as a fragment.
            Assert.Contains("<title>交易平台</title>", body);
            // The refused sale leaves the score as it was.
            Assert.Equal(least * 3, Db.Score(userId));
        }
    }
}
