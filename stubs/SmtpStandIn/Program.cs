// A stand-in for the mail server for tests and local runs, not a mail service: it takes any user and
// password, sends nothing on, and writes each message it receives as a .eml file into a folder.
// Command line: --port N --mail FOLDER --cert FILE.pem
namespace SmtpStandIn;

static class Program
{
    public static int Main(string[] args)
    {
        var options = new Dictionary<string, string>();
        for (int i = 0; i + 1 < args.Length; i += 2) options[args[i]] = args[i + 1];
        if (args.Length % 2 != 0 || !options.ContainsKey("--port") || !options.ContainsKey("--mail") || !options.ContainsKey("--cert") || options.Count != 3)
        {
            Console.Error.WriteLine("A stand-in for the mail server for tests and local runs (not a mail service).");
            Console.Error.WriteLine("usage: SmtpStandIn --port 2525 --mail <folder> --cert <file.pem>");
            return 2;
        }
        using var server = MailStandIn.Start(int.Parse(options["--port"]), options["--mail"], options["--cert"]);
        Console.WriteLine($"Mail server stand-in listening on 127.0.0.1:{server.Port} (STARTTLS, certificate in {Path.GetFullPath(options["--cert"])}); messages go to {Path.GetFullPath(options["--mail"])}. Ctrl+C stops it.");
        var done = new ManualResetEventSlim();
        Console.CancelKeyPress += (_, e) => { e.Cancel = true; done.Set(); };
        AppDomain.CurrentDomain.ProcessExit += (_, _) => done.Set();
        done.Wait();
        return 0;
    }
}
