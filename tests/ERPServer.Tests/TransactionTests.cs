/*
 * Drives the ERP HTTP API end to end through a signed-in client and checks the results both in the
 * JSON responses and directly in the company database (and once in the master database) with
 * Dapper queries. Every test gets the shared ApiFixture of the "api" collection, signs in, and
 * builds its sales bodies through Invoice, which supplies a cash sales invoice that each test
 * overrides key by key. Calls within a test depend on earlier ones: the voucher number returned by
 * a save is the key for the later print, edit, approval or cancel calls. Settings changed directly
 * in the database are put back in a finally block, so other tests sharing that database see the
 * defaults again.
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
    /// Sales and purchase transactions: voucher numbers, recalculation, saves and their checks,
    /// prints, held bills, stock settlements, approvals, backup and restore.
    /// </summary>
    [Collection("api")]
    public class TransactionTests
    {
        /// <summary>
        /// Shared by every class in the "api" collection, so the server, database and mail folder
        /// it exposes are shared by all of those tests.
        /// </summary>
        private readonly ApiFixture _api;

        /// <summary>
        /// xUnit passes in the single fixture instance of the collection.
        /// </summary>
        public TransactionTests(ApiFixture api)
        {
            _api = api;
        }

        /// <summary>
        /// Returns both the HTTP status and the parsed body, so the refusal tests can assert on the
        /// status and on the error text together.
        /// </summary>
        private static Task<(HttpStatusCode status, JToken body)> Post(HttpClient client, string route, object body) => ApiFixture.Send(client, HttpMethod.Post, route, body);

        /// <summary>A cash sales invoice of the fiscal year that today lies in.</summary>
        private static JObject Invoice(string billTo, decimal quantity, object extra = null)
        {
            // Quantity drives both the line and the header total: Invoice(name, 2) gives one M1601
            // line of 2 × 100 = 200 and a NETAMNT of 200, the figure the print check later
            // expects.
            var bill = JObject.FromObject(new
            {
                VoucherType = "SALESINVOICE",
                Mode = "NEW",
                VoucherPrefix = "TI",
                DIVISION = "MMX",
                PhiscalID = "83/84",
                TRNMODE = "Cash",
                TRNAC = "AT01002",
                BILLTO = billTo,
                MWAREHOUSE = "Main Store",
                NETAMNT = quantity * 100,
                ProdList = new[] { new { MCODE = "M1601", Quantity = quantity, RATE = 100m, AMOUNT = quantity * 100 } }
            });
            // JObject.Merge writes each property of extra over the default property of the same
            // name, so callers can switch voucher type, mode, account or prefix without rebuilding
            // the bill; keys that extra does not name keep their defaults.
            if (extra != null)
                bill.Merge(JObject.FromObject(extra));
            return bill;
        }

        [Fact]
        public async Task SalesInvoicesAreNumberedSavedPrintedEditedAndRecalculated()
        {
            var client = await _api.SignIn();
            // Asking for a number saves nothing; the pattern checks the prefix, a numeric counter,
            // the division and the fiscal ID, joined by hyphens.
            var number = await Post(client, "api/getVoucherNo", Invoice("Walk-in 1601", 1));
            Assert.Equal(HttpStatusCode.OK, number.status);
            string next = (string)number.body["result"];
            Assert.Matches(@"^TI\d+-MMX-83/84$", next);

            var first = await Post(client, "api/saveTransaction", new { data = Invoice("Walk-in 1601", 2) });
            Assert.Equal(HttpStatusCode.OK, first.status);
            Assert.Equal("ok", (string)first.body["status"]);
            // The saved number is the key for the print, reprint and edit steps below.
            string vchrno = (string)first.body["savedvchrno"];
            Assert.Equal("Walk-in 1601", (string)first.body["result"]["TrnMain"]["BILLTO"]);
            // Setting PARAC and the mobile tag makes the save also write a notification and a
            // mobile-creation record; the asserts after it read those rows back by voucher number.
            var second = await Post(client, "api/saveTransaction", new { data = Invoice("Branch 1603", 3, new { PARAC = "PA1603", tag = "mobile", AdditionalObj = new { CREATION_TYPE = "MOBILE_APP" } }) });
            string vchrno2 = (string)second.body["savedvchrno"];
            // The master connection is made by swapping the database name in the company
            // connection string; the notification is expected in both databases.
            using (var master = new SqlConnection(_api.CompanyConnectionString.Replace("ERPCompany", "ERPMaster")))
            {
                Assert.Equal("BR1603", master.ExecuteScalar<string>("SELECT TOCOMPANY FROM POS_NOTIFICATION WHERE REFNO = @vchrno2", new { vchrno2 }));
                Assert.Equal("MOBILE_APP", master.ExecuteScalar<string>("SELECT CREATION_TYPE FROM RMD_TAXINVOICE_MOBILE WHERE VCHRNO = @vchrno2", new { vchrno2 }));
            }
            using (var con = new SqlConnection(_api.CompanyConnectionString))
                Assert.Equal("BR1603", con.ExecuteScalar<string>("SELECT TOCOMPANY FROM POS_NOTIFICATION WHERE REFNO = @vchrno2", new { vchrno2 }));
            // Only checks that the notification hub's negotiate endpoint answers; no message is
            // read.
            Assert.Equal(HttpStatusCode.OK, (await client.PostAsync("notificationHub/negotiate?negotiateVersion=1", null)).StatusCode);
            Assert.NotEqual(vchrno, vchrno2);
            // Compares the counters that sit between the two-letter prefix and the first hyphen:
            // for TI12-MMX-83/84, Substring(2, 4 - 2) yields 12, and the later save must carry the
            // higher counter.
            Assert.True(int.Parse(vchrno2.Substring(2, vchrno2.IndexOf('-') - 2)) > int.Parse(vchrno.Substring(2, vchrno.IndexOf('-') - 2)));

            var print = await Post(client, "api/getDataForPrint", new { VCHRNO = vchrno, DIVISION = "MMX", PHISCALID = "83/84" });
            Assert.Equal(200m, (decimal)print.body["result"]["TrnMain"]["NETAMNT"]);
            Assert.Equal(2m, (decimal)print.body["result"]["ProdList"][0]["RealQty"]);
            // Each caption request counts as a print: the first is answered Original and the next
            // Copy of Original (1), so these two calls must stay in this order.
            Assert.Equal("Original", (string)(await Post(client, "api/GetReprintCaption", new { VCHRNO = vchrno, DIVISION = "MMX", PHISCALID = "83/84", REMARKS = "lost" })).body["result"]);
            Assert.Equal("Copy of Original (1)", (string)(await Post(client, "api/GetReprintCaption", new { VCHRNO = vchrno, DIVISION = "MMX", PHISCALID = "83/84", REMARKS = "again" })).body["result"]);

            // Edit mode reuses the saved number and replaces the bill; the one-row TRNPROD count
            // below shows that the product lines are replaced rather than appended to the earlier
            // line.
            var edited = await Post(client, "api/saveTransaction", new { data = Invoice("Walk-in 1601 edited", 4, new { Mode = "EDIT", VCHRNO = vchrno, TRNDATE = DateTime.Today }) });
            Assert.True(edited.status == HttpStatusCode.OK, edited.body.ToString());
            Assert.Equal(vchrno, (string)edited.body["savedvchrno"]);
            using (var con = new SqlConnection(_api.CompanyConnectionString))
            {
                Assert.Equal("Walk-in 1601 edited", con.ExecuteScalar<string>("SELECT BILLTO FROM TRNMAIN WHERE VCHRNO = @vchrno", new { vchrno }));
                Assert.Equal(1, con.ExecuteScalar<int>("SELECT COUNT(*) FROM TRNPROD WHERE VCHRNO = @vchrno", new { vchrno }));
            }

            // The line with an empty MCODE is dropped, hence Single. The expected figures fit a
            // gross of 200, 20 off for the 10% line discount and 23.4 of tax: 200 - 20 + 23.4 =
            // 203.4.
            var recalculated = await Post(client, "api/recalculate", new { data = new { ProdList = new object[] { new { MCODE = "M1601", Quantity = 2m, INDDISCOUNTRATE = 10m }, new { MCODE = "" } } } });
            Assert.True(recalculated.status == HttpStatusCode.OK, recalculated.body.ToString());
            // The recalculated bill comes back as a JSON string inside result, so it has to be
            // parsed a second time.
            var bill = JObject.Parse((string)recalculated.body["result"]);
            Assert.Single(bill["ProdList"]);
            Assert.Equal(200m, (decimal)bill["TOTAMNT"]);
            Assert.Equal(23.4m, (decimal)bill["VATAMNT"]);
            Assert.Equal(203.4m, (decimal)bill["NETAMNT"]);
        }
    
        [Fact]
        public async Task SavesAreRefusedWhereTheRulesSay()
        {
            var client = await _api.SignIn();
            // The same credit customer and account are used twice: 15 units (1500) must be refused
            // with the credit-limit message, while 5 units (500) are accepted.
            var credit = await Post(client, "api/saveTransaction", new { data = Invoice("Credit Customer 1601", 15, new { TRNMODE = "Credit", TRNAC = "PA1601", PARAC = "PA1601" }) });
            Assert.Equal(HttpStatusCode.BadRequest, credit.status);
            Assert.StartsWith("Credit Limit is Exceeded", (string)credit.body);
            Assert.Equal(HttpStatusCode.OK, (await Post(client, "api/saveTransaction", new { data = Invoice("Credit Customer 1601", 5, new { TRNMODE = "Credit", TRNAC = "PA1601", PARAC = "PA1601" }) })).status);

            // A second sales invoice against the same REFBILL is refused with a message that names
            // that reference.
            Assert.Equal(HttpStatusCode.OK, (await Post(client, "api/saveTransaction", new { data = Invoice("Order 1601", 1, new { REFBILL = "PI1601-MMX-83/84" }) })).status);
            var again = await Post(client, "api/saveTransaction", new { data = Invoice("Order 1601", 1, new { REFBILL = "PI1601-MMX-83/84" }) });
            Assert.Equal("Sales Invoice has been created For PI1601-MMX-83/84", (string)again.body);

            // DAMAGE has no save path, so the server answers 400 with a message saying so.
            var noCase = await Post(client, "api/saveTransaction", new { data = Invoice("Damage 1601", 1, new { VoucherType = "DAMAGE", VoucherPrefix = "DM" }) });
            Assert.Equal(HttpStatusCode.BadRequest, noCase.status);
            Assert.Contains("VoucherType is not yet defined for save", noCase.body.ToString());
            // The print route rejects both the string body "null" and a body without VCHRNO.
            Assert.Equal("invalid parameter", (string)(await Post(client, "api/getDataForPrint", "null")).body);
            Assert.Equal(HttpStatusCode.BadRequest, (await Post(client, "api/getDataForPrint", new { DIVISION = "MMX" })).status);

            // Turns on the reference-number rules in SETTING; the finally block turns them off
            // again, so later tests in the shared database can save without a CHALANNO.
            using (var con = new SqlConnection(_api.CompanyConnectionString))
                con.Execute("UPDATE SETTING SET RefNoReqInvEntry = 1, EnableRefno = 1");
            try
            {
                // A new session is opened after the update; the checks below rely on the save
                // seeing the changed settings.
                var strict = await _api.SignIn();
                Assert.Equal("Reference no. cannot be empty!", (string)(await Post(strict, "api/saveTransaction", new { data = Invoice("Ref 1601", 1) })).body);
                Assert.Equal(HttpStatusCode.OK, (await Post(strict, "api/saveTransaction", new { data = Invoice("Ref 1601", 1, new { CHALANNO = "CH1601" }) })).status);
                // A CHALANNO may be used only once: repeating the same save is refused as a
                // duplicate.
                Assert.Equal("Reference no. is already existed!", (string)(await Post(strict, "api/saveTransaction", new { data = Invoice("Ref 1601", 1, new { CHALANNO = "CH1601" }) })).body);
            }
            finally
            {
                using var con = new SqlConnection(_api.CompanyConnectionString);
                con.Execute("UPDATE SETTING SET RefNoReqInvEntry = 0, EnableRefno = 0");
            }
        }

        [Fact]
        public async Task BillsAreHeldRecalledAndListed()
        {
            var client = await _api.SignIn();
            // Builds a held bill with one line; reusing an SNO with a new quantity is how the test
            // exercises replacing a held bill.
            object Bill(int sno, decimal qty) => new
            {
                SNO = sno, PARAC = "PA1601", USER = ApiFixture.UserName, BILL_AMOUNT = qty * 100, ENTRY_DATE = DateTime.Today,
                HOLDBILL_SUB = new[] { new { ID = 1, SNO = sno, PRODUCT = "M1601", TOTALQTY = qty, RATE = 100m, AMOUNT = qty * 100 } }
            };
            Assert.Equal(HttpStatusCode.OK, (await Post(client, "api/saveholdbill", Bill(16011, 1))).status);
            Assert.Equal(HttpStatusCode.OK, (await Post(client, "api/saveholdbill", Bill(16012, 2))).status);
            // Saves SNO 16011 again with quantity 3; the recall below expects a single line of 3,
            // so the second save replaces the first.
            Assert.Equal(HttpStatusCode.OK, (await Post(client, "api/saveholdbill", Bill(16011, 3))).status);

            var recalled = (await Post(client, "api/recallholdbill", new { SNO = 16011, PARAC = "PA1601" })).body;
            Assert.Equal("Credit Customer 1601", (string)recalled["ACNAME"]);
            Assert.Equal(3m, (decimal)recalled["HOLDBILL_SUB"].Single()["TOTALQTY"]);
            // An SNO with no held bill, sent without PARAC, is answered 400.
            Assert.Equal(HttpStatusCode.BadRequest, (await Post(client, "api/recallholdbill", new { SNO = 16019 })).status);

            // The list route takes its filters as a URL-escaped JSON array of field/operator/value
            // objects.
            var filters = Uri.EscapeDataString(JsonConvert.SerializeObject(new[] { new { field = "PARAC", @operator = "eq", value = "PA1601" } }));
            var list = (await ApiFixture.Send(client, HttpMethod.Get, "api/recallallholdbill?currentPage=1&maxResultCount=10&sort=-SNO&filters=" + filters)).body;
            Assert.True((int)list["resultCount"] >= 2);
            // resultCount may include held bills from other tests, so only SNOs 16010 to 16019 are
            // kept (n / 10 == 1601); the sort -SNO puts 16012 before 16011, and the replaced 16011
            // appears only once.
            Assert.Equal(new[] { 16012, 16011 }, list["result"].Select(b => (int)b["SNO"]).Where(n => n / 10 == 1601).ToArray());
        }

        [Fact]
        public async Task SettlementsApprovalsAndBackupsAreSaved()
        {
            var client = await _api.SignIn();
            // Builds the mode-plus-data envelope that the stock settlement routes take; a null
            // VCHRNO lets the server number a NEW settlement.
            object Settlement(string mode, string vchrno, decimal qty) => new
            {
                mode,
                data = new { VoucherType = "StockSettlement", VoucherPrefix = "SS", DIVISION = "MMX", PhiscalID = "83/84", VCHRNO = vchrno, TRNDATE = DateTime.Today, MWAREHOUSE = "Main Store", ProdList = new[] { new { MCODE = "M1601", Quantity = qty } } }
            };
            var saved = await Post(client, "api/saveStockSettlement", Settlement("NEW", null, 2));
            string vchrno = (string)saved.body["savedvchrno"];
            Assert.StartsWith("SS", vchrno);
            // Editing under the returned number with quantity 3 replaces the line, which
            // getStockSettlement then shows as the single QUANTITY.
            Assert.Equal(HttpStatusCode.OK, (await Post(client, "api/saveStockSettlement", Settlement("EDIT", vchrno, 3))).status);
            Assert.Equal(3m, (decimal)(await Post(client, "api/getStockSettlement", new { VCHRNO = vchrno })).body["result"].Single()["QUANTITY"]);
            Assert.Equal(HttpStatusCode.OK, (await Post(client, "api/saveApprovalStockSettlement", Settlement("NEW", vchrno, 3))).status);
            // The approval route does not accept DELETE and answers 400.
            Assert.Equal(HttpStatusCode.BadRequest, (await Post(client, "api/saveApprovalStockSettlement", Settlement("DELETE", vchrno, 3))).status);
            // An empty body yields an empty result string rather than an error.
            Assert.Equal("", (string)(await Post(client, "api/calculateStockAdjustment", new { })).body["result"]);

            // The approval save returns the voucher under result.VCHRNO rather than under
            // savedvchrno.
            var approval = await Post(client, "api/saveApprovalTransaction", new { mode = "NEW", data = Invoice("Transfer 1601", 1, new { VoucherType = "TANSFERVOUCHER", VoucherPrefix = "ST", TRNDATE = DateTime.Today }) });
            string transfer = (string)approval.body["result"]["VCHRNO"];
            Assert.Equal("ok", (string)(await Post(client, "api/saveApprovedStockTransfer", new { mode = "NEW", data = new { VCHRNO = transfer } })).body["status"]);
            // An unknown voucher gives a status of error in the body instead of ok.
            Assert.Equal("error", (string)(await Post(client, "api/saveApprovedStockTransfer", new { mode = "NEW", data = new { VCHRNO = "ST0-X" } })).body["status"]);
            using (var con = new SqlConnection(_api.CompanyConnectionString))
                Assert.Equal(1, con.ExecuteScalar<int>("SELECT APPROVED FROM TRNMAIN WHERE VCHRNO = @transfer", new { transfer }));

            // The backup is taken after the transfer was saved and approved, so the restore below
            // must keep that transfer.
            Assert.Equal(HttpStatusCode.OK, (await Post(client, "api/Backup", new { })).status);
            using (var con = new SqlConnection(_api.CompanyConnectionString))
                con.Execute("INSERT INTO HOLDBILL_MAIN (SNO, PARAC) VALUES (16015, 'PA1601')");
            Assert.Equal(HttpStatusCode.OK, (await Post(client, "api/Restore", new { })).status);
            using (var con = new SqlConnection(_api.CompanyConnectionString))
            {
                Assert.Equal(0, con.ExecuteScalar<int>("SELECT COUNT(*) FROM HOLDBILL_MAIN WHERE SNO = 16015"));
                Assert.Equal(1, con.ExecuteScalar<int>("SELECT COUNT(*) FROM TRNMAIN WHERE VCHRNO = @transfer", new { transfer }));
            }
        }

        [Fact]
        public async Task OrdersAreMailedAndVouchersAdjustedCancelledAndSavedInBatches()
        {
            var client = await _api.SignIn();
            // Saving a purchase order for a supplier sends a mail, written as an .eml file into
            // the fixture's mail folder.
            var saved = await Post(client, "api/saveTransaction", new { data = Invoice("Soap Supplier 1602", 4, new { VoucherType = "PURCHASEORDER", VoucherPrefix = "PO", PARAC = "PA1602", TRNDATE = DateTime.Today }) });
            Assert.Equal(HttpStatusCode.OK, saved.status);
            string order = (string)saved.body["savedvchrno"];
            // Sent from the seeded SETTING.SENDEREMAIL.
            var mail = Directory.GetFiles(_api.MailFolder, "*.eml").Select(File.ReadAllText).Single(m => m.Contains("Purchase order of voucher no: " + order));
            Assert.Contains("From: erp@example.com", mail);
            Assert.Contains("supplier1602@example.com", mail);
            Assert.Contains("You have received Purchase Order from Demo Trading", mail);
            // The order is sent as an attached CSV file.
            Assert.Contains(".csv", mail);

            // The rate-adjustment load returns the order's line; NEWRATE starts at the saved RATE
            // of 100.
            var rates = await Post(client, "api/getLoadNewRateAdjustment", new { VCHRNO = order });
            Assert.Equal(100m, (decimal)rates.body["result"].Single()["NEWRATE"]);
            // The debit note against the order posts its NETAMNT of 40 as the debit amount in
            // TRNTRAN.
            var note = await Post(client, "api/saveDebitNoteRateAdjustment", new { data = new { VoucherType = "DEBITNOTE", VoucherPrefix = "DR", PhiscalID = "83/84", TRNDATE = DateTime.Today, TRNAC = "PA1602", NETAMNT = 40m, REFBILL = order } });
            string debitNote = (string)note.body["result"]["VCHRNO"];
            using (var con = new SqlConnection(_api.CompanyConnectionString))
                Assert.Equal(40m, con.ExecuteScalar<decimal>("SELECT DRAMNT FROM TRNTRAN WHERE VCHRNO = @debitNote", new { debitNote }));
            // Cancelling sets TRNMAIN.STATUS to CANCEL; an unknown number is answered 400.
            Assert.Equal(HttpStatusCode.OK, (await Post(client, "api/cancelAcVouchers", new { VCHRNO = debitNote })).status);
            Assert.Equal(HttpStatusCode.BadRequest, (await Post(client, "api/cancelAcVouchers", new { VCHRNO = "DR0-X" })).status);
            using (var con = new SqlConnection(_api.CompanyConnectionString))
                Assert.Equal("CANCEL", con.ExecuteScalar<string>("SELECT STATUS FROM TRNMAIN WHERE VCHRNO = @debitNote", new { debitNote }));

            // Sends two bills in one request under one tag; the result holds one entry per bill.
            var batch = await Post(client, "api/saveMultipleTransaction?tag=import1601", new[] { new { data = Invoice("Batch 1601", 1, new { TRNDATE = DateTime.Today }) }, new { data = Invoice("Batch 1601", 2, new { TRNDATE = DateTime.Today }) } });
            Assert.Equal(2, batch.body["result"].Count());
            // The customer CSV lists customers only, so the supplier saved above must not appear
            // in it.
            var customers = await (await client.GetAsync("api/downloadCustomerCsv")).Content.ReadAsStringAsync();
            Assert.Contains("Credit Customer 1601", customers);
            Assert.DoesNotContain("Soap Supplier 1602", customers);
            Assert.Equal("ok", (string)(await Post(client, "api/calculateMembersPoint", new { data = new { NETAMNT = 500m } })).body["status"]);
        }
}
}
