using System.Data.SqlClient;
using System.Net.Http.Json;
using Dapper;
using Microsoft.AspNetCore.Hosting;
using Microsoft.AspNetCore.Mvc.Testing;
using Newtonsoft.Json.Linq;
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
        private readonly WebApplicationFactory<Program> _factory;

        /// <summary>The company database, for a test that changes what no route changes.</summary>
        public string CompanyConnectionString { get; }

        public ApiFixture()
        {
            string root = AppContext.BaseDirectory;
            while (!Directory.Exists(Path.Combine(root, "002_ERPServerControllers")))
                root = Path.GetDirectoryName(root);
            string program = Path.Combine(root, "002_ERPServerControllers");
            string scripts = Path.Combine(program, "Database");
            var files = Directory.GetFiles(scripts, "master*.sql").OrderBy(f => f).Select(f => ("ERPMaster", f))
                .Concat(Directory.GetFiles(scripts, "company*.sql").OrderBy(f => f).Select(f => ("ERPCompany", f)));
            string work = Path.Combine(Path.GetTempPath(), "erpserver-tests-" + Guid.NewGuid().ToString("N"));
            _database = StandInServer.Start(0, Path.Combine(work, "data"), files);

            // The program's content root, with DbConnection.txt and the company row pointing at
            // this run's stand-in.
            string server = "127.0.0.1," + _database.Port;
            string contentRoot = Path.Combine(work, "content");
            Directory.CreateDirectory(contentRoot);
            File.Copy(Path.Combine(program, "appsettings.json"), Path.Combine(contentRoot, "appsettings.json"));
            var dbConnection = JObject.Parse(File.ReadAllText(Path.Combine(program, "DbConnection.txt")));
            dbConnection["SERVER"] = server;
            File.WriteAllText(Path.Combine(contentRoot, "DbConnection.txt"), dbConnection.ToString());
            using (var master = new SqlConnection($"Data Source={server};Initial Catalog=ERPMaster;User ID=sa;Password=;Encrypt=False"))
                master.Execute("UPDATE COMPANY_DATABASE_INFO SET SERVERNAME = @server", new { server });
            CompanyConnectionString = $"Data Source={server};Initial Catalog=ERPCompany;User ID=sa;Password=;Encrypt=False";
            _factory = new WebApplicationFactory<Program>().WithWebHostBuilder(host => host.UseContentRoot(contentRoot));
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

        public void Dispose()
        {
            _factory.Dispose();
            _database.Dispose();
        }
    }

    [CollectionDefinition("api")]
    public class ApiCollection : ICollectionFixture<ApiFixture>
    {
    }
}
