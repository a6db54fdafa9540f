// Translator.cs: part of a stand-in for Microsoft SQL Server, for the site's development and tests.
// Turns the T-SQL that the site sends into SQLite SQL: tokens, statements, table names qualified with their
// database, TOP, table hints, T-SQL functions, CREATE TABLE; and works out the SQL Server type of result columns.
using System.Text;
using System.Text.RegularExpressions;

namespace SqlServerStandIn;

public enum Tk { Word, Quoted, Str, Num, Var, Sym }

public sealed class Token
{
    public readonly Tk Kind;
    public readonly string Text;   // Quoted: the name without brackets; Str: the value without quotes
    public Token(Tk kind, string text) { Kind = kind; Text = text; }
    public bool Is(string word) => Kind == Tk.Word && Text.Equals(word, StringComparison.OrdinalIgnoreCase);
    public bool IsSym(string s) => Kind == Tk.Sym && Text == s;
    public bool IsName => Kind == Tk.Word || Kind == Tk.Quoted;
    public override string ToString() => Kind switch
    {
        Tk.Quoted => "[" + Text + "]",
        Tk.Str => "'" + Text.Replace("'", "''") + "'",
        _ => Text,
    };
}

/// <summary>One SELECT list item: its expression's tokens and its alias.</summary>
public sealed class SelectItem
{
    public List<Token> Expr;
    public string Alias;
    public bool Star => Expr.Count > 0 && Expr[^1].IsSym("*") && (Expr.Count == 1 || Expr[^2].IsSym("."));
    /// <summary>The column's name when the item is a plain column reference (x or t.x).</summary>
    public string PlainName => Expr.Count == 1 && Expr[0].IsName ? Expr[0].Text
        : Expr.Count == 3 && Expr[1].IsSym(".") && Expr[2].IsName ? Expr[2].Text : null;
}

/// <summary>One translated statement.</summary>
public sealed class Statement
{
    public string Verb;            // SELECT INSERT UPDATE DELETE CREATE
    public string Sql;             // the SQLite text
    public string Source;          // the T-SQL text, for messages
    public TableInfo Created;
    public readonly List<(string Db, string Table)> Tables = new();
    public List<SelectItem> Outer;                       // the outermost SELECT list
    public readonly List<SelectItem> AllItems = new();   // every SELECT list, nested ones too

    /// <summary>The SELECT item that gives result column i (named name), and whether it is the outer list's item.</summary>
    public SelectItem ItemFor(int i, string name, int fieldCount, out bool positional)
    {
        positional = Outer != null && Outer.Count == fieldCount && !Outer.Any(x => x.Star);
        if (positional) return Outer[i];
        return AllItems.FirstOrDefault(x => name.Equals(x.Alias ?? x.PlainName, StringComparison.OrdinalIgnoreCase));
    }
}

public static class Translator
{
    // ---------------- tokens ----------------

    public static List<Token> Tokenize(string s)
    {
        var list = new List<Token>();
        int i = 0, n = s.Length;
        while (i < n)
        {
            char c = s[i];
            if (char.IsWhiteSpace(c)) { i++; continue; }
            if (c == '-' && i + 1 < n && s[i + 1] == '-') { while (i < n && s[i] != '\n') i++; continue; }
            if (c == '/' && i + 1 < n && s[i + 1] == '*')
            {
                int e = s.IndexOf("*/", i + 2, StringComparison.Ordinal);
                i = e < 0 ? n : e + 2; continue;
            }
            if (c == '\'' || ((c == 'N' || c == 'n') && i + 1 < n && s[i + 1] == '\''))
            {
                if (c != '\'') i++;
                var sb = new StringBuilder();
                for (i++; ; i++)
                {
                    if (i >= n) throw new SqlError($"Unclosed quotation mark after the character string '{sb}'.", 105, 15);
                    if (s[i] == '\'') { if (i + 1 < n && s[i + 1] == '\'') { sb.Append('\''); i++; } else { i++; break; } }
                    else sb.Append(s[i]);
                }
                list.Add(new Token(Tk.Str, sb.ToString()));
                continue;
            }
            if (c == '[' || c == '"')
            {
                char close = c == '[' ? ']' : '"';
                // A ]] inside brackets ends the name at its first ]. SQL Server reads ]] as one ]
                // within the name.
                int e = s.IndexOf(close, i + 1);
                if (e < 0) throw new SqlError($"Unclosed quotation mark near '{s[i..]}'.", 105, 15);
                list.Add(new Token(Tk.Quoted, s[(i + 1)..e]));
                i = e + 1; continue;
            }
            int start = i;
            if (char.IsDigit(c) || (c == '.' && i + 1 < n && char.IsDigit(s[i + 1])))
            {
                if (c == '0' && i + 1 < n && (s[i + 1] == 'x' || s[i + 1] == 'X')) { i += 2; while (i < n && Uri.IsHexDigit(s[i])) i++; }
                else
                {
                    while (i < n && (char.IsDigit(s[i]) || s[i] == '.')) i++;
                    if (i + 1 < n && (s[i] == 'e' || s[i] == 'E') && (char.IsDigit(s[i + 1]) || s[i + 1] == '-' || s[i + 1] == '+'))
                        for (i += 2; i < n && char.IsDigit(s[i]); i++) { }
                }
                list.Add(new Token(Tk.Num, s[start..i]));
                continue;
            }
            if (c == '@')
            {
                i++;
                while (i < n && IsWordChar(s[i])) i++;
                list.Add(new Token(Tk.Var, s[start..i]));
                continue;
            }
            if (char.IsLetter(c) || c == '_' || c == '#')
            {
                while (i < n && IsWordChar(s[i])) i++;
                list.Add(new Token(Tk.Word, s[start..i]));
                continue;
            }
            string two = i + 1 < n ? s.Substring(i, 2) : "";
            if (two is "<>" or "<=" or ">=" or "!=" or "||" or "!<" or "!>") { list.Add(new Token(Tk.Sym, two)); i += 2; continue; }
            list.Add(new Token(Tk.Sym, c.ToString()));
            i++;
        }
        return list;
    }

    static bool IsWordChar(char c) => char.IsLetterOrDigit(c) || c == '_' || c == '#' || c == '$' || c == '@';

    public static string Emit(List<Token> t)
    {
        var sb = new StringBuilder();
        for (int i = 0; i < t.Count; i++)
        {
            if (i > 0 && !(t[i].IsSym(".") || t[i - 1].IsSym(".") || t[i].IsSym(",") || t[i].IsSym(")") || t[i - 1].IsSym("(")))
                sb.Append(' ');
            sb.Append(t[i]);
        }
        return sb.ToString();
    }

    /// <summary>Splits a batch into statements: at semicolons, and where a new statement's keyword starts.</summary>
    public static List<List<Token>> Split(List<Token> tokens)
    {
        var all = new List<List<Token>>();
        var cur = new List<Token>();
        int depth = 0;
        bool sawSource = false;
        foreach (var t in tokens)
        {
            if (depth == 0 && t.IsSym(";")) { if (cur.Count > 0) all.Add(cur); cur = new List<Token>(); continue; }
            if (depth == 0 && t.Kind == Tk.Word && cur.Count > 0)
            {
                string first = cur[0].Text.ToUpperInvariant(), u = t.Text.ToUpperInvariant();
                bool starts = u switch
                {
                    "INSERT" or "UPDATE" or "DELETE" or "CREATE" => true,
                    "SELECT" => !(first == "INSERT" && !sawSource),
                    _ => false,
                };
                if (starts) { all.Add(cur); cur = new List<Token>(); sawSource = false; }
            }
            if (depth == 0 && cur.Count > 0 && (t.Is("SELECT") || t.Is("VALUES"))) sawSource = true;
            if (t.IsSym("(")) depth++;
            if (t.IsSym(")")) depth--;
            cur.Add(t);
        }
        if (cur.Count > 0) all.Add(cur);
        return all;
    }

    // ---------------- statements ----------------

    public static Statement Translate(List<Token> tokens, string db, Catalog cat)
    {
        var t = RemoveHints(tokens);
        var st = new Statement { Source = Emit(tokens) };
        string verb = t[0].Kind == Tk.Word ? t[0].Text.ToUpperInvariant() : "";
        switch (verb)
        {
            case "CREATE" when t.Count > 1 && t[1].Is("TABLE"): return CreateTable(t, db, cat, st);
            case "SELECT": case "INSERT": case "UPDATE": case "DELETE": st.Verb = verb; break;
            // Any other statement, such as EXEC, DECLARE, IF or DROP, fails here with error 102,
            // whereas SQL Server would run it.
            default: throw new SqlError($"The SQL Server stand-in does not support this statement: {st.Source}", 102, 15);
        }
        CollectSelectItems(t, st);
        t = ResolveOrderBy(t, st);
        t = QualifyTables(t, db, cat, st);
        t = RewriteTop(t);
        t = RewriteFunctions(t);
        st.Sql = Emit(t);
        return st;
    }

    /// <summary>Drops the table hint (NOLOCK).</summary>
    static List<Token> RemoveHints(List<Token> t)
    {
        var o = new List<Token>();
        for (int i = 0; i < t.Count; i++)
        {
            // Only a bare (NOLOCK) is removed. Other table hints stay in the SQL that SQLite gets,
            // though SQL Server accepts them.
            if (t[i].IsSym("(") && i + 2 < t.Count && t[i + 1].Is("NOLOCK") && t[i + 2].IsSym(")")) i += 2;
            else o.Add(t[i]);
        }
        return o;
    }

    static readonly HashSet<string> ClauseWords = new(StringComparer.OrdinalIgnoreCase)
    {
        "WHERE", "JOIN", "INNER", "LEFT", "RIGHT", "FULL", "CROSS", "OUTER", "ON", "GROUP", "ORDER", "HAVING", "UNION",
        "EXCEPT", "INTERSECT", "SET", "VALUES", "SELECT", "LIMIT", "WITH", "OUTPUT", "AS", "FOR", "OPTION", "INTO", "FROM",
    };

    /// <summary>SQL Server matches a bare name in the outer ORDER BY to the select list first (ORDER BY KindId with
    /// T.KindID selected); SQLite would find it ambiguous. Such names become the selected column's own reference.</summary>
    static List<Token> ResolveOrderBy(List<Token> t, Statement st)
    {
        var o = new List<Token>(t);
        int depth = 0, at = -1;
        for (int i = 0; i + 1 < o.Count; i++)
        {
            if (o[i].IsSym("(")) depth++; else if (o[i].IsSym(")")) depth--;
            else if (depth == 0 && o[i].Is("ORDER") && o[i + 1].Is("BY")) at = i + 2;
        }
        if (at < 0 || st.Outer == null) return o;
        for (int i = at; i < o.Count; i++)
        {
            bool alone = o[i].IsName && (i + 1 == o.Count || o[i + 1].IsSym(",") || o[i + 1].Is("ASC") || o[i + 1].Is("DESC"))
                && (i == at || o[i - 1].IsSym(","));
            var item = alone ? st.Outer.FirstOrDefault(x => x.Expr.Count == 3 && x.Alias == null
                && o[i].Text.Equals(x.PlainName, StringComparison.OrdinalIgnoreCase)) : null;
            if (item == null) continue;
            o.RemoveAt(i);
            o.InsertRange(i, item.Expr);
            i += item.Expr.Count - 1;
        }
        return o;
    }

    /// <summary>Reads a (possibly qualified) name at i: db.dbo.t, db..t, [db].[dbo].[t], dbo.t, t.</summary>
    static List<string> ReadName(List<Token> t, ref int i)
    {
        if (i >= t.Count || !t[i].IsName || (t[i].Kind == Tk.Word && ClauseWords.Contains(t[i].Text))) return null;
        var parts = new List<string> { t[i++].Text };
        while (i < t.Count && t[i].IsSym("."))
        {
            i++;
            if (i < t.Count && t[i].IsSym(".")) parts.Add("");
            else if (i < t.Count && t[i].IsName) parts.Add(t[i++].Text);
            else break;
        }
        return parts;
    }

    /// <summary>The database and table that a name means: unqualified and dbo.x names are in the current database.</summary>
    static (string Db, string Table) Resolve(List<string> parts, string db, Catalog cat)
    {
        // A two-part name counts as database.table when its first part is a known database, and
        // otherwise as a table in the current database, whatever the schema. SQL Server always
        // reads two parts as schema.table.
        string d = parts.Count >= 3 ? parts[^3] : parts.Count == 2 && cat.Canonical(parts[0]) != null ? parts[0] : db;
        return (cat.Canonical(d == "" ? db : d) ?? d, parts[^1]);
    }

    /// <summary>Qualifies every table reference (after FROM, JOIN, INTO, UPDATE, DELETE, INSERT) with its database.</summary>
    static List<Token> QualifyTables(List<Token> t, string db, Catalog cat, Statement st)
    {
        var o = new List<Token>();
        int i = 0;
        while (i < t.Count)
        {
            Token k = t[i];
            o.Add(k); i++;
            bool next = i < t.Count;
            if (!(k.Is("FROM") || k.Is("JOIN") || k.Is("INTO") || k.Is("UPDATE")
                  || (k.Is("DELETE") && next && !t[i].Is("FROM")) || (k.Is("INSERT") && next && !t[i].Is("INTO"))))
                continue;
            while (true)
            {
                int j = i;
                var parts = ReadName(t, ref j);
                if (parts == null || (j < t.Count && t[j].IsSym("(") && !k.Is("INTO") && !k.Is("INSERT"))) break;
                var (d, table) = Resolve(parts, db, cat);
                if (!table.StartsWith('#'))
                {
                    o.Add(new Token(Tk.Quoted, d)); o.Add(new Token(Tk.Sym, "."));
                    st.Tables.Add((d, table));
                }
                o.Add(new Token(Tk.Quoted, table));
                i = j;
                if (!k.Is("FROM")) break;
                // FROM a x, b y: further tables after commas
                int m = i;
                if (m < t.Count && t[m].Is("AS")) m++;
                if (m < t.Count && t[m].IsName && !(t[m].Kind == Tk.Word && ClauseWords.Contains(t[m].Text))) m++;
                if (m >= t.Count || !t[m].IsSym(",")) break;
                for (; i <= m; i++) o.Add(t[i]);
            }
        }
        return o;
    }

    /// <summary>SELECT TOP n ... becomes SELECT ... LIMIT n at the end of that SELECT.</summary>
    static List<Token> RewriteTop(List<Token> t)
    {
        var o = new List<Token>(t);
        for (int i = o.Count - 1; i > 0; i--)
        {
            if (!o[i].Is("TOP") || !o[i - 1].Is("SELECT")) continue;
            int end = i + 2, depth = 0;
            for (; end < o.Count; end++)
            {
                if (o[end].IsSym("(")) depth++;
                else if (o[end].IsSym(")") && depth-- == 0) break;
            }
            // Only the single token after TOP becomes the LIMIT count, so TOP (@n) and TOP n
            // PERCENT, which SQL Server accepts, do not carry over.
            o.InsertRange(end, new[] { new Token(Tk.Word, "LIMIT"), o[i + 1] });
            o.RemoveRange(i, 2);
        }
        return o;
    }

    /// <summary>The index of the parenthesis that closes the one at open.</summary>
    static int Close(List<Token> t, int open)
    {
        int depth = 0;
        for (int i = open; i < t.Count; i++)
        {
            if (t[i].IsSym("(")) depth++;
            else if (t[i].IsSym(")") && --depth == 0) return i;
        }
        throw new SqlError("Incorrect syntax: missing ')'.", 102, 15);
    }

    static readonly Regex IsoDate = new(@"^\d{4}[-/]\d{1,2}[-/]\d{1,2}([ T]\d{1,2}:\d{2}(:\d{2}(\.\d{1,3})?)?)?$");
    static readonly Regex UsDate = new(@"^\d{1,2}/\d{1,2}/\d{4}( \d{1,2}:\d{2}(:\d{2}(\.\d{1,3})?)?( ?[AP]M)?)?$", RegexOptions.IgnoreCase);

    /// <summary>T-SQL functions and literals in SQLite's terms (the rest are registered functions, see Functions.cs).</summary>
    public static List<Token> RewriteFunctions(List<Token> t)
    {
        var o = new List<Token>();
        for (int i = 0; i < t.Count; i++)
        {
            Token k = t[i];
            bool call = i + 1 < t.Count && t[i + 1].IsSym("(");
            if (k.Kind == Tk.Var)
            {
                o.Add(new Token(Tk.Var, k.Text.ToLowerInvariant()));
                continue;
            }
            if (k.Kind == Tk.Str && (IsoDate.IsMatch(k.Text) || UsDate.IsMatch(k.Text)) && SqlType.TryDate(k.Text, out var d))
            {
                // date literals in one sortable form, as the stored dates are (a date alone stays a date: it sorts as midnight)
                o.Add(new Token(Tk.Str, k.Text.Trim().Length <= 10 ? d.ToString("yyyy-MM-dd") : d.ToString(SqlType.DateFormat)));
                continue;
            }
            // Only a + next to a string literal becomes ||. A + between two text columns stays
            // addition in SQLite, where SQL Server would join the strings.
            if (k.IsSym("+") && ((o.Count > 0 && o[^1].Kind == Tk.Str) || (i + 1 < t.Count && t[i + 1].Kind == Tk.Str)))
            {
                o.Add(new Token(Tk.Sym, "||"));   // 'text' + x: string concatenation
                continue;
            }
            // SQL Server's ISNULL converts the replacement to the first argument's type. SQLite's
            // ifnull returns whichever value it picks as it is.
            if (call && k.Is("ISNULL")) o.Add(new Token(Tk.Word, "ifnull"));
            else if (call && k.Is("DATEDIFF"))
            {
                // the date part is a keyword in T-SQL: pass it as text
                o.Add(k); o.Add(t[i + 1]);
                o.Add(new Token(Tk.Str, t[i + 2].Text.ToLowerInvariant()));
                i += 2;
            }
            else o.Add(k);
        }
        return o;
    }

    // ---------------- CREATE TABLE ----------------

    static Statement CreateTable(List<Token> t, string db, Catalog cat, Statement st)
    {
        int i = 2;
        var (d, table) = Resolve(ReadName(t, ref i) ?? throw new SqlError("CREATE TABLE without a name.", 102, 15), db, cat);
        var info = new TableInfo { Db = d, Name = table };
        int close = Close(t, i);
        var defs = new List<List<Token>> { new() };
        for (int j = i + 1, depth = 0; j < close; j++)
        {
            if (t[j].IsSym("(")) depth++; else if (t[j].IsSym(")")) depth--;
            if (depth == 0 && t[j].IsSym(",")) defs.Add(new List<Token>()); else defs[^1].Add(t[j]);
        }
        var cols = new List<string>();
        foreach (var def in defs.Where(x => x.Count > 0))
        {
            string name = def[0].Text;
            int k = 2;
            string declared = def[1].Text;
            if (k < def.Count && def[k].IsSym("(")) { int c = Close(def, k); declared += Emit(def.GetRange(k, c - k + 1)).Replace(" ", ""); k = c + 1; }
            var type = SqlType.Parse(declared) ?? throw new SqlError($"Column, parameter, or variable #{cols.Count + 1}: Cannot find data type {declared}.", 2715);
            info.Columns.Add((name, type));
            var sb = new StringBuilder($"[{name}] ");
            bool isIdentity = false, notNull = false, pk = false;
            string dflt = null;
            // Options other than IDENTITY, NOT NULL, PRIMARY and DEFAULT, such as UNIQUE, CHECK or
            // REFERENCES, are passed over and not enforced, unlike in SQL Server.
            for (; k < def.Count; k++)
            {
                Token x = def[k];
                if (x.Is("IDENTITY")) { isIdentity = true; k = Close(def, k + 1); }   // IDENTITY(1,1)
                else if (x.Is("NOT") && k + 1 < def.Count && def[k + 1].Is("NULL")) { notNull = true; k++; }
                else if (x.Is("PRIMARY")) { pk = true; k++; }
                else if (x.Is("DEFAULT"))
                {
                    int end = Close(def, k + 1);
                    dflt = Emit(RewriteFunctions(def.GetRange(k + 1, end - k)));
                    k = end;
                }
            }
            // IDENTITY's seed and increment are ignored: SQLite's AUTOINCREMENT hands out keys one
            // above the highest used, while SQL Server starts at the seed and steps by the
            // increment.
            if (isIdentity) sb.Append("INTEGER PRIMARY KEY AUTOINCREMENT");
            else sb.Append(Regex.Replace(declared, @"\(max\)", "", RegexOptions.IgnoreCase)).Append(pk ? " PRIMARY KEY" : "");
            if (notNull) sb.Append(" NOT NULL");
            if (dflt != null) sb.Append(" DEFAULT (").Append(dflt).Append(')');
            if (type.IsText) sb.Append(" COLLATE TSQL");
            cols.Add(sb.ToString());
        }
        st.Verb = "CREATE";
        st.Created = info;
        st.Sql = $"CREATE TABLE [{d}].[{table}] ({string.Join(", ", cols)})";
        return st;
    }

    // ---------------- result column types ----------------

    /// <summary>Collects the items of every SELECT list in the statement.</summary>
    static void CollectSelectItems(List<Token> t, Statement st)
    {
        for (int i = 0, depth = 0; i < t.Count; i++)
        {
            if (t[i].IsSym("(")) depth++;
            else if (t[i].IsSym(")")) depth--;
            if (!t[i].Is("SELECT")) continue;
            int k = i + 1;
            if (k < t.Count && t[k].Is("TOP")) k += 2;
            var items = new List<SelectItem>();
            var cur = new List<Token>();
            for (int d = 0; k < t.Count; k++)
            {
                var x = t[k];
                if (d == 0 && (x.IsSym(")") || x.Is("FROM") || x.Is("WHERE") || x.Is("UNION") || x.Is("ORDER") || x.Is("GROUP") || x.Is("INTO") || x.IsSym(";")))
                    break;
                if (x.IsSym("(")) d++; else if (x.IsSym(")")) d--;
                if (d == 0 && x.IsSym(",")) { items.Add(MakeItem(cur)); cur = new List<Token>(); }
                else cur.Add(x);
            }
            items.Add(MakeItem(cur));
            st.AllItems.AddRange(items);
            if (depth == 0 && st.Outer == null) st.Outer = items;
        }
    }

    static SelectItem MakeItem(List<Token> e)
    {
        if (e.Count >= 3 && e[^2].Is("AS")) return new SelectItem { Expr = e.GetRange(0, e.Count - 2), Alias = e[^1].Text };
        if (e.Count >= 2 && e[^1].IsName && !e[^1].Is("END") && !e[^2].IsSym(".")
            && (e[^2].IsSym(")") || e[^2].IsName || e[^2].Kind is Tk.Num or Tk.Str or Tk.Var))
            return new SelectItem { Expr = e.GetRange(0, e.Count - 1), Alias = e[^1].Text };
        return new SelectItem { Expr = e };
    }

    /// <summary>The type SQL Server gives an expression, as far as its shape tells; null if it does not.</summary>
    public static SqlType Infer(List<Token> e, Statement st, Catalog cat)
    {
        if (e.Count == 0) return null;
        if (e[0].IsSym("(") && Close(e, 0) == e.Count - 1) return Infer(e.GetRange(1, e.Count - 2), st, cat);
        if (e[0].IsSym("-") || e[0].IsSym("+")) return Infer(e.GetRange(1, e.Count - 1), st, cat);
        Token t0 = e[0];
        if (t0.Kind == Tk.Num)
        {
            if (t0.Text.Contains('.'))
            {
                int scale = t0.Text.Length - t0.Text.IndexOf('.') - 1;
                return SqlType.Decimal(Math.Max(t0.Text.Length - 1, scale), scale);
            }
            return long.TryParse(t0.Text, out long v) && v <= int.MaxValue ? SqlType.Int : SqlType.Decimal(Math.Max(t0.Text.Length, 19), 0);
        }
        if (t0.Kind == Tk.Str) return e.Count == 1 ? SqlType.Text : null;
        if (!t0.IsName) return null;
        if (t0.Is("CASE"))
        {
            int th = e.FindIndex(x => x.Is("THEN"));
            if (th < 0) return null;
            int end = th + 1;
            for (int depth = 0; end < e.Count; end++)
            {
                if (e[end].IsSym("(")) depth++; else if (e[end].IsSym(")")) depth--;
                else if (depth == 0 && (e[end].Is("WHEN") || e[end].Is("ELSE") || e[end].Is("END"))) break;
            }
            return Infer(e.GetRange(th + 1, end - th - 1), st, cat);
        }
        if (t0.Kind == Tk.Word && e.Count > 1 && e[1].IsSym("("))
        {
            int c = Close(e, 1);
            var first = new List<Token>();
            for (int j = 2, depth = 0; j < c && !(depth == 0 && e[j].IsSym(",")); j++)
            {
                if (e[j].IsSym("(")) depth++; else if (e[j].IsSym(")")) depth--;
                first.Add(e[j]);
            }
            switch (t0.Text.ToUpperInvariant())
            {
                case "COUNT": return SqlType.Int;
                case "ROW_NUMBER": return SqlType.BigInt;
                // SUM here takes its argument's type. SQL Server widens SUM of a decimal(p,s) to
                // decimal(38,s).
                case "SUM": case "MAX": case "ABS": case "ISNULL": return Infer(first, st, cat);
                default: return null;
            }
        }
        // a column, maybe alias-qualified; in arithmetic, the first operand's type
        string column = e.Count >= 3 && e[1].IsSym(".") && e[2].IsName ? e[2].Text : t0.Text;
        foreach (var (db, table) in st.Tables)
            if (cat.Find(db, table)?.Column(column) is SqlType type) return type;
        return null;
    }
}
