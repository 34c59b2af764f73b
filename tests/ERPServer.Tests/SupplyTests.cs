/*
 * Exercises the supply-side routes against seeded documents and documents that the tests create
 * themselves: branch proformas (list, read, approve, reject, cancel), head-office orders and
 * invoices, SAP and mobile orders, offline-sync forwarding, indents, consumptions, item prices,
 * settlements, free stock, dispatch and GRNs. Each test signs in through the shared fixture and
 * calls the Post and Get helpers, which return the status with the parsed body. Page builds the
 * query that the paged routes expect. Tests that create rows tag them with a fresh GUID remark so
 * counts cover only that run, and the price test restores the shared item's prices in a finally
 * block.
 */
using System.Net;
using System.Net.Sockets;
using System.Text;
using ClosedXML.Excel;
using Newtonsoft.Json;
using Newtonsoft.Json.Linq;
using Xunit;

namespace ERPServer.Tests
{
    /// <summary>
    /// Branch proformas, HO orders and invoices, mobile orders, offline sync, indents, dispatch and
    /// GRNs, consumption, item prices, stock settlements and free stock.
    /// </summary>
    [Collection("api")]
    public class SupplyTests
    {
        private readonly ApiFixture _api;

        public SupplyTests(ApiFixture api)
        {
            _api = api;
        }

        /// <summary>
        /// Passes the body object through as it is and returns the status with the parsed body, so
        /// refusals (400) can be asserted next to normal answers.
        /// </summary>
        private static Task<(HttpStatusCode status, JToken body)> Post(HttpClient client, string route, object body) => ApiFixture.Send(client, HttpMethod.Post, route, body);

        private static Task<(HttpStatusCode status, JToken body)> Get(HttpClient client, string route) => ApiFixture.Send(client, HttpMethod.Get, route);

        /// <summary>
        /// Appends page 1 of size 10 to the route. Filters are serialised to JSON and escaped, and
        /// a null becomes an empty value. The sort text is inserted exactly as given.
        /// </summary>
        private static string Page(string route, object filters = null, string sort = "") =>
            $"{route}?currentPage=1&maxResultCount=10&sort={sort}&filters={Uri.EscapeDataString(filters == null ? "" : JsonConvert.SerializeObject(filters))}";

        /// <summary>
        /// Binding to port 0 makes the system pick an unused loopback port. The listener is stopped
        /// once the number is read, so the port is free for the caller to use.
        /// </summary>
        private static int FreePort()
        {
            var listener = new TcpListener(IPAddress.Loopback, 0);
            listener.Start();
            int port = ((IPEndPoint)listener.LocalEndpoint).Port;
            listener.Stop();
            return port;
        }

        [Fact]
        public async Task ProformasAreListedReadApprovedRejectedAndCancelled()
        {
            var client = await _api.SignIn();
            var list = (await Get(client, "api/getAllHOPerformaInvoiceList")).body;
            Assert.Contains("PP2-B001-82/83", list.Select(p => (string)p["VCHRNO"]));
            Assert.Equal("Lakeside Branch", (string)list.First(p => (string)p["VCHRNO"] == "PP1-B001-82/83")["BRANCHNAME"]);
            // Filtered to COMPANYID B001 and sorted by VCHRNO, the first row is PP1.
            var page = (await Get(client, Page("api/getAllHOPerformaInvoicePagedList", new[] { new { field = "COMPANYID", value = "B001" } }, "VCHRNO"))).body;
            Assert.Equal("PP1-B001-82/83", (string)page["items"][0]["VCHRNO"]);

            // The voucher number goes straight into the query string with its slash, and the
            // result carries its product lines in ProdList.
            var invoice = await Get(client, "api/getHOPerformaInvoice?voucherNo=PP1-B001-82/83");
            Assert.Equal("ok", (string)invoice.body["status"]);
            Assert.Equal(2m, (decimal)invoice.body["result"]["ProdList"][0]["QUANTITY"]);
            var unknown = await Get(client, "api/getHOPerformaInvoice?voucherNo=PP9-NONE");
            Assert.Equal((HttpStatusCode.BadRequest, "Performa invoice not found"), (unknown.status, (string)unknown.body));

            // Approval is a GET carrying the voucher and remarks, and it answers with a bare
            // message.
            Assert.Equal("Performa invoice approved", (string)(await Get(client, "api/ApproveHOPerformaInvoice?voucherNo=PP1-B001-82/83&remarks=fine")).body);
            var approved = (await Get(client, Page("api/getApprovedHOPerformaInvoicePagedList"))).body;
            // The approved page must hold exactly PP1, which shows that approval moved only that
            // proforma.
            Assert.Equal(new[] { "PP1-B001-82/83" }, approved["items"].Select(p => (string)p["VCHRNO"]));
            // A companyid that does not own PP2 is refused. PP2 stays open, so the rejection right
            // after it still succeeds.
            Assert.Equal(HttpStatusCode.BadRequest, (await Get(client, "api/RejectHOPerformaInvoice?voucherNo=PP2-B001-82/83&remarks=no&companyid=B999")).status);
            Assert.Equal("Performa invoice rejected", (string)(await Get(client, "api/RejectHOPerformaInvoice?voucherNo=PP2-B001-82/83&remarks=short&companyid=B001")).body);
            Assert.Equal("REJECTED", (string)(await Get(client, "api/getHOPerformaInvoice?voucherNo=PP2-B001-82/83")).body["result"]["STATUS"]);

            // Cancelling sends VCHRNO and REMARKS at the top level. The read that follows expects
            // the status to have become CANCELLED.
            Assert.Equal("Invoice cancelled", (string)(await Post(client, "api/cancelInvoice", new { VCHRNO = "PP2-B001-82/83", REMARKS = "duplicate" })).body["result"]);
            Assert.Equal("CANCELLED", (string)(await Get(client, "api/getHOPerformaInvoice?voucherNo=PP2-B001-82/83")).body["result"]["STATUS"]);
            // Cancelling an unknown voucher, sent without remarks, is refused with 400.
            Assert.Equal(HttpStatusCode.BadRequest, (await Post(client, "api/cancelInvoice", new { VCHRNO = "TI404" })).status);
        }

        [Fact]
        public async Task HeadOfficeAndMobileDocumentsArePagedAndRead()
        {
            var client = await _api.SignIn();
            Assert.Contains("SO1-B001-82/83", (await Get(client, Page("api/getAllHOPurchaseOrderPagedList"))).body["items"].Select(o => (string)o["VCHRNO"]));
            // A head-office order is read with both the voucher and the company it came from. The
            // same voucher with B002 is refused.
            var order = (await Get(client, "api/getHOPurchaseOrder?voucherNo=SO1-B001-82/83&fromcompanyid=B001")).body;
            Assert.Equal("Green Tea 500g", (string)order["result"]["ProdList"][0]["DESCA"]);
            Assert.Equal(HttpStatusCode.BadRequest, (await Get(client, "api/getHOPurchaseOrder?voucherNo=SO1-B001-82/83&fromcompanyid=B002")).status);

            Assert.Equal("TI1-HO-82/83", (string)(await Get(client, Page("api/getAllHOTaxInvoicePagedList"))).body["items"][0]["VCHRNO"]);
            Assert.Equal(4000m, (decimal)(await Get(client, "api/getHOTaxInvoiceDetail?voucherNo=TI1-HO-82/83&fromcompanyid=HO01")).body["result"]["ProdList"][0]["AMOUNT"]);

            // Only the seeded SAP invoice is checked. Its Lines count of 2 matches the two batches
            // that the detail route returns in order.
            var sap = (await Get(client, Page("api/getAllSAPProductMasterPagedList"))).body["items"].Single(i => (string)i["InvoiceNo"] == "SAP9001");
            Assert.Equal(2, (int)sap["Lines"]);
            Assert.Equal(new[] { "S-01", "S-02" }, (await Get(client, "api/getSAPProductMasterDetail?voucherNo=SAP9001")).body["result"].Select(l => (string)l["Batch"]));

            Assert.Contains("SO1-B001-82/83", (await Get(client, Page("api/getPurchaseOrderFromMobilePagedList"))).body["items"].Select(o => (string)o["VCHRNO"]));
            // Only dates from 1 to 10 January match the one seeded mobile order. A later range
            // returns an empty list.
            Assert.Single((await Get(client, "api/getMobileOrderFilteredDateWise?From=2026-01-01&To=2026-01-10")).body);
            Assert.Empty((await Get(client, "api/getMobileOrderFilteredDateWise?From=2026-01-11&To=2026-01-31")).body);
            Assert.Equal(5m, (decimal)(await Get(client, "api/getPurchaseOrderFromMobileApi?orderid=SO1-B001-82/83&orderfrom=MOBILE")).body["result"]["ProdList"][0]["QUANTITY"]);
            // No order-sync address is set, so nothing is called.
            Assert.Equal(HttpStatusCode.BadRequest, (await Get(client, "api/getRetailerDetailsFromMobileApi")).status);
        }

        [Fact]
        public async Task OfflineSyncCallsTheServiceAtTheGivenBase()
        {
            var client = await _api.SignIn();
            int port = FreePort();
            // A local HTTP listener stands in for the sync service. It answers one request with
            // JSON that echoes the path the request reached.
            using var listener = new HttpListener();
            listener.Prefixes.Add($"http://127.0.0.1:{port}/");
            listener.Start();
            // The listener answers in the background while the sync call is made, so the server's
            // outgoing request finds it ready.
            var served = Task.Run(async () =>
            {
                var context = await listener.GetContextAsync();
                byte[] answer = Encoding.UTF8.GetBytes("{\"path\":\"" + context.Request.Url.AbsolutePath + "\"}");
                await context.Response.OutputStream.WriteAsync(answer);
                context.Response.Close();
            });
            // The body is a one-element array holding a base URL that ends in "posdownload".
            var sync = await Post(client, "api/syncforofflinedownloaditems", new[] { $"http://127.0.0.1:{port}/" + "posdownload" });
            // Awaiting the listener task means the single request has been fully answered before
            // anything is asserted.
            await served;
            Assert.Equal(HttpStatusCode.OK, sync.status);
            // "result" holds the service's reply as text, so it is parsed again. The echoed path
            // shows the call reached /offlinesync/api/downloaditems at that host and port, not a
            // path under posdownload.
            Assert.Equal("/offlinesync/api/downloaditems", (string)JObject.Parse((string)sync.body["result"])["path"]);

            // A fresh free port has no listener, so the call fails, and the 400 body starts with
            // the URL it tried.
            var refused = await Post(client, "api/syncforofflineuploadsales", new[] { $"http://127.0.0.1:{FreePort()}/" + "posdownload" });
            Assert.Equal(HttpStatusCode.BadRequest, refused.status);
            Assert.StartsWith("http://127.0.0.1:", (string)refused.body);
            // A body that is an object rather than an array of URLs is refused.
            Assert.Equal(HttpStatusCode.BadRequest, (await Post(client, "api/syncforofflinedownloadschemes", new { url = "x" })).status);
            // The port still has a listener, but the host name "localhost" is refused with a
            // message naming OfflineSyncHosts, so the host name is checked against that setting.
            var elsewhere = await Post(client, "api/syncforofflinedownloadaccount", new[] { $"http://localhost:{port}/" + "posdownload" });
            Assert.Equal(HttpStatusCode.BadRequest, elsewhere.status);
            Assert.Contains("OfflineSyncHosts", (string)elsewhere.body);
        }

        [Fact]
        public async Task IndentsAreSavedListedAndRead()
        {
            var client = await _api.SignIn();
            // The unique remark tags this run's indents, so counts ignore indents saved earlier or
            // by other tests.
            string remark = "indent " + Guid.NewGuid().ToString("N");
            var first = await Post(client, "api/saveIndent", new { mode = "add", data = new { TRNDATE = "2026-01-15", WAREHOUSE = "Main Store", REMARKS = remark, ProdList = new[] { new { MCODE = "M001", QUANTITY = 4, UNIT = "PCS" } } } });
            var second = await Post(client, "api/saveIndent", new { mode = "add", data = new { TRNDATE = "2026-01-16", WAREHOUSE = "Main Store", REMARKS = remark, ProdList = new[] { new { MCODE = "M001", QUANTITY = 6, UNIT = "PCS" } } } });
            Assert.Equal("Indent saved", (string)first.body["result"]);
            // The second save returns the generated voucher number in "result2". It must match the
            // IN…-MMX-82/83 pattern and is then used as the filter and read key.
            string vchrno = (string)second.body["result2"];
            Assert.Matches("^IN[0-9]+-MMX-82/83$", vchrno);
            // A save with no mode and no product lines is refused.
            Assert.Equal(HttpStatusCode.BadRequest, (await Post(client, "api/saveIndent", new { data = new { REMARKS = remark } })).status);

            Assert.Equal(2, (await Get(client, "api/getAllIndent")).body.Count(i => (string)i["REMARKS"] == remark));
            var page = (await Get(client, Page("api/getAllIndentPagedListForPO", new[] { new { field = "VCHRNO", value = vchrno } }))).body;
            // Filtering the PO page by the second voucher gives its line: Green Tea 500g with
            // quantity 6, as saved.
            Assert.Equal(("Green Tea 500g", 6m), ((string)page["items"][0]["DESCA"], (decimal)page["items"][0]["QUANTITY"]));
            var indent = (await Post(client, "api/getIndent", new { data = new { VCHRNO = vchrno } })).body;
            Assert.Equal("2026-01-16", ((DateTime)indent["result"]["TRNDATE"]).ToString("yyyy-MM-dd"));
            // VCHRNO is sent at the top level rather than inside data, and an unknown number
            // answers "Indent not found" as a bare string.
            Assert.Equal("Indent not found", (string)(await Post(client, "api/getIndent", new { VCHRNO = "IN0-NONE" })).body);
        }

        [Fact]
        public async Task ConsumptionsAreCheckedSavedListedAndRead()
        {
            var client = await _api.SignIn();
            // A date inside the fiscal year answers true. A date outside it answers with a message
            // instead.
            Assert.True((bool)(await Post(client, "api/checkConsumptionEntryDate", new { TRNDATE = "2026-02-01" })).body);
            Assert.Equal("The date is outside the fiscal year", (string)(await Post(client, "api/checkConsumptionEntryDate", new { TRNDATE = "2027-02-01" })).body);

            string remark = "used " + Guid.NewGuid().ToString("N");
            var saved = new List<string>();
            // Two consumptions are saved on consecutive days with the same unique remark. Their
            // voucher numbers are kept in order.
            foreach (var day in new[] { "2026-02-03", "2026-02-04" })
            {
                var answer = await Post(client, "api/saveConsumption", new { mode = "add", data = new { TRNDATE = day, WAREHOUSE = "Main Store", REMARKS = remark, ProdList = new[] { new { MCODE = "M001", QUANTITY = 1, UNIT = "PCS", RATE = 450, AMOUNT = 450 } } } });
                saved.Add((string)answer.body["result2"]);
            }
            // The range covers only 4 February, so the second consumption is listed and the first
            // is not.
            var listed = (await Post(client, "api/getConsumptionEntryList", new { FROMDATE = "2026-02-04", TODATE = "2026-02-04" })).body;
            Assert.Contains(saved[1], listed.Select(c => (string)c["VCHRNO"]));
            Assert.DoesNotContain(saved[0], listed.Select(c => (string)c["VCHRNO"]));
            Assert.Equal(2, (await Get(client, "api/getAllConsumption")).body.Count(c => (string)c["REMARKS"] == remark));
            // The first consumption's line comes back with the AMOUNT of 450 that it was saved
            // with.
            Assert.Equal(450m, (decimal)(await Post(client, "api/getConsumptionFromID", new { data = new { VCHRNO = saved[0] } })).body["result"]["ProdList"][0]["AMOUNT"]);
            Assert.Equal(HttpStatusCode.BadRequest, (await Post(client, "api/getConsumptionFromID", new { data = new { VCHRNO = "CN0-NONE" } })).status);
        }

        [Fact]
        public async Task ItemsBranchesAndPriceChanges()
        {
            var client = await _api.SignIn();
            // This GET also carries an empty JSON object as its body.
            Assert.Contains("M001", (await ApiFixture.Send(client, HttpMethod.Get, "api/getAllMcodeNAME", new { })).body.Select(i => (string)i["MCODE"]));
            Assert.Equal("Green Tea 500g", (string)(await Get(client, Page("api/getAllMenuItemPaged", new[] { new { field = "MCODE", value = "M001" } }))).body["items"][0]["DESCA"]);
            Assert.Contains("Lakeside Branch", (await Get(client, Page("api/getAllBranchListPaged"))).body["items"].Select(b => (string)b["NAME"]));

            // The item's current prices are read before any change so the finally block can put
            // them back.
            var before = (await Get(client, "api/getItemDetailForPriceChang?mCode=M001")).body["result"];
            // The price change is wrapped in try/finally, so item M001, which other tests read,
            // gets its old RATE_A and MRP back even if an assert fails.
            try
            {
                Assert.Equal("Item price changed", (string)(await Post(client, "api/addItemPrice", new { data = new { MCODE = "M001", RATE_A = 470, MRP = 520 } })).body["result"]);
                Assert.Equal(470m, (decimal)(await Get(client, "api/getItemDetailForPriceChang?mCode=M001")).body["result"]["RATE_A"]);
                Assert.Equal(520m, (decimal)(await Get(client, Page("api/getAllMenuItemPricePaged", new[] { new { field = "MCODE", value = "M001" } }))).body["items"][0]["MRP"]);
            }
            finally
            {
                await Post(client, "api/addItemPrice", new { data = new { MCODE = "M001", RATE_A = (decimal)before["RATE_A"], MRP = (decimal)before["MRP"] } });
            }
            // Changing the price of an unknown item is refused, and so is reading its price
            // details.
            Assert.Equal(HttpStatusCode.BadRequest, (await Post(client, "api/addItemPrice", new { data = new { MCODE = "NONE", RATE_A = 1 } })).status);
            Assert.Equal(HttpStatusCode.BadRequest, (await Get(client, "api/getItemDetailForPriceChang?mCode=NONE")).status);
        }

        [Fact]
        public async Task SettlementsFreeStockDispatchAndGrn()
        {
            var client = await _api.SignIn();
            Assert.Contains("SS1-MMX-82/83", (await Get(client, "api/getAllSettlement")).body.Select(s => (string)s["VCHRNO"]));
            Assert.Contains("Damage write-off", (await Get(client, "api/getSettlementMode")).body.Select(m => (string)m["MODENAME"]));

            Assert.Contains("B-01", (await Get(client, "api/getAllFreeStockList")).body.Select(f => (string)f["BATCH"]));
            // FREEQTY_IN comes back as the text "12", not a number, so it is compared as a string.
            Assert.Equal("12", (string)(await Post(client, "api/getFreeStockMaster", new { MCODE = "M001" })).body["result"][0]["FREEQTY_IN"]);
            Assert.Equal(HttpStatusCode.BadRequest, (await Post(client, "api/getFreeStockMaster", new { MCODE = "NONE" })).status);
            // The Excel route is posted with no content, and its stream is opened as a workbook.
            var excel = await client.PostAsync("api/getFreeListExcel", null);
            // On the "header" sheet, row 2, column 3 holds the batch of the seeded free-stock row.
            using (var book = new XLWorkbook(await excel.Content.ReadAsStreamAsync()))
                Assert.Equal("B-01", book.Worksheet("header").Cell(2, 3).GetString());

            var dispatch = (await Post(client, "api/getDispatchList", new { FROMDATE = "2019-08-01", TODATE = "2019-08-01" })).body["result"];
            Assert.Contains("TI1-MMX-019/20", dispatch.Select(d => (string)d["VCHRNO"]));
            Assert.Equal(3m, (decimal)(await Post(client, "api/getDeliveryProdList", new { VCHRNO = "TI1-MMX-019/20" })).body["result"][0]["QUANTITY"]);
            // A sales document is identified by voucher, division and PhiscalID together. The same
            // key is reused for the reads below.
            var key = new { VCHRNO = "TI1-MMX-019/20", DIVISION = "MMX", PhiscalID = "019/20" };
            Assert.Equal(1350m, (decimal)(await Post(client, "api/getTrnMain", key)).body["result"]["NETAMNT"]);
            // Keeping the voucher and division but changing PhiscalID finds nothing and is
            // refused.
            Assert.Equal(HttpStatusCode.BadRequest, (await Post(client, "api/getTrnMain", new { key.VCHRNO, key.DIVISION, PhiscalID = "81/82" })).status);
            // The warranty route takes an array of document keys, not a single key.
            Assert.Equal("M001", (string)(await Post(client, "api/getWarrentyProdList", new[] { key })).body["result"][0]["MCODE"]);
            Assert.Equal("ok", (string)(await Post(client, "api/getSalesModeList", new { })).body["status"]);

            Assert.Contains("GR1-MMX-81/82", (await Post(client, "api/getGRNList", new { })).body["result"].Select(g => (string)g["VCHRNO"]));
            // This route answers with the array of lines directly, not wrapped in "result".
            Assert.Equal(10m, (decimal)(await Post(client, "api/getGRNItemDetail", new { VCHRNO = "GR1-MMX-81/82" })).body[0]["QUANTITY"]);
        }
    }
}
