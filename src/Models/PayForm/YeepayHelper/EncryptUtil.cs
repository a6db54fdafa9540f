using System.Collections.Generic;
using System.Text;

namespace JaldeTra.Models.PayForm.YeepayHelper
{
    public static class EncryptUtil
    {
        /// <summary>
        /// The RSA-SHA1 signature (Base64), with the PKCS#8 private key, of the values joined
        /// without separators in the dictionary's order (by name).
        /// </summary>
        public static string handleRSA(SortedDictionary<string, object> sd, string privatekey)
        {
            StringBuilder sbSignData = new StringBuilder();
            foreach (KeyValuePair<string, object> item in sd)
            {
                sbSignData.Append(item.Value);
            }
            return RSAFromPkcs8.sign(sbSignData.ToString(), privatekey, "UTF-8");
        }
    }
}
