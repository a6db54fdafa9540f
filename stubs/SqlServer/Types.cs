// Types.cs: part of a stand-in for Microsoft SQL Server, for the site's development and tests.
// SQL Server's column and parameter types as TDS carries them (TYPE_INFO and values), their mapping from
// declared type names, the conversions between SQLite values and .NET values, and the table catalog.
using System.Globalization;
using System.Numerics;
using System.Text;

namespace SqlServerStandIn;

/// <summary>One SQL Server type as it travels in TDS: the type byte, its length, precision and scale.</summary>
public sealed class SqlType
{
    public const byte IntN = 0x26, BitN = 0x68, DecimalN = 0x6A, NumericN = 0x6C, FltN = 0x6D, MoneyN = 0x6E,
        DateTimeN = 0x6F, NVarChar = 0xE7, VarChar = 0xA7, VarBinary = 0xA5;
    public static readonly byte[] DefaultCollation = { 0x09, 0x04, 0xD0, 0x00, 0x34 };
    static readonly DateTime Epoch = new(1900, 1, 1);

    public byte Code;
    public int Size;               // INTN/FLTN/...: value length; NVARCHAR/VARBINARY: max bytes, 0xFFFF = (max), sent as PLP
    public byte Precision, Scale;  // DECIMALN/NUMERICN
    public byte[] Collation = DefaultCollation;

    public bool IsText => Code == NVarChar || Code == VarChar;
    bool Long => IsText || Code == VarBinary;
    public bool Plp => Long && Size == 0xFFFF;

    static SqlType Of(byte code, int size, int p = 0, int s = 0) => new() { Code = code, Size = size, Precision = (byte)p, Scale = (byte)s };
    public static readonly SqlType Int = Of(IntN, 4), BigInt = Of(IntN, 8), Float = Of(FltN, 8), Bit = Of(BitN, 1),
        DateTime = Of(DateTimeN, 8), Text = Of(NVarChar, 8000), MaxText = Of(NVarChar, 0xFFFF), Binary = Of(VarBinary, 0xFFFF);
    public static SqlType Decimal(int p, int s) => Of(DecimalN, 17, p, s);

    /// <summary>The type of a column declared as e.g. "decimal(18,2)", "nvarchar(max)", "int"; null if unknown.</summary>
    public static SqlType Parse(string declared)
    {
        string d = declared.Replace("[", "").Replace("]", "").Replace(" ", "").ToLowerInvariant();
        int paren = d.IndexOf('(');
        string name = paren < 0 ? d : d[..paren];
        string[] args = paren < 0 ? Array.Empty<string>() : d[(paren + 1)..].TrimEnd(')').Split(',');
        int Arg(int i, int dflt) => args.Length > i && int.TryParse(args[i], out int v) ? v : dflt;
        // An nvarchar with no length becomes nvarchar(4000) here, while SQL Server gives a column
        // declared without a length a length of 1. Image is described as varbinary(max) here,
        // whereas SQL Server sends image columns with TDS's own image type.
        return name switch
        {
            "int" => Int, "bigint" => BigInt, "tinyint" => Of(IntN, 1),
            "decimal" or "numeric" => Decimal(Arg(0, 18), Arg(1, 0)),
            "float" => Float, "datetime" => DateTime,
            "nvarchar" => args.Length > 0 && args[0] == "max" ? MaxText : Of(NVarChar, Math.Min(8000, 2 * Arg(0, 4000))),
            "image" => Binary,
            _ => null,
        };
    }

    // ---- TYPE_INFO and values on the wire ----

    public void WriteInfo(BinaryWriter w)
    {
        w.Write(Code);
        if (Code == DecimalN || Code == NumericN) { w.Write((byte)(1 + MagnitudeBytes)); w.Write(Precision); w.Write(Scale); }
        else if (IsText) { w.Write((ushort)Size); w.Write(Collation); }
        else if (Code == VarBinary) w.Write((ushort)Size);
        else w.Write((byte)Size);
    }

    int MagnitudeBytes => Precision <= 9 ? 4 : Precision <= 19 ? 8 : Precision <= 28 ? 12 : 16;

    /// <summary>Reads a parameter's TYPE_INFO (fixed-length types are turned into their nullable kind).</summary>
    public static SqlType ReadInfo(BinaryReader r)
    {
        byte code = r.ReadByte();
        switch (code)
        {
            case 0x30: return Of(IntN, 1);
            case 0x34: return Of(IntN, 2);
            case 0x38: return Int;
            case 0x7F: return BigInt;
            case 0x32: return Bit;
            case 0x3B: return Of(FltN, 4);
            case 0x3E: return Float;
            case 0x3D: return DateTime;
            case 0x3C: return Of(MoneyN, 8);
            case IntN: case BitN: case FltN: case MoneyN: case DateTimeN:
                return Of(code, r.ReadByte());
            case DecimalN: case NumericN:
                r.ReadByte(); byte p = r.ReadByte(), s = r.ReadByte();
                return Of(code, 17, p, s);
            case NVarChar: case 0xEF: case VarChar: case 0xAF:
                var t = Of(code == 0xEF ? NVarChar : code == 0xAF ? VarChar : code, r.ReadUInt16());
                t.Collation = r.ReadBytes(5);
                return t;
            case VarBinary: case 0xAD:
                return Of(VarBinary, r.ReadUInt16());
            default:
                // Parameters of types such as uniqueidentifier, date or datetime2 are refused
                // here, although SQL Server accepts them.
                throw new SqlError($"The stand-in does not support parameters of TDS type 0x{code:X2}.", 8016);
        }
    }

    public object ReadValue(BinaryReader r)
    {
        if (Long)
        {
            byte[] bytes;
            if (Plp) bytes = ReadPlp(r);
            else { ushort n = r.ReadUInt16(); bytes = n == 0xFFFF ? null : r.ReadBytes(n); }
            if (bytes == null) return null;
            return Code == NVarChar ? Encoding.Unicode.GetString(bytes) : Code == VarChar ? Encoding.Latin1.GetString(bytes) : bytes;
        }
        int len = r.ReadByte();
        if (len == 0) return null;
        byte[] b = r.ReadBytes(len);
        switch (Code)
        {
            case IntN: return len switch { 1 => (object)b[0], 2 => BitConverter.ToInt16(b), 4 => BitConverter.ToInt32(b), _ => BitConverter.ToInt64(b) };
            case BitN: return b[0] != 0;
            case FltN: return len == 4 ? BitConverter.ToSingle(b) : BitConverter.ToDouble(b);
            case MoneyN:
                long m = len == 4 ? BitConverter.ToInt32(b) : ((long)BitConverter.ToInt32(b, 0) << 32) | BitConverter.ToUInt32(b, 4);
                return m / 10000m;
            case DateTimeN:
                return len == 4 ? Epoch.AddDays(BitConverter.ToUInt16(b, 0)).AddMinutes(BitConverter.ToUInt16(b, 2))
                                : Epoch.AddDays(BitConverter.ToInt32(b, 0)).AddMilliseconds(Math.Round(BitConverter.ToUInt32(b, 4) / 0.3));
            case DecimalN: case NumericN:
                var mag = new BigInteger(b.AsSpan(1), isUnsigned: true);
                decimal dec = (decimal)mag / (decimal)BigInteger.Pow(10, Scale);
                return b[0] == 1 ? dec : -dec;
        }
        return null;
    }

    static byte[] ReadPlp(BinaryReader r)
    {
        if (r.ReadUInt64() == ulong.MaxValue) return null;
        var ms = new MemoryStream();
        for (uint n; (n = r.ReadUInt32()) != 0;) ms.Write(r.ReadBytes((int)n));
        return ms.ToArray();
    }

    /// <summary>Writes a value (already converted by ToClr, or any .NET value) in this type.</summary>
    public void WriteValue(BinaryWriter w, object v)
    {
        if (v == null || v is DBNull)
        {
            if (Plp) w.Write(ulong.MaxValue);
            else if (Long) w.Write((ushort)0xFFFF);
            else w.Write((byte)0);
            return;
        }
        switch (Code)
        {
            case IntN:
                long l = ToLong(v);
                w.Write((byte)Size);
                if (Size == 1) w.Write((byte)l); else if (Size == 2) w.Write((short)l); else if (Size == 4) w.Write((int)l); else w.Write(l);
                break;
            case BitN: w.Write((byte)1); w.Write((byte)(ToLong(v) != 0 ? 1 : 0)); break;
            case FltN:
                w.Write((byte)Size);
                if (Size == 4) w.Write((float)ToDouble(v)); else w.Write(ToDouble(v));
                break;
            case MoneyN:
                long m = (long)Math.Round(ToDecimal(v) * 10000m);
                w.Write((byte)Size);
                if (Size == 4) w.Write((int)m); else { w.Write((int)(m >> 32)); w.Write((uint)m); }
                break;
            case DateTimeN:
                DateTime d = ToDate(v);
                w.Write((byte)Size);
                if (Size == 4) { w.Write((ushort)(d.Date - Epoch).Days); w.Write((ushort)d.TimeOfDay.TotalMinutes); break; }
                int days = (d.Date - Epoch).Days;
                uint ticks = (uint)Math.Round(d.TimeOfDay.TotalMilliseconds * 0.3);
                if (ticks >= 25920000) { days++; ticks = 0; }
                w.Write(days); w.Write(ticks);
                break;
            case DecimalN: case NumericN:
                decimal x = Math.Round(ToDecimal(v), Scale, MidpointRounding.AwayFromZero);
                var mag = BigInteger.Abs(new BigInteger(x * (decimal)BigInteger.Pow(10, Scale)));
                byte[] bytes = new byte[MagnitudeBytes];
                mag.ToByteArray(isUnsigned: true).AsSpan().CopyTo(bytes);
                w.Write((byte)(1 + bytes.Length)); w.Write((byte)(x < 0 ? 0 : 1)); w.Write(bytes);
                break;
            default:
                byte[] data = Code == VarBinary ? (v as byte[] ?? Encoding.UTF8.GetBytes(ToText(v)))
                    : Code == VarChar ? Encoding.Latin1.GetBytes(ToText(v)) : Encoding.Unicode.GetBytes(ToText(v));
                if (Plp)
                {
                    w.Write((ulong)data.Length);
                    if (data.Length > 0) { w.Write(data.Length); w.Write(data); }
                    w.Write(0);
                }
                else
                {
                    int n = Math.Min(data.Length, Size);   // a longer value would not have fitted in SQL Server's column
                    w.Write((ushort)n); w.Write(data, 0, n);
                }
                break;
        }
    }

    // ---- conversions between SQLite values (long, double, string, byte[]) and .NET values ----

    public const string DateFormat = "yyyy-MM-dd HH:mm:ss.fff";
    static readonly CultureInfo Inv = CultureInfo.InvariantCulture;

    /// <summary>Converts a stored value to this type's .NET value (int, long, decimal, DateTime, string, ...).</summary>
    public object ToClr(object v)
    {
        if (v == null || v is DBNull) return null;
        switch (Code)
        {
            case IntN:
                long l = ToLong(v);
                return Size switch { 1 => checked((byte)l), 2 => checked((short)l), 4 => (object)checked((int)l), _ => l };
            case BitN: return ToLong(v) != 0;
            case FltN: return Size == 4 ? (object)(float)ToDouble(v) : ToDouble(v);
            case MoneyN: return Math.Round(ToDecimal(v), 4);
            case DecimalN: case NumericN: return Math.Round(ToDecimal(v), Scale, MidpointRounding.AwayFromZero);
            case DateTimeN: return ToDate(v);
            case VarBinary: return v as byte[] ?? Encoding.UTF8.GetBytes(ToText(v));
            default: return ToText(v);
        }
    }

    /// <summary>A .NET value as SQLite stores it: dates as text, decimals as REAL, booleans as 0/1.</summary>
    public static object ToSqlite(object v) => v switch
    {
        null => DBNull.Value,
        System.DateTime d => d.ToString(DateFormat, Inv),
        decimal m => (double)m,
        bool b => b ? 1L : 0L,
        int or short or byte => Convert.ToInt64(v),
        float f => (double)f,
        _ => v,
    };

    public static long ToLong(object v) => v switch
    {
        long l => l,
        bool b => b ? 1 : 0,
        double d => (long)Math.Truncate(d),
        float f => (long)Math.Truncate(f),
        decimal m => (long)decimal.Truncate(m),
        string s => s.Trim() is var t && long.TryParse(t, NumberStyles.Integer, Inv, out long r) ? r
            : (long)decimal.Truncate(decimal.Parse(t, NumberStyles.Float, Inv)),
        _ => Convert.ToInt64(v, Inv),
    };

    public static double ToDouble(object v) => v is string s ? double.Parse(s.Trim(), NumberStyles.Float, Inv) : Convert.ToDouble(v, Inv);

    public static decimal ToDecimal(object v) => v switch
    {
        double d => (decimal)d,
        string s => decimal.Parse(s.Trim(), NumberStyles.Float, Inv),
        _ => Convert.ToDecimal(v, Inv),
    };

    public static DateTime ToDate(object v) => TryDate(v, out var d) ? d
        : throw new SqlError("Conversion failed when converting date and/or time from character string.", 241);

    public static bool TryDate(object v, out DateTime d)
    {
        d = default;
        switch (v)
        {
            case System.DateTime t: d = t; return true;
            case long or int or double: d = Epoch.AddDays(Convert.ToDouble(v, Inv)); return true;
            case string s: return System.DateTime.TryParse(s.Trim(), Inv, DateTimeStyles.AllowWhiteSpaces, out d);
        }
        return false;
    }

    public static string ToText(object v) => v switch
    {
        string s => s,
        double d => d.ToString("0.###############", Inv),
        decimal m => m.ToString(Inv),
        System.DateTime t => t.ToString(DateFormat, Inv),
        byte[] b => Encoding.UTF8.GetString(b),
        bool b => b ? "1" : "0",
        _ => Convert.ToString(v, Inv),
    };

    /// <summary>The type SQL Server would give a column that holds these values (used when nothing else tells).</summary>
    public static SqlType FromValues(IEnumerable<object> values)
    {
        SqlType t = null;
        foreach (var v in values)
        {
            SqlType vt = v switch
            {
                long l => l is >= int.MinValue and <= int.MaxValue ? Int : BigInt,
                double => Float,
                string s => s.Length > 4000 ? MaxText : Text,
                byte[] => Binary,
                _ => null,
            };
            if (vt == null) continue;
            if (t == null || vt == MaxText || (t == Int && vt != Int)) t = vt;
        }
        return t ?? Int;
    }
}

/// <summary>A table as its CREATE TABLE declared it: the SQL Server type of each column.</summary>
public sealed class TableInfo
{
    public string Db, Name;
    public readonly List<(string Name, SqlType Type)> Columns = new();
    public SqlType Column(string name) =>
        Columns.FirstOrDefault(c => c.Name.Equals(name, StringComparison.OrdinalIgnoreCase)).Type;
}

/// <summary>The databases on this server and their tables' declared types.</summary>
public sealed class Catalog
{
    readonly Dictionary<string, Dictionary<string, TableInfo>> dbs = new(StringComparer.OrdinalIgnoreCase);

    public void AddDatabase(string db) => dbs.TryAdd(db, new Dictionary<string, TableInfo>(StringComparer.OrdinalIgnoreCase));
    /// <summary>The database's name as the server spells it, or null if there is no such database.</summary>
    public string Canonical(string db) => dbs.Keys.FirstOrDefault(k => k.Equals(db, StringComparison.OrdinalIgnoreCase));
    public void Add(TableInfo t) => dbs[t.Db][t.Name] = t;
    public TableInfo Find(string db, string table) =>
        db != null && table != null && dbs.TryGetValue(db, out var tables) && tables.TryGetValue(table, out var t) ? t : null;
}
