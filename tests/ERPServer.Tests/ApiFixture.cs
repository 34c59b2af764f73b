using System.Data.SqlClient;
using System.Net;
using System.Net.Http.Json;
using System.Runtime.InteropServices;
using System.Text;
using Dapper;
using Microsoft.AspNetCore.Hosting;
using Microsoft.AspNetCore.Mvc.Testing;
using Newtonsoft.Json;
using Newtonsoft.Json.Linq;
using SmtpStandIn;
using SqlServerStandIn;
using Xunit;

namespace ERPServer.Tests
{
    /// <summary>
    /// One SQL Server stand-in with the databases made from 002_ERPServerControllers/Database,
    /// and the real program hosted on it, for every test of the run.
    /// </summary>
    public class ApiFixture : IDisposable
    {
        public const string UserName = "admin";
        public const string Password = "admin";

        private readonly StandInServer _database;
        private readonly MailStandIn _mail;
        private readonly WebApplicationFactory<Program> _factory;

        /// <summary>The company database's connection string, to read what a route saved.</summary>
        public string CompanyConnectionString { get; }

        /// <summary>The folder where the mail server stand-in writes each message it receives.</summary>
        public string MailFolder { get; }

        /// <summary>The program's content root.</summary>
        public string ContentRoot { get; }

        [DllImport("libc")]
        private static extern int setenv(string name, string value, int overwrite);

        public ApiFixture()
        {
            string root = AppContext.BaseDirectory;
            while (!Directory.Exists(Path.Combine(root, "002_ERPServerControllers")))
                root = Path.GetDirectoryName(root);
            string program = Path.Combine(root, "002_ERPServerControllers");
            string scripts = Path.Combine(program, "Database");
            var files = Directory.GetFiles(scripts, "master*.sql").OrderBy(f => f, StringComparer.Ordinal).Select(f => ("ERPMaster", f))
                .Concat(Directory.GetFiles(scripts, "company*.sql").OrderBy(f => f, StringComparer.Ordinal).Select(f => ("ERPCompany", f)));
            string work = Path.Combine(Path.GetTempPath(), "erpserver-tests-" + Guid.NewGuid().ToString("N"));
            _database = StandInServer.Start(0, Path.Combine(work, "data"), files);

            // The program's content root, with DbConnection.txt and the company row pointing at
            // this run's stand-in.
            string server = "127.0.0.1," + _database.Port;
            string contentRoot = ContentRoot = Path.Combine(work, "content");
            Directory.CreateDirectory(contentRoot);
            File.Copy(Path.Combine(program, "appsettings.json"), Path.Combine(contentRoot, "appsettings.json"));
            foreach (string file in Directory.GetFiles(Path.Combine(program, "wwwroot"), "*", SearchOption.AllDirectories))
            {
                string copy = Path.Combine(contentRoot, Path.GetRelativePath(program, file));
                Directory.CreateDirectory(Path.GetDirectoryName(copy));
                File.Copy(file, copy);
            }
            var dbConnection = JObject.Parse(File.ReadAllText(Path.Combine(program, "DbConnection.txt")));
            dbConnection["SERVER"] = server;
            File.WriteAllText(Path.Combine(contentRoot, "DbConnection.txt"), dbConnection.ToString());
            CompanyConnectionString = $"Data Source={server};Initial Catalog=ERPCompany;User ID=sa;Password=;Encrypt=False";
            using (var master = new SqlConnection($"Data Source={server};Initial Catalog=ERPMaster;User ID=sa;Password=;Encrypt=False"))
                master.Execute("UPDATE COMPANY_DATABASE_INFO SET SERVERNAME = @server", new { server });

            // The mail server stand-in; the program trusts its certificate through SSL_CERT_FILE, as
            // start.sh does (set natively, where the certificate store reads it).
            MailFolder = Path.Combine(work, "mail");
            string certificate = Path.Combine(work, "smtp.pem");
            _mail = MailStandIn.Start(0, MailFolder, certificate);
            setenv("SSL_CERT_FILE", certificate, 1);
            _factory = new WebApplicationFactory<Program>().WithWebHostBuilder(host => host.UseContentRoot(contentRoot)
                .UseSetting("Smtp:Host", "127.0.0.1").UseSetting("Smtp:Port", _mail.Port.ToString())
                .UseSetting("OfflineSyncHosts:0", "127.0.0.1"));
        }

        public HttpClient Anonymous() => _factory.CreateClient();

        /// <summary>
        /// Signs in with POST api/jwt and gives a client that sends the token.
        /// </summary>
        public async Task<HttpClient> SignIn(string username = UserName, string password = Password)
        {
            var client = _factory.CreateClient();
            var answer = await Read(await client.PostAsJsonAsync("api/jwt", new { username, password }));
            client.DefaultRequestHeaders.TryAddWithoutValidation("Authorization", (string)answer["token"]);
            return client;
        }

        /// <summary>
        /// The answer's JSON; the controllers often send JSON text as a string, which is read
        /// through.
        /// </summary>
        public static async Task<JToken> Read(HttpResponseMessage response)
        {
            string text = await response.Content.ReadAsStringAsync();
            var token = JToken.Parse(text);
            while (token.Type == JTokenType.String && ((string)token).TrimStart() is var inner && (inner.StartsWith("{") || inner.StartsWith("[")))
                token = JToken.Parse(inner);
            return token;
        }

        /// <summary>
        /// Sends the body (JSON text as given, else serialized) and gives the status and the answer:
        /// its JSON (see Read), or its text where it is not JSON.
        /// </summary>
        public static async Task<(HttpStatusCode status, JToken body)> Send(HttpClient client, HttpMethod method, string route, object body = null)
        {
            var request = new HttpRequestMessage(method, route);
            if (body != null)
                request.Content = new StringContent(body as string ?? JsonConvert.SerializeObject(body), Encoding.UTF8, "application/json");
            var response = await client.SendAsync(request);
            string text = await response.Content.ReadAsStringAsync();
            try
            {
                return (response.StatusCode, await Read(response));
            }
            catch (JsonReaderException)
            {
                return (response.StatusCode, text);
            }
        }

        /// <summary>Sends as Send does and asserts that the answer is 200 OK; gives its body.</summary>
        public static async Task<JToken> Ok(HttpClient client, HttpMethod method, string route, object body = null)
        {
            var (status, answer) = await Send(client, method, route, body);
            Assert.True(status == HttpStatusCode.OK, answer.ToString());
            return answer;
        }

        public void Dispose()
        {
            _factory.Dispose();
            _database.Dispose();
            _mail.Dispose();
        }
    }

    [CollectionDefinition("api")]
    public class ApiCollection : ICollectionFixture<ApiFixture>
    {
    }
}
