/*
 * Holds one payment request as string properties that the caller sets, except input_charset and
 * pay_type, which are fixed getters and cannot vary per request.
 */
namespace JaldeTra.Models.PayForm
{
    /// <summary>A THK (通汇卡) online-bank payment; the caller signs it (sign), input_charset and pay_type included.</summary>
    public class TongHuiKa
    {
        public string bank_code { get; set; }
        public string customer_ip { get; set; }
        public string customer_phone { get; set; }
        /// <summary>
        /// The property cannot be set, so the signature must cover exactly this text, "UTF-8".
        /// </summary>
        public string input_charset { get { return "UTF-8"; } }
        public string merchant_code { get; set; }
        public string notify_url { get; set; }
        public string order_amount { get; set; }
        public string order_no { get; set; }
        public string order_time { get; set; }
        /// <summary>1: online bank.</summary>
        public string pay_type { get { return "1"; } }
        public string product_name { get; set; }
        public string product_num { get; set; }
        public string receive_address { get; set; }
        public string req_referer { get; set; }
        public string return_params { get; set; }
        public string return_url { get; set; }
        /// <summary>
        /// It is not derived from the other properties, so set it after all of them.
        /// </summary>
        public string sign { get; set; }
    }
}
