using System;
using System.Configuration;

namespace JaldeTra.Models.PayForm
{
    /// <summary>Checks the signMsg of MB (摩宝) notices.</summary>
    public class Mobo360SignUtil
    {
        public static readonly Mobo360SignUtil Instance = new Mobo360SignUtil();

        /// <summary>Whether signMsg is the MD5 (any case) of the notice's data text followed by the key of setting Mobo360_Key.</summary>
        public bool verifyData(string signMsg, string data)
        {
            return string.Equals(ProcessManage.MD5(data + ConfigurationManager.AppSettings["Mobo360_Key"]), signMsg, StringComparison.OrdinalIgnoreCase);
        }
    }
}
