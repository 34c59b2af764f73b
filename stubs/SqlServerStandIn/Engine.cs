// Part of a stand-in for Microsoft SQL Server for tests and local runs, not a rebuild of it.
// One Session per client connection: a SQLite file per database, T-SQL batches run statement by statement
// (IF/ELSE, BEGIN...END, DECLARE/SET, EXEC, RETURN, transactions, procedures kept in __procedures).
using System.Globalization;
using Microsoft.Data.Sqlite;
using SQLitePCL;

namespace SqlServerStandIn;

// One statement's outcome: a result set (Names != null) and/or a row count (Count >= 0).
class Result
{
    public string[] Names, Decl;
    public List<object[]> Rows;
    public long Count = -1;
    public ushort Cmd;
}

class SqlError : Exception
{
    public int Number;
    public SqlError(string message, int number = 50000) : base(message) { Number = number; }
}

class Session : IDisposable
{
    static readonly CultureInfo Inv = CultureInfo.InvariantCulture;
    static readonly string[] Starters = { "SELECT", "INSERT", "UPDATE", "DELETE", "CREATE", "DROP", "ALTER", "IF", "ELSE", "BEGIN", "END", "DECLARE",
        "SET", "EXEC", "EXECUTE", "PRINT", "RETURN", "TRUNCATE", "COMMIT", "ROLLBACK", "WHILE", "USE", "WITH", "MERGE" };

    public readonly SqliteConnection Db;
    public int TranCount;
    public bool NoCount;

    class Ctx
    {
        public Dictionary<string, object> Vars = new(StringComparer.OrdinalIgnoreCase);
        public List<Result> Out;
        public bool Returned;
        public int Status;
    }

    public static string DbPath(string folder, string catalog) => Path.Combine(folder, catalog.ToLowerInvariant() + ".db");

    public Session(string folder, string catalog)
    {
        Db = new SqliteConnection(new SqliteConnectionStringBuilder { DataSource = DbPath(folder, catalog), Pooling = false, DefaultTimeout = 30 }.ToString());
        Db.Open();
        NonQuery("PRAGMA journal_mode=WAL; PRAGMA busy_timeout=30000;");
        if (SqlRewriter.SqliteVersion == "") SqlRewriter.SqliteVersion = Db.ServerVersion;
        // NEWID() here yields upper-case text, not a uniqueidentifier value as in SQL Server; that
        // text matches how ToSqlite stores a Guid, so comparisons between the two still line up.
        Db.CreateFunction("newid", () => Guid.NewGuid().ToString().ToUpperInvariant());
        Db.CreateFunction<object, object>("len", v => IsNull(v) ? null : (long)Str(v).TrimEnd().Length, true);
        // The search always ignores case here, whatever the column's collation, while SQL Server's
        // CHARINDEX follows the collation of its arguments, so a case-sensitive collation would
        // find no match where this stub finds one.
        Db.CreateFunction<object, object, object>("charindex", (a, b) => CharIndex(a, b, 1), true);
        Db.CreateFunction<object, object, object, object>("charindex", (a, b, s) => CharIndex(a, b, IsNull(s) ? 1 : Convert.ToInt32(s)), true);
        Db.CreateFunction<object, object>("todate", v => TryDate(v, out var d) ? FormatDate(d.Date) : null, true);
        Db.CreateFunction<object, object>("todatetime", v => TryDate(v, out var d) ? FormatDate(d) : null, true);
        Db.CreateFunction<object, object>("asdate", v => v is string s && DateText.IsMatch(s) && TryDate(s, out var d) ? FormatDate(d) : v, true);
        // A style number missing from FormatStyle's table falls back to the style 121 layout
        // rather than raising an error as SQL Server does for a style it does not define. A value
        // that is not a date comes back as its text instead of failing the conversion.
        Db.CreateFunction<object, object, object>("fmtdate", (v, style) => FormatStyle(v, IsNull(style) ? 121 : Convert.ToInt32(style)), true);
    }

    public void Dispose() => Db.Dispose();

    // ---- values ----
    public static bool IsNull(object v) => v == null || v is DBNull;

    public static string Str(object v) => v switch
    {
        null or DBNull => null,
        string s => s,
        double d => d.ToString(Inv),
        byte[] b => "0x" + Convert.ToHexString(b),
        IFormattable f => f.ToString(null, Inv),
        _ => v.ToString()
    };

    // MM/dd/yyyy [time] or yyyy-MM-dd[ |T]time]: a text that SQL Server takes as a date.
    static readonly System.Text.RegularExpressions.Regex DateText = new(@"^\s*(\d{1,2}/\d{1,2}/\d{4}|\d{4}-\d{1,2}-\d{1,2})((\s+|T)\d{1,2}:\d{2}(:\d{2}(\.\d+)?)?)?\s*$");

    public static string FormatDate(DateTime d) => d.ToString("yyyy-MM-dd HH:mm:ss.fff", Inv);

    public static bool TryDate(object v, out DateTime d)
    {
        d = default;
        if (v is DateTime dt) { d = dt; return true; }
        if (v is not string s) return false;
        s = s.Trim();
        return DateTime.TryParse(s, Inv, DateTimeStyles.None, out d)
            || DateTime.TryParseExact(s, new[] { "yyyyMMdd", "yyyyMMdd HH:mm:ss", "dd/MM/yyyy" }, Inv, DateTimeStyles.None, out d);
    }

    static object CharIndex(object needle, object hay, int start)
    {
        if (IsNull(needle) || IsNull(hay)) return null;
        string h = Str(hay);
        start = Math.Max(1, start);
        return start > h.Length ? 0L : (long)(h.IndexOf(Str(needle), start - 1, StringComparison.OrdinalIgnoreCase) + 1);
    }

    static object FormatStyle(object v, int style)
    {
        if (!TryDate(v, out var d)) return Str(v);
        string f = style switch
        {
            23 => "yyyy-MM-dd", 101 => "MM/dd/yyyy", 103 => "dd/MM/yyyy", 104 => "dd.MM.yyyy", 105 => "dd-MM-yyyy",
            106 => "dd MMM yyyy", 108 => "HH:mm:ss", 110 => "MM-dd-yyyy", 111 => "yyyy/MM/dd", 112 => "yyyyMMdd",
            120 => "yyyy-MM-dd HH:mm:ss", 126 => "yyyy-MM-ddTHH:mm:ss.fff", _ => "yyyy-MM-dd HH:mm:ss.fff"
        };
        return d.ToString(f, Inv);
    }

    // A client value as SQLite stores it: dates as text 'yyyy-MM-dd HH:mm:ss.fff', GUIDs as upper-case text, bools 0/1.
    public static object ToSqlite(object v) => v switch
    {
        null => DBNull.Value,
        DateTime d => FormatDate(d),
        Guid g => g.ToString().ToUpperInvariant(),
        bool b => b ? 1L : 0L,
        decimal m => (double)m,
        float f => (double)f,
        int or long or short or byte => Convert.ToInt64(v),
        TimeSpan t => t.ToString("c"),
        _ => v
    };

    // ---- transactions ----
    public void Begin() { if (TranCount++ == 0) NonQuery("BEGIN IMMEDIATE"); }

    public bool Commit()
    {
        if (TranCount == 0) throw new SqlError("The COMMIT TRANSACTION request has no corresponding BEGIN TRANSACTION.", 3902);
        if (--TranCount > 0) return false;
        if (raw.sqlite3_get_autocommit(Db.Handle) == 0) NonQuery("COMMIT");
        return true;
    }

    public void Rollback()
    {
        if (TranCount == 0) throw new SqlError("The ROLLBACK TRANSACTION request has no corresponding BEGIN TRANSACTION.", 3903);
        TranCount = 0;
        if (raw.sqlite3_get_autocommit(Db.Handle) == 0) NonQuery("ROLLBACK"); // SQLite may have rolled back already
    }

    // RESETCONNECTION from a pooled client: back to the state after login (the transaction too unless skipTran).
    public void Reset(bool tran)
    {
        if (tran && TranCount > 0) Rollback();
        NoCount = false;
    }

    void NonQuery(string sql)
    {
        using var c = Db.CreateCommand();
        c.CommandText = sql;
        c.ExecuteNonQuery();
    }

    // ---- batches ----
    // Runs a T-SQL batch with the given parameters; appends results to output; returns the RETURN status.
    public int ExecuteBatch(string sql, IDictionary<string, object> args, List<Result> output)
    {
        var t = SqlRewriter.Tokenize(sql);
        if (t.Count > 1 && (t[0].IsAny("CREATE", "ALTER") && t[1].IsAny("PROC", "PROCEDURE") || t[0].Is("CREATE") && t.Count > 3 && t[1].Is("OR") && t[3].IsAny("PROC", "PROCEDURE")))
        {
            DefineProc(sql, t);
            output.Add(new Result());
            return 0;
        }
        var ctx = new Ctx { Out = output };
        if (args != null) foreach (var kv in args) ctx.Vars[Norm(kv.Key)] = ToSqlite(kv.Value);
        int i = 0;
        while (i < t.Count && !ctx.Returned) Run(t, ref i, ctx, true);
        return ctx.Status;
    }

    static string Norm(string name) => (name.StartsWith('@') ? name : "@" + name).ToLowerInvariant();

    static bool IsStarter(Tok x) => x.K == TK.Word && Starters.Contains(x.T.ToUpperInvariant());

    // Parses one statement at t[i] and runs it when exec is true.
    void Run(List<Tok> t, ref int i, Ctx ctx, bool exec)
    {
        if (t[i].P(";")) { i++; return; }
        exec &= !ctx.Returned;
        var x = t[i];
        if (x.Is("IF"))
        {
            int e = i + 1, d = 0;
            while (e < t.Count && !(d == 0 && IsStarter(t[e])))
            {
                if (t[e].P("(")) d++;
                if (t[e].P(")")) d--;
                e++;
            }
            bool cond = exec && Truth(t.GetRange(i + 1, e - i - 1), ctx);
            i = e;
            if (i < t.Count) Run(t, ref i, ctx, exec && cond);
            while (i < t.Count && t[i].P(";")) i++;
            if (i < t.Count && t[i].Is("ELSE")) { i++; Run(t, ref i, ctx, exec && !cond); }
            return;
        }
        if (x.Is("BEGIN") && !(i + 1 < t.Count && t[i + 1].IsAny("TRAN", "TRANSACTION", "DISTRIBUTED")))
        {
            i++;
            while (i < t.Count && !t[i].Is("END")) Run(t, ref i, ctx, exec);
            i++;
            return;
        }
        int end = StmtEnd(t, i);
        var s = t.GetRange(i, end - i);
        i = end < t.Count && t[end].P(";") ? end + 1 : end;
        if (exec) Simple(s, ctx);
    }

    static int StmtEnd(List<Tok> t, int i)
    {
        string kind = t[i].T.ToUpperInvariant();
        int d = 0, cs = 0;
        bool seenSelect = kind == "SELECT", seenValues = false, seenSet = false;
        for (int j = i + 1; j < t.Count; j++)
        {
            var x = t[j];
            if (x.P("(")) { d++; continue; }
            if (x.P(")")) { d--; continue; }
            if (d > 0) continue;
            if (x.P(";")) return j;
            if (x.Is("CASE")) { cs++; continue; }
            if (x.Is("END")) { if (cs > 0) { cs--; continue; } return j; }
            if (x.Is("VALUES")) seenValues = true;
            if (cs > 0 || !IsStarter(x)) continue;
            var prev = t[j - 1];
            switch (x.T.ToUpperInvariant())
            {
                case "SELECT":
                    if (prev.IsAny("UNION", "ALL", "EXCEPT", "INTERSECT")) continue;
                    if (kind is "INSERT" or "WITH" && !seenSelect && !seenValues) { seenSelect = true; continue; }
                    break;
                case "SET":
                    if (kind == "UPDATE" && !seenSet) { seenSet = true; continue; }
                    if (prev.IsAny("ON", "DELETE", "UPDATE")) continue;
                    break;
                case "UPDATE": case "DELETE": case "INSERT":
                    if (prev.IsAny("ON", "FOR") || kind == "WITH") continue;
                    break;
                case "IF":
                    if (prev.IsAny("TABLE", "VIEW", "PROCEDURE", "PROC", "INDEX", "FUNCTION", "TRIGGER")) continue;
                    break;
                case "WITH": continue;
                case "DROP": case "ALTER":
                    if (kind == "ALTER") continue;
                    break;
            }
            return j;
        }
        return t.Count;
    }

    bool Truth(List<Tok> cond, Ctx ctx)
    {
        var q = SqlRewriter.Tokenize("SELECT CASE WHEN");
        q.AddRange(cond);
        q.AddRange(SqlRewriter.Tokenize("THEN 1 ELSE 0 END"));
        return Convert.ToInt64(Scalar(q, ctx) ?? 0L) == 1;
    }

    object Eval(List<Tok> expr, Ctx ctx)
    {
        var q = SqlRewriter.Tokenize("SELECT");
        q.AddRange(expr);
        return Scalar(q, ctx);
    }

    object Scalar(List<Tok> stmt, Ctx ctx)
    {
        using var c = Command(stmt, ctx);
        var v = c.ExecuteScalar();
        return v is DBNull ? null : v;
    }

    SqliteCommand Command(List<Tok> stmt, Ctx ctx, string sql = null)
    {
        var textParams = new HashSet<string>(ctx.Vars.Where(kv => kv.Value is string).Select(kv => kv.Key));
        var c = Db.CreateCommand();
        c.CommandText = sql ?? SqlRewriter.Rewrite(stmt, textParams, TranCount);
        foreach (var kv in ctx.Vars) c.Parameters.AddWithValue(kv.Key, kv.Value ?? DBNull.Value);
        return c;
    }

    void Simple(List<Tok> s, Ctx ctx)
    {
        if (s.Count == 0) return;
        string k = s[0].T.ToUpperInvariant();
        switch (k)
        {
            case "SET":
                if (s.Count > 2 && s[1].K == TK.Param && (s[2].P("=") || s[2].P("+=") || s[2].P("-=")))
                {
                    string name = Norm(s[1].T);
                    var expr = s.GetRange(3, s.Count - 3);
                    if (!s[2].P("="))
                    {
                        expr.Insert(0, new Tok(TK.Punct, "("));
                        expr.Add(new Tok(TK.Punct, ")"));
                        expr.InsertRange(0, new[] { new Tok(TK.Param, name), new Tok(TK.Punct, s[2].T.Substring(0, 1)) });
                    }
                    ctx.Vars[name] = Eval(expr, ctx);
                }
                else if (s.Count > 2 && s[1].Is("NOCOUNT")) NoCount = s[2].Is("ON");
                return;
            case "DECLARE":
                foreach (var part in SqlRewriter.SplitCommas(s, 1, s.Count))
                {
                    if (part.Count == 0 || part[0].K != TK.Param) continue;
                    if (part.Count > 1 && part[1].Is("TABLE")) throw new SqlError("Table variables are not supported by the SQL Server stand-in.");
                    int eq = part.FindIndex(x => x.P("="));
                    ctx.Vars[Norm(part[0].T)] = eq > 0 ? Eval(part.GetRange(eq + 1, part.Count - eq - 1), ctx) : null;
                }
                return;
            // PRINT sends no message, USE does not switch database (the session stays on the file
            // it opened), and SAVE sets no savepoint, so a later ROLLBACK to that name is handled
            // by Rollback and undoes the whole transaction, unlike SQL Server.
            case "PRINT": case "USE": case "SAVE": return;
            case "BACKUP": case "RESTORE":
                // BACKUP DATABASE name TO DISK = file / RESTORE DATABASE name FROM DISK = file [WITH ...]:
                // this session's database is copied whole to or from the file (SQLite's backup).
                {
                    int eq = s.FindIndex(x => x.P("=")), with = s.FindIndex(x => x.Is("WITH"));
                    if (s.Count < 6 || !s[1].Is("DATABASE") || eq < 0) throw new SqlError("Incorrect syntax near '" + k + "'.", 102);
                    string file = Str(Eval(s.GetRange(eq + 1, (with < 0 ? s.Count : with) - eq - 1), ctx));
                    if (k == "RESTORE" && !File.Exists(file)) throw new SqlError("Cannot open backup device '" + file + "'.", 3201);
                    using var other = new SqliteConnection(new SqliteConnectionStringBuilder { DataSource = file, Pooling = false }.ToString());
                    other.Open();
                    if (k == "BACKUP") Db.BackupDatabase(other); else other.BackupDatabase(Db);
                }
                return;
            case "BEGIN": Begin(); return;
            case "COMMIT": Commit(); return;
            case "ROLLBACK": Rollback(); return;
            case "RETURN":
                ctx.Returned = true;
                if (s.Count > 1) ctx.Status = Convert.ToInt32(Eval(s.GetRange(1, s.Count - 1), ctx) ?? 0L);
                return;
            case "EXEC": case "EXECUTE": Exec(s, ctx); return;
            case "CREATE": case "ALTER":
                if (s.Count > 1 && s[1].IsAny("PROC", "PROCEDURE", "OR"))
                    throw new SqlError("'CREATE/ALTER PROCEDURE' must be the first statement in a query batch.", 111);
                if (s.Count > 2 && s[1].Is("TABLE"))
                {
                    Query(s, ctx);
                    int j = s[2].Is("IF") ? 5 : 2;
                    DateColumns(SqlRewriter.ObjectName(s, ref j));
                    return;
                }
                break;
            case "DROP":
                if (s.Count > 2 && s[1].IsAny("PROC", "PROCEDURE"))
                {
                    int j = s[2].Is("IF") ? 4 : 2;
                    string name = SqlRewriter.ObjectName(s, ref j);
                    EnsureProcTable();
                    using var c = Db.CreateCommand();
                    c.CommandText = "DELETE FROM __procedures WHERE name = $n";
                    c.Parameters.AddWithValue("$n", name);
                    if (c.ExecuteNonQuery() == 0 && !s[2].Is("IF"))
                        throw new SqlError($"Cannot drop the procedure '{name}', because it does not exist or you do not have permission.", 3701);
                    ctx.Out.Add(new Result());
                    return;
                }
                break;
            case "SELECT":
                if (s.Count > 2 && s[1].K == TK.Param && s[2].P("=")) { AssignSelect(s, ctx); return; }
                break;
        }
        Query(s, ctx);
    }

    void Query(List<Tok> s, Ctx ctx)
    {
        using var c = Command(s, ctx);
        var r = new Result
        {
            Cmd = s[0].T.ToUpperInvariant() switch { "SELECT" or "WITH" => 0xC1, "INSERT" => 0xC3, "DELETE" or "TRUNCATE" => 0xC4, "UPDATE" => 0xC5, _ => 0 }
        };
        r.Decl = DeclTypes(c.CommandText);
        using (var rd = c.ExecuteReader())
        {
            if (rd.FieldCount > 0)
            {
                r.Names = new string[rd.FieldCount];
                for (int i = 0; i < rd.FieldCount; i++) r.Names[i] = rd.GetName(i);
                r.Rows = new List<object[]>();
                while (rd.Read())
                {
                    var row = new object[rd.FieldCount];
                    rd.GetValues(row);
                    r.Rows.Add(row);
                }
            }
            rd.Close();
            if (r.Cmd == 0xC1) r.Count = r.Rows?.Count ?? -1;
            else if (r.Cmd != 0) r.Count = Math.Max(0, rd.RecordsAffected);
        }
        if (NoCount) r.Count = -1;
        ctx.Out.Add(r);
    }

    // Text written into a table's DATE/DATETIME columns is kept in the stored form, as a date parameter is:
    // triggers on each such column (after INSERT, after UPDATE of it) rewrite what asdate() takes as a date.
    void DateColumns(string table)
    {
        var cols = new List<string>();
        using (var c = Db.CreateCommand())
        {
            c.CommandText = "SELECT name FROM pragma_table_info($t) WHERE upper(type) LIKE 'DATE%' OR upper(type) LIKE 'SMALLDATETIME%'";
            c.Parameters.AddWithValue("$t", table);
            using var rd = c.ExecuteReader();
            while (rd.Read()) cols.Add(rd.GetString(0));
        }
        foreach (var col in cols)
            foreach (var (tag, when) in new[] { ("i", "INSERT"), ("u", $"UPDATE OF \"{col}\"") })
                NonQuery($"CREATE TRIGGER IF NOT EXISTS \"__date_{table}_{col}_{tag}\" AFTER {when} ON \"{table}\" BEGIN " +
                    $"UPDATE \"{table}\" SET \"{col}\" = asdate(NEW.\"{col}\") WHERE rowid = NEW.rowid AND NEW.\"{col}\" IS NOT asdate(NEW.\"{col}\"); END");
    }

    // Declared types of the result columns ("DECIMAL(18,2)", "DATETIME", ...; null for expressions).
    string[] DeclTypes(string sql)
    {
        if (raw.sqlite3_prepare_v2(Db.Handle, sql, out sqlite3_stmt st) != 0) return null;
        try
        {
            var r = new string[raw.sqlite3_column_count(st)];
            for (int i = 0; i < r.Length; i++) r[i] = raw.sqlite3_column_decltype(st, i).utf8_to_string();
            return r;
        }
        finally { st.Dispose(); }
    }

    // SELECT @a = x, @b = y FROM ...: the last row's values go to the variables.
    void AssignSelect(List<Tok> s, Ctx ctx)
    {
        var names = new List<string>();
        var q = new List<Tok>();
        int d = 0;
        bool atItem = true, inList = true;
        for (int i = 0; i < s.Count; i++)
        {
            var x = s[i];
            if (x.P("(")) d++;
            if (x.P(")")) d--;
            if (d == 0 && x.Is("FROM")) inList = false;
            if (inList && d == 0 && atItem && x.K == TK.Param && i + 1 < s.Count && s[i + 1].P("=")) { names.Add(Norm(x.T)); i++; atItem = false; continue; }
            atItem = inList && d == 0 && (x.P(",") || x.Is("SELECT"));
            q.Add(x);
        }
        using var c = Command(q, ctx);
        using var rd = c.ExecuteReader();
        while (rd.Read())
            for (int i = 0; i < names.Count && i < rd.FieldCount; i++)
                ctx.Vars[names[i]] = rd.IsDBNull(i) ? null : rd.GetValue(i);
    }

    // ---- procedures ----
    void EnsureProcTable() => NonQuery("CREATE TABLE IF NOT EXISTS __procedures (name TEXT PRIMARY KEY COLLATE NOCASE, params TEXT, body TEXT)");

    // CREATE [OR ALTER] | ALTER PROC[EDURE] name [(] @p type [= default] [OUTPUT], ... [)] AS body
    void DefineProc(string sql, List<Tok> t)
    {
        bool replace = t[0].Is("ALTER") || t[1].Is("OR");
        int i = t[1].Is("OR") ? 4 : 2;
        string name = SqlRewriter.ObjectName(t, ref i);
        int asAt = i, d = 0;
        while (asAt < t.Count && !(d == 0 && t[asAt].Is("AS")))
        {
            if (t[asAt].P("(")) d++;
            if (t[asAt].P(")")) d--;
            asAt++;
        }
        if (asAt >= t.Count) throw new SqlError("Incorrect syntax near the procedure's parameters: AS expected.", 102);
        int a = i, b = asAt;
        if (a < b && t[a].P("(") && SqlRewriter.Match(t, a) == b - 1) { a++; b--; }
        var ps = new List<string>();
        foreach (var p in SqlRewriter.SplitCommas(t, a, b))
        {
            var q = p.Where(x => !x.IsAny("OUTPUT", "OUT", "READONLY")).ToList();
            if (q.Count == 0 || q[0].K != TK.Param) continue;
            int eq = q.FindIndex(x => x.P("="));
            ps.Add(Norm(q[0].T) + "\t" + (eq < 0 ? "\u0001" : SqlRewriter.Join(q.Skip(eq + 1))) + "\t" + (q.Count > 1 ? q[1].T.ToUpperInvariant() : ""));
        }
        EnsureProcTable();
        using var c = Db.CreateCommand();
        c.CommandText = (replace ? "INSERT OR REPLACE" : "INSERT") + " INTO __procedures VALUES ($n, $p, $b)";
        c.Parameters.AddWithValue("$n", name);
        c.Parameters.AddWithValue("$p", string.Join("\n", ps));
        c.Parameters.AddWithValue("$b", sql.Substring(t[asAt].End));
        try { c.ExecuteNonQuery(); }
        catch (SqliteException) { throw new SqlError($"There is already an object named '{name}' in the database.", 2714); }
    }

    // Runs a stored procedure with named and positional arguments; returns its RETURN status.
    public int CallProc(string name, IDictionary<string, object> named, IList<object> positional, List<Result> output)
    {
        var nt = SqlRewriter.Tokenize(name);
        int j = 0;
        name = SqlRewriter.ObjectName(nt, ref j);
        EnsureProcTable();
        string ps, body;
        using (var c = Db.CreateCommand())
        {
            c.CommandText = "SELECT params, body FROM __procedures WHERE name = $n";
            c.Parameters.AddWithValue("$n", name);
            using var rd = c.ExecuteReader();
            if (!rd.Read()) throw new SqlError($"Could not find stored procedure '{name}'.", 2812);
            ps = rd.GetString(0);
            body = rd.GetString(1);
        }
        var givenNamed = new Dictionary<string, object>(StringComparer.OrdinalIgnoreCase);
        if (named != null) foreach (var kv in named) givenNamed[Norm(kv.Key)] = kv.Value;
        var args = new Dictionary<string, object>();
        var lines = ps.Split('\n', StringSplitOptions.RemoveEmptyEntries);
        for (int k = 0; k < lines.Length; k++)
        {
            var parts = (lines[k] + "\t").Split('\t');
            // Only declared parameters are looked up. A named argument the procedure does not
            // declare, or positional arguments beyond its parameter count, are dropped silently,
            // where SQL Server fails the call with a "not a parameter" or "too many arguments"
            // error.
            if (givenNamed.TryGetValue(parts[0], out var v)) args[parts[0]] = Typed(v, parts[2]);
            else if (positional != null && k < positional.Count) args[parts[0]] = Typed(positional[k], parts[2]);
            else if (parts[1] != "\u0001") args[parts[0]] = Eval(SqlRewriter.Tokenize(parts[1]), new Ctx());
            else throw new SqlError($"Procedure or function '{name}' expects parameter '{parts[0]}', which was not supplied.", 201);
        }
        return ExecuteBatch(body, args, output);
    }

    // A text argument as the parameter's declared number or date type takes it, as SQL Server converts it.
    static object Typed(object v, string type)
    {
        // Text that does not parse as the declared number or date type is passed on unchanged,
        // where SQL Server stops the call with a conversion error. BIT takes only digits here, so
        // 'true' stays text although SQL Server turns it into 1.
        if (v is not string s) return v;
        if (type is "INT" or "BIGINT" or "SMALLINT" or "TINYINT" or "BIT") return long.TryParse(s.Trim(), NumberStyles.Integer, Inv, out var l) ? l : v;
        if (type is "DECIMAL" or "NUMERIC" or "MONEY" or "FLOAT" or "REAL") return double.TryParse(s.Trim(), NumberStyles.Float, Inv, out var d) ? d : v;
        if (type is "DATE" or "DATETIME" or "DATETIME2" or "SMALLDATETIME") return TryDate(s, out var t) ? (type == "DATE" ? t.Date : t) : v;
        return v;
    }

    // EXEC [@rc =] name [@p =] value, ...
    void Exec(List<Tok> s, Ctx ctx)
    {
        int i = 1;
        string rc = null;
        if (s.Count > 3 && s[1].K == TK.Param && s[2].P("=")) { rc = Norm(s[1].T); i = 3; }
        int start = i;
        SqlRewriter.ObjectName(s, ref i);
        string name = SqlRewriter.Join(s.GetRange(start, i - start)).Replace(" ", "");
        var named = new Dictionary<string, object>();
        var positional = new List<object>();
        if (i < s.Count)
            foreach (var a in SqlRewriter.SplitCommas(s, i, s.Count))
            {
                // OUTPUT and OUT are dropped, so the argument is passed in by value only. CallProc
                // runs the body with its own variables, and nothing is copied back, so a caller's
                // @x OUTPUT keeps its old value, unlike SQL Server.
                var v = a.Where(x => !x.IsAny("OUTPUT", "OUT")).ToList();
                if (v.Count > 2 && v[0].K == TK.Param && v[1].P("=")) named[v[0].T] = Eval(v.GetRange(2, v.Count - 2), ctx);
                else if (v.Count > 0) positional.Add(Eval(v, ctx));
            }
        int status = CallProc(name, named, positional, ctx.Out);
        if (rc != null) ctx.Vars[rc] = (long)status;
    }
}
