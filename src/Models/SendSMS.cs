using System;
using System.Configuration;
using System.Web;
using Common;
using JaldeTra.Controllers;

namespace JaldeTra.Models
{
    /// <summary>
    /// A text message sent through the SMS gateway at SMS_URL (Web.config) in the name of
    /// SMS_Account.
    /// </summary>
    public class SendSMS
    {
        private readonly string content;
        private readonly string mobile;

        public SendSMS(string content, string mobile)
        {
            this.content = content;
            this.mobile = mobile;
        }

        /// <summary>Posts the message; true when the gateway answers "ok".</summary>
        public bool PostSMSServerZQ()
        {
            try
            {
                string form = "account=" + HttpUtility.UrlEncode(ConfigurationManager.AppSettings["SMS_Account"])
                    + "&mobile=" + HttpUtility.UrlEncode(mobile) + "&content=" + HttpUtility.UrlEncode(content);
                string answer;
                CoNetHelper.HttpPost(ConfigurationManager.AppSettings["SMS_URL"], form, CoNetHelper.EncodeFormat.EF_UTF8, out answer);
                return answer.Trim() == "ok";
            }
            catch (Exception ex)
            {
                CoSysLog.WriteErrorLog("SendSMS-PostSMSServerZQ", ex);
                return false;
            }
        }
    }
}
