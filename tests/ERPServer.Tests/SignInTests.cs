/*
 * Covers the session life cycle: signing in through api/jwt, using the returned token as the
 * Authorization header, logging out, relogging into another division and exchanging a token from
 * another system. Refusals differ by case: no token gives 401, a logged-out token gives 400, and a
 * wrong password or a foreign relogin gives 400.
 */
using System.Net;
using System.Net.Http.Json;
using Newtonsoft.Json.Linq;
using Xunit;

namespace ERPServer.Tests
{
    [Collection("api")]
    public class SignInTests
    {
        private readonly ApiFixture _api;

        public SignInTests(ApiFixture api)
        {
            _api = api;
        }

        [Fact]
        public async Task CheckConnectionAnswersWithoutSignIn()
        {
            var answer = await ApiFixture.Read(await _api.Anonymous().GetAsync("api/CheckConnection"));
            Assert.Equal("ok", (string)answer["status"]);
        }

        [Fact]
        public async Task SignInGivesTokenProfileAndSettingsAndOpensTheSession()
        {
            var client = _api.Anonymous();
            // The answer carries the token, the profile with company, division and menu rights,
            // the system settings and a list of ports.
            var answer = await ApiFixture.Read(await client.PostAsJsonAsync("api/jwt", new { username = "admin", password = "admin" }));
            Assert.StartsWith("Bearer ", (string)answer["token"]);
            Assert.Equal("82/83", (string)answer["profile"]["CompanyInfo"]["PhiscalID"]);
            Assert.Equal("Main Division", (string)answer["profile"]["divisionName"]);
            Assert.Equal("unit", (string)answer["profile"]["menuRights"][0]["menuCode"]);
            Assert.Equal("AT01002", (string)answer["systemSetting"]["CashAc"]);
            // "erp" is the port name that TokenOfAnotherSystemSignsInTheSameUser later sends.
            Assert.Contains("erp", answer["ports"].Values<string>());

            // The token already begins with "Bearer ", so the whole string is added as the header
            // value without parsing.
            client.DefaultRequestHeaders.TryAddWithoutValidation("Authorization", (string)answer["token"]);
            var profile = await ApiFixture.Read(await client.GetAsync("api/authConfiguration"));
            // authConfiguration returns the profile of the session that the token opened.
            Assert.Equal("admin", (string)profile["result"]["username"]);
        }

        [Fact]
        public async Task WrongPasswordGivesErrorAndNoToken()
        {
            var response = await _api.Anonymous().PostAsJsonAsync("api/jwt", new { username = "admin", password = "wrong" });
            Assert.Equal(HttpStatusCode.BadRequest, response.StatusCode);
            var answer = await ApiFixture.Read(response);
            Assert.Equal("Invalid username or password", (string)answer["result"]);
            // A failed sign-in returns no token field.
            Assert.Null(answer["token"]);
        }

        [Fact]
        public async Task RouteWithoutTokenIsRefused()
        {
            var response = await _api.Anonymous().GetAsync("api/authConfiguration");
            // With no Authorization header the route gives 401, unlike the 400 a logged-out token
            // gets in LogoutEndsTheSession.
            Assert.Equal(HttpStatusCode.Unauthorized, response.StatusCode);
        }

        [Fact]
        public async Task LogoutEndsTheSession()
        {
            var client = await _api.SignIn();
            // FromLog answers "ok" while the session is still open.
            Assert.Equal("ok", (string)(await ApiFixture.Read(await client.GetAsync("api/FromLog")))["status"]);
            var answer = await ApiFixture.Read(await client.GetAsync("api/logout"));
            Assert.Equal("Logged out", (string)answer["result"]);
            var after = await client.GetAsync("api/authConfiguration");
            // After logout the same token is refused with 400.
            Assert.Equal(HttpStatusCode.BadRequest, after.StatusCode);
        }

        [Fact]
        public async Task ReloginSwitchesDivisionWarehouseAndFiscalYear()
        {
            var client = await _api.SignIn();
            // Relogin keeps the same user and switches division, warehouse and fiscal year in one
            // call.
            var answer = await ApiFixture.Read(await client.PostAsJsonAsync("api/Relogin", new { username = "admin", division = "MMX", warehouse = "Back Store", PhiscalId = "81/82" }));
            Assert.Equal("81/82", (string)answer["profile"]["PhiscalYearInfo"]["PhiscalID"]);
            Assert.Equal("Back Store", (string)answer["profile"]["userWarehouse"]);
            // The company's FBDATE in the new profile is the one asserted for the chosen fiscal
            // year.
            Assert.Equal(new DateTime(2024, 7, 16), (DateTime)answer["profile"]["CompanyInfo"]["FBDATE"]);
        }

        [Fact]
        public async Task ReloginAsAnotherUserIsRefused()
        {
            var client = await _api.SignIn();
            // Relogin under a username other than the session's gives 400.
            var response = await client.PostAsJsonAsync("api/Relogin", new { username = "someoneelse" });
            Assert.Equal(HttpStatusCode.BadRequest, response.StatusCode);
        }

        [Fact]
        public async Task TokenOfAnotherSystemSignsInTheSameUser()
        {
            var first = await _api.SignIn();
            string token = first.DefaultRequestHeaders.Authorization.ToString();
            // The first session's token is exchanged anonymously, together with the port name.
            var answer = await ApiFixture.Read(await _api.Anonymous().PostAsJsonAsync("api/getUserCredentialsFromToken", new { token, port = "erp" }));
            Assert.Equal("admin", (string)answer["profile"]["username"]);
            // The exchange signs in the same user but issues a new token.
            Assert.NotEqual(token, (string)answer["token"]);
        }
    }
}
