/*
 * Integration tests that call the common trade endpoints over HTTP through the shared "api"
 * fixture and check the JSON they return. Where a call writes data, the test also reads the
 * company database directly with Dapper. Each test signs in through the fixture to get its own
 * client. Get returns the parsed body. Result also requires status "ok" and returns only the
 * "result" part. Some steps within a test must run in the order written: the notification comes
 * before reading NOTIFIED, and the held stock is deleted before free stock is recalculated. Every
 * class in the "api" collection shares one ApiFixture, so xUnit runs them one after another.
 */
using System.Data.SqlClient;
using System.Net;
using System.Text;
using ClosedXML.Excel;
using Dapper;
using Newtonsoft.Json;
using Newtonsoft.Json.Linq;
using Xunit;

namespace ERPServer.Tests
{
    /// <summary>
    /// CommonController, over the seed of company.trade.sql: schemes SC1001/SC1002, customers
    /// PA1001 (active), PA1002 (inactive), distributor PA1003, the order SO1001 billed by TI1001,
    /// channel CH1001 > TT1001 > OT1001, officer SO1001 under TM1001, MSS1001 (active), MSS1002,
    /// item M1001 (30 in stock, 12 held by SO1001) and the prices of M001.
    /// </summary>
    [Collection("api")]
    public class CommonTradeTests
    {
        /// <summary>
        /// Injected by xUnit from the "api" collection. It provides anonymous and signed-in clients
        /// and the company connection string.
        /// </summary>
        private readonly ApiFixture _api;

        public CommonTradeTests(ApiFixture api)
        {
            _api = api;
        }

        /// <summary>
        /// Returns the body that ApiFixture.Ok parses. It is used for endpoints whose answer is not
        /// wrapped in status/result, such as paged lists.
        /// </summary>
        private static Task<JToken> Get(HttpClient client, string route) => ApiFixture.Ok(client, HttpMethod.Get, route);

        /// <summary>
        /// Used for endpoints that wrap their payload as {status, result}. The test fails here
        /// unless status is "ok", and callers get only the result token.
        /// </summary>
        private static async Task<JToken> Result(HttpClient client, string route)
        {
            var body = await Get(client, route);
            Assert.Equal("ok", (string)body["status"]);
            return body["result"];
        }

        [Fact]
        public async Task SchemesAndCustomerChecks()
        {
            // Before signing in, an anonymous client must get 401 from the same family of routes.
            Assert.Equal(HttpStatusCode.Unauthorized, (await _api.Anonymous().GetAsync("api/getTradeChannel")).StatusCode);
            var client = await _api.SignIn();
            // The filter is a JSON array escaped for the query string so that its brackets and
            // quotes survive. "startswith SC100" matches both seeded schemes.
            string filters = Uri.EscapeDataString("[{\"field\":\"SCHEMENO\",\"operator\":\"startswith\",\"value\":\"SC100\"}]");
            // The leading minus in sort=-SCHEMENO requests descending order, so SC1002 must come
            // before SC1001.
            var page = await Get(client, $"api/getSchemeNumberPagedList?currentPage=1&maxResultCount=10&sort=-SCHEMENO&filters={filters}");
            Assert.Equal(2, (int)page["totalCount"]);
            Assert.Equal(new[] { "SC1002", "SC1001" }, page["items"].Select(s => (string)s["SCHEMENO"]));

            Assert.Equal("Trade Mart", (string)(await Result(client, "api/checkCustomerStatus?TRNAC=PA1001"))["ACNAME"]);
            // Send returns the status and body as a pair instead of failing, so the 400 and its
            // plain-text message can both be checked.
            var inactive = await ApiFixture.Send(client, HttpMethod.Get, "api/checkCustomerStatus?TRNAC=PA1002");
            Assert.Equal((HttpStatusCode.BadRequest, "Customer Trade Closed Shop is inactive"), (inactive.status, (string)inactive.body));
            // An account code that is not in the seed is also refused with 400.
            Assert.Equal(HttpStatusCode.BadRequest, (await ApiFixture.Send(client, HttpMethod.Get, "api/checkCustomerStatus?TRNAC=PA1099")).status);
            // BILLTO is the account name, URL-encoded (the space becomes %20), not the account
            // code.
            Assert.Equal(2000m, (decimal)await Result(client, "api/getNetAmountCustomerWise?BILLTO=Trade%20Mart&NETAMNT=500"));
            // According to the seed, the answer is true for the order SO1001 and false for the
            // invoice TI1001 that bills it.
            Assert.True((bool)await Result(client, "api/checkOrderSalesStatus?vchrno=SO1001-MMX-82/83"));
            Assert.False((bool)await Result(client, "api/checkOrderSalesStatus?vchrno=TI1001-MMX-82/83"));
        }

        [Fact]
        public async Task TradeChannelsAndSalesHierarchy()
        {
            var client = await _api.SignIn();
            Assert.Contains("CH1001", (await Result(client, "api/getTradeChannel")).Select(c => (string)c["ChannelCode"]));
            // Single() also requires that exactly one child exists under each parent in the chain
            // CH1001 > TT1001 > OT1001.
            Assert.Equal("TT1001", (string)(await Result(client, "api/getTradeType?channelParentCode=CH1001")).Single()["ChannelCode"]);
            Assert.Equal("OT1001", (string)(await Result(client, "api/getOutletType?channelParentCode=TT1001")).Single()["ChannelCode"]);
            Assert.Contains("TT1001", (await Result(client, "api/getTradeId")).Select(c => (string)c["TRADEID"]));
            Assert.Equal("Trade Grocery", (string)await Result(client, "api/getTradeName?tradeid=TT1001"));

            // Round trip: read the officer row, change NAME, post the whole row back, then read
            // the list again to see the change.
            var officer = (await Get(client, "api/getSalesHierarchyMaster")).Single(h => (string)h["CODE"] == "SO1001");
            officer["NAME"] = "Trade Officer East";
            Assert.Equal("ok", (string)(await ApiFixture.Send(client, HttpMethod.Post, "api/updateSalesHierarchy", officer)).body["status"]);
            Assert.Equal("Trade Officer East", (string)(await Get(client, "api/getSalesHierarchyMaster")).Single(h => (string)h["CODE"] == "SO1001")["NAME"]);
            // ID -1 matches no hierarchy row, so the update is refused.
            Assert.Equal(HttpStatusCode.BadRequest, (await ApiFixture.Send(client, HttpMethod.Post, "api/updateSalesHierarchy", new { ID = -1, NAME = "x" })).status);
            Assert.Equal("SO1001", (string)(await Result(client, "api/getSalesOfficer/PA1001")).Single()["CODE"]);
            Assert.Equal("SO1001", (string)(await Result(client, "api/getTerritoryManager/SO/TM1001")).Single()["CODE"]);
            // The ID read from the hierarchy row is used as the route parameter. The only stockist
            // expected for it is the distributor PA1003.
            Assert.Equal("PA1003", (string)(await Result(client, $"api/getStockiestData/{officer["ID"]}")).Single()["ACID"]);
        }

        [Fact]
        public async Task MssLists()
        {
            var client = await _api.SignIn();
            // Materialised once because the list is checked twice.
            var active = (await Result(client, "api/getActiveMSS")).Select(m => (string)m["MSS_ID"]).ToList();
            Assert.Contains("MSS1001", active);
            Assert.DoesNotContain("MSS1002", active);
            Assert.Contains("MSS1002", (await Result(client, "api/getActiveInactiveMSS")).Select(m => (string)m["MSS_ID"]));
            // 50 rows per page is enough to hold every seeded inactive MSS on the first page.
            var inactive = await Get(client, "api/getInActiveMSSPagedList?currentPage=1&maxResultCount=50");
            Assert.Contains("MSS1002", inactive["items"].Select(m => (string)m["MSS_ID"]));
            Assert.DoesNotContain("MSS1001", inactive["items"].Select(m => (string)m["MSS_ID"]));

            // The items are posted as M1001 then M001, but the table is read ordered by MCODE. The
            // exact-sequence check also requires that no other product rows exist for MSS1001.
            var save = await ApiFixture.Send(client, HttpMethod.Post, "api/SaveproducToMSS", new { MSS_ID = "MSS1001", items = new[] { new { MCODE = "M1001" }, new { MCODE = "M001" } } });
            Assert.Equal("ok", (string)save.body["status"]);
            using (var con = new SqlConnection(_api.CompanyConnectionString))
                Assert.Equal(new[] { "M001", "M1001" }, con.Query<string>("SELECT MCODE FROM MSS_PRODUCT WHERE MSS_ID = 'MSS1001' ORDER BY MCODE"));
            // An unknown MSS id is refused even though there are no items to save.
            Assert.Equal(HttpStatusCode.BadRequest, (await ApiFixture.Send(client, HttpMethod.Post, "api/SaveproducToMSS", new { MSS_ID = "MSS1099", items = new object[0] })).status);
        }

        [Fact]
        public async Task StockHeldBySalesOrdersAndDayClose()
        {
            var client = await _api.SignIn();
            const string order = "SO1001-MMX-82/83";
            // 12 is the quantity of M1001 held by the open order SO1001.
            Assert.Equal(12m, (decimal)(await Result(client, "api/getRemainingSOStockList?mcode=M1001")).Single()["QUANTITY"]);
            Assert.Equal("ok", (string)(await Get(client, $"api/SendStockNotification?mcode=M1001&vchrno={order}"))["status"]);
            // After the notification is sent, the same held-stock row reports NOTIFIED = 1.
            Assert.Equal(1, (int)(await Result(client, "api/getRemainingSOStockList?mcode=M1001")).Single()["NOTIFIED"]);
            Assert.Equal(HttpStatusCode.BadRequest, (await ApiFixture.Send(client, HttpMethod.Get, "api/SendStockNotification?mcode=M1001&vchrno=SO1099")).status);
            // Worked example: 30 in stock less the 12 held by SO1001 gives FREESTOCK 18.
            var free = await Result(client, $"api/freeStockCalculation?mcode=M1001&qty=1&rate=150&amount=150&vchrno={order}");
            Assert.Equal((30m, 18m), ((decimal)free["STOCK"], (decimal)free["FREESTOCK"]));
            Assert.Equal("ok", (string)(await Get(client, "api/deleteSOstockFromRemStockList/M1001"))["status"]);
            // The held row is already gone, so a second delete is refused.
            Assert.Equal(HttpStatusCode.BadRequest, (await ApiFixture.Send(client, HttpMethod.Get, "api/deleteSOstockFromRemStockList/M1001")).status);
            // With nothing held any more, free stock equals the full 30.
            Assert.Equal(30m, (decimal)(await Result(client, "api/freeStockCalculation?mcode=M1001"))["FREESTOCK"]);

            // Day close writes a DAYCLOSE row for division MMX dated today, recorded under the
            // signed-in user "admin".
            Assert.Equal("ok", (string)(await Get(client, "api/dayClose"))["status"]);
            using (var con = new SqlConnection(_api.CompanyConnectionString))
                Assert.Equal("admin", con.QuerySingle<string>("SELECT USERNAME FROM DAYCLOSE WHERE DIVISION = 'MMX' AND CLOSEDATE = @today", new { today = DateTime.Today }));
        }

        [Fact]
        public async Task ExportsPricesSapAndSync()
        {
            var client = await _api.SignIn();
            // The export is a POST with no body. The response stream is opened directly as a
            // workbook.
            using (var book = new XLWorkbook(await (await client.PostAsync("api/getUserProfileForExcel", null)).Content.ReadAsStreamAsync()))
            {
                var sheet = book.Worksheet("header");
                // The header row of the profile export must not contain a PASSWORD column.
                Assert.DoesNotContain("PASSWORD", sheet.Row(1).CellsUsed().Select(c => c.GetString()));
                Assert.Contains("admin", sheet.Column(1).CellsUsed().Select(c => c.GetString()));
            }
            using (var book = new XLWorkbook(await (await client.PostAsync("api/distributorExport", null)).Content.ReadAsStreamAsync()))
                Assert.Contains("PA1003", book.Worksheet("header").Column(1).CellsUsed().Select(c => c.GetString()));

            var prices = await Get(client, "api/getPriceMaster/M001");
            // Prices are per state. Gandaki must sell at 460, and Bagmati must also have a row.
            Assert.Equal(460m, (decimal)prices.Single(p => (string)p["STATE"] == "Gandaki")["SELLINGPRICE"]);
            Assert.Contains("Bagmati", prices.Select(p => (string)p["STATE"]));

            // STAMP is sent as null. The database check below requires that both saved lines end
            // up with a stamp.
            var lines = new[] { new { DOCUMENTNO = "SAP1001-A", MCODE = "M1001", QUANTITY = 5, STAMP = (DateTime?)null }, new { DOCUMENTNO = "SAP1001-A", MCODE = "M001", QUANTITY = 2, STAMP = (DateTime?)null } };
            var saved = await client.PostAsync("api/saveFTPSTransaction", new StringContent(JsonConvert.SerializeObject(lines), Encoding.UTF8, "application/json"));
            // This endpoint answers with plain text that includes the number of lines saved.
            Assert.Equal("2 SAP transactions saved", await saved.Content.ReadAsStringAsync());
            using (var con = new SqlConnection(_api.CompanyConnectionString))
                Assert.Equal(2, con.ExecuteScalar<int>("SELECT COUNT(*) FROM SAP_TRANSACTION_DETAILS WHERE DOCUMENTNO = 'SAP1001-A' AND STAMP IS NOT NULL"));

            var sync = await Get(client, "api/AutoSyncService");
            Assert.Equal(("ok", "Sync completed"), ((string)sync["status"], (string)sync["result"]));
        }

        [Fact]
        public async Task PriceMasterUpload()
        {
            var client = await _api.SignIn();
            // Fixed absolute folder on the file system the server writes to.
            const string folder = "/home/ims/FTPSFILES/";
            // Builds a multipart form with one part named "file" whose file name is always
            // prices1001.csv.
            MultipartFormDataContent Form(string text) => new MultipartFormDataContent { { new ByteArrayContent(Encoding.UTF8.GetBytes(text)), "file", "prices1001.csv" } };
            var empty = await client.PostAsync("api/priceMasterUpload", Form(""));
            Assert.Equal((HttpStatusCode.BadRequest, "No file uploaded or file is empty."), (empty.StatusCode, await empty.Content.ReadAsStringAsync()));
            // Records whether the folder and its root existed beforehand, so that cleanup removes
            // only what this test created.
            bool made = !Directory.Exists(folder), rootMade = !Directory.Exists("/home/ims");
            // The missing-folder answer can only be checked while the folder is still absent.
            if (made)
            {
                var noFolder = await client.PostAsync("api/priceMasterUpload", Form("MCODE,MRP"));
                Assert.Equal((HttpStatusCode.BadRequest, "The specified directory does not exist."), (noFolder.StatusCode, (string)(await ApiFixture.Read(noFolder))["message"]));
                Directory.CreateDirectory(folder);
            }
            try
            {
                var upload = await ApiFixture.Read(await client.PostAsync("api/priceMasterUpload", Form("MCODE,MRP\nM001,500")));
                // The success answer reports the full path of the saved file.
                Assert.Equal((true, folder + "prices1001.csv"), ((bool)upload["success"], (string)upload["result"]));
                Assert.Equal("MCODE,MRP\nM001,500", File.ReadAllText(folder + "prices1001.csv"));
            }
            finally
            {
                // If /home/ims was created by the test, the whole root is removed; otherwise only
                // the upload folder is removed.
                if (made)
                    Directory.Delete(rootMade ? "/home/ims" : folder, true);
            }
        }
    }
}
