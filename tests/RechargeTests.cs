/*
 * Exercises the user centre's recharge flow over HTTP against a running site and its databases.
 * The tests up to R4 log in a fresh player and post to a recharge action. They then read the
 * hand-off script or redirect, recompute the gateway's signature from the returned fields and
 * config, and check the single ONLINEORDER row the action wrote. WithGateway changes the
 * RechargeConfig rows of one Types group so only the named gateway is on, and it restores the
 * saved Isable values afterwards. AssertOrder derives the expected gold from Setscore and the
 * JBBILI setting. Orders counts rows to prove that refusals wrote nothing, and the R5 tests only
 * check text on the return pages.
 */
using System;
using System.Collections.Generic;
using System.Collections.Specialized;
using System.IO;
using System.Linq;
using System.Net;
using System.Security.Cryptography;
using System.Text;
using System.Threading.Tasks;
using System.Web;
using Xunit;
using static Tests.Repo;

namespace Tests
{
    /// <summary>
    /// Jobs R1-R5 of the user centre: the recharge page, the manual transfer request, the hand-off to
    /// each online-bank and card gateway (order row and signed fields), and the gateways' return pages.
    /// </summary>
    public class RechargeTests
    {
        /// <summary>
        /// Gives each test its own new account, so the single-order checks in AssertOrder see only
        /// the orders that test created.
        /// </summary>
        private static async Task<(Site Site, string Account)> Player()
        {
            // The first element of the tuple from Db.NewPlayer is not needed here; only the
            // account name is used to log in and to find orders.
            var (_, account) = Db.NewPlayer();
            return (await Site.LoggedIn(account), account);
        }

        /// <summary>Runs body with only this gateway switched on (Isable 0) among the rows of its Types, then switches them back.</summary>
        private static async Task WithGateway(string name, int types, Func<Task> body)
        {
            // Every row of this Types group is read before anything changes, so the finally block
            // can put each row back to exactly the Isable it had. The values are kept as object
            // and are written back as read.
            var saved = new List<(object Id, object Isable)>();
            using (var connection = Db.Open("CXGameUserDB"))
            using (var command = new System.Data.SqlClient.SqlCommand("SELECT ID, Isable FROM RechargeConfig WHERE Types = @t", connection))
            {
                // The SELECT uses the same @t value as the updates below, so the saved rows are
                // exactly the rows that get changed.
                command.Parameters.AddWithValue("@t", types);
                using var reader = command.ExecuteReader();
                while (reader.Read())
                    saved.Add((reader.GetValue(0), reader.GetValue(1)));
            }
            // The order of the two updates matters: first every row of the group is switched off
            // (1), then only the named row is switched on (0). For example, if Types 0 has rows
            // YB, HX and BF and name is "HX", only HX ends with Isable 0. Run the other way round,
            // nothing would be left on.
            Db.Exec("CXGameUserDB", "UPDATE RechargeConfig SET Isable = 1 WHERE Types = @t", ("@t", types));
            Db.Exec("CXGameUserDB", "UPDATE RechargeConfig SET Isable = 0 WHERE Types = @t AND Name = @n", ("@t", types), ("@n", name));
            // The try/finally restores the rows even when an assertion inside body throws, so a
            // failing test does not leave other gateways switched off.
            try
            {
                await body();
            }
            finally
            {
                // Rows are restored by ID, not by Types and Name, so each row gets back its own
                // earlier value.
                foreach (var (id, isable) in saved)
                    Db.Exec("CXGameUserDB", "UPDATE RechargeConfig SET Isable = @i WHERE ID = @id", ("@i", isable), ("@id", id));
            }
        }

        /// <summary>The fields of the hand-off "window.location.href='{page}?{fields}'", after checking its page.</summary>
        private static NameValueCollection HandOff(string body, string page)
        {
            // The assertion message is the whole response body, so a failure shows what the action
            // returned instead of a hand-off, such as a refusal text.
            int start = body.IndexOf("window.location.href='", StringComparison.Ordinal);
            Assert.True(start >= 0, body);
            start += "window.location.href='".Length;
            // The URL runs up to the next single quote after the prefix. If there is no closing
            // quote, IndexOf returns -1 and Substring throws.
            string url = body.Substring(start, body.IndexOf('\'', start) - start);
            // Only the part before '?' is compared, and it must match exactly. ParseQueryString
            // then URL-decodes the values, so callers compare decoded fields.
            Assert.Equal(page, url.Substring(0, url.IndexOf('?')));
            return HttpUtility.ParseQueryString(url.Substring(url.IndexOf('?') + 1));
        }

        /// <summary>
        /// Checks the player's one order: its id, gateway (ShareID), amount and the gold that the code
        /// computes (Setscore ratio × amount × factor, in the database's units of JBBILI per shown unit).
        /// </summary>
        private static void AssertOrder(string account, string orderId, int shareId, decimal amount, decimal factor)
        {
            // configscore is the ratio that turns a recharge amount into gold before the JBBILI
            // scaling.
            decimal ratio = Convert.ToDecimal(Db.Scalar("CXTreasureDB", "SELECT TOP 1 configscore FROM Setscore"));
            // Worked example: with a ratio of 1, an amount of 100, a factor of 0.96 and JBBILI of
            // 100, the expected gold is 1 × 100 × 0.96 × 100 = 9600. The cast to long drops any
            // fraction.
            long gold = (long)(ratio * amount * factor * int.Parse(Setting("JBBILI")));
            using var connection = Db.Open("CXTreasureDB");
            // All orders of the account are read, not just the one with orderId, so the check
            // below can prove there is exactly one.
            using var command = new System.Data.SqlClient.SqlCommand("SELECT OrderID, ShareID, OrderAmount, CardGold, OrderStatus FROM ONLINEORDER WHERE Accounts = @a", connection);
            command.Parameters.AddWithValue("@a", account);
            using var reader = command.ExecuteReader();
            Assert.True(reader.Read(), "no order for " + account);
            // Ids are compared without regard to case, so an id stored in a different case from
            // the hand-off field still matches.
            Assert.Equal(orderId, reader.GetString(0), ignoreCase: true);
            Assert.Equal(shareId, reader.GetInt32(1));
            Assert.Equal(amount, reader.GetDecimal(2));
            Assert.Equal(gold, reader.GetInt64(3));
            // A newly written order must still have OrderStatus 0.
            Assert.Equal(0, reader.GetInt32(4));
            // A second row would mean the action wrote more than one order for a single request.
            Assert.False(reader.Read(), "more than one order for " + account);
        }

        /// <summary>
        /// Used by the refusal test to prove that none of the refused requests wrote an order row.
        /// </summary>
        private static int Orders(string account) =>
            Convert.ToInt32(Db.Scalar("CXTreasureDB", "SELECT COUNT(1) FROM ONLINEORDER WHERE Accounts = @a", ("@a", account)));

        /// <summary>
        /// Some checks lowercase this result and others do not, so the case of each gateway's
        /// signature is part of what is asserted.
        /// </summary>
        private static string Md5(string text) => Db.Md5(text);

        /// <summary>"k=v&amp;" for the non-empty fields in ordinal order of name, as ZF, THK and BB sign them.</summary>
        private static string Sorted(NameValueCollection fields, params string[] names) =>
            string.Concat(names.OrderBy(n => n, StringComparer.Ordinal).Where(n => !string.IsNullOrEmpty(fields[n])).Select(n => n + "=" + fields[n] + "&"));

        /// <summary>
        /// Checks that the page is login-protected, then that it shows the bank form of whichever
        /// Types 0 gateway is on. It also checks the card form, the other fixed actions and a
        /// four-character check code.
        /// </summary>
        [Fact]
        public async Task R1_RechargePageOffersTheSwitchedOnGateways()
        {
            // An anonymous Site has no session, so the page must redirect to the login page rather
            // than render.
            var (status, _, location) = await new Site().Get("/UserCenter/PartialPayTotal");
            Assert.Equal(HttpStatusCode.Redirect, status);
            Assert.Equal("/UserCenter/Login", location);

            var (site, account) = await Player();
            // With HX as the only Types 0 row switched on, the bank form must post to the HX
            // action and not to the default PartialBanktransfer action. This shows that the page
            // picks the form by the enabled row.
            await WithGateway("HX", 0, async () =>
            {
                string page = await site.Page("/UserCenter/PartialPayTotal");
                Assert.Contains("<title>充值</title>", page);
                Assert.Contains("action=\"/UserCenter/PartialBanktransferHuanXun\"", page);
                Assert.DoesNotContain("action=\"/UserCenter/PartialBanktransfer\"", page);
                // The confirm field is prefilled with the logged-in account.
                Assert.Contains($"name=\"confirm_username\" value=\"{account}\"", page);
                Assert.Contains("action=\"/UserCenter/PartialCardPay\"", page);
                foreach (string action in new[] { "PartialBanktransferTongHui41", "PartialBanktransferQianyifu", "PartialBanktransferJunFuTong", "PartialRemittance" })
                    Assert.Contains($"action=\"/UserCenter/{action}\"", page);
                Assert.Matches("name=\"recharge_zz_checkcode\" value=\"[1-9A-Y]{4}\"", page);
            });
            // These requests run after WithGateway has restored the rows, so they do not depend on
            // which gateway is on.
            Assert.Contains("<title>在线充值</title>", await site.Page("/UserCenter/Payment"));
            var (infoStatus, info, _) = await site.Post("/UserCenter/PartialPayInfo");
            Assert.Equal(HttpStatusCode.OK, infoStatus);
            Assert.Contains("/AjaxService/GetPayInfo", info);
        }

        /// <summary>
        /// Posts a manual transfer request and checks two writes: the ONLINEORDER row with ShareID
        /// 19 and factor 1, and the YB_Remittance row that holds the request's details.
        /// </summary>
        [Fact]
        public async Task R2_TransferRequestWritesOrderAndRequest()
        {
            var (site, account) = await Player();
            // The date and the hour, minute and second fields are sent separately. The stored
            // RDate must join them as "2024-05-01 13:05:09".
            var (_, page, _) = await site.Post("/UserCenter/PartialRemittance", ("manual_order_amount", "300"),
                ("recharge_transfer_mode", "0"), ("recharge_other_transfer_mode", "柜台汇款"), ("recharge_holder_name", "张三"),
                ("recharge_transfer_time", "2024-05-01"), ("recharge_transTime_hour", "13"), ("recharge_transTime_min", "05"),
                ("recharge_transTime_sec", "09"), ("recharge_transfer_address", "北京"), ("recharge_zz_checkcode", "AB12"));
            Assert.Contains("申请提交成功，我们将尽快对您的申请进行审核。", page);
            // The order id is generated by the site, so it is read back first. AssertOrder then
            // checks that it is the only order and that its values are right.
            string orderId = Convert.ToString(Db.Scalar("CXTreasureDB", "SELECT OrderID FROM ONLINEORDER WHERE Accounts = @a", ("@a", account)));
            Assert.StartsWith("HK", orderId);
            AssertOrder(account, orderId, 19, 300m, 1m);
            using var connection = Db.Open("CXTreasureDB");
            using var command = new System.Data.SqlClient.SqlCommand("SELECT RName, RType, RDate, RSite, CheckCode FROM YB_Remittance WHERE OrderID = @o", connection);
            command.Parameters.AddWithValue("@o", orderId);
            using var reader = command.ExecuteReader();
            Assert.True(reader.Read());
            // The five columns are read as strings in the SELECT's order. GetString throws on a
            // non-string column, so RDate must be stored as text.
            Assert.Equal(new[] { "张三", "柜台汇款", "2024-05-01 13:05:09", "北京", "AB12" }, Enumerable.Range(0, 5).Select(reader.GetString));
        }

        [Fact]
        public async Task R3_YB_HandsASignedOrderToTheGateway()
        {
            var (site, account) = await Player();
            // The gateway's config row is read before WithGateway runs. Its URLs, merchant number
            // and key are what the hand-off must contain.
            var yb = Db.Gateway("YB", 0);
            await WithGateway("YB", 0, async () =>
            {
                var (_, body, _) = await site.Post("/UserCenter/PartialBanktransfer", ("confirm_username", account), ("recharge_amount", "50"), ("channel_id", "ICBC-NET"));
                // The hand-off goes to the gateway row's TransferURL with /PayTransferBank.aspx.
                // The real gateway address travels in the postUrl field.
                var f = HandOff(body, yb["TransferURL"] + "/PayTransferBank.aspx");
                // The amount 50 appears both as p3_Amt and p5_Pid, and pa_MP carries the player's
                // account.
                Assert.Equal(new[] { "Buy", yb["MerNo"], "50", "CNY", "50", yb["PayBackURL"], account, "ICBC-NET", "1", yb["AuthorizationURL"] },
                    new[] { f["p0_Cmd"], f["p1_MerId"], f["p3_Amt"], f["p4_Cur"], f["p5_Pid"], f["p8_Url"], f["pa_MP"], f["pd_FrpId"], f["pr_NeedResponse"], f["postUrl"] });
                // The hmac is recomputed over thirteen fields in this fixed order, including
                // fields not checked above such as p2_Order and p6_Pcat. Any change in a field's
                // value or in the order breaks the match.
                Assert.Equal(Db.HmacMd5(yb["KeyValue"], f["p0_Cmd"], f["p1_MerId"], f["p2_Order"], f["p3_Amt"], f["p4_Cur"], f["p5_Pid"], f["p6_Pcat"],
                    f["p7_Pdesc"], f["p8_Url"], f["p9_SAF"], f["pa_MP"], f["pd_FrpId"], f["pr_NeedResponse"]), f["hmac"]);
                Assert.StartsWith("YB", f["p2_Order"]);
                // ShareID 3 is expected for every online-bank gateway here; the card gateways in
                // R4 use 1.
                AssertOrder(account, f["p2_Order"], 3, 50m, 1m);
            });
        }

        [Fact]
        public async Task R3_HX_HandsASignedOrderToTheGateway()
        {
            var (site, account) = await Player();
            var hx = Db.Gateway("HX", 0);
            await WithGateway("HX", 0, async () =>
            {
                var (_, body, _) = await site.Post("/UserCenter/PartialBanktransferHuanXun", ("confirm_username", account), ("recharge_amount", "60"), ("channel_id", "00004"));
                var f = HandOff(body, hx["TransferURL"] + "/PayTransferBank.aspx");
                // ReturnURL holds two URLs separated by '|'. The first must come back as
                // Merchanturl and the second as FailUrl; without a '|', back[1] throws.
                string[] back = hx["ReturnURL"].Split('|');
                // Amount is formatted with two decimals (60 becomes "60.00"). Date must equal
                // today's date on the test's own clock in yyyyMMdd form.
                Assert.Equal(new[] { hx["MerNo"], "60.00", DateTime.Now.ToString("yyyyMMdd"), back[0], back[1], account, hx["PayBackURL"], "00004", hx["AuthorizationURL"] },
                    new[] { f["Mer_code"], f["Amount"], f["Date"], f["Merchanturl"], f["FailUrl"], f["Attach"], f["ServerUrl"], f["Bankco"], f["postUrl"] });
                // The HX signature is the lowercased MD5 of lowercase field names and their values
                // run together with no separators, with the key appended at the end.
                Assert.Equal(Md5("billno" + f["Billno"] + "currencytype" + f["Currency_Type"] + "amount" + f["Amount"] + "date" + f["Date"]
                    + "orderencodetype" + f["OrderEncodeType"] + hx["KeyValue"]).ToLower(), f["SignMD5"]);
                AssertOrder(account, f["Billno"], 3, 60m, 1m);
            });
        }

        [Fact]
        public async Task R3_BF_HandsASignedOrderToTheGateway()
        {
            var (site, account) = await Player();
            var bf = Db.Gateway("BF", 0);
            await WithGateway("BF", 0, async () =>
            {
                var (_, body, _) = await site.Post("/UserCenter/PartialBanktransferBF", ("confirm_username", account), ("recharge_amount", "70"), ("rblBankList", ""));
                var f = HandOff(body, bf["TransferURL"] + "/PayTransferBank.aspx");
                // OrderMoney is sent in hundredths of the amount, so 70 becomes "7000". PayID
                // stays empty because rblBankList was posted empty.
                Assert.Equal(new[] { bf["MerNo"], "", "7000", "70", account, bf["ReturnURL"], bf["PayBackURL"], bf["TerminalID"], bf["AuthorizationURL"] },
                    new[] { f["MemberID"], f["PayID"], f["OrderMoney"], f["ProductName"], f["UserName"], f["PageUrl"], f["ReturnUrl"], f["TerminalID"], f["postUrl"] });
                // The TransID field must already be all lowercase.
                Assert.Equal(f["TransID"].ToLower(), f["TransID"]);
                Assert.Equal(BaoFuSign(f, bf["KeyValue"]), f["Md5Sign"]);
                AssertOrder(account, f["TransID"], 3, 70m, 1m);
            });
        }

        /// <summary>
        /// Joins "name=value" for eight fields with "~|~", appends "~|~Md5Sign=" and the key, and
        /// lowercases the MD5. An empty field still takes part, for example "PayID=". Both the bank
        /// test and the card test for BF use it.
        /// </summary>
        private static string BaoFuSign(NameValueCollection f, string key) =>
            Md5(string.Join("~|~", new[] { "MemberID", "PayID", "TradeDate", "TransID", "OrderMoney", "PageUrl", "ReturnUrl", "TerminalID" }
                .Select(n => n + "=" + f[n])) + "~|~Md5Sign=" + key).ToLower();

        [Fact]
        public async Task R3_GFB_HandsASignedOrderWithTheGatewaysTime()
        {
            var (site, account) = await Player();
            var gfb = Db.Gateway("GFB", 0);
            await WithGateway("GFB", 0, async () =>
            {
                var (_, body, _) = await site.Post("/UserCenter/PartialBanktransferGFB", ("confirm_username", account), ("recharge_amount", "80"), ("rblBankList", ""));
                var f = HandOff(body, gfb["TransferURL"] + "/PayTransferBank.aspx");
                // feeAmt must be "0". The post address here comes back in a field spelled PostUrl,
                // not postUrl.
                Assert.Equal(new[] { gfb["MerNo"], "80", "0", gfb["ReturnURL"], gfb["PayBackURL"], gfb["TerminalID"], account, gfb["AuthorizationURL"] },
                    new[] { f["merchantID"], f["tranAmt"], f["feeAmt"], f["frontMerUrl"], f["backgroundMerUrl"], f["virCardNoIn"], f["buyerName"], f["PostUrl"] });
                // gopayServerTime must parse as yyyyMMddHHmmss and lie within two minutes of the
                // test's clock. ParseExact throws if the value has any other shape.
                Assert.True(Math.Abs((DateTime.ParseExact(f["gopayServerTime"], "yyyyMMddHHmmss", null) - DateTime.Now).TotalMinutes) < 2, f["gopayServerTime"]);
                // Each field is written as name=[value] with no separator. tranAmt and feeAmt are
                // fixed at 80 and 0, and orderId, gopayOutOrderId and respCode are empty brackets.
                // The key is appended as VerficationCode, spelled as the gateway's field name.
                string source = $"version=[{f["version"]}]tranCode=[{f["tranCode"]}]merchantID=[{f["merchantID"]}]merOrderNum=[{f["merOrderNum"]}]tranAmt=[80]feeAmt=[0]"
                    + $"tranDateTime=[{f["tranDateTime"]}]frontMerUrl=[{f["frontMerUrl"]}]backgroundMerUrl=[{f["backgroundMerUrl"]}]orderId=[]gopayOutOrderId=[]"
                    + $"tranIP=[{f["tranIP"]}]respCode=[]gopayServerTime=[{f["gopayServerTime"]}]VerficationCode=[{gfb["KeyValue"]}]";
                Assert.Equal(Md5(source).ToLower(), f["signValue"]);
                AssertOrder(account, f["merOrderNum"], 3, 80m, 1m);
            });
        }

        [Fact]
        public async Task R3_SQ_HandsASignedOrderToTheGateway()
        {
            var (site, account) = await Player();
            var sq = Db.Gateway("SQ", 0);
            await WithGateway("SQ", 0, async () =>
            {
                var (_, body, _) = await site.Post("/UserCenter/PartialBanktransferSQ", ("confirm_username", account), ("recharge_amount", "90"), ("channel_id", ""));
                var f = HandOff(body, sq["TransferURL"] + "/PayTransferBank.aspx");
                Assert.Equal(new[] { sq["MerNo"], "90", sq["ReturnURL"], sq["PayBackURL"], "CSPAY", sq["AuthorizationURL"] },
                    new[] { f["MerNo"], f["Amount"], f["ReturnURL"], f["NotifyURL"], f["PayType"], f["postUrl"] });
                // The SQ signature is the MD5 of a query-like string whose last part is the MD5 of
                // the key, not the key itself. The result is not lowercased, so the case must
                // match Db.Md5's output.
                Assert.Equal(Md5($"Amount=90&BillNo={f["BillNo"]}&MerNo={sq["MerNo"]}&ReturnURL={sq["ReturnURL"]}&{Md5(sq["KeyValue"])}"), f["MD5info"]);
                AssertOrder(account, f["BillNo"], 3, 90m, 1m);
            });
        }

        [Fact]
        public async Task R3_ZF_HandsASignedOrderToTheGateway()
        {
            var (site, account) = await Player();
            var zf = Db.Gateway("ZF", 0);
            await WithGateway("ZF", 0, async () =>
            {
                var (_, body, _) = await site.Post("/UserCenter/PartialBanktransferZhiFu", ("confirm_username", account), ("recharge_amount", "100"), ("channel_id", ""));
                var f = HandOff(body, zf["TransferURL"] + "/PayTransferBank.aspx");
                Assert.Equal(new[] { zf["MerNo"], "100.00", zf["PayBackURL"], zf["ReturnURL"], "direct_pay", "MD5", zf["AuthorizationURL"] },
                    new[] { f["merchant_code"], f["order_amount"], f["notify_url"], f["return_url"], f["service_type"], f["sign_type"], f["postUrl"] });
                // Sorted takes the nineteen named fields in ordinal order, drops the empty ones
                // and appends "key=" and the key. The sign field itself is not part of the source.
                string source = Sorted(f, "bank_code", "client_ip", "extend_param", "extra_return_param", "input_charset", "interface_version", "merchant_code",
                    "notify_url", "order_amount", "order_no", "order_time", "product_code", "product_desc", "product_name", "product_num", "redo_flag",
                    "return_url", "service_type", "show_url") + "key=" + zf["KeyValue"];
                Assert.Equal(Md5(source).ToLower(), f["sign"]);
                AssertOrder(account, f["order_no"], 3, 100m, 1m);
            });
        }

        [Fact]
        public async Task R3_BB_HandsAnOrderSignedLikeTheMerPaySdk()
        {
            var (site, account) = await Player();
            var bb = Db.Gateway("BB", 0);
            await WithGateway("BB", 0, async () =>
            {
                var (_, body, _) = await site.Post("/UserCenter/PartialBanktransferBiBiZhiFu", ("confirm_username", account), ("recharge_amount", "110"), ("channel_id", ""));
                var f = HandOff(body, bb["TransferURL"] + "/PayTransferBank.aspx");
                // The amount is formatted with two decimals (110 becomes "110.00"), and p9_url
                // carries the gateway row's PayBackURL.
                Assert.Equal(new[] { bb["MerNo"], "110.00", bb["PayBackURL"], bb["AuthorizationURL"] }, new[] { f["p3_bn"], f["p6_amount"], f["p9_url"], f["postUrl"] });
                // Ordinal order puts p10_reply, p11_mode and p12_ver before p1_md, because '0' and
                // '1' sort before '_'. The signed order is therefore p10, p11, p12, p1, p2 and so
                // on, not the numeric order.
                string source = Sorted(f, "p1_md", "p2_xn", "p3_bn", "p4_pd", "p5_name", "p6_amount", "p7_cr", "p8_ex", "p9_url", "p10_reply", "p11_mode", "p12_ver");
                // Unlike ZF, this signature is compared without lowercasing.
                Assert.Equal(Md5(source + "key=" + bb["KeyValue"]), f["sign"]);
                AssertOrder(account, f["p2_xn"], 3, 110m, 1m);
            });
        }

        [Fact]
        public async Task R3_THK_HandsASignedOrderToTheGateway()
        {
            var (site, account) = await Player();
            // THK is not switched through RechargeConfig. Its merchant number, URLs and key come
            // from Setting values, and its form fields carry the thc_ prefix.
            var (_, body, _) = await site.Post("/UserCenter/PartialBanktransferTongHui41", ("thc_confirm_username", account), ("thc_recharge_amount", "120"));
            var f = HandOff(body, Setting("TongHuiKa_transferurl") + "/PayTransferBank.aspx");
            // notify_url is the payback setting with /PayCallBack/TongHuiKaCallBack appended, and
            // return_url is this site's own TongHuiKaResult page.
            Assert.Equal(new[] { Setting("TongHuiKa_MerNo"), "120.00", Setting("TongHuiKa_payback_url") + "/PayCallBack/TongHuiKaCallBack", Site.Url + "/UserCenter/TongHuiKaResult" },
                new[] { f["merchant_code"], f["order_amount"], f["notify_url"], f["return_url"] });
            // The sixteen fields are sorted ordinally with empty ones dropped, then "key=" and the
            // TongHuiKa_Key setting are appended.
            string source = Sorted(f, "bank_code", "customer_ip", "customer_phone", "input_charset", "merchant_code", "notify_url", "order_amount", "order_no",
                "order_time", "pay_type", "product_name", "product_num", "receive_address", "req_referer", "return_params", "return_url");
            Assert.Equal(Md5(source + "key=" + Setting("TongHuiKa_Key")), f["sign"]);
            AssertOrder(account, f["order_no"], 3, 120m, 1m);
        }

        [Fact]
        public async Task R3_QYF_RedirectsASignedOrderToTheGateway()
        {
            var (site, account) = await Player();
            // QYF answers with an HTTP redirect, not a hand-off script, so the signed fields are
            // read from the Location header.
            var (status, _, location) = await site.Post("/UserCenter/PartialBanktransferQianyifu", ("qyf_confirm_username", account), ("qyf_recharge_amount", "130"), ("bankid", "962"));
            Assert.Equal(HttpStatusCode.Redirect, status);
            // The redirect must go straight to the authorization URL setting followed by the query
            // string.
            Assert.StartsWith(Setting("QianYiFu_authorizationURL") + "?", location);
            var f = HttpUtility.ParseQueryString(location.Substring(location.IndexOf('?') + 1));
            Assert.Equal(new[] { Setting("QianYiFu_UserID"), "130", Setting("QianYiFu_hrefurl") + "/UserCenter/QianYiFuResult", Setting("QianYiFu_url") + "/PayCallBack/QianYiFuBankCallBack", "962" },
                new[] { f["userid"], f["money"], f["hrefurl"], f["url"], f["bankid"] });
            // The QYF signature uses four fields in this fixed, unsorted order. bankid is the
            // posted value 962, and the result is lowercased.
            Assert.Equal(Md5($"userid={f["userid"]}&orderid={f["orderid"]}&bankid=962&keyvalue={Setting("QianYiFu_Key")}").ToLower(), f["sign"]);
            AssertOrder(account, f["orderid"], 3, 130m, 1m);
        }

        [Fact]
        public async Task R3_JFT_HandsAnOrderSignedWithItsTwentyFourHourTime()
        {
            var (site, account) = await Player();
            var (_, body, _) = await site.Post("/UserCenter/PartialBanktransferJunFuTong", ("jft_confirm_username", account), ("jft_recharge_amount", "140"), ("jft_paymethod", "1"));
            var f = HandOff(body, Setting("JunFuTong_transferurl") + "/PayTransferBank.aspx");
            // p17_customip is expected to be the loopback address with underscores in place of the
            // dots, and p14_customname is the player's account.
            Assert.Equal(new[] { Setting("JunFuTong_MerNo"), "140.00", Site.Url + "/UserCenter/JunFuTongResult", Setting("JunFuTong_payback_url") + "/PayCallBack/JunFuTongBankCallBack", "1", account, "127_0_0_1" },
                new[] { f["p1_usercode"], f["p3_money"], f["p4_returnurl"], f["p5_notifyurl"], f["p9_paymethod"], f["p14_customname"], f["p17_customip"] });
            // The order time goes into the signature: it must be the clock's, on the 24-hour dial.
            Assert.True(Math.Abs((DateTime.ParseExact(f["p6_ordertime"], "yyyyMMddHHmmss", null) - DateTime.Now).TotalMinutes) < 2, f["p6_ordertime"]);
            // Only the six values are joined with '&', without names. The key is appended with no
            // separator, and the result is compared without lowercasing.
            Assert.Equal(Md5(string.Join("&", f["p1_usercode"], f["p2_order"], f["p3_money"], f["p4_returnurl"], f["p5_notifyurl"], f["p6_ordertime"]) + Setting("JunFuTong_Key")), f["p7_sign"]);
            AssertOrder(account, f["p2_order"], 3, 140m, 1m);
        }

        [Fact]
        public async Task R3_GatewaysRefuseWhenSwitchedOffTooSmallOrForAnUnknownAccount()
        {
            // One account is used for every refusal. The final Orders check proves that no refused
            // request wrote a row.
            var (site, account) = await Player();
            await WithGateway("YB", 0, async () =>
            {
                // With only YB on, the HX action must refuse because HX is switched off.
                var (_, page, _) = await site.Post("/UserCenter/PartialBanktransferHuanXun", ("confirm_username", account), ("recharge_amount", "50"), ("channel_id", ""));
                Assert.Contains("环讯网银充值没有启用", page);
                (_, page, _) = await site.Post("/UserCenter/PartialBanktransfer", ("confirm_username", account), ("recharge_amount", "9"), ("channel_id", ""));
                // An amount of 9 must be refused with a message that names the BanktransferMin
                // setting.
                Assert.Contains("充值金额不能少于" + Setting("BanktransferMin"), page);
                (_, page, _) = await site.Post("/UserCenter/PartialBanktransfer", ("confirm_username", "nobody" + Guid.NewGuid().ToString("N")), ("recharge_amount", "50"), ("channel_id", ""));
                // A random account name that cannot exist must be refused even when everything
                // else is valid.
                Assert.Contains("充值的游戏帐号不存在", page);
            });
            await WithGateway("BB", 0, async () =>
            {
                // BB refuses amounts with a fraction, such as 50.5.
                var (_, page, _) = await site.Post("/UserCenter/PartialBanktransferBiBiZhiFu", ("confirm_username", account), ("recharge_amount", "50.5"), ("channel_id", ""));
                Assert.Contains("充值金额应为整数，例如100，不要包含小数点", page);
            });
            // The JFT action is not switched through WithGateway, and it refuses with a bare alert
            // script. The whole body must equal that script, with the WangYinMin setting in the
            // message.
            var (_, alert, _) = await site.Post("/UserCenter/PartialBanktransferJunFuTong", ("jft_confirm_username", account), ("jft_recharge_amount", "9"), ("jft_paymethod", "1"));
            Assert.Equal("<script>alert('充值金额不能少于" + Setting("WangYinMin") + "');window.close();</script>", alert);
            (_, alert, _) = await site.Post("/UserCenter/PartialBanktransferTongHui41", ("thc_confirm_username", account), ("thc_recharge_amount", "12.5"));
            Assert.Equal("<script>alert('充值金额精确到元，例如：10');window.close();</script>", alert);
            Assert.Equal(0, Orders(account));
        }

        [Fact]
        public async Task R4_YBCard_HandsTheSignedCardToTheGateway()
        {
            var (site, account) = await Player();
            // Types 1 rows hold the card gateways, so WithGateway switches on only the YB card
            // row.
            var card = Db.Gateway("YB", 1);
            await WithGateway("YB", 1, async () =>
            {
                var (_, body, _) = await site.Post("/UserCenter/PartialCardPay", ("card_confirm_username", account), ("card_recharge_select_amount", "100"),
                    ("channel_token", "SZX"), ("card_cardnum", "1234567890"), ("card_cardpwd", "9876543210"));
                var f = HandOff(body, card["TransferURL"] + "/PayYeepayCard.aspx");
                // The card number and password are passed through unchanged, p4_verifyAmt must be
                // "true" and pa7_cardAmt repeats the amount.
                Assert.Equal(new[] { "ChargeCardDirect", card["MerNo"], "100", "true", card["PayBackURL"], account, "100", "1234567890", "9876543210", "SZX" },
                    new[] { f["p0_Cmd"], f["p1_MerId"], f["p3_Amt"], f["p4_verifyAmt"], f["p8_Url"], f["pa_MP"], f["pa7_cardAmt"], f["pa8_cardNo"], f["pa9_cardPwd"], f["pd_FrpId"] });
                // The card hmac is recomputed over seventeen fields in this fixed order, so any
                // change to the set or order of fields breaks the match.
                Assert.Equal(Db.HmacMd5(card["KeyValue"], new[] { "p0_Cmd", "p1_MerId", "p2_Order", "p3_Amt", "p4_verifyAmt", "p5_Pid", "p6_Pcat", "p7_Pdesc", "p8_Url", "pa_MP",
                    "pa7_cardAmt", "pa8_cardNo", "pa9_cardPwd", "pd_FrpId", "pr_NeedResponse", "pz_userId", "pz1_userRegTime" }.Select(n => f[n]).ToArray()), f["hmac"]);
                // A 神州行 (SZX) card is worth its amount less the channel's 4% fee.
                AssertOrder(account, f["p2_Order"], 1, 100m, 0.96m);

                // Without a transfer page the order stays and the recharge page comes back.
                Db.Exec("CXGameUserDB", "UPDATE RechargeConfig SET TransferURL = '' WHERE ID = @id", ("@id", card["ID"]));
                // The try/finally puts TransferURL back even if the second post fails. This
                // happens before WithGateway's own restore of Isable.
                try
                {
                    (_, body, _) = await site.Post("/UserCenter/PartialCardPay", ("card_confirm_username", account), ("card_recharge_select_amount", "100"),
                        ("channel_token", "SZX"), ("card_cardnum", "1234567890"), ("card_cardpwd", "9876543210"));
                    // With an empty TransferURL the action renders the recharge page again, with
                    // its card form, instead of a hand-off.
                    Assert.Contains("action=\"/UserCenter/PartialCardPay\"", body);
                }
                finally
                {
                    // The restored value is the TransferURL read into card before the update.
                    Db.Exec("CXGameUserDB", "UPDATE RechargeConfig SET TransferURL = @u WHERE ID = @id", ("@u", card["TransferURL"]), ("@id", card["ID"]));
                }
            });
        }

        [Fact]
        public async Task R4_BFCard_HandsTheSignedCardOrderToTheGateway()
        {
            var (site, account) = await Player();
            var card = Db.Gateway("BF", 1);
            await WithGateway("BF", 1, async () =>
            {
                // channel_token 3 must come back as PayID, and a card amount of 50 becomes
                // OrderMoney 5000 (hundredths).
                var (_, body, _) = await site.Post("/UserCenter/PartialBaoFuCardPay", ("card_confirm_username", account), ("card_cardamount", "50"), ("channel_token", "3"));
                var f = HandOff(body, card["TransferURL"] + "/PayTransferBank.aspx");
                Assert.Equal(new[] { card["MerNo"], "3", "5000", account, card["ReturnURL"], card["PayBackURL"], card["AuthorizationURL"] },
                    new[] { f["MemberID"], f["PayID"], f["OrderMoney"], f["UserName"], f["PageUrl"], f["ReturnUrl"], f["postUrl"] });
                Assert.Equal(BaoFuSign(f, card["KeyValue"]), f["Md5Sign"]);
                // A BF card order is credited 80% of its amount.
                AssertOrder(account, f["TransID"], 1, 50m, 0.8m);
            });
            // After WithGateway restores the Types 1 rows, the BF card action must refuse. The
            // test therefore expects the BF card row to be off in the database's resting state.
            var (_, page, _) = await site.Post("/UserCenter/PartialBaoFuCardPay", ("card_confirm_username", account), ("card_cardamount", "50"), ("channel_token", "3"));
            Assert.Contains("宝付卡充值没有启用", page);
        }

        [Fact]
        public async Task R5_ReturnPagesShowTheOutcomeTheyAreGiven()
        {
            // Return pages are checked without logging in, so a fresh Site with no session is
            // used.
            var site = new Site();
            // Loads the page and checks that each text appears somewhere in it; the order of the
            // texts is not checked.
            async Task Shows(string path, params string[] texts)
            {
                string page = await site.Page(path);
                foreach (string text in texts)
                    Assert.Contains(text, page);
            }
            // Succeed=88 must show success with the bill number and amount, while any other code,
            // such as 11, shows a failure that names that code.
            await Shows("/UserCenter/PayResult?Succeed=88&Amount=50&BillNo=SQ1", "支付成功", "SQ1", "50");
            await Shows("/UserCenter/PayResult?Succeed=11&Amount=50&BillNo=SQ1", "支付失败 错误号11");
            await Shows("/UserCenter/QianYiFuResult?orderid=qyf1&money=30&returncode=1", "订单支付成功!", "qyf1", "30");
            await Shows("/UserCenter/QianYiFuResult?orderid=qyf1&money=30&returncode=2", "订单支付失败：returncode=2");
            await Shows("/UserCenter/JunFuTongResult?p2_order=JFT1&p3_money=40.00&p4_status=1", "订单支付成功!", "JFT1", "40.00");
            await Shows("/UserCenter/JunFuTongResult?p2_order=JFT1&p3_money=40.00&p4_status=0", "订单支付失败：p4_status=0");
            await Shows("/UserCenter/CardPayResult?msg=%E5%85%85%E5%80%BC%E6%88%90%E5%8A%9F&orid=YB1&amt=100", "充值成功", "YB1", "100");
            await Shows("/UserCenter/TongHuiKaResult?trade_status=paying&order_no=THK1&order_amount=20.00", "交易中!", "THK1", "20.00");
            await Shows("/UserCenter/TongHuiKaResult?trade_status=failed&order_no=THK1&order_amount=20.00", "交易失败!");
            // The HX outcome is taken from the path segment (1 or 2), not from the query string.
            await Shows("/UserCenter/HXPayResult/1?billno=HX1", "订单提交成功!", "HX1");
            await Shows("/UserCenter/HXPayResult/2?billno=HX1", "订单提交失败!");
            await Shows("/UserCenter/GuoFuBaoPayResult?r=1&merOrderNum=GFB1&tranAmt=80", "订单提交成功!", "GFB1", "80");
            await Shows("/UserCenter/GuoFuBaoPayResult?r=0&merOrderNum=GFB1&tranAmt=80", "订单提交失败!");
            await Shows("/UserCenter/BiBiZhiFuPayResult?s=1&orderId=BB1&amount=110.00", "支付成功", "BB1", "110.00");
            await Shows("/UserCenter/BiBiZhiFuPayResult?s=0&orderId=BB1&amount=110.00", "支付失败");
            // FactMoney is in hundredths, so 7050 must be shown as 70.5. Md5Sign is not a valid
            // signature, yet both pages must still show the outcome.
            string bf = "MemberID=1&TerminalID=2&TransID=bf1&ResultDesc=01&FactMoney=7050&AdditionalInfo=&SuccTime=20240501&Md5Sign=x";
            await Shows("/UserCenter/BaoFuPayResult?Result=1&" + bf, "支付成功", "bf1", "70.5");
            // Result=0 must show a failure that includes ResultDesc, here 01.
            await Shows("/UserCenter/BaoFuCardPayResult?Result=0&" + bf, "支付失败：01", "bf1", "70.5");
            await Shows("/UserCenter/RBPayResult", "<title>充值结果</title>");
            // HuiChaoPayResult receives its fields as a form post rather than a query string.
            var (_, page, _) = await site.Post("/UserCenter/HuiChaoPayResult", ("BillNo", "HC1"), ("Amount", "60"));
            Assert.Contains("订单提交成功!", page);
            Assert.Contains("HC1", page);
        }

        [Fact]
        public async Task R5_SignedReturnPagesCheckTheSignature()
        {
            var site = new Site();
            var sq = Db.Gateway("SQ", 0);
            // The SQ return signature covers Succeed=88 in place of the ReturnURL that the
            // hand-off signs, and it ends with the MD5 of the key.
            string sqSign = Md5($"Amount=90&BillNo=SQ9&MerNo={sq["MerNo"]}&Succeed=88&{Md5(sq["KeyValue"])}");
            Assert.Contains("订单提交成功", await site.Page($"/UserCenter/SQPayResult?MerNo={sq["MerNo"]}&BillNo=SQ9&Amount=90&Succeed=88&MD5info={sqSign}"));
            // The same signature with the amount changed from 90 to 900 must be rejected.
            Assert.Contains("验证失败", await site.Page($"/UserCenter/SQPayResult?MerNo={sq["MerNo"]}&BillNo=SQ9&Amount=900&Succeed=88&MD5info={sqSign}"));

            var zfRow = Db.Gateway("ZF", 0);
            // These fields are listed already in ordinal order, so concatenating them as given
            // matches the sorted form the gateway signs.
            var zf = new (string Name, string Value)[] { ("interface_version", "V3.0"), ("merchant_code", zfRow["MerNo"]), ("order_amount", "100.00"),
                ("order_no", "ZF9"), ("order_time", "2024-05-01 10:00:00"), ("trade_no", "T9"), ("trade_status", "SUCCESS") };
            // The ZF return signature is lowercased, like the ZF hand-off signature.
            string zfSign = Md5(string.Concat(zf.Select(p => p.Name + "=" + p.Value + "&")) + "key=" + zfRow["KeyValue"]).ToLower();
            var (_, page, _) = await site.Post("/UserCenter/ZhiFuPayResult", zf.Append(("sign", zfSign)).ToArray());
            Assert.Contains("订单提交成功", page);
            Assert.Contains("ZF9", page);
            (_, page, _) = await site.Post("/UserCenter/ZhiFuPayResult", zf.Select(p => p.Name == "order_amount" ? (p.Name, "1000.00") : p).Append(("sign", zfSign)).ToArray());
            Assert.Contains("验证失败", page);
        }
    }
}
