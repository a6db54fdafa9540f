/*
 * Serves the mobile pages of a game site: account recharge through several payment channels, pages
 * that show each channel's payment result, activity pages, a score-selling trade page and a small
 * user centre. Every recharge POST action follows the same path. It checks the amount, builds an
 * OnLineOrder and calls AddOrder. Only when AddOrder returns 0 does it build and sign that
 * channel's request around the new order ID and send the browser to the gateway, either directly
 * or through a transfer page. Any failure redirects back to BankPay with an error text.
 * Activity_Index, TradeMall_Index and Center_Index look the user up by userid and password and
 * store the result with UserCenterManage.SaveService. The other activity, trade and centre actions
 * read that session through IsLogin, GetUserCenter and GetUserID, so one of those three must be
 * called first. Most activity pages build HTML strings in code and pass them to the view through
 * ViewData.
 */
using System;
using System.Collections.Generic;
using System.Configuration;
using System.Data;
using System.Data.SqlClient;
using System.IO;
using System.Net.Json;
using System.Text;
using System.Web;
using System.Web.Mvc;
using System.Web.Security;
using com.jubaopay.Util;
using Common;
using DBUtility;
using Model.CXGameUserDB;
using WebSite_NorriNia.Models.PayForm;
using JaldeTra.Filters;
using JaldeTra.Models;
using JaldeTra.Models.Partial;
using JaldeTra.Models.PayForm;
using JaldeTra.Models.PayForm.YeepayHelper;

namespace JaldeTra.Controllers
{
    /// <summary>
    /// All recharge actions in this controller share GetRechargeConfig, which loads a channel's
    /// settings by code, and AddOrder, which records the pending order. The activity and centre
    /// actions share the UserCenterManage session.
    /// </summary>
    public class WapController : BaseController
    {
        #region 充值
        /// <summary>
        /// This is the recharge form, and also the landing page for every failed recharge POST,
        /// which redirects here with userid, account and error as query values. If userid is
        /// missing or account is empty, the incoming error is replaced by a read-failure message
        /// and uid and account are left unset, so the view gets no user to recharge for.
        /// </summary>
        public ActionResult BankPay(int? userid, string account, string error)
        {
            // The same name is used as the view to render and as the paychannelWap value, so
            // renaming the view means changing this one string.
            string PayPage = "Pay";
            if (userid == null || string.IsNullOrEmpty(account))
            {
                error = "用户信息读取错误，请重试!";
            }
            else
            {
                ViewData["uid"] = userid.Value;
                ViewData["account"] = account;
            }

            ViewData["paychannelWap"] = PayPage;
            ViewData["error"] = error;
            // minmoney is the same ProcessManage.BanktransferMin threshold that every recharge
            // POST action checks, so the form and the server agree on the lower bound.
            ViewData["minmoney"] = ProcessManage.BanktransferMin;
            return View(PayPage);
        }


        /// <summary>
        /// This is the YB channel. Decimal amounts are accepted here, and payment is sent as a
        /// redirect to a URL that carries an AES-encrypted, RSA-signed JSON request. Every redirect
        /// reads puserid.Value, so a post without puserid throws before any error page can be
        /// shown.
        /// </summary>
        [HttpPost]
        public ActionResult BankPayForm(string accounts_input, string amount_input, string channel_id, int? puserid)
        {
            ViewData["minmoney"] = ProcessManage.BanktransferMin;
            ViewData["uid"] = puserid;
            ViewData["account"] = accounts_input;
            decimal _amount_parse;
            // TryParse rejects text that is not a number before Convert.ToDecimal runs below,
            // which would otherwise throw a FormatException. For example, "12.5" passes and
            // "12,5a" goes back to BankPay.
            if (!decimal.TryParse(amount_input, out _amount_parse))
            {
                return RedirectToAction("BankPay", new { userid = puserid.Value, account = accounts_input, error = "充值金额不正确" });
            }
            // The comparison is strict, so an amount equal to the minimum passes. With a minimum
            // of 10, "10" is accepted and "9.99" redirects with the minimum in the message.
            if (ProcessManage.BanktransferMin > Convert.ToDecimal(amount_input))
            {
                return RedirectToAction("BankPay", new { userid = puserid.Value, account = accounts_input, error = "充值金额不能少于" + ProcessManage.BanktransferMin });
            }

            // The channel counts as open only when the returned config has the name "YB" and
            // Isable is not 1. The code reads payMode.Name without a null check, so
            // GetRechargeConfig must return an object even for an unknown channel.
            var payMode = GetRechargeConfig("YB", 2);
            if (string.IsNullOrEmpty(payMode.Name) || payMode.Name != "YB" || payMode.Isable == 1)
            {
                return RedirectToAction("BankPay", new { userid = puserid.Value, account = accounts_input, error = "易宝充值没有开启" });
            }

            try
            {
                // This order record is what the later callback and result pages look up by
                // OrderID, so the ID must be created before any gateway parameter is built.
                OnLineOrder Order = new OnLineOrder();
                Order.ShareID = 20;
                Order.OrderID = CreateOrder.GetOrderIDByPrefix("YB");
                Order.OperUserID = puserid.Value;
                Order.Accounts = accounts_input;
                Order.CardTotal = 1;
                Order.CardTypeID = 0;
                Order.OrderAmount = Convert.ToDecimal(amount_input);
                // CardGold is the amount converted by ToInLong, turned into text and parsed back
                // into an Int64. The scale of ToInLong is whatever that extension applies.
                Order.CardGold = Int64.Parse(Convert.ToDecimal(amount_input).ToInLong().ToString());
                Order.IPAddress = ProcessManage.UIP();
                string errorMessage = string.Empty;
                // Only a result of 0 continues to the gateway. Any other value skips the whole
                // block and ends in the generic server-error redirect at the bottom of the method.
                int result = AddOrder(Order, out errorMessage, false);
                if (result == 0)
                {

                    string P3_Url = APIURLConfig.payMobilePrefix;
                    string P4_Url = APIURLConfig.webpayURI;
                    string p1_MerId = Config.merchantAccount;
                    string merchantPublicKey = Config.merchantPublickey;
                    string merchantPrivateKey = Config.merchantPrivatekey;
                    string yeepayPublicKey = Config.yibaoPublickey;
                    // A fresh AES key is made for each request. The JSON request is encrypted with
                    // it further down, and the key itself is encrypted with the YB public key, so
                    // the two values sent as data and encryptkey always belong together.
                    string aesKey = AES.GenerateAESKey();
                    StringBuilder sb = new StringBuilder();
                    sb.Append(DateTime.Now + "\n");
                    // The gateway amount is in hundredths of the order amount, and the int cast
                    // drops anything smaller. For example, 12.34 becomes 1234 and 12.345 also
                    // becomes 1234.
                    int amt = (int)(Order.OrderAmount * 100); ;   //几分钱 [long int]
                    int cur = 156;     //交易币种 固定156 
                    // The user identity is the numeric user ID written directly before the account
                    // text. For example, user 1005 with account "abc" becomes "1005abc".
                    string identityid = Order.OperUserID + Order.Accounts;      //用户标识
                    int identitytype = 2;       //用户标识类型 0.用户id  1.手机号 2.邮箱 3.用户名 
                    string orderid = Order.OrderID;     //订单号  [a-z,A-Z,_,-,0-9]
                    int ordexpdate = 60;
                    string productcatalog = payMode.TerminalID;     //商品类别码
                    string productdesc = "账户充值";    //商品描述
                    string productname = "账户充值";    //商品名称

                    // transtime is whole seconds between the local DateTime.Now and 1970-01-01,
                    // cast to int. No time zone conversion is done, so the value follows the
                    // server clock's local time.
                    DateTime dd = DateTime.Now;
                    DateTime d1970 = new DateTime(1970, 1, 1);
                    TimeSpan tt = dd.Subtract(d1970);
                    double s = tt.TotalSeconds;
                    int transtime = (int)s;
                    string userip =ProcessManage.UIP();    //玩家IP  
                    int terminaltype = 1; //终端类型 0:IMEI, 1:MAC, 2:UUID  3:other   其它类型请先联系易宝

                    // The braces around each assignment below are only scope blocks. terminalid is
                    // a fixed value, and the two callback URLs come from the channel config:
                    // PayBackURL is the server notification address and WapReturnURL is where the
                    // browser comes back.
                    string terminalid;     //终端标识码
                    {
                        terminalid = "AC-59-DC-53-C2-24";  //IMEI或者MAC或者UUID的号【必须】

                    }

                    string paytypes;       //支付方式组合
                    {
                        paytypes = "1|2";    //"1|2" 支付类型 1:余额支付 2:网银支付 3:信用卡支付
                    }

                    string callbackurl;
                    {
                        callbackurl = payMode.PayBackURL;
                    }
                    string fcallbackurl;
                    {
                        fcallbackurl = payMode.WapReturnURL;
                    }
                    // The browser's User-Agent is sent as userua. It is part of the signed
                    // parameters, so it must be read from this same request.
                    string ua = base.Request.UserAgent;
                    // The SortedDictionary keeps the parameters ordered by key, so handleRSA signs
                    // them, and the serializer writes them, in one fixed order no matter what
                    // order the Add calls are in.
                    SortedDictionary<string, object> reqParams = new SortedDictionary<string, object>();
                    reqParams.Add("merchantaccount", p1_MerId);
                    reqParams.Add("amount", amt);
                    reqParams.Add("currency", cur);
                    reqParams.Add("identityid", identityid);
                    reqParams.Add("identitytype", identitytype);
                    reqParams.Add("orderid", orderid);
                    reqParams.Add("orderexpdate", ordexpdate);
                    reqParams.Add("productcatalog", productcatalog);
                    reqParams.Add("productdesc", productdesc);
                    reqParams.Add("productname", productname);
                    reqParams.Add("transtime", transtime);
                    reqParams.Add("userip", userip);
                    reqParams.Add("terminaltype", terminaltype);
                    reqParams.Add("terminalid", terminalid);
                    reqParams.Add("callbackurl", callbackurl);
                    reqParams.Add("fcallbackurl", fcallbackurl);
                    reqParams.Add("userua", ua);
                    reqParams.Add("paytypes", paytypes);
                    // The signature covers every parameter added above and is added only
                    // afterwards, so it does not sign itself. Any parameter added after this line
                    // would go to the gateway unsigned.
                    string sign = EncryptUtil.handleRSA(reqParams, merchantPrivateKey);
                    reqParams.Add("sign", sign);
                    // The JSON, now including sign, is what gets AES-encrypted. The gateway
                    // receives only the encrypted text, never the plain parameters.
                    string reqstr = Newtonsoft.Json.JsonConvert.SerializeObject(reqParams);
                    string encryptjsonReqs = AES.Encrypt(reqstr, aesKey);
                    string encryStr = RSAFromPkcs8.encryptData(aesKey, yeepayPublicKey, "UTF-8");
                    // data and encryptkey are URL-encoded because encrypted output can contain
                    // characters such as '+', '/' and '='. merchantaccount is sent in plain text
                    // next to them.
                    string auqParms = "data=" + HttpUtility.UrlEncode(encryptjsonReqs) + "&encryptkey=" + HttpUtility.UrlEncode(encryStr) + "&merchantaccount=" + p1_MerId;
                    // The final address is payMobilePrefix, then webpayURI, then the query string.
                    // The two config parts must join without a missing or doubled slash.
                    string yburl = P3_Url + P4_Url + "?" + auqParms;
                    return Redirect(yburl);
                }
            }
            catch (Exception ex)
            {
                // Any exception in the order or signing steps is written to App_Data/err1.txt.
                // FileMode.Create replaces the file each time, so it holds only the latest
                // failure, and the method then falls through to the generic error redirect.
                FileStream fs1 = new FileStream(Server.MapPath("~/App_Data/err1.txt"), FileMode.Create);
                byte[] data = System.Text.Encoding.Default.GetBytes(ex.ToString());
                fs1.Write(data, 0, data.Length);
                fs1.Flush();
                fs1.Close();
            }
            return RedirectToAction("BankPay", new { userid = puserid.Value, account = accounts_input, error = "服务器错误 请稍后再试" });
        }

        /// <summary>
        /// This is the YB browser return page. It needs both data and encryptkey in the query
        /// string, passes them to YJPayUtil.checkYbCallbackResult, and reads the returned string as
        /// a YBCallBack JSON object to show status, order and amount.
        /// </summary>
        public ActionResult ResultYB()
        {
            try
            {
                if (Request.QueryString["data"] == null || Request.QueryString["encryptkey"] == null)
                {
                    return Content("参数不正确！");
                }
                string data = Request.QueryString["data"].ToString();
                string encryptKey = Request.QueryString["encryptkey"].ToString();
                string result = YJPayUtil.checkYbCallbackResult(data, encryptKey);
                var serializer = new System.Web.Script.Serialization.JavaScriptSerializer();
                var callback = serializer.Deserialize<YBCallBack>(result);
                // The decoded callback text overwrites App_Data/errYB.txt on every successful
                // return, so the file holds only the most recent callback.
                FileStream fs1 = new FileStream(Server.MapPath("~/App_Data/errYB.txt"), FileMode.Create);
                byte[] resultBytes = System.Text.Encoding.Default.GetBytes(result);
                fs1.Write(resultBytes, 0, resultBytes.Length);
                fs1.Flush();
                fs1.Close();
                // status 1 shows success, and any other value shows the failure text.
                ViewData["status"] = callback.status == 1 ? "支付成功" : "支付失败 错误号";
                ViewData["orderid"] = callback.orderid;
                // The amount is divided by 100, which reverses the hundredths scaling applied in
                // BankPayForm. For example, 1234 is shown as 12.34 when amount is a decimal type.
                ViewData["amount"] = (callback.amount / 100);
                return View("PayResult");
            }
            catch (Exception ex)
            {
                // A missing or unreadable payload, or a deserialisation error, lands here. The
                // exception replaces the content of App_Data/err.txt and the user gets a plain
                // failure text instead of the result view.
                FileStream fs1 = new FileStream(Server.MapPath("~/App_Data/err.txt"), FileMode.Create);
                byte[] data = System.Text.Encoding.Default.GetBytes(ex.ToString());
                fs1.Write(data, 0, data.Length);
                fs1.Flush();
                fs1.Close();
                return Content("支付失败！");
            }
        }

        #region 聚宝
        /// <summary>
        /// This is the JB channel. Only whole-number amounts are accepted. A JubaoPay object builds
        /// an encrypted message and a signature, and the browser is sent to a transfer page that
        /// receives them as query parameters.
        /// </summary>
        [HttpPost]
        public ActionResult BankPayFormJB(int? puserid, string accounts_input, string amount_input)
        {
            ViewData["minmoney"] = ProcessManage.BanktransferMin;
            ViewData["uid"] = puserid;
            ViewData["account"] = accounts_input;

            int _amount_parse;
            // int.TryParse rejects decimals, so "100.5" fails with the whole-number message. It
            // also fails on null or empty input, so the empty check below is reached only with a
            // parsed number.
            bool success = int.TryParse(amount_input, out _amount_parse);
            if (!success)
            {
                return RedirectToAction("BankPay", new { userid = puserid.Value, account = accounts_input, error = "充值金额不正确,请输入整数" });
            }

            if (string.IsNullOrEmpty(amount_input))
            {
                return RedirectToAction("BankPay", new { userid = puserid.Value, account = accounts_input, error = "充值金额不正确" });
            }
            if (ProcessManage.BanktransferMin > Convert.ToDecimal(amount_input))
            {
                return RedirectToAction("BankPay", new { userid = puserid.Value, account = accounts_input, error = "充值金额不能少于" + ProcessManage.BanktransferMin });
            }

            try
            {
                OnLineOrder Order = new OnLineOrder();
                Order.ShareID = 20;
                // The order ID prefix "JB" marks orders from this channel. The same ID is later
                // passed to the gateway as payid.
                Order.OrderID = CreateOrder.GetOrderIDByPrefix("JB");
                Order.OperUserID = puserid.Value;
                Order.Accounts = accounts_input;
                Order.CardTotal = 1;
                Order.CardTypeID = 0;
                Order.OrderAmount = Convert.ToDecimal(amount_input);
                Order.CardGold = Int64.Parse(Convert.ToDecimal(amount_input).ToInLong().ToString());
                Order.IPAddress = ProcessManage.UIP();

                string errorMessage = string.Empty;
                int result = AddOrder(Order, out errorMessage, false);
                if (result == 0)
                {
                    // The key folder from JB_KeyFolder is passed to the JubaoPay constructor. All
                    // setEncrypt calls must happen before interpret, and Message and Signature are
                    // read only after interpret, so this order must be kept.
                    JubaoPay jubao = new JubaoPay(ConfigurationManager.AppSettings["JB_KeyFolder"]);
                    jubao.setEncrypt("partnerid", ConfigurationManager.AppSettings["JB_MerNo"]);
                    jubao.setEncrypt("payid", Order.OrderID);
                    // The amount goes to the gateway as the decimal's default string, so an input
                    // of "100" is sent as "100".
                    jubao.setEncrypt("amount", Order.OrderAmount.ToString());
                    jubao.setEncrypt("payerName", Order.Accounts);
                    jubao.setEncrypt("goodsName", "cz");
                    jubao.setEncrypt("remark", "cz");
                    // Both URLs are built on the JB_Payback_Url base. The browser returns to
                    // JBPayResult in this controller, and the server notification goes to the
                    // PayCallBack controller's JBBankCallBack action.
                    jubao.setEncrypt("returnURL", ConfigurationManager.AppSettings["JB_Payback_Url"] + "/wap/JBPayResult");
                    jubao.setEncrypt("callBackURL", ConfigurationManager.AppSettings["JB_Payback_Url"] + "/PayCallBack/JBBankCallBack");
                    jubao.setEncrypt("payMethod", "WANGYIN"); //WANGYIN
                    jubao.interpret();

                    // JBForm gathers the four values the transfer page needs. CreateTransferParms
                    // turns its fields into the query string appended after
                    // PayJuBaoYunTransferBank.aspx.
                    JBForm forms = new JBForm();
                    forms.message = jubao.Message;
                    forms.postUrl = ConfigurationManager.AppSettings["JB_AuthorizationURL"];
                    forms.payMethod = jubao.getEncrypt("payMethod");
                    forms.signature = jubao.Signature;

                    string tansferURL = ConfigurationManager.AppSettings["JB_TransferURL"];
                    string redirectUrl = string.Format("{0}/PayJuBaoYunTransferBank.aspx?{1}", tansferURL, Common.PayBuilder.CreateTransferParms<JBForm>(forms));

                    return Redirect(redirectUrl);
                }
            }
            catch (Exception ex)
            {
                // Unlike the other channels, this handler opens its log with FileMode.Append and
                // puts a timestamp before each entry, so errjbcatch.txt grows over time. The
                // exception message is also passed to BankPay as the visible error.
                FileStream fs1 = new FileStream(Server.MapPath("~/App_Data/errjbcatch.txt"), FileMode.Append);
                byte[] data = System.Text.Encoding.Default.GetBytes(DateTime.Now.ToString() + ex.ToString());
                fs1.Write(data, 0, data.Length);
                fs1.Flush();
                fs1.Close();
                return RedirectToAction("BankPay", new { userid = puserid.Value, account = accounts_input, error = ex.Message });
            }
            // This is reached only when AddOrder returned a nonzero result.
            return RedirectToAction("BankPay", new { userid = puserid.Value, account = accounts_input, error = "服务器错误 请稍后再试" });
        }

        /// <summary>
        /// This is the JB browser return. When message is absent the view gets no mess, order or
        /// amt values. When present, the message is decrypted first and then checked against
        /// signature. On a failed check, payid and amount stay empty strings.
        /// </summary>
        public ActionResult JBPayResult()
        {
            string payid = "";
            string amount = "";
            string message = this.Request["message"];
            string signature = this.Request["signature"];

            if (message != null)
            {
                JubaoPay jubao = new JubaoPay(ConfigurationManager.AppSettings["JB_KeyFolder"]);
                jubao.decrypt(message);
                if (!jubao.verify(signature))
                {
                    this.ViewData["mess"] = "验证失败";
                }
                else
                {
                    payid = jubao.getEncrypt("payid");
                    amount = jubao.getEncrypt("amount");
                    this.ViewData["mess"] = "订单提交成功";
                }
                this.ViewData["order"] = payid;
                this.ViewData["amt"] = amount;
            }
            return View();
        }
        #endregion

        #region 币币支付

        /// <summary>
        /// This is the BB channel. Whole-number amounts only. It signs the twelve p-parameters with
        /// the channel key through EncryptionHelper.Sign and sends the browser to
        /// PayTransferBank.aspx on the configured transfer host.
        /// </summary>
        [HttpPost]
        public ActionResult BankPayFormBiBiZhiFu(string accounts_input, string amount_input, string channel_id, int? puserid)
        {
            int _amount_parse;
            bool success = int.TryParse(amount_input, out _amount_parse);
            if (!success)
            {
                return RedirectToAction("BankPay", new { userid = puserid.Value, account = accounts_input, error = "充值金额应为整数，例如100，不要包含小数点" });
            }
            ViewData["minmoney"] = ProcessManage.BanktransferMin;
            ViewData["uid"] = puserid;
            ViewData["account"] = accounts_input;
            if (string.IsNullOrEmpty(amount_input))
            {
                return RedirectToAction("BankPay", new { userid = puserid.Value, account = accounts_input, error = "充值金额不正确" });
            }
            if (ProcessManage.BanktransferMin > Convert.ToDecimal(amount_input))
            {
                return RedirectToAction("BankPay", new { userid = puserid.Value, account = accounts_input, error = "充值金额不能少于" + ProcessManage.BanktransferMin });
            }

            try
            {
                OnLineOrder Order = new OnLineOrder();
                Order.ShareID = 20;
                // Here the order is recorded before the BB config is read. When the channel turns
                // out to be unset, the redirect below reports it, but the order row already
                // exists.
                Order.OrderID = CreateOrder.GetOrderIDByPrefix("BB");
                Order.OperUserID = puserid.Value;
                Order.Accounts = accounts_input;
                Order.CardTotal = 1;
                Order.CardTypeID = 0;
                Order.OrderAmount = Convert.ToDecimal(amount_input);
                Order.CardGold = Int64.Parse(Convert.ToDecimal(amount_input).ToInLong().ToString());
                Order.IPAddress = ProcessManage.UIP();

                string errorMessage = string.Empty;
                int result = AddOrder(Order, out errorMessage, false);
                if (result == 0)
                {
                    var mMode = GetRechargeConfig("BB", 2);
                    if (mMode == null || string.IsNullOrEmpty(mMode.Name))
                    {
                        return RedirectToAction("BankPay", new { userid = puserid.Value, account = accounts_input, error = "不支持币付宝支付" });
                    }

                    _5dd.MerPay.Service.MerPayService mpservice = new _5dd.MerPay.Service.MerPayService(); //创建一个服务对象，管理呼叫的参数
                    // p6_amount goes through ToString("f2") and is then parsed as a double. For
                    // example, 100 becomes "100.00" and then 100.0.
                    _5dd.MerPay.Entity.MerPayParameter parameter = new _5dd.MerPay.Entity.MerPayParameter()
                    {
                        p1_md = "1",
                        p2_xn = Order.OrderID,
                        p3_bn = mMode.MerNo,
                        p4_pd = 1,
                        p5_name="cz",
                        p6_amount = double.Parse(Order.OrderAmount.ToString("f2")),
                        p7_cr = 1,
                        p8_ex = "cz",
                        p9_url = mMode.PayBackURL,
                        p10_reply = 1,
                        p11_mode = 1,
                        p12_ver = 1
                    };

                    // The signed dictionary holds p6_amount again as an "f2" string, so the signer
                    // sees "100.00" and not "100". The form built below must carry exactly the
                    // same strings, or the signature will not match.
                    Dictionary<string, object> parms = new Dictionary<string, object>();
                    parms.Add("p1_md", parameter.p1_md);
                    parms.Add("p2_xn", parameter.p2_xn);
                    parms.Add("p3_bn", parameter.p3_bn);
                    parms.Add("p4_pd", parameter.p4_pd);
                    parms.Add("p5_name", parameter.p5_name);
                    parms.Add("p6_amount", parameter.p6_amount.ToString("f2"));
                    parms.Add("p7_cr", parameter.p7_cr);
                    parms.Add("p8_ex", parameter.p8_ex);
                    parms.Add("p9_url", parameter.p9_url);
                    parms.Add("p10_reply", parameter.p10_reply);
                    parms.Add("p11_mode", parameter.p11_mode);
                    parms.Add("p12_ver", parameter.p12_ver);

                    // The signature is computed over the parameters above with the channel's
                    // KeyValue. The sign field is not included in the dictionary it signs.
                    var sigkey = _5dd.MerPay.Util.EncryptionHelper.Sign(parms, mMode.KeyValue);

                    // Each value is copied as the same text that went into parms. The numeric ones
                    // use ToString() and the amount uses "f2", which keeps the posted form
                    // consistent with what was signed.
                    JaldeTra.Models.PayForm.BiBiForm form = new JaldeTra.Models.PayForm.BiBiForm() {
                        p1_md = parameter.p1_md,
                        p2_xn = parameter.p2_xn,
                        p3_bn = parameter.p3_bn,
                        p4_pd = parameter.p4_pd.ToString(),
                        p5_name = parameter.p5_name,
                        p6_amount = parameter.p6_amount.ToString("f2"),
                        p7_cr = parameter.p7_cr.ToString(),
                        p8_ex = parameter.p8_ex,
                        p9_url = parameter.p9_url,
                        p10_reply = parameter.p10_reply.ToString(),
                        p11_mode = parameter.p11_mode.ToString(),
                        p12_ver = parameter.p12_ver.ToString(),
                        postUrl = mMode.AuthorizationURL,
                        sign = sigkey
                    };
               
                    // An empty TransferURL returns the "no recharge transfer configured" error. A
                    // null one throws on .Length, which the catch below turns into the generic
                    // server error.
                    string tansferURL = mMode.TransferURL;
                    if (tansferURL.Length > 0)
                    {
                        string content = PayBuilder.CreateTransferParms<JaldeTra.Models.PayForm.BiBiForm>(form);
                        string redirectUrl = string.Format("{0}/PayTransferBank.aspx?{1}", tansferURL, content);
                        return Redirect(redirectUrl);
                    }
                    else
                    {
                        return RedirectToAction("BankPay", new { userid = puserid.Value, account = accounts_input, error = "未设置充值中转" });
                    }
                }
                // This redirect shows the text AddOrder returned when it did not return 0.
                return RedirectToAction("BankPay", new { userid = puserid.Value, account = accounts_input, error = errorMessage });

            }
            catch (Exception ex)
            {
                // Exceptions overwrite App_Data/err1.txt, the same file the YB action uses, so the
                // file holds only the most recent failure from either channel.
                FileStream fs1 = new FileStream(Server.MapPath("~/App_Data/err1.txt"), FileMode.Create);
                byte[] data = System.Text.Encoding.Default.GetBytes(ex.ToString());
                fs1.Write(data, 0, data.Length);
                fs1.Flush();
                fs1.Close();
            }
            return RedirectToAction("BankPay", new { userid = puserid.Value, account = accounts_input, error = "服务器错误 请稍后再试" }); 
        }

        #endregion

        #region 智付
        /// <summary>
        /// This is the ZF channel. Whole-number amounts only. The channel config is checked before
        /// any order is created, and the request is signed with an MD5 over the non-empty form
        /// fields plus the channel key.
        /// </summary>
        [HttpPost]
        public ActionResult BankPayFormZhiFu(string accounts_input, string amount_input, string channel_id, int? puserid)
        {
            int _amount_parse;
            bool success = int.TryParse(amount_input, out _amount_parse);
            if (!success)
            {
                return RedirectToAction("BankPay", new { userid = puserid.Value, account = accounts_input, error = "充值金额应为整数，例如100，不要包含小数点" });
            }
            ViewData["minmoney"] = ProcessManage.BanktransferMin;
            ViewData["uid"] = puserid;
            ViewData["account"] = accounts_input;
            if (string.IsNullOrEmpty(amount_input))
            {
                return RedirectToAction("BankPay", new { userid = puserid.Value, account = accounts_input, error = "充值金额不正确" });
            }
            if (ProcessManage.BanktransferMin > Convert.ToDecimal(amount_input))
            {
                return RedirectToAction("BankPay", new { userid = puserid.Value, account = accounts_input, error = "充值金额不能少于" + ProcessManage.BanktransferMin });
            }

            var mMode = GetRechargeConfig("ZF", 2);
            if (mMode == null || string.IsNullOrEmpty(mMode.Name))
            {
                return RedirectToAction("BankPay", new { userid = puserid.Value, account = accounts_input, error = "不支持智付支付" });
            }

            try
            {
                OnLineOrder Order = new OnLineOrder();
                Order.ShareID = 20;
                // Orders from this channel use the prefix "ZFM", not the channel code "ZF".
                Order.OrderID = CreateOrder.GetOrderIDByPrefix("ZFM");
                Order.OperUserID = puserid.Value;
                Order.Accounts = accounts_input;
                Order.CardTotal = 1;
                Order.CardTypeID = 0;
                Order.OrderAmount = Convert.ToDecimal(amount_input);
                Order.CardGold = Int64.Parse(Convert.ToDecimal(amount_input).ToInLong().ToString());
                Order.IPAddress = ProcessManage.UIP();

                string errorMessage = string.Empty;
                int result = AddOrder(Order, out errorMessage, false);
                if (result == 0)
                {
                    //根据签名页WEB-SIGN支付接口
                    ZhiFuForm from = new ZhiFuForm();
                    // Fields set to an empty string here are skipped when the signature string is
                    // built below. To add a value to the request, it is enough to give the field a
                    // non-empty value.
                    from.bank_code = "";
                    from.client_ip = Order.IPAddress;
                    from.extend_param = "";
                    from.extra_return_param = "";
                    from.input_charset = "UTF-8";
                    from.interface_version = "V3.0";
                    from.merchant_code = mMode.MerNo;
                    from.notify_url = mMode.PayBackURL;
                    from.order_amount = Order.OrderAmount.ToString("F2");
                    from.order_no = Order.OrderID;
                    from.order_time = DateTime.Now.ToString("yyyy-MM-dd HH:mm:ss");
                    from.product_code = "";
                    from.product_desc = "";
                    from.product_name = "C001";
                    from.product_num = "";
                    from.redo_flag = "1";
                    from.return_url = mMode.WapReturnURL;
                    from.service_type = "direct_pay";
                    from.show_url = "";
                    from.sign_type = "MD5";

                    from.postUrl = mMode.AuthorizationURL;

                    string from_key = mMode.KeyValue;

                    // The signature string lists each non-empty field as name=value& in
                    // alphabetical order of field name, then ends with key=<KeyValue>. With the
                    // values set above it starts
                    // "client_ip=…&input_charset=UTF-8&interface_version=V3.0&merchant_code=…",
                    // because bank_code and extend_param are empty and are skipped.
                    StringBuilder prestr = new StringBuilder();
                    if (!string.IsNullOrEmpty(from.bank_code))
                    {
                        prestr.AppendFormat("bank_code={0}&", from.bank_code);
                    }
                    if (!string.IsNullOrEmpty(from.client_ip))
                    {
                        prestr.AppendFormat("client_ip={0}&", from.client_ip);
                    }
                    if (!string.IsNullOrEmpty(from.extend_param))
                    {
                        prestr.AppendFormat("extend_param={0}&", from.extend_param);
                    }
                    if (!string.IsNullOrEmpty(from.extra_return_param))
                    {
                        prestr.AppendFormat("extra_return_param={0}&", from.extra_return_param);
                    }
                    if (!string.IsNullOrEmpty(from.input_charset))
                    {
                        prestr.AppendFormat("input_charset={0}&", from.input_charset);
                    }
                    if (!string.IsNullOrEmpty(from.interface_version))
                    {
                        prestr.AppendFormat("interface_version={0}&", from.interface_version);
                    }
                    if (!string.IsNullOrEmpty(from.merchant_code))
                    {
                        prestr.AppendFormat("merchant_code={0}&", from.merchant_code);
                    }
                    if (!string.IsNullOrEmpty(from.notify_url))
                    {
                        prestr.AppendFormat("notify_url={0}&", from.notify_url);
                    }
                    if (!string.IsNullOrEmpty(from.order_amount))
                    {
                        prestr.AppendFormat("order_amount={0}&", from.order_amount);
                    }
                    if (!string.IsNullOrEmpty(from.order_no))
                    {
                        prestr.AppendFormat("order_no={0}&", from.order_no);
                    }
                    if (!string.IsNullOrEmpty(from.order_time))
                    {
                        prestr.AppendFormat("order_time={0}&", from.order_time);
                    }
                    if (!string.IsNullOrEmpty(from.product_code))
                    {
                        prestr.AppendFormat("product_code={0}&", from.product_code);
                    }
                    if (!string.IsNullOrEmpty(from.product_desc))
                    {
                        prestr.AppendFormat("product_desc={0}&", from.product_desc);
                    }
                    if (!string.IsNullOrEmpty(from.product_name))
                    {
                        prestr.AppendFormat("product_name={0}&", from.product_name);
                    }
                    if (!string.IsNullOrEmpty(from.product_num))
                    {
                        prestr.AppendFormat("product_num={0}&", from.product_num);
                    }
                    if (!string.IsNullOrEmpty(from.redo_flag))
                    {
                        prestr.AppendFormat("redo_flag={0}&", from.redo_flag);
                    }
                    if (!string.IsNullOrEmpty(from.return_url))
                    {
                        prestr.AppendFormat("return_url={0}&", from.return_url);
                    }
                    if (!string.IsNullOrEmpty(from.service_type))
                    {
                        prestr.AppendFormat("service_type={0}&", from.service_type);
                    }
                    if (!string.IsNullOrEmpty(from.show_url))
                    {
                        prestr.AppendFormat("show_url={0}&", from.show_url);
                    }
                    prestr.AppendFormat("key={0}", from_key);

                    // HashPasswordForStoringInConfigFile returns an upper-case hex MD5, and
                    // ToLower turns it into the lower-case form stored in sign. The order of the
                    // append blocks above must not change, or the digest changes.
                    string strSign = System.Web.Security.FormsAuthentication.HashPasswordForStoringInConfigFile(prestr.ToString(), "MD5").ToLower();

                    from.sign = strSign;

                    string tansferURL = mMode.TransferURL;
                    if (tansferURL.Length > 0)
                    {
                        // The whole form, including postUrl and sign, becomes the query string of
                        // PayTransferBank.aspx on the channel's transfer host.
                        string content = PayBuilder.CreateTransferParms<JaldeTra.Models.PayForm.ZhiFuForm>(from);
                        string redirectUrl = string.Format("{0}/PayTransferBank.aspx?{1}", tansferURL, content);
                        return Redirect(redirectUrl);
                    }
                    else
                    {
                        return RedirectToAction("BankPay", new { userid = puserid.Value, account = accounts_input, error = "未设置充值中转" });
                    }
                }
                return RedirectToAction("BankPay", new { userid = puserid.Value, account = accounts_input, error = errorMessage });

            }
            catch (Exception ex)
            {

                FileStream fs1 = new FileStream(Server.MapPath("~/App_Data/err1.txt"), FileMode.Create);
                byte[] data = System.Text.Encoding.Default.GetBytes(ex.ToString());
                fs1.Write(data, 0, data.Length);
                fs1.Flush();
                fs1.Close();
            }
            return RedirectToAction("BankPay", new { userid = puserid.Value, account = accounts_input, error = "服务器错误 请稍后再试" });
        }
        #endregion

        #endregion

        #region 千亿付
        /// <summary>
        /// This channel reads fields prefixed qyf_ and needs a whole-number amount from
        /// BanktransferMin to 99999 plus a bankid. Unlike the other channels it has no try/catch,
        /// and it answers an AddOrder failure with a script alert instead of a redirect.
        /// </summary>
        [HttpPost]
        public ActionResult PartialBanktransferQianyifu(int? qyf_puserid, string qyf_accounts_input, string qyf_amount_input, string bankid)
        {
            int _amount_parse;
            bool success = int.TryParse(qyf_amount_input, out _amount_parse);
            if (!success)
            {
                return RedirectToAction("BankPay", new { userid = qyf_puserid.Value, account = qyf_accounts_input, error = "充值金额精确到元，例如：10" });
            }
            // The upper bound is inclusive. 99999 passes and 100000 is rejected.
            if (_amount_parse > 99999)
            {
                return RedirectToAction("BankPay", new { userid = qyf_puserid.Value, account = qyf_accounts_input, error = "充值金额不能超过99999" });
            }
            if (Convert.ToDecimal(ProcessManage.BanktransferMin) > Convert.ToDecimal(_amount_parse))
            {
                return RedirectToAction("BankPay", new { userid = qyf_puserid.Value, account = qyf_accounts_input, error = "充值金额不能少于" + ProcessManage.BanktransferMin });
            }

            if (string.IsNullOrEmpty(bankid))
            {
                return RedirectToAction("BankPay", new { userid = qyf_puserid.Value, account = qyf_accounts_input, error = "请选择支付方式" });
            }
            if (string.IsNullOrEmpty(qyf_accounts_input) || string.IsNullOrEmpty(qyf_accounts_input))
            {
                // This branch returns a script that shows an alert and closes the window, so the
                // browser does not go back to the form.
                return Content("<script>alert('请输入充值账号和金额');window.close();</script>");
            }
            OnLineOrder Order = new OnLineOrder();
            Order.ShareID = 20;
            Order.OrderID = CreateOrder.GetOrderIDByPrefix("qyf");
            Order.OperUserID = qyf_puserid.Value;
            Order.Accounts = qyf_accounts_input;
            Order.CardTotal = 1;
            Order.CardTypeID = 0;
            // OrderAmount is taken from the raw text again. Because int.TryParse already accepted
            // it, it holds a whole number, so "50" gives 50.
            Order.OrderAmount = Convert.ToDecimal(qyf_amount_input);
            Order.CardGold = Int64.Parse(Convert.ToDecimal(qyf_amount_input).ToInLong().ToString());
            Order.IPAddress = ProcessManage.UIP();

            string errorMessage = string.Empty;
            int result = AddOrder(Order, out errorMessage, false);
            if (result == 0)  //没有错误
            {
                QianYiFu QianYiFu = new QianYiFu();
                QianYiFu.userid = System.Configuration.ConfigurationManager.AppSettings["QianYiFu_UserID"];
                QianYiFu.orderid = Order.OrderID;
                QianYiFu.money = qyf_amount_input;
                // Both return addresses use the host and port of the current request with a fixed
                // http scheme. hrefurl points to QianYiFuResult here, and url points to
                // PayCallBack/QianYiFuBankCallBack.
                QianYiFu.hrefurl = string.Format("http://{0}/{1}", HttpContext.Request.Url.Authority, "wap/QianYiFuResult");
                QianYiFu.url = string.Format("http://{0}/{1}", HttpContext.Request.Url.Authority, "PayCallBack/QianYiFuBankCallBack");
                QianYiFu.bankid = bankid;
                string key = System.Configuration.ConfigurationManager.AppSettings["QianYiFu_Key"];
                // The signature covers only userid, orderid, bankid and the key, written as
                // "userid=U&orderid=O&bankid=B&keyvalue=K". The money and URL values go out
                // without being part of the MD5.
                string signSource = string.Format("userid={0}&orderid={1}&bankid={2}&keyvalue={3}", QianYiFu.userid, QianYiFu.orderid, QianYiFu.bankid, key);
                string tempSign = System.Web.Security.FormsAuthentication.HashPasswordForStoringInConfigFile(signSource, "MD5");
                QianYiFu.sign = tempSign.ToLower();
                QianYiFu.ext = bankid;
                QianYiFu.postUrl = System.Configuration.ConfigurationManager.AppSettings["QianYiFu_authorizationURL"];
                // The gateway request is a plain GET. Its fields are joined onto
                // QianYiFu_authorizationURL in the order userid, orderid, money, hrefurl, url,
                // bankid, sign.
                string postUrl = QianYiFu.postUrl + "?userid=" + QianYiFu.userid + "&orderid=" + QianYiFu.orderid + "&money=" + QianYiFu.money + "&hrefurl=" + QianYiFu.hrefurl + "&url=" + QianYiFu.url + "&bankid=" + QianYiFu.bankid + "&sign=" + QianYiFu.sign;
                return new RedirectResult(postUrl);
            }
            else   //错误
            {
                // JavaScriptStringEncode escapes the AddOrder message so that quotes in it cannot
                // end the alert string early.
                return Content("<script>alert('" + HttpUtility.JavaScriptStringEncode(errorMessage) + "');window.close();</script>");
            }
        }

        /// <summary>
        /// This is the browser return page for the qyf channel. returncode "1" shows success. Any
        /// other value, including a missing one, shows failure with the raw code. Order ID and
        /// money are shown as received.
        /// </summary>
        public ActionResult QianYiFuResult()
        {
            string order_id = Request.Params["orderid"] as string;
            string amt = Request.Params["money"] as string;
            string returncode = Request.Params["returncode"] as string;
            if (returncode == "1")
            {
                ViewData["status"] = "订单支付成功!";
            }
            else
            {
                ViewData["status"] = "订单支付失败：returncode=" + returncode;
            }
            ViewData["orderid"] = order_id;
            ViewData["amount"] = amt;
            return View("PayResult");
        }
        #endregion

        #region 聚付通支付

        /// <summary>
        /// This is the JFT channel. It uses fields prefixed jft_ with the same whole-number range
        /// as the qyf channel. The order amount comes from the parsed int. The response is a script
        /// that moves the page to the transfer URL instead of an HTTP redirect.
        /// </summary>
        [HttpPost]
        public ActionResult BankPayFormJunFuTong(int? jft_puserid, string jft_accounts_input, string jft_amount_input, string jft_paymethod)
        {
            int _amount_parse;
            bool success = int.TryParse(jft_amount_input, out _amount_parse);
            if (!success)
            {
                return RedirectToAction("BankPay", new { userid = jft_puserid.Value, account = jft_accounts_input, error = "充值金额精确到元，例如：10" });
            }
            if (_amount_parse > 99999)
            {
                return RedirectToAction("BankPay", new { userid = jft_puserid.Value, account = jft_accounts_input, error = "充值金额不能超过99999" });
            }
            if (Convert.ToDecimal(ProcessManage.BanktransferMin) > Convert.ToDecimal(_amount_parse))
            {
                return RedirectToAction("BankPay", new { userid = jft_puserid.Value, account = jft_accounts_input, error = "充值金额不能少于" + ProcessManage.BanktransferMin });
            }

            if (string.IsNullOrEmpty(jft_paymethod))
            {
                return RedirectToAction("BankPay", new { userid = jft_puserid.Value, account = jft_accounts_input, error = "请选择支付方式" });
            }
            try
            {
                OnLineOrder Order = new OnLineOrder();
                Order.ShareID = 20;
                Order.OrderID = CreateOrder.GetOrderIDByPrefix("JFT");
                Order.OperUserID = jft_puserid.Value;
                Order.Accounts = jft_accounts_input;
                Order.CardTotal = 1;
                Order.CardTypeID = 0;
                // Using _amount_parse keeps the order amount equal to the validated integer. For
                // example, input "050" becomes 50.
                Order.OrderAmount = Convert.ToDecimal(_amount_parse);
                Order.CardGold = Int64.Parse(Convert.ToDecimal(_amount_parse).ToInLong().ToString());
                Order.IPAddress = ProcessManage.UIP();

                string errorMessage = string.Empty;
                int result = AddOrder(Order, out errorMessage, false);
                if (result == 0)
                {
                    JunFuTong junFuTong = new JunFuTong();
                    string paybackurl = System.Configuration.ConfigurationManager.AppSettings["JunFuTong_payback_url"];
                    junFuTong.p1_usercode = System.Configuration.ConfigurationManager.AppSettings["JunFuTong_MerNo"];
                    junFuTong.p2_order = Order.OrderID;
                    junFuTong.p3_money = Order.OrderAmount.ToString("f2");
                    // p6_ordertime is yyyyMMddHHmmss local time. It is part of the signed string
                    // below, so it must be set before the signature is built.
                    junFuTong.p6_ordertime = DateTime.Now.ToString("yyyyMMddHHmmss");
                    junFuTong.p4_returnurl = System.Configuration.ConfigurationManager.AppSettings["JunFuTong_WapReturnUrl"] + "/Wap/JunFuTongResult";
                    junFuTong.p5_notifyurl = paybackurl + "/PayCallBack/JunFuTongBankCallBack";
                    junFuTong.p9_paymethod = jft_paymethod;
                    junFuTong.p14_customname = jft_accounts_input;
                    junFuTong.p17_customip = Order.IPAddress.Replace(".", "_");
                    junFuTong.p18_product = "充值";
                    string key = System.Configuration.ConfigurationManager.AppSettings["JunFuTong_Key"];
                    // The MD5 source is usercode&order&money&returnurl&notifyurl&ordertime with
                    // the key attached right after the time and no separator. The digest is kept
                    // in the upper-case form HashPasswordForStoringInConfigFile returns.
                    string sourcestring = junFuTong.p1_usercode + "&" + junFuTong.p2_order + "&" + junFuTong.p3_money + "&" +
                        junFuTong.p4_returnurl + "&" + junFuTong.p5_notifyurl + "&" + junFuTong.p6_ordertime + key;
                    string sign = System.Web.Security.FormsAuthentication.HashPasswordForStoringInConfigFile(sourcestring, "MD5");
                    junFuTong.p7_sign = sign;

                    // A missing JunFuTong_transferurl setting makes ToString throw. The catch then
                    // sends the full exception text to BankPay.
                    string tansferURL = System.Configuration.ConfigurationManager.AppSettings["JunFuTong_transferurl"].ToString().Trim();
                    if (tansferURL.Length > 0)
                    {
                        string content = PayBuilder.CreateTransferParms<JaldeTra.Models.PayForm.JunFuTong>(junFuTong);
                        // The target URL is JavaScript-string-encoded before it goes into the
                        // script, so quotes or backslashes in the query cannot break the location
                        // assignment.
                        string redirectScript = string.Format("<script>window.location.href='{0}'</script>", HttpUtility.JavaScriptStringEncode(string.Format("{0}/PayTransferBank.aspx?{1}", tansferURL, content)));
                        return Content(redirectScript);
                    }
                    else
                    {
                        return RedirectToAction("BankPay", new { userid = jft_puserid.Value, account = jft_accounts_input, error = "未设置充值中转" });
                    }
                }
                return RedirectToAction("BankPay", new { userid = jft_puserid.Value, account = jft_accounts_input, error = errorMessage });
            }
            catch (Exception ex)
            {
                return RedirectToAction("BankPay", new { userid = jft_puserid.Value, account = jft_accounts_input, error = ex.ToString() });
            }
        }

        /// <summary>
        /// This is the JFT browser return page. p4_status "1" shows success and anything else shows
        /// the received status. The order number and money are displayed as received.
        /// </summary>
        public ActionResult JunFuTongResult()
        {
            string out_trade_no = Request.Params["p2_order"] as string;
            string p3_money = Request.Params["p3_money"] as string;
            string p4_status = Request.Params["p4_status"] as string;
            if (p4_status == "1")
            {
                ViewData["status"] = "订单支付成功!";
            }
            else
            {
                ViewData["status"] = "订单支付失败：p4_status=" + p4_status;
            }
            ViewData["orderid"] = out_trade_no;
            ViewData["amount"] = p3_money;
            return View("PayResult");
        }

        /// <summary>
        /// This records a JFT order and then makes a server-side POST to the gateway, returning the
        /// gateway's reply text unchanged. On an AddOrder failure or any exception it returns a
        /// JSON object whose HasError is "True" and whose TokenID, AgentBillID and AgentID are
        /// empty. It does not check the minimum amount, and userid must be present because .Value
        /// is read.
        /// </summary>
        public ActionResult GetJunFuTongTokenID(int? userid, string account, decimal amount, int paymethod, string error)
        {
            JsonObjectCollection jsonResult = new JsonObjectCollection();
            string merchantCode = System.Configuration.ConfigurationManager.AppSettings["JunFuTong_MerNo"];
            string md5Key = System.Configuration.ConfigurationManager.AppSettings["JunFuTong_Key"];
            string jftUrl = System.Configuration.ConfigurationManager.AppSettings["JunFuTong_authorizationURL"];


            string timeStr = System.DateTime.Now.ToString("yyyyMMddHHmmss");
            // The amount is formatted with two decimals for both the signature and the request.
            // For example, 50 becomes "50.00" and 12.345 becomes "12.35".
            string amountStr = amount.ToString("0.00");

            try
            {
                OnLineOrder Order = new OnLineOrder();
                Order.ShareID = 20;
                Order.OrderID = CreateOrder.GetOrderIDByPrefix("JFT");
                Order.OperUserID = userid.Value;
                Order.Accounts = account;
                Order.CardTotal = 1;
                Order.CardTypeID = 0;
                Order.OrderAmount = amount;
                Order.CardGold = Int64.Parse(amount.ToInLong().ToString());
                Order.IPAddress = ProcessManage.UIP();
                string errorMessage = string.Empty;
                int result = AddOrder(Order, out errorMessage, false);
                if (result == 0)
                {
                    // Unlike BankPayFormJunFuTong, the return URL here is the
                    // JunFuTong_WapReturnUrl setting as it is, with no "/Wap/JunFuTongResult" path
                    // added.
                    string returnUrl = System.Configuration.ConfigurationManager.AppSettings["JunFuTong_WapReturnUrl"];
                    string paybackUrl = System.Configuration.ConfigurationManager.AppSettings["JunFuTong_payback_url"] + "/PayCallBack/JunFuTongBankCallBack";
                    // The signature uses the same layout as the form flow:
                    // code&order&amount&returnUrl&notifyUrl&time, then the key with no separator.
                    // The result is forced to upper case with ToUpper.
                    var signSource = new StringBuilder();
                    signSource.Append(merchantCode);
                    signSource.Append("&" + Order.OrderID);
                    signSource.Append("&" + amountStr);
                    signSource.Append("&" + returnUrl);
                    signSource.Append("&" + paybackUrl);
                    signSource.Append("&" + timeStr);
                    signSource.Append(md5Key);
                    string sign = System.Web.Security.FormsAuthentication.HashPasswordForStoringInConfigFile(signSource.ToString(), "md5").ToUpper();


                    // All fields travel in the URL's query string and the POST body is empty.
                    // p8_signtype and p25_terminal are fixed values the gateway receives
                    // unchanged.
                    StringBuilder requestData = new StringBuilder();
                    requestData.Append(jftUrl);
                    requestData.Append("?p1_usercode=" + merchantCode);
                    requestData.Append("&p2_order=" + Order.OrderID);
                    requestData.Append("&p3_money=" + amountStr);
                    requestData.Append("&p4_returnurl=" + returnUrl);
                    requestData.Append("&p5_notifyurl=" + paybackUrl);
                    requestData.Append("&p6_ordertime=" + timeStr);
                    requestData.Append("&p7_sign=" + sign);
                    requestData.Append("&p8_signtype=1");
                    requestData.Append("&p9_paymethod=" + paymethod.ToString());
                    requestData.Append("&p25_terminal=5");

                    string responseStr = "";
                    // Whatever the gateway answers, including an error page, is passed straight
                    // back to the caller as content.
                    CoNetHelper.HttpPost(requestData.ToString(), "", CoNetHelper.EncodeFormat.EF_UTF8, out responseStr);
               
                    return Content(responseStr);
                }
                // This JSON shape is returned only when AddOrder did not return 0. The catch below
                // returns the same keys with a different message.
                jsonResult.Add(new JsonStringValue("HasError", "True"));
                jsonResult.Add(new JsonStringValue("Message", "插入充值记录出错！"));
                jsonResult.Add(new JsonStringValue("TokenID", ""));
                jsonResult.Add(new JsonStringValue("AgentBillID", ""));
                jsonResult.Add(new JsonStringValue("AgentID", ""));
                return Content(jsonResult.ToString());
            }
            catch
            {
                jsonResult.Add(new JsonStringValue("HasError", "True"));
                jsonResult.Add(new JsonStringValue("Message", "充值过程中出错！"));
                jsonResult.Add(new JsonStringValue("TokenID", ""));
                jsonResult.Add(new JsonStringValue("AgentBillID", ""));
                jsonResult.Add(new JsonStringValue("AgentID", ""));
                return Content(jsonResult.ToString());
            }
        }

        #endregion

        #region 支付宝wap支付

        /// <summary>
        /// This is the ZFB channel. Decimal amounts are allowed. It needs the "ZFB" config to be
        /// present and Isable not equal to 1, and it returns the HTML that
        /// AlipayWapHelper.Submit.BuildRequest builds from the sorted parameters.
        /// </summary>
        [HttpPost]
        public ActionResult BankPayFormZFBWAPWEB(int? puserid, string accounts_input, string amount_input)
        {
            ViewData["minmoney"] = ProcessManage.BanktransferMin;
            ViewData["uid"] = puserid;
            ViewData["account"] = accounts_input;
            decimal _amount_parse;
            if (!decimal.TryParse(amount_input, out _amount_parse))
            {
                return RedirectToAction("BankPay", new { userid = puserid.Value, account = accounts_input, error = "充值金额不正确" });
            }
            if (ProcessManage.BanktransferMin > Convert.ToDecimal(amount_input))
            {
                return RedirectToAction("BankPay", new { userid = puserid.Value, account = accounts_input, error = "充值金额不能少于" + ProcessManage.BanktransferMin });
            }

            var payMode = GetRechargeConfig("ZFB", 2);
            if (string.IsNullOrEmpty(payMode.Name) || payMode.Name != "ZFB" || payMode.Isable == 1)
            {
                return RedirectToAction("BankPay", new { userid = puserid.Value, account = accounts_input, error = "支付宝充值没有开启" });
            }

            try
            {
                OnLineOrder Order = new OnLineOrder();
                Order.ShareID = 20;
                Order.OrderID = CreateOrder.GetOrderIDByPrefix("ZFB");
                Order.OperUserID = puserid.Value;
                Order.Accounts = accounts_input;
                Order.CardTotal = 1;
                Order.CardTypeID = 0;
                Order.OrderAmount = Convert.ToDecimal(amount_input);
                Order.CardGold = Int64.Parse(Convert.ToDecimal(amount_input).ToInLong().ToString());
                Order.IPAddress = ProcessManage.UIP();
                string errorMessage = string.Empty;

                int result = AddOrder(Order, out errorMessage, false);
                if (result == 0)
                {
                    string notify_url = payMode.PayBackURL;
                    string return_url = payMode.WapReturnURL;
                    string payment_type = "1";
                    string outTradeNO = Order.OrderID;
                    string subject = "CZ";
                    // total_fee keeps the scale of the parsed decimal. Input "12.50" is sent as
                    // "12.50" and "12.5" as "12.5".
                    string total_fee = Convert.ToString(Order.OrderAmount);
                    string show_url = return_url;
                    string body = "";
                    string it_b_pay = "";
                    string extern_token = "";
                    // The parameters are kept in a SortedDictionary, so they reach BuildRequest
                    // ordered by key. show_url reuses return_url, and body, it_b_pay and
                    // extern_token are passed as empty strings.
                    SortedDictionary<string, string> sParaTemp = new SortedDictionary<string, string>();
                    sParaTemp.Add("partner", JaldeTra.Models.PayForm.AlipayWapHelper.Config.Partner);
                    sParaTemp.Add("seller_id", JaldeTra.Models.PayForm.AlipayWapHelper.Config.Seller_id);
                    sParaTemp.Add("_input_charset", JaldeTra.Models.PayForm.AlipayWapHelper.Config.Input_charset.ToLower());
                    sParaTemp.Add("service", "alipay.wap.create.direct.pay.by.user");
                    sParaTemp.Add("payment_type", payment_type);
                    sParaTemp.Add("notify_url", notify_url);
                    sParaTemp.Add("return_url", return_url);
                    sParaTemp.Add("out_trade_no", outTradeNO);
                    sParaTemp.Add("subject", subject);
                    sParaTemp.Add("total_fee", total_fee);
                    sParaTemp.Add("show_url", show_url);
                    sParaTemp.Add("body", body);
                    sParaTemp.Add("it_b_pay", it_b_pay);
                    sParaTemp.Add("extern_token", extern_token);

                    // BuildRequest gets the method "get" and the button text shown in the
                    // generated page. Its HTML is sent to the browser as the response content.
                    string sHtmlText = JaldeTra.Models.PayForm.AlipayWapHelper.Submit.BuildRequest(sParaTemp, "get", "确认");
                    return Content(sHtmlText);
                }
            }
            catch (Exception ex)
            {
                return RedirectToAction("BankPay", new { userid = puserid.Value, account = accounts_input, error = ex.Message });
            }
            return RedirectToAction("BankPay", new { userid = puserid.Value, account = accounts_input, error = "服务器错误 请稍后再试" });
        }

        /// <summary>
        /// This is the ZFB browser return. All query values go to Notify.Verify together with
        /// notify_id and sign. Only a verified request shows trade details, and TRADE_FINISHED or
        /// TRADE_SUCCESS count as completed. A failed check or an empty query leaves the amount
        /// unset.
        /// </summary>
        public ActionResult BankPayFormZFBWAPWEBReturn()
        {
            SortedDictionary<string, string> sPara = GetRequestGet();
            if (sPara.Count > 0)//判断是否有带返回参数
            {
                JaldeTra.Models.PayForm.AlipayWapHelper.Notify aliNotify = new JaldeTra.Models.PayForm.AlipayWapHelper.Notify();
                bool verifyResult = aliNotify.Verify(sPara, Request.QueryString["notify_id"], Request.QueryString["sign"]);
                if (verifyResult)//验证成功
                {
                    string orderid = Request.QueryString["out_trade_no"];
                    string trade_no = Request.QueryString["trade_no"];
                    string trade_status = Request.QueryString["trade_status"];
                    string total_fee = Request.QueryString["total_fee"];

                    if (Request.QueryString["trade_status"] == "TRADE_FINISHED" || Request.QueryString["trade_status"] == "TRADE_SUCCESS")
                    {
                        ViewData["status"] = "支付完成";
                    }
                    else
                    {
                        ViewData["status"] = "支付失败";
                    }
                    ViewData["orderid"] = orderid;
                    ViewData["amount"] = total_fee;
                }
                else//验证失败
                {
                    ViewData["status"] = "验证失败";
                    ViewData["orderid"] = "";
                }
            }
            else
            {
                ViewData["status"] = "无参数";
                ViewData["orderid"] = "";
            }
            return View("PayResultAlipay");
        }

        /// <summary>
        /// This copies every query-string key and its value into a sorted dictionary for signature
        /// checks. A key sent twice appears once, with its values joined by commas by the
        /// QueryString indexer. A value sent without a name gives a null key, which makes
        /// SortedDictionary.Add throw.
        /// </summary>
        public SortedDictionary<string, string> GetRequestGet()
        {
            int i = 0;
            SortedDictionary<string, string> sArray = new SortedDictionary<string, string>();
            System.Collections.Specialized.NameValueCollection coll;
            //Load Form variables into NameValueCollection variable.
            coll = Request.QueryString;

            // Get names of all forms into a string array.
            String[] requestItem = coll.AllKeys;

            for (i = 0; i < requestItem.Length; i++)
            {
                sArray.Add(requestItem[i], Request.QueryString[requestItem[i]]);
            }

            return sArray;
        }
        #endregion
        
            
        /// <summary>
        /// Succeed "88" shows success. Any other value shows failure with that code appended. Every
        /// posted form value is also joined, with no separators, into the tttt entry.
        /// </summary>
        public ActionResult PayResult(string Succeed, string Amount, string BillNo)
        {
            ViewData["status"] = Succeed == "88" ? "支付成功" : "支付失败 错误号" + Succeed;
            ViewData["orderid"] = BillNo;
            ViewData["amount"] = Amount;

            #region 测试代码
            string strResult = string.Empty;
            for (int i = 0; i < Request.Form.Count; i++)
            {
                strResult += Request.Form[i];
            }
            ViewData["tttt"] = strResult;
            #endregion

            return View();
        }

        /// <summary>
        /// This is the ZF return page. It rebuilds the gateway's signature string from the posted
        /// fields in alphabetical order, adds the channel key, and compares its lower-case MD5 with
        /// the posted sign. The trade status decides success only after the signature matches.
        /// </summary>
        public ActionResult ZhiFuPayResult()
        {
            var payMode = GetRechargeConfig("ZF", 2);

            string merchant_code = Request.Form["merchant_code"] as string;
            string notify_type = Request.Form["notify_type"] as string;
            string notify_id = Request.Form["notify_id"] as string;
            string interface_version = Request.Form["interface_version"] as string;
            string sign_type = Request.Form["sign_type"] as string;
            string sign = Request.Form["sign"] as string;
            string order_no = Request.Form["order_no"] as string;
            string order_time = Request.Form["order_time"] as string;
            string order_amount = Request.Form["order_amount"] as string;
            string extra_return_param = Request.Form["extra_return_param"] as string;
            string trade_no = Request.Form["trade_no"] as string;
            string trade_time = Request.Form["trade_time"] as string;
            string trade_status = Request.Form["trade_status"] as string;
            string bank_seq_no = Request.Form["bank_seq_no"] as string;
            string prestr = "";
            // bank_seq_no, extra_return_param, notify_id and trade_time are added only when they
            // are non-empty. notify_type is added only together with notify_id, so a notification
            // without an ID is checked without either field.
            if (bank_seq_no != null && bank_seq_no != "")
            {
                prestr = prestr + "bank_seq_no=" + bank_seq_no.ToString().Trim() + "&";
            }
            if (extra_return_param != null && extra_return_param != "")
            {
                prestr = prestr + "extra_return_param=" + extra_return_param + "&";
            }
            // interface_version is written as the fixed text V3.0, not read from the form, so a
            // posted value with any other version makes the check fail.
            prestr = prestr + "interface_version=V3.0&";
            prestr = prestr + "merchant_code=" + merchant_code + "&";
            if (notify_id != null && notify_id != "")
            {
                prestr = prestr + "notify_id=" + notify_id + "&" + "notify_type=" + notify_type + "&";
            }
            prestr = prestr + "order_amount=" + order_amount + "&";
            prestr = prestr + "order_no=" + order_no + "&";
            prestr = prestr + "order_time=" + order_time + "&";
            prestr = prestr + "trade_no=" + trade_no + "&";
            prestr = prestr + "trade_status=" + trade_status + "&";
            if (trade_time != null && trade_time != "")
            {
                prestr = prestr + "trade_time=" + trade_time + "&";
            }
            string md5Key = payMode.KeyValue;
            prestr = prestr + "key=" + md5Key;
            string newsignStr = System.Web.Security.FormsAuthentication.HashPasswordForStoringInConfigFile(prestr, "md5").ToLower();
            // When the signature matches, trade_status is upper-cased without a null check, so a
            // signed reply must include that field. Only SUCCESS, compared after upper-casing,
            // counts as a submitted order.
            if (sign == newsignStr)
            {
                if (trade_status.ToUpper() == "SUCCESS")
                {
                    ViewData["status"] = "订单提交成功";
                }
                else
                {
                    ViewData["status"] = "订单提交失败";
                }
            }
            else
            {
                ViewData["status"] = "验证失败";
            }
            ViewData["orderid"] = order_no;
            ViewData["amount"] = order_amount;
            return View("PayResult");
        }

        #region  活动平台
        /// <summary>
        /// This logs the user in from the userid and password in the query string. The password is
        /// compared as given with the LogonPass column, so callers must pass the value as stored.
        /// If no row matches or the query throws, it answers "not logged in". Otherwise the
        /// UserCenter model is saved for the activity pages.
        /// </summary>
        public ActionResult Activity_Index(int? userid, string password)
        {
            if (userid == null || string.IsNullOrEmpty(password))
            {
                return Content("未登录");
            }
            UserCenter model = null;
            try
            {
                SqlDataReader dr = DBHelper.ExecuteReader(DBHelper.GameUserDBConnStr, CommandType.Text, "select Accounts,Gender,InsureScore,LastLogonDate,RegisterDate,Score,Nullity FROM AccountsInfo where userid = @uname and LogonPass = @LogonPass",
                                                       new SqlParameter("@uname", userid),
                                                       new SqlParameter("@LogonPass", password));
                using (dr)
                {
                    if (dr.Read())
                    {
                        model = new UserCenter();
                        // Gender 1 shows male and any other value female. Nullity 0 shows a normal
                        // account and any other value a locked one. Scores pass through
                        // ToOutDecimal, and the date columns are Int64 values turned into text by
                        // ToDateStr.
                        model.Gender = Convert.ToInt32(dr["Gender"]) == 1 ? "男" : "女";
                        model.InsureScore = Convert.ToDecimal(dr["InsureScore"]).ToOutDecimal();
                        model.LastLogonDate = Convert.ToInt64(dr["LastLogonDate"]).ToDateStr();
                        model.RegisterDate = Convert.ToInt64(dr["RegisterDate"]).ToDateStr();
                        model.Score = Convert.ToDecimal(dr["Score"]).ToOutDecimal();
                        model.Nullity = Convert.ToInt32(dr["Nullity"]) == 0 ? "正常" : "锁定";

                        model.Accounts = dr["Accounts"].ToString();
                        model.LogonPass = password;
                        model.Userid = userid.Value;
                    }
                }
            }
            catch (Exception ex)
            {
                CoSysLog.WriteErrorLog("WapController-Activity_Index", ex);
            }
            if (model != null)
            {
                // SaveService stores this model. Later calls to UserCenterManage.IsLogin and
                // GetUserCenter in the activity actions read it.
                UserCenterManage.SaveService(model);
            }
            else
            {
                return Content("未登录");
            }
            return View();
        }
        #region 领取礼金
        /// <summary>
        /// 领取礼金
        /// </summary>
        /// <returns></returns>
        public ActionResult ShowAwards()
        {
            // When no user is logged in, the view gets an empty account name rather than an error.
            string Accounts = string.Empty;
            if (UserCenterManage.IsLogin())
            {
                UserCenter model = UserCenterManage.GetUserCenter();
                Accounts = model.Accounts;
            }
            ViewData["Accounts"] = Accounts;
            return View();
        }
        #endregion

        #region 试玩领取活动
        public ActionResult Activity_TrialActivity()
        {
            StringBuilder sbTrialActiv = new StringBuilder();
            string Accounts = string.Empty;
            if (UserCenterManage.IsLogin())
            {
                UserCenter model = UserCenterManage.GetUserCenter();
                Accounts = model.Accounts;
                SqlParameter[] Parameters = { 
					                    new SqlParameter("@return", SqlDbType.Int),
                                        new SqlParameter("@OutPlayerTime", SqlDbType.Int),
				                        new SqlParameter("@USERID", model.Userid)};
                // The first parameter receives the procedure's RETURN value and the second its
                // OUTPUT value. Both are read only after ExecuteNonQuery.
                Parameters[0].Direction = ParameterDirection.ReturnValue;
                Parameters[1].Direction = ParameterDirection.Output;
                try
                {
                    DBHelper.ExecuteNonQuery(DBHelper.TreasureDBConnStr, CommandType.StoredProcedure, "YB_CheckTrialActivity_lz", Parameters);
                }
                catch (Exception ex)
                {
                    CoSysLog.WriteErrorLog("WapController-Activity_TrialActivity", ex);
                }
                // If the procedure threw, the return value was never filled, Convert.ToInt32(null)
                // gives 0, and the page shows "activity not open".
                int result = Convert.ToInt32(Parameters[0].Value);
                string errorResult = string.Empty;
                string imgName = "jiangli";
                string buttonText = string.Empty;
                string buttonClick = string.Empty;
                // -1 means already claimed and 0 means not open; both use the grey image and no
                // click. -2 shows the played time with the renwu1 image and no click. Any other
                // value shows the time with a clickable GetTrial() button.
                if (result == -1)
                {
                    buttonText = "您已经领取过奖励。";
                    imgName = "jiangli1";
                }
                else if (result == 0)
                {
                    imgName = "jiangli1";
                    buttonText = "活动未开启";
                }
                else
                {
                    if (result == -2)
                    {
                        imgName = "renwu1";
                    }
                    else
                    {
                        buttonClick = "onclick=\"javascript:GetTrial()\"";
                    }
                    // A null output value counts as zero seconds.
                    var playTime = Parameters[1].Value == DBNull.Value ? 0 : Convert.ToInt32(Parameters[1].Value);

                    TimeSpan span = new TimeSpan(0, 0, playTime);
                    // Hours come from TotalHours, so they are not limited to 24. For example, 3725
                    // s shows 1 hour 2 minutes 5 seconds, and 90000 s shows 25 hours 0 minutes 0
                    // seconds.
                    buttonText = "试玩房间游戏时长&nbsp;&nbsp;" + (int)span.TotalHours + "小时" + span.Minutes + "分钟" + span.Seconds + "秒";
                }
                // Placeholder {0} is the status text, {1} is the image file name under
                // /images/wap/, and {2} is the onclick attribute, which is left empty when the
                // button should not act.
                string showHtml = "<div class=\"t1-left\"><span style=\"margin-left:30px;\">{0}</span></div><div class=\"t1-right\"><a href=\"###\" {2} id=\"lnkGetReward\" ><img src=\"/images/wap/{1}.png\" width=\"100%\" /></a></div>";
                sbTrialActiv.AppendFormat(showHtml, buttonText, imgName, buttonClick);
            }
            else
            {
                sbTrialActiv.AppendFormat("<div class=\"t1-left\"><span style=\"margin-left:30px;\">用户信息读取错误 请重试.</span></div>");
            }
            ViewData["Accounts"] = Accounts;
            ViewData["TrialActiv"] = sbTrialActiv.ToString();
            return View();
        }

        #endregion

        #region 充值赠礼
        /// <summary>
        /// This lists each TaskUserPay row with STATUS 1 for the logged-in user as one claim block.
        /// Each block shows the paid amount and calls GetRechargeAward with that row's Id. When
        /// there are no rows it shows a "nothing to claim" block.
        /// </summary>
        public ActionResult Activity_RechargeAward()
        {
            string Accounts = string.Empty;

            StringBuilder sbShow = new StringBuilder();
            if (UserCenterManage.IsLogin())
            {
                UserCenter model = UserCenterManage.GetUserCenter();
                Accounts = model.Accounts;

                #region  查询有没有可以领取的任务
                string query = "SELECT Id,TaskId,RandomNu,StartTime,PayAmount FROM CXTreasureDB.dbo.TaskUserPay WHERE STATUS = 1 AND  USERID = @Userid";
                StringBuilder createHtml = new StringBuilder();
                try
                {
                    SqlDataReader dr = DBHelper.ExecuteReader(DBHelper.TreasureDBConnStr, CommandType.Text, query, new SqlParameter("@Userid", model.Userid));
                    using (dr)
                    {
                        string divStr = "<div class=\"t1-left\"><span style=\"margin-left:30px;\">您成功充值了 {0}  元，已完成活动 系统给您一次抽奖机会，请赶快领取！</span></div><div class=\"t1-right\"><a href=\"###\" onclick=\"GetRechargeAward({1})\" id=\"lnkGetReward\" ><img src=\"/images/wap/jiangli.png\" width=\"100%\" /></a></div>";
                        // Each row adds its own block. If the reader fails partway, the blocks
                        // built before the error are kept and the error is logged.
                        while (dr.Read())
                        {
                            int Id = Convert.ToInt32(dr["Id"]);
                            createHtml.AppendFormat(divStr, dr["PayAmount"], Id);
                        }
                    }
                }
                catch (Exception ex)
                {
                    CoSysLog.WriteErrorLog("WapController-Activity_RechargeAward", ex);
                }
                if (createHtml.Length == 0)
                {
                    createHtml.AppendFormat("<div class=\"t1-left\"><span style=\"margin-left:30px;\">您没有要领取的充值奖励！</span></div><div class=\"t1-right\"></div>");
                }
                #endregion
                sbShow.Append(createHtml);
            }
            else
            {
                sbShow.AppendFormat("<div class=\"t1-left\"><span style=\"margin-left:30px;\">用户信息读取错误 请重试.</span></div>");
            }
            ViewData["Accounts"] = Accounts;
            ViewData["RechargeAward"] = sbShow.ToString();
            return View();
        }

        #endregion

        #region 登录签到

        public ActionResult Activity_Sign()
        {
            string Accounts = string.Empty;
            if (UserCenterManage.IsLogin())
            {
                UserCenter model = UserCenterManage.GetUserCenter();
                Accounts = model.Accounts;

            }
            ViewData["Accounts"] = Accounts;
            return View();
        }

        #endregion

        #region 每日任务
        /// <summary>
        /// This lists the active type-3 tasks in started rooms, grouped into one section per game
        /// KindID. The LEFT JOIN on GameUserTask gives a null Status for tasks the user has not
        /// taken. Sections come out in ascending KindID order because of the SortedDictionary.
        /// </summary>
        public ActionResult Activity_DayTask()
        {
            StringBuilder sbDayTask = new StringBuilder();
            string Accounts = string.Empty;
            if (UserCenterManage.IsLogin())
            {
                UserCenter model = UserCenterManage.GetUserCenter();
                Accounts = model.Accounts;

                // Placeholders: {0} image, {1} task ID used in the button id, {2} onclick, {3}
                // task name, {4} rounds needed, {5} award, {6} daily count, {7} start date, {8}
                // rounds played, {9} task ID used in the span id, {10} times already awarded.
                string html = "<div class=\"full3\"><table width=\"700\" border=\"0\"><tr><td width=\"29\"><img src=\"/images/full.png\" width=\"31\" height=\"31\" /></td><td width=\"646\">{3}  满 {4} 局，奖励 {5} 金币，每天奖励 {6} 次</td><td width=\"211\" rowspan=\"2\"><a href=\"###\" {2} id=\"drawButton_{1}\"><img src=\"/images/{0}.png\" width=\"198\" height=\"53\" /></a></td></tr><tr><td>&nbsp;</td><td>开始时间：{7} <span style=\"color:#ffa53b; font-style: italic;\">已玩 {8} 局 已奖励 <span id=\"drawed_{9}\">{10}</span> 次</span></td></tr></table></div>";
                string query = @"SELECT T.TaskID,T.ServerID,T.KindID,G.ServerName,T.TaskName,TaskMark,AwardValue,Complete,T.Counts AS TaskCounts,U.Counts AS UserCount,U.Status,U.Progress,T.StartDate FROM CXTreasureDB.dbo.TaskInfo T INNER JOIN CXServerInfoDB.dbo.GameRoomList G ON G.StartStatus = 1 AND G.ServerId = T.ServerID AND T.KindID = G.KindId LEFT JOIN CXTreasureDB.dbo.GameUserTask U ON U.TaskID = T.TaskID  AND U.UserID = @USERID WHERE TaskType = 3 AND Effective = 1 ORDER BY KindId,ServerId";
                SortedDictionary<int, string> sbGame = new SortedDictionary<int, string>();
                try
                {
                    SqlDataReader dr = DBHelper.ExecuteReader(DBHelper.TreasureDBConnStr, CommandType.Text, query, new SqlParameter("@USERID", model.Userid));
                    using (dr)
                    {
                        while (dr.Read())
                        {
                            int TaskID = Convert.ToInt32(dr["TaskID"]);
                            int KindID = Convert.ToInt32(dr["KindID"]);
                            string imgName;
                            string buttonClick;

                            string createHtml;
                            // The first row of a kind opens a full5 section headed by that row's
                            // ServerName. Later rows of the same kind add a dashed separator
                            // first. The closing tag for each section is added once, in the
                            // foreach after the loop.
                            bool hasGame = sbGame.TryGetValue(KindID, out createHtml);
                            if (hasGame)
                            {
                                createHtml += "<div class=\"full4\"><img src=\"/images/xuxian.jpg\" width=\"750\" height=\"14\" /></div>";
                            }
                            else
                            {
                                createHtml = "<div class=\"full5\"><div class=\"full2\"><span style=\" font-size:16px; font-weight:bold;\">" + Convert.ToString(dr["ServerName"]) + "</span></div>";
                            }
                            // A null Status, meaning no GameUserTask row, counts as -1 and shows
                            // renwu1 with no click. Status 1 is claimable through
                            // DrawDayTask(TaskID). Any other status shows the grey jiangli1 image.
                            int UserStatu = dr["Status"] == DBNull.Value ? -1 : Convert.ToInt32(dr["Status"]);
                            if (UserStatu == 1)
                            {
                                imgName = "jiangli";
                                buttonClick = "onclick=\"DrawDayTask(" + TaskID + ")\"";
                            }
                            else if (UserStatu == -1)
                            {
                                imgName = "renwu1";
                                buttonClick = string.Empty;
                            }
                            else
                            {
                                imgName = "jiangli1";
                                buttonClick = string.Empty;
                            }
                            // StartDate is an Int64 turned into a date by ToDate. A null Progress
                            // or UserCount is shown as "0".
                            createHtml += string.Format(html, imgName, TaskID, buttonClick, dr["TaskName"], dr["Complete"], Convert.ToDecimal(dr["AwardValue"]).ToOutDecimalStr(), dr["TaskCounts"], Convert.ToInt64(dr["StartDate"]).ToDate().ToShortDateString(), dr["Progress"] == DBNull.Value ? "0" : dr["Progress"], TaskID, dr["UserCount"] == DBNull.Value ? "0" : dr["UserCount"]);
                            if (hasGame)
                            {
                                sbGame[KindID] = createHtml;
                            }
                            else
                            {
                                sbGame.Add(KindID, createHtml);
                            }
                        }
                        foreach (KeyValuePair<int, string> item in sbGame)
                        {
                            sbDayTask.Append(item.Value);
                            sbDayTask.Append("</div>");
                        }
                    }
                }
                catch (Exception ex)
                {
                    CoSysLog.WriteErrorLog("WapController-Activity_DayTask", ex);
                }
            }
            else
            {
                sbDayTask.AppendFormat("<div class=\"full5\"><div class=\"full2\"><span style=\" font-size:16px; font-weight:bold;\">请<a href=\"{0}\" style=\" font-size:16px; font-weight:bold;\">登陆</a>后再来领取...</span></div><div class=\"full4\"></div></div>", "/UserCenter/Login");
            }
            ViewData["Accounts"] = Accounts;
            ViewData["TaskData"] = sbDayTask.ToString();
            return View();
        }
        #endregion

        #region 交易平台
        /// <summary>
        /// This logs in like Activity_Index and also reads the user's bank and contact fields. If
        /// any of the six is empty it sends the user to BindBank, otherwise to TradeMall.
        /// RedirectToAction turns the BankInfo properties into route values, so they arrive as
        /// query-string values that model binding reads back.
        /// </summary>
        public ActionResult TradeMall_Index(int? userid, string password)
        {
            if (userid == null || string.IsNullOrEmpty(password))
            {
                return Content("未登陆");
            }
            UserCenter model = null;

            BankInfo bankInfo=new BankInfo();
            try
            {
                SqlDataReader dr = DBHelper.ExecuteReader(DBHelper.GameUserDBConnStr, CommandType.Text, "select Accounts,Gender,InsureScore,LastLogonDate,RegisterDate,RegisterScore,Score,Nullity,Compellation,BankName,BankNum,BankAddress,QQ,MobilePhone from AccountsInfo a left join IndividualDatum i on i.userid = a.userid where a.userid = @uname and LogonPass = @LogonPass",
                                                       new SqlParameter("@uname", userid),
                                                       new SqlParameter("@LogonPass", password));
                using (dr)
                {
                    if (dr.Read())
                    {
                        model = new UserCenter();
                        model.Gender = Convert.ToInt32(dr["Gender"]) == 1 ? "男" : "女";
                        model.InsureScore = Convert.ToDecimal(dr["InsureScore"]).ToOutDecimal();
                        model.RegisterScore = Convert.ToDecimal(dr["RegisterScore"]).ToOutDecimal();
                        model.LastLogonDate = Convert.ToInt64(dr["LastLogonDate"]).ToDateStr();
                        model.RegisterDate = Convert.ToInt64(dr["RegisterDate"]).ToDateStr();
                        model.Score = Convert.ToDecimal(dr["Score"]).ToOutDecimal();
                        model.Nullity = Convert.ToInt32(dr["Nullity"]) == 0 ? "正常" : "锁定";

                        model.Accounts = dr["Accounts"].ToString();
                        model.LogonPass = password;
                        model.Userid = userid.Value;

                        bankInfo.BankAccount = Convert.ToString(dr["Compellation"]);
                        bankInfo.BankName = Convert.ToString(dr["BankName"]);
                        bankInfo.BankAddress = Convert.ToString(dr["BankAddress"]);
                        bankInfo.BankNum = Convert.ToString(dr["BankNum"]);
                        bankInfo.QQ = Convert.ToString(dr["QQ"]);
                        bankInfo.Mobile = Convert.ToString(dr["MobilePhone"]);
                    }
                }
            }
            catch (Exception ex)
            {
                CoSysLog.WriteErrorLog("WapController-TradeMall_Index", ex);
            }
            if (model != null)
            {
                UserCenterManage.SaveService(model);
            }
            else
            {
                return Content("未登陆");
            }
            // All six fields must be non-empty: name, bank name, branch address, card number, QQ
            // and mobile. One missing value is enough to send the user to BindBank.
            if (string.IsNullOrEmpty(bankInfo.BankName) || string.IsNullOrEmpty(bankInfo.BankAccount)
                    || string.IsNullOrEmpty(bankInfo.BankAddress) || string.IsNullOrEmpty(bankInfo.BankNum)||string.IsNullOrEmpty(bankInfo.QQ)||string.IsNullOrEmpty(bankInfo.Mobile))
            {
                bankInfo.EerrorMessage=WebSitMessage.GetString("BankInfoNotBind");
                bankInfo.Tags = WebSitMessage.GetString("BankInfoNotBind");
                return RedirectToAction("BindBank",bankInfo);
            }
            else
            {
                return RedirectToAction("TradeMall",bankInfo);
            }
        }

        /// <summary>
        /// Selling score needs the session from one of the login actions. GET shows current scores
        /// and trade settings. POST then applies an optional turnover rule tied to the last
        /// recharge bonus, checks the amount and the open hours, and calls YB_SellScore.
        /// </summary>
        public ActionResult TradeMall(BankInfo bankinfo,string amount, string login_pwd, string account_pwd, string opentime)
        {
            TradeMall model = new TradeMall();
            if (!UserCenterManage.IsLogin())
            {
                return Content("未登录");
            }
            BankInfo writeBankInfo = null;
            #region 获取交易相关信息
            try
            {
                // The user is found by the session's user ID, without a password, and the score
                // values shown come from this fresh read, not from the session model.
                SqlDataReader dr = DBHelper.ExecuteReader(DBHelper.GameUserDBConnStr, CommandType.Text, "select Accounts,Gender,InsureScore,LastLogonDate,RegisterDate,RegisterScore,Score,Nullity,Compellation,Compellation,BankName,BankNum,BankAddress,QQ,MobilePhone from AccountsInfo a left join IndividualDatum i on i.userid = a.userid where a.userid = @uname",
                                                       new SqlParameter("@uname", UserCenterManage.GetUserID()));
                using (dr)
                {
                    if (dr.Read())
                    {
                        model.Score = Convert.ToDecimal(dr["Score"]).ToOutDecimal();
                        model.InsureScore = Convert.ToDecimal(dr["InsureScore"]).ToOutDecimal();
                        model.RegisterScore = Convert.ToDecimal(dr["RegisterScore"]).ToOutDecimal();
                       
                        writeBankInfo = new BankInfo();
                        writeBankInfo.BankAccount = Convert.ToString(dr["Compellation"]);
                        writeBankInfo.BankName = Convert.ToString(dr["BankName"]);
                        writeBankInfo.BankAddress = Convert.ToString(dr["BankAddress"]);
                        writeBankInfo.BankNum = Convert.ToString(dr["BankNum"]);
                        writeBankInfo.QQ = Convert.ToString(dr["QQ"]);
                        writeBankInfo.Mobile = Convert.ToString(dr["MobilePhone"]);
                    }
                }
            }
            catch (Exception ex)
            {
                CoSysLog.WriteErrorLog("WapController-TradeMall", ex);
            }

            #endregion

            #region 绑定银行信息

            // The bank binding is checked again from the database, so a request that skips
            // TradeMall_Index still cannot trade without full bank and contact data.
            if (writeBankInfo == null || string.IsNullOrEmpty(writeBankInfo.BankName) || string.IsNullOrEmpty(writeBankInfo.BankAccount)
                    || string.IsNullOrEmpty(writeBankInfo.BankAddress) || string.IsNullOrEmpty(writeBankInfo.BankNum) || string.IsNullOrEmpty(writeBankInfo.QQ) || string.IsNullOrEmpty(writeBankInfo.Mobile))
            {
                bankinfo.EerrorMessage = WebSitMessage.GetString("BankInfoNotBind");
                bankinfo.Tags = WebSitMessage.GetString("BankInfoNotBind");
                return RedirectToAction("BindBank", bankinfo);
            }

            #endregion
            model.BankInfo = writeBankInfo;
            #region 读取交易相关信息
            try
            {
                // Only the first TradeSet row is used. OpenTime is expected to look like
                // "start-end" in whole hours, and a SaleTimes of 0 is shown as unlimited.
                SqlDataReader dr = DBHelper.ExecuteReader(DBHelper.TreasureDBConnStr, CommandType.Text, "SELECT [State],[OpenDate],[OpenTime],[SaleTimes],[Ratio],[LeastScore],[ServerChargeRatio],[LeastCharge],[LeastPower],[LeastCount],[IsEnable] FROM [CXTreasureDB].[dbo].[TradeSet]");
                using (dr)
                {
                    if (dr.Read())
                    {
                        model.ServerChargeRatio = Convert.ToInt32(dr["ServerChargeRatio"]);
                        model.LeastScore = Convert.ToDecimal(dr["LeastScore"]).ToOutDecimal();
                        model.SaleTimes = dr["SaleTimes"].ToString() == "0" ? "无限" : dr["SaleTimes"].ToString();
                        model.OpenTime = dr["OpenTime"].ToString();
                        model.BankInfo = writeBankInfo;
                    }
                }
            }
            catch (Exception ex)
            {
                CoSysLog.WriteErrorLog("WapController-TradeMall", ex);
            }
            #endregion
            #region 提交处理
            if (base.Request.HttpMethod == "POST")
            {
                int iPayMinLiuShui = 0;
                int iPayMinbeishu = 0;
                int PayMinZENGSONGYINGIWAI_IsEnable = 0;
                DateTime PayMinZENGSONGYINGIWAI_Date = DateTime.MaxValue;

                #region 关于首次充值赠送容错处理

                // Only the first rechargesetting row is read. ZengSongZhouQi is used as the period
                // in days, LiuShuiBeiShu as the turnover multiplier, and IsEnable as the switch
                // for the rule below. Any null column falls back to 0.
                String sql = "select top 1 * from rechargesetting";
                SqlDataReader data;
                try
                {
                    data = DBHelper.ExecuteReader(DBHelper.TreasureDBConnStr, CommandType.Text, sql);
                    using (data)
                    {
                        if (data.Read())
                        {
                            if (data["ZhuanZhangZengSong"] != DBNull.Value)
                            {

                                int ZhuanZhangZengSong = Convert.ToInt32(data["ZhuanZhangZengSong"]);
                            }
                            if (data["WangYinZengSong"] != DBNull.Value)
                            {
                                int WangYinZengSong = Convert.ToInt32(data["WangYinZengSong"]);
                            }
                            iPayMinLiuShui = data["ZengSongZhouQi"] == DBNull.Value ? 0 : Convert.ToInt32(data["ZengSongZhouQi"]);
                            iPayMinbeishu = data["LiuShuiBeiShu"] == DBNull.Value ? 0 : Convert.ToInt32(data["LiuShuiBeiShu"]);
                            PayMinZENGSONGYINGIWAI_IsEnable = data["IsEnable"] == DBNull.Value ? 0 : Convert.ToInt32(data["IsEnable"]);
                            if (data["StartTime"] != DBNull.Value)
                            {
                                PayMinZENGSONGYINGIWAI_Date = Convert.ToDateTime(data["StartTime"]);
                            }
                            else
                            {
                                PayMinZENGSONGYINGIWAI_Date = DateTime.MaxValue;
                            }
                        }
                    }
                }
                catch (Exception ex)
                {
                    CoSysLog.WriteErrorLog("WapController-TradeMall", ex);
                }
                #endregion

                #region 首充赠送流水限制
                //开启首充赠送流水限制
                if (PayMinZENGSONGYINGIWAI_IsEnable == 1 && iPayMinLiuShui > 0)
                {
                    decimal songjifen = 0;
                    decimal songjinbi = 0;
                    DateTime dtSendtime = DateTime.MaxValue;

                    #region 流水累计问题
                    // The newest SystemAward row with the first-recharge-bonus reason for this
                    // user is taken as the starting point. Its PayAmount, Score and CollectDate
                    // feed the check below.
                    sql = "SELECT top 1 * FROM SystemAward(NOLOCK) WHERE UserID=" + UserCenterManage.GetUserCenter().Userid + " and Reason='周期内首次充值赠送' order by id desc";
                    ///2、查询出最后一次首次充值赠送记录作为起算点，查询2中，充值金额RechargeValue，赠送积分RechargeScore，赠送日期
                    try
                    {
                        SqlDataReader msdr = DBHelper.ExecuteReader(DBHelper.TreasureDBConnStr, CommandType.Text, sql);
                        using (msdr)
                        {
                            if (msdr.Read())
                            {
                                songjifen = msdr["PayAmount"] == DBNull.Value ? 0 : Convert.ToInt32(msdr["PayAmount"]);
                                songjinbi = msdr["Score"] == DBNull.Value ? 0 : Convert.ToDecimal(msdr["Score"]);
                                dtSendtime = msdr["CollectDate"] == DBNull.Value ? DateTime.MaxValue : Convert.ToDateTime(msdr["CollectDate"]);
                            }
                        }
                    }
                    catch (Exception ex)
                    {
                        CoSysLog.WriteErrorLog("WapController-TradeMall", ex);
                    }
                    songjinbi = songjinbi.ToOutDecimal();

                    // The required base is the paid amount plus the bonus score after
                    // ToOutDecimal. For example, PayAmount 100 and an output bonus of 20 give 120.
                    // With no award row both stay 0 and the rule is skipped.
                    songjifen = songjifen + songjinbi;


                    ///3、先判断第一条件：周期内未流水，返回提示：赠送金币具有附加条件：充值后xx小时玩家流水达到充值金币的xx倍（流水=所有游戏的投注总和，如棋牌游戏算有效流水金额），流水累积需要在领取赠送后xx小时内完成。未达成条件不能进行兑换。
                    if (songjifen != 0)
                    {
                        DateTime d1 = dtSendtime.Date; DateTime d2 = DateTime.Now;
                        System.TimeSpan diff = d2.Subtract(d1);


                        // The rule applies only from the award's calendar day up to the configured
                        // number of days after it. With a period of 3 and an award three days ago
                        // it applies, and on the fourth day it no longer does.
                        if (diff.TotalDays <= iPayMinLiuShui && diff.TotalDays >= 0)
                        {
                            decimal liushui = 0;
                            // Turnover is the sum of absolute game scores since the start of the
                            // award day, converted by ToOutDecimal. A null sum, meaning no games,
                            // counts as 0.
                            sql = "select sum(abs(gamescore)) as liushui from recordusergameinfo(nolock) where userid=" + UserCenterManage.GetUserCenter().Userid + " and leavetime>=" + d1.ToLongTime();
                            object m_liushui = DBHelper.ExecuteScalar(DBHelper.TreasureDBConnStr, CommandType.Text, sql);
                            if (m_liushui == null || m_liushui == DBNull.Value)
                            {
                                liushui = 0;
                            }
                            else
                            {
                                liushui = Convert.ToDecimal(m_liushui).ToOutDecimal();
                            }
                            // The required turnover is the base times the multiplier. With base
                            // 120 and multiplier 3 the user needs 360. A turnover of 300 returns
                            // the view with both numbers in the message and no sale is made.
                            decimal desedsongjifn = songjifen * iPayMinbeishu;
                            if (liushui < desedsongjifn) //兑换未达到双倍流水要求
                            {
                                model.EerrorMessage = string.Format("流水({0}金币)未达到兑换要求({1}金币),请您继续游戏", liushui, desedsongjifn);
                                return View(model);
                            }
                        }
                    }
                    #endregion
                }
                #endregion

                #region 交易处理
                decimal decSell = 0;

                string errorMessageKey = string.Empty;//语言包
                if (decimal.TryParse(amount, out decSell))
                {
                    // The entered amount is converted to the internal unit with ToInDecimal before
                    // it is compared with the session score and the minimum, which are converted
                    // the same way.
                    decSell = decSell.ToInDecimal();
                    UserCenter userInfo = UserCenterManage.GetUserCenter();
                    // The open hours are inclusive whole hours. With "9-22", a sale at 22:30
                    // passes because the hour is 22, and one at 23:05 is rejected.
                    string[] times = model.OpenTime.Split('-');
                    int timeStart = Convert.ToInt32(times[0]);
                    int timeEnd = Convert.ToInt32(times[1]);
                    int nowHour = DateTime.Now.Hour;

                    // The balance check uses the score stored in the session at login, not the
                    // score just read from the database.
                    if (decSell > userInfo.Score.ToInDecimal())
                    {
                        model.EerrorMessage = WebSitMessage.GetString("GetScoreInfu");
                    }
                    else if (decSell < model.LeastScore.ToInDecimal())
                    {
                        model.EerrorMessage = WebSitMessage.GetString("TradeMallAmountWrong");
                    }
                    else if (timeStart > nowHour || timeEnd < nowHour)
                    {
                        model.EerrorMessage = WebSitMessage.GetString("TradeMallClose");
                    }
                    else
                    {
                        // Both passwords are hashed with ProcessManage.MD5 before they reach
                        // YB_SellScore. @Djm is "C", then the user ID, then the local time as
                        // yyMMddHHmmssff, and @GoldSell is the same amount converted back by
                        // ToOutDecimal.
                        SqlParameter[] Parameters = { 
					                    new SqlParameter("@return", SqlDbType.Int),
                                        new SqlParameter("@USERID", userInfo.Userid),
				                        new SqlParameter("@ScoreSell", decSell),  
				                        new SqlParameter("@Djm", "C" + userInfo.Userid + System.DateTime.Now.ToString("yyMMddHHmmssff")),
                                        new SqlParameter("@UserIP", ProcessManage.UIP()),
                                        new SqlParameter("@GoldSell", decSell.ToOutDecimal()),
                                        new SqlParameter("@LogonPass", ProcessManage.MD5(login_pwd)),
                                        new SqlParameter("@InsurePass", ProcessManage.MD5(account_pwd)),
                                        new SqlParameter("@AlipayID", string.Empty),
                                        new SqlParameter("@TenpayID", string.Empty),
                                        new SqlParameter("@SellType", 1)};
                        Parameters[0].Direction = ParameterDirection.ReturnValue;
                        try
                        {
                            DBHelper.ExecuteNonQuery(DBHelper.TreasureDBConnStr, CommandType.StoredProcedure, "YB_SellScore", Parameters);
                        }
                        catch (Exception ex)
                        {
                            CoSysLog.WriteErrorLog("WapController-TradeMall", ex);
                            // A failing procedure call sets the return value to -1, which is not
                            // in the switch below, so the user gets the ServerError message.
                            Parameters[0].Value = -1;
                        }
                        int result = Convert.ToInt32(Parameters[0].Value);
                        // Return 0 means the sale went through, and the score on the page is
                        // reduced locally by the sold amount instead of being read again. Other
                        // codes are mapped to language-pack keys through WebSitMessage.GetString.
                        if (result == 0)
                        {
                            model.Score = model.Score - decSell.ToOutDecimal();
                            model.EerrorMessage = WebSitMessage.GetString("TradeMallSucess");
                        }
                        else
                        {
                            switch (result)
                            {
                                case 100:
                                    errorMessageKey = "IsGameLocker";
                                    break;
                                case 101:
                                    errorMessageKey = "TradeMallAmountWrong";
                                    break;
                                case 102:
                                    errorMessageKey = "TradeMallNoTimes";
                                    break;
                                case 103:
                                    errorMessageKey = "SellWrong";
                                    break;
                                case 99:
                                    errorMessageKey = "LogonPassWrong";
                                    break;
                                case 98:
                                    errorMessageKey = "InsurePassWrong";
                                    break;
                                case 106:
                                    errorMessageKey = "TradeMallPlayerCount";
                                    break;
                                default:
                                    errorMessageKey = "ServerError";
                                    break;
                            }
                            model.EerrorMessage = WebSitMessage.GetString(errorMessageKey);
                        }
                    }
                }
                else
                {
                    model.EerrorMessage = WebSitMessage.GetString("TradeMallAmountWrong");
                }
                #endregion
            }
            return View(model);

            #endregion
        }

        /// <summary>
        /// On GET this only shows the form with whatever BankInfo was passed, including an error
        /// message set by the redirect. On POST it needs the session, saves the fields through
        /// YB_UpdateBankInfo_LZ, and goes to TradeMall when the procedure returns 1.
        /// </summary>
        public ActionResult BindBank(BankInfo bankinfo)
        {
            if (base.Request.HttpMethod == "POST")
            {
                if (!UserCenterManage.IsLogin())
                {
                    bankinfo.EerrorMessage = WebSitMessage.GetString("UpdateBankInfoWrong");
                    return View(bankinfo);
                }
                SqlParameter[] Parameters = {
                                        new SqlParameter("@return", SqlDbType.Int), 
                                        new SqlParameter("@BankAccount", bankinfo.BankAccount),
                                        new SqlParameter("@BankName", bankinfo.BankName),
				                        new SqlParameter("@BankNum", bankinfo.BankNum),
                                        new SqlParameter("@BankAddress", bankinfo.BankAddress),  
				                        new SqlParameter("@Userid", UserCenterManage.GetUserID()),
                                        new SqlParameter("@QQ", bankinfo.QQ),
                                        new SqlParameter("@MobilePhone", bankinfo.Mobile)};
                Parameters[0].Direction = ParameterDirection.ReturnValue;
                try
                {
                    DBHelper.ExecuteNonQuery(DBHelper.GameUserDBConnStr, CommandType.StoredProcedure, "YB_UpdateBankInfo_LZ", Parameters);
                }
                catch (Exception ex)
                {
                    CoSysLog.WriteErrorLog("WapController-BindBank", ex);
                }
                // If the procedure threw, Value is still null, Convert.ToInt32 gives 0, and the
                // form comes back with the update-failed message.
                if (Convert.ToInt32(Parameters[0].Value) == 1)
                {
                    return RedirectToAction("TradeMall",bankinfo);
                }
                else
                {
                    bankinfo.EerrorMessage = WebSitMessage.GetString("UpdateBankInfoWrong");
                    return View(bankinfo);
                }
            }
            return View(bankinfo);
        }

        /// <summary>
        /// 获取对应的任务信息
        /// </summary>
        /// <param name="taskId"></param>
        /// <param name="userId"></param>
        /// <returns></returns>
        private int GetTaskStatus(int taskId, int userId)
        {
            // NET_countspaixing returns 0 when the user has not taken the task, and this method
            // then returns -1. A null scalar also becomes 0. Otherwise the Status column from
            // GameUserTask is returned, or -2 when there is no row or the read fails.
            string proName = "NET_countspaixing";
            SqlParameter[] parameters ={new SqlParameter("@UserID", userId),
                                         new SqlParameter("@TaskID",taskId)};
            int r = Convert.ToInt32(DBHelper.ExecuteScalar(DBHelper.TreasureDBConnStr, CommandType.StoredProcedure, proName, parameters));
            if (r == 0)
            {
                return -1;
            }
            else
            {
                string query = "select Status from GameUserTask where userid=" + userId + "and taskid=" + taskId + " ";
                try
                {
                    SqlDataReader dr = DBHelper.ExecuteReader(DBHelper.TreasureDBConnStr, CommandType.Text, query);
                    using (dr)
                    {
                        if (dr.Read())
                        {
                            return Convert.ToInt32(dr["Status"]);
                        }
                        else
                        {
                            return -2;
                        }
                    }
                }
                catch (Exception ex)
                {
                    CoSysLog.WriteErrorLog("WapController-GetTaskStatus", ex);
                    return -2;
                }
            }
        }

        #endregion
        #region 晋级赛
        /// <summary>
        /// This lists active type-2 tasks in started rooms, each in its own section, with a button
        /// chosen by GetTaskStatus. That means two more database queries per task row. There is no
        /// try/catch here, so a query failure reaches the caller.
        /// </summary>
        public ActionResult PaiXing()
        {
            StringBuilder sbDayTask = new StringBuilder();
            string Accounts = string.Empty;
            if (UserCenterManage.IsLogin())
            {
                UserCenter model = UserCenterManage.GetUserCenter();
                Accounts = model.Accounts;

                #region 每日任务查询
                string showHtml = "<div class=\"full3\"><table width=\"800\" border=\"0\"><tr><td width=\"29\"><img src=\"/images/full.png\" width=\"31\" height=\"31\" /></td><td width=\"646\">活动名称：{0}&nbsp;&nbsp;奖励 {1} 金币，<a href='###' onclick=\"RuleMessage('{2}')\" >查看规则</a>&nbsp;&nbsp;可领取 {3} 次</td><td width=\"211\" rowspan=\"2\">{5}</td></tr><tr><td>&nbsp;</td><td> <span style=\"color:#ffa53b; font-style: italic;\">任务进度：{4}</span></td></tr></table></div>";
                string query = string.Format(@"SELECT T.TaskID,ServerName,Taskname,AwardValue,T.Counts,Complete,DESCRIBE,ISNULL(Progress,0) as Progress 
                                FROM CXTreasureDB..TaskInfo T 
                                LEFT JOIN CXServerInfoDB.dbo.GameKindItem G 
                                ON G.KindID = T.KindID 
                                INNER JOIN CXServerInfoDB.dbo.GameRoomList R 
                                ON R.ServerId = T.ServerID 
                                LEFT JOIN CXTreasureDB.dbo.GameUserTask GT 
                                ON GT.TaskID = T.TaskID  AND GT.UserID = {0}
                                WHERE TaskType = 2 AND Effective = 1 AND R.StartStatus = 1 
                                ORDER BY T.TaskID DESC", model.Userid);
                SqlDataReader dr = DBHelper.ExecuteReader(DBHelper.TreasureDBConnStr, CommandType.Text, query, new SqlParameter("@USERID", model.Userid));
                using (dr)
                {
                    while (dr.Read())
                    {
                        int TaskID = Convert.ToInt32(dr["TaskID"]);
                        sbDayTask.AppendFormat("<div class=\"full5\"><div class=\"full4\"><span style=\" font-size:16px; font-weight:bold;\">{0}</span></div>", Convert.ToString(dr["ServerName"]));
                        string buttonStr = "<a href=\"###\" onclick=\"{0}\" ><img src=\"/images/{1}.png\" width=\"198\" height=\"53\" /></a>";
                        //获取任务状态
                        int TaskStatus = GetTaskStatus(Convert.ToInt32(dr["TaskID"]), model.Userid);
                        string buttonHtml = string.Empty;
                        // -1 offers GetTask, 0 shows taken but not finished, 1 offers GetAward,
                        // and 2 shows already claimed. Any other status, such as -2, leaves the
                        // button cell empty.
                        switch (TaskStatus)
                        {
                            case -1:
                                buttonHtml = string.Format(buttonStr, "GetTask(" + TaskID + ")", "renwu");
                                break;
                            case 0:
                                buttonHtml = string.Format(buttonStr, "", "renwu1");
                                break;
                            case 1:
                                buttonHtml = string.Format(buttonStr, "GetAward(" + TaskID + ")", "jiangli");
                                break;
                            case 2:
                                buttonHtml = string.Format(buttonStr, "", "jiangli1");
                                break;
                        }
                        // Progress is shown as "progress/complete". The query's ISNULL turns a
                        // missing user row into 0, so a new task shows "0/10" when ten rounds are
                        // required.
                        sbDayTask.AppendFormat(showHtml, Convert.ToString(dr["TaskName"]), Convert.ToDecimal(dr["AwardValue"]).ToOutDecimalStr(), Convert.ToString(dr["DESCRIBE"]), Convert.ToString(dr["Counts"]), Convert.ToString(dr["Progress"]) + "/" + Convert.ToString(dr["Complete"]), buttonHtml);
                        sbDayTask.Append("</div>");
                    }
                }
                #endregion
            }
            else
            {
                sbDayTask.AppendFormat("<div class=\"full5\"><div class=\"full2\"><span style=\" font-size:16px; font-weight:bold;\">请<a href=\"{0}\" style=\" font-size:16px; font-weight:bold; \">登陆</a>后再来领取...</span></div><div class=\"full4\"></div></div>", "/UserCenter/Login");
            }
            ViewData["Accounts"] = Accounts;
            ViewData["TaskData"] = sbDayTask.ToString();
            return View();
        }
        /// <summary>
        /// This builds the same task list as PaiXing, for a POST request. It returns the HTML
        /// fragment directly as content so the page can replace its list. Each button gets the id
        /// btn_&lt;TaskID&gt;, and section headers use the full2 class.
        /// </summary>
        [HttpPost]
        public ActionResult PaiXingData()
        {
            StringBuilder sbDayTask = new StringBuilder();
            string Accounts = string.Empty;
            if (UserCenterManage.IsLogin())
            {
                UserCenter model = UserCenterManage.GetUserCenter();
                Accounts = model.Accounts;

                #region 每日任务查询
                string showHtml = "<div class=\"full3\"><table width=\"700\" border=\"0\"><tr><td width=\"29\"><img src=\"/images/full.png\" width=\"31\" height=\"31\" /></td><td width=\"646\">活动名称：{0}&nbsp;&nbsp;奖励 {1} 金币，<a href='###' onclick=\"RuleMessage('{2}')\" >查看规则</a>&nbsp;&nbsp;可领取 {3} 次</td><td width=\"211\" rowspan=\"2\">{5}</td></tr><tr><td>&nbsp;</td><td> <span style=\"color:#ffa53b; font-style: italic;\">任务进度：{4}</span></td></tr></table></div>";
                string query = string.Format(@"SELECT T.TaskID,ServerName,Taskname,AwardValue,T.Counts,Complete,DESCRIBE,ISNULL(Progress,0) as Progress 
                                FROM CXTreasureDB..TaskInfo T 
                                LEFT JOIN CXServerInfoDB.dbo.GameKindItem G 
                                ON G.KindID = T.KindID 
                                INNER JOIN CXServerInfoDB.dbo.GameRoomList R 
                                ON R.ServerId = T.ServerID 
                                LEFT JOIN CXTreasureDB.dbo.GameUserTask GT 
                                ON GT.TaskID = T.TaskID  AND GT.UserID = {0}
                                WHERE TaskType = 2 AND Effective = 1 AND R.StartStatus = 1 
                                ORDER BY T.TaskID DESC", model.Userid);
                SqlDataReader dr = DBHelper.ExecuteReader(DBHelper.TreasureDBConnStr, CommandType.Text, query, new SqlParameter("@USERID", model.Userid));
                using (dr)
                {
                    while (dr.Read())
                    {
                        int TaskID = Convert.ToInt32(dr["TaskID"]);
                        sbDayTask.AppendFormat("<div class=\"full5\"><div class=\"full2\"><span style=\" font-size:16px; font-weight:bold;\">{0}</span></div>", Convert.ToString(dr["ServerName"]));
                        string buttonStr = "<a href=\"###\" onclick=\"{0}\" id=\"btn_" + TaskID + "\" ><img src=\"/images/{1}.png\" width=\"198\" height=\"53\" /></a>";
                        //获取任务状态
                        int TaskStatus = GetTaskStatus(Convert.ToInt32(dr["TaskID"]), model.Userid);
                        string buttonHtml = string.Empty;
                        switch (TaskStatus)
                        {
                            case -1:
                                buttonHtml = string.Format(buttonStr, "GetTask(" + TaskID + ")", "renwu");
                                break;
                            case 0:
                                buttonHtml = string.Format(buttonStr, "", "renwu1");
                                break;
                            case 1:
                                buttonHtml = string.Format(buttonStr, "GetAward(" + TaskID + ")", "jiangli");
                                break;
                            case 2:
                                buttonHtml = string.Format(buttonStr, "", "jiangli1");
                                break;
                        }
                        sbDayTask.AppendFormat(showHtml, Convert.ToString(dr["TaskName"]), Convert.ToDecimal(dr["AwardValue"]).ToOutDecimalStr(), Convert.ToString(dr["DESCRIBE"]), Convert.ToString(dr["Counts"]), Convert.ToString(dr["Progress"]) + "/" + Convert.ToString(dr["Complete"]), buttonHtml);
                        sbDayTask.Append("</div>");
                    }
                }
                #endregion
            }
            else
            {
                sbDayTask.AppendFormat("<div class=\"full5\"><div class=\"full2\"><span style=\" font-size:16px; font-weight:bold;\">请<a href=\"{0}\" style=\" font-size:16px; font-weight:bold; \">登陆</a>后再来领取...</span></div><div class=\"full4\"></div></div>", "/UserCenter/Login");
            }
            ViewData["Accounts"] = Accounts;
            return Content(sbDayTask.ToString());
        }

        #endregion

        public ActionResult SignActivity()
        {
            return View();
        }

        #region 绑定有奖
        /// <summary>
        /// The binding reward is offered only when the account has MoorMachine = 1 and all seven
        /// listed profile fields are non-empty. The claim is then checked against YB_BindingActive
        /// by machine serial, so a second account on the same machine sees "already claimed".
        /// </summary>
        public ActionResult BindingActive()
        {
            string Accounts = string.Empty;
            StringBuilder sbActive = new StringBuilder();
            if (UserCenterManage.IsLogin())
            {
                UserCenter model = UserCenterManage.GetUserCenter();
                Accounts = model.Accounts;

                #region  查询有没有可以领取  机器码绑定奖励
                string query = "SELECT EMail,BankName,BankNum,BankAddress,Compellation,MachineSerial,MobilePhone FROM dbo.AccountsInfo A LEFT JOIN IndividualDatum I ON A.UserID = I.UserID WHERE A.UserID = @Userid AND MoorMachine = 1";
                StringBuilder createHtml = new StringBuilder();
                // isEnable starts as true, meaning not yet eligible. With no matching row it stays
                // true and the page says binding is not complete.
                bool isEnable = true;//不可以领取
                string machineSerial = string.Empty;

                try
                {
                    SqlDataReader dr = DBHelper.ExecuteReader(DBHelper.GameUserDBConnStr, CommandType.Text, query, new SqlParameter("@Userid", model.Userid));
                    using (dr)
                    {
                        if (dr.Read())
                        {
                            // The loop stops at the first empty column. A single null or empty
                            // value among the seven keeps the user ineligible.
                            for (int j = 0; j < dr.FieldCount; j++)
                            {
                                isEnable = string.IsNullOrEmpty(Convert.ToString(dr[j]));
                                if (isEnable)
                                {
                                    break;
                                }
                            }
                            machineSerial = Convert.ToString(dr["MachineSerial"]);
                        }
                    }
                }
                catch (Exception ex)
                {
                    CoSysLog.WriteErrorLog("WapController-BindingActive", ex);
                }
                string imgName = string.Empty;
                string result;
                string buttonClick = string.Empty;
                if (!isEnable)
                {
                    // This lookup sits outside the try block, so a database error here reaches the
                    // caller instead of being logged.
                    object userId = DBHelper.ExecuteScalar(DBHelper.GameUserDBConnStr, CommandType.Text, "SELECT USERID FROM YB_BindingActive WHERE MachineSerial = @MachineSerial", new SqlParameter("@MachineSerial", machineSerial));
                    if (userId == null || userId == DBNull.Value)
                    {
                        imgName = "jiangli";
                        result = "领取绑定奖励";
                        buttonClick = "onclick=\"javascript:GetBindingAward()\"";
                    }
                    else
                    {
                        imgName = "jiangli1";
                        result = "您已经领取过奖励。";
                    }
                }
                else
                {
                    imgName = "jiangli1";
                    result = "你还没有完成绑定。";
                    // When the binding is incomplete the button is hidden with an inline style
                    // instead of being left out of the markup.
                    buttonClick = "style='display:none'";
                }
                #endregion
                string createHtmlStr = " <div class=\"full5\"><div class=\"full2\"><span style=\" font-size:16px; font-weight:bold;\"></span></div><div class=\"full3\"><table width=\"700\" border=\"0\"><tr><td width=\"29\"><img src=\"/images/full.png\" width=\"31\" height=\"31\" /></td><td width=\"646\" id=\"td_text\">{0}</td><td width=\"211\" rowspan=\"2\"><a href=\"###\" {2} id=\"lnkGetReward\" ><img src=\"/images/{1}.png\" width=\"198\" height=\"53\" /></a></td></tr><tr><td>&nbsp;</td><td><span style=\"color:#ffa53b; font-style: italic;\"> <span ></span></span></td></tr></table></div></div>";
                sbActive.AppendFormat(createHtmlStr, result, imgName, buttonClick);
            }
            else
            {
                sbActive.AppendFormat("<div class=\"full5\"><div class=\"full2\"><span style=\" font-size:16px; font-weight:bold;\">请<a href=\"{0}\" style=\" font-size:16px; font-weight:bold;\">登陆</a>后再来领取...</span></div><div class=\"full4\"></div></div>", "/UserCenter/Login");
            }
            ViewData["Accounts"] = Accounts;
            ViewData["BindData"] = sbActive.ToString();
            return View();
        }

        #endregion
        public ActionResult Iframe()
        {
            return View();
        }
        #endregion

        #region  用户中心

        /// <summary>
        /// A user who already has a session gets the view straight away. Otherwise it logs in from
        /// userid and password like Activity_Index and saves the model for the other centre
        /// actions.
        /// </summary>
        public ActionResult Center_Index(int? userid, string password)
        {
            if (UserCenterManage.IsLogin())
            {
                return View();
            }


            
            if (userid == null || string.IsNullOrEmpty(password))
            {
                return Content("未登陆");
            }
            UserCenter model = null;

            BankInfo bankInfo = new BankInfo();
            try
            {
                SqlDataReader dr = DBHelper.ExecuteReader(DBHelper.GameUserDBConnStr, CommandType.Text, "select Accounts,Gender,InsureScore,LastLogonDate,RegisterDate,RegisterScore,Score,Nullity,Compellation,BankName,BankNum,BankAddress from AccountsInfo a left join IndividualDatum i on i.userid = a.userid where a.userid = @uname and LogonPass = @LogonPass",
                                                       new SqlParameter("@uname", userid),
                                                       new SqlParameter("@LogonPass", password));
                using (dr)
                {
                    if (dr.Read())
                    {
                        model = new UserCenter();
                        model.Gender = Convert.ToInt32(dr["Gender"]) == 1 ? "男" : "女";
                        model.InsureScore = Convert.ToDecimal(dr["InsureScore"]).ToOutDecimal();
                        model.RegisterScore = Convert.ToDecimal(dr["RegisterScore"]).ToOutDecimal();
                        model.LastLogonDate = Convert.ToInt64(dr["LastLogonDate"]).ToDateStr();
                        model.RegisterDate = Convert.ToInt64(dr["RegisterDate"]).ToDateStr();
                        model.Score = Convert.ToDecimal(dr["Score"]).ToOutDecimal();
                        model.Nullity = Convert.ToInt32(dr["Nullity"]) == 0 ? "正常" : "锁定";

                        model.Accounts = dr["Accounts"].ToString();
                        model.LogonPass = password;
                        model.Userid = userid.Value;

                        bankInfo.BankAccount = Convert.ToString(dr["Compellation"]);
                        bankInfo.BankName = Convert.ToString(dr["BankName"]);
                        bankInfo.BankAddress = Convert.ToString(dr["BankAddress"]);
                        bankInfo.BankNum = Convert.ToString(dr["BankNum"]);
                    }
                }
            }
            catch (Exception ex)
            {
                CoSysLog.WriteErrorLog("WapController-Center_Index", ex);
            }
            if (model != null)
            {
                UserCenterManage.SaveService(model);
            }
            else
            {
                return Content("未登陆");
            }

            return View();
        }

        /// <summary>
        /// 修改登陆密码
        /// </summary>
        /// <param name="txtOldpwd"></param>
        /// <param name="txtNewpwd1"></param>
        /// <param name="txtNewpwd2"></param>
        /// <returns></returns>
        [HttpPost]
        [CheckUserLogon]
        public ActionResult Center_ModLoginPasswordSave(string txtOldpwd, string txtNewpwd1, string txtNewpwd2)
        {
            // Besides the CheckUserLogon attribute, the session is checked here, and JSON is
            // returned with errorID 0 for every failure and 1 for success. The old password needs
            // at least 6 characters, the new one 6 to 16, and the confirmation must equal it
            // exactly.
            if (!UserCenterManage.IsLogin())
            {
                return Json(new { errorID = 0, errorMessage = "请登录" });
            }
            if (string.IsNullOrEmpty(txtOldpwd) || txtOldpwd.Length < 6)
            {
                return Json(new { errorID = 0, errorMessage = "请输入原密码" });
            }
            if (string.IsNullOrEmpty(txtNewpwd1) || txtNewpwd1.Length < 6 || txtNewpwd1.Length > 16)
            {
                return Json(new { errorID = 0, errorMessage = "请输入6-16位新密码" });
            }
            if (string.IsNullOrEmpty(txtNewpwd2) || txtNewpwd1 != txtNewpwd2)
            {
                return Json(new { errorID = 0, errorMessage = "两次输入的密码不致" });
            }

            // Both passwords are hashed with ProcessManage.MD5, so the procedure compares hashes.
            // It returns 1 on success and 2 when the old password is wrong. A thrown call leaves a
            // null value that Convert.ToInt32 turns into 0, which is reported as failure.
            SqlParameter[] Parameters = {
                    new SqlParameter("@return", SqlDbType.Int),
					new SqlParameter("@LOGONPASS", ProcessManage.MD5(txtNewpwd1)),
					new SqlParameter("@O_LOGONPASS", ProcessManage.MD5(txtOldpwd)),
					new SqlParameter("@USERID", UserCenterManage.GetUserID())};
            Parameters[0].Direction = ParameterDirection.ReturnValue;
            try
            {
                DBHelper.ExecuteNonQuery(DBHelper.GameUserDBConnStr, CommandType.StoredProcedure, "YB_UpdateLogonpass", Parameters);
            }
            catch (Exception ex)
            {
                CoSysLog.WriteErrorLog("WapController-Center_ModLoginPasswordSave", ex);
            }
            int result = Convert.ToInt32(Parameters[0].Value);
            if (result == 1)
            {
                return Json(new { errorID = 1, errorMessage = WebSitMessage.WriteErrorMessageText("UpLogonPassSucess") });
            }
            else if (result == 2)
            {
                return Json(new { errorID = 0, errorMessage = WebSitMessage.WriteErrorMessageText("OldLogonPassWrong") });
            }
            else
            {
                return Json(new { errorID = 0, errorMessage = WebSitMessage.WriteErrorMessageText("UpLogonPassFail") });
            }
        }

        #region 修改银行密码
        /// <summary>
        /// 修改银行密码
        /// </summary>
        /// <returns></returns>
        public ActionResult Center_ModifyBankPassword()
        {
            // Without a session this returns plain text instead of the view.
            if (!UserCenterManage.IsLogin())
            {
                return Content("请登录");
            }
            return View();
        }

        /// <summary>
        /// 修改银行密码保存
        /// </summary>
        /// <param name="txtOldpwd"></param>
        /// <param name="txtNewpwd1"></param>
        /// <param name="txtNewpwd2"></param>
        /// <returns></returns>
        [HttpPost]
        [CheckUserLogon]
        public ActionResult Center_ModifyBankPasswordSave(string txtOldpwd, string txtNewpwd1, string txtNewpwd2)
        {
            // This uses the same length and match rules as the login-password change but calls
            // YB_UpdateInInsurePass for the insure password. Return 1 is success and 2 is a wrong
            // old password. Its messages reuse the login-password message keys.
            if (!UserCenterManage.IsLogin())
            {
                return Json(new { errorID = 0, errorMessage = "请登录" });
            }
            if (string.IsNullOrEmpty(txtOldpwd) || txtOldpwd.Length < 6)
            {
                return Json(new { errorID = 0, errorMessage = "请输入原密码" });
            }
            if (string.IsNullOrEmpty(txtNewpwd1) || txtNewpwd1.Length < 6 || txtNewpwd1.Length > 16)
            {
                return Json(new { errorID = 0, errorMessage = "请输入6-16位新密码" });
            }
            if (string.IsNullOrEmpty(txtNewpwd2) || txtNewpwd1 != txtNewpwd2)
            {
                return Json(new { errorID = 0, errorMessage = "两次输入的密码不致" });
            }

            SqlParameter[] Parameters = {
                    new SqlParameter("@return", SqlDbType.Int),
					new SqlParameter("@InsurePassPASS", ProcessManage.MD5(txtNewpwd1)),
					new SqlParameter("@O_InsurePassPASS", ProcessManage.MD5(txtOldpwd)),
					new SqlParameter("@USERID", UserCenterManage.GetUserID())};
            Parameters[0].Direction = ParameterDirection.ReturnValue;
            try
            {
                DBHelper.ExecuteNonQuery(DBHelper.GameUserDBConnStr, CommandType.StoredProcedure, "YB_UpdateInInsurePass", Parameters);
            }
            catch (Exception ex)
            {
                CoSysLog.WriteErrorLog("WapController-Center_ModifyBankPasswordSave", ex);
            }
            int result = Convert.ToInt32(Parameters[0].Value);
            if (result == 1)
            {
                return Json(new { errorID = 1, errorMessage = WebSitMessage.WriteErrorMessageText("UpLogonPassSucess") });
            }
            else if (result == 2)
            {
                return Json(new { errorID = 0, errorMessage = WebSitMessage.WriteErrorMessageText("OldLogonPassWrong") });
            }
            else
            {
                return Json(new { errorID = 0, errorMessage = WebSitMessage.WriteErrorMessageText("UpLogonPassFail") });
            }
        }
        #endregion

        #region 游戏记录
        /// <summary>
        /// 游戏记录
        /// </summary>
        /// <returns></returns>
        public ActionResult Center_GameRecord()
        {
            // Like the other centre pages, this returns plain text when there is no session and
            // otherwise only renders the view.
            if (!UserCenterManage.IsLogin())
            {
                return Content("请登录");
            }
            return View();
        }

        #endregion
        #endregion
    }
}
