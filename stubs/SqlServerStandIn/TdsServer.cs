// Part of a stand-in for Microsoft SQL Server for tests and local runs, not a rebuild of it.
// The TDS 7.4 side: PRELOGIN (no encryption), LOGIN7 (any user), SQL batches, RPC (sp_executesql and
// procedures), transaction-manager requests and attention, answered with the tokens SqlClient reads.
using System.Buffers.Binary;
using System.Globalization;
using System.Net;
using System.Net.Sockets;
using System.Numerics;
using System.Text;

namespace SqlServerStandIn;

public class StandInServer : IDisposable
{
    readonly TcpListener listener;
    readonly string data;
    readonly List<TcpClient> clients = new();
    volatile bool stopping;

    public int Port => ((IPEndPoint)listener.LocalEndpoint).Port;

    StandInServer(int port, string dataFolder)
    {
        data = dataFolder;
        // Binds only to the loopback address, so other machines cannot connect, whereas SQL Server
        // listens on the addresses it is configured for.
        listener = new TcpListener(IPAddress.Loopback, port);
    }

    // Runs the scripts (each catalog's file is made anew from them), then listens on 127.0.0.1:port (0 = any free port).
    public static StandInServer Start(int port, string dataFolder, IEnumerable<(string catalog, string file)> scripts)
    {
        Directory.CreateDirectory(dataFolder);
        RunScripts(dataFolder, scripts ?? Array.Empty<(string, string)>());
        var s = new StandInServer(port, dataFolder);
        s.listener.Start();
        new Thread(s.AcceptLoop) { IsBackground = true, Name = "SqlServerStandIn accept" }.Start();
        return s;
    }

    static void RunScripts(string folder, IEnumerable<(string catalog, string file)> scripts)
    {
        var fresh = new HashSet<string>(StringComparer.OrdinalIgnoreCase);
        foreach (var (catalog, file) in scripts)
        {
            string path = Session.DbPath(folder, catalog);
            if (fresh.Add(catalog))
                foreach (var f in new[] { path, path + "-wal", path + "-shm" }) File.Delete(f);
            using var s = new Session(folder, catalog);
            var batches = System.Text.RegularExpressions.Regex.Split(File.ReadAllText(file), @"^\s*GO\s*;?\s*$",
                System.Text.RegularExpressions.RegexOptions.Multiline | System.Text.RegularExpressions.RegexOptions.IgnoreCase);
            foreach (var batch in batches.Where(b => b.Trim().Length > 0))
            {
                try { s.ExecuteBatch(batch, null, new List<Result>()); }
                catch (Exception e) { throw new InvalidOperationException($"{file} ({catalog}): {e.Message}\n{batch.Trim()}", e); }
            }
        }
    }

    void AcceptLoop()
    {
        while (!stopping)
        {
            TcpClient c;
            try { c = listener.AcceptTcpClient(); }
            catch { break; }
            c.NoDelay = true;
            lock (clients) clients.Add(c);
            new Thread(() =>
            {
                try { new TdsConnection(c.GetStream(), data).Run(); }
                catch (Exception e) when (e is IOException or SocketException or ObjectDisposedException) { }
                catch (Exception e) { Console.Error.WriteLine("SqlServerStandIn: " + e); }
                finally { c.Close(); lock (clients) clients.Remove(c); }
            }) { IsBackground = true }.Start();
        }
    }

    public void Stop()
    {
        stopping = true;
        listener.Stop();
        lock (clients) foreach (var c in clients.ToArray()) c.Close();
    }

    public void Dispose() => Stop();
}

class TdsConnection
{
    static readonly byte[] Collation = { 0x09, 0x04, 0xD0, 0x00, 0x34 }; // SQL_Latin1_General_CP1_CI_AS
    /// <summary>
    /// Session ids count up from 52 and are never reused, unlike SQL Server's.
    /// </summary>
    static int nextSpid = 51;
    readonly Stream ns;
    readonly string data;
    readonly int spid = Interlocked.Increment(ref nextSpid);
    int packetSize = 4096;
    byte packetId;
    long tranId;
    Session session;

    public TdsConnection(Stream stream, string dataFolder) { ns = stream; data = dataFolder; }

    public void Run()
    {
        try
        {
            while (true)
            {
                var (type, status, msg) = Read();
                if (msg == null) return;
                var w = new Writer();
                if (session != null && (status & 0x18) != 0 && type is 1 or 3 or 14) session.Reset((status & 0x08) != 0);
                switch (type)
                {
                    case 0x12: PreLogin(w); break;
                    case 0x10:
                        int size = Login(msg, w);
                        Send(w.ToArray());
                        packetSize = size;
                        continue;
                    case 0x01: Batch(msg, w); break;
                    case 0x03: Rpc(msg, w); break;
                    case 0x0E: Tm(msg, w); break;
                    // Attention is acknowledged but cancels nothing, since each request has
                    // already run to its end before the next message is read; SQL Server stops the
                    // running batch.
                    case 0x06: w.Done(0xFD, 0x20, 0, 0); break;
                    default: Error(w, $"The SQL Server stand-in does not handle TDS message type {type}.", 50000); w.Done(0xFD, 0x02, 0, 0); break;
                }
                Send(w.ToArray());
            }
        }
        finally { session?.Dispose(); }
    }

    (byte type, byte status, byte[] msg) Read()
    {
        var ms = new MemoryStream();
        var h = new byte[8];
        byte type = 0, status0 = 0;
        for (bool first = true; ; first = false)
        {
            if (!ReadExactly(h)) return (0, 0, null);
            if (first) { type = h[0]; status0 = h[1]; }
            var body = new byte[BinaryPrimitives.ReadUInt16BigEndian(h.AsSpan(2)) - 8];
            if (!ReadExactly(body)) return (0, 0, null);
            ms.Write(body);
            if ((h[1] & 1) != 0) return (type, status0, ms.ToArray());
        }
    }

    bool ReadExactly(byte[] b)
    {
        int n = 0;
        while (n < b.Length)
        {
            int r = ns.Read(b, n, b.Length - n);
            if (r <= 0) return false;
            n += r;
        }
        return true;
    }

    void Send(byte[] payload)
    {
        int max = packetSize - 8, off = 0;
        do
        {
            int n = Math.Min(max, payload.Length - off);
            var p = new byte[n + 8];
            p[0] = 4;
            p[1] = (byte)(off + n >= payload.Length ? 1 : 0);
            BinaryPrimitives.WriteUInt16BigEndian(p.AsSpan(2), (ushort)(n + 8));
            BinaryPrimitives.WriteUInt16BigEndian(p.AsSpan(4), (ushort)spid);
            p[6] = ++packetId;
            Array.Copy(payload, off, p, 8, n);
            ns.Write(p);
            off += n;
        } while (off < payload.Length);
        ns.Flush();
    }

    // PRELOGIN answer: VERSION, ENCRYPTION = not supported, INSTOPT, THREADID, MARS off.
    void PreLogin(Writer w)
    {
        // With no TLS offered, a client that requires encryption cannot connect, where SQL Server
        // would negotiate TLS.
        byte[][] opts = { new byte[] { 16, 0, 0x07, 0xD0, 0, 0 }, new byte[] { 2 }, new byte[] { 0 }, Array.Empty<byte>(), new byte[] { 0 } };
        int off = opts.Length * 5 + 1;
        for (int i = 0; i < opts.Length; i++)
        {
            w.Byte((byte)i);
            w.UShortBE((ushort)off);
            w.UShortBE((ushort)opts[i].Length);
            off += opts[i].Length;
        }
        w.Byte(0xFF);
        foreach (var o in opts) w.Bytes(o);
    }

    int Login(byte[] m, Writer w)
    {
        string Field(int at) => Encoding.Unicode.GetString(m, BitConverter.ToUInt16(m, at), BitConverter.ToUInt16(m, at + 2) * 2);
        int requested = BitConverter.ToInt32(m, 8);
        // Any user name and password are accepted without a check, where SQL Server authenticates
        // the login; an empty database name opens master rather than the login's default database.
        string db = Field(68);
        if (db == "") db = "master";
        session = new Session(data, db);
        int size = requested == 0 ? 4096 : Math.Clamp(requested, 512, 32767);
        w.EnvChange(1, Writer.BVarchar(db), Writer.BVarchar("master"));
        w.EnvChange(7, new byte[] { 5 }.Concat(Collation).ToArray(), new byte[] { 0 });
        w.EnvChange(4, Writer.BVarchar(size.ToString()), Writer.BVarchar("4096"));
        var ack = new Writer();
        ack.Byte(1);
        ack.Bytes(new byte[] { 0x74, 0, 0, 4 });
        ack.Bytes(Writer.BVarchar("Microsoft SQL Server"));
        ack.Bytes(new byte[] { 16, 0, 0x07, 0xD0 });
        w.Token(0xAD, ack.ToArray());
        w.Done(0xFD, 0, 0, 0);
        return size;
    }

    static int SkipHeaders(byte[] m) => BitConverter.ToInt32(m, 0);

    void Batch(byte[] m, Writer w)
    {
        int h = SkipHeaders(m);
        string sql = Encoding.Unicode.GetString(m, h, m.Length - h);
        Execute(w, false, outp => session.ExecuteBatch(sql, null, outp));
    }

    void Rpc(byte[] m, Writer w)
    {
        var r = new Reader(m, SkipHeaders(m));
        int nameLen = r.UShort();
        string name = null;
        int procId = 0;
        if (nameLen == 0xFFFF) procId = r.UShort();
        else name = r.Unicode(nameLen);
        r.UShort(); // option flags
        var ps = new List<(string name, object value)>();
        while (r.Pos < m.Length && m[r.Pos] != 0xFF && m[r.Pos] != 0x80)
        {
            string pn = r.Unicode(r.Byte());
            // Parameter status flags are read and dropped, and no output values are written back,
            // so output parameters stay unset where SQL Server returns them after the call.
            r.Byte(); // status flags
            ps.Add((pn, r.Value()));
        }
        bool executeSql = procId == 10 || (name != null && name.Replace("[", "").Replace("]", "").Split('.').Last().Equals("sp_executesql", StringComparison.OrdinalIgnoreCase));
        // Of the numbered system procedures only sp_executesql is handled; any other id, such as
        // those SQL Server uses for prepared statements, returns error 50000.
        if (procId != 0 && procId != 10) { Error(w, $"The SQL Server stand-in does not handle system procedure id {procId}.", 50000); w.Done(0xFE, 0x02, 0, 0); return; }
        Execute(w, true, outp =>
        {
            if (executeSql)
            {
                var args = new Dictionary<string, object>();
                foreach (var p in ps.Skip(2)) args[p.name] = p.value;
                return session.ExecuteBatch(Session.Str(ps[0].value), args, outp);
            }
            var named = ps.Where(p => p.name != "").ToDictionary(p => p.name, p => p.value, StringComparer.OrdinalIgnoreCase);
            return session.CallProc(name, named, ps.Where(p => p.name == "").Select(p => p.value).ToList(), outp);
        });
    }

    void Tm(byte[] m, Writer w)
    {
        int h = SkipHeaders(m);
        int req = BitConverter.ToUInt16(m, h);
        var desc = BitConverter.GetBytes(tranId);
        try
        {
            switch (req)
            {
                case 5:
                    session.Begin();
                    desc = BitConverter.GetBytes(++tranId);
                    w.EnvChange(8, new byte[] { 8 }.Concat(desc).ToArray(), new byte[] { 0 });
                    break;
                case 7:
                    if (session.Commit()) w.EnvChange(9, new byte[] { 0 }, new byte[] { 8 }.Concat(desc).ToArray());
                    break;
                case 8:
                    session.Rollback();
                    w.EnvChange(10, new byte[] { 0 }, new byte[] { 8 }.Concat(desc).ToArray());
                    break;
                case 9: break; // save point: accepted, not kept
                default: throw new SqlError($"The SQL Server stand-in does not handle transaction request {req}.");
            }
            w.Done(0xFD, 0, 0, 0);
        }
        catch (Exception e)
        {
            Error(w, Message(e), (e as SqlError)?.Number ?? 50000);
            w.Done(0xFD, 0x02, 0, 0);
        }
    }

    /// <summary>
    /// SQLite error text is passed on as it is, so messages do not read like SQL Server's, apart
    /// from missing parameters, which get SQL Server's wording.
    /// </summary>
    static string Message(Exception e) => e switch
    {
        Microsoft.Data.Sqlite.SqliteException s => s.Message,
        InvalidOperationException i when i.Message.StartsWith("Must add values for the following parameters") =>
            "Must declare the scalar variable \"" + i.Message.Substring(i.Message.IndexOf(':') + 1).Trim().Split(',')[0] + "\".",
        _ => e.Message
    };

    /// <summary>
    /// Only a few SQLite constraint failures map to SQL Server error numbers; every other error
    /// reports 50000, the number SQL Server keeps for user-raised messages.
    /// </summary>
    static int Number(Exception e) => e switch
    {
        SqlError s => s.Number,
        Microsoft.Data.Sqlite.SqliteException s when s.SqliteExtendedErrorCode is 1555 or 2067 => 2627,
        Microsoft.Data.Sqlite.SqliteException s when s.SqliteExtendedErrorCode == 1299 => 515,
        Microsoft.Data.Sqlite.SqliteException s when s.SqliteExtendedErrorCode == 787 => 547,
        _ => 50000
    };

    // Runs statements and writes their results; inProc: RPC (DONEINPROC, RETURNSTATUS, DONEPROC).
    void Execute(Writer w, bool inProc, Func<List<Result>, int> run)
    {
        var outp = new List<Result>();
        int status = 0;
        Exception err = null;
        try { status = run(outp); }
        catch (Exception e) { err = e; }
        for (int i = 0; i < outp.Count; i++)
        {
            var r = outp[i];
            if (r.Names != null) WriteRows(w, r);
            bool last = i == outp.Count - 1 && err == null && !inProc;
            w.Done(inProc ? (byte)0xFF : (byte)0xFD, (ushort)((last ? 0 : 1) | (r.Count >= 0 ? 0x10 : 0)), r.Cmd, Math.Max(0, r.Count));
        }
        if (err != null)
        {
            Error(w, Message(err), Number(err));
            w.Done(inProc ? (byte)0xFE : (byte)0xFD, 0x02, 0, 0);
            return;
        }
        if (inProc)
        {
            w.Byte(0x79);
            w.Int(status);
            w.Done(0xFE, 0, 0, 0);
        }
        else if (outp.Count == 0) w.Done(0xFD, 0, 0, 0);
    }

    void Error(Writer w, string msg, int number)
    {
        var e = new Writer();
        e.Int(number);
        // Severity is always 16 and state 1, the line always 1 and the server name fixed, whereas
        // SQL Server reports each error's own severity, state, line and server.
        e.Byte(1);
        e.Byte(16);
        e.UShort((ushort)msg.Length);
        e.Bytes(Encoding.Unicode.GetBytes(msg));
        e.Bytes(Writer.BVarchar("SqlServerStandIn"));
        e.Bytes(Writer.BVarchar(""));
        e.Int(1);
        w.Token(0xAA, e.ToArray());
    }

    // ---- result sets: column type from the declared type, else from the values ----
    enum CT { Int1, Int2, Int4, Int8, Bit, Float, Dec, Date, Guid, Text, Bin }

    static (CT, byte) FromDecl(string decl)
    {
        if (string.IsNullOrEmpty(decl)) return (CT.Text, 255);
        string u = decl.ToUpperInvariant(), b = u.Split('(')[0].Trim();
        byte scale = 4;
        var args = u.Contains('(') ? u.Split('(', ')')[1].Split(',') : Array.Empty<string>();
        if (args.Length > 1 && byte.TryParse(args[1].Trim(), out var sc)) scale = sc;
        else if (args.Length == 1) scale = 0;
        return b switch
        {
            "BIGINT" => (CT.Int8, 0), "SMALLINT" => (CT.Int2, 0), "TINYINT" => (CT.Int1, 0),
            "BIT" or "BOOLEAN" => (CT.Bit, 0),
            "DECIMAL" or "NUMERIC" => (CT.Dec, scale), "MONEY" or "SMALLMONEY" => (CT.Dec, 4),
            "FLOAT" or "REAL" or "DOUBLE" => (CT.Float, 0),
            "DATE" or "DATETIME" or "DATETIME2" or "SMALLDATETIME" => (CT.Date, 0),
            "UNIQUEIDENTIFIER" => (CT.Guid, 0),
            _ when b.Contains("INT") => (CT.Int4, 0),
            _ when b.Contains("CHAR") || b.Contains("TEXT") || b.Contains("CLOB") || b == "XML" => (CT.Text, 0),
            _ when b.Contains("BINARY") || b == "IMAGE" || b == "BLOB" => (CT.Bin, 0),
            _ => (CT.Text, 255)
        };
    }

    static CT FromValues(List<object[]> rows, int c)
    {
        CT? t = null;
        foreach (var row in rows)
        {
            if (row[c] is DBNull || row[c] == null) continue;
            CT v = row[c] switch { long => CT.Int8, double => CT.Float, byte[] => CT.Bin, _ => CT.Text };
            t = t == null || t == v ? v : (t is CT.Int8 or CT.Float) && (v is CT.Int8 or CT.Float) ? CT.Float : CT.Text;
        }
        return t ?? CT.Text;
    }

    static readonly CultureInfo Inv = CultureInfo.InvariantCulture;

    static object Coerce(object v, CT t) => v switch
    {
        null or DBNull => null,
        _ => t switch
        {
            CT.Int1 or CT.Int2 or CT.Int4 or CT.Int8 => v is long l ? l : v is double d ? (long)Math.Round(d) : long.TryParse(Session.Str(v), NumberStyles.Integer, Inv, out var p) ? p : (object)null,
            CT.Bit => v is long l ? l != 0 : v is double d ? d != 0 : Session.Str(v).ToLowerInvariant() switch { "1" or "true" => true, "0" or "false" => false, _ => null },
            CT.Float => v is long l ? (double)l : v is double d ? d : double.TryParse(Session.Str(v), NumberStyles.Float, Inv, out var p) ? p : null,
            CT.Dec => v is long l ? (decimal)l : v is double d && Math.Abs(d) < 7.9e27 ? (decimal)d : decimal.TryParse(Session.Str(v), NumberStyles.Float, Inv, out var p) ? p : null,
            CT.Date => Session.TryDate(v, out var dt) ? dt : null,
            CT.Guid => v is byte[] { Length: 16 } g ? new Guid(g) : Guid.TryParse(Session.Str(v), out var p) ? p : null,
            CT.Bin => v as byte[],
            _ => Session.Str(v)
        }
    };

    void WriteRows(Writer w, Result r)
    {
        int n = r.Names.Length;
        var types = new CT[n];
        var scales = new byte[n];
        var cols = new object[n][];
        for (int c = 0; c < n; c++)
        {
            var (t, s) = FromDecl(r.Decl != null && c < r.Decl.Length ? r.Decl[c] : null);
            // Columns with no known declared type, such as expressions, take their type from the
            // values: mixed whole and real numbers give float, any other mix or all nulls give
            // text, where SQL Server derives the type from the expression.
            if (s == 255) { t = FromValues(r.Rows, c); s = 0; }
            var vals = new object[r.Rows.Count];
            bool ok = true;
            for (int i = 0; i < vals.Length && ok; i++)
            {
                vals[i] = Coerce(r.Rows[i][c], t);
                ok = vals[i] != null || r.Rows[i][c] is DBNull || r.Rows[i][c] == null;
            }
            if (!ok) { t = CT.Text; for (int i = 0; i < vals.Length; i++) vals[i] = Session.Str(r.Rows[i][c] is DBNull ? null : r.Rows[i][c]); }
            // A declared INT column can hold values beyond int range because SQLite does not
            // enforce it, and such a column is then sent as bigint; SQL Server would have rejected
            // the insert.
            if (t == CT.Int4 && vals.Any(v => v is long l && (l > int.MaxValue || l < int.MinValue))) t = CT.Int8;
            (types[c], scales[c], cols[c]) = (t, s, vals);
        }
        w.Byte(0x81);
        w.UShort((ushort)n);
        for (int c = 0; c < n; c++)
        {
            w.Int(0);
            w.UShort(0x0001 | 0x0008);
            // Only the type group is sent, so declared lengths and the difference between datetime
            // and datetime2 are lost and decimals always carry precision 38, where SQL Server
            // reports each column as declared.
            switch (types[c])
            {
                case CT.Int1: w.Bytes(new byte[] { 0x26, 1 }); break;
                case CT.Int2: w.Bytes(new byte[] { 0x26, 2 }); break;
                case CT.Int4: w.Bytes(new byte[] { 0x26, 4 }); break;
                case CT.Int8: w.Bytes(new byte[] { 0x26, 8 }); break;
                case CT.Bit: w.Bytes(new byte[] { 0x68, 1 }); break;
                case CT.Float: w.Bytes(new byte[] { 0x6D, 8 }); break;
                case CT.Dec: w.Bytes(new byte[] { 0x6A, 17, 38, scales[c] }); break;
                case CT.Date: w.Bytes(new byte[] { 0x2A, 7 }); break;
                case CT.Guid: w.Bytes(new byte[] { 0x24, 16 }); break;
                case CT.Text: w.Byte(0xE7); w.UShort(0xFFFF); w.Bytes(Collation); break;
                case CT.Bin: w.Byte(0xA5); w.UShort(0xFFFF); break;
            }
            w.Bytes(Writer.BVarchar(r.Names[c] ?? ""));
        }
        for (int i = 0; i < r.Rows.Count; i++)
        {
            w.Byte(0xD1);
            for (int c = 0; c < n; c++) WriteValue(w, types[c], scales[c], cols[c][i]);
        }
    }

    static void WriteValue(Writer w, CT t, byte scale, object v)
    {
        if (v == null)
        {
            if (t is CT.Text or CT.Bin) w.Long(-1);
            else w.Byte(0);
            return;
        }
        switch (t)
        {
            case CT.Int1: w.Byte(1); w.Byte((byte)(long)v); break;
            case CT.Int2: w.Byte(2); w.UShort((ushort)(short)(long)v); break;
            case CT.Int4: w.Byte(4); w.Int((int)(long)v); break;
            case CT.Int8: w.Byte(8); w.Long((long)v); break;
            case CT.Bit: w.Byte(1); w.Byte((bool)v ? (byte)1 : (byte)0); break;
            case CT.Float: w.Byte(8); w.Bytes(BitConverter.GetBytes((double)v)); break;
            case CT.Dec:
                {
                    decimal d = Math.Round((decimal)v, Math.Min((int)scale, 28), MidpointRounding.AwayFromZero);
                    var bits = decimal.GetBits(d);
                    var mag = ((BigInteger)(uint)bits[2] << 64) | ((BigInteger)(uint)bits[1] << 32) | (uint)bits[0];
                    mag *= BigInteger.Pow(10, scale - ((bits[3] >> 16) & 0xFF));
                    var b = new byte[16];
                    mag.ToByteArray(true).CopyTo(b, 0);
                    w.Byte(17);
                    w.Byte(d < 0 ? (byte)0 : (byte)1);
                    w.Bytes(b);
                    break;
                }
            case CT.Date:
                {
                    var dt = (DateTime)v;
                    w.Byte(8);
                    w.Bytes(BitConverter.GetBytes(dt.TimeOfDay.Ticks).AsSpan(0, 5).ToArray());
                    w.Bytes(BitConverter.GetBytes((dt.Date - DateTime.MinValue).Days).AsSpan(0, 3).ToArray());
                    break;
                }
            case CT.Guid: w.Byte(16); w.Bytes(((Guid)v).ToByteArray()); break;
            default:
                {
                    var b = v as byte[] ?? Encoding.Unicode.GetBytes((string)v);
                    w.Long(b.Length);
                    if (b.Length > 0) { w.Int(b.Length); w.Bytes(b); }
                    w.Int(0);
                    break;
                }
        }
    }
}

class Writer
{
    readonly MemoryStream ms = new();
    public void Byte(byte b) => ms.WriteByte(b);
    public void Bytes(byte[] b) => ms.Write(b);
    public void UShort(ushort v) => ms.Write(BitConverter.GetBytes(v));
    public void UShortBE(ushort v) { Byte((byte)(v >> 8)); Byte((byte)v); }
    public void Int(int v) => ms.Write(BitConverter.GetBytes(v));
    public void Long(long v) => ms.Write(BitConverter.GetBytes(v));
    public byte[] ToArray() => ms.ToArray();

    public static byte[] BVarchar(string s) => new[] { (byte)s.Length }.Concat(Encoding.Unicode.GetBytes(s)).ToArray();

    public void Token(byte token, byte[] body)
    {
        Byte(token);
        UShort((ushort)body.Length);
        Bytes(body);
    }

    public void EnvChange(byte type, byte[] newValue, byte[] oldValue) => Token(0xE3, new[] { type }.Concat(newValue).Concat(oldValue).ToArray());

    public void Done(byte token, ushort status, ushort cmd, long count)
    {
        Byte(token);
        UShort(status);
        UShort(cmd);
        Long(count);
    }
}

// Reads RPC parameter values (TYPE_INFO followed by the value).
class Reader
{
    readonly byte[] m;
    public int Pos;
    public Reader(byte[] msg, int pos) { m = msg; Pos = pos; }

    public byte Byte() => m[Pos++];
    public ushort UShort() { var v = BitConverter.ToUInt16(m, Pos); Pos += 2; return v; }
    public int Int() { var v = BitConverter.ToInt32(m, Pos); Pos += 4; return v; }
    public long Long() { var v = BitConverter.ToInt64(m, Pos); Pos += 8; return v; }
    public byte[] Take(int n) { var b = m.AsSpan(Pos, n).ToArray(); Pos += n; return b; }
    public string Unicode(int chars) => Encoding.Unicode.GetString(Take(chars * 2));

    static long UInt(byte[] b) { long v = 0; for (int i = b.Length - 1; i >= 0; i--) v = (v << 8) | b[i]; return v; }
    static readonly DateTime Epoch1900 = new(1900, 1, 1);

    public object Value()
    {
        byte type = Byte();
        switch (type)
        {
            case 0x1F: return null;
            case 0x30: return (long)Byte();
            case 0x32: return Byte() != 0;
            case 0x34: return (long)BitConverter.ToInt16(Take(2));
            case 0x38: return (long)Int();
            case 0x7F: return Long();
            case 0x3B: return (double)BitConverter.ToSingle(Take(4));
            case 0x3E: return BitConverter.ToDouble(Take(8));
            case 0x3C: return Money(8);
            case 0x7A: return Money(4);
            case 0x3D: return DateTime8();
            case 0x3A: return Epoch1900.AddDays(UShort()).AddMinutes(UShort());
            case 0x26: case 0x68: case 0x6D: case 0x6E: case 0x6F: case 0x24:
                {
                    Byte();
                    int len = Byte();
                    if (len == 0) return null;
                    return type switch
                    {
                        0x26 => len switch { 1 => (long)Byte(), 2 => (long)BitConverter.ToInt16(Take(2)), 4 => (long)Int(), _ => Long() },
                        0x68 => Byte() != 0,
                        0x6D => len == 4 ? BitConverter.ToSingle(Take(4)) : BitConverter.ToDouble(Take(8)),
                        0x6E => Money(len),
                        0x6F => len == 4 ? Epoch1900.AddDays(UShort()).AddMinutes(UShort()) : DateTime8(),
                        _ => new Guid(Take(16))
                    };
                }
            case 0x6A: case 0x6C: case 0x37: case 0x3F:
                {
                    Byte();
                    Byte();
                    byte scale = Byte();
                    int len = Byte();
                    if (len == 0) return null;
                    bool positive = Byte() == 1;
                    var mag = new BigInteger(Take(len - 1), true);
                    var d = (decimal)mag / (decimal)BigInteger.Pow(10, scale);
                    return positive ? d : -d;
                }
            case 0x28:
                {
                    int len = Byte();
                    return len == 0 ? null : DateTime.MinValue.AddDays(UInt(Take(3)));
                }
            case 0x29: case 0x2A: case 0x2B:
                {
                    byte scale = Byte();
                    int len = Byte();
                    if (len == 0) return null;
                    int tl = scale <= 2 ? 3 : scale <= 4 ? 4 : 5;
                    long ticks = UInt(Take(tl)) * (long)Math.Pow(10, 7 - scale);
                    if (type == 0x29) return TimeSpan.FromTicks(ticks);
                    var dt = DateTime.MinValue.AddDays(UInt(Take(3))).AddTicks(ticks);
                    return type == 0x2A ? dt : dt.AddMinutes(BitConverter.ToInt16(Take(2)));
                }
            case 0xA7: case 0xAF: case 0xE7: case 0xEF: case 0xA5: case 0xAD:
                {
                    int max = UShort();
                    bool text = type is 0xA7 or 0xAF or 0xE7 or 0xEF;
                    if (text) Take(5);
                    byte[] b;
                    if (max == 0xFFFF) b = Plp();
                    else { int len = UShort(); b = len == 0xFFFF ? null : Take(len); }
                    if (b == null) return null;
                    if (!text) return b;
                    return type is 0xE7 or 0xEF ? Encoding.Unicode.GetString(b) : Encoding.Latin1.GetString(b);
                }
            case 0x23: case 0x63: case 0x22:
                {
                    Int();
                    if (type != 0x22) Take(5);
                    int len = Int();
                    if (len == -1) return null;
                    var b = Take(len);
                    return type == 0x22 ? b : type == 0x63 ? Encoding.Unicode.GetString(b) : Encoding.Latin1.GetString(b);
                }
            default: throw new SqlError($"The SQL Server stand-in does not handle parameters of TDS type 0x{type:X2}.");
        }
    }

    decimal Money(int len)
    {
        long v = len == 4 ? Int() : ((long)Int() << 32) | (uint)Int();
        return v / 10000m;
    }

    DateTime DateTime8()
    {
        int days = Int();
        uint ticks = (uint)Int();
        return Epoch1900.AddDays(days).AddMilliseconds(Math.Round(ticks * 10 / 3.0));
    }

    byte[] Plp()
    {
        ulong total = (ulong)Long();
        if (total == ulong.MaxValue) return null;
        var ms = new MemoryStream();
        for (int n = Int(); n != 0; n = Int()) ms.Write(Take(n));
        return ms.ToArray();
    }
}
