/*
 * Integration tests that sign in and drive account, party, item, voucher, customer-profile,
 * bill-format and look-up routes over HTTP, then check status codes and JSON bodies against seeded
 * data. Each test gets a client from the fixture's SignIn. Requests go through Post and Get, which
 * pass a route and an optional JSON body to ApiFixture.Send and get back the status with a parsed
 * JToken. Items reads one field from the first page of a paged list. The class sits in the "api"
 * xUnit collection, so it shares that collection's fixture, and its tests do not run in parallel
 * with other tests in the collection.
 */
using System.Net;
using System.Text;
using Newtonsoft.Json;
using Newtonsoft.Json.Linq;
using Xunit;

namespace ERPServer.Tests
{
    /// <summary>
    /// Accounts: ledgers saved, found, deactivated and deleted; the party, item and voucher
    /// lists; customer profiles; bill formats; the look-ups and logs.
    /// </summary>
    [Collection("api")]
    public class AccountLookupTests
    {
        /// <summary>
        /// Fixture shared across the collection; every test calls its SignIn for an authenticated
        /// client.
        /// </summary>
        private readonly ApiFixture _api;

        public AccountLookupTests(ApiFixture api)
        {
            _api = api;
        }

        private static Task<(HttpStatusCode status, JToken body)> Post(HttpClient client, string route, object body) => ApiFixture.Send(client, HttpMethod.Post, route, JsonConvert.SerializeObject(body));

        private static Task<(HttpStatusCode status, JToken body)> Get(HttpClient client, string route) => ApiFixture.Send(client, HttpMethod.Get, route);

        /// <summary>
        /// Adds paging with '&amp;' when the route already has a query string, otherwise with '?',
        /// so "api/getEditList" becomes "api/getEditList?currentPage=1&amp;maxResultCount=50". Only
        /// the first 50 rows are read, so a value past them looks absent. Values come from
        /// body["items"], by default its VCHRNO field.
        /// </summary>
        private static async Task<IEnumerable<string>> Items(HttpClient client, string route, string field = "VCHRNO") =>
            (await Get(client, route + (route.Contains('?') ? "&" : "?") + "currentPage=1&maxResultCount=50")).body["items"].Select(i => (string)i[field]);

        [Fact]
        public async Task KeepLedgersAndParties()
        {
            var client = await _api.SignIn();
            // The ledger is saved with a VAT number so the duplicate-VAT check below has one
            // match; it is deleted later in this test.
            Assert.Equal("Account saved", (string)(await Post(client, "api/saveAccountLedgerOnly", new { mode = "add", data = new { ACID = "AT13001", ACNAME = "Cash 13", PARENT = "AT", TYPE = "A", VATNO = "VAT13001" } })).body["result"]);
            await Post(client, "api/saveAccountLedgerOnly", new { mode = "add", data = new { ACID = "AT13002", ACNAME = "Bank 13", PARENT = "AT", TYPE = "A", ISACTIVE = true } });
            var quick = await Post(client, "api/saveQuickAccount", new { mode = "add", data = new { ACNAME = "Quick Party 13", PARENT = "PAQ", TYPE = "A" } });
            // The expected code is the parent PAQ plus a five-digit counter, so this assumes no
            // earlier quick account exists under PAQ.
            Assert.Equal("PAQ00001", (string)quick.body["result2"]);

            Assert.Equal("Cash 13", (string)(await Post(client, "api/getDetailsOfAccount", new { ACID = "AT13001" })).body["result"]["ACNAME"]);
            Assert.Equal("Quick Party 13", (string)(await Get(client, "api/GetAccountDetailsForTran?acid=PAQ00001")).body["result"]["ACNAME"]);
            // Single() fails if another account shares the VAT number, so the match must be
            // unique.
            Assert.Equal("AT13001", (string)(await Get(client, "api/verifyDuplicateVAT/VAT13001")).body["result"].Single()["ACID"]);

            Assert.Equal("Account made inactive", (string)(await Post(client, "api/makeCustomerInactive", new { ACID = "AT13002" })).body["result"]);
            // The deactivated ledger still exists and can be read; only its ISACTIVE flag changes
            // to false.
            Assert.False((bool)(await Post(client, "api/getDetailsOfAccount", new { ACID = "AT13002" })).body["result"]["ISACTIVE"]);
            Assert.Equal(HttpStatusCode.OK, (await Get(client, "api/DeleteAccount/AT13001")).status);
            var gone = await Post(client, "api/getDetailsOfAccount", new { ACID = "AT13001" });
            // For a missing account the body is a bare JSON string, not an object, so it is cast
            // directly instead of indexed.
            Assert.Equal((HttpStatusCode.BadRequest, "Account not found"), (gone.status, (string)gone.body));
            // A second delete of the same ACID gives 400, so deletion is not idempotent.
            Assert.Equal(HttpStatusCode.BadRequest, (await Get(client, "api/DeleteAccount/AT13001")).status);

            // Group and ledger look-ups.
            Assert.Contains("AT13002", (await Get(client, "api/getAllAccountItem")).body["result"].Select(a => (string)a["ACID"]));
            var primary = (await Get(client, "api/AllPrimaryGroup")).body["result"].Select(a => (string)a["ACID"]);
            // Maps each candidate to whether it is a primary group: the groups AT and PAC are, but
            // the ledger AT13002 is not.
            Assert.Equal(new[] { true, true, false }, new[] { "AT", "PAC", "AT13002" }.Select(primary.Contains));
            Assert.Contains("PAC", (await Get(client, "api/AllAccountGroup")).body["result"].Select(a => (string)a["ACID"]));
            Assert.All((await Get(client, "api/getPartyGroupForQuickPartyMaster")).body["result"], a => Assert.StartsWith("PA", (string)a["ACID"]));
            Assert.Equal("Main Division", (string)(await Get(client, "api/getDetailsByUserDivision/MMX")).body["result"]["NAME"]);
            // The ledger report lists the asset ledger AT13002 but not the party account PAC00001.
            var ledgers = await Items(client, "api/getAccountLedgerForReport", "ACID");
            Assert.Contains("AT13002", ledgers);
            Assert.DoesNotContain("PAC00001", ledgers);
        }

        [Fact]
        public async Task ImportersDistributorsAndStockists()
        {
            var client = await _api.SignIn();
            // The PA and V route segments narrow the list to the single seeded importer.
            Assert.Equal(new[] { "PAV00001" }, await Items(client, "api/getAccountPagedList-Importer/PA/V", "ACID"));
            Assert.Equal("PAV00001", (string)(await Get(client, "api/getImporterOnly")).body["result"].Single()["ACID"]);
            Assert.Equal(new[] { "PAD00001" }, await Items(client, "api/getAllDistributorForPopup/C001", "ACID"));
            Assert.Contains("PAC00001", (await Get(client, "api/getStockistOrgList")).body["result"].Select(a => (string)a["ACID"]));
            Assert.Equal("PAD00002", (string)(await Get(client, "api/getAllSuperDistributorTag")).body["result"].Single()["ACID"]);

            // The request goes straight to the client instead of through Send, because the reply
            // is a binary workbook, not JSON.
            var excel = await client.PostAsync("api/getStockistExcel", null);
            Assert.Equal("application/vnd.openxmlformats-officedocument.spreadsheetml.sheet", excel.Content.Headers.ContentType.MediaType);
            // An .xlsx file is a ZIP archive, and ZIP data begins with the bytes 'P' 'K'.
            Assert.Equal("PK", Encoding.ASCII.GetString((await excel.Content.ReadAsByteArrayAsync()).Take(2).ToArray()));
        }

        [Fact]
        public async Task CustomerProfiles()
        {
            var client = await _api.SignIn();
            var saved = await Post(client, "api/SaveCustomerProfile", new { mode = "add", data = new { CUSTID = "CP1301", CUSTNAME = "Billed Customer 13", CUSTACCOUNT = "PAC00001" } });
            Assert.Equal("ok", (string)saved.body["status"]);
            Assert.Contains("CP1301", await Items(client, "api/getBilledCustomerPagedList", "CUSTID"));
            // Deleting a profile removes it from the billed-customer list, and a second delete of
            // the same CUSTID gives 400.
            Assert.Equal(HttpStatusCode.OK, (await Post(client, "api/deleteCustomerFromCustomerProfile", new { data = new { CUSTID = "CP1301" } })).status);
            Assert.DoesNotContain("CP1301", await Items(client, "api/getBilledCustomerPagedList", "CUSTID"));
            Assert.Equal(HttpStatusCode.BadRequest, (await Post(client, "api/deleteCustomerFromCustomerProfile", new { data = new { CUSTID = "CP1301" } })).status);

            // A failed save answers 200 with status "error".
            var failed = await Post(client, "api/SaveCustomerProfile", new { mode = "edit", data = new { CUSTID = "CP1399", CUSTNAME = "Nobody" } });
            Assert.Equal((HttpStatusCode.OK, "error"), (failed.status, (string)failed.body["status"]));
        }

        [Fact]
        public async Task ItemsAndVouchers()
        {
            var client = await _api.SignIn();
            var items = await Items(client, "api/getItemListPagedList", "MCODE");
            Assert.Contains("M1301", items);
            // The plain item list leaves out the group code MG1301, which only the parent-item
            // list returns.
            Assert.DoesNotContain("MG1301", items);
            Assert.Contains("MG1301", await Items(client, "api/getParentItemListPagedList", "MCODE"));
            Assert.Equal(new[] { "M1301" }, await Items(client, "api/getRecurringItemPagesList", "MCODE"));
            Assert.Equal("Water", (string)(await Get(client, "api/getRecurringItemCatList")).body.Single()["MCAT"]);
            // The last recurring date is looked up per item and party pair, here M1301 with
            // PAC00001.
            Assert.Equal(new DateTime(2026, 3, 5), (DateTime)(await Get(client, "api/getLastRecurringDate/M1301/PAC00001")).body["result"]);
            Assert.Equal("Beverages", (string)(await Post(client, "api/getItemGroupName", new { MCODE = "M1301" })).body["result"]["GROUPNAME"]);
            Assert.Equal("Service Item", (string)(await Post(client, "api/getItemTypeName", new { MCODE = "M1301" })).body["result"]["ITEMTYPE"]);

            // Vouchers of the seeded year only: other tests save vouchers dated today (83/84).
            async Task<IEnumerable<string>> Seeded(string route) => (await Items(client, route)).Where(v => v.EndsWith("-82/83"));
            Assert.Equal(new[] { "PO1-MMX-82/83" }, await Seeded("api/getPurchaseOrderPagedList/PAV00001/PO"));
            Assert.Equal(new[] { "PO1-MMX-82/83" }, await Seeded("api/getImportPurchaseOrderPagedList/PAV00001/PO"));
            Assert.Empty(await Items(client, "api/getImportPurchaseOrderPagedList/PAC00001/TO"));
            // The GRN list is newest first, so PI13 comes before PI12.
            Assert.Equal(new[] { "PI13-MMX-82/83", "PI12-MMX-82/83" }, await Seeded("api/getGRNPagedList/PI"));
            Assert.Equal(new[] { "PV1-MMX-82/83" }, await Seeded("api/getImportAdvanceAcPagedList/PAV00001"));
            Assert.Contains("PI12-MMX-82/83", await Items(client, "api/getPruchaseListForPreDebitNote"));
            Assert.Empty(await Items(client, "api/getEditList"));
            // The detail lines are under result.TRNPROD, and voucher TI5 has exactly one line.
            Assert.Equal("M1301", (string)(await Post(client, "api/getPODetail", new { VCHRNO = "TI5-MMX-82/83" })).body["result"]["TRNPROD"].Single()["MCODE"]);
            // An empty object counts as a valid request and gets "ok"; the JSON null below gets
            // status "error" with HTTP 200.
            Assert.Equal("ok", (string)(await Post(client, "api/SaveImportDetails", new { })).body["status"]);
            var noDetails = await Post(client, "api/SaveImportDetails", null);
            Assert.Equal((HttpStatusCode.OK, "error"), (noDetails.status, (string)noDetails.body["status"]));

            // Both seeded transfers belong to BR02. TO1 shows only as unapproved and TO2 only as
            // approved.
            Assert.Equal(new[] { "TO2-MMX-82/83", "TO1-MMX-82/83" }, await Seeded("api/getTransferOutPagedList/BR02/TO"));
            Assert.Equal(new[] { "TO1-MMX-82/83" }, await Seeded("api/getTransferOutUnapprovedPagedList/TO"));
            Assert.Equal(new[] { "TO2-MMX-82/83" }, await Seeded("api/getApprovedPagedListForView/TO"));
            Assert.Equal(new[] { "PI13-MMX-82/83" }, await Seeded("api/getPIpagedListForTransferOut/PI"));
            Assert.Contains("TI5-MMX-82/83", await Items(client, "api/getSalesListForSalesReturn"));
            Assert.Equal(new[] { "PV1-MMX-82/83" }, await Seeded("api/getProductionConsumptionPagedList/PV"));
            var pending = (await Get(client, "api/getRVPVPendingAmount/V/PAV00001")).body["result"];
            // The pending amount is billed minus paid: 6200 - 2000 = 4200.
            Assert.Equal((6200m, 2000m, 4200m), ((decimal)pending["BILLED"], (decimal)pending["PAID"], (decimal)pending["PENDING"]));
        }

        [Fact]
        public async Task BillFormatsAndPrinting()
        {
            var client = await _api.SignIn();
            // The route takes an array of voucher-type and format pairs; its reply is not checked,
            // only the later reads.
            await Post(client, "api/updateBillFormats", new[] { new { VOUCHERTYPE = "TI13", FORMATNAME = "Tax Invoice A5" } });
            Assert.Equal("Tax Invoice A5", (string)(await Post(client, "api/getBillFormat", new { VOUCHERTYPE = "TI13" })).body["result"].Single()["FORMATNAME"]);
            Assert.Equal("Tax Invoice A5", (string)(await Post(client, "api/getPrintFileName", new { VOUCHERTYPE = "TI13" })).body["result"]);
            // A voucher type with no saved format gives 400 instead of an empty name.
            Assert.Equal(HttpStatusCode.BadRequest, (await Post(client, "api/getPrintFileName", new { VOUCHERTYPE = "NONE13" })).status);
            // Uses Indian grouping: 1234506.5 is 12 lakh (1,200,000) + 34 thousand + 5 hundred + 6
            // rupees, and the .5 is 50 paisa.
            Assert.Equal("Rupees Twelve Lakh Thirty Four Thousand Five Hundred Six and Fifty Paisa Only",
                (string)(await Post(client, "api/getNumberToWords", new { amount = 1234506.5 })).body["result"]);
        }

        [Fact]
        public async Task LookupsLogsAndTheOpeningBalanceSheet()
        {
            var client = await _api.SignIn();
            Assert.Equal("Bagmati", (string)(await Get(client, "api/getGeoList")).body["result"].Single()["GEONAME"]);
            Assert.Equal("Bagmati", (string)(await Get(client, "api/getAreaDetail")).body["result"].Single()["GEONAME"]);
            Assert.Contains("NET30", (await Get(client, "api/getPaymentTermList")).body["result"].Select(t => (string)t["TERMCODE"]));
            var users = (await Get(client, "api/getSalesUserList?currentPage=1&maxResultCount=50")).body["items"];
            Assert.Contains("admin", users.Select(u => (string)u["USERNAME"]));
            // The JObject indexer gives C# null only when the PASSWORD property is missing; a JSON
            // null value would be a non-null JValue, so the field must be left out entirely.
            Assert.All(users, u => Assert.Null(u["PASSWORD"]));
            // An unknown cost-centre ID gives 400.
            Assert.Equal(HttpStatusCode.BadRequest, (await Post(client, "api/getCostCenterName", new { CostCenterID = 91300 })).status);
            // The order is checked, so DISTRIBUTOR SAP IDs must come back in ascending order.
            Assert.Equal(new[] { "SAP1001", "SAP1002" }, (await Post(client, "api/getSAPIDbyCategory", new { CATEGORY = "DISTRIBUTOR" })).body["result"].Select(s => (string)s["SAPID"]));
            // This route returns SAPID at the top level of the body, not under result.
            Assert.Equal("SAP2001", (string)(await Get(client, "api/getUniqueSAPID/RETAILER")).body["SAPID"]);
            Assert.Equal("Backup history saved", (string)(await Post(client, "api/saveBackupHistory", new { BACKUPNAME = "erp-13.bak", USERNAME = "admin" })).body["result"]);

            // The sheet lists the ledgers (party accounts for "ao") under their groups; no optype is a 400.
            var sheet = (await (await client.GetAsync("api/downloadledgerAcForOpeningBalance?optype=ao")).Content.ReadAsStringAsync()).Split('\n');
            // The body is split on '\n' only, so TrimEnd strips a trailing '\r' when lines end in
            // CRLF.
            Assert.Equal("G1,G2,G3,ACCOUNTID,ACCOUNTNAME,DEBIT,CREDIT,NARATION", sheet[0].TrimEnd());
            // The leading comma means at least one group column comes before Sundry Debtors. The
            // three trailing empty fields are DEBIT, CREDIT and NARATION, left blank to fill in.
            Assert.Contains(sheet, l => l.Contains(",Sundry Debtors,PA1001,Trade Mart,,,"));
            // Under optype ao the sheet leaves out the ledger AT2501, in line with the
            // party-accounts rule noted above.
            Assert.DoesNotContain(sheet, l => l.Contains("AT2501"));
            Assert.Equal(HttpStatusCode.BadRequest, (await client.GetAsync("api/downloadledgerAcForOpeningBalance")).StatusCode);
        }
    }
}
