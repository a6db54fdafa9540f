namespace Model.CXGameUserDB
{
    /// <summary>
    /// A payment gateway's settings: one row of CXGameUserDB's RechargeConfig. Types is 0 for online
    /// banking on the web site, 1 for card recharge and 2 for the mobile site; Isable 0 is usable.
    /// </summary>
    public class RechargeConfig
    {
        public int ID { get; set; }
        public string Name { get; set; }
        public string MerNo { get; set; }
        public string KeyValue { get; set; }
        public string AuthorizationURL { get; set; }
        public string TransferURL { get; set; }
        public string APIName { get; set; }
        public string APIVersion { get; set; }
        public string PlatFormID { get; set; }
        public string PfxFile { get; set; }
        public string CerFile { get; set; }
        public string Password { get; set; }
        public string TerminalID { get; set; }
        public string ReturnURL { get; set; }
        public string WapReturnURL { get; set; }
        public string PayBackURL { get; set; }
        public int Isable { get; set; }
        public int Types { get; set; }
    }
}
