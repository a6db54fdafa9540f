namespace JaldeTra.Models.PayForm
{
    /// <summary>An SQ (双乾) online-bank payment; the caller signs it (MD5info).</summary>
    public class ShuangQianForm
    {
        public string MerNo { get; set; }
        public string BillNo { get; set; }
        public string Amount { get; set; }
        public string ReturnURL { get; set; }
        public string NotifyURL { get; set; }
        public string PayType { get; set; }
        public string MD5info { get; set; }
        /// <summary>The gateway's address, for the transfer page.</summary>
        public string postUrl { get; set; }
    }
}
