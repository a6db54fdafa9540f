// Procedures.cs: part of a stand-in for Microsoft SQL Server, for the site's development and tests.
// The stored procedures that the site calls are C# methods of the partial class Procedures (one file per area in
// this folder), found by name; each reads its parameters and runs T-SQL through its ProcContext.
using System.Reflection;

namespace SqlServerStandIn;

/// <summary>A row read by a procedure: column name (case-insensitive) to .NET value (null for NULL).</summary>
public sealed class Row : Dictionary<string, object>
{
    public Row() : base(StringComparer.OrdinalIgnoreCase) { }
}

/// <summary>What a procedure sees of its call: parameters, the database, and a way to run SQL and answer.</summary>
public sealed class ProcContext
{
    readonly Engine engine;
    readonly Scope scope;
    readonly List<RpcParam> parameters;
    readonly Reply reply;
    internal readonly Dictionary<string, object> Outputs = new();

    internal ProcContext(Engine engine, Scope scope, List<RpcParam> parameters, Reply reply)
    {
        this.engine = engine; this.scope = scope; this.parameters = parameters; this.reply = reply;
    }

    RpcParam Param(string name) => parameters.FirstOrDefault(p => Engine.ParamKey(p.Name) == Engine.ParamKey(name));

    /// <summary>An input parameter's value, or null if it is NULL or was not sent.</summary>
    public object this[string name] => Param(name)?.Value;
    public string Str(string name) => this[name] is { } v ? SqlType.ToText(v) : null;
    public int Int(string name) => this[name] is { } v ? (int)SqlType.ToLong(v) : 0;
    public long Long(string name) => this[name] is { } v ? SqlType.ToLong(v) : 0;
    public decimal Decimal(string name) => this[name] is { } v ? SqlType.ToDecimal(v) : 0m;

    /// <summary>Sets an output parameter; it goes back to the client when the procedure returns.</summary>
    public void Out(string name, object value) => Outputs[Engine.ParamKey(name)] = value;

    Dictionary<string, object> Args((string Name, object Value)[] args)
    {
        var all = parameters.GroupBy(p => Engine.ParamKey(p.Name)).ToDictionary(g => g.Key, g => g.First().Value);
        foreach (var (name, value) in args) all[Engine.ParamKey(name)] = value;
        return all;
    }

    IEnumerable<Outcome> Run(string sql, (string Name, object Value)[] args)
    {
        var a = Args(args);
        return Translator.Split(Translator.Tokenize(sql)).Select(stmt => engine.Run(scope, stmt, a)).ToList();
    }

    static List<Row> Rows(ResultSet rs) => rs == null ? new List<Row>() : rs.Rows.Select(values =>
    {
        var row = new Row();
        for (int i = 0; i < values.Length; i++) row.TryAdd(rs.Names[i], values[i]);
        return row;
    }).ToList();

    /// <summary>The rows of the last SELECT in the SQL.</summary>
    public List<Row> Query(string sql, params (string Name, object Value)[] args) => Rows(Run(sql, args).LastOrDefault(o => o.Result != null)?.Result);

    /// <summary>The first row of the last SELECT, or null.</summary>
    public Row QueryRow(string sql, params (string Name, object Value)[] args) => Query(sql, args).FirstOrDefault();

    /// <summary>The first column of the first row of the last SELECT, or null (no row, or NULL).</summary>
    public object Scalar(string sql, params (string Name, object Value)[] args) =>
        Run(sql, args).LastOrDefault(o => o.Result != null)?.Result is { Rows.Count: > 0 } rs ? rs.Rows[0][0] : null;

    /// <summary>Runs INSERT/UPDATE/DELETE statements; returns the rows they affected.</summary>
    public int Exec(string sql, params (string Name, object Value)[] args) => Run(sql, args).Sum(o => o.Count);

    /// <summary>Like Exec, and tells the client each statement's rows, as a procedure without SET NOCOUNT ON does
    /// (ExecuteNonQuery then answers their sum).</summary>
    public int ExecCounted(string sql, params (string Name, object Value)[] args)
    {
        int rows = 0;
        foreach (var o in Run(sql, args).Where(o => o.Verb is "INSERT" or "UPDATE" or "DELETE"))
        {
            reply.Done(Reply.DONEINPROC, Reply.Count, o.Verb == "INSERT" ? (ushort)0xC3 : o.Verb == "UPDATE" ? (ushort)0xC5 : (ushort)0xC4, o.Count);
            rows += o.Count;
        }
        return rows;
    }

    /// <summary>Sends the rows of each SELECT in the SQL to the client as a result set.</summary>
    public void Select(string sql, params (string Name, object Value)[] args)
    {
        foreach (var o in Run(sql, args).Where(o => o.Result != null))
        {
            reply.Result(o.Result);
            reply.Done(Reply.DONEINPROC, Reply.Count, 0xC1, o.Result.Rows.Count);
        }
    }
}

/// <summary>The database a procedure lives in: its unqualified table names mean that database, whatever the
/// caller's. Without it they mean the database named in the call ("db..name"), else the connection's.</summary>
[AttributeUsage(AttributeTargets.Method)]
public sealed class DatabaseAttribute : Attribute
{
    public readonly string Name;
    public DatabaseAttribute(string name) => Name = name;
}

public static partial class Procedures
{
    static readonly Dictionary<string, (Func<ProcContext, int> Body, string Db)> All = typeof(Procedures)
        .GetMethods(BindingFlags.Public | BindingFlags.NonPublic | BindingFlags.Static)
        .Where(m => m.ReturnType == typeof(int) && m.GetParameters() is [{ ParameterType: var t }] && t == typeof(ProcContext))
        .ToDictionary(m => m.Name, m => (m.CreateDelegate<Func<ProcContext, int>>(), m.GetCustomAttribute<DatabaseAttribute>()?.Name),
            StringComparer.OrdinalIgnoreCase);

    /// <summary>Runs a procedure called by name as the client wrote it ("[CX_AddAgent]", "CXTreasureDB..InsertScoreLog")
    /// and writes its result sets, RETURNSTATUS, one RETURNVALUE per output parameter, and DONEPROC.</summary>
    internal static void Call(Engine engine, Scope session, string called, List<RpcParam> ps, Reply reply)
    {
        var parts = called.Split('.').Select(x => x.Trim().Trim('[', ']')).ToList();
        string db = parts.Count >= 3 && parts[^3] != "" ? engine.Catalog.Canonical(parts[^3]) ?? parts[^3] : session.Database;
        if (!All.TryGetValue(parts[^1], out var proc))
        {
            reply.Error(new SqlError($"Could not find stored procedure '{called.Replace("[", "").Replace("]", "")}'.", 2812, 16, 62));
            reply.Done(Reply.DONEPROC, Reply.Err);
            return;
        }
        var ctx = new ProcContext(engine, new Scope { Database = proc.Db ?? db }, ps, reply);
        engine.Raw("SAVEPOINT proc");
        int result;
        try
        {
            result = proc.Body(ctx);
            engine.Raw("RELEASE proc");
        }
        catch (Exception e)
        {
            engine.Raw("ROLLBACK TO proc");
            engine.Raw("RELEASE proc");
            reply.Error(Engine.ToSqlError(e), parts[^1]);
            reply.Done(Reply.DONEPROC, Reply.Err);
            return;
        }
        reply.ReturnStatus(result);
        foreach (var p in ps.Where(p => p.Output))
            reply.ReturnValue(p, ctx.Outputs.TryGetValue(Engine.ParamKey(p.Name), out var v) ? v : p.Value);
        reply.Done(Reply.DONEPROC, 0);
    }
}
