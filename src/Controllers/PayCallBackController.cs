/*
 * Receives asynchronous payment notifications from a set of payment gateways and, when a
 * notification checks out, credits the matching order in the database. Each action reads the
 * request fields, rebuilds that gateway's signing input in a fixed field order with a merchant
 * key, then compares the result with the posted signature. The key comes from GetRechargeConfig or
 * AppSettings. Some gateways instead use a helper that verifies or decrypts the message. On a
 * verified success the action fills a ShareDetailInfo (order id, caller IP, amount) and passes it
 * to FillTxtOnLine, which runs one stored procedure. The reply text is the acknowledgement string
 * the gateway expects. Several actions also write request data to files under App_Data, either
 * appending or overwriting.
 */
using _5dd.MerPay.Util;
using com.jubaopay.Util;
using DBUtility;
using IPSVERIFYLib;
using Model.CXGameUserDB;
using Newtonsoft.Json;
using System;
using System.Collections.Generic;
using System.Collections.Specialized;
using System.Configuration;
using System.Data;
using System.Data.SqlClient;
using System.IO;
using System.Security.Cryptography;
using System.Text;
using System.Web;
using System.Web.Mvc;
using System.Web.Script.Serialization;
using System.Web.Security;
using JaldeTra.Filters;
using JaldeTra.Models;
using JaldeTra.Models.PayForm;
namespace JaldeTra.Controllers
{
    /// <summary>
    /// Each public action here is a notification endpoint for one gateway or channel. The only
    /// shared pieces are FillTxtOnLine, GetOrderLogPath, GetRequestPost and the App_Data log files.
    /// GetRechargeConfig(name[, n]) supplies the per-gateway merchant values read here: KeyValue,
    /// Password, MerNo, ReturnURL and WapReturnURL.
    /// </summary>
    public class PayCallBackController : BaseController
    {
        /// <summary>
        /// Reads every field from the query string through FormatQueryString and hands all of them
        /// to Buy.VerifyCallback, which reports a bad signature through a non-empty ErrMsg. Only a
        /// successful result (R1_Code "1") with R9_BType "2" credits the order. BType "1" only
        /// returns an HTML receipt built from the verified fields.
        /// </summary>
        public ActionResult YBBankCallBack()
        {
            // The writer opens in append mode and seeks to the end, so each call adds one
            // timestamped line with the raw URL rather than replacing the log.
            StreamWriter streamWriter = new StreamWriter(base.Server.MapPath("~/App_Data/YeePay_Bank.log"), true);
            streamWriter.BaseStream.Seek(0L, SeekOrigin.End);
            streamWriter.WriteLine("[" + DateTime.Now.ToString() + "]" + base.Request.RawUrl);
            streamWriter.Flush();
            streamWriter.Close();
            // The order number and raw query are recorded through Buy.logstr before verification,
            // so rejected notifications are logged as well.
            Buy.logstr(FormatQueryString.GetQueryString("r6_Order"), base.Request.Url.Query, "");
            // Arguments are positional and must follow VerifyCallback's parameter order, with hmac
            // last. A reordering would make every signature check fail.
            BuyCallbackResult callbackResult = Buy.VerifyCallback(FormatQueryString.GetQueryString("p1_MerId"), FormatQueryString.GetQueryString("r0_Cmd"), FormatQueryString.GetQueryString("r1_Code"), FormatQueryString.GetQueryString("r2_TrxId"), FormatQueryString.GetQueryString("r3_Amt"), FormatQueryString.GetQueryString("r4_Cur"), FormatQueryString.GetQueryString("r5_Pid"), FormatQueryString.GetQueryString("r6_Order"), FormatQueryString.GetQueryString("r7_Uid"), FormatQueryString.GetQueryString("r8_MP"), FormatQueryString.GetQueryString("r9_BType"), FormatQueryString.GetQueryString("rp_PayDate"), FormatQueryString.GetQueryString("hmac"));
            // An empty ErrMsg is the only signal of a valid signature. Any text in it sends the
            // request to the invalid-signature reply.
            if (string.IsNullOrEmpty(callbackResult.ErrMsg))
            {
                if (callbackResult.R1_Code == "1")
                {
                    if (callbackResult.R9_BType == "1")
                    {
                        // This branch only shows the verified product id, order number, amount and
                        // transaction number to the browser. No database write happens here.
                        return Content("支付成功!<br>商品ID:" + callbackResult.R5_Pid + "<br>商户订单号:" + callbackResult.R6_Order + "<br>支付金额:" + callbackResult.R3_Amt + "<br>易宝支付交易流水号:" + callbackResult.R2_TrxId + "<BR>");
                    }
                    if (callbackResult.R9_BType == "2")
                    {
                        // The amount is parsed again from the raw r3_Amt value, for example
                        // "10.00" becomes 10.00m. A non-numeric value makes Convert.ToDecimal
                        // throw, and nothing in this action catches it.
                        ShareDetailInfo detailInfo = new ShareDetailInfo
                        {
                            OrderID = FormatQueryString.GetQueryString("r6_Order"),
                            IPAddress = ProcessManage.UIP(),
                            PayAmount = Convert.ToDecimal(FormatQueryString.GetQueryString("r3_Amt"))
                        };
                        // isVB 0 and czType 0 are the values passed by every caller of
                        // FillTxtOnLine in this controller.
                        FillTxtOnLine(detailInfo, 0, 0);
                        // The literal "SUCCESS" is the acknowledgement returned to the gateway
                        // after the credit.
                        return Content("SUCCESS");
                    }
                }
                else
                {
                    return Content("支付失败!");
                }
            }
            else
            {
                return Content("交易签名无效!");
            }
            // Reached only when R1_Code is "1" but R9_BType is neither "1" nor "2". The gateway
            // then gets an empty body.
            return Content(string.Empty);
        }

        /// <summary>
        /// The mobile channel posts an encrypted data field plus encryptkey. checkYbCallbackResult
        /// turns them into a JSON string, or into a fixed failure text when verification fails. The
        /// JSON is deserialized into YBCallBack, and status 1 credits the order. Everything runs
        /// inside a try block, so any exception, including one from FillTxtOnLine, ends in the
        /// failure reply instead of an error page.
        /// </summary>
        public ActionResult YBBankCallBackWap()
        {
            try
            {
                // Both form fields are required; if either is absent the action returns before any
                // decryption is attempted.
                if (Request.Form["data"] == null || Request.Form["encryptkey"] == null)
                {
                    return Content("参数不正确！");
                }
                string data = Request.Form["data"].ToString();
                string encryptkey = Request.Form["encryptkey"].ToString();                
                // The helper reports failure through its return value rather than an exception, so
                // the next line compares against the exact failure text.
                string result = JaldeTra.Models.PayForm.YeepayHelper.YJPayUtil.checkYbCallbackResult(data, encryptkey);                
                // The comparison is exact, so any result other than that one text is treated as
                // verified JSON and deserialized.
                if (result != "验签未通过")
                {
                    JavaScriptSerializer serializer = new JavaScriptSerializer();
                    YBCallBack YBResult = serializer.Deserialize<YBCallBack>(result);
                    // FileMode.Create truncates the file, so errYB.txt only ever holds the
                    // decrypted JSON of the most recent verified notification.
                    FileStream fs = new FileStream(Server.MapPath("~/App_Data/errYB.txt"), FileMode.Create);
                    Byte[] mybyte = System.Text.Encoding.Default.GetBytes(result);
                    fs.Write(mybyte, 0, mybyte.Length);
                    fs.Flush();
                    fs.Close();
                    //处理具体业务
                    if (YBResult.status == 1)
                    {
                        //充值成功
                        ShareDetailInfo detailInfo = new ShareDetailInfo
                        {
                            OrderID = YBResult.orderid,
                            IPAddress = ProcessManage.UIP(),
                            PayAmount = YBResult.amount / 100
                        };
                        // The amount arrives in the smallest currency unit and is divided by 100
                        // first, so 5000 is credited as 50.
                        FillTxtOnLine(detailInfo, 0, 0);
                        // Only this path returns "SUCCESS"; a non-1 status returns a failure text.
                        return Content("SUCCESS");
                    }
                    else
                    {
                        //充值失败
                        return Content("支付失败！");
                    }
                }
                else
                {
                    return Content("验签未通过！");
                }
            }
            catch(Exception error) {

                // Any exception in the block above overwrites err.txt with the exception text. The
                // action then replies with a failure message, so the gateway never sees the
                // success acknowledgement.
                FileStream fs = new FileStream(Server.MapPath("~/App_Data/err.txt"), FileMode.Create);
                Byte[] mybyte = System.Text.Encoding.Default.GetBytes(error.ToString());
                fs.Write(mybyte, 0, mybyte.Length);
                fs.Flush();
                fs.Close();
                return Content("支付失败！");
            }
        }
        /// <summary>
        /// Card-channel notification verified by SZX.VerifyCallback with 14 query-string fields. A
        /// valid signature with R1_Code "1" credits the order, and any exception is written to a
        /// file. The action then falls through to an empty reply.
        /// </summary>
        public ActionResult YBCardCallBack()
        {
            try
            {
                // Appends a timestamped copy of the raw URL to the card log before verification,
                // the same way the bank action does.
                StreamWriter cardLog = new StreamWriter(base.Server.MapPath("~/App_Data/YeePay_Card.log"), true);
                cardLog.BaseStream.Seek(0, SeekOrigin.End);
                cardLog.WriteLine("[" + DateTime.Now.ToString() + "]" + Request.RawUrl);
                cardLog.Flush();
                cardLog.Close();
                // Positional arguments must match SZX.VerifyCallback's parameter order, with hmac
                // last.
                SZXCallbackResult szxCallback = SZX.VerifyCallback(
                 FormatQueryString.GetQueryString("r0_Cmd"),
                 FormatQueryString.GetQueryString("r1_Code"),
                 FormatQueryString.GetQueryString("p1_MerId"),
                 FormatQueryString.GetQueryString("p2_Order"),
                 FormatQueryString.GetQueryString("p3_Amt"),
                 FormatQueryString.GetQueryString("p4_FrpId"),
                 FormatQueryString.GetQueryString("p5_CardNo"),
                 FormatQueryString.GetQueryString("p6_confirmAmount"),
                 FormatQueryString.GetQueryString("p7_realAmount"),
                 FormatQueryString.GetQueryString("p8_cardStatus"),
                 FormatQueryString.GetQueryString("p9_MP"),
                 FormatQueryString.GetQueryString("pb_BalanceAmt"),
                 FormatQueryString.GetQueryString("pc_BalanceAct"),
                  FormatQueryString.GetQueryString("hmac"));
                // An empty ErrMsg means the signature was accepted.
                if (string.IsNullOrEmpty(szxCallback.ErrMsg))
                {
                    if (szxCallback.R1_Code == "1")
                    {

                        // The credited amount is P3_Amt from the verified result; the confirm,
                        // real and balance amounts are passed into verification but do not affect
                        // the credit.
                        ShareDetailInfo detailInfo = new ShareDetailInfo
                        {
                            OrderID = szxCallback.P2_Order,
                            IPAddress = ProcessManage.UIP(),
                            PayAmount = Convert.ToDecimal(szxCallback.P3_Amt)
                        };
                        FillTxtOnLine(detailInfo, 0, 0);
                        return Content("SUCCESS");
                    }
                    else
                    {
                        return Content("支付失败!");
                    }
                }
                else
                {
                    return Content("交易签名无效!");
                }
            }
            catch(Exception ex) {
                // Uses HttpContext.Server to map the path; the file is truncated on each error, so
                // it holds only the latest exception.
                FileStream fs = new FileStream(HttpContext.Server.MapPath("~/App_Data/YBCardError.txt"), FileMode.Create);
                Byte[] mybyte = System.Text.Encoding.Default.GetBytes(ex.ToString());
                fs.Write(mybyte, 0, mybyte.Length);
                fs.Flush();
                fs.Close();
            }
            // Only reached after the catch block, because every path inside the try returns.
            return Content(string.Empty);
        }
        /// <summary>
        /// Verifies an MD5 over BillNo, Amount and Succeed joined by "&amp;" with the configured
        /// key appended. With BillNo "A1", Amount "10.00", Succeed "88" and key K, the input is
        /// "A1&amp;10.00&amp;88&amp;K". Request.Params searches the query string, form, cookies and
        /// server variables. Calling ToString on a missing field throws a NullReferenceException
        /// before any check.
        /// </summary>
        public ActionResult HCBankCallBack()
        {
            //根据商户订单账号查找出对应信息
            RechargeConfig _info = GetRechargeConfig(PayFrom.HC.ToString());
            // KeyValue from the gateway's configuration entry is the shared MD5 secret appended at
            // the end of the signing input.
            string MD5Key = _info.KeyValue;//MD5密钥

            string billno = Request.Params["BillNo"].ToString(); //商户的订单号,连米支付返回
            string amount = Request.Params["Amount"].ToString(); // 订单金额,连米支付返回
            string Succeed = Request.Params["Succeed"].ToString(); //88表示成功，非88为失败;连米支付返回

            string Result = Request.Params["Result"].ToString();     //连米支付支付结果。
            string md5_string = Request.Params["SignMD5info"].ToString();//MD5加密结果,连米支付返回

            // 拼接商户订单号和金额和密钥
            string md5 = billno + "&" + amount + "&" + Succeed + "&" + MD5Key;
            // HashPasswordForStoringInConfigFile returns the hash as uppercase hex.
            string MD5 = System.Web.Security.FormsAuthentication.HashPasswordForStoringInConfigFile(
                md5,
                "MD5");

            // The comparison is ordinal and case-sensitive, so a lowercase signature from the
            // gateway never matches the uppercase local hash.
            if (md5_string == MD5)
            {
                //md5签名匹配
                if (Succeed == "88")
                {
                    // Succeed "88" is the success code; any other value gets "fail" without
                    // crediting.
                    ShareDetailInfo detailInfo = new ShareDetailInfo
                    {
                        OrderID = billno,
                        IPAddress = ProcessManage.UIP(),
                        PayAmount = Convert.ToDecimal(amount)
                    };

                    FillTxtOnLine(detailInfo, 0, 0);

                    // "ok" is the acknowledgement text for this gateway. "fail" is returned both
                    // for a bad signature and for a non-88 result.
                    return Content("ok");
                }
                else
                {
                    return Content("fail");
                }
            }
            else
            {
                return Content("fail");
            }
        }
        /// <summary>
        /// 敬付通网银
        /// </summary>
        /// <returns></returns>
        public ActionResult QianYiFuBankCallBack()
        {
            // The key and merchant id come from AppSettings rather than GetRechargeConfig. The
            // userid in the signature is therefore the local configured value, not one taken from
            // the request.
            string key = ConfigurationManager.AppSettings["QianYiFu_Key"];
            string userid = ConfigurationManager.AppSettings["QianYiFu_UserID"];

            // Request[] searches the query string, form, cookies and server variables in turn, so
            // these fields may come from either GET or POST.
            string money = Request["money"];
            string orderid = Request["orderid"];
            string returncode = Request["returncode"];
            string sign = Request["sign"];

            // The signing input is returncode, userid, orderid, money and keyvalue in that order,
            // as "name=value" pairs joined by "&", for example
            // "returncode=1&userid=U&orderid=O&money=10&keyvalue=K".
            StringBuilder sbStr1 = new StringBuilder();
            sbStr1.Append("returncode=" + returncode);
            sbStr1.Append("&userid=" + userid);
            sbStr1.Append("&orderid=" + orderid);
            sbStr1.Append("&money=" + money);
            sbStr1.Append("&keyvalue=" + key);

            string MD5SIGN = FormsAuthentication.HashPasswordForStoringInConfigFile(sbStr1.ToString(), "MD5");
            // The hash is uppercase hex, but the match ignores case, so either case from the
            // gateway is accepted. A missing sign field makes Equals throw a
            // NullReferenceException.
            if (sign.Equals(MD5SIGN, StringComparison.OrdinalIgnoreCase))
            {
                // Returncode "1" is the only value that credits the order.
                if (returncode == "1")
                {
                    ShareDetailInfo detailInfo = new ShareDetailInfo
                    {
                        OrderID = orderid,
                        IPAddress = ProcessManage.UIP(),
                        PayAmount = Convert.ToDecimal(money)
                    };
                    FillTxtOnLine(detailInfo, 0, 0);
                    return Content("success");

                }
                else
                {
                    return Content("fail");
                }

            }
            // A signature mismatch lands here with the same "fail" text used for a non-success
            // result.
            return Content("fail");
        }

        /// <summary>
        /// 企旺网银充值回调
        /// </summary>
        /// <returns></returns>
        public ActionResult QWCardCallBack()
        {

            //取得加密前的字符串 
            //敬付通以GET方式，请求要充值金额 ，参数如下：  
            /*returncode：交易状态
             * 通知状态:
             * 通知状态: 1 成功 
                          2 处理中 
                          9 失败 
                          11 其他金额不符 
                          12 订单中会员与充值会员不符 
                          13 其他会员或充值中会员不可用 */
            //userID:商户ID
            //orderid: 商户订单id，最多30字节
            //typeid: 卡种类型，具体取值说明见附录3

            //productid: 卡面额类型，具体取值说明见附录3
            //cardno: 用户提交卡序列号
            //cardpwd: 用户提交卡密码
            //money:提交卡面额，第4步请求传过来的面额
            //realmoney:实际完成的卡面额（主要用于显示）
            /*cardstatus: 
            0:合法卡，第三方提交验证成功 ，平台处理中
            非0:卡状态错误*/
            //sign: MD5( returncode={0}&userid = {1}&orderid = {2}&typeid = {3}&productid = {4}&cardno = {5}&cardpwd = {6}&money = {7}&realmoney = {8}&cardstatus = {9} &keyvalue = {10}
            //ext:备注/自定义信息，一般用于传递用户名，根据情况使用，请视情说明，该字段和errtype在卡状态为4或5时才返回。
            //errtype:出错类型，全额卡出错时会返回一个代码，部分解释如下：根据第10条有出错返回码说明。
            string returncode = Request.QueryString["returncode"].ToString().Trim().ToLower();
            // Every field is trimmed and lowercased before use. The signature is therefore
            // computed over the lowercased values, and the comparison assumes the gateway's sign
            // is lowercase hex. A missing required field throws at ToString.
            string userid = Request.QueryString["userid"].ToString().Trim().ToLower();
            string orderid = Request.QueryString["orderid"].ToString().Trim().ToLower();
            string typeid = Request.QueryString["typeid"].ToString().Trim().ToLower();
            string productid = Request.QueryString["productid"].ToString().Trim().ToLower();
            string cardno = Request.QueryString["cardno"].ToString().Trim().ToLower();
            string cardpwd = Request.QueryString["cardpwd"].ToString().Trim().ToLower();
            string money = Request.QueryString["money"].ToString().Trim().ToLower();
            string realmoney = Request.QueryString["realmoney"].ToString().Trim().ToLower();
            string cardstatus = Request.QueryString["cardstatus"].ToString().Trim().ToLower();
            string sign = Request.QueryString["sign"].ToString().Trim().ToLower();
            // Ext and errtype are optional; a missing value becomes an empty string instead of
            // throwing.
            string ext = (Request.QueryString["ext"] ?? "").Trim().ToLower();
            string errtype = (Request.QueryString["errtype"] ?? "").Trim();

            // Looks up the order by the lowercased order id. A null result only writes a charge
            // log entry, and processing continues either way.
            _5dd.MerPay.Cache.T_WithdrawalsOrder info = _5dd.MerPay.Service.PayWithdrawalsOrderService.Instance.GetWithdrawalsOrderInfo(orderid);
            if (info == null)
            {
                RecordChargeLog(JaldeTra.Models.PayForm.PayFrom.QW.ToString(), orderid, "supplied success", "nofind query order");
            }

            // KeyValue is the signing secret for the notification check below; Password is used
            // when building Sign.
            Model.CXGameUserDB.RechargeConfig _info = GetRechargeConfig(JaldeTra.Models.PayForm.PayFrom.QW.ToString());
            //商户在平台的key，该字段由平台给出，平台和商户交涉后提供
            string keyvalue = _info.KeyValue;
            string UPASSWORD = _info.Password;


            string query = string.Format("/interface/query_api.aspx?userid={0}&orderid={1}", userid, orderid);
            string Sign = EncryptionHelper.Md5Encrypt(string.Concat("userid=", userid, "&orderid=",
                orderid, UPASSWORD), userid);
            string requestUrl = string.Concat("http://pay.qw31.com", query, "&sign=", Sign);
            Console.WriteLine(requestUrl);
            // GetOrderLogPath returns null when the order id contains characters that are not
            // allowed in a file name. In that case no per-order log file is written.
            string qwLogPath = GetOrderLogPath(orderid, "QW_Retrun.txt");
            if (qwLogPath != null)
            {
                // FileMode.Create overwrites any earlier log for the same order, so the file
                // reflects only the latest notification.
                System.IO.FileStream _FileStream = new System.IO.FileStream(qwLogPath, System.IO.FileMode.Create);
                // The card password is written as asterisks, while the other received fields are
                // written as received after lowercasing.
                Byte[] mybyte = System.Text.Encoding.Default.GetBytes("/n/n商户订单号：" + orderid + "/////////////typeid： " + typeid + "/n/n/n/nproductid：" + productid + "cardno：" + cardno + "/n/n/n/cardpwd：******" + "/n/n/n/money：" + money + "/n/n/n/realmoney：" + realmoney + "/n/n/n/cardstatus：" + cardstatus + "/n/n/n/sign：" + sign + "/n/n/n/ext：" + ext + "/n/n/n/errtype：" + errtype + "/n/n/n/returncode：" + returncode);
                _FileStream.Write(mybyte, 0, mybyte.Length);
                _FileStream.Flush();
                _FileStream.Close();
            }

            // Field order must match the gateway's signing scheme: returncode, userid, orderid,
            // typeid, productid, cardno, cardpwd, money, realmoney, cardstatus, then keyvalue.
            string signstr = String.Format("returncode={0}&userid={1}&orderid={2}&typeid={3}&productid={4}&cardno={5}&cardpwd={6}&money={7}&realmoney={8}&cardstatus={9}&keyvalue={10}",
                returncode,
                userid,
                orderid,
                typeid,
                productid,
                cardno,
                cardpwd,
                money,
                realmoney,
                cardstatus,
                keyvalue);
            // Lowercasing the uppercase hex lets it match the lowercased sign from the request.
            signstr = FormsAuthentication.HashPasswordForStoringInConfigFile(signstr, "md5").ToLower();
            //接收到的smg和加密后的数据smg进行对比，完全相等则数据完整
            if (signstr == sign)
            {
                // Only returncode "1" together with cardstatus "1" leads to a credit. Every other
                // combination leaves the order unchanged.
                switch (returncode)
                {
                    case "1":      // 1 成功
                        if (cardstatus == "1")
                        {
                            // The order id was lowercased on input and is uppercased here, so
                            // "qw123" is credited as "QW123". realmoney, not money, sets the
                            // credited amount.
                            ShareDetailInfo detailInfo = new ShareDetailInfo
                            {
                                OrderID = orderid.ToUpper(),
                                IPAddress = ProcessManage.UIP(),
                                PayAmount = Convert.ToDecimal(realmoney)
                            };
                            FillTxtOnLine(detailInfo, 0, 0);
                            // The success log entry is written only after FillTxtOnLine returns.
                            // An exception from the credit skips it and escapes the action.
                            RecordChargeLog(JaldeTra.Models.PayForm.PayFrom.QW.ToString(), orderid, "OK", "充值成功");
                        }
                        break;
                    case "11":     // 11 其他金额不符
                        // For returncode "11" with cardstatus "0", each listed errtype only breaks
                        // out of the switch, so this branch ends with no credit and no log.
                        if (cardstatus == "0")
                        {
                            switch (errtype)
                            {
                                case "1001": //OK 提交数据的加密签名错误
                                    break;
                                case "1002": //OK 没有此商户
                                    break;
                                case "1003": //OK 额度验证错误，超出允许的额度
                                    break;
                                case "1004": //OK 没有开放的支付渠道
                                    break;
                                case "1005": //OK 暂时不支持连通组合支付
                                    break;
                                case "1006": //OK 单笔订单限额错误
                                    break;
                                case "1007": //OK 非法访问，没有权限提交订单
                                    break;
                                case "1008": //OK 商户尚未开通此支付通道
                                    break;
                                case "1009": //OK IP黑名单
                                    break;
                            }
                        }
                        break;
                }
            }
            // "ok" is returned for every outcome, including a signature mismatch, so the gateway
            // receives the same acknowledgement whether or not anything was credited.
            return base.Content("ok");
        }
        /// <summary>
        /// 华夏支付银行卡回调
        /// </summary>
        /// <returns></returns>
        public ActionResult HXBankCallBack()
        {
            // Reads the fields through Request[], so they may come from the query string or the
            // form.
            string billno = Request["billno"];//商户订单号
            string amount = Request["amount"];//金额
            string Currencytype = Request["Currency_type"];////币种
            string date = Request["date"];//日期
            string succ = Request["succ"];//支付结果
            string msg = Request["msg"];//交易返回信息
            string attach = Request["attach"];//摘要
            string ipsbillno = Request["ipsbillno"];//IPS订单号
            string retencodetype = Request["retencodetype"];
            string signature = Request["signature"];//签名信息
            string bankbillno = Request["bankbillno"];//银行订单号
            // The signed message is each field name followed directly by its value, with no
            // separators, in this fixed order. For example billno "B1" and amount "10.00" give
            // "billnoB1currencytype…amount10.00date…". Note that the name "currencytype" differs
            // from the request field "Currency_type".
            string msg_md5 = "billno" + billno + "currencytype" + Currencytype + "amount" + amount + "date" + date
                           + "succ" + succ + "ipsbillno" + ipsbillno + "retencodetype" + retencodetype;


            // Stays false unless one of the two verification branches succeeds. Any retencodetype
            // other than "16" or "17" is therefore treated as an invalid signature.
            bool isok = false;
            // The configuration is fetched for every call, but only the "17" branch reads its key.
            RechargeConfig _rechargeConfig = GetRechargeConfig(PayFrom.HX.ToString());
            // Type "16" verifies an RSA signature over msg_md5 with the public certificate whose
            // path is in AppSettings["publickey"].
            if (retencodetype == "16")
            {
                string PublicCerFilePath = ConfigurationManager.AppSettings["publickey"].ToString();//公钥证书存放位置
                RSAMD5Class _myassignclass = new RSAMD5Class();
                // VerifyMessage reports success with the value 0; any other value leaves isok
                // false.
                int nVerify = _myassignclass.VerifyMessage(PublicCerFilePath, msg_md5, signature);
                if (nVerify == 0)
                {
                    isok = true;
                }
            }
            else if (retencodetype == "17")
            {
                string Md5key = _rechargeConfig.KeyValue; //MD5KEY
                // Type "17" is a plain MD5 of msg_md5 with the key appended, lowercased and then
                // compared exactly with the posted signature.
                string localsignature = FormsAuthentication.HashPasswordForStoringInConfigFile(msg_md5 + Md5key, "MD5").ToLower();
                if (localsignature == signature)
                {
                    isok = true;
                }
            }

            if (isok)
            {
                // Succ "Y" is the only success value. A verified failure returns a failure text
                // without crediting.
                if (succ == "Y")
                {
                    ShareDetailInfo detailInfo = new ShareDetailInfo
                    {
                        OrderID = billno,
                        IPAddress = ProcessManage.UIP(),
                        PayAmount = Convert.ToDecimal(amount)
                    };
                    FillTxtOnLine(detailInfo, 0, 0);
                    return Content("ok");
                }
                else
                {
                    return Content("交易失败!");
                }
            }
            else
            {
                return Content("交易签名无效!");
            }
        }
        /// <summary>
        /// 摩宝360 网银支付异步回调
        /// </summary>
        /// <returns></returns>
        public ActionResult MbBankCallBack()
        {
            // Splits the raw form body around the "&signMsg=" marker instead of reading fields one
            // by one. The text before the marker, kept still URL-encoded, becomes signMsg. The
            // text after it becomes custom and is URL-decoded before both are passed to
            // verifyData.
            string split = "&signMsg=";
            // Request.Form.ToString() rebuilds the posted body as a URL-encoded "name=value&…"
            // string.
            string query_string = Request.Form.ToString();
            string orderStatus = "";
            if (Request.Form["orderStatus"] != null) { orderStatus = Request.Form["orderStatus"].ToString(); }

            string orderNo = "";
            if (Request.Form["orderNo"] != null) { orderNo = Request.Form["orderNo"].ToString(); }

            string tradeAmt = "";
            if (Request.Form["tradeAmt"] != null) { tradeAmt = Request.Form["tradeAmt"].ToString(); }


            // If "&signMsg=" is absent, IndexOf returns -1 and Substring(0, -1) throws
            // ArgumentOutOfRangeException. The action then fails before any verification.
            string signMsg = query_string.Substring(0, query_string.IndexOf(split));
            string custom = query_string.Substring(query_string.IndexOf(split) + split.Length);
            string split2 = "&notifyType=";
            // For "a=1&orderNo=X&signMsg=ABC&notifyType=1", custom is "ABC&notifyType=1" and is
            // cut to "ABC". If notifyType came before signMsg, the else branch removes it from the
            // front part instead.
            int len = custom.IndexOf(split2);
            // A position of 0 is not trimmed; only a marker found after the first character
            // counts.
            if (len > 0)
            {
                custom = custom.Substring(0, len);
            }
            else
            {
                len = signMsg.IndexOf(split2);
                if (len > 0)
                {
                    signMsg = signMsg.Substring(0, len);
                }
            }


            // Only the part after the marker is URL-decoded; the front part stays exactly as
            // Request.Form.ToString() encoded it.
            custom = HttpUtility.UrlDecode(custom);
            bool IsRight = Mobo360SignUtil.Instance.verifyData(custom, signMsg);

            // The per-order file records the front text, order number, status, amount and the
            // verification result. It is written whether or not verification passed.
            string mbLogPath = GetOrderLogPath(orderNo, "MB_Retrun.txt");
            if (mbLogPath != null)
            {
                System.IO.FileStream _FileStream = new System.IO.FileStream(mbLogPath, System.IO.FileMode.Create);
                Byte[] mybyte = System.Text.Encoding.Default.GetBytes(signMsg + "/n/n商户订单号：" + orderNo + "/////////////交易状态： " + orderStatus + "/n/n/n/n金额：" + tradeAmt + "签名：" + IsRight);
                _FileStream.Write(mybyte, 0, mybyte.Length);
                _FileStream.Flush();
                _FileStream.Close();
            }
            // Verification and orderStatus "1" are both required for a credit. A verified non-1
            // status returns a failure text.
            if (IsRight)
            {
                //1表示成功
                if (orderStatus == "1")
                {
                    ShareDetailInfo detailInfo = new ShareDetailInfo
                    {
                        OrderID = orderNo,
                        IPAddress = ProcessManage.UIP(),
                        PayAmount = Convert.ToDecimal(tradeAmt)
                    };
                    FillTxtOnLine(detailInfo, 0, 0);
                    return Content("SUCCESS");
                }
                else
                {
                    return Content("支付失败!");
                }
            }
            else
            {
                return Content("交易签名无效!");
            }
        }

        /// <summary>
        /// 宝付网银回调
        /// </summary>
        /// <returns></returns>
        public ActionResult BaoFuBankCallBack()
        {
            //	商户在宝付支付系统中的会员号(8位数字,由宝付支付提供）
            string merchant_id = Request.Params["MemberID"];
            //商户在宝付支付系统中的终端号(4位数字,由宝付支付提供）
            string terminal_id = Request.Params["TerminalID"];
            //商户订单号，6-14位数字字母组合，如：000000-ZZZZZZ
            string orderid = Request.Params["TransID"];
            //支付结果（1成功，0失败）
            string returncode = Request.Params["Result"];
            //订单结果返回说明
            string msg = Request.Params["ResultDesc"];
            //商户订单金额，精确到分
            string amount = Request.Params["FactMoney"];
            //商户自定义参数1,在支付通知（S2S）中会原样返回给商户
            string backUrl = Request.Params["AdditionalInfo"];
            //订单支付成功时间，如果未支付成功，返回值为空
            string paytime = Request.Params["SuccTime"];
            //MD5 签名，对上述参数按特定顺序排序并跟上8位密钥进行MD5加密验证数据是否来自宝付
            string md5_string = Request.Params["Md5Sign"].ToLower();
            //根据商户订单账号查找出对应信息
            RechargeConfig _info = GetRechargeConfig(PayFrom.BF.ToString());
            // The signing input is "name=value" pairs joined by "~|~". The secret key is placed as
            // the value of Md5Sign, for example
            // "MemberID=100~|~TerminalID=200~|~TransID=O~|~…~|~Md5Sign=K". Md5Sign is lowercased
            // as it is read, so a missing field throws a NullReferenceException.
            string MD5Key = _info.KeyValue;//MD5密钥
            string Split = "~|~";
            string md5 = "MemberID=" + merchant_id +
                Split + "TerminalID=" + terminal_id +
                Split + "TransID=" + orderid +
                Split + "Result=" + returncode +
                Split + "ResultDesc=" + msg +
                Split + "FactMoney=" + amount +
                Split + "AdditionalInfo=" + backUrl +
                Split + "SuccTime=" + paytime +
                Split + "Md5Sign=" + MD5Key;
            // Both sides are lowercased, so the match ignores hex case.
            if (md5_string.ToLower() == BFForm.Md5Encrypt(md5).ToLower())
            {
                //md5签名匹配
                if (returncode == "1")
                {
                    // FactMoney is in cents, so "1000" is credited as 10.
                    ShareDetailInfo detailInfo = new ShareDetailInfo
                    {
                        OrderID = orderid,
                        IPAddress = ProcessManage.UIP(),
                        PayAmount = Convert.ToDecimal(amount) / 100
                    };
                    FillTxtOnLine(detailInfo, 0, 0);
                    // "OK" is the acknowledgement. A verified failure returns a failure text, and
                    // a bad signature returns "Md5CheckFail".
                    return Content("OK");
                }
                else
                {
                    return Content("交易失败");
                }
            }
            else
            {
                return Content("Md5CheckFail");
            }
        }

        /// <summary>
        /// Same signing rule, amount scaling and replies as BaoFuBankCallBack. Here the key comes
        /// from GetRechargeConfig(BF, 1), which selects a separate configuration entry, so the card
        /// channel may use a different secret.
        /// </summary>
        public ActionResult BaoFuCardCallBack()
        {
            //	商户在宝付支付系统中的会员号(8位数字,由宝付支付提供）
            string merchant_id = Request.Params["MemberID"];
            //商户在宝付支付系统中的终端号(4位数字,由宝付支付提供）
            string terminal_id = Request.Params["TerminalID"];
            //商户订单号，6-14位数字字母组合，如：000000-ZZZZZZ
            string orderid = Request.Params["TransID"];
            //支付结果（1成功，0失败）
            string returncode = Request.Params["Result"];
            //订单结果返回说明
            string msg = Request.Params["ResultDesc"];
            //商户订单金额，精确到分
            string amount = Request.Params["FactMoney"];
            //商户自定义参数1,在支付通知（S2S）中会原样返回给商户
            string backUrl = Request.Params["AdditionalInfo"];
            //订单支付成功时间，如果未支付成功，返回值为空
            string paytime = Request.Params["SuccTime"];
            //MD5 签名，对上述参数按特定顺序排序并跟上8位密钥进行MD5加密验证数据是否来自宝付
            string md5_string = Request.Params["Md5Sign"].ToLower();
            //根据商户订单账号查找出对应信息
            RechargeConfig _info = GetRechargeConfig(PayFrom.BF.ToString(), 1);
            string MD5Key = _info.KeyValue;//MD5密钥
            string Split = "~|~";
            string md5 = "MemberID=" + merchant_id +
                Split + "TerminalID=" + terminal_id +
                Split + "TransID=" + orderid +
                Split + "Result=" + returncode +
                Split + "ResultDesc=" + msg +
                Split + "FactMoney=" + amount +
                Split + "AdditionalInfo=" + backUrl +
                Split + "SuccTime=" + paytime +
                Split + "Md5Sign=" + MD5Key;
            // The comparison ignores case because both sides are lowercased.
            if (md5_string.ToLower() == BFForm.Md5Encrypt(md5).ToLower())
            {
                //md5签名匹配
                if (returncode == "1")
                {

                    // FactMoney is divided by 100 here too, so "2500" credits 25.
                    ShareDetailInfo detailInfo = new ShareDetailInfo
                    {
                        OrderID = orderid,
                        IPAddress = ProcessManage.UIP(),
                        PayAmount = Convert.ToDecimal(amount) / 100
                    };
                    FillTxtOnLine(detailInfo, 0, 0);
                    return Content("OK");
                }
                else
                {
                    return Content("交易失败");
                }
            }
            else
            {
                return Content("Md5CheckFail");
            }
        }

        /// <summary>
        /// 国付宝回调
        /// </summary>
        /// <returns></returns>
        public ActionResult GuoFuBaoBankCallBack()
        {
            //接收返回参数
            string version = Request.Form["version"];
            // Every field is read from the posted form. Only those placed in pwd below take part
            // in the signature: charset, language, signType, msgExt, bankCode, tranFinishTime and
            // the remarks can change without affecting it.
            string charset = Request.Form["charset"];
            string language = Request.Form["language"];
            string signType = Request.Form["signType"];
            string tranCode = Request.Form["tranCode"];
            string merchantID = Request.Form["merchantID"];
            string merOrderNum = Request.Form["merOrderNum"];
            string tranAmt = Request.Form["tranAmt"];
            string feeAmt = Request.Form["feeAmt"];
            string frontMerUrl = Request.Form["frontMerUrl"];
            string backgroundMerUrl = Request.Form["backgroundMerUrl"];
            string tranDateTime = Request.Form["tranDateTime"];
            string tranIP = Request.Form["tranIP"];
            string respCode = Request.Form["respCode"];
            string msgExt = Request.Form["msgExt"];
            string orderId = Request.Form["orderId"];
            string gopayOutOrderId = Request.Form["gopayOutOrderId"];
            string bankCode = Request.Form["bankCode"];
            string tranFinishTime = Request.Form["tranFinishTime"];
            string merRemark1 = Request.Form["merRemark1"];
            string merRemark2 = Request.Form["merRemark2"];

            // KeyValue from the configuration entry becomes the VerficationCode value at the end
            // of the signing input.
            RechargeConfig _info = GetRechargeConfig(PayFrom.GFB.ToString());
            string MD5Key = _info.KeyValue;//MD5密钥

            string signValue = Request.Form["signValue"];

            // Each field is written as "name=[value]" and concatenated with no separators.
            // gopayServerTime is always empty brackets, and the key goes last as VerficationCode.
            // For example, version "2.1" and tranCode "4020" begin the string as
            // "version=[2.1]tranCode=[4020]merchantID=[…".
            string pwd = "version=[" + version + "]tranCode=[" + tranCode + "]merchantID=[" +
                merchantID + "]merOrderNum=[" + merOrderNum +
                "]tranAmt=[" + tranAmt + "]feeAmt=[" +
                feeAmt + "]tranDateTime=[" + tranDateTime +
                "]frontMerUrl=[" + frontMerUrl + "]backgroundMerUrl=[" +
                backgroundMerUrl + "]orderId=[" + orderId + "]gopayOutOrderId=[" +
                gopayOutOrderId + "]tranIP=[" + tranIP +
                 "]respCode=[" + respCode + "]gopayServerTime=[]VerficationCode=[" + MD5Key + "]";
            string md5pwd = JaldeTra.Models.PayForm.GFBForm.md5(pwd);
            // The hash must equal signValue exactly, including letter case, and respCode must be
            // "0000". Because of short-circuiting, respCode is only read once the signature
            // matches.
            if (md5pwd.Equals(signValue) && respCode.Equals("0000"))
            {
                ShareDetailInfo detailInfo = new ShareDetailInfo
                {
                    OrderID = merOrderNum,
                    IPAddress = ProcessManage.UIP(),
                    PayAmount = Convert.ToDecimal(tranAmt)
                };
                FillTxtOnLine(detailInfo, 0, 0);

                // The reply tells the gateway where to send the user: with ReturnURL R the body is
                // "RespCode=0000|JumpURL=R?r=1".
                return Content("RespCode=0000|JumpURL=" + _info.ReturnURL + "?r" + "=1");

            }
            else
            {
                // Used for both a bad signature and a non-0000 response code; the jump URL is left
                // empty.
                return Content("RespCode=9999|JumpURL=");
            }
        }

        /// <summary>
        /// Same field set, signing string and checks as GuoFuBaoBankCallBack, but the success reply
        /// points to WapReturnURL.
        /// </summary>
        public ActionResult GuoFuBaoBankWapCallBack()
        {
            //接收返回参数
            string version = Request.Form["version"];
            string charset = Request.Form["charset"];
            string language = Request.Form["language"];
            string signType = Request.Form["signType"];
            string tranCode = Request.Form["tranCode"];
            string merchantID = Request.Form["merchantID"];
            string merOrderNum = Request.Form["merOrderNum"];
            string tranAmt = Request.Form["tranAmt"];
            string feeAmt = Request.Form["feeAmt"];
            string frontMerUrl = Request.Form["frontMerUrl"];
            string backgroundMerUrl = Request.Form["backgroundMerUrl"];
            string tranDateTime = Request.Form["tranDateTime"];
            string tranIP = Request.Form["tranIP"];
            string respCode = Request.Form["respCode"];
            string msgExt = Request.Form["msgExt"];
            string orderId = Request.Form["orderId"];
            string gopayOutOrderId = Request.Form["gopayOutOrderId"];
            string bankCode = Request.Form["bankCode"];
            string tranFinishTime = Request.Form["tranFinishTime"];
            string merRemark1 = Request.Form["merRemark1"];
            string merRemark2 = Request.Form["merRemark2"];

            RechargeConfig _info = GetRechargeConfig(PayFrom.GFB.ToString());
            string MD5Key = _info.KeyValue;//MD5密钥

            string signValue = Request.Form["signValue"];

            string pwd = "version=[" + version + "]tranCode=[" + tranCode + "]merchantID=[" +
                merchantID + "]merOrderNum=[" + merOrderNum +
                "]tranAmt=[" + tranAmt + "]feeAmt=[" +
                feeAmt + "]tranDateTime=[" + tranDateTime +
                "]frontMerUrl=[" + frontMerUrl + "]backgroundMerUrl=[" +
                backgroundMerUrl + "]orderId=[" + orderId + "]gopayOutOrderId=[" +
                gopayOutOrderId + "]tranIP=[" + tranIP +
                 "]respCode=[" + respCode + "]gopayServerTime=[]VerficationCode=[" + MD5Key + "]";
            string md5pwd = JaldeTra.Models.PayForm.GFBForm.md5(pwd);
            // An exact, case-sensitive hash match plus respCode "0000" is required before
            // crediting.
            if (md5pwd.Equals(signValue) && respCode.Equals("0000"))
            {
                ShareDetailInfo detailInfo = new ShareDetailInfo
                {
                    OrderID = merOrderNum,
                    IPAddress = ProcessManage.UIP(),
                    PayAmount = Convert.ToDecimal(tranAmt)
                };
                FillTxtOnLine(detailInfo, 0, 0);

                // With WapReturnURL W the reply is "RespCode=0000|JumpURL=W?r=1".
                return Content("RespCode=0000|JumpURL=" + _info.WapReturnURL + "?r" + "=1");

            }
            else
            {
                return Content("RespCode=9999|JumpURL=");
            }
        }
        /// <summary>
        /// 双乾回调
        /// </summary>
        /// <returns></returns>
        public ActionResult SQBankCallBack()
        {
            //根据商户订单账号查找出对应信息
            RechargeConfig _info = GetRechargeConfig(PayFrom.SQ.ToString());
            // MerNo comes from the local configuration rather than the request, so the signature
            // also ties the notification to this merchant number.
            string bank_id = _info.MerNo;//商户编号
            string MD5Key = _info.KeyValue;//MD5密钥

            // Request[] with ToString throws a NullReferenceException when any of these four
            // fields is missing.
            string billno = Request["BillNo"].ToString(); //商户的订单号
            string amount = Request["Amount"].ToString(); // 订单金额
            string Succeed = Request["Succeed"].ToString(); //88表示成功，非88为失败

            string md5_string = Request["MD5info"].ToString();//MD5加密结果

            //按照 “Amount”+“&”+“BillNo”+“&”+“MerNo”+"&"+"Succeed"+"&"+MD5商户Key这五项数值加密的结果，然后，再把加密之后的结果全部小写转为大写
            // 拼接商户订单号和金额和密钥
            string md5 = "Amount=" + amount + "&BillNo=" + billno + "&MerNo=" + bank_id + "&Succeed=" + Succeed + "&" + ProcessManage.MD5(MD5Key).ToUpper();
            // The key is hashed and uppercased first, then the whole string is hashed and
            // uppercased again. For Amount "10.00", BillNo "B1", MerNo M, Succeed "88" and key K,
            // the input is "Amount=10.00&BillNo=B1&MerNo=M&Succeed=88&" + upper(MD5(K)).
            string MD5 = ProcessManage.MD5(
                md5).ToUpper();
            // SQerror.txt is overwritten on every call, before verification, with the order
            // number, amount and status.
            FileStream fs = new FileStream(Server.MapPath("~/App_Data/SQerror.txt"), FileMode.Create);
            Byte[] mybyte = System.Text.Encoding.Default.GetBytes("订单号：" + billno + "支付金额" + amount + "状态" + Succeed);
            fs.Write(mybyte, 0, mybyte.Length);
            fs.Flush();
            fs.Close();
            // The comparison is case-sensitive against the uppercased local hash, so only an
            // uppercase MD5info matches.
            if (md5_string == MD5)
            {
                //md5签名匹配
                if (Succeed == "88")
                {
                    ShareDetailInfo detailInfo = new ShareDetailInfo
                    {
                        OrderID = billno,
                        IPAddress = ProcessManage.UIP(),
                        PayAmount = Convert.ToDecimal(amount)
                    };
                    FillTxtOnLine(detailInfo, 0, 0);

                    return Content("ok");
                }
                else
                {
                    return Content("fail");
                }
            }
            else
            {
                return Content("fail");
            }
        }
        /// <summary>
        /// 网银支付宝回调
        /// </summary>
        /// <returns></returns>
        public ActionResult ZhiFuBankCallBack()
        {

            //根据商户订单账号查找出对应信息
            RechargeConfig _info = GetRechargeConfig("ZF");

            // The configuration entry is selected by the literal "ZF" rather than a PayFrom
            // member.
            string MD5Key = _info.KeyValue;//MD5密钥


            #region 数据
            string merchant_code = Request.Form["merchant_code"];//商户号
            string notify_type = Request.Form["notify_type"];
            string notify_id = Request.Form["notify_id"];
            string interface_version = Request.Form["interface_version"];
            string sign_type = Request.Form["sign_type"];
            string sign = Request.Form["sign"];
            string order_no = Request.Form["order_no"];
            string order_time = Request.Form["order_time"];
            string order_amount = Request.Form["order_amount"];
            string extra_return_param = Request.Form["extra_return_param"];
            string trade_no = Request.Form["trade_no"];
            string trade_time = Request.Form["trade_time"];
            string trade_status = Request.Form["trade_status"];
            string bank_seq_no = Request.Form["bank_seq_no"];
            #endregion

            // The signing string lists parameters in alphabetical name order as "name=value&".
            // Optional ones are added only when present and non-empty, and "key=" plus the secret
            // goes last.
            string signSource = "";

            #region 拼接

            // Only bank_seq_no is trimmed before signing; every other value is used exactly as
            // posted.
            if (bank_seq_no != null && bank_seq_no != "")
            {
                signSource = signSource + "bank_seq_no=" + bank_seq_no.ToString().Trim() + "&";
            }

            if (extra_return_param != null && extra_return_param != "")
            {
                signSource = signSource + "extra_return_param=" + extra_return_param + "&";
            }

            // The interface version is always signed as "V3.0", whatever value the request
            // carried.
            signSource = signSource + "interface_version=V3.0&";

            signSource = signSource + "merchant_code=" + merchant_code + "&";

            // notify_id and notify_type are added as a pair, and only when notify_id is non-empty.
            if (notify_id != null && notify_id != "")
            {
                signSource = signSource + "notify_id=" + notify_id + "&notify_type=" + notify_type + "&";
            }

            // With no bank sequence or extra parameter, the string so far reads like
            // "interface_version=V3.0&merchant_code=M&notify_id=N&notify_type=T&order_amount=10&…".
            signSource = signSource + "order_amount=" + order_amount + "&";

            signSource = signSource + "order_no=" + order_no + "&";

            signSource = signSource + "order_time=" + order_time + "&";

            signSource = signSource + "trade_no=" + trade_no + "&";

            signSource = signSource + "trade_status=" + trade_status + "&";

            if (trade_time != null && trade_time != "")
            {
                signSource = signSource + "trade_time=" + trade_time + "&";
            }

            // The copy is taken before the key is appended, so the file written below never
            // contains the secret.
            string mysign = signSource;

            signSource = signSource + "key=" + MD5Key;



            // The hash is lowercased, and the comparison below is case-sensitive, so the posted
            // sign must be lowercase hex.
            string signstr = FormsAuthentication.HashPasswordForStoringInConfigFile(
               signSource, "md5").ToLower();
            // Overwritten on every call with the unkeyed signing string, whether or not the
            // signature turns out to match.
            FileStream fs = new FileStream(Server.MapPath("~/App_Data/ZHIFUerror2.txt"), FileMode.Create);
            Byte[] mybyte = System.Text.Encoding.Default.GetBytes(mysign);
            fs.Write(mybyte, 0, mybyte.Length);
            fs.Flush();
            fs.Close();
            #endregion

            if (sign == signstr)
            {
                // Trade_status is compared without regard to case, so "success" and "SUCCESS" both
                // credit.
                if (trade_status.ToUpper() == "SUCCESS")
                {
                    ShareDetailInfo detailInfo = new ShareDetailInfo
                    {
                        OrderID = order_no,
                        IPAddress = ProcessManage.UIP(),
                        PayAmount = Convert.ToDecimal(order_amount)
                    };
                    FillTxtOnLine(detailInfo, 0, 0);
                    return Content("SUCCESS");

                }
                else
                {

                    return Content("FAILED");

                }
            }
            // A signature mismatch gets the same "FAILED" reply as a verified non-success status.
            return Content("FAILED");

        }
        /// <summary>
        /// 支付宝回调  手机
        /// </summary>
        /// <returns></returns>
        public ActionResult ZhiFuWapCallBack()
        {
            //根据商户订单账号查找出对应信息
            RechargeConfig _info = GetRechargeConfig("ZF", 2);


            // Same signing rules as ZhiFuBankCallBack. The key comes from the "ZF" entry selected
            // with 2, and the unkeyed string is written to a separate file.
            string MD5Key = _info.KeyValue;//MD5密钥



            #region 数据
            string merchant_code = Request.Form["merchant_code"];//商户号
            string notify_type = Request.Form["notify_type"];
            string notify_id = Request.Form["notify_id"];
            string interface_version = Request.Form["interface_version"];
            string sign_type = Request.Form["sign_type"];
            string sign = Request.Form["sign"];
            string order_no = Request.Form["order_no"];
            string order_time = Request.Form["order_time"];
            string order_amount = Request.Form["order_amount"];
            string extra_return_param = Request.Form["extra_return_param"];
            string trade_no = Request.Form["trade_no"];
            string trade_time = Request.Form["trade_time"];
            string trade_status = Request.Form["trade_status"];
            string bank_seq_no = Request.Form["bank_seq_no"];

            #endregion

            string signSource = "";

            #region 拼接

            // An optional parameter is included only when present and non-empty, which keeps the
            // string in the gateway's alphabetical order.
            if (bank_seq_no != null && bank_seq_no != "")
            {
                signSource = signSource + "bank_seq_no=" + bank_seq_no.ToString().Trim() + "&";
            }

            if (extra_return_param != null && extra_return_param != "")
            {
                signSource = signSource + "extra_return_param=" + extra_return_param + "&";
            }

            // The interface version is fixed at "V3.0" in the signing input.
            signSource = signSource + "interface_version=V3.0&";

            signSource = signSource + "merchant_code=" + merchant_code + "&";

            if (notify_id != null && notify_id != "")
            {
                signSource = signSource + "notify_id=" + notify_id + "&notify_type=" + notify_type + "&";
            }

            signSource = signSource + "order_amount=" + order_amount + "&";

            signSource = signSource + "order_no=" + order_no + "&";

            signSource = signSource + "order_time=" + order_time + "&";

            signSource = signSource + "trade_no=" + trade_no + "&";

            signSource = signSource + "trade_status=" + trade_status + "&";

            if (trade_time != null && trade_time != "")
            {
                signSource = signSource + "trade_time=" + trade_time + "&";
            }
            // Copied before the key is appended, so the file does not contain the secret.
            string mysign = signSource;

            signSource = signSource + "key=" + MD5Key;



            // Lowercase hex is compared exactly with the posted sign.
            string signstr = FormsAuthentication.HashPasswordForStoringInConfigFile(
               signSource, "md5").ToLower();

            // ZHIFwap.txt is overwritten on every call.
            FileStream fs = new FileStream(Server.MapPath("~/App_Data/ZHIFwap.txt"), FileMode.Create);
            Byte[] mybyte = System.Text.Encoding.Default.GetBytes(mysign);
            fs.Write(mybyte, 0, mybyte.Length);
            fs.Flush();
            fs.Close();
            #endregion

            if (sign == signstr)
            {
                // A case-insensitive "SUCCESS" is required before crediting.
                if (trade_status.ToUpper() == "SUCCESS")
                {
                    ShareDetailInfo detailInfo = new ShareDetailInfo
                    {
                        OrderID = order_no,
                        IPAddress = ProcessManage.UIP(),
                        PayAmount = Convert.ToDecimal(order_amount)
                    };
                    FillTxtOnLine(detailInfo, 0, 0);
                    return Content("SUCCESS");

                }
                else
                {

                    return Content("FAILED");

                }
            }
            return Content("FAILED");

        }
        /// <summary>
        /// 毕必付银行回调
        /// </summary>
        /// <returns></returns>
        public ActionResult BiBiFuBankCallBack()
        {
            //根据商户订单账号查找出对应信息
            RechargeConfig _info = GetRechargeConfig(PayFrom.BB.ToString());

            // The eight p-fields are collected into a dictionary and signed together with the
            // configured key by EncryptionHelper.SignCallBack. The result is compared with sign,
            // ignoring case. Only a verified notification with p7_st "success" and p8_reply "1"
            // credits the order; other verified cases redirect to the user-centre result page.
            string p1_md = Request["p1_md"];
            string p2_sn = Request["p2_sn"];
            string p3_xn = Request["p3_xn"];
            string p4_amt = Request["p4_amt"];
            string p5_ex = Request["p5_ex"];
            string p6_pd = Request["p6_pd"];
            string p7_st = Request["p7_st"];
            string p8_reply = Request["p8_reply"];
            string sign = Request["sign"];

            var data = new Dictionary<string, object>()
            {
                {"p1_md",p1_md },
                {"p2_sn",p2_sn },
                {"p3_xn",p3_xn },
                {"p4_amt",p4_amt },
                {"p5_ex",p5_ex },
                {"p6_pd",p6_pd },
                {"p7_st",p7_st },
                {"p8_reply",p8_reply }
            };
            string signStr = EncryptionHelper.SignCallBack(data, _info.KeyValue);
            // A missing sign field makes ToUpper throw a NullReferenceException.
            if (signStr.ToUpper() == sign.ToUpper())
            {
                if (p7_st.ToLower() == "success")
                {
                    // A p8_reply of "1" gets the plain "success" acknowledgement after crediting.
                    // Any other value with a successful status only redirects with s=1, without
                    // touching the database.
                    if (p8_reply == "1")
                    {
                        ShareDetailInfo detailInfo = new ShareDetailInfo
                        {
                            OrderID = p3_xn,
                            IPAddress = ProcessManage.UIP(),
                            PayAmount = Convert.ToDecimal(p4_amt)
                        };
                        FillTxtOnLine(detailInfo, 0, 0);
                        return Content("success");
                    }
                    else
                    {
                        // The route values are carried to BiBiZhiFuPayResult, so the page receives
                        // s=1 along with the order id p3_xn and amount p4_amt.
                        return RedirectToAction("BiBiZhiFuPayResult", "UserCenter", new { s = 1, orderId = p3_xn, amount = p4_amt });
                    }
                }
                else
                {
                    // A non-success status redirects with s=0 and the same order id and amount.
                    return RedirectToAction("BiBiZhiFuPayResult", "UserCenter", new { s = 0, orderId = p3_xn, amount = p4_amt });
                }

            }
            // A signature mismatch returns plain text, without a redirect.
            return Content("签名失败");
        }
        /// <summary>
        /// 毕必付手机回调
        /// </summary>
        /// <returns></returns>
        public ActionResult BiBiFuWapCallBack()
        {
            //根据商户订单账号查找出对应信息
            RechargeConfig _info = GetRechargeConfig(PayFrom.BB.ToString(), 2);

            string p1_md = Request["p1_md"];
            string p2_sn = Request["p2_sn"];
            string p3_xn = Request["p3_xn"];
            string p4_amt = Request["p4_amt"];
            string p5_ex = Request["p5_ex"];
            string p6_pd = Request["p6_pd"];
            string p7_st = Request["p7_st"];
            string p8_reply = Request["p8_reply"];
            string sign = Request["sign"];

            var data = new Dictionary<string, object>()
            {
                {"p1_md",p1_md },
                {"p2_sn",p2_sn },
                {"p3_xn",p3_xn },
                {"p4_amt",p4_amt },
                {"p5_ex",p5_ex },
                {"p6_pd",p6_pd },
                {"p7_st",p7_st },
                {"p8_reply",p8_reply }
            };
            string signStr = EncryptionHelper.SignCallBack(data, _info.KeyValue);
            // The comparison ignores case; a missing sign throws before the comparison.
            if (signStr.ToUpper() == sign.ToUpper())
            {
                if (p7_st.ToLower() == "success")
                {
                    // Only p8_reply "1" credits; other values redirect with s=1 and leave the
                    // order unchanged.
                    if (p8_reply == "1")
                    {
                        ShareDetailInfo detailInfo = new ShareDetailInfo
                        {
                            OrderID = p3_xn,
                            IPAddress = ProcessManage.UIP(),
                            PayAmount = Convert.ToDecimal(p4_amt)
                        };
                        FillTxtOnLine(detailInfo, 0, 0);
                        return Content("success");
                    }
                    else
                    {
                        // This redirect does not credit the order; it only passes s=1, the order
                        // id and the amount to the result page.
                        return RedirectToAction("BiBiZhiFuPayResult", "UserCenter", new { s = 1, orderId = p3_xn, amount = p4_amt });
                    }
                }
                else
                {
                    return RedirectToAction("BiBiZhiFuPayResult", "UserCenter", new { s = 0, orderId = p3_xn, amount = p4_amt });
                }

            }
            return Content("签名失败");
        }
        /// <summary>
        /// Builds the full path of a per-order log file as orderId followed by suffix, placed
        /// directly in App_Data. Order id "A1" with suffix "MB_Retrun.txt" gives "A1MB_Retrun.txt".
        /// A null orderId concatenates as empty, leaving just the suffix.
        /// </summary>
        private string GetOrderLogPath(string orderId, string suffix)
        {
            string fileName = orderId + suffix;
            // Any character that Path.GetInvalidFileNameChars lists, such as a path separator,
            // makes the method return null. Callers skip logging in that case.
            if (fileName.IndexOfAny(Path.GetInvalidFileNameChars()) >= 0)
            {
                return null;
            }
            // MapPath resolves App_Data to a physical folder, and Path.Combine appends the vetted
            // file name.
            return Path.Combine(Server.MapPath("~/App_Data/"), fileName);
        }
        /// <summary>
        /// Runs the NET_PW_FillTxtOnLine_YS stored procedure on the treasure database with the
        /// order id, amount, IP and the two flags. It is static, so it touches no request state.
        /// Each caller in this controller passes 0 for both isVB and czType. Any exception is
        /// logged and rethrown, so only the two actions that catch exceptions avoid failing the
        /// request.
        /// </summary>
        public static void FillTxtOnLine(ShareDetailInfo detailInfo, int isVB, int czType)
        {
            try
            {
                //参数  
                SqlParameter[] parameters = {
                    //输出参数
					new SqlParameter("@strErrorDescribe",SqlDbType.NVarChar,127),
					new SqlParameter("@strOrdersID",detailInfo.OrderID),     //订单编号
					new SqlParameter("@strOrderAmount",detailInfo.PayAmount), //订单总金额
					new SqlParameter("@isVB",isVB),//0:人民币 1:游戏币
					new SqlParameter("@intCzType",czType),//人民币充值   不为0为网银充值
					 new SqlParameter("@strIPAddress",detailInfo.IPAddress)//充值人IP
                    
				};
                // The direction has to be set after construction, because the constructor used for
                // this parameter gives only its type and size.
                parameters[0].Direction = ParameterDirection.Output;
                // Runs as CommandType.StoredProcedure, so the procedure name is not parsed as SQL
                // text.
                DBHelper.ExecuteNonQuery(DBHelper.TreasureDBConnStr, CommandType.StoredProcedure, "NET_PW_FillTxtOnLine_YS", parameters);
            }
            catch (Exception ex)
            {
                CoSysLog.WriteErrorLog("PayCallBackController-FillTxtOnLine", ex);
                // A bare throw keeps the original stack trace after the error log entry is
                // written.
                throw;
            }
        }
        /// <summary>
        /// 聚宝银行卡回调
        /// </summary>
        /// <returns></returns>
        public string JBBankCallBack(RechargeConfig RechargeConfig)
        {
            // Returns a string, which MVC sends as the response body. The message is decrypted
            // with keys from the folder in JB_KeyFolder, and the signature is checked against the
            // decrypted content. Only state "2" credits the order, using the decrypted payid and
            // amount.
            string message = Request["message"];
            string signature = Request["signature"];
            if (message != null)
            {
                JubaoPay jb = new JubaoPay(ConfigurationManager.AppSettings["JB_KeyFolder"]);
                // Decrypt must run before verify and getEncrypt, because both of those work on the
                // decrypted message.
                jb.decrypt(message);
                if (!jb.verify(signature))
                {
                    return "接收到的消息不是来自聚宝支付的";
                }
                else
                {
                    // State "2" is the only success value; every other state returns a failure
                    // text.
                    if (jb.getEncrypt("state") == "2")
                    {
                        ShareDetailInfo detailInfo = new ShareDetailInfo();
                        // The full decrypted message is written to the info log before the credit,
                        // so successful notifications leave a trace even if FillTxtOnLine throws.
                        CoSysLog.WriteInfoLog(jb.Message);
                        detailInfo.OrderID = jb.getEncrypt("payid");
                        detailInfo.IPAddress = ProcessManage.UIP();
                        // Convert.ToDecimal throws if the decrypted amount is not numeric, and
                        // nothing in this method catches it.
                        detailInfo.PayAmount = Convert.ToDecimal(jb.getEncrypt("amount"));
                        string payMethod = jb.getEncrypt("payMethod").ToLower();//当payMethod=33时则为支付宝H5 当payMethod=39 则为微信H5 当payMethod=40 则为银联H5 当payMethod=41 则为QQH5

                        FillTxtOnLine(detailInfo, 0, 0);
                        return "success";

                    }
                    else
                    {
                        return "支付失败";
                    }
                }
            }
            else
            {
                return "支付失败";
            }
        }
        /// <summary>
        /// Collects every posted field into a sorted dictionary for the verification helper, which
        /// also receives notify_id and sign. TRADE_FINISHED and TRADE_SUCCESS both credit
        /// out_trade_no with total_fee. A verified notification with any other status falls through
        /// to the final reply.
        /// </summary>
        public ActionResult ZFBWapWebBankCallBack()
        {

            //获取支付宝POST过来反馈信息 
            SortedDictionary<string, string> sPara = GetRequestPost();

            string post = Request.Form.ToString();
            // ZFBWAPerror.txt is overwritten on every call with the raw form body, before
            // verification.
            FileStream fs = new FileStream(Server.MapPath("~/App_Data/ZFBWAPerror.txt"), FileMode.Create);
            Byte[] mybyte = System.Text.Encoding.Default.GetBytes(post);
            fs.Write(mybyte, 0, mybyte.Length);
            fs.Flush();
            fs.Close();

            // An empty form means nothing was posted, and the action replies without attempting
            // verification.
            if (sPara.Count > 0)//判断是否有带返回参数 
            {
                AlipayWapHelper.Notify aliNotify = new AlipayWapHelper.Notify();
                // Verify receives the full sorted parameter set plus notify_id and sign as
                // separate arguments.
                bool verifyResult = aliNotify.Verify(sPara, Request.Form["notify_id"], Request.Form["sign"]);

                if (verifyResult)
                {
                    //验证成功

                    if (Request.Form["trade_status"] == "TRADE_FINISHED")
                    {
                        string out_trade_no = Request.Form["out_trade_no"];
                        string trade_no = Request.Form["trade_no"];
                        string trade_status = Request.Form["trade_status"];
                        string total_fee = Request.Form["total_fee"];
                        ShareDetailInfo detailInfo = new ShareDetailInfo
                        {
                            OrderID = out_trade_no,
                            IPAddress = ProcessManage.UIP(),
                            PayAmount = Convert.ToDecimal(total_fee)
                        };
                        FillTxtOnLine(detailInfo, 0, 0);
                        return Content("success");

                    }
                    else if (Request.Form["trade_status"] == "TRADE_SUCCESS")
                    {
                        string out_trade_no = Request.Form["out_trade_no"];
                        string trade_no = Request.Form["trade_no"];
                        string trade_status = Request.Form["trade_status"];
                        string total_fee = Request.Form["total_fee"];
                        ShareDetailInfo detailInfo = new ShareDetailInfo
                        {
                            OrderID = out_trade_no,
                            IPAddress = ProcessManage.UIP(),
                            PayAmount = Convert.ToDecimal(total_fee)
                        };
                        FillTxtOnLine(detailInfo, 0, 0);
                        return Content("success");
                    }
                }
                else
                {
                    //验证失败
                    return Content("fail!");
                }
            }
            else
            {
                return Content("无通知参数!");
            }
            // Reached only by a verified notification whose trade_status is neither TRADE_FINISHED
            // nor TRADE_SUCCESS.
            return Content("数字签名无效");
        }
        /// <summary>
        /// Same decrypt, verify and credit flow as JBBankCallBack, but nothing is written to the
        /// info log before the credit.
        /// </summary>
        public string Fun_JBCallBack(RechargeConfig RechargeConfig)
        {
            string message = Request["message"];
            string signature = Request["signature"];
            if (message != null)
            {
                JubaoPay jb = new JubaoPay(ConfigurationManager.AppSettings["JB_KeyFolder"]);
                // The message has to be decrypted before verify and getEncrypt are called.
                jb.decrypt(message);
                if (!jb.verify(signature))
                {
                    return "接收到的消息不是来自聚宝支付的";
                }
                else
                {
                    // Only state "2" credits; the order id and amount come from the decrypted
                    // payid and amount.
                    if (jb.getEncrypt("state") == "2")
                    {
                        ShareDetailInfo detailInfo = new ShareDetailInfo();

                        detailInfo.OrderID = jb.getEncrypt("payid");
                        detailInfo.IPAddress = ProcessManage.UIP();
                        detailInfo.PayAmount = Convert.ToDecimal(jb.getEncrypt("amount"));
                        string payMethod = jb.getEncrypt("payMethod").ToLower();//当payMethod=33时则为支付宝H5 当payMethod=39 则为微信H5 当payMethod=40 则为银联H5 当payMethod=41 则为QQH5

                        FillTxtOnLine(detailInfo, 0, 0);
                        return "success";

                    }
                    else
                    {
                        return "支付失败";
                    }
                }
            }
            else
            {
                return "支付失败";
            }
        }

        /// <summary>
        /// 获取支付宝POST过来反馈信息
        /// </summary>
        /// <returns></returns>
        public SortedDictionary<string, string> GetRequestPost()
        {
            // Copies each form field into a SortedDictionary, which orders keys with the default
            // string comparer. A field sent several times comes back from Request.Form as one
            // comma-joined value.
            int i = 0;
            SortedDictionary<string, string> sArray = new SortedDictionary<string, string>();
            NameValueCollection coll;
            //Load Form variables into NameValueCollection variable.
            coll = Request.Form;

            // Get names of all forms into a string array.
            String[] requestItem = coll.AllKeys;

            for (i = 0; i < requestItem.Length; i++)
            {
                // SortedDictionary rejects a null key, so a posted entry without a name makes Add
                // throw.
                sArray.Add(requestItem[i], Request.Form[requestItem[i]]);
            }
            return sArray;
        }

        /// <summary>
        /// 通汇卡卡回调
        /// </summary>
        /// <returns></returns>
        public ActionResult TongHuiKaCallBack()
        {
            string post = Request.Form.ToString();
            string get = Request.QueryString.ToString();

            // The signing key comes from AppSettings, not GetRechargeConfig.
            string KEY = ConfigurationManager.AppSettings["TongHuiKa_Key"];
            //***商户编号
            string merchant_code = Request["merchant_code"];
            //***通知类型
            string notify_type = Request["notify_type"];
            //***MD5签名信息
            string sign = Request["sign"];
            //***业务流水号
            string order_no = Request["order_no"];
            //***订单金额
            string order_amount = Request["order_amount"];
            //***订单生成时间
            string order_time = Request["order_time"];
            //***回传参数
            string return_params = Request["return_params"];
            //***支付方订单号
            string trade_no = Request["trade_no"];
            //***交易完成时间
            string trade_time = Request["trade_time"];
            //***交易状态
            string trade_status = Request["trade_status"];

            // The sorted dictionary puts the names in alphabetical order before signing:
            // merchant_code, notify_type, order_amount, order_no, order_time, return_params,
            // trade_no, trade_status, trade_time. sign is not included.
            SortedDictionary<string, string> parameters = new SortedDictionary<string, string>();
            parameters.Add("merchant_code", merchant_code);
            parameters.Add("notify_type", notify_type);
            parameters.Add("order_no", order_no);
            parameters.Add("order_amount", order_amount);
            parameters.Add("order_time", order_time);
            parameters.Add("return_params", return_params);
            parameters.Add("trade_no", trade_no);
            parameters.Add("trade_time", trade_time);
            parameters.Add("trade_status", trade_status);

            StringBuilder stringBuilder = new StringBuilder();
            foreach (KeyValuePair<string, string> parameter in parameters)
            {
                // Null or empty values are left out entirely. If return_params is empty, the
                // string goes straight from order_time to trade_no.
                if (!string.IsNullOrEmpty(parameter.Value))
                {
                    stringBuilder.AppendFormat("{0}={1}&", parameter.Key, parameter.Value);
                }
            }
            // The key is appended last without a trailing "&", for example
            // "merchant_code=M&…&trade_time=T&key=K".
            stringBuilder.AppendFormat("{0}={1}", "key", KEY);
            string localSign = FormsAuthentication.HashPasswordForStoringInConfigFile(stringBuilder.ToString(), "MD5");

            // The comparison ignores case. A missing sign throws a NullReferenceException.
            if (localSign.ToUpper() == sign.ToUpper())
            {
                // Only a verified notification with notify_type "back_notify" and trade_status
                // "success", in any letter case, credits the order.
                if (notify_type.ToLower() == "back_notify" && trade_status.ToLower() == "success")
                {
                    ShareDetailInfo detailInfo = new ShareDetailInfo
                    {
                        OrderID = order_no,
                        IPAddress = ProcessManage.UIP(),
                        PayAmount = Convert.ToDecimal(order_amount)
                    };
                    FillTxtOnLine(detailInfo, 0, 0);
                }

                // "success" is returned for every verified notification, including ones that
                // credit nothing.
                return Content("success");
            }
            else
            {
                return Content("签名验证失败!");
            }
        }
        /// <summary>
        /// GD
        /// </summary>
        /// <returns></returns>
        public ActionResult JunFuTongBankCallBack()
        {
            // The signing input is the raw values p1 to p9 joined by "&" with the key appended,
            // without field names, for example "U&O&10.00&1&J&M&C&S&T&K". The remark field is not
            // signed. Any verified notification gets "SUCCESS", but only status "1" credits.
            string KEY = ConfigurationManager.AppSettings["JunFuTong_Key"];
            //***查询ID  
            string p1_usercode = Request["p1_usercode"];
            //***商户订单号 
            string p2_order = Request["p2_order"];
            //***成功金额  
            string p3_money = Request["p3_money"];
            //***处理结果 
            string p4_status = Request["p4_status"];
            //***钱方流水号
            string p5_jtpayorder = Request["p5_jtpayorder"];
            //***用户支付时使用的网银
            string p6_paymethod = Request["p6_paymethod"];
            //***用户支付时使用的渠道编码 
            string p7_paychannelnum = Request["p7_paychannelnum"];
            //***编码类型
            string p8_charset = Request["p8_charset"];
            //***签名方式
            string p9_signtype = Request["p9_signtype"];
            //***签名数据  
            string p10_sign = Request["p10_sign"];
            //***备注信息
            string p11_remark = Request["p11_remark"];

            string post = Request.Form.ToString();
            string get = Request.QueryString.ToString();
            //支付通知地址中接收到的数据      
            string signSource = p1_usercode + "&"
                 + p2_order + "&"
                 + p3_money + "&"
                 + p4_status + "&"
                 + p5_jtpayorder + "&"
                 + p6_paymethod + "&"
                 + p7_paychannelnum + "&"
                 + p8_charset + "&"
                 + p9_signtype + "&" + KEY;

            // The uppercase hex result is compared case-insensitively, so the gateway may send
            // either case.
            string pwd = FormsAuthentication.HashPasswordForStoringInConfigFile(signSource, "MD5");

            // A missing p10_sign makes ToUpper throw a NullReferenceException.
            if (pwd.ToUpper() == p10_sign.ToUpper())
            {
                // p3_money is credited only when the status is "1". Other verified statuses still
                // return "SUCCESS".
                if (p4_status == "1")
                {
                    ShareDetailInfo detailInfo = new ShareDetailInfo
                    {
                        OrderID = p2_order,
                        IPAddress = ProcessManage.UIP(),
                        PayAmount = Convert.ToDecimal(p3_money)
                    };
                    FillTxtOnLine(detailInfo, 0, 0);
                }
                return Content("SUCCESS");
            }
            else
            {
                // Only a signature mismatch returns this failure text.
                return Content("签名验证失败!");
            }
        }
    }
}
