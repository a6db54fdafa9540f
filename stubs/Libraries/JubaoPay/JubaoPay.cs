// Stand-in for com.jubaopay.Util.JubaoPay, the SDK of the JB (聚宝) gateway, which no registry
// serves: only the members that the site calls. Its key folder holds merchant.pfx (our key pair,
// no password) and jubaopay.cer (the gateway's certificate); a relative folder is taken from the
// application's root.
using System;
using System.Collections.Generic;
using System.IO;
using System.Linq;
using System.Security.Cryptography;
using System.Security.Cryptography.X509Certificates;
using System.Text;

namespace com.jubaopay.Util
{
    /// <summary>
    /// One message to or from the gateway. The named values are packed as "name=value&amp;..." (values
    /// escaped); the message is that text encrypted with a fresh AES-256-CBC key and IV, which go
    /// in front of it encrypted with the other side's RSA key (PKCS#1), all in Base64; the signature
    /// is the sender's RSA-SHA1 signature of the packed text, in Base64.
    /// </summary>
    public class JubaoPay
    {
        private readonly string keyFolder;
        private readonly List<KeyValuePair<string, string>> values = new List<KeyValuePair<string, string>>();
        private string text;

        public JubaoPay(string keyFolder)
        {
            this.keyFolder = Path.Combine(AppDomain.CurrentDomain.BaseDirectory, keyFolder);
        }

        /// <summary>The encrypted message: made by interpret, or the one given to decrypt.</summary>
        public string Message { get; private set; }

        /// <summary>Our signature of the message that interpret made.</summary>
        public string Signature { get; private set; }

        public void setEncrypt(string name, string value)
        {
            values.RemoveAll(v => v.Key == name);
            values.Add(new KeyValuePair<string, string>(name, value));
        }

        /// <summary>The value of that name, or null.</summary>
        public string getEncrypt(string name)
        {
            return values.Where(v => v.Key == name).Select(v => v.Value).FirstOrDefault();
        }

        /// <summary>Packs the values set so far, encrypts them for the gateway and signs them with our key.</summary>
        public void interpret()
        {
            text = string.Join("&", values.Select(v => v.Key + "=" + Uri.EscapeDataString(v.Value ?? "")));
            byte[] plain = Encoding.UTF8.GetBytes(text);
            using (Aes aes = Aes.Create())
            {
                aes.KeySize = 256;
                aes.GenerateKey();
                aes.GenerateIV();
                byte[] head = GatewayKey().Encrypt(aes.Key.Concat(aes.IV).ToArray(), false);
                byte[] body = aes.CreateEncryptor().TransformFinalBlock(plain, 0, plain.Length);
                Message = Convert.ToBase64String(head.Concat(body).ToArray());
            }
            Signature = Convert.ToBase64String(OwnKey().SignData(plain, "SHA1"));
        }

        /// <summary>Decrypts a message from the gateway with our key and takes its values.</summary>
        public void decrypt(string message)
        {
            Message = message;
            byte[] data = Convert.FromBase64String(message);
            RSACryptoServiceProvider own = OwnKey();
            int headLength = own.KeySize / 8;
            byte[] keyAndIV = own.Decrypt(data.Take(headLength).ToArray(), false);
            using (Aes aes = Aes.Create())
            {
                aes.Key = keyAndIV.Take(32).ToArray();
                aes.IV = keyAndIV.Skip(32).Take(16).ToArray();
                byte[] plain = aes.CreateDecryptor().TransformFinalBlock(data, headLength, data.Length - headLength);
                text = Encoding.UTF8.GetString(plain);
            }
            values.Clear();
            foreach (string pair in text.Split(new[] { '&' }, StringSplitOptions.RemoveEmptyEntries))
            {
                int split = pair.IndexOf('=');
                if (split > 0)
                    setEncrypt(pair.Substring(0, split), Uri.UnescapeDataString(pair.Substring(split + 1)));
            }
        }

        /// <summary>Whether the gateway signed the message that decrypt opened.</summary>
        public bool verify(string signature)
        {
            if (text == null || string.IsNullOrEmpty(signature))
                return false;
            return GatewayKey().VerifyData(Encoding.UTF8.GetBytes(text), "SHA1", Convert.FromBase64String(signature));
        }

        private RSACryptoServiceProvider OwnKey()
        {
            return (RSACryptoServiceProvider)new X509Certificate2(Path.Combine(keyFolder, "merchant.pfx"), "").PrivateKey;
        }

        private RSACryptoServiceProvider GatewayKey()
        {
            return (RSACryptoServiceProvider)new X509Certificate2(Path.Combine(keyFolder, "jubaopay.cer")).PublicKey.Key;
        }
    }
}
