using System;
using System.Collections.Generic;
using System.Globalization;
using System.IO;
using System.Text;
using Newtonsoft.Json;
using Newtonsoft.Json.Linq;

namespace JaldeTra.Models.PayForm.YeepayHelper
{
    public static class YJPayUtil
    {
        /// <summary>
        /// Opens a YB mobile notice: encryptkey, decrypted with our private key, is the AES key of
        /// data, a JSON object. It is returned when its "sign" is the gateway's RSA-SHA1 signature
        /// of its other values joined in the ordinal order of their names; otherwise "验签未通过".
        /// </summary>
        public static string checkYbCallbackResult(string data, string encryptkey)
        {
            string aesKey = RSAFromPkcs8.decryptData(encryptkey, Config.merchantPrivatekey, "UTF-8");
            string json = AES.Decrypt(data, aesKey);
            JObject result;
            using (JsonTextReader reader = new JsonTextReader(new StringReader(json)))
            {
                // Values keep their text: no dates made of strings, decimals keep their zeros.
                reader.DateParseHandling = DateParseHandling.None;
                reader.FloatParseHandling = FloatParseHandling.Decimal;
                result = JObject.Load(reader);
            }
            SortedDictionary<string, string> values = new SortedDictionary<string, string>(StringComparer.Ordinal);
            foreach (JProperty property in result.Properties())
            {
                JValue value = property.Value as JValue;
                values[property.Name] = value == null ? property.Value.ToString() : Convert.ToString(value.Value, CultureInfo.InvariantCulture);
            }
            string sign;
            if (!values.TryGetValue("sign", out sign))
                return "验签未通过";
            values.Remove("sign");
            StringBuilder signData = new StringBuilder();
            foreach (string value in values.Values)
                signData.Append(value);
            return RSAFromPkcs8.verify(signData.ToString(), sign, Config.yibaoPublickey, "UTF-8") ? json : "验签未通过";
        }
    }
}
