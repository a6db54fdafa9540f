using System;
using System.Configuration;
using System.IO;
using System.Linq;

namespace JaldeTra.Models.PayForm.YeepayHelper
{
    /// <summary>The address of the YB mobile payment page: payMobilePrefix + webpayURI.</summary>
    public static class APIURLConfig
    {
        public static string payMobilePrefix { get { return ConfigurationManager.AppSettings["YB_PayMobilePrefix"]; } }
        public static string webpayURI { get { return ConfigurationManager.AppSettings["YB_WebpayURI"]; } }
    }

    /// <summary>
    /// Our YB mobile merchant account and the RSA keys, as Base64 DER (PKCS#8 private, X.509
    /// public), read from the PEM files that the settings name (relative to the site's root).
    /// </summary>
    public static class Config
    {
        public static string merchantAccount { get { return ConfigurationManager.AppSettings["YB_MerchantAccount"]; } }
        public static string merchantPublickey { get { return ReadKey("YB_MerchantPublicKey"); } }
        public static string merchantPrivatekey { get { return ReadKey("YB_MerchantPrivateKey"); } }
        public static string yibaoPublickey { get { return ReadKey("YB_YibaoPublicKey"); } }

        private static string ReadKey(string setting)
        {
            string path = Path.Combine(AppDomain.CurrentDomain.BaseDirectory, ConfigurationManager.AppSettings[setting]);
            return string.Concat(File.ReadAllLines(path).Where(line => !line.StartsWith("-----")).Select(line => line.Trim()));
        }
    }
}
