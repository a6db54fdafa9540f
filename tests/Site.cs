// Talks to the site that ./run.sh started (SITE_URL) and to its SQL Server stand-in (SQL_PORT).
using System;
using System.Collections.Generic;
using System.Data.SqlClient;
using System.Net;
using System.Net.Http;
using System.Threading.Tasks;
using Xunit;

[assembly: CollectionBehavior(DisableTestParallelization = true)]

namespace Tests
{
    /// <summary>One browser: its own cookies (so its own session), redirects not followed.</summary>
    public class Site
    {
        public static readonly string Url = Environment.GetEnvironmentVariable("SITE_URL") ?? "http://127.0.0.1:8080";
        private readonly HttpClient client;

        public Site()
        {
            client = new HttpClient(new HttpClientHandler { CookieContainer = new CookieContainer(), AllowAutoRedirect = false })
            {
                BaseAddress = new Uri(Url),
                Timeout = TimeSpan.FromMinutes(3),
            };
        }

        public async Task<(HttpStatusCode Status, string Body, string Location)> Get(string path)
        {
            using var response = await client.GetAsync(path);
            return (response.StatusCode, await response.Content.ReadAsStringAsync(), response.Headers.Location?.ToString());
        }

        public async Task<(HttpStatusCode Status, string Body, string Location)> Post(string path, params (string Name, string Value)[] form)
        {
            var fields = new List<KeyValuePair<string, string>>();
            foreach (var (name, value) in form)
                fields.Add(new KeyValuePair<string, string>(name, value));
            using var response = await client.PostAsync(path, new FormUrlEncodedContent(fields));
            return (response.StatusCode, await response.Content.ReadAsStringAsync(), response.Headers.Location?.ToString());
        }

        /// <summary>GET that must answer 200; returns the page.</summary>
        public async Task<string> Page(string path)
        {
            var (status, body, _) = await Get(path);
            Assert.True(status == HttpStatusCode.OK, $"{path}: {(int)status}\n{body}");
            return body;
        }
    }

    /// <summary>Rows put in and read back through the SQL Server stand-in.</summary>
    public static class Db
    {
        private static readonly string Port = Environment.GetEnvironmentVariable("SQL_PORT") ?? "14330";

        public static SqlConnection Open(string database)
        {
            var connection = new SqlConnection($"Data Source=127.0.0.1,{Port};Initial Catalog={database};User ID=sa;Password=test");
            connection.Open();
            return connection;
        }

        public static object Scalar(string database, string sql, params (string Name, object Value)[] parameters)
        {
            using var connection = Open(database);
            using var command = new SqlCommand(sql, connection);
            foreach (var (name, value) in parameters)
                command.Parameters.AddWithValue(name, value ?? DBNull.Value);
            return command.ExecuteScalar();
        }

        public static int Exec(string database, string sql, params (string Name, object Value)[] parameters)
        {
            using var connection = Open(database);
            using var command = new SqlCommand(sql, connection);
            foreach (var (name, value) in parameters)
                command.Parameters.AddWithValue(name, value ?? DBNull.Value);
            return command.ExecuteNonQuery();
        }
    }
}
