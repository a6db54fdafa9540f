using System.Collections.Generic;
using System.IO;
using System.Text;
using System.Web.Hosting;

namespace JaldeTra.Models
{
    /// <summary>
    /// The texts that the site shows, by key, from App_Data/Messages.txt (one "Key=Text" a line).
    /// A key that the file lacks is shown as it is.
    /// </summary>
    public static class WebSitMessage
    {
        private static readonly Dictionary<string, string> texts = Load();

        private static Dictionary<string, string> Load()
        {
            Dictionary<string, string> result = new Dictionary<string, string>();
            foreach (string line in File.ReadAllLines(HostingEnvironment.MapPath("~/App_Data/Messages.txt"), Encoding.UTF8))
            {
                int split = line.IndexOf('=');
                if (split > 0)
                    result[line.Substring(0, split).Trim()] = line.Substring(split + 1).Trim();
            }
            return result;
        }

        public static string GetString(string key)
        {
            string text;
            return key != null && texts.TryGetValue(key, out text) ? text : key;
        }

        public static string WriteErrorMessageText(string key)
        {
            return GetString(key);
        }

        /// <summary>A text with a {0} for the caller to fill in.</summary>
        public static string WriteSuccessMessage(string key)
        {
            return GetString(key);
        }

        public static string WriteSuccessMessageText(string key)
        {
            return GetString(key);
        }

        /// <summary>Takes the text itself rather than a key.</summary>
        public static string WriteErrorMessage_Text(string text)
        {
            return text;
        }
    }
}
