namespace JaldeTra.Models
{
    /// <summary>A paid order as a gateway's notice reports it: which order, how much was paid, from where.</summary>
    public class ShareDetailInfo
    {
        public string OrderID { get; set; }
        public string IPAddress { get; set; }
        public decimal PayAmount { get; set; }
    }
}
