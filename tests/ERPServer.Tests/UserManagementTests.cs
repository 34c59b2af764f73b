/*
 * Exercises the server's user, role, password, form-tree and company endpoints over HTTP, checking
 * status codes and JSON response fields. Each test gets a signed-in client from the shared
 * ApiFixture, writes through POST routes and then reads back through GET routes. Several asserts
 * rely on data that exists before the test runs, such as the admin user, the Admin role, the Demo
 * Trading company and the masters and unit menu entries. Responses are parsed by ApiFixture.Read
 * into JToken trees and indexed by field name.
 */
using System.Net;
using System.Net.Http.Json;
using Newtonsoft.Json.Linq;
using Xunit;

namespace ERPServer.Tests
{
    /// <summary>
    /// xUnit runs tests that share the "api" collection name one after another, which matters
    /// because they change the same server data.
    /// </summary>
    [Collection("api")]
    public class UserManagementTests
    {
        /// <summary>
        /// Supplies the signed-in and anonymous clients used by every test.
        /// </summary>
        private readonly ApiFixture _api;

        public UserManagementTests(ApiFixture api)
        {
            _api = api;
        }

        /// <summary>
        /// Sends the body as JSON and returns the parsed response without checking the HTTP status.
        /// Callers read ["status"] and expect "ok", so a failed request shows up only through that
        /// field.
        /// </summary>
        private static async Task<JToken> Post(HttpClient client, string route, object body) => await ApiFixture.Read(await client.PostAsJsonAsync(route, body));

        [Fact]
        public async Task SavedUserIsReadEditedListedAndSignsIn()
        {
            var client = await _api.SignIn();
            Assert.Equal("ok", (string)(await Post(client, "api/saveUser", new { mode = "add", data = new { username = "sita", password = "s1", role = "Admin", division = "MMX", warehouse = "Main Store" } }))["status"]);
            // The edit sends only username and warehouse. The read below expects the new
            // warehouse, and the sign-in at the end expects the original password to still work.
            Assert.Equal("ok", (string)(await Post(client, "api/saveUser", new { mode = "edit", data = new { username = "sita", warehouse = "Back Store" } }))["status"]);

            var user = await ApiFixture.Read(await client.GetAsync("api/getUserByUserName/sita"));
            Assert.Equal("Back Store", (string)user["result"]["warehouse"]);
            // Casting a missing or null JToken to string yields null, so this passes whether the
            // password field is absent or null.
            Assert.Null((string)user["result"]["password"]);
            var list = await ApiFixture.Read(await client.GetAsync("api/getUserList"));
            Assert.Contains("sita", list["result"].Select(u => (string)u["username"]));
            var rights = await ApiFixture.Read(await client.GetAsync("api/getUserRightList?username=sita"));
            Assert.Equal("unit", (string)rights["result"][0]["menuCode"]);

            // Uses the password from the add, "s1", because the edit above omitted password.
            var signIn = await _api.Anonymous().PostAsJsonAsync("api/jwt", new { username = "sita", password = "s1" });
            Assert.Equal(HttpStatusCode.OK, signIn.StatusCode);
        }

        [Fact]
        public async Task AddingAUserTwiceIsAnError()
        {
            var client = await _api.SignIn();
            // "admin" already exists before this test, so adding it again returns 400 instead of
            // an "ok" status.
            var response = await client.PostAsJsonAsync("api/saveUser", new { mode = "add", data = new { username = "admin", password = "x" } });
            Assert.Equal(HttpStatusCode.BadRequest, response.StatusCode);
            // The same request without sign-in returns 401.
            var anonymous = await _api.Anonymous().PostAsJsonAsync("api/saveUser", new { mode = "add", data = new { username = "nobody", password = "x" } });
            Assert.Equal(HttpStatusCode.Unauthorized, anonymous.StatusCode);
        }

        [Fact]
        public async Task SavedRoleIsReadWithItsRights()
        {
            var client = await _api.SignIn();
            var rights = new[] { new { menuCode = "sales", right = "add", value = 1 }, new { menuCode = "sales", right = "delete", value = 0 } };
            Assert.Equal("ok", (string)(await Post(client, "api/saveRole", new { roleName = "Cashier", port = "pos", rights }))["status"]);
            // Saving the same role again with only the first right replaces the stored rights
            // rather than adding to them, so getRole below returns exactly one right.
            Assert.Equal("ok", (string)(await Post(client, "api/saveRole", new { roleName = "Cashier", port = "pos", rights = rights.Take(1) }))["status"]);

            var role = await ApiFixture.Read(await client.GetAsync("api/getRole?roleName=Cashier&port=pos"));
            Assert.Single(role["result"]["rights"]);
            var roles = await ApiFixture.Read(await client.GetAsync("api/getRoleList"));
            Assert.Contains("Cashier", roles["result"].Select(r => (string)r["roleName"]));
            // An unknown role name is answered with 400.
            Assert.Equal(HttpStatusCode.BadRequest, (await client.GetAsync("api/getRole?roleName=Nobody&port=pos")).StatusCode);
        }

        [Fact]
        public async Task UserWithRoleAndFormTreeFollowTheRights()
        {
            var client = await _api.SignIn();
            // The 1.1 routes nest the user under result.user, and their rights entries carry a
            // port field.
            var user = await ApiFixture.Read(await client.GetAsync("api/1.1/getUser?username=admin"));
            Assert.Equal("Admin", (string)user["result"]["user"]["role"]);
            var byPort = await ApiFixture.Read(await client.GetAsync("api/1.1/getUserRightList?username=admin"));
            Assert.Equal("erp", (string)byPort["result"][0]["port"]);
            var pos = await ApiFixture.Read(await client.GetAsync("api/getPosRights"));
            Assert.Empty(pos["result"]);
            // Unlike the other reads, the form tree is a bare array with no result wrapper, and
            // unit is nested under masters' children.
            var tree = await ApiFixture.Read(await client.GetAsync("api/getFormHeirarchy"));
            Assert.Equal("masters", (string)tree[0]["menuCode"]);
            Assert.Equal("unit", (string)tree[0]["children"][0]["menuCode"]);
        }

        [Fact]
        public async Task PasswordsChangeAndDeletedUserCannotSignIn()
        {
            var client = await _api.SignIn();
            await Post(client, "api/saveUser", new { mode = "add", data = new { username = "hari", password = "h1", role = "Admin" } });

            // Sent as raw StringContent because PostAsJsonAsync always serializes some value; an
            // empty body is answered with an error message in result.
            var empty = await ApiFixture.Read(await client.PostAsync("api/changeOldPassword", new StringContent("", System.Text.Encoding.UTF8, "application/json")));
            Assert.Equal("Error on authorization:Request Body is empty", (string)empty["result"]);
            var wrong = await client.PostAsJsonAsync("api/changeOldPassword", new { username = "hari", password = "bad", newPassword = "h2" });
            Assert.Equal(HttpStatusCode.BadRequest, wrong.StatusCode);
            Assert.Equal("ok", (string)(await Post(client, "api/changeOldPassword", new { username = "hari", password = "h1", newPassword = "h2" }))["status"]);
            // changePassword takes no old password, unlike changeOldPassword, so h2 becomes h3
            // directly.
            Assert.Equal("ok", (string)(await Post(client, "api/changePassword", new { username = "hari", newPassword = "h3" }))["status"]);
            Assert.Equal(HttpStatusCode.OK, (await _api.Anonymous().PostAsJsonAsync("api/jwt", new { username = "hari", password = "h3" })).StatusCode);

            Assert.Equal("ok", (string)(await Post(client, "api/deleteUser", new { username = "hari" }))["status"]);
            // After deletion, signing in with the last valid password returns 400 rather than 401.
            Assert.Equal(HttpStatusCode.BadRequest, (await _api.Anonymous().PostAsJsonAsync("api/jwt", new { username = "hari", password = "h3" })).StatusCode);
        }

        [Fact]
        public async Task CompanyInfoIsReadSavedAndLoadedWithDivisions()
        {
            var client = await _api.SignIn();
            var company = await ApiFixture.Read(await client.GetAsync("api/getCompanyInfo"));
            // getCompanyInfo returns the company fields at the top level with upper-case names.
            // loadCompanyInfo wraps them under result.company next to fiscalYears.
            Assert.Equal("Demo Trading", (string)company["NAME"]);
            // The edit sends only COMPANYID and ADDRESS, and the reload below checks the new
            // address.
            Assert.Equal("ok", (string)(await Post(client, "api/saveCompanyInfo", new { mode = "edit", data = new { COMPANYID = "C001", ADDRESS = "Kathmandu" } }))["status"]);

            var loaded = await ApiFixture.Read(await client.GetAsync("api/loadCompanyInfo"));
            Assert.Equal("Kathmandu", (string)loaded["result"]["company"]["ADDRESS"]);
            Assert.Contains("82/83", loaded["result"]["fiscalYears"].Select(y => (string)y["PhiscalID"]));
            var divisions = await ApiFixture.Read(await client.GetAsync("api/getUserLoginDivision"));
            Assert.Equal("Main Division", (string)divisions["result"][0]["NAME"]);
        }
    }
}
