/*
 * Integration tests for the voucher-related common endpoints. They cover bills and returns posted
 * anonymously from mobile, listing and looking up vouchers, reverse entries, proformas, barcodes
 * and transfers, item stock, account and GST figures, settlements, user settings, approvals and
 * sample downloads. The helpers Get and Post go through ApiFixture.Ok. Filter builds one escaped
 * "eq" filter, Field projects one column from a set of rows, and MobileBill builds the mobile
 * payload. Some tests set seeded rows (OPENINGSTOCK, EXPDATE) to known values first, so that their
 * checks do not depend on what ran earlier. The last test checks that empty bodies are answered
 * with status "error" in a 200 response.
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
    /// CommonController, over the seed of company.vouchers2.sql (items M0901/M0902,
    /// customer PA0901, TI0901 and its reversal CN0901, PI0901 with its transfers, proformas
    /// PP0901-PP0903, settlements SS0901-SS0903) and the mobile bills that the tests save.
    /// </summary>
    [Collection("api")]
    public class CommonVoucherTests
    {
        /// <summary>
        /// The seeded sale voucher that the reversal, pricing, warranty and GST checks refer to.
        /// </summary>
        private const string Sale = "TI0901-MMX-82/83";
        private readonly ApiFixture _api;

        public CommonVoucherTests(ApiFixture api)
        {
            _api = api;
        }

        private static Task<JToken> Get(HttpClient client, string route) => ApiFixture.Ok(client, HttpMethod.Get, route);

        private static Task<JToken> Post(HttpClient client, string route, object body) => ApiFixture.Ok(client, HttpMethod.Post, route, body);

        private static string Filter(string field, string value) => Uri.EscapeDataString(JsonConvert.SerializeObject(new[] { new { field, @operator = "eq", value } }));

        /// <summary>
        /// Projects one column as strings. A row that lacks the column gives null.
        /// </summary>
        private static IEnumerable<string> Field(JToken rows, string name) => rows.Select(r => (string)r[name]);

        /// <summary>
        /// One line of M0901 at rate 50 with a flat discount of 5. VOUCHERABBNAME is the first two
        /// characters of the number, so "TI0901-MMX-M1" gives "TI" and "CN0901-MMX-M1" gives "CN".
        /// The same builder therefore serves both sales and returns.
        /// </summary>
        private static object MobileBill(string vchrno, decimal quantity) => new
        {
            data = new
            {
                VCHRNO = vchrno, BILLTO = "Mobile Customer 0901", DIVISION = "MMX", PhiscalId = "82/83", MWAREHOUSE = "Main Store", COMPANYID = "localhost",
                TRNMODDE = "Cash", VOUCHERABBNAME = vchrno.Substring(0, 2), TRNAC = "PA0901",
                ProdList = new[] { new { MCODE = "M0901", Quantity = quantity, RATE = 50m, FLATDISCOUNT = 5m, INDDISCOUNT = 0m, BC = "BC0901" } }
            }
        };

        [Fact]
        public async Task MobileBillsAreSavedListedAndForceClosed()
        {
            var anonymous = _api.Anonymous();
            // Two mobile sales are saved: M1 with quantity 2 and M2 with quantity 3.
            foreach (var (vchrno, quantity) in new[] { ("TI0901-MMX-M1", 2m), ("TI0901-MMX-M2", 3m) })
                Assert.Equal("ok", (string)(await Post(anonymous, "api/saveBillFromMobile", MobileBill(vchrno, quantity)))["status"]);
            Assert.Equal("ok", (string)(await Post(anonymous, "api/saveSalesReturnFromMobile", MobileBill("CN0901-MMX-M1", 1)))["status"]);
            // Saving an existing number again is answered in the body with status "error" and a
            // message, not with an HTTP failure.
            var again = await Post(anonymous, "api/saveBillFromMobile", MobileBill("TI0901-MMX-M1", 2));
            Assert.Equal(("error", "Voucher TI0901-MMX-M1 already exists"), ((string)again["status"], (string)again["result"]));

            var client = await _api.SignIn();
            // This route has no "api/" prefix. Filtering on the mobile customer limits the list to
            // the bills saved above.
            var sales = (await Get(client, "GetItemPagedList?prefix=TI&currentPage=1&maxResultCount=100&billTo=Mobile%20Customer%200901"))["items"];
            // The list order is not part of the check, so the numbers are sorted before comparing.
            Assert.Equal(new[] { "TI0901-MMX-M1", "TI0901-MMX-M2" }, Field(sales, "VCHRNO").OrderBy(v => v));
            Assert.All(sales, s => Assert.Equal("SALESINVOICE", (string)s["VoucherType"]));
            // The YY prefix returns the saved return, typed CREDITNOTE.
            var returns = (await Get(client, "GetItemPagedList?prefix=YY&currentPage=1&maxResultCount=10&filters=" + Filter("VCHRNO", "CN0901-MMX-M1")))["items"];
            Assert.Equal("CREDITNOTE", (string)returns.Single()["VoucherType"]);
            // An unknown prefix is refused with the plain-text message "invalid mode".
            var unknown = await ApiFixture.Send(client, HttpMethod.Get, "GetItemPagedList?prefix=XX&currentPage=1&maxResultCount=10");
            Assert.Equal((HttpStatusCode.BadRequest, "invalid mode"), (unknown.status, (string)unknown.body));

            // The mobile bills are expected under today's date, so the date range is today only.
            string today = DateTime.Today.ToString("yyyy-MM-dd");
            var byDate = (await Post(client, "api/getInvoiceListByDate", new { fromDate = today, toDate = today, VoucherType = "SALESINVOICE" }))["result"];
            Assert.Contains("TI0901-MMX-M2", Field(byDate, "VCHRNO"));
            // Filtering on VoucherType SALESINVOICE leaves out the credit note saved on the same
            // day.
            Assert.DoesNotContain("CN0901-MMX-M1", Field(byDate, "VCHRNO"));

            var bill = (await Post(client, "api/getInvoiceData", new { VCHRNO = "TI0901-MMX-M2" }))["result"];
            // Worked example: 3 × 50 = 150, less the flat discount of 5, gives NETAMNT 145.
            Assert.Equal(145m, (decimal)bill["main"]["NETAMNT"]);
            Assert.Equal(3m, (decimal)bill["prodList"].Single()["RealQty"]);
            // Raw PostAsync is used so that the plain-text 400 body can be read as a string.
            var missing = await client.PostAsync("api/getInvoiceData", new StringContent("{\"VCHRNO\":\"XX0901\"}", Encoding.UTF8, "application/json"));
            Assert.Equal((HttpStatusCode.BadRequest, "Voucher XX0901 not found"), (missing.StatusCode, await missing.Content.ReadAsStringAsync()));
            var units = (await Get(client, "api/getBillUnits?vchrno=TI0901-MMX-M1"))["result"];
            Assert.Equal(new[] { "BOX", "PCS" }, Field(units, "UNIT").OrderBy(u => u));

            // Force-closing sets STATUS to FORCECLOSED and stores REMARKS. Both are read back
            // through getInvoiceData.
            Assert.Equal("ok", (string)(await Post(client, "api/saveForceClosedVoucher", new { VCHRNO = "TI0901-MMX-M1", REMARKS = "closed 0901" }))["status"]);
            var closed = (await Post(client, "api/getInvoiceData", new { VCHRNO = "TI0901-MMX-M1" }))["result"]["main"];
            Assert.Equal(("FORCECLOSED", "closed 0901"), ((string)closed["STATUS"], (string)closed["REMARKS"]));
            Assert.Equal(HttpStatusCode.BadRequest, (await ApiFixture.Send(client, HttpMethod.Post, "api/saveForceClosedVoucher", new { VCHRNO = "XX0901", REMARKS = "x" })).status);
        }

        [Fact]
        public async Task VoucherListsAndChecks()
        {
            var client = await _api.SignIn();
            const string page = "currentPage=1&maxResultCount=100";
            Assert.Contains("PO0901-MMX-82/83", Field((await Get(client, "api/getordermainListForEdit/PO?" + page))["items"], "VCHRNO"));
            Assert.Contains(Sale, Field((await Get(client, "api/getordermainListForEdit/TI?" + page))["items"], "VCHRNO"));
            // Single() requires that PI0902 is the only PI/TI voucher listed for PA0901.
            Assert.Equal("PI0902-MMX-82/83", (string)(await Get(client, "api/getTrnMainPITIPagedList?billTo=PA0901&" + page))["items"].Single()["VCHRNO"]);
            Assert.Contains("CN0901-MMX-82/83", Field((await Get(client, "api/getReverseEntryPagedList?" + page))["items"], "VCHRNO"));
            Assert.Equal("CN0901-MMX-82/83", (string)(await Get(client, "api/getReverseInvoice?voucherNo=" + Sale))["result"].Single()["VCHRNO"]);

            // The sale already has the reversal CN0901, so the duplicate check is refused. RV0901
            // has no reversal and passes.
            Assert.Equal(HttpStatusCode.BadRequest, (await ApiFixture.Send(client, HttpMethod.Post, "api/checkDuplicateReverseEntry", new { REFBILL = Sale })).status);
            Assert.Equal("ok", (string)(await Post(client, "api/checkDuplicateReverseEntry", new { REFBILL = "RV0901-MMX-82/83" }))["status"]);
            Assert.Equal(Sale, (string)(await Post(client, "api/checkExistingRefVoucher", new { REFBILL = Sale }))["result"]["VCHRNO"]);
            // A reference bill that does not exist is refused with 400.
            Assert.Equal(HttpStatusCode.BadRequest, (await ApiFixture.Send(client, HttpMethod.Post, "api/checkExistingRefVoucher", new { REFBILL = "XX0901" })).status);
            // The year-end job rewrites OPENINGSTOCK: the seeded opening of D0901 is put back first.
            using (var con = new SqlConnection(_api.CompanyConnectionString))
                con.Execute("IF NOT EXISTS (SELECT 1 FROM OPENINGSTOCK WHERE DIVISION = 'D0901') INSERT INTO OPENINGSTOCK (PhiscalID, DIVISION, MCODE, WAREHOUSE, QUANTITY) VALUES ('82/83', 'D0901', 'M0901', 'Main Store', 1)");
            // D0901 has an opening row after the insert above; D0999 has none.
            Assert.True((bool)(await Get(client, "api/checkPreviousYrOpening?PhiscalId=82/83&Division=D0901"))["result"]);
            Assert.False((bool)(await Get(client, "api/checkPreviousYrOpening?PhiscalId=82/83&Division=D0999"))["result"]);
            // Quantity 20 comes from the contract price for barcode BC0901 on the seeded sale.
            Assert.Equal(20m, (decimal)(await Post(client, "api/getContactPricing", new { barCode = "BC0901", Refbill = Sale }))["result"]["QUANTITY"]);
        }

        [Fact]
        public async Task Proformas()
        {
            var client = await _api.SignIn();
            // PP0901 is seeded to expire today.
            Assert.Contains("PP0901-B0901-82/83", Field((await Get(client, "api/getTodayExpirePerforma"))["result"], "VCHRNO"));
            // Moves PP0902's expiry to the day after the test runs, so that the tomorrow list has
            // a known member.
            using (var con = new SqlConnection(_api.CompanyConnectionString))
                con.Execute("UPDATE INVMAIN SET EXPDATE = @tomorrow WHERE VCHRNO = 'PP0902-B0901-82/83'", new { tomorrow = DateTime.Today.AddDays(1) });
            var tomorrow = Field((await Get(client, "api/getTommorowExpirePerforma"))["result"], "VCHRNO");
            Assert.Contains("PP0902-B0901-82/83", tomorrow);
            Assert.DoesNotContain("PP0901-B0901-82/83", tomorrow);

            // The first reversal succeeds. Reversing the same proforma again, or sending a "null"
            // body, gets the same "Invalid voucher" refusal.
            Assert.Equal("ok", (string)(await Post(client, "api/ReverseProformaInvoice", new { barcode = "PP0903-B0901-82/83" }))["status"]);
            foreach (var body in new object[] { new { barcode = "PP0903-B0901-82/83" }, "null" })
            {
                var refused = await ApiFixture.Send(client, HttpMethod.Post, "api/ReverseProformaInvoice", body);
                Assert.Equal((HttpStatusCode.BadRequest, "Invalid voucher"), (refused.status, (string)refused.body));
            }
        }

        [Fact]
        public async Task BarcodeAndTransferVoucherData()
        {
            var client = await _api.SignIn();
            var pi = (await Post(client, "api/loadVoucherData_BCode_PIWise", new { VCHRNO = "PI0901-MMX-82/83" }))["result"];
            Assert.Equal("BC0901", (string)pi.Single()["BC"]);
            Assert.Equal(5m, (decimal)(await Post(client, "api/loadVoucherData_BCode_TransferInWise", new { VCHRNO = "TR0901-MMX-82/83" }))["result"].Single()["QUANTITY"]);
            Assert.Equal("TO0901-MMX-82/83", (string)(await Post(client, "api/loadPIWiseBranchTransferOutVoucherData", new { VCHRNO = "PI0901-MMX-82/83" }))["result"].Single()["VCHRNO"]);
            // A voucher with no data is answered in the body with status "error", and the message
            // is nested under result.error.
            var none = await Post(client, "api/getPIForBarcodePrint", new { VCHRNO = "XX0901" });
            Assert.Equal("error", (string)none["status"]);
            Assert.Contains("No Data Found", (string)none["result"]["error"]);

            Assert.Equal("M0901", (string)(await Get(client, "api/getAllBarcodePagedList?currentPage=1&maxResultCount=10&filters=" + Filter("BCODE", "BC0901")))["items"].Single()["MCODE"]);
            // The route parameter is a serial number; the lookup returns the sale that sold it.
            Assert.Equal(Sale, (string)(await Get(client, "api/getItemWarrantyInfo/356901000000901"))["result"].Single()["VCHRNO"]);
        }

        [Fact]
        public async Task Items()
        {
            var client = await _api.SignIn();
            Assert.Equal("Potato Chips 0901", (string)(await Get(client, "api/getProductDetailsFromMCode/M0901"))["result"]["DESCA"]);
            // The POST form with a voucher number also returns result2, which holds the quantity
            // of the item on that bill.
            var onBill = await Post(client, "api/getProductDetailsFromMCode", new { mcode = "M0901", vchrno = Sale });
            Assert.Equal(20m, (decimal)onBill["result2"].Single()["QUANTITY"]);
            // An unknown item code is answered in the body with status "error".
            Assert.Equal("error", (string)(await Get(client, "api/getProductDetailsFromMCode/XX0901"))["status"]);
            Assert.Equal("M0902", (string)(await Get(client, "api/getMergedParentItem/M0901"))["result"]["MCODE"]);
            // This answer is a bare array of brand names, not a status/result wrapper.
            Assert.Equal(new[] { "Brand0901" }, (await Get(client, "api/getBrandDisplay/Snacks0901")).Select(b => (string)b));
            Assert.Contains("B0901", Field(await Get(client, "api/getBatchListinStockVariance"), "BATCH"));

            // Each entry pairs a batch with the list of alternate units for that batch.
            var batches = (await Post(client, "api/getbatchWithAlternateUnitList", new { mcode = "M0901" }))["result"].Single();
            Assert.Equal(("B0901", "BOX"), ((string)batches["batch"]["BATCH"], (string)batches["alternateUnits"].Single()["ALTUNIT"]));
            Assert.Equal(20m, (decimal)(await Post(client, "api/getbatchWiseStock", new { mcode = "M0901" }))["result"].Single()["STOCK"]);
            // Saleable quantity for a sales order (15) is checked separately from batch stock
            // (20).
            Assert.Equal(15m, (decimal)(await Post(client, "api/getSaleableQtyforSO", new { mcode = "M0901" }))["result"]["SALEABLE"]);
        }

        [Fact]
        public async Task AccountsAndGst()
        {
            var client = await _api.SignIn();
            // Mode 2 returns totals up to trnDate. Worked example: debit 1000 less credit 400
            // gives BALANCE 600.
            var upTo = (await Get(client, "api/getAccountWiseTrnAmount/2?trnDate=2025-08-31&acid=PA0901"))["result"];
            Assert.Equal((1000m, 400m, 600m), ((decimal)upTo["DRAMNT"], (decimal)upTo["CRAMNT"], (decimal)upTo["BALANCE"]));
            // Mode 1 with company and division returns only that day's amounts, which are a credit
            // of 400 and no debit.
            var day = (await Get(client, "api/getAccountWiseTrnAmount/1?trnDate=2025-08-25&companyId=C0901&division=MMX"))["result"];
            Assert.Equal((0m, 400m), ((decimal)day["DRAMNT"], (decimal)day["CRAMNT"]));
            // The party balance agrees with the running balance of 600 above.
            Assert.Equal(600m, (decimal)(await Get(client, "api/getPartyBalanceAmount?acid=PA0901"))["result"]);
            Assert.Equal("Customer 0901", (string)(await Get(client, "api/getMasterAccountName?ACID=PA0901"))["result"]["ACNAME"]);
            Assert.Contains("MMX", Field((await Get(client, "api/getAccListDivision"))["result"], "DIVISION"));

            // One seeded day is used for all the GST queries.
            const string period = "startDate=2025-08-20&endDate=2025-08-20";
            Assert.Contains("B2B", Field((await Get(client, "api/getGstType?" + period))["result"], "GSTTYPE"));
            Assert.Contains("5%", Field((await Get(client, "api/getGstSubTypeById?gstid=B2B&" + period))["result"], "GSTSUBTYPE"));
            // %25 is the escaped "%", so gstSubType reaches the server as "5%".
            Assert.Contains(Sale, Field((await Get(client, "api/getGstSubTypeDetailById?gstid=B2B&gstSubType=5%25&" + period))["result"], "VCHRNO"));

            // The GST report comes back as an Excel workbook. Its "GST" sheet must contain the
            // sale's voucher number in some cell.
            var report = await client.PostAsync("api/loadGSTReport", new StringContent(JsonConvert.SerializeObject(new { startDate = "2025-08-20", endDate = "2025-08-20" }), Encoding.UTF8, "application/json"));
            using var workbook = new XLWorkbook(await report.Content.ReadAsStreamAsync());
            Assert.Contains(workbook.Worksheet("GST").CellsUsed(), c => c.GetString() == Sale);
        }

        [Fact]
        public async Task SettlementAndMasterLists()
        {
            var client = await _api.SignIn();
            const string page = "currentPage=1&maxResultCount=100";
            // SS0901 is unapproved and must be listed; SS0902 must not appear in that list.
            var unapproved = Field((await Get(client, "api/getUnapprovedStockSettlementPagedList?" + page))["items"], "VCHRNO");
            Assert.Contains("SS0901-MMX-82/83", unapproved);
            Assert.DoesNotContain("SS0902-MMX-82/83", unapproved);
            Assert.Contains("SS0903-MMX-82/83", Field((await Get(client, "api/getSTOCK_SETTLEMENT_MAIN_TMPPagedList?" + page))["items"], "VCHRNO"));
            // tag selects which master list is paged; "account" is filtered on ACID.
            Assert.Equal("Customer 0901", (string)(await Get(client, "api/getMasterPagedListOfAny?tag=account&" + page + "&filters=" + Filter("ACID", "PA0901")))["items"].Single()["ACNAME"]);
            // An unknown tag is refused with the plain-text message "tag not found".
            var unknown = await ApiFixture.Send(client, HttpMethod.Get, "api/getMasterPagedListOfAny?tag=nothing&" + page);
            Assert.Equal((HttpStatusCode.BadRequest, "tag not found"), (unknown.status, (string)unknown.body));
        }

        [Fact]
        public async Task UserChoicesSettingsApprovalsAndSamples()
        {
            var client = await _api.SignIn();
            // The route segments are division, store and user name. The change is confirmed by
            // reading USERPROFILES directly.
            Assert.Equal("ok", (string)(await Get(client, "api/updateDivison/D0901/Store0901/user0901"))["status"]);
            using (var con = new SqlConnection(_api.CompanyConnectionString))
                Assert.Equal("D0901", con.ExecuteScalar<string>("SELECT DIVISION FROM USERPROFILES WHERE USERNAME = 'user0901'"));
            Assert.Equal(HttpStatusCode.BadRequest, (await ApiFixture.Send(client, HttpMethod.Get, "api/updateDivison/D0901/Store0901/nobody0901")).status);
            // An unknown fiscal year is answered in the body with status "error" and a message.
            var year = await Get(client, "api/updatePhiscalYear/XX0901");
            Assert.Equal(("error", "Fiscal year XX0901 not found"), ((string)year["status"], (string)year["result"]));

            // Settings are returned as a flat object, not wrapped in status/result.
            Assert.Equal("AT01002", (string)(await Get(client, "api/getSettings"))["CashAc"]);
            // The menu rights sit under a result nested twice.
            Assert.Contains("unit", Field((await Get(client, "api/getRoleUserRights"))["result"]["result"], "MENUCODE"));
            await Post(client, "api/schemeSave", new { mode = "add", data = new { SchemeName = "Festival scheme 3508" } });
            Assert.Contains("Festival scheme 3508", Field((await Get(client, "api/getAllSchemeList"))["result"], "SchemeName"));
            // The master list filtered on the scheme name must hold exactly one row after the
            // save.
            Assert.Single((await Get(client, "api/getMasterPagedListOfAny?tag=scheme&currentPage=1&maxResultCount=10&filters=" + Filter("SchemeName", "Festival scheme 3508")))["items"]);
            // All three approval routes take the same credentials: the right password is accepted,
            // and a wrong one gets 400.
            foreach (var route in new[] { "api/discountAuthorization", "api/authorizeSalesBelowCrate", "api/authorizeSODiscountLimit" })
            {
                Assert.Equal("ok", (string)(await Post(client, route, new { username = "user0901", password = "pw0901", discount = 5 }))["status"]);
                Assert.Equal(HttpStatusCode.BadRequest, (await ApiFixture.Send(client, HttpMethod.Post, route, new { username = "user0901", password = "wrong" })).status);
            }

            // Walks up from the test binary folder until it finds 002_ERPServerControllers. The
            // sample files are then copied into a wwwroot folder relative to the current directory
            // before they are downloaded.
            string root = AppContext.BaseDirectory;
            while (!Directory.Exists(Path.Combine(root, "002_ERPServerControllers")))
                root = Path.GetDirectoryName(root);
            Directory.CreateDirectory("wwwroot");
            foreach (var name in new[] { "purchaseImportFormat.csv", "schemesampleformat.xlsx" })
                File.Copy(Path.Combine(root, "002_ERPServerControllers", "wwwroot", name), Path.Combine("wwwroot", name), true);
            // The PI sample is a CSV whose header starts with MCODE.
            Assert.StartsWith("MCODE,", await client.GetStringAsync("api/downloadSample/PI"));
            var scheme = await client.GetAsync("api/downloadSample/scheme");
            // The scheme sample is served with the xlsx content type.
            Assert.Equal("application/vnd.openxmlformats-officedocument.spreadsheetml.sheet", scheme.Content.Headers.ContentType.MediaType);
        }

        [Fact]
        public async Task EmptyBodiesAnswerErrorWith200()
        {
            var client = await _api.SignIn();
            // Each route is sent a "null" body and must answer 200 with status "error". The
            // authorisation and force-close routes say "Request Body is empty", while the others
            // use the lower-case "request body is empty".
            foreach (var route in new[] { "api/getbatchWithAlternateUnitList", "api/getProductDetailsFromMCode", "api/getbatchWiseStock", "api/discountAuthorization",
                "api/saveForceClosedVoucher", "api/authorizeSalesBelowCrate", "api/authorizeSODiscountLimit" })
            {
                var answer = await Post(client, route, "null");
                Assert.Equal("error", (string)answer["status"]);
                Assert.Contains(route.Contains("uthoriz") || route.Contains("ForceClosed") ? "Request Body is empty" : "request body is empty", (string)answer["result"]);
            }
            // An anonymous mobile save with an empty object is also answered with status "error".
            Assert.Equal("error", (string)(await Post(_api.Anonymous(), "api/saveBillFromMobile", new { }))["status"]);
        }
    }
}
