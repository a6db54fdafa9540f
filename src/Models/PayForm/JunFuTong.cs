/*
 * Holds one payment request as plain string properties with no defaults or checks, so the caller
 * fills in and formats every value.
 */
namespace JaldeTra.Models.PayForm
{
    /// <summary>A JFT (君付通) online-bank payment; the caller signs it (p7_sign).</summary>
    public class JunFuTong
    {
        public string p1_usercode { get; set; }
        public string p2_order { get; set; }
        public string p3_money { get; set; }
        public string p4_returnurl { get; set; }
        public string p5_notifyurl { get; set; }
        public string p6_ordertime { get; set; }
        /// <summary>
        /// Nothing recomputes this, so changing any other field afterwards leaves it stale.
        /// </summary>
        public string p7_sign { get; set; }
        public string p9_paymethod { get; set; }
        public string p14_customname { get; set; }
        public string p17_customip { get; set; }
        public string p18_product { get; set; }
    }
}
