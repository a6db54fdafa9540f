/*
 * Encrypts and decrypts UTF-8 text with AES and makes random keys for it. Encrypt and Decrypt each
 * build a fresh cipher through Create, so nothing is shared between calls.
 */
using System;
using System.Security.Cryptography;
using System.Text;

namespace JaldeTra.Models.PayForm.YeepayHelper
{
    /// <summary>AES-128-ECB with PKCS7 padding; the key is 16 ASCII characters, the cipher text Base64.</summary>
    public static class AES
    {
        private const string KeyChars = "ABCDEFGHIJKLMNOPQRSTUVWXYZabcdefghijklmnopqrstuvwxyz0123456789";

        /// <summary>A random key of 16 letters and digits.</summary>
        public static string GenerateAESKey()
        {
            byte[] random = new byte[16];
            using (RNGCryptoServiceProvider rng = new RNGCryptoServiceProvider())
            {
                rng.GetBytes(random);
            }
            StringBuilder key = new StringBuilder();
            foreach (byte b in random)
                key.Append(KeyChars[b % KeyChars.Length]);
            return key.ToString();
        }

        public static string Encrypt(string toEncrypt, string key)
        {
            byte[] plain = Encoding.UTF8.GetBytes(toEncrypt);
            using (Aes aes = Create(key))
            {
                return Convert.ToBase64String(aes.CreateEncryptor().TransformFinalBlock(plain, 0, plain.Length));
            }
        }

        public static string Decrypt(string toDecrypt, string key)
        {
            // Text that is not Base64 throws FormatException, and a wrong key usually fails the
            // padding check with CryptographicException.
            byte[] cipher = Convert.FromBase64String(toDecrypt);
            using (Aes aes = Create(key))
            {
                return Encoding.UTF8.GetString(aes.CreateDecryptor().TransformFinalBlock(cipher, 0, cipher.Length));
            }
        }

        private static Aes Create(string key)
        {
            Aes aes = Aes.Create();
            // ECB takes no IV, so the same text and key always give the same cipher text.
            aes.Mode = CipherMode.ECB;
            aes.Padding = PaddingMode.PKCS7;
            // The key's UTF-8 bytes must number 16, 24 or 32, or setting Key throws.
            aes.Key = Encoding.UTF8.GetBytes(key);
            return aes;
        }
    }
}
