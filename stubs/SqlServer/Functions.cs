// Functions.cs: part of a stand-in for Microsoft SQL Server, for the site's development and tests.
// T-SQL built-in functions that SQLite lacks, registered on the SQLite connection, and SQL Server's
// case-insensitive, trailing-space-blind string comparison (collation TSQL).
using System.Globalization;
using Microsoft.Data.Sqlite;

namespace SqlServerStandIn;

static class Functions
{
    public static void Register(SqliteConnection c)
    {
        c.CreateCollation("TSQL", (a, b) => string.Compare(a.TrimEnd(' '), b.TrimEnd(' '), StringComparison.OrdinalIgnoreCase));
        Add(c, "getdate", _ => Now());
        Add(c, "newid", _ => Guid.NewGuid().ToString().ToUpperInvariant());
        Add(c, "len", a => a[0] == null ? null : SqlType.ToText(a[0]).TrimEnd(' ').Length);
        Add(c, "charindex", a =>
        {
            if (a[0] == null || a[1] == null) return null;
            int start = a.Length > 2 && a[2] != null ? Math.Max(1, (int)SqlType.ToLong(a[2])) : 1;
            string s = SqlType.ToText(a[1]);
            return start > s.Length ? 0 : s.IndexOf(SqlType.ToText(a[0]), start - 1, StringComparison.OrdinalIgnoreCase) + 1;
        });
        Add(c, "tsql_left", a => a[0] == null || a[1] == null ? null : Left(SqlType.ToText(a[0]), (int)SqlType.ToLong(a[1])));
        Add(c, "tsql_right", a =>
        {
            if (a[0] == null || a[1] == null) return null;
            string s = SqlType.ToText(a[0]);
            int n = (int)Math.Clamp(SqlType.ToLong(a[1]), 0, s.Length);
            return s[^n..];
        });
        Add(c, "tsql_convert", Convert);
        Add(c, "year", a => Date(a[0])?.Year);
        Add(c, "month", a => Date(a[0])?.Month);
        Add(c, "day", a => Date(a[0])?.Day);
        Add(c, "datepart", a => Date(a[1]) is DateTime d ? Part(Unit((string)a[0]), d) : null);
        Add(c, "datename", a => Date(a[1]) is DateTime d ? (Unit((string)a[0]) == "month" ? d.ToString("MMMM", CultureInfo.InvariantCulture)
            : Unit((string)a[0]) == "weekday" ? d.DayOfWeek.ToString() : Part(Unit((string)a[0]), d).ToString()) : null);
        Add(c, "dateadd", a =>
        {
            if (a[1] == null || Date(a[2]) is not DateTime d) return null;
            long n = SqlType.ToLong(a[1]);
            DateTime r = Unit((string)a[0]) switch
            {
                "year" => d.AddYears((int)n), "quarter" => d.AddMonths(3 * (int)n), "month" => d.AddMonths((int)n),
                "week" => d.AddDays(7 * n), "hour" => d.AddHours(n), "minute" => d.AddMinutes(n), "second" => d.AddSeconds(n),
                "millisecond" => d.AddMilliseconds(n), _ => d.AddDays(n),
            };
            return r.ToString(SqlType.DateFormat, CultureInfo.InvariantCulture);
        });
        Add(c, "datediff", a =>
        {
            if (Date(a[1]) is not DateTime x || Date(a[2]) is not DateTime y) return null;
            // SQL Server counts the boundaries crossed, not whole periods elapsed
            return Unit((string)a[0]) switch
            {
                "year" => y.Year - x.Year,
                "quarter" => (y.Year - x.Year) * 4 + (y.Month - 1) / 3 - (x.Month - 1) / 3,
                "month" => (y.Year - x.Year) * 12 + y.Month - x.Month,
                "week" => (long)((y.Date.AddDays(-(int)y.DayOfWeek) - x.Date.AddDays(-(int)x.DayOfWeek)).TotalDays / 7),
                "hour" => (long)(Trunc(y, TimeSpan.TicksPerHour) - Trunc(x, TimeSpan.TicksPerHour)) / TimeSpan.TicksPerHour,
                "minute" => (long)(Trunc(y, TimeSpan.TicksPerMinute) - Trunc(x, TimeSpan.TicksPerMinute)) / TimeSpan.TicksPerMinute,
                "second" => (long)(Trunc(y, TimeSpan.TicksPerSecond) - Trunc(x, TimeSpan.TicksPerSecond)) / TimeSpan.TicksPerSecond,
                "millisecond" => (long)(y - x).TotalMilliseconds,
                _ => (long)(y.Date - x.Date).TotalDays,
            };
        });
    }

    static void Add(SqliteConnection c, string name, Func<object[], object> f) =>
        c.CreateFunction(name, (object[] args) => f(args.Select(x => x is DBNull ? null : x).ToArray()), isDeterministic: false);

    public static string Now() => DateTime.Now.ToString(SqlType.DateFormat, CultureInfo.InvariantCulture);
    static string Left(string s, int n) => s[..Math.Clamp(n, 0, s.Length)];
    static DateTime? Date(object v) => v != null && SqlType.TryDate(v, out var d) ? d : null;
    static long Trunc(DateTime d, long unit) => d.Ticks - d.Ticks % unit;

    static string Unit(string part) => part.ToLowerInvariant() switch
    {
        "yy" or "yyyy" or "year" => "year", "qq" or "q" or "quarter" => "quarter", "mm" or "m" or "month" => "month",
        "dy" or "y" or "dayofyear" => "dayofyear", "wk" or "ww" or "week" => "week", "dw" or "w" or "weekday" => "weekday",
        "hh" or "hour" => "hour", "mi" or "n" or "minute" => "minute", "ss" or "s" or "second" => "second",
        "ms" or "millisecond" => "millisecond", _ => "day",
    };

    static int Part(string unit, DateTime d) => unit switch
    {
        "year" => d.Year, "quarter" => (d.Month - 1) / 3 + 1, "month" => d.Month, "dayofyear" => d.DayOfYear,
        "week" => (d.DayOfYear + (int)new DateTime(d.Year, 1, 1).DayOfWeek - 1) / 7 + 1, "weekday" => (int)d.DayOfWeek + 1,
        "hour" => d.Hour, "minute" => d.Minute, "second" => d.Second, "millisecond" => d.Millisecond, _ => d.Day,
    };

    /// <summary>CONVERT(type, value[, style]) and CAST(value AS type).</summary>
    static object Convert(object[] a)
    {
        string typeName = ((string)a[0]).ToLowerInvariant();
        object v = a[1];
        if (v == null) return null;
        var type = SqlType.Parse(typeName) ?? throw new SqlError($"Type {typeName} is not a defined system type.", 243);
        if (type.IsText)
        {
            string s = a.Length > 2 && a[2] != null && Date(v) is DateTime d ? d.ToString(Style((int)SqlType.ToLong(a[2])), CultureInfo.InvariantCulture)
                : SqlType.ToText(v);
            int paren = typeName.IndexOf('(');
            int max = paren < 0 ? 30 : int.TryParse(typeName[(paren + 1)..].TrimEnd(')'), out int n) ? n : int.MaxValue;
            return s.Length > max ? s[..max] : s;
        }
        if (typeName.StartsWith("date") && !typeName.StartsWith("datetime"))
            return SqlType.ToDate(v).ToString("yyyy-MM-dd", CultureInfo.InvariantCulture);
        return SqlType.ToSqlite(type.ToClr(v));
    }

    static string Style(int style) => style switch
    {
        1 => "MM/dd/yy", 101 => "MM/dd/yyyy", 2 => "yy.MM.dd", 102 => "yyyy.MM.dd", 103 => "dd/MM/yyyy", 104 => "dd.MM.yyyy",
        105 => "dd-MM-yyyy", 108 or 8 or 24 => "HH:mm:ss", 110 => "MM-dd-yyyy", 111 => "yyyy/MM/dd", 112 => "yyyyMMdd",
        23 => "yyyy-MM-dd", 20 or 120 => "yyyy-MM-dd HH:mm:ss", 21 or 25 or 121 => "yyyy-MM-dd HH:mm:ss.fff",
        126 => "yyyy-MM-ddTHH:mm:ss.fff", _ => "MMM d yyyy h:mmtt",
    };
}
