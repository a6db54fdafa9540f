using System.Collections.Generic;
using System.Reflection;
using System.Web;

namespace Common
{
    public static class PayBuilder
    {
        /// <summary>
        /// The query string that hands a payment form to the transfer page: every public property of
        /// the form, in declaration order, as name=value with the value URL-encoded (UTF-8). The
        /// transfer page posts the fields to the gateway at postUrl, so postUrl goes along too.
        /// </summary>
        public static string CreateTransferParms<T>(T form)
        {
            List<string> parms = new List<string>();
            foreach (PropertyInfo property in typeof(T).GetProperties(BindingFlags.Public | BindingFlags.Instance))
            {
                if (property.CanRead && property.GetIndexParameters().Length == 0)
                {
                    object value = property.GetValue(form, null);
                    parms.Add(property.Name + "=" + HttpUtility.UrlEncode(value == null ? "" : value.ToString()));
                }
            }
            return string.Join("&", parms);
        }
    }
}
