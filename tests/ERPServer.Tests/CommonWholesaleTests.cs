/*
 * Drives CommonController's lookup, hierarchy, export and approval routes, plus the billing and
 * branch-transfer routes, through the hosted program, and checks the answers against the seeded
 * rows named below. Each test signs in as the fixture's default user and then calls routes through
 * the Get and Post helpers, which fail the test on any status but 200. Every test class in the
 * "api" collection shares one ApiFixture, so one database. The stockist, price and opening-voucher
 * tests change that database, and later calls in the run see those changes.
 */
using System.Net;
using ClosedXML.Excel;
using Newtonsoft.Json;
using Newtonsoft.Json.Linq;
using Xunit;

namespace ERPServer.Tests
{
    /// <summary>
    /// CommonController, over the seed of company.wholesale.sql (customers PA1101, PA1102,
    /// dealer PA1103, stockists PA1104, PA1105, officer SO1101 of PA1101, channels SG1101 > CN1101 >
    /// SC1101, MSS1101, prices of state ST1101, vouchers PF1101, OP1101, OP1102, TI1101) and M001's
    /// batches of company.stock.sql.
    /// </summary>
    [Collection("api")]
    public class CommonWholesaleTests
    {
        private readonly ApiFixture _api;

        public CommonWholesaleTests(ApiFixture api)
        {
            _api = api;
        }

        /// <summary>
        /// Goes through ApiFixture.Ok, so a non-200 answer fails here with the body as the message,
        /// and a JSON body sent as a string arrives already parsed.
        /// </summary>
        private static Task<JToken> Get(HttpClient client, string route) => ApiFixture.Ok(client, HttpMethod.Get, route);

        private static Task<JToken> Post(HttpClient client, string route, object body) => ApiFixture.Ok(client, HttpMethod.Post, route, body);

        /// <summary>
        /// Builds the filters query value: a one-element JSON array, URL-escaped. For example,
        /// Filter("ACID", "PA110", "startswith") gives
        /// [{"field":"ACID","operator":"startswith","value":"PA110"}]. The @ lets the C# keyword
        /// serve as the property name "operator".
        /// </summary>
        private static string Filter(string field, string value, string op = "eq") =>
            Uri.EscapeDataString(JsonConvert.SerializeObject(new[] { new { field, @operator = op, value } }));

        /// <summary>
        /// Reads one field of each row as a string; a row without the field gives null.
        /// </summary>
        private static IEnumerable<string> Values(JToken rows, string field) => rows.Select(r => (string)r[field]);

        [Fact]
        public async Task OfficersStockists()
        {
            // Runs before signing in: a client with no token must be refused with 401.
            Assert.Equal(HttpStatusCode.Unauthorized, (await _api.Anonymous().GetAsync("api/getStockistPagedList")).StatusCode);
            var client = await _api.SignIn();
            // Single() fails unless exactly one officer comes back for PA1101; its ID, not its
            // CODE, is what later routes take as SOCODE.
            var officer = (await Get(client, "api/getSalesHierarchy?ACID=PA1101"))["result"].Single();
            Assert.Equal("SO1101", (string)officer["CODE"]);
            string so = (string)officer["ID"];

            await Post(client, "api/addStockiest", new { ACID = "PA1104", SOCODE = so, COMPANYID = "C001" });
            await Post(client, "api/addStockiest", new { ACID = "PA1105", SOCODE = so, COMPANYID = "C001" });
            // The result is sorted here, so the route's own row order does not matter; PA1101 is
            // expected alongside the two stockists just added.
            Assert.Equal(new[] { "PA1101", "PA1104", "PA1105" }, Values((await Post(client, $"api/getStockiest/{so}", null))["result"], "ACID").OrderBy(a => a));
            // The startswith filter on "PA110" matches every seeded party PA1101 to PA1105; only
            // PA1104's SOCODE is checked.
            var page = await Get(client, $"api/getStockistPagedList?currentPage=1&maxResultCount=10&filters={Filter("ACID", "PA110", "startswith")}");
            Assert.Equal(so, (string)page["items"].Single(s => (string)s["ACID"] == "PA1104")["SOCODE"]);

            await Post(client, "api/removeStockiest?ACID=PA1105&COMPANYID=C001", null);
            Assert.DoesNotContain("PA1105", Values((await Post(client, $"api/getStockiest/{so}", null))["result"], "ACID"));
            // A second removal of the same stockist must fail. The body is a JSON string, which
            // Send gives back as a string token, so it compares directly.
            var again = await ApiFixture.Send(client, HttpMethod.Post, "api/removeStockiest?ACID=PA1105&COMPANYID=C001");
            Assert.Equal((HttpStatusCode.BadRequest, "Stockist PA1105 not found"), (again.status, (string)again.body));
        }

        [Fact]
        public async Task CustomerLookups()
        {
            var client = await _api.SignIn();
            Assert.Contains("Class B 1101", Values((await Get(client, "api/distinctClassification?currentPage=1&maxResultCount=0"))["items"], "CLASSIFICATION"));
            Assert.Contains("Shelf 1101", Values((await Get(client, "api/distinctPermanentDisplay?currentPage=1&maxResultCount=0"))["items"], "PERMANENTDISPLAY"));
            // Sorting by VCHRNO fixes the order, so the sequence can be compared exactly: PF1101
            // comes before TI1101.
            Assert.Equal(new[] { "PF1101-MMX-82/83", "TI1101-MMX-82/83" },
                Values((await Get(client, "api/getTranAccToCustPagedList/PA1101?currentPage=1&maxResultCount=10&sort=VCHRNO"))["items"], "VCHRNO"));

            // VAT1101 belongs to a seeded party, so the duplicate check answers 400 with status
            // "error"; the unused VAT1199 answers "ok".
            var taken = await ApiFixture.Send(client, HttpMethod.Get, "api/getDuplicateVAT?vat=VAT1101");
            Assert.Equal((HttpStatusCode.BadRequest, "error"), (taken.status, (string)taken.body["status"]));
            Assert.Equal("ok", (string)(await Get(client, "api/getDuplicateVAT?vat=VAT1199"))["status"]);
            Assert.Equal("PA1103", (string)(await Get(client, "api/getDirectDealer"))["result"]["ACID"]);
            Assert.Equal("PCL1", (string)(await Get(client, "api/getPclByCompanyName"))["PCL"]);
        }

        [Fact]
        public async Task SegmentsAndChannels()
        {
            var client = await _api.SignIn();
            // Two saves with different values; each of the three lists below is expected to hold
            // one value from either save.
            await Post(client, "api/saveSegment_subbrand_packageData", new { SEGMENT = "Juice 1101", SUBBRAND = "Fresh 1101", PACKAGE = "Can 1101" });
            await Post(client, "api/saveSegment_subbrand_packageData", new { SEGMENT = "Water 1101", SUBBRAND = "Pure 1101", PACKAGE = "Bottle 1101" });
            Assert.Contains("Water 1101", (await Get(client, "api/getSegmentData"))["result"].Values<string>());
            Assert.Contains("Fresh 1101", (await Get(client, "api/getsubbrandData"))["result"].Values<string>());
            Assert.Contains("Bottle 1101", (await Get(client, "api/getpackageData"))["result"].Values<string>());

            // Walks the seeded tree one level at a time: segment SG1101, its channel CN1101, then
            // that channel's subchannel SC1101.
            Assert.Contains("SG1101", Values((await Get(client, "api/getSegment"))["result"], "ChannelCode"));
            Assert.Equal(new[] { "CN1101" }, Values((await Get(client, "api/getChannel?channelParentCode=SG1101"))["result"], "ChannelCode"));
            Assert.Equal(new[] { "SC1101" }, Values((await Get(client, "api/getSubChannel?channelParentCode=CN1101"))["result"], "ChannelCode"));
        }

        [Fact]
        public async Task MssAndExport()
        {
            var client = await _api.SignIn();
            var mss = await Get(client, "api/getMSS?MSS_ID=MSS1101");
            Assert.Equal(("Core Range 1101", "M001"), ((string)mss["NAME"], (string)mss["products"].Single()["MCODE"]));
            Assert.Equal(1, (int)(await Get(client, $"api/getMSSPagedList?currentPage=1&maxResultCount=10&filters={Filter("MSS_ID", "MSS1101")}"))["items"].Single()["PRODUCTS"]);

            // Posted with no body. The file name comes from Content-Disposition, and the workbook
            // is read straight from the response stream.
            var export = await client.PostAsync("api/getMSSForExport", null);
            Assert.Equal("MSS_Export.xlsx", export.Content.Headers.ContentDisposition.FileName);
            using var book = new XLWorkbook(await export.Content.ReadAsStreamAsync());
            Assert.Equal(new[] { "Master", "MSS_Hierarchy", "BusinessCategories", "Products", "ProductSizeManual" }, book.Worksheets.Select(w => w.Name));
            // In the Products sheet, column 1 holds the MSS id and column 2 the product code.
            Assert.Contains(book.Worksheet("Products").RowsUsed(), r => r.Cell(1).GetString() == "MSS1101" && r.Cell(2).GetString() == "M001");
        }

        [Fact]
        public async Task PriceApproval()
        {
            var client = await _api.SignIn();
            // The header sheet gives the ID in column 1 and the state in column 2; exactly two
            // pending prices of ST1101 must fall in the date range.
            var export = await client.GetAsync("api/pricingExport?Status=0&StartDate=2025-08-20&EndDate=2025-08-21");
            List<int> ids;
            using (var book = new XLWorkbook(await export.Content.ReadAsStreamAsync()))
                ids = book.Worksheet("header").RowsUsed().Where(r => r.Cell(2).GetString() == "ST1101").Select(r => r.Cell(1).GetValue<int>()).ToList();
            Assert.Equal(2, ids.Count);

            // Only the first ID is approved, so the approved list filtered on ST1101 must then
            // hold just that one row.
            Assert.Equal("ok", (string)(await Post(client, "api/approvePriceFromDistributor", new[] { new { ID = ids[0] } }))["status"]);
            // The string "[]" is sent as given, an empty JSON array, which the route answers with
            // 400 and a plain message.
            var none = await ApiFixture.Send(client, HttpMethod.Post, "api/approvePriceFromDistributor", "[]");
            Assert.Equal((HttpStatusCode.BadRequest, "No price IDs provided."), (none.status, (string)none.body));
            var approved = await Get(client, $"api/getApprovedPriceFromCentral?currentPage=1&maxResultCount=10&filters={Filter("STATE", "ST1101")}");
            Assert.Equal(ids[0], (int)approved["items"].Single()["ID"]);
        }

        [Fact]
        public async Task VouchersForManager()
        {
            var client = await _api.SignIn();
            Assert.Contains("PF1101-MMX-82/83", Values((await Get(client, "api/getPerformaListForBM?prefix=PF&currentPage=1&maxResultCount=0"))["items"], "VCHRNO"));
            string openings = "api/getDistributorwiseOpeningVoucher/PA1104?currentPage=1&maxResultCount=10";
            Assert.Equal(new[] { "OP1101-MMX-82/83", "OP1102-MMX-82/83" }, Values((await Get(client, openings))["items"], "VCHRNO"));

            Assert.Equal("ok", (string)(await Post(client, "api/approveOpeningVoucher", new { VchrNo = "OP1101-MMX-82/83" }))["status"]);
            // After OP1101 is approved, the flags follow the same voucher order: 1 for OP1101, 0
            // for OP1102.
            Assert.Equal(new[] { 1, 0 }, (await Get(client, openings))["items"].Select(v => (int)v["APPROVED"]));
            // An empty object carries no VchrNo, so the route answers 400.
            var noNumber = await ApiFixture.Send(client, HttpMethod.Post, "api/approveOpeningVoucher", new { });
            Assert.Equal((HttpStatusCode.BadRequest, "Voucher number is required."), (noNumber.status, (string)noNumber.body));
        }

        [Fact]
        public async Task ItemLookups()
        {
            var client = await _api.SignIn();
            var counts = await Get(client, "api/getVchrCountandStock?MCODE=M001");
            Assert.True((int)counts["VOUCHERS"] > 0 && (decimal)counts["STOCK"] > 0);
            Assert.Equal(2099, ((DateTime)(await Get(client, "api/getExpiryDate?MFGDATE=2025-01-01&mcode=M001"))["result"]["EXPDATE"]).Year);
            Assert.Equal("B002", (string)(await Get(client, "api/getolderMcodeBatchforCalnevio?mcode=M001"))["result"]["BATCHCODE"]);
            // Without the mcode parameter the route answers 400.
            Assert.Equal(HttpStatusCode.BadRequest, (await ApiFixture.Send(client, HttpMethod.Get, "api/getolderMcodeBatchforCalnevio")).status);
        }

        [Fact]
        public async Task BillingLookups()
        {
            var client = await _api.SignIn();
            // These routes sit outside api/ and end in .json. The result is itself JSON text, so
            // it is parsed again with JArray.Parse.
            var prices = await Post(client, "GetPriceList.json", new { mcode = "M001", batchcode = "B001" });
            Assert.Equal(450m, (decimal)JArray.Parse((string)prices["result"]).Single()["SRATE"]);
            // A JSON null body still answers 200, because Post asserts that; the failure shows
            // only as status "error" in the body.
            Assert.Equal("error", (string)(await Post(client, "GetPriceList.json", "null"))["status"]);

            Assert.Equal(new[] { "PF1101-MMX-82/83" }, (await Post(client, "checkForceClosedVoucher.json", new { VoucherType = "PERFORMAINVOICE" }))["result"].Values<string>());
            Assert.Equal("error", (string)(await Post(client, "checkForceClosedVoucher.json", "null"))["status"]);

            // The body is a list of item and batch pairs; the one pair here must report a stock of
            // 5.
            Assert.Equal(5m, (decimal)(await Post(client, "GetStockofItem.json", new[] { new { MCODE = "M001", BATCH = "B002" } }))["result"].Single()["STOCK"]);
        }

        [Fact]
        public async Task BranchTransfers()
        {
            var client = await _api.SignIn();
            // A transfer-in of TI2-MMX-82/83 is refused with 400 "Invalid voucher".
            var transferIn = await ApiFixture.Send(client, HttpMethod.Post, "saveSingleVoucherByTransferIn", new { VCHRNO = "TI2-MMX-82/83" });
            Assert.Equal((HttpStatusCode.BadRequest, "Invalid voucher"), (transferIn.status, (string)transferIn.body));

            // The voucher number travels in the query as data.VCHRNO. It is escaped because it
            // contains a slash, and the route reports it as already synced.
            var synced = await Post(client, "SyncBranchTransferOut?mode=add&data.VCHRNO=" + Uri.EscapeDataString("TI2-MMX-82/83"), null);
            Assert.Equal(("ok", "TI2-MMX-82/83 already synced"), ((string)synced["status"], (string)synced["result"]));
            // With no parameters the route still answers 200, but with status "error".
            Assert.Equal("error", (string)(await Post(client, "SyncBranchTransferOut", null))["status"]);
        }
    }
}
