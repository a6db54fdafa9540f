/*
 * Holds one payment request as plain string properties, all set by the caller with no defaults or
 * checks. Unlike TongHuiKa, even input_charset and sign_type are left to the caller.
 */
namespace JaldeTra.Models.PayForm
{
    /// <summary>A ZF (智付) online-bank payment; the caller signs it (sign).</summary>
    public class ZhiFuForm
    {
        public string bank_code { get; set; }
        public string client_ip { get; set; }
        public string extend_param { get; set; }
        public string extra_return_param { get; set; }
        public string input_charset { get; set; }
        public string interface_version { get; set; }
        public string merchant_code { get; set; }
        public string notify_url { get; set; }
        public string order_amount { get; set; }
        public string order_no { get; set; }
        public string order_time { get; set; }
        public string product_code { get; set; }
        public string product_desc { get; set; }
        public string product_name { get; set; }
        public string product_num { get; set; }
        public string redo_flag { get; set; }
        public string return_url { get; set; }
        public string service_type { get; set; }
        public string show_url { get; set; }
        public string sign_type { get; set; }
        /// <summary>
        /// It is not derived from the other properties, so set it last, after every field it
        /// covers; any later change leaves it stale.
        /// </summary>
        public string sign { get; set; }
        /// <summary>The gateway's address, for the transfer page.</summary>
        public string postUrl { get; set; }
    }
}
