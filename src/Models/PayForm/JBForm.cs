namespace WebSite_NorriNia.Models.PayForm
{
    /// <summary>
    /// A JB (聚宝) payment for the transfer page: the JubaoPay SDK's message and signature. Its one
    /// user, WapController, names the other forms with JaldeTra.Models.PayForm but not this one.
    /// </summary>
    public class JBForm
    {
        public string message { get; set; }
        public string signature { get; set; }
        public string payMethod { get; set; }
        /// <summary>The gateway's address, for the transfer page.</summary>
        public string postUrl { get; set; }
    }
}
