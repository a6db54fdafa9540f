using System;
using System.Security.Cryptography;
using System.Text;

namespace JaldeTra.Models.PayForm.YeepayHelper
{
    /// <summary>
    /// RSA with keys given as Base64 DER: private keys PKCS#8 (PrivateKeyInfo), public keys X.509
    /// (SubjectPublicKeyInfo). Encryption is PKCS#1 v1.5, signatures RSA-SHA1; results are Base64.
    /// </summary>
    public static class RSAFromPkcs8
    {
        /// <summary>The data (in input_charset) encrypted with the public key.</summary>
        public static string encryptData(string data, string publicKey, string input_charset)
        {
            using (RSACryptoServiceProvider rsa = PublicKey(publicKey))
            {
                return Convert.ToBase64String(rsa.Encrypt(Encoding.GetEncoding(input_charset).GetBytes(data), false));
            }
        }

        internal static string decryptData(string data, string privateKey, string input_charset)
        {
            using (RSACryptoServiceProvider rsa = PrivateKey(privateKey))
            {
                return Encoding.GetEncoding(input_charset).GetString(rsa.Decrypt(Convert.FromBase64String(data), false));
            }
        }

        internal static string sign(string content, string privateKey, string input_charset)
        {
            using (RSACryptoServiceProvider rsa = PrivateKey(privateKey))
            {
                return Convert.ToBase64String(rsa.SignData(Encoding.GetEncoding(input_charset).GetBytes(content), "SHA1"));
            }
        }

        internal static bool verify(string content, string signedString, string publicKey, string input_charset)
        {
            using (RSACryptoServiceProvider rsa = PublicKey(publicKey))
            {
                return rsa.VerifyData(Encoding.GetEncoding(input_charset).GetBytes(content), "SHA1", Convert.FromBase64String(signedString));
            }
        }

        private static RSACryptoServiceProvider PrivateKey(string pkcs8)
        {
            // PrivateKeyInfo ::= SEQUENCE { version, algorithm SEQUENCE, privateKey OCTET STRING (RSAPrivateKey) }
            DerReader der = new DerReader(Convert.FromBase64String(pkcs8));
            der.Enter(0x30);
            der.Integer();
            der.Skip(0x30);
            der.Enter(0x04);
            // RSAPrivateKey ::= SEQUENCE { version, n, e, d, p, q, dp, dq, qinv }
            der.Enter(0x30);
            der.Integer();
            RSAParameters key = new RSAParameters();
            key.Modulus = der.Integer();
            key.Exponent = der.Integer();
            int half = (key.Modulus.Length + 1) / 2;
            key.D = Pad(der.Integer(), key.Modulus.Length);
            key.P = Pad(der.Integer(), half);
            key.Q = Pad(der.Integer(), half);
            key.DP = Pad(der.Integer(), half);
            key.DQ = Pad(der.Integer(), half);
            key.InverseQ = Pad(der.Integer(), half);
            RSACryptoServiceProvider rsa = new RSACryptoServiceProvider();
            rsa.ImportParameters(key);
            return rsa;
        }

        private static RSACryptoServiceProvider PublicKey(string x509)
        {
            // SubjectPublicKeyInfo ::= SEQUENCE { algorithm SEQUENCE, BIT STRING (0 unused bits, RSAPublicKey) }
            DerReader der = new DerReader(Convert.FromBase64String(x509));
            der.Enter(0x30);
            der.Skip(0x30);
            der.Enter(0x03);
            der.Skip(-1);
            // RSAPublicKey ::= SEQUENCE { n, e }
            der.Enter(0x30);
            RSAParameters key = new RSAParameters();
            key.Modulus = der.Integer();
            key.Exponent = der.Integer();
            RSACryptoServiceProvider rsa = new RSACryptoServiceProvider();
            rsa.ImportParameters(key);
            return rsa;
        }

        /// <summary>Left-pads a big-endian number with zeros to the length RSAParameters wants.</summary>
        private static byte[] Pad(byte[] value, int length)
        {
            if (value.Length >= length)
                return value;
            byte[] padded = new byte[length];
            Buffer.BlockCopy(value, 0, padded, length - value.Length, value.Length);
            return padded;
        }

        /// <summary>Reads the DER elements of a key one after the other.</summary>
        private class DerReader
        {
            private readonly byte[] data;
            private int position;

            public DerReader(byte[] data)
            {
                this.data = data;
            }

            /// <summary>Reads the tag and length of an element and stays at its content.</summary>
            public int Enter(byte tag)
            {
                if (data[position++] != tag)
                    throw new CryptographicException("The key is not in the expected DER form.");
                int length = data[position++];
                if (length > 0x7F)
                {
                    int bytes = length & 0x7F;
                    length = 0;
                    for (int i = 0; i < bytes; i++)
                        length = (length << 8) | data[position++];
                }
                return length;
            }

            /// <summary>Passes over a whole element of that tag, or over one byte when the tag is -1.</summary>
            public void Skip(int tag)
            {
                int length = tag < 0 ? 1 : Enter((byte)tag);
                position += length;
            }

            /// <summary>An INTEGER's value, big-endian, without its sign byte.</summary>
            public byte[] Integer()
            {
                int length = Enter(0x02);
                int start = position;
                position += length;
                while (length > 1 && data[start] == 0)
                {
                    start++;
                    length--;
                }
                byte[] value = new byte[length];
                Buffer.BlockCopy(data, start, value, 0, length);
                return value;
            }
        }
    }
}
