// Part of a stand-in for Microsoft SQL Server for tests and local runs, not a rebuild of it.
// Command line: --port N --data FOLDER [--script CATALOG=FILE ...]
namespace SqlServerStandIn;

static class Program
{
    public static int Main(string[] args)
    {
        // Defaults to port 14333, unlike SQL Server, whose default instance listens on 1433.
        int port = 14333;
        string data = null;
        var scripts = new List<(string, string)>();
        for (int i = 0; i + 1 < args.Length; i += 2)
        {
            switch (args[i])
            {
                case "--port": port = int.Parse(args[i + 1]); break;
                case "--data": data = args[i + 1]; break;
                case "--script":
                    var kv = args[i + 1].Split('=', 2);
                    scripts.Add((kv[0], kv[1]));
                    break;
                default: return Usage();
            }
        }
        if (data == null || args.Length % 2 != 0) return Usage();
        using var server = StandInServer.Start(port, data, scripts);
        Console.WriteLine($"SQL Server stand-in (SQLite files in {Path.GetFullPath(data)}) listening on 127.0.0.1,{server.Port}. Ctrl+C stops it.");
        var done = new ManualResetEventSlim();
        Console.CancelKeyPress += (_, e) => { e.Cancel = true; done.Set(); };
        AppDomain.CurrentDomain.ProcessExit += (_, _) => done.Set();
        done.Wait();
        return 0;
    }

    static int Usage()
    {
        Console.Error.WriteLine("A stand-in for Microsoft SQL Server for tests and local runs (not a rebuild of it).");
        Console.Error.WriteLine("usage: SqlServerStandIn --port 14333 --data <folder> [--script CATALOG=FILE ...]");
        return 2;
    }
}
