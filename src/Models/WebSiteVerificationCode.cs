/*
 * Draws four random characters into the session, then renders them as an 80 by 28 JPEG over six
 * random silver lines. CreateWebVCode must run earlier in the same session for CheckVCode to
 * match, and CheckVCode does not remove the code.
 */
using System;
using System.Drawing;
using System.Drawing.Imaging;
using System.IO;
using System.Web;
using JaldeTra.Controllers;

namespace JaldeTra.Models
{
    /// <summary>
    /// The captcha: a random code drawn as a JPEG, kept in the session until it is cleared, and
    /// checked without regard to case.
    /// </summary>
    public class WebSiteVerificationCode
    {
        private const string SessionKey = "WebVCode";
        private const string Characters = "23456789ABCDEFGHJKLMNPQRSTUVWXYZ";
        /// <summary>
        /// System.Random is not thread-safe and this one instance is shared by all requests, so
        /// each use locks it.
        /// </summary>
        private static readonly Random random = new Random();

        public byte[] CreateWebVCode()
        {
            char[] code = new char[4];
            lock (random)
            {
                for (int i = 0; i < code.Length; i++)
                    code[i] = Characters[random.Next(Characters.Length)];
            }
            string codeText = new string(code);
            HttpContext.Current.Session[SessionKey] = codeText;
            CoSysLog.WriteDebugLog("VerifCode " + HttpContext.Current.Session.SessionID + " " + codeText, null);

            using (Bitmap image = new Bitmap(80, 28))
            using (Graphics graphics = Graphics.FromImage(image))
            using (Font font = new Font(FontFamily.GenericSansSerif, 14, FontStyle.Bold))
            using (MemoryStream stream = new MemoryStream())
            {
                graphics.Clear(Color.White);
                lock (random)
                {
                    for (int i = 0; i < 6; i++)
                        graphics.DrawLine(Pens.Silver, random.Next(80), random.Next(28), random.Next(80), random.Next(28));
                }
                graphics.DrawString(codeText, font, Brushes.DarkBlue, 6, 3);
                image.Save(stream, ImageFormat.Jpeg);
                return stream.ToArray();
            }
        }

        public static bool CheckVCode(string code)
        {
            // With no stored code, because none was drawn or it was cleared, expected is null and
            // every input, null included, fails.
            string expected = HttpContext.Current.Session[SessionKey] as string;
            return expected != null && string.Equals(expected, code, StringComparison.OrdinalIgnoreCase);
        }

        public static void ClearWebVCode()
        {
            HttpContext.Current.Session.Remove(SessionKey);
        }
    }
}
