/*
 * Checks the shared look-up routes against seeded items, batches and invoices, with each test
 * signing in through the fixture. Get goes through ApiFixture.Ok and so fails on any answer that
 * is not 200, while Post keeps only the body, so errors sent that way are checked through their
 * status field; where the code itself matters, tests call ApiFixture.Send directly. Many expected
 * numbers are derived from the seed, for example an item stock of 13, which is B001's 8 plus
 * B002's 5. The day-end and repair calls change data in the shared database, so their answers
 * depend on what earlier calls in the run left behind.
 */
using System.Net;
using Newtonsoft.Json.Linq;
using Xunit;

namespace ERPServer.Tests
{
    /// <summary>
    /// CommonController: the shared look-ups over the seed of company.stock.sql (M001 with
    /// the unit BOX, batches B001 (8 in stock) and B002 (5, expired), the invoices PI2, TI2 and CI1).
    /// </summary>
    [Collection("api")]
    public class CommonLookupTests
    {
        /// <summary>
        /// The sales invoice number used by the edit, barcode, order and reversal look-ups; it
        /// contains slashes, so it is passed through Uri.EscapeDataString wherever it goes into a
        /// query string.
        /// </summary>
        private const string Sale = "TI2-MMX-82/83";
        private readonly ApiFixture _api;

        public CommonLookupTests(ApiFixture api)
        {
            _api = api;
        }

        /// <summary>
        /// Any answer other than 200 fails the test, with the answer text as the assertion message.
        /// </summary>
        private static Task<JToken> Get(HttpClient client, string route) => ApiFixture.Ok(client, HttpMethod.Get, route);

        /// <summary>
        /// The status is dropped, so callers judge the answer only by its body, for example its
        /// status field.
        /// </summary>
        private static async Task<JToken> Post(HttpClient client, string route, object body)
        {
            return (await ApiFixture.Send(client, HttpMethod.Post, route, body)).body;
        }

        [Fact]
        public async Task VouchersByType()
        {
            var client = await _api.SignIn();
            // A GET that carries a JSON body, since Send attaches content whenever a body is
            // given; mode query must list only check-in vouchers, each typed CHECKIN_INVOICE.
            var checkIns = (await ApiFixture.Send(client, HttpMethod.Get, "api/queryTrnMainList", new { mode = "query" })).body["result"];
            Assert.Contains("CI1-MMX-82/83", checkIns.Select(v => (string)v["VCHRNO"]));
            Assert.All(checkIns, v => Assert.Equal("CHECKIN_INVOICE", (string)v["VoucherType"]));
            // Any other mode is refused with 400 and the text "invalid mode"; the tuple checks the
            // status and the text in one assertion.
            var other = await ApiFixture.Send(client, HttpMethod.Get, "api/queryTrnMainList", new { mode = "list" });
            Assert.Equal((HttpStatusCode.BadRequest, "invalid mode"), (other.status, (string)other.body));

            Assert.Contains(Sale, (await Get(client, "api/getTrnMainOrderedList/TI")).Select(v => (string)v["VCHRNO"]));
            // An unknown type code gets the same 400 "invalid mode" refusal as a bad mode.
            var unknown = await ApiFixture.Send(client, HttpMethod.Get, "api/getTrnMainOrderedList/XX");
            Assert.Equal((HttpStatusCode.BadRequest, "invalid mode"), (unknown.status, (string)unknown.body));

            Assert.Contains("Cash", (await Get(client, "api/gettransactionmodes"))["result"].Select(m => (string)m["MODENAME"]));
            Assert.Equal("valid", (string)(await Get(client, "api/checkLogin"))["result"]);
            Assert.Equal("Sales Invoice", (string)(await Post(client, "api/getVoucherTypeList", new { voucherType = 1 }))[0]["NAME"]);
            // The string "null" is sent as the JSON text itself, because Send passes strings
            // through unchanged, so the route sees a null body and answers 400 "Invalid body".
            var noBody = await ApiFixture.Send(client, HttpMethod.Post, "api/getVoucherTypeList", "null");
            Assert.Equal((HttpStatusCode.BadRequest, "Invalid body"), (noBody.status, (string)noBody.body));
            Assert.Contains("M001", (await Post(client, "api/getLoadOpening", new { }))["result"].Select(o => (string)o["MCODE"]));
        }

        [Fact]
        public async Task ItemUnitsAndPrices()
        {
            var client = await _api.SignIn();
            Assert.Equal("BOX", (string)(await Get(client, "api/getAltUnitsOfItem/M001"))["result"].Single()["ALTUNIT"]);
            // The base unit PCS must come before the alternative unit BOX, because Assert.Equal
            // compares in order.
            Assert.Equal(new[] { "PCS", "BOX" }, (await Get(client, "api/getAllUnitsOfItem/M001"))["result"].Select(u => (string)u["ALTUNIT"]));
            var prices = (await Get(client, "api/getAllSellingPirceOfItem/M001"))["result"];
            // One assertion checks both the item's list rate and the number of batch entries,
            // which is one for each seeded batch.
            Assert.Equal((450m, 2), ((decimal)prices["item"]["RATE_A"], prices["batches"].Count()));
            Assert.Equal(440m, (decimal)(await Get(client, "api/getRateGroupWiseRATE?mcode=M001&division=MMX"))["result"].Single()["RATE"]);

            // The warehouse name contains a space, which is sent as %20.
            var batches = (await Get(client, "api/getProuductMultiplePriceBatchWise?mcode=M001&warehouse=Main%20Store"))["result"];
            Assert.Equal(8m, (decimal)batches.Single(b => (string)b["BATCH"] == "B001")["STOCK"]);
            Assert.Equal("BC0002", (string)(await Get(client, "api/getProuductMultiplePriceBatchWise?mcode=M001&barcode=BC0002"))["result"].Single()["BC"]);
            // While the sale is being edited, B001 shows 10 rather than 8: the 2 that the reversal
            // look-up below reports for this sale are counted back into stock (8 + 2).
            var inEdit = (await Get(client, $"api/getPrductMultiplePriceInEdit?mcode=M001&VCHRNO={Uri.EscapeDataString(Sale)}&warehouse=Main%20Store"))["result"];
            Assert.Equal(10m, (decimal)inEdit.Single(b => (string)b["BATCH"] == "B001")["STOCK"]);
            // One row per page, with the minus in -ID expected to sort by ID descending, so the
            // first row is B002 while totalCount still counts both batches.
            var page = await Get(client, "api/getBatchwisePurchaseRatePagedList/M001/PI?currentPage=1&maxResultCount=1&sort=-ID");
            Assert.Equal((2, "B002"), ((int)page["totalCount"], (string)page["items"][0]["BATCHCODE"]));
            Assert.Equal("Buy 10 get 1", (string)(await Get(client, "api/GetSchemeWithBatch/M001/MMX/BR01"))["result"].Single(b => (string)b["BATCH"] == "B001")["SCHEME"]);

            var purchase = await Post(client, "api/getBatchwisePurchaseRate", new { mcode = "M001" });
            // The result arrives as JSON text inside a string field and is parsed again here,
            // because Read unwraps only a body whose top-level token is a string; B001's 400 must
            // come before B002's 380.
            Assert.Equal(new[] { 400m, 380m }, JToken.Parse((string)purchase["result"]).Select(r => (decimal)r["PRATE"]));
            // A null body is reported through the status field "error"; the status code is not
            // looked at here, because Post drops it.
            Assert.Equal("error", (string)(await Post(client, "api/getBatchwisePurchaseRate", "null"))["status"]);
            var discount = await Post(client, "api/getItemRealtedDiscount", new { data = new { MCODE = "M001", CUSTID = "PA001", AMOUNT = 900, QUANTITY = 2, UNIT = "PCS" } });
            Assert.Equal(90m, (decimal)discount["result"]["DISCOUNT"]);
        }

        [Fact]
        public async Task BatchesAndStock()
        {
            var client = await _api.SignIn();
            // 13 is the stock across both batches, 8 plus 5.
            Assert.Equal(13m, (decimal)(await Get(client, "api/getitemstock/M001"))["result"].Single()["STOCK"]);
            Assert.Equal(380m, (decimal)(await Get(client, "api/getBatchWiseOPPreviousItemInfo/M001/B002"))["result"]["COSTPRICE"]);
            // An unknown batch is refused with 400, so Send is used here instead of Get, which
            // would fail the test.
            Assert.Equal(HttpStatusCode.BadRequest, (await ApiFixture.Send(client, HttpMethod.Get, "api/getBatchWiseOPPreviousItemInfo/M001/B009")).status);
            // For this date only BATCHID 2 of M001 is expected among the stock rows.
            Assert.Equal(new[] { 2 }, (await Get(client, "api/getStock/2025-08-03"))["result"].Where(s => (string)s["MCODE"] == "M001").Select(s => (int)s["BATCHID"]));
            Assert.True((bool)(await Get(client, "api/checkstocktransaction/M001/B002"))["result"]);

            // Unfiltered, both batches are listed; the next calls narrow the list, with
            // onlynonexpireditem dropping the expired B002 and a warehouse list holding only
            // damage leaving nothing.
            Assert.Equal(2, (await Post(client, "api/getBatchListOfItem", new { mcode = "M001" }))["result"].Count());
            Assert.Equal("B001", (string)(await Post(client, "api/getBatchListOfItem", new { mcode = "M001", onlynonexpireditem = true }))["result"].Single()["BATCH"]);
            Assert.Empty((await Post(client, "api/getBatchListOfItem", new { mcode = "M001", warehouses = new[] { "damage" } }))["result"]);
            // A barcode given without an mcode is answered with status "error".
            Assert.Equal("error", (string)(await Post(client, "api/getBatchListOfItem", new { barcode = "BC0001" }))["status"]);
            // The body is an array of item and batch pairs; B002 on its own gives its stock of 5.
            Assert.Equal(5m, (decimal)(await Post(client, "api/getProductDetailsListOfItem", new[] { new { MCODE = "M001", BATCH = "B002" } }))["result"].Single()["STOCK"]);
            Assert.Equal("error", (string)(await Post(client, "api/getProductDetailsListOfItem", "null"))["status"]);
        }

        [Fact]
        public async Task ItemPickListsAndBarcodes()
        {
            var client = await _api.SignIn();
            // The same MCODE filter, escaped for the URL, is reused by both paged item lists
            // below.
            string m001 = Uri.EscapeDataString("[{\"field\":\"MCODE\",\"value\":\"M001\"}]");
            var items = await Get(client, "api/getMenuItemsPagedList?currentPage=1&maxResultCount=10&filters=" + m001);
            Assert.Equal(13m, (decimal)items["items"].Single()["STOCK"]);
            // These calls differ only in their path segments: with all and SUP01, M001 appears
            // with its 13 in stock, while SUP99 in the same positions returns nothing.
            var inStock = await Get(client, "api/getMenuitemWithStockPagedList/1/0/all/TI/Main%20Store/SUP01?currentPage=1&maxResultCount=10&filters=" + m001);
            Assert.Equal(13m, (decimal)inStock["items"].Single()["STOCK"]);
            Assert.Equal(0, (int)(await Get(client, "api/getMenuitemWithStockPagedList/1/0/SUP99/TI/Main%20Store/SUP99?currentPage=1&maxResultCount=10&filters=" + m001))["totalCount"]);
            var bought = await Get(client, "api/getMenuitemFromProdForReturnPagedList?currentPage=1&maxResultCount=10&billTo=Tea%20Estate");
            // B001 is listed with the 10 bought from Tea Estate, the quantity of the purchase
            // rather than the 8 left in stock.
            Assert.Equal(10m, (decimal)bought["items"].Single(i => (string)i["BATCH"] == "B001")["QUANTITY"]);
            var moved = await Get(client, "api/getMenuitemFromProdForIssueReturnPagedList/Main%20Store?currentPage=1&maxResultCount=10");
            Assert.Contains("B002", moved["items"].Select(i => (string)i["BATCH"]));
            Assert.Equal(13m, (decimal)(await Post(client, "api/getItemDetailFromCode", new { mcode = "M001", supcode = "all", warehouse = "Main Store" }))["result"]["STOCK"]);
            // Without supcode and warehouse the route refuses with 400.
            var noSupplier = await ApiFixture.Send(client, HttpMethod.Post, "api/getItemDetailFromCode", new { mcode = "M001" });
            Assert.Equal(HttpStatusCode.BadRequest, noSupplier.status);
            Assert.Contains("M001", (await Post(client, "api/getItemForPropertySetting", new { MGROUP = "TEA" }))["result"].Select(i => (string)i["MCODE"]));

            // BC0001 already exists in Main Store, so it is reported as a duplicate; a new code
            // without a warehouse passes.
            Assert.Equal("error", (string)(await Get(client, "api/checkDuplicateBarCodeDetail?barCode=BC0001&warehouse=Main%20Store"))["status"]);
            Assert.Equal("ok", (string)(await Get(client, "api/checkDuplicateBarCodeDetail?barCode=NEW-0001"))["status"]);
            Assert.True((bool)(await Get(client, "api/checkBarCodeTransaction/BC0002"))["result"]);
            Assert.Equal("M001", (string)(await Get(client, "api/getMenuitemBarCodeWise?barcode=8900012&showstockqty=0"))["result"].Single()["MCODE"]);
            Assert.Equal("B002", (string)(await Post(client, "api/getItemDetailsFromBarcode", new { barcode = "BC0002" }))["result"]["BATCH"]);
            Assert.Equal("error", (string)(await Post(client, "api/getItemDetailsFromBarcode", new { mcode = "M001" }))["status"]);
            // Against the same reference bill, BC0001 is accepted for return and BC0002 is
            // refused.
            Assert.Equal("ok", (string)(await Post(client, "api/checkBarcodeForSalesReturn", new { barCode = "BC0001", Refbill = Sale }))["status"]);
            Assert.Equal("error", (string)(await Post(client, "api/checkBarcodeForSalesReturn", new { barCode = "BC0002", Refbill = Sale }))["status"]);
        }

        [Fact]
        public async Task OrdersReversalsAndTransfers()
        {
            var client = await _api.SignIn();
            // The sale's net amount is 900, which matches the AMOUNT used in the discount check.
            Assert.Equal(900m, (decimal)(await Get(client, "api/GetSODetailForSaleInvoice?voucherNo=" + Uri.EscapeDataString(Sale)))["result"]["main"]["NETAMNT"]);
            Assert.Equal("B001", (string)(await Get(client, "api/getPurchaseOrderForPOCancel?voucherNo=PI2-MMX-82/83"))["result"]["prodList"].Single()["BATCH"]);
            // A voucher number that does not exist is refused with 400.
            Assert.Equal(HttpStatusCode.BadRequest, (await ApiFixture.Send(client, HttpMethod.Get, "api/getPurchaseOrderForPOCancel?voucherNo=PO9")).status);
            Assert.Equal(Sale, (string)(await Post(client, "api/getsalesbillDataFromCentralServer", new { billno = Sale }))["result"]["main"]["VCHRNO"]);
            // Without billno the route answers with status "error".
            Assert.Equal("error", (string)(await Post(client, "api/getsalesbillDataFromCentralServer", new { }))["status"]);
            Assert.Equal(2m, (decimal)(await Post(client, "api/getVoucherForReverse", new { VCHRNO = Sale }))["result"]["prodList"][0]["QUANTITY"]);
            Assert.Equal(10m, (decimal)(await Post(client, "api/getTotalQtyWithReverseDelivery", new { VCHRNO = "PI2-MMX-82/83" }))["result"].Single()["QUANTITY"]);
            // The central server is this database in the tests: there is nothing to take in or send.
            Assert.Equal("0 sales vouchers imported", (string)await Post(client, "api/importSales", new { }));
            // This voucher is already marked as synced, so the answer is its number followed by
            // "already synced"; the next call, sent without data, is refused with 400.
            Assert.Equal(Sale + " already synced", (string)await Post(client, "api/syncBranchTransferout", new { mode = "add", data = new { VCHRNO = Sale } }));
            Assert.Equal(HttpStatusCode.BadRequest, (await ApiFixture.Send(client, HttpMethod.Post, "api/syncBranchTransferout", new { mode = "add" })).status);
        }

        [Fact]
        public async Task PickListMasters()
        {
            var client = await _api.SignIn();
            // The mode Card maps to the single account AT01003, and the paged form of the same
            // look-up counts 1.
            Assert.Equal("AT01003", (string)(await Get(client, "api/getpaymentmodelist/Card"))["result"].Single()["ACID"]);
            Assert.Equal(1, (int)(await Get(client, "api/getpaymentmodepagedlist/Card?currentPage=1&maxResultCount=10"))["totalCount"]);
            Assert.Contains("BR02", (await Get(client, "api/getChildbranches"))["result"].Select(b => (string)b["BRANCHID"]));
            Assert.Contains("PCL1", (await Get(client, "api/getActivePCLList"))["result"].Select(p => (string)p["PCL"]));
            Assert.Contains("KTM", (await Get(client, "api/getActiveSalesAreaList"))["result"].Select(a => (string)a["SalesAreaCode"]));
            // No active sales area has the type REGION, even though ZONE exists as a type.
            Assert.Empty((await Get(client, "api/getTypeWiseActiveSalesAreaList/REGION"))["result"]);
            Assert.Contains("ZONE", (await Get(client, "api/getActiveSalesAreaTypeList"))["result"].Select(t => (string)t["SalesAreaTypeCode"]));
            // This route returns the list as the whole body, not inside a result field.
            Assert.Contains("Swift Cargo", (await Get(client, "api/getTransportFromMaster/TI")).Select(t => (string)t["NAME"]));
            Assert.True((bool)(await Get(client, "api/CheckTransport"))["result"]);
        }

        [Fact]
        public async Task DayEndRepairsAndSampleFile()
        {
            var client = await _api.SignIn();
            // The day end for 2026-01-05 must run before the call for the earlier date 2026-01-04,
            // which is then refused with 400 and status "error".
            Assert.Equal("Day end of 2026-01-05 done", (string)(await Post(client, "api/doDayend", new { data = "2026-01-05" }))["result"]);
            var again = await ApiFixture.Send(client, HttpMethod.Post, "api/doDayend", new { data = "2026-01-04" });
            Assert.Equal((HttpStatusCode.BadRequest, "error"), (again.status, (string)again.body["status"]));

            // These repair routes change data; the test checks only their ok status or their
            // closing count message, not the rows they touched.
            Assert.Equal("ok", (string)(await Get(client, "api/fixBatchError/TI"))["status"]);
            Assert.EndsWith("batches converted", (string)(await Get(client, "api/prepareNewBarcodeDetail"))["result"]);
            Assert.EndsWith("items converted", (string)(await Get(client, "api/convertItemBarCodeVaraint"))["result"]);
            Assert.Equal("ok", (string)(await Get(client, "api/fixRepackErrorDetail"))["status"]);

            // The program reads wwwroot in its working directory (002_ERPServerControllers in start.sh).
            string root = AppContext.BaseDirectory;
            while (!Directory.Exists(Path.Combine(root, "002_ERPServerControllers")))
                root = Path.GetDirectoryName(root);
            // The relative wwwroot path resolves against the process's current directory, not the
            // fixture's content root, so the sample file is copied there; overwriting lets the
            // copy succeed when the file is already present.
            Directory.CreateDirectory("wwwroot");
            File.Copy(Path.Combine(root, "002_ERPServerControllers", "wwwroot", "PI.xlsx"), Path.Combine("wwwroot", "PI.xlsx"), true);
            var file = await client.GetAsync("api/downloadSampleFile/PI");
            // Besides the media type, the first byte is checked against the P that begins the
            // copied workbook, so the file's own bytes came back rather than an error text.
            Assert.Equal("application/vnd.ms-excel", file.Content.Headers.ContentType.MediaType);
            Assert.Equal((byte)'P', (await file.Content.ReadAsByteArrayAsync())[0]);
        }
    }
}
