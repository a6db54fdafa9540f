using System.IO;
using System.Net;
using System.Text;

namespace Common
{
    public static class CoNetHelper
    {
        public enum EncodeFormat
        {
            /// <summary>UTF-8 for the body and the answer.</summary>
            EF_UTF8
        }

        /// <summary>Posts body (a form, UTF-8) to url and gives back the text of the answer.</summary>
        public static void HttpPost(string url, string body, EncodeFormat format, out string response)
        {
            Encoding encoding = Encoding.UTF8;
            byte[] data = encoding.GetBytes(body ?? "");
            HttpWebRequest request = (HttpWebRequest)WebRequest.Create(url);
            request.Method = "POST";
            request.ContentType = "application/x-www-form-urlencoded; charset=utf-8";
            request.ContentLength = data.Length;
            using (Stream stream = request.GetRequestStream())
            {
                stream.Write(data, 0, data.Length);
            }
            using (WebResponse answer = request.GetResponse())
            using (StreamReader reader = new StreamReader(answer.GetResponseStream(), encoding))
            {
                response = reader.ReadToEnd();
            }
        }
    }
}
