namespace JaldeTra.Models.PayForm
{
    /// <summary>A BB (币币) online-bank payment; the caller signs it with the MerPay SDK (sign).</summary>
    public class BiBiForm
    {
        public string p1_md { get; set; }
        public string p2_xn { get; set; }
        public string p3_bn { get; set; }
        public string p4_pd { get; set; }
        public string p5_name { get; set; }
        public string p6_amount { get; set; }
        public string p7_cr { get; set; }
        public string p8_ex { get; set; }
        public string p9_url { get; set; }
        public string p10_reply { get; set; }
        public string p11_mode { get; set; }
        public string p12_ver { get; set; }
        public string sign { get; set; }
        /// <summary>The gateway's address, for the transfer page.</summary>
        public string postUrl { get; set; }
    }
}
