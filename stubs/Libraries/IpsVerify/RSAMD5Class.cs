// Stand-in for IPSVERIFYLib, the COM library of the HX (环讯/IPS) gateway that checks its
// signatures, which can't be had here: only the member that the site calls.
using System;
using System.IO;
using System.Security.Cryptography;
using System.Security.Cryptography.X509Certificates;
using System.Text;

namespace IPSVERIFYLib
{
    public class RSAMD5Class
    {
        /// <summary>
        /// 0 when signature (Base64) is the RSA signature, with MD5, of the text (UTF-8) made with the
        /// key of the certificate at certPath (relative paths from the application's root); 1 otherwise.
        /// </summary>
        public int VerifyMessage(string certPath, string text, string signature)
        {
            X509Certificate2 certificate = new X509Certificate2(Path.Combine(AppDomain.CurrentDomain.BaseDirectory, certPath));
            RSACryptoServiceProvider key = (RSACryptoServiceProvider)certificate.PublicKey.Key;
            return key.VerifyData(Encoding.UTF8.GetBytes(text), "MD5", Convert.FromBase64String(signature)) ? 0 : 1;
        }
    }
}
