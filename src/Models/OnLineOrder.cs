namespace JaldeTra.Models
{
    /// <summary>
    /// A recharge order as NET_PW_AddOnLineOrder writes it: who pays, how much, through which
    /// gateway (ShareID) and from where.
    /// </summary>
    public class OnLineOrder
    {
        public string OrderID { get; set; }
        public int OperUserID { get; set; }
        public int ShareID { get; set; }
        public string Accounts { get; set; }
        public int CardTypeID { get; set; }
        public int CardTotal { get; set; }
        public decimal OrderAmount { get; set; }
        public long CardGold { get; set; }
        public string IPAddress { get; set; }
    }
}
