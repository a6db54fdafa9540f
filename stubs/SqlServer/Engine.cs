// Engine.cs: part of a stand-in for Microsoft SQL Server, for the site's development and tests.
// Holds the one in-memory SQLite database (each SQL Server database ATTACHed under its own name) and runs
// T-SQL statements there: results with SQL Server's column types, row counts, errors.
using System.Text.RegularExpressions;
using Microsoft.Data.Sqlite;

namespace SqlServerStandIn;

/// <summary>Where statements run: the current database.</summary>
public sealed class Scope { public string Database; }

/// <summary>A result set: column names and types, rows of .NET values.</summary>
public sealed class ResultSet
{
    public readonly List<string> Names = new();
    public readonly List<SqlType> Types = new();
    public readonly List<object[]> Rows = new();
}

/// <summary>What one statement did.</summary>
public sealed class Outcome
{
    public string Verb;
    public ResultSet Result;
    public int Count;
}

public sealed class Engine
{
    public readonly SqliteConnection Sqlite;
    public readonly Catalog Catalog = new();
    /// <summary>Every request runs under this lock: one statement at a time, for all sessions.</summary>
    public readonly object Lock = new();

    public Engine(IEnumerable<string> databases)
    {
        Sqlite = new SqliteConnection("Data Source=:memory:");
        Sqlite.Open();
        Functions.Register(Sqlite);
        foreach (var db in databases)
        {
            Raw($"ATTACH DATABASE ':memory:' AS [{db}]");
            Catalog.AddDatabase(db);
        }
    }

    /// <summary>The key under which a parameter is bound: SQL Server ignores case, trailing spaces and may be sent without @.</summary>
    public static string ParamKey(string name) => "@" + name.Trim().TrimStart('@').Trim().ToLowerInvariant();

    public int Raw(string sqlite)
    {
        using var cmd = new SqliteCommand(sqlite, Sqlite);
        return cmd.ExecuteNonQuery();
    }

    /// <summary>Loads every Database.sql file of the folder, with that database as the current one.</summary>
    public void Load(string folder)
    {
        foreach (var file in Directory.GetFiles(folder, "*.sql").OrderBy(f => f, StringComparer.Ordinal))
        {
            var scope = new Scope { Database = Catalog.Canonical(Path.GetFileNameWithoutExtension(file)) };
            int ok = 0, failed = 0;
            foreach (var batch in Regex.Split(File.ReadAllText(file), @"^\s*GO\s*$", RegexOptions.Multiline | RegexOptions.IgnoreCase))
                foreach (var stmt in Translator.Split(Translator.Tokenize(batch)))
                {
                    try { Run(scope, stmt, new Dictionary<string, object>()); ok++; }
                    catch (Exception e)
                    {
                        failed++;
                        Console.Error.WriteLine($"{Path.GetFileName(file)}: {ToSqlError(e).Message}\n  in: {Translator.Emit(stmt)}");
                    }
                }
            Console.WriteLine($"loaded {Path.GetFileName(file)}: {ok} statements" + (failed > 0 ? $", {failed} FAILED" : ""));
        }
    }

    /// <summary>Runs a batch, writing each statement's result and DONE (doneToken) to the reply.
    /// Stops at the first error, which is written as an ERROR token. Returns false after an error.</summary>
    public bool RunBatch(Scope scope, string sql, Dictionary<string, object> args, Reply reply, byte doneToken)
    {
        try
        {
            foreach (var stmt in Translator.Split(Translator.Tokenize(sql)))
            {
                var o = Run(scope, stmt, args);
                switch (o.Verb)
                {
                    case "SELECT":
                        reply.Result(o.Result);
                        reply.Done(doneToken, Reply.Count, 0xC1, o.Result.Rows.Count);
                        break;
                    case "INSERT": reply.Done(doneToken, Reply.Count, 0xC3, o.Count); break;
                    case "UPDATE": reply.Done(doneToken, Reply.Count, 0xC5, o.Count); break;
                    case "DELETE": reply.Done(doneToken, Reply.Count, 0xC4, o.Count); break;
                    default: reply.Done(doneToken, 0); break;
                }
            }
            return true;
        }
        catch (Exception e)
        {
            reply.Error(ToSqlError(e));
            reply.Done(doneToken, Reply.Err);
            return false;
        }
    }

    /// <summary>Runs one statement (its T-SQL tokens) with the parameters (keys from ParamKey).</summary>
    public Outcome Run(Scope scope, List<Token> tokens, Dictionary<string, object> args)
    {
        var st = Translator.Translate(tokens, scope.Database, Catalog);
        var o = new Outcome { Verb = st.Verb };
        if (tokens.FirstOrDefault(x => x.Kind == Tk.Var && !args.ContainsKey(ParamKey(x.Text))) is { } v)
            throw new SqlError($"Must declare the scalar variable \"{v.Text}\".", 137, 15);
        switch (st.Verb)
        {
            case "CREATE":
                Raw(st.Sql);
                Catalog.Add(st.Created);
                break;
            case "SELECT": o.Result = Query(st, args); break;
            default:
                using (var cmd = Command(st.Sql, args)) o.Count = cmd.ExecuteNonQuery();
                break;
        }
        return o;
    }

    SqliteCommand Command(string sql, Dictionary<string, object> args)
    {
        var cmd = new SqliteCommand(sql, Sqlite);
        foreach (var (key, value) in args) cmd.Parameters.AddWithValue(key, SqlType.ToSqlite(value));
        return cmd;
    }

    /// <summary>Runs a SELECT; each column gets the type that SQL Server would declare for it.</summary>
    ResultSet Query(Statement st, Dictionary<string, object> args)
    {
        using var cmd = Command(st.Sql, args);
        using var r = cmd.ExecuteReader();
        var schema = r.GetSchemaTable();
        int n = r.FieldCount;
        var raw = new List<object[]>();
        while (r.Read())
        {
            var row = new object[n];
            for (int i = 0; i < n; i++) row[i] = r.IsDBNull(i) ? null : r.GetValue(i);
            raw.Add(row);
        }
        var rs = new ResultSet();
        for (int i = 0; i < n; i++)
        {
            string name = r.GetName(i), baseDb = schema.Rows[i]["BaseCatalogName"] as string,
                baseTable = schema.Rows[i]["BaseTableName"] as string, baseColumn = schema.Rows[i]["BaseColumnName"] as string;
            SqlType type = null;
            if (!string.IsNullOrEmpty(baseColumn))
                type = Catalog.Find(baseDb, baseTable)?.Column(baseColumn) ?? SqlType.Parse(r.GetDataTypeName(i));
            else
            {
                var item = st.ItemFor(i, name, n, out bool positional);
                if (item != null)
                {
                    type = Translator.Infer(item.Expr, st, Catalog);
                    if (positional && item.Alias == null && item.PlainName == null) name = "";   // SQL Server: "(No column name)"
                }
            }
            type ??= SqlType.FromValues(raw.Select(x => x[i]));
            if (type.Plp == false && type.IsText && raw.Any(x => x[i] is string s && s.Length * 2 > type.Size))
                type = SqlType.MaxText;   // text longer than its type allows (SQLite does not enforce lengths): send it whole
            rs.Names.Add(name);
            rs.Types.Add(type);
        }
        foreach (var row in raw)
        {
            var typed = new object[n];
            for (int i = 0; i < n; i++) typed[i] = rs.Types[i].ToClr(row[i]);
            rs.Rows.Add(typed);
        }
        return rs;
    }

    /// <summary>Any failure as an error for the client, with its message.</summary>
    public static SqlError ToSqlError(Exception e) => e as SqlError ?? new SqlError(e.Message);
}
