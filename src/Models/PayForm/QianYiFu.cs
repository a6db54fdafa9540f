namespace JaldeTra.Models.PayForm
{
    /// <summary>A QYF (千亿付) online-bank payment; the caller signs it (sign) and builds its address.</summary>
    public class QianYiFu
    {
        public string userid { get; set; }
        public string orderid { get; set; }
        public string money { get; set; }
        public string hrefurl { get; set; }
        public string url { get; set; }
        public string bankid { get; set; }
        public string sign { get; set; }
        public string ext { get; set; }
        /// <summary>The gateway's address.</summary>
        public string postUrl { get; set; }
    }
}
