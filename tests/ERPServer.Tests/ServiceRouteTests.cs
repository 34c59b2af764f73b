/*
 * Checks routes outside the master screens: year-end stock carry-over, item price lookup, bill
 * print formatting, database update scripts and a header echo. Some tests use a signed-in client
 * and others an anonymous one, which shows that the price, print and echo routes answer without a
 * token.
 */
using System.Net;
using System.Net.Http.Json;
using Xunit;

namespace ERPServer.Tests
{
    /// <summary>
    /// The other routes of JwtController, TokenController and JwtAuthTestController.
    /// </summary>
    [Collection("api")]
    public class ServiceRouteTests
    {
        private readonly ApiFixture _api;

        public ServiceRouteTests(ApiFixture api)
        {
            _api = api;
        }

        [Fact]
        public async Task YearEndCarriesLastYearsClosingStock()
        {
            var client = await _api.SignIn();
            // isCarriedOn=1 is passed in the query with an empty body. The first row returned is
            // seeded item M001, with 7 units carried over.
            var answer = await ApiFixture.Read(await client.PostAsync("api/yearEndingInventory?isCarriedOn=1", null));
            Assert.Equal("M001", (string)answer["result"][0]["MCODE"]);
            Assert.Equal(7m, (decimal)answer["result"][0]["QUANTITY"]);
        }

        [Fact]
        public async Task SingleItemPriceIsReadAndUnknownItemIsAnError()
        {
            var price = await ApiFixture.Read(await _api.Anonymous().GetAsync("api/getSingleItemPrice?mcode=M001"));
            Assert.Equal(450m, (decimal)price["result"]["RATE_A"]);
            // An unknown item code still returns a JSON answer, marked with status "error".
            var unknown = await ApiFixture.Read(await _api.Anonymous().GetAsync("api/getSingleItemPrice?mcode=NONE"));
            Assert.Equal("error", (string)unknown["status"]);
        }

        [Fact]
        public async Task TestPrintFormatsTheBill()
        {
            // The voucher number contains a slash and is sent raw in the query string.
            var response = await _api.Anonymous().GetAsync("api/getTestprintFormat?VCHRNO=TI1-MMX-019/20&DIVISION=MMX&domain=localhost");
            string bill = (string)(await ApiFixture.Read(response))["result"];
            Assert.Contains("Original", bill);
            // The bill line shows quantity times rate: 3 × 450.00 = 1350.00.
            Assert.Contains("Green Tea 500g 3 x 450.00 = 1350.00", bill);
            // A voucher that does not exist gives 400.
            var missing = await _api.Anonymous().GetAsync("api/getTestprintFormat?VCHRNO=TI9-MMX-019/20&DIVISION=MMX&domain=localhost");
            Assert.Equal(HttpStatusCode.BadRequest, missing.StatusCode);
        }

        [Fact]
        public async Task DatabaseUpdatesRunTheirScripts()
        {
            var client = await _api.SignIn();
            // Both update routes run their scripts under a signed-in session and report "ok".
            Assert.Equal("ok", (string)(await ApiFixture.Read(await client.GetAsync("api/updateDatabaseNewQuery")))["status"]);
            Assert.Equal("ok", (string)(await ApiFixture.Read(await client.GetAsync("api/updateDatabaseNewSP")))["status"]);
        }

        [Fact]
        public async Task TestRouteEchoesTheHeaders()
        {
            // The echo answer is read from its field C.
            var answer = await ApiFixture.Read(await _api.Anonymous().GetAsync("api/test"));
            Assert.Equal("Welcome Jordan!", (string)answer["C"]);
        }
    }
}
