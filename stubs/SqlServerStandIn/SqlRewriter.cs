// Part of a stand-in for Microsoft SQL Server for tests and local runs, not a rebuild of it.
// Splits T-SQL into tokens and rewrites one statement at a time into SQLite's dialect.
using System.Text;

namespace SqlServerStandIn;

enum TK { Word, Quoted, Str, Num, Param, Punct }

class Tok
{
    public TK K;
    public string T;
    public int Pos, End;
    public bool Text; // marks a rewritten CAST/CONVERT to a string type (for '+' concatenation)
    public Tok(TK k, string t, int pos = 0, int end = 0) { K = k; T = t; Pos = pos; End = end; }
    public bool Is(string word) => K == TK.Word && string.Equals(T, word, StringComparison.OrdinalIgnoreCase);
    public bool IsAny(params string[] words) => K == TK.Word && words.Any(w => string.Equals(T, w, StringComparison.OrdinalIgnoreCase));
    public bool P(string punct) => K == TK.Punct && T == punct;
    public override string ToString() => T;
}

static class SqlRewriter
{
    public static List<Tok> Tokenize(string s)
    {
        var r = new List<Tok>();
        int i = 0, n = s.Length;
        while (i < n)
        {
            char c = s[i];
            int st = i;
            if (char.IsWhiteSpace(c)) { i++; continue; }
            if (c == '-' && i + 1 < n && s[i + 1] == '-') { while (i < n && s[i] != '\n') i++; continue; }
            if (c == '/' && i + 1 < n && s[i + 1] == '*')
            {
                int depth = 0;
                do
                {
                    if (s[i] == '/' && i + 1 < n && s[i + 1] == '*') { depth++; i += 2; }
                    else if (s[i] == '*' && i + 1 < n && s[i + 1] == '/') { depth--; i += 2; }
                    else i++;
                } while (i < n && depth > 0);
                continue;
            }
            if (c == '\'' || ((c == 'N' || c == 'n') && i + 1 < n && s[i + 1] == '\''))
            {
                if (c != '\'') i++;
                int q = i++;
                while (i < n) { if (s[i] == '\'') { if (i + 1 < n && s[i + 1] == '\'') i += 2; else break; } else i++; }
                i++;
                r.Add(new Tok(TK.Str, s.Substring(q, Math.Min(i, n) - q), st, i));
                continue;
            }
            if (c == '[')
            {
                while (i < n && s[i] != ']') i++;
                i++;
                r.Add(new Tok(TK.Quoted, s.Substring(st, Math.Min(i, n) - st), st, i));
                continue;
            }
            if (c == '"')
            {
                i++;
                while (i < n && s[i] != '"') i++;
                i++;
                r.Add(new Tok(TK.Quoted, "[" + s.Substring(st + 1, Math.Max(0, Math.Min(i, n) - st - 2)) + "]", st, i));
                continue;
            }
            if (c == '0' && i + 1 < n && (s[i + 1] == 'x' || s[i + 1] == 'X'))
            {
                i += 2;
                while (i < n && Uri.IsHexDigit(s[i])) i++;
                r.Add(new Tok(TK.Str, "X'" + s.Substring(st + 2, i - st - 2) + "'", st, i));
                continue;
            }
            if (char.IsDigit(c) || (c == '.' && i + 1 < n && char.IsDigit(s[i + 1])))
            {
                while (i < n && (char.IsDigit(s[i]) || s[i] == '.')) i++;
                if (i < n && (s[i] == 'e' || s[i] == 'E') && i + 1 < n && (char.IsDigit(s[i + 1]) || s[i + 1] == '-' || s[i + 1] == '+'))
                {
                    i += 2;
                    while (i < n && char.IsDigit(s[i])) i++;
                }
                r.Add(new Tok(TK.Num, s.Substring(st, i - st), st, i));
                continue;
            }
            if (c == '@' || c == '#' || c == '_' || char.IsLetter(c))
            {
                i++;
                while (i < n && (char.IsLetterOrDigit(s[i]) || s[i] == '_' || s[i] == '@' || s[i] == '#' || s[i] == '$')) i++;
                r.Add(new Tok(c == '@' ? TK.Param : TK.Word, s.Substring(st, i - st), st, i));
                continue;
            }
            string two = i + 1 < n ? s.Substring(i, 2) : "";
            if (two is "<=" or ">=" or "<>" or "!=" or "!<" or "!>" or "||" or "+=" or "-=")
            {
                r.Add(new Tok(TK.Punct, two, st, i + 2));
                i += 2;
                continue;
            }
            r.Add(new Tok(TK.Punct, c.ToString(), st, i + 1));
            i++;
        }
        return r;
    }

    // Index of the ')' matching the '(' at i.
    public static int Match(List<Tok> t, int i)
    {
        int d = 0;
        for (int j = i; j < t.Count; j++)
        {
            if (t[j].P("(")) d++;
            else if (t[j].P(")") && --d == 0) return j;
        }
        return t.Count - 1;
    }

    // Splits [a,b) at top-level commas.
    public static List<List<Tok>> SplitCommas(List<Tok> t, int a, int b)
    {
        var res = new List<List<Tok>> { new() };
        int d = 0;
        for (int i = a; i < b; i++)
        {
            if (t[i].P("(")) d++;
            if (t[i].P(")")) d--;
            if (d == 0 && t[i].P(",")) { res.Add(new()); continue; }
            res[^1].Add(t[i]);
        }
        return res;
    }

    public static string Unquote(Tok t) => t.K == TK.Quoted ? t.T.Substring(1, t.T.Length - 2) : t.T;

    // "dbo.name", "[dbo].[name]", "name" -> "name"
    public static string ObjectName(List<Tok> t, ref int i)
    {
        string name = Unquote(t[i++]);
        while (i + 1 < t.Count && t[i].P(".")) { name = Unquote(t[i + 1]); i += 2; }
        return name;
    }

    public static string Join(IEnumerable<Tok> toks)
    {
        var sb = new StringBuilder();
        foreach (var t in toks) { if (sb.Length > 0) sb.Append(' '); sb.Append(t.T); }
        return sb.ToString();
    }

    static readonly string[] TextTypes = { "char", "varchar", "nchar", "nvarchar", "text", "ntext", "uniqueidentifier", "sysname", "xml" };
    static readonly string[] IntTypes = { "int", "bigint", "smallint", "tinyint", "bit" };
    static readonly string[] DecTypes = { "decimal", "numeric", "money", "smallmoney" };
    static readonly string[] TextFuncs = { "ltrim", "rtrim", "trim", "upper", "lower", "substr", "substring", "replace", "left", "right", "concat", "fmtdate", "newid", "char", "nchar", "replicate", "format" };
    static readonly string[] Hints = { "nolock", "rowlock", "updlock", "readpast", "holdlock", "tablock", "tablockx", "readuncommitted", "readcommitted", "xlock", "paglock", "index", "forceseek", "noexpand" };
    const string LocalNow = "strftime('%Y-%m-%d %H:%M:%f','now','localtime')";
    const string UtcNow = "strftime('%Y-%m-%d %H:%M:%f','now')";

    // Rewrites one T-SQL statement (no control flow) to SQLite text.
    // textParams: names of parameters whose values are strings (so '+' next to them concatenates).
    public static string Rewrite(List<Tok> stmt, ISet<string> textParams, int tranCount = 0)
    {
        // TRUNCATE TABLE becomes DELETE FROM, which in SQLite leaves the AUTOINCREMENT counter
        // where it was, while SQL Server's TRUNCATE resets the identity seed.
        var t = new List<Tok>(stmt);
        if (t.Count > 1 && t[0].Is("CREATE") && t[1].Is("TABLE")) t = CreateTable(t);
        else if (t.Count > 1 && t[0].IsAny("CREATE") && t.Take(5).Any(x => x.Is("INDEX"))) t = CreateIndex(t);
        else if (t.Count > 3 && t[0].Is("ALTER") && t[1].Is("TABLE"))
        {
            int k = 2;
            ObjectName(t, ref k);
            if (k < t.Count && t[k].Is("ADD") && k + 1 < t.Count && !t[k + 1].IsAny("CONSTRAINT", "PRIMARY", "UNIQUE", "FOREIGN", "CHECK", "COLUMN"))
                t.Insert(k + 1, new Tok(TK.Word, "COLUMN"));
            for (int j = k; j < t.Count; j++)
                if (t[j].Is("MAX") && j > 0 && t[j - 1].P("(")) { t.RemoveRange(j - 1, 3); j -= 2; }
        }
        else if (t.Count > 1 && t[0].Is("TRUNCATE") && t[1].Is("TABLE")) t = new[] { new Tok(TK.Word, "DELETE"), new Tok(TK.Word, "FROM") }.Concat(t.Skip(2)).ToList();
        var returning = Output(t);
        var outp = Rw(t, 0, t.Count, tranCount);
        if (returning != null) { outp.Add(new Tok(TK.Word, "RETURNING")); outp.AddRange(Rw(returning, 0, returning.Count, tranCount)); }
        Concat(outp, 0, outp.Count, textParams);
        return Join(outp);
    }

    // Removes "OUTPUT INSERTED.a, DELETED.b" and returns the column list for RETURNING.
    static List<Tok> Output(List<Tok> t)
    {
        if (t.Count == 0 || !t[0].IsAny("INSERT", "UPDATE", "DELETE")) return null;
        int d = 0;
        for (int i = 0; i < t.Count; i++)
        {
            if (t[i].P("(")) d++;
            else if (t[i].P(")")) d--;
            else if (d == 0 && t[i].Is("OUTPUT"))
            {
                int e = i + 1, dd = 0;
                while (e < t.Count && !(dd == 0 && t[e].IsAny("VALUES", "SELECT", "DEFAULT", "FROM", "WHERE", "INTO")))
                {
                    if (t[e].P("(")) dd++;
                    if (t[e].P(")")) dd--;
                    e++;
                }
                var cols = new List<Tok>();
                for (int j = i + 1; j < e; j++)
                {
                    if (t[j].IsAny("INSERTED", "DELETED") && j + 1 < e && t[j + 1].P(".")) { j++; continue; }
                    cols.Add(t[j]);
                }
                t.RemoveRange(i, e - i);
                return cols;
            }
        }
        return null;
    }

    static List<Tok> CreateIndex(List<Tok> t)
    {
        var r = new List<Tok>();
        for (int i = 0; i < t.Count; i++)
        {
            if (t[i].IsAny("CLUSTERED", "NONCLUSTERED")) continue;
            if (t[i].IsAny("INCLUDE", "WITH") && i + 1 < t.Count && t[i + 1].P("(")) { i = Match(t, i + 1); continue; }
            if (t[i].Is("ON") && i + 1 < t.Count && (t[i + 1].Is("PRIMARY") || t[i + 1].T.Equals("[PRIMARY]", StringComparison.OrdinalIgnoreCase))) { i++; continue; }
            r.Add(t[i]);
        }
        return r;
    }

    static bool IsTextType(string type) => TextTypes.Contains(type.ToLowerInvariant());

    // CREATE TABLE: T-SQL types kept (SQLite keeps declared types), IDENTITY -> INTEGER PRIMARY KEY AUTOINCREMENT,
    // text columns COLLATE NOCASE, CLUSTERED / WITH (...) / ON [PRIMARY] dropped, DEFAULT f() wrapped in parens.
    static List<Tok> CreateTable(List<Tok> t)
    {
        int open = t.FindIndex(x => x.P("("));
        if (open < 0) return t;
        int close = Match(t, open);
        var defs = SplitCommas(t, open + 1, close);
        string identity = null;
        foreach (var d in defs)
            if (d.Count > 1 && !d[0].IsAny("CONSTRAINT", "PRIMARY", "UNIQUE", "FOREIGN", "CHECK") && d.Any(x => x.Is("IDENTITY")))
                identity = Unquote(d[0]);
        var r = t.Take(open + 1).ToList();
        bool first = true;
        foreach (var d in defs)
        {
            var o = new List<Tok>();
            bool tableConstraint = d.Count > 0 && d[0].IsAny("CONSTRAINT", "PRIMARY", "UNIQUE", "FOREIGN", "CHECK");
            int i = 0;
            if (!tableConstraint && d.Count > 0)
            {
                o.Add(d[0]);
                i = 1;
                bool isId = identity != null && string.Equals(Unquote(d[0]), identity, StringComparison.OrdinalIgnoreCase);
                string type = i < d.Count && d[i].K is TK.Word or TK.Quoted && !d[i].IsAny("NOT", "NULL", "DEFAULT", "CONSTRAINT", "PRIMARY", "IDENTITY") ? Unquote(d[i]) : "";
                if (type != "")
                {
                    o.Add(new Tok(TK.Word, isId ? "INTEGER PRIMARY KEY AUTOINCREMENT" : type));
                    i++;
                    if (i < d.Count && d[i].P("("))
                    {
                        int m = Match(d, i);
                        // Lengths such as varchar(20) are kept, but SQLite does not enforce them,
                        // so an over-long string is stored whole here where SQL Server raises a
                        // truncation error.
                        if (!isId && !(m == i + 2 && d[i + 1].Is("MAX"))) o.AddRange(d.GetRange(i, m - i + 1));
                        i = m + 1;
                    }
                    if (!isId && IsTextType(type) && !d.Any(x => x.Is("COLLATE"))) o.Add(new Tok(TK.Word, "COLLATE NOCASE"));
                }
                for (; i < d.Count; i++)
                {
                    var x = d[i];
                    // IDENTITY(seed, increment) is dropped and the column relies on SQLite's
                    // AUTOINCREMENT, so IDENTITY(100, 10) still numbers 1, 2, 3 here, unlike SQL
                    // Server.
                    if (x.Is("IDENTITY")) { if (i + 1 < d.Count && d[i + 1].P("(")) i = Match(d, i + 1); continue; }
                    if (x.IsAny("CLUSTERED", "NONCLUSTERED", "ROWGUIDCOL", "SPARSE")) continue;
                    if (x.Is("NOT") && i + 2 < d.Count && d[i + 1].Is("FOR") && d[i + 2].Is("REPLICATION")) { i += 2; continue; }
                    if (x.Is("PRIMARY") && i + 1 < d.Count && d[i + 1].Is("KEY"))
                    {
                        i++;
                        // SQLite allows one primary key per table, so when a column is the
                        // IDENTITY key any other primary key becomes UNIQUE; SQL Server would keep
                        // it as the primary key.
                        if (!isId) { if (identity != null) o.Add(new Tok(TK.Word, "UNIQUE")); else { o.Add(x); o.Add(d[i]); } }
                        continue;
                    }
                    // Any named collation, case-sensitive ones included, becomes NOCASE, and text
                    // columns get NOCASE when none is named; SQL Server applies the collation as
                    // named.
                    if (x.Is("COLLATE")) { o.Add(new Tok(TK.Word, "COLLATE NOCASE")); i++; continue; }
                    if (x.Is("DEFAULT") && i + 1 < d.Count && !d[i + 1].P("("))
                    {
                        o.Add(x);
                        int e = i + 1;
                        if (d[e].P("-") || d[e].P("+")) e++;
                        if (e + 1 < d.Count && d[e + 1].P("(")) e = Match(d, e + 1);
                        o.Add(new Tok(TK.Punct, "("));
                        o.AddRange(d.GetRange(i + 1, e - i));
                        o.Add(new Tok(TK.Punct, ")"));
                        i = e;
                        continue;
                    }
                    o.Add(x);
                }
            }
            else
            {
                int k = 0;
                if (d.Count > 1 && d[0].Is("CONSTRAINT")) k = 2;
                bool pk = k < d.Count && d[k].Is("PRIMARY");
                if (pk && identity != null)
                {
                    int p = d.FindIndex(x => x.P("("));
                    var cols = SplitCommas(d, p + 1, Match(d, p));
                    if (cols.Count == 1 && string.Equals(Unquote(cols[0][0]), identity, StringComparison.OrdinalIgnoreCase)) continue;
                }
                for (i = 0; i < d.Count; i++)
                {
                    var x = d[i];
                    if (x.IsAny("CLUSTERED", "NONCLUSTERED")) continue;
                    if (x.Is("WITH") && i + 1 < d.Count && d[i + 1].P("(")) { i = Match(d, i + 1); continue; }
                    if (x.Is("ON") && i + 1 < d.Count && d[i + 1].T.Trim('[', ']').Equals("PRIMARY", StringComparison.OrdinalIgnoreCase)) { i++; continue; }
                    if (pk && identity != null && x.Is("PRIMARY")) { o.Add(new Tok(TK.Word, "UNIQUE")); i++; continue; }
                    o.Add(x);
                }
            }
            if (!first) r.Add(new Tok(TK.Punct, ","));
            r.AddRange(o);
            first = false;
        }
        r.Add(t[close]);
        return r;
    }

    // Expression-level rewrite of t[a..b).
    static List<Tok> Rw(List<Tok> t, int a, int b, int tranCount)
    {
        var o = new List<Tok>();
        List<Tok> limit = null, offset = null;
        bool betweenAnd = false;
        for (int i = a; i < b; i++)
        {
            var x = t[i];
            Tok next = i + 1 < b ? t[i + 1] : null;
            // A text or parameter bound of BETWEEN or of <, >, <=, >= goes through asdate(): a 'MM/dd/yyyy' or
            // 'yyyy-MM-dd' [time] text becomes the stored date form, so it compares with a date column as SQL Server converts it.
            if ((x.K == TK.Str || (x.K == TK.Param && !x.T.StartsWith("@@"))) && o.Count > 0
                && (o[^1].Is("BETWEEN") || (betweenAnd && o[^1].Is("AND")) || (o[^1].K == TK.Punct && o[^1].T is "<" or ">" or "<=" or ">=")))
            {
                if (o[^1].Is("AND")) betweenAnd = false;
                o.Add(new Tok(TK.Word, "asdate"));
                o.Add(new Tok(TK.Punct, "("));
                o.AddRange(Rw(t, i, i + 1, tranCount));
                o.Add(new Tok(TK.Punct, ")"));
                continue;
            }
            if (x.Is("BETWEEN")) betweenAnd = true;
            bool call = next != null && next.P("(");
            if ((x.Is("dbo") || x.T.Equals("[dbo]", StringComparison.OrdinalIgnoreCase)) && next != null && next.P(".") && (o.Count == 0 || !o[^1].P("."))) { i++; continue; }
            if (x.K == TK.Str && (x.T[0] == 'N' || x.T[0] == 'n')) { o.Add(new Tok(TK.Str, x.T.Substring(1))); continue; }
            if (x.K == TK.Param)
            {
                string p = x.T.ToLowerInvariant();
                // @@IDENTITY here and SCOPE_IDENTITY() below both read last_insert_rowid() and so
                // give the same value, whereas in SQL Server @@IDENTITY can return a row a trigger
                // inserted; @@ROWCOUNT maps to changes(), which counts only INSERT, UPDATE and
                // DELETE rows, while SQL Server also counts rows a SELECT returns.
                if (p == "@@identity") o.Add(new Tok(TK.Word, "last_insert_rowid()"));
                else if (p == "@@rowcount") o.Add(new Tok(TK.Word, "changes()"));
                else if (p == "@@trancount") o.Add(new Tok(TK.Num, tranCount.ToString()));
                else if (p == "@@version") o.Add(new Tok(TK.Str, "'SQL Server stand-in (SQLite " + SqliteVersion + ")'"));
                else o.Add(new Tok(TK.Param, p));
                continue;
            }
            // Table hints such as NOLOCK are dropped and have no effect on locking, unlike in SQL
            // Server.
            if (x.Is("WITH") && call && i + 2 < b && Hints.Contains(t[i + 2].T.ToLowerInvariant())) { i = Match(t, i + 1); continue; }
            // COLLATE in expressions likewise always becomes NOCASE, whatever collation was named.
            if (x.Is("COLLATE") && next != null) { o.Add(x); o.Add(new Tok(TK.Word, "NOCASE")); i++; continue; }
            if (x.Is("SELECT"))
            {
                o.Add(x);
                int j = i + 1;
                if (j < b && t[j].IsAny("DISTINCT", "ALL")) o.Add(t[j++]);
                if (j < b && t[j].Is("TOP"))
                {
                    int e;
                    if (j + 1 < b && t[j + 1].P("(")) { e = Match(t, j + 1); limit = Rw(t, j + 1, e + 1, tranCount); }
                    else { e = j + 1; limit = Rw(t, e, e + 1, tranCount); }
                    // TOP n PERCENT drops the limit, so every row comes back, and WITH TIES is
                    // ignored, so TOP 3 WITH TIES gives exactly three rows; SQL Server returns
                    // that share of rows and adds the ties.
                    if (e + 1 < b && t[e + 1].Is("PERCENT")) { e++; limit = null; }
                    if (e + 2 < b && t[e + 1].Is("WITH") && t[e + 2].Is("TIES")) e += 2;
                    j = e + 1;
                }
                i = j - 1;
                continue;
            }
            if (x.Is("OFFSET"))
            {
                int r1 = i + 1;
                while (r1 < b && !t[r1].IsAny("ROWS", "ROW")) r1++;
                offset = Rw(t, i + 1, r1, tranCount);
                int f = r1 + 1;
                if (f + 1 < b && t[f].Is("FETCH"))
                {
                    int r2 = f + 2;
                    while (r2 < b && !t[r2].IsAny("ROWS", "ROW")) r2++;
                    limit = Rw(t, f + 2, r2, tranCount);
                    f = r2 + 1;
                    if (f < b && t[f].Is("ONLY")) f++;
                }
                i = f - 1;
                continue;
            }
            if (x.K == TK.Word && call)
            {
                string fn = x.T.ToLowerInvariant();
                int m = Match(t, i + 1);
                if (m == i + 3 && Hints.Contains(t[i + 2].T.ToLowerInvariant())) { o.Add(x); i = m; continue; }
                if (fn is "getdate" or "sysdatetime" or "getutcdate" or "sysutcdatetime" or "scope_identity")
                {
                    o.Add(new Tok(TK.Word, fn == "scope_identity" ? "last_insert_rowid()" : fn.Contains("utc") ? UtcNow : LocalNow));
                    i = m;
                    continue;
                }
                if (fn is "cast" or "convert")
                {
                    List<Tok> type, expr;
                    List<Tok> style = null;
                    if (fn == "cast")
                    {
                        int asAt = -1, d = 0;
                        for (int k = i + 2; k < m; k++)
                        {
                            if (t[k].P("(")) d++;
                            if (t[k].P(")")) d--;
                            if (d == 0 && t[k].Is("AS")) asAt = k;
                        }
                        expr = Rw(t, i + 2, asAt, tranCount);
                        type = t.GetRange(asAt + 1, m - asAt - 1);
                    }
                    else
                    {
                        var parts = SplitCommas(t, i + 2, m);
                        type = parts[0];
                        expr = Rw(parts[1], 0, parts[1].Count, tranCount);
                        if (parts.Count > 2) style = parts[2];
                    }
                    o.AddRange(Cast(expr, type, style));
                    i = m;
                    continue;
                }
                string ren = fn switch { "isnull" => "IFNULL", "substring" => "substr", "len" => "len", _ => null };
                o.Add(ren != null ? new Tok(TK.Word, ren) : x);
                o.Add(t[i + 1]);
                o.AddRange(Rw(t, i + 2, m, tranCount));
                o.Add(t[m]);
                i = m;
                continue;
            }
            if (x.Is("CURRENT_TIMESTAMP")) { o.Add(new Tok(TK.Word, LocalNow)); continue; }
            if (x.P("("))
            {
                int m = Match(t, i);
                if (m == i + 2 && t[i + 1].K == TK.Word && Hints.Contains(t[i + 1].T.ToLowerInvariant())) { i = m; continue; }
                o.Add(x);
                o.AddRange(Rw(t, i + 1, m, tranCount));
                o.Add(t[m]);
                i = m;
                continue;
            }
            o.Add(x);
        }
        if (limit != null) { o.Add(new Tok(TK.Word, "LIMIT")); o.AddRange(limit); }
        if (offset != null)
        {
            if (limit == null) o.Add(new Tok(TK.Word, "LIMIT -1"));
            o.Add(new Tok(TK.Word, "OFFSET"));
            o.AddRange(offset);
        }
        return o;
    }

    static List<Tok> Cast(List<Tok> expr, List<Tok> type, List<Tok> style)
    {
        string ty = type.Count > 0 ? Unquote(type[0]).ToLowerInvariant() : "";
        int scale = 0;
        if (type.Count >= 5 && type[1].P("(") && type[3].P(",")) int.TryParse(type[4].T, out scale);
        if (ty is "money" or "smallmoney") scale = 4;
        bool text = TextTypes.Contains(ty);
        string txt = style != null ? "fmtdate({0}, " + style[0].T + ")" : "CAST({0} AS TEXT)";
        // A CAST to varchar or nvarchar without a length is not cut here, whereas SQL Server cuts
        // such a CAST at 30 characters.
        if (type.Count >= 4 && type[1].P("(") && type[2].K == TK.Num) txt = "substr(" + txt + ", 1, " + type[2].T + ")";
        // Decimal and money casts go through ROUND over a double, so results carry floating-point
        // error past about 15 digits, where SQL Server computes in exact decimal.
        string tpl = text ? txt
            : IntTypes.Contains(ty) ? "CAST({0} AS INTEGER)"
            : DecTypes.Contains(ty) ? "ROUND(CAST({0} AS REAL), " + scale + ")"
            : ty is "float" or "real" ? "CAST({0} AS REAL)"
            : ty == "date" ? "todate({0})"
            : ty is "datetime" or "datetime2" or "smalldatetime" ? "todatetime({0})"
            : "({0})";
        var parts = tpl.Split("{0}");
        var r = Tokenize(parts[0]);
        r[0].Text = text;
        r.AddRange(expr);
        r.AddRange(Tokenize(parts[1]));
        return r;
    }

    static readonly string[] Breaks = { "SELECT", "FROM", "WHERE", "AND", "OR", "AS", "THEN", "ELSE", "WHEN", "END", "ON", "SET", "VALUES",
        "IN", "LIKE", "BETWEEN", "IS", "NOT", "ORDER", "GROUP", "BY", "HAVING", "CASE", "LIMIT", "OFFSET", "RETURNING", "JOIN", "UNION" };

    // '+' becomes '||' in every run of '+' at one level where an operand is textual.
    // Returns whether the last run in [a,b) is textual.
    static bool Concat(List<Tok> t, int a, int b, ISet<string> textParams)
    {
        // Concatenation is chosen when any operand of a run looks textual, not by SQL Server's
        // type precedence: '1' + 2 gives '12' here, while SQL Server converts the text and returns
        // 3.
        var pluses = new List<int>();
        bool text = false;
        for (int i = a; i < b; i++)
        {
            var x = t[i];
            if (x.P("("))
            {
                int m = Match(t, i);
                if (m == i + 2 && t[i + 1].K == TK.Word && Hints.Contains(t[i + 1].T.ToLowerInvariant())) { i = m; continue; }
                bool inner = Concat(t, i + 1, m, textParams);
                var prev = i > a ? t[i - 1] : null;
                if (prev != null && prev.K == TK.Word && !prev.IsAny(Breaks))
                    text |= prev.Text || TextFuncs.Contains(prev.T.ToLowerInvariant());
                else text |= inner;
                i = m;
                continue;
            }
            bool brk = x.P(",") || x.P("=") || x.P("<") || x.P(">") || x.P("<=") || x.P(">=") || x.P("<>") || x.P("!=") || x.P(";") || x.IsAny(Breaks);
            if (brk)
            {
                if (text) foreach (int p in pluses) t[p] = new Tok(TK.Punct, "||");
                pluses.Clear();
                text = false;
                continue;
            }
            if (x.P("+")) pluses.Add(i);
            else if (x.K == TK.Str && !x.T.StartsWith("X'")) text = true;
            else if (x.K == TK.Param && textParams != null && textParams.Contains(x.T)) text = true;
            else if (x.Text) text = true;
        }
        if (text) foreach (int p in pluses) t[p] = new Tok(TK.Punct, "||");
        return text;
    }

    public static string SqliteVersion = "";
}
