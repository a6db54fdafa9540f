// Program.cs: a stand-in for Microsoft SQL Server, for the site's development and tests (no SQL Server can run
// here). It listens on 127.0.0.1, speaks TDS 7.4 to Mono's System.Data.SqlClient and does the work in an
// in-memory SQLite database (Microsoft.Data.Sqlite), loaded afresh at each start from the <Database>.sql files.
using System.Net;
using System.Net.Sockets;

namespace SqlServerStandIn;

static class Program
{
    static int Main(string[] args)
    {
        int port = 0;
        string data = null;
        for (int i = 0; i + 1 < args.Length; i += 2)
        {
            if (args[i] == "--port") int.TryParse(args[i + 1], out port);
            else if (args[i] == "--data") data = Path.GetFullPath(args[i + 1]);
        }
        var engine = new Engine(Directory.GetFiles(data, "*.sql").Select(Path.GetFileNameWithoutExtension));
        engine.Load(data);

        var listener = new TcpListener(IPAddress.Loopback, port);
        listener.Start();
        Console.WriteLine($"SQL Server stand-in listening on 127.0.0.1:{port} (data: {data})");
        while (true)
        {
            var client = listener.AcceptTcpClient();
            client.NoDelay = true;
            new Thread(() => new Session(client, engine).Run()) { IsBackground = true }.Start();
        }
    }
}
