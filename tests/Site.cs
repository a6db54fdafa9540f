// Talks to the site that ./run.sh started (SITE_URL) and to its SQL Server stand-in (SQL_PORT).
using System;
using System.Collections.Generic;
using System.Data.SqlClient;
using System.Globalization;
using System.IO;
using System.Linq;
using System.Net;
using System.Net.Http;
using System.Security.Cryptography;
using System.Text;
using System.Text.Json;
using System.Threading.Tasks;
using System.Xml.Linq;
using Xunit;

[assembly: CollectionBehavior(DisableTestParallelization = true)]

namespace Tests
{
    /// <summary>One browser: its own cookies (so its own session), redirects not followed.</summary>
    public class Site
    {
        public static readonly string Url = Environment.GetEnvironmentVariable("SITE_URL") ?? "http://127.0.0.1:8080";
        private static readonly string Log = Environment.GetEnvironmentVariable("SITE_LOG");
        private readonly CookieContainer cookies = new CookieContainer();
        private readonly HttpClient client;

        public Site()
        {
            client = new HttpClient(new HttpClientHandler { CookieContainer = cookies, AllowAutoRedirect = false })
            {
                BaseAddress = new Uri(Url),
                Timeout = TimeSpan.FromMinutes(3),
            };
        }

        /// <summary>The host name the requests name (an agent's sub-domain, say); the site's own by default.</summary>
        public string Host { get; set; }

        public Task<(HttpStatusCode Status, string Body, string Location)> Get(string path) =>
            Send(new HttpRequestMessage(HttpMethod.Get, path));

        public Task<(HttpStatusCode Status, string Body, string Location)> Post(string path, params (string Name, string Value)[] form)
        {
            var fields = new List<KeyValuePair<string, string>>();
            foreach (var (name, value) in form)
                fields.Add(new KeyValuePair<string, string>(name, value));
            return Send(new HttpRequestMessage(HttpMethod.Post, path) { Content = new FormUrlEncodedContent(fields) });
        }

        private async Task<(HttpStatusCode Status, string Body, string Location)> Send(HttpRequestMessage request)
        {
            if (Host != null)
                request.Headers.Host = Host;
            using var response = await client.SendAsync(request);
            return (response.StatusCode, await response.Content.ReadAsStringAsync(), response.Headers.Location?.ToString());
        }

        /// <summary>
        /// Asks for a captcha image, as a browser does, and returns the code drawn on it: the site
        /// logs each code at DEBUG with the session it belongs to.
        /// </summary>
        public async Task<string> Captcha()
        {
            var (status, _, _) = await Get("/VerificationCode/VerifCodeImg");
            Assert.Equal(HttpStatusCode.OK, status);
            string session = cookies.GetCookies(new Uri(Url))["ASP.NET_SessionId"].Value;
            string code = null;
            using (var reader = new StreamReader(new FileStream(Log, FileMode.Open, FileAccess.Read, FileShare.ReadWrite)))
            {
                string line;
                while ((line = reader.ReadLine()) != null)
                {
                    int at = line.IndexOf($"VerifCode {session} ");
                    if (at >= 0)
                        code = line.Substring(at + session.Length + 11).Trim();
                }
            }
            Assert.NotNull(code);
            return code;
        }

        /// <summary>A new browser, logged in as the player (password "pass123").</summary>
        public static async Task<Site> LoggedIn(string account)
        {
            var site = new Site();
            await site.Login(account, "pass123");
            return site;
        }

        /// <summary>Logs in through UserCenter/AjaxLogin, with the captcha that the site asks for after failed logins.</summary>
        public async Task Login(string account, string password)
        {
            string captcha = await Captcha();
            var (_, body, _) = await Post("/UserCenter/AjaxLogin", ("login_username", account), ("login_password", password), ("login_captcha", captcha));
            Assert.Contains("\"status\":1", body);
        }

        /// <summary>GET that must answer 200; returns the page.</summary>
        public async Task<string> Page(string path)
        {
            var (status, body, _) = await Get(path);
            Assert.True(status == HttpStatusCode.OK, $"{path}: {(int)status}\n{body}");
            return body;
        }
    }

    /// <summary>The checkout the tests run from: its root folder, the appSettings of src/Web.config and its key files.</summary>
    public static class Repo
    {
        public static readonly string Root = FindRoot(AppContext.BaseDirectory);
        private static readonly XDocument WebConfig = XDocument.Load(Path.Combine(Root, "src", "Web.config"));

        private static string FindRoot(string dir) =>
            File.Exists(Path.Combine(dir, "src", "Web.config")) ? dir : FindRoot(Path.GetDirectoryName(dir.TrimEnd('/')));

        public static string Setting(string key) =>
            WebConfig.Descendants("add").First(e => (string)e.Attribute("key") == key).Attribute("value").Value;

        /// <summary>An RSA key from a PEM file of the checkout.</summary>
        public static RSA Pem(string path)
        {
            RSA rsa = RSA.Create();
            rsa.ImportFromPem(File.ReadAllText(Path.Combine(Root, path)));
            return rsa;
        }

        /// <summary>
        /// A YB mobile notice as the gateway sends it: the values as JSON with "sign", the gateway's RSA-SHA1
        /// signature of the values joined in name order (a stranger's key's when forged), AES-encrypted (Data),
        /// and the AES key encrypted for the merchant (EncryptKey).
        /// </summary>
        public static (string Data, string EncryptKey) YbNotice(Dictionary<string, object> values, bool forged)
        {
            using RSA gateway = forged ? RSA.Create(2048) : Pem("tests/Keys/yeepay_gateway_private.pem");
            string text = string.Concat(values.OrderBy(v => v.Key, StringComparer.Ordinal).Select(v => Convert.ToString(v.Value, CultureInfo.InvariantCulture)));
            var signed = new Dictionary<string, object>(values)
                { ["sign"] = Convert.ToBase64String(gateway.SignData(Encoding.UTF8.GetBytes(text), HashAlgorithmName.SHA1, RSASignaturePadding.Pkcs1)) };
            string key = Guid.NewGuid().ToString("N").Substring(0, 16);
            using Aes aes = Aes.Create();
            aes.Key = Encoding.ASCII.GetBytes(key);
            using RSA merchant = Pem(Path.Combine("src", Setting("YB_MerchantPublicKey")));
            return (Convert.ToBase64String(aes.EncryptEcb(Encoding.UTF8.GetBytes(JsonSerializer.Serialize(signed)), PaddingMode.PKCS7)),
                Convert.ToBase64String(merchant.Encrypt(Encoding.ASCII.GetBytes(key), RSAEncryptionPadding.Pkcs1)));
        }
    }

    /// <summary>Rows put in and read back through the SQL Server stand-in.</summary>
    public static class Db
    {
        /// <summary>The hash that the site keeps for a password: upper-case hex MD5 of its UTF-8 bytes.</summary>
        public static string Md5(string text) =>
            Convert.ToHexString(MD5.HashData(Encoding.UTF8.GetBytes(text)));

        /// <summary>YB's hmac: lower-case hex HMAC-MD5 (UTF-8) of the values joined.</summary>
        public static string HmacMd5(string key, params string[] values) =>
            Convert.ToHexStringLower(HMACMD5.HashData(Encoding.UTF8.GetBytes(key), Encoding.UTF8.GetBytes(string.Concat(values))));

        /// <summary>A new player with a unique account name, password "pass123" and safe password "safe123".</summary>
        /// <summary>A player's gold, in the database's units.</summary>
        public static long Score(int userId) =>
            Convert.ToInt64(Scalar("CXGameUserDB", "SELECT Score FROM AccountsInfo WHERE UserID = @u", ("@u", userId)));

        public static (int UserId, string Account) NewPlayer(long score = 0, long insureScore = 0)
        {
            string account = "t" + Guid.NewGuid().ToString("N").Substring(0, 12);
            long now = DateTimeOffset.Now.ToUnixTimeSeconds();
            Exec("CXGameUserDB", "INSERT INTO AccountsInfo (Accounts, LogonPass, InsurePass, Gender, Score, InsureScore, RegisterDate, LastLogonDate) " +
                "VALUES (@a, @p, @i, 1, @s, @is, @now, @now)", ("@a", account), ("@p", Md5("pass123")), ("@i", Md5("safe123")),
                ("@s", score), ("@is", insureScore), ("@now", now));
            int userId = Convert.ToInt32(Scalar("CXGameUserDB", "SELECT UserID FROM AccountsInfo WHERE Accounts = @a", ("@a", account)));
            Exec("CXGameUserDB", "INSERT INTO IndividualDatum (UserID) VALUES (@u)", ("@u", userId));
            return (userId, account);
        }

        private static readonly string Port = Environment.GetEnvironmentVariable("SQL_PORT") ?? "14330";

        public static SqlConnection Open(string database)
        {
            var connection = new SqlConnection($"Data Source=127.0.0.1,{Port};Initial Catalog={database};User ID=sa;Password=test");
            connection.Open();
            return connection;
        }

        private static SqlCommand Command(SqlConnection connection, string sql, (string Name, object Value)[] parameters)
        {
            var command = new SqlCommand(sql, connection);
            foreach (var (name, value) in parameters)
                command.Parameters.AddWithValue(name, value ?? DBNull.Value);
            return command;
        }

        public static object Scalar(string database, string sql, params (string Name, object Value)[] parameters)
        {
            using var connection = Open(database);
            using var command = Command(connection, sql, parameters);
            return command.ExecuteScalar();
        }

        /// <summary>The first row's values joined with "|", or null if there is no row.</summary>
        public static string Row(string database, string sql, params (string Name, object Value)[] parameters)
        {
            using var connection = Open(database);
            using var command = Command(connection, sql, parameters);
            using var reader = command.ExecuteReader();
            return reader.Read() ? string.Join("|", Enumerable.Range(0, reader.FieldCount).Select(i => Convert.ToString(reader[i]))) : null;
        }

        /// <summary>A gateway's RechargeConfig row (Types 0 web bank, 1 card, 2 mobile), column by name.</summary>
        public static Dictionary<string, string> Gateway(string name, int types)
        {
            using var connection = Open("CXGameUserDB");
            using var command = Command(connection, "SELECT * FROM RechargeConfig WHERE Name = @n AND Types = @t", new (string, object)[] { ("@n", name), ("@t", types) });
            using var reader = command.ExecuteReader();
            Assert.True(reader.Read(), $"no RechargeConfig row {name}/{types}");
            return Enumerable.Range(0, reader.FieldCount).ToDictionary(reader.GetName, i => Convert.ToString(reader[i]));
        }

        public static int Exec(string database, string sql, params (string Name, object Value)[] parameters)
        {
            using var connection = Open(database);
            using var command = Command(connection, sql, parameters);
            return command.ExecuteNonQuery();
        }
    }
}
