// Program.cs: a stand-in for Microsoft SQL Server, for the site's development and tests (no SQL Server can run
// here). It listens on 127.0.0.1, speaks TDS 7.4 to Mono's System.Data.SqlClient and does the work in an
// in-memory SQLite database (Microsoft.Data.Sqlite), loaded afresh at each start from the <Database>.sql files.
using System.Net;
using System.Net.Sockets;
using System.Reflection;

namespace SqlServerStandIn;

static class Program
{
    /// <summary>The databases of the site's server (more come from any other .sql file in the data folder).</summary>
    static readonly string[] Databases = { "CXTreasureDB", "CXGameUserDB", "CXServerInfoDB", "CXMessageDB", "CXAgentDB" };

    static int Main(string[] args)
    {
        string projectDir = typeof(Program).Assembly.GetCustomAttributes<AssemblyMetadataAttribute>()
            .First(a => a.Key == "ProjectDir").Value;
        string defaultData = Path.GetFullPath(Path.Combine(projectDir, "..", "..", "src", "App_Data"));
        string usage = "usage: dotnet run --project stubs/SqlServer -- --port <N> [--data <folder>]\n"
            + "  --port <N>        TCP port to listen on, on 127.0.0.1 (required)\n"
            + "  --data <folder>   folder of <Database>.sql files to load at start\n"
            + $"                    (default: src/App_Data of this repository, {defaultData})";
        int port = 0;
        string data = defaultData;
        for (int i = 0; i < args.Length; i++)
        {
            if (args[i] == "--port" && i + 1 < args.Length && int.TryParse(args[++i], out port)) continue;
            if (args[i] == "--data" && i + 1 < args.Length) { data = Path.GetFullPath(args[++i]); continue; }
            Console.Error.WriteLine(usage);
            return 2;
        }
        if (port <= 0 || !Directory.Exists(data))
        {
            Console.Error.WriteLine(port <= 0 ? "--port is required" : $"no such folder: {data}");
            Console.Error.WriteLine(usage);
            return 2;
        }

        var names = Databases.Concat(Directory.GetFiles(data, "*.sql").Select(f => Path.GetFileNameWithoutExtension(f)));
        var engine = new Engine(names);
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
