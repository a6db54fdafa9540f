// Functions.cs: part of a stand-in for Microsoft SQL Server, for the site's development and tests.
// The T-SQL built-in functions that the site's SQL and the procedures use and SQLite lacks, registered on the
// SQLite connection, and SQL Server's case-insensitive, trailing-space-blind string comparison (collation TSQL).
using System.Globalization;
using Microsoft.Data.Sqlite;

namespace SqlServerStandIn;

static class Functions
{
    public static void Register(SqliteConnection c)
    {
        c.CreateCollation("TSQL", (a, b) => string.Compare(a.TrimEnd(' '), b.TrimEnd(' '), StringComparison.OrdinalIgnoreCase));
        Add(c, "getdate", _ => DateTime.Now.ToString(SqlType.DateFormat, CultureInfo.InvariantCulture));
        Add(c, "datediff", a =>
        {
            if (Date(a[1]) is not DateTime x || Date(a[2]) is not DateTime y) return null;
            // the procedures count days only: the midnights crossed, as SQL Server does
            return (string)a[0] == "day" ? (long)(y.Date - x.Date).TotalDays
                : throw new SqlError($"The stand-in counts DATEDIFF in days only, not in {a[0]}.");
        });
    }

    static void Add(SqliteConnection c, string name, Func<object[], object> f) =>
        c.CreateFunction(name, (object[] args) => f(args.Select(x => x is DBNull ? null : x).ToArray()), isDeterministic: false);

    static DateTime? Date(object v) => v != null && SqlType.TryDate(v, out var d) ? d : null;
}
