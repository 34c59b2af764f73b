/*
 * Runs integration tests against the ERP HTTP API through the shared ApiFixture of the "api"
 * collection. Each test signs in for a client and calls endpoints in one of two ways:
 * ApiFixture.Ok, whose result the tests index as JSON, or ApiFixture.Send, which yields a status
 * and body pair for replies expected to fail. Tests rely on seeded keys and add rows under their
 * own keys (1401, 1411, 1412), so filtered and paged lists can be compared exactly. Two tests also
 * change the company database directly with Dapper: one resets today's day close, and the other
 * drops and then recreates OPENINGSTOCK.
 */
using System.Data.SqlClient;
using System.Net;
using Dapper;
using Newtonsoft.Json;
using Newtonsoft.Json.Linq;
using Xunit;

namespace ERPServer.Tests
{
    /// <summary>
    /// Vouchers and books over the seed of company.vouchers.sql: party PA1401 under the
    /// groups PAG1402 and PAG1401 (under MI), bank AT1401, opening lines OB1401 of both years, the
    /// journal JV1401, the expenses voucher EV1401, the bill TI1401 (800) and the bank line BV1401.
    /// </summary>
    [Collection("api")]
    public class VoucherBookTests
    {
        /// <summary>
        /// Collection fixture that xUnit injects and shares across the "api" collection; it
        /// supplies signed-in clients and the company connection string.
        /// </summary>
        private readonly ApiFixture _api;

        public VoucherBookTests(ApiFixture api)
        {
            _api = api;
        }

        /// <summary>
        /// Builds a paged-list query that always asks for page 1 with at most 10 rows. Both the
        /// sort key and the JSON-serialized filter array are URI-escaped so that brackets, quotes
        /// and slashes survive in the URL. A leading minus on the sort key, as in "-PAYMENTMODEID",
        /// gives descending order.
        /// </summary>
        private static string Page(object filters, string sort = "") =>
            $"currentPage=1&maxResultCount=10&sort={Uri.EscapeDataString(sort)}&filters={Uri.EscapeDataString(JsonConvert.SerializeObject(filters))}";

        [Fact]
        public async Task TenderTypes()
        {
            var client = await _api.SignIn();
            await ApiFixture.Ok(client, HttpMethod.Post, "api/saveFirstTenderType", new { mode = "add", data = new { PAYMENTMODEID = "PM1411", PAYMENTMODENAME = "Cheque 1411", TYPE = "Bank", STATUS = 1 } });
            // The second type is a Wallet, so it is the only one of the two that GetTenderTypes
            // should return at the end.
            var saved = await ApiFixture.Ok(client, HttpMethod.Post, "api/saveFirstTenderType", new { mode = "add", data = new { PAYMENTMODEID = "PM1412", PAYMENTMODENAME = "Wallet 1412", TYPE = "Wallet", STATUS = 1 } });
            Assert.Equal("Tender type saved", (string)saved["result"]);

            Assert.Contains("Cheque 1411", (await ApiFixture.Ok(client, HttpMethod.Get, "api/getAllTenderTypeList")).Select(t => (string)t["PAYMENTMODENAME"]));
            // Filtering on the prefix PM14 matches the two new ids and the seeded PM1401; the
            // descending sort puts PM1412 first.
            var page = await ApiFixture.Ok(client, HttpMethod.Get, "api/getAllTenderTypePagedList?" + Page(new[] { new { field = "PAYMENTMODEID", @operator = "startswith", value = "PM14" } }, "-PAYMENTMODEID"));
            Assert.Equal(new[] { "PM1412", "PM1411", "PM1401" }, page["items"].Select(t => (string)t["PAYMENTMODEID"]));

            // Mode "edit" with an existing id updates that row in place; it does not add a new
            // one.
            await ApiFixture.Ok(client, HttpMethod.Post, "api/saveFirstTenderType", new { mode = "edit", data = new { PAYMENTMODEID = "PM1411", PAYMENTMODENAME = "Cheque 1411b", TYPE = "Bank", STATUS = 1 } });
            var one = (await ApiFixture.Ok(client, HttpMethod.Post, "api/getTenderTypeList", new { PAYMENTMODEID = "PM1411" }))["result"];
            // After the edit, both CreateBy and UpdatedBy hold the signed-in admin user.
            Assert.Equal(("Cheque 1411b", "admin", "admin"), ((string)one["PAYMENTMODENAME"], (string)one["CreateBy"], (string)one["UpdatedBy"]));
            // The var pattern always matches, so the default branch is never taken; it only lets
            // the Send tuple be deconstructed inside one expression.
            Assert.Equal((HttpStatusCode.BadRequest, "Tender type not found"), ((await ApiFixture.Send(client, HttpMethod.Post, "api/getTenderTypeList", new { PAYMENTMODEID = "PM1499" })) is var (s, b) ? (s, (string)b) : default));

            // GetTenderTypes reports wallets under WalletName, so the Bank type, even after its
            // rename, must be absent.
            var wallets = (await ApiFixture.Ok(client, HttpMethod.Get, "api/GetTenderTypes"))["result"].Select(w => (string)w["WalletName"]).ToList();
            Assert.Contains("Wallet 1412", wallets);
            Assert.DoesNotContain("Cheque 1411b", wallets);
        }

        [Fact]
        public async Task ChalanSeries()
        {
            var client = await _api.SignIn();
            await ApiFixture.Ok(client, HttpMethod.Post, "api/saveNewChalanSeries", new { mode = "add", data = new { VName = "DC1401", Series = "A", VType = "DC" } });
            // This series uses VType equal to its own name, so a look-up by vType=DC1402 yields
            // exactly this one row.
            await ApiFixture.Ok(client, HttpMethod.Post, "api/saveNewChalanSeries", new { mode = "add", data = new { VName = "DC1402", Series = "B", VType = "DC1402" } });

            Assert.Contains("DC1401", (await ApiFixture.Ok(client, HttpMethod.Get, "api/getAllChalanSeries"))["result"].Select(c => (string)c["VName"]));
            var page = await ApiFixture.Ok(client, HttpMethod.Get, "api/getAllChalanSeriesPagedList?" + Page(new[] { new { field = "VName", @operator = "startswith", value = "DC140" } }));
            // Without a sort key, the two series come back in ascending order of name.
            Assert.Equal(new[] { "DC1401", "DC1402" }, page["items"].Select(c => (string)c["VName"]));
            Assert.Equal("B", (string)(await ApiFixture.Ok(client, HttpMethod.Get, "api/getChalanSeriesByVoucherType?vType=DC1402"))["result"].Single()["Series"]);

            // The delete route takes the series name in its groupId parameter.
            Assert.Equal("Chalan series deleted", (string)(await ApiFixture.Ok(client, HttpMethod.Delete, "api/deleteChalanSeries?groupId=DC1402"))["result"]);
            Assert.Empty((await ApiFixture.Ok(client, HttpMethod.Get, "api/getChalanSeriesByVoucherType?vType=DC1402"))["result"]);
            // A second delete of the same name is refused with 400 rather than ignored.
            var again = await ApiFixture.Send(client, HttpMethod.Delete, "api/deleteChalanSeries?groupId=DC1402");
            Assert.Equal((HttpStatusCode.BadRequest, "Chalan series not found"), (again.status, (string)again.body));
        }

        [Fact]
        public async Task OpeningStockAndBalances()
        {
            var client = await _api.SignIn();
            // Four units at a rate of 25 give the NETAMNT of 100 checked below. The voucher number
            // is assigned by the server and read back from savedvchrno.
            var saved = await ApiFixture.Ok(client, HttpMethod.Post, "api/saveopeningstock", new { mode = "add", data = new { TRNDATE = "2025-08-18", prodList = new[] { new { MCODE = "M1401", WAREHOUSE = "Main Store", QUANTITY = 4, RATE = 25 } } } });
            string vchrno = (string)saved["savedvchrno"];
            Assert.Contains(vchrno, (await ApiFixture.Ok(client, HttpMethod.Post, "api/getopeningstock", new { })).Select(v => (string)v["VCHRNO"]));
            var voucher = (await ApiFixture.Ok(client, HttpMethod.Post, "api/getopeningstockbyvno", new { VCHRNO = vchrno }))["result"];
            // The stock line carries its quantity as REALQTY_IN.
            Assert.Equal((100m, "M1401", 4m), ((decimal)voucher["main"]["NETAMNT"], (string)voucher["prodList"].Single()["MCODE"], (decimal)voucher["prodList"].Single()["REALQTY_IN"]));
            Assert.Equal(HttpStatusCode.BadRequest, (await ApiFixture.Send(client, HttpMethod.Post, "api/getopeningstockbyvno", new { VCHRNO = "OP1499-MMX-82/83" })).status);

            // The account opening list holds the bank's seeded debit of 1500 but leaves out the
            // party, which appears only in the party list with 300.
            var accounts = await ApiFixture.Ok(client, HttpMethod.Post, "api/getacopeningbl", new { });
            Assert.Equal(1500m, (decimal)accounts.Single(a => (string)a["ACID"] == "AT1401")["DRAMNT"]);
            Assert.DoesNotContain("PA1401", accounts.Select(a => (string)a["ACID"]));
            Assert.Equal(300m, (decimal)(await ApiFixture.Ok(client, HttpMethod.Post, "api/getpaopeningbl", new { })).Single(a => (string)a["ACID"] == "PA1401")["DRAMNT"]);
            // The seeded opening voucher of the current year holds two lines.
            Assert.Equal(2, (await ApiFixture.Ok(client, HttpMethod.Post, "api/getacopeningblbyvno", new { VCHRNO = "OB1401-MMX-82/83" }))["result"].Count());
            // For AT1401, result holds the previous year's balance of 1000, and result2 names that
            // year.
            var previous = await ApiFixture.Ok(client, HttpMethod.Post, "api/getprevacopeningbl", new { ACID = "AT1401" });
            Assert.Equal(("81/82", 1000m), ((string)previous["result2"], (decimal)previous["result"].Single()["BALANCE"]));
        }

        [Fact]
        public async Task BankReconciliation()
        {
            var client = await _api.SignIn();
            // This filter has no operator, unlike the startswith filters above.
            var banks = await ApiFixture.Ok(client, HttpMethod.Get, "api/getBankListPagedList?" + Page(new[] { new { field = "ACID", value = "AT1401" } }));
            Assert.Equal("Bank 1401", (string)banks["items"].Single()["ACNAME"]);

            // DATE1 bounds the lines by date; the seeded cheque line of 200 credit is returned
            // unticked.
            var lines = (await ApiFixture.Ok(client, HttpMethod.Post, "api/getBankReconciliation", new { ACID = "AT1401", DATE1 = "2025-08-01" }))["result"];
            var cheque = lines.Single(l => (string)l["VNO"] == "BV1401-MMX-82/83");
            // CRAMNT is read as double here, while other amounts are read as decimal.
            Assert.Equal(("CH1401", false, 200.0), ((string)cheque["CHEQUENO"], (bool)cheque["isChecked"], (double)cheque["CRAMNT"]));

            // The returned row is edited in place and sent back whole, ticked and given a bank
            // date.
            cheque["isChecked"] = true;
            cheque["BANKDATE"] = "2025-08-25";
            var saved = await ApiFixture.Ok(client, HttpMethod.Post, "api/saveBankReconciliation", new { data = new[] { cheque } });
            Assert.Equal("ok", (string)saved["status"]);
            // The null-conditional lets result be either missing or JSON null.
            Assert.Null(saved["result"]?.Value<string>());
            // Reading again without DATE1 shows that the line is still listed, now with its stored
            // bank date and tick.
            cheque = (await ApiFixture.Ok(client, HttpMethod.Post, "api/getBankReconciliation", new { ACID = "AT1401" }))["result"].Single(l => (string)l["VNO"] == "BV1401-MMX-82/83");
            Assert.Equal(("2025-08-25", true), ((string)cheque["BANKDATE"], (bool)cheque["isChecked"]));
        }

        [Fact]
        public async Task BillTracking()
        {
            var client = await _api.SignIn();
            // Local helper that posts the party PA1401 to a due-list route, with from=TI in the
            // query, and returns the result array.
            async Task<JToken> Due(string route) => (await ApiFixture.Ok(client, HttpMethod.Post, route + "?from=TI", new { ACID = "PA1401" }))["result"];
            Assert.Equal(800m, (decimal)(await Due("api/DueVoucherList")).Single(b => (string)b["VCHRNO"] == "TI1401-MMX-82/83")["DUEAMNT"]);

            // Tracking 300 of a receipt against the 800 bill leaves 500 due; the supplier route
            // below reports this.
            await ApiFixture.Ok(client, HttpMethod.Post, "api/saveBillTrack", new { data = new[] { new { VCHRNO = "RV1401-MMX-82/83", REFBILL = "TI1401-MMX-82/83", ACID = "PA1401", AMOUNT = 300 } } });
            Assert.Equal(500m, (decimal)(await Due("api/DueVoucherList_Supplier")).Single(b => (string)b["VCHRNO"] == "TI1401-MMX-82/83")["DUEAMNT"]);
            // A second allocation, through saveBillTracking, against the same bill removes it from
            // the due list.
            await ApiFixture.Ok(client, HttpMethod.Post, "api/saveBillTracking", new { data = new[] { new { VCHRNO = "RV1401-MMX-82/83", REFBILL = "TI1401-MMX-82/83", ACID = "PA1401", AMOUNT = 800 } } });
            Assert.DoesNotContain("TI1401-MMX-82/83", (await Due("api/DueVoucherList")).Select(b => (string)b["VCHRNO"]));
            // An empty data array is refused with 400 on this route.
            var empty = await ApiFixture.Send(client, HttpMethod.Post, "api/saveVocuherTrackList", new { data = new object[0] });
            Assert.Equal((HttpStatusCode.BadRequest, "No bill to track"), (empty.status, (string)empty.body));

            // Filtering the TI list on TRNAC returns only the seeded bill of PA1401.
            var page = await ApiFixture.Ok(client, HttpMethod.Get, "api/VoucherListTranWise/TI?" + Page(new[] { new { field = "TRNAC", value = "PA1401" } }));
            Assert.Equal("TI1401-MMX-82/83", (string)page["items"].Single()["VCHRNO"]);
        }

        [Fact]
        public async Task JournalsAndExpensesVouchers()
        {
            var client = await _api.SignIn();
            // A GET that carries a JSON body; its properties act as column filters.
            var journals = await ApiFixture.Ok(client, HttpMethod.Get, "api/getJournalList", new { VoucherType = "JV" });
            Assert.Contains("JV1401-MMX-82/83", journals.Select(j => (string)j["VCHRNO"]));
            Assert.All(journals, j => Assert.Equal("JV", (string)j["VoucherType"]));
            // A plain GET, without a body, takes its filter from the query string.
            Assert.Equal(journals.ToString(), (await ApiFixture.Ok(client, HttpMethod.Get, "api/getJournalList?VoucherType=JV")).ToString());
            // An unknown column in the body gives a 400 whose message names that column.
            var wrong = await ApiFixture.Send(client, HttpMethod.Get, "api/getJournalList", new { NOSUCHCOLUMN = 1 });
            Assert.Equal(HttpStatusCode.BadRequest, wrong.status);
            Assert.Contains("NOSUCHCOLUMN", (string)wrong.body);

            var journal = (await ApiFixture.Ok(client, HttpMethod.Post, "api/getJournal", new { VCHRNO = "JV1401-MMX-82/83" }))["result"];
            // Ordering by the bool puts false first, so the non-bank line (500 debit) comes before
            // AT1401 (0 debit).
            Assert.Equal(new[] { 500m, 0m }, journal["tranList"].OrderBy(l => (string)l["A_ACID"] == "AT1401").Select(l => (decimal)l["DRAMNT"]));
            // getJournal refuses the number of an expenses voucher.
            Assert.Equal(HttpStatusCode.BadRequest, (await ApiFixture.Send(client, HttpMethod.Post, "api/getJournal", new { VCHRNO = "EV1401-MMX-82/83" })).status);

            Assert.Contains("EV1401-MMX-82/83", (await ApiFixture.Ok(client, HttpMethod.Get, "api/getExpensesVoucherList")).Select(v => (string)v["VCHRNO"]));
            Assert.Equal(120m, (decimal)(await ApiFixture.Ok(client, HttpMethod.Post, "api/getExpensesVoucher", new { VCHRNO = "EV1401-MMX-82/83" }))["result"]["main"]["NETAMNT"]);
        }

        [Fact]
        public async Task DayCloseAndSync()
        {
            var client = await _api.SignIn();
            // yyyy-MM-dd matches both the query parameter and the date inside the server's
            // messages.
            string today = DateTime.Today.ToString("yyyy-MM-dd");
            // api/dayClose (CommonController) closes today too: start from an open day.
            using (var con = new SqlConnection(_api.CompanyConnectionString))
                con.Execute("DELETE FROM DAYCLOSE WHERE CLOSEDATE = @day", new { day = DateTime.Today });
            Assert.Equal("ok", (string)(await ApiFixture.Ok(client, HttpMethod.Get, "api/checkDayClose?date=" + today))["status"]);
            // The message is nested one level deeper than status, under result.result.
            Assert.Equal($"Day {today} closed", (string)(await ApiFixture.Ok(client, HttpMethod.Post, "api/saveDayCloseInfo"))["result"]["result"]);
            var closed = await ApiFixture.Send(client, HttpMethod.Get, "api/checkDayClose?date=" + today);
            // A closed day gives 400 with status "error" and the closed-day message.
            Assert.Equal((HttpStatusCode.BadRequest, "error", $"Day {today} is closed"), (closed.status, (string)closed.body["status"], (string)closed.body["result"]));
            // Closing the same day twice is refused.
            Assert.Equal(HttpStatusCode.BadRequest, (await ApiFixture.Send(client, HttpMethod.Post, "api/saveDayCloseInfo")).status);

            // With sync disabled, result2 of the report is 0, while result still lists the TI
            // prefix.
            await ApiFixture.Ok(client, HttpMethod.Get, "api/disableTransactionSync");
            var report = await ApiFixture.Ok(client, HttpMethod.Get, "api/getTransactionSyncReport");
            Assert.Equal(0, (int)report["result2"]);
            Assert.Contains("TI", report["result"].Select(r => (string)r["VOUCHERPREFIX"]));
        }

        [Fact]
        public async Task PartyTree()
        {
            var client = await _api.SignIn();
            // Top-level node PAG1401 has exactly one child. That child carries its own menucode
            // and a Parent back-reference holding the root's id.
            var root = (await ApiFixture.Ok(client, HttpMethod.Get, "api/getPaTree")).Single(n => (string)n["id"] == "PAG1401");
            var child = root["children"].Single();
            Assert.Equal(("PAG1402", "PG1402", "PAG1401"), ((string)child["id"], (string)child["menucode"], (string)child["Parent"]["id"]));
        }

        [Fact]
        public async Task YearEndCarriesClosingStockAndAFailureIsA400()
        {
            var client = await _api.SignIn();
            // The using declaration keeps the connection open until the method ends, so the
            // restore and the final check can both use it.
            using var con = new SqlConnection(_api.CompanyConnectionString);
            // With OPENINGSTOCK gone, year-end inventory fails, and the server reports the failure
            // as a 400.
            con.Execute("DROP TABLE OPENINGSTOCK");
            try
            {
                // The raw client is used because the error reply is checked as text.
                var failed = await client.GetAsync("api/yearEndingInventory");
                Assert.Equal(HttpStatusCode.BadRequest, failed.StatusCode);
                Assert.StartsWith("Error on Inventory Ending.Error Detail : ", await failed.Content.ReadAsStringAsync());
            }
            finally
            {
                // Runs even when the asserts above fail. It recreates the table with the columns
                // the final query reads, so the second run and other tests still find it.
                con.Execute("CREATE TABLE OPENINGSTOCK (PhiscalID VARCHAR(10), DIVISION VARCHAR(10), MCODE VARCHAR(25), WAREHOUSE VARCHAR(50), QUANTITY DECIMAL(18,2))");
            }
            // The second run succeeds and carries 7 units of M001 in Main Store into year 82/83.
            var done = await ApiFixture.Ok(client, HttpMethod.Get, "api/yearEndingInventory");
            Assert.Equal(("ok", "success"), ((string)done["status"], (string)done["result"]));
            Assert.Equal(7m, con.ExecuteScalar<decimal>("SELECT QUANTITY FROM OPENINGSTOCK WHERE PhiscalID = '82/83' AND MCODE = 'M001' AND WAREHOUSE = 'Main Store'"));
        }
    }
}
