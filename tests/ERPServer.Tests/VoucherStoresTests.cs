/*
 * Tests that vouchers saved through api/saveTransaction reach the type-specific checks, lists and
 * look-ups. The Voucher helper builds a today-dated cash voucher of one M1601 line and merges
 * test-specific overrides into it. Save posts the voucher and returns the number the server
 * assigns, which the tests then look up through other endpoints. Nested local functions (Refused,
 * Stock, Waiting) capture the signed-in client to repeat one request and reduce its reply to the
 * value under test.
 */
using System.Net;
using Newtonsoft.Json;
using Newtonsoft.Json.Linq;
using Xunit;

namespace ERPServer.Tests
{
    /// <summary>
    /// Vouchers saved through api/saveTransaction reach the tables their checks, lists and look-ups
    /// read by type: proformas in INVMAIN, purchases in PURMAIN, GRNs in GRNMAIN, journals
    /// in RMD_TRNMAIN, stock moves in STOCKSUMMARY, the type's name, salesman, expiry, discount and
    /// posting state in TRNMAIN/TRNPROD; a new number is past those of all these tables. Item M1601 and the parties PA1601/PA1602 are
    /// company.transactions.sql's; the rest is saved here under keys with 3201.
    /// </summary>
    [Collection("api")]
    public class VoucherStoresTests
    {
        /// <summary>
        /// Collection fixture shared by the "api" collection; it supplies signed-in clients.
        /// </summary>
        private readonly ApiFixture _api;

        public VoucherStoresTests(ApiFixture api)
        {
            _api = api;
        }

        /// <summary>A new voucher of the type, dated today, of one line of M1601 at 100.</summary>
        private static JObject Voucher(string type, string prefix, decimal quantity, object extra = null)
        {
            // A JObject is built, rather than an anonymous object, so that tests can merge
            // overrides into it and edit nested values by index. NETAMNT and AMOUNT are quantity
            // times 100, so a quantity of 2 gives 200.
            var voucher = JObject.FromObject(new
            {
                VoucherType = type, VoucherPrefix = prefix, Mode = "NEW", DIVISION = "MMX", PhiscalID = "83/84", TRNDATE = DateTime.Today,
                TRNMODE = "Cash", TRNAC = "AT01002", PARAC = "PA1602", BILLTO = "Soap Supplier 1602", MWAREHOUSE = "Store 3201", NETAMNT = quantity * 100,
                AdditionalObj = new { },
                ProdList = new[] { new { MCODE = "M1601", Quantity = quantity, RATE = 100m, AMOUNT = quantity * 100 } }
            });
            // Merge uses Newtonsoft's default settings: scalar properties of extra replace the
            // defaults, nested objects merge property by property, and arrays such as ProdList are
            // appended to the default line rather than replacing it.
            if (extra != null)
                voucher.Merge(JObject.FromObject(extra));
            return voucher;
        }

        /// <summary>
        /// Wraps the voucher as data and returns the savedvchrno of the reply.
        /// </summary>
        private static async Task<string> Save(HttpClient client, JObject voucher) =>
            (string)(await ApiFixture.Ok(client, HttpMethod.Post, "api/saveTransaction", new { data = voucher }))["savedvchrno"];

        [Fact]
        public async Task SecondProformaPurchaseAndGrnOfOneReferenceAreRefusedAndTheGrnIsListed()
        {
            var client = await _api.SignIn();
            // Each voucher below is saved once and then sent again unchanged. The second save is
            // refused because its reference was already used: REFORDBILL for the proforma, and
            // REFBILL with the supplier BILLTO for the purchase and the GRN.
            var proforma = Voucher("PROFORMAINVOICE", "PP", 1, new { REFORDBILL = "SO3201-MMX-83/84" });
            await Save(client, proforma);
            // The double space is part of the server's message.
            Assert.Equal((HttpStatusCode.BadRequest, "Sales Order has already been saved of  SO3201-MMX-83/84"), await Refused(proforma));

            var purchase = Voucher("PURCHASEINVOICE", "PI", 1, new { REFBILL = "INV3201" });
            await Save(client, purchase);
            Assert.Equal((HttpStatusCode.BadRequest, "Invoice number INV3201 already exist for Soap Supplier 1602"), await Refused(purchase));

            var grn = Voucher("GRN", "GR", 1, new { REFBILL = "PI3201-MMX-83/84", REMARKS = "GRN 3201" });
            string received = await Save(client, grn);
            Assert.Equal((HttpStatusCode.BadRequest, "Invoice number PI3201-MMX-83/84 already exist for Soap Supplier 1602"), await Refused(grn));
            // The GRN list reports BILLTO as SUPPLIER and MWAREHOUSE as WAREHOUSE, along with the
            // remarks.
            var listed = (await ApiFixture.Ok(client, HttpMethod.Post, "api/getGRNList", new { }))["result"].Single(g => (string)g["VCHRNO"] == received);
            Assert.Equal(("Soap Supplier 1602", "Store 3201", "GRN 3201"), ((string)listed["SUPPLIER"], (string)listed["WAREHOUSE"], (string)listed["REMARKS"]));

            // Declared after its uses, which C# allows for local functions. It returns the status
            // and the body as text.
            async Task<(HttpStatusCode, string)> Refused(JObject voucher)
            {
                var (status, body) = await ApiFixture.Send(client, HttpMethod.Post, "api/saveTransaction", new { data = voucher });
                return (status, body.ToString());
            }
        }

        [Fact]
        public async Task RejectedSavedProformaReversesOnce()
        {
            var client = await _api.SignIn();
            string proforma = await Save(client, Voucher("PROFORMAINVOICE", "PP", 2, new { BILLTO = "Branch 3201" }));
            // The reject route is a GET with query parameters, and its reply is a bare string.
            Assert.Equal("Performa invoice rejected", (string)await ApiFixture.Ok(client, HttpMethod.Get, $"api/RejectHOPerformaInvoice?voucherNo={Uri.EscapeDataString(proforma)}&remarks=3201&companyid=C001"));
            Assert.Equal("REJECTED", (string)(await ApiFixture.Ok(client, HttpMethod.Get, "api/getHOPerformaInvoice?voucherNo=" + Uri.EscapeDataString(proforma)))["result"]["STATUS"]);

            // A reversal points at the rejected proforma through REFBILL and is marked by
            // INVOICETYPE REVERSE, which is merged into the empty AdditionalObj.
            var reverse = Voucher("PROFORMAINVOICE", "PP", 2, new { REFBILL = proforma, AdditionalObj = new { INVOICETYPE = "REVERSE" } });
            var reversed = await ApiFixture.Ok(client, HttpMethod.Post, "api/saveTransaction", new { data = reverse });
            // The reversal gets the PQ prefix, not the PP prefix of the voucher sent.
            Assert.StartsWith("PQ", (string)reversed["savedvchrno"]);
            // The sent voucher still has the default BILLTO and warehouse, yet the saved reversal
            // holds Branch 3201 and Main Warehouse. The server therefore takes these values itself
            // rather than from the request.
            Assert.Equal(("Branch 3201", proforma), ((string)reversed["result"]["TrnMain"]["BILLTO"], (string)reversed["result"]["TrnMain"]["REFBILL"]));
            Assert.Equal(("Main Warehouse", 2m), ((string)reversed["result"]["ProdList"].Single()["WAREHOUSE"], (decimal)reversed["result"]["ProdList"].Single()["QUANTITY"]));
            // Saving the same reversal again is refused because the proforma is already cancelled.
            var again = await ApiFixture.Send(client, HttpMethod.Post, "api/saveTransaction", new { data = reverse });
            Assert.Equal((HttpStatusCode.BadRequest, proforma + " is already cancelled."), (again.status, again.body.ToString()));
        }

        [Fact]
        public async Task SavedBillIsFoundForReverseListedByTypeAndLessItsCreditNote()
        {
            var client = await _api.SignIn();
            string bill = await Save(client, Voucher("SALESINVOICE", "TI", 5, new { BILLTO = "Walk-in 3201" }));
            var found = await ApiFixture.Ok(client, HttpMethod.Post, "api/getVoucherForReverse", new { VCHRNO = bill });
            Assert.Equal(("Walk-in 3201", 5m), ((string)found["result"]["main"]["BILLTO"], (decimal)found["result"]["prodList"].Single()["QUANTITY"]));
            string filters = Uri.EscapeDataString(JsonConvert.SerializeObject(new[] { new { field = "VCHRNO", @operator = "eq", value = bill } }));
            // This list route has no api/ segment and selects the type by prefix=TI.
            var listed = (await ApiFixture.Ok(client, HttpMethod.Get, "GetItemPagedList?prefix=TI&currentPage=1&maxResultCount=10&filters=" + filters))["items"].Single();
            Assert.Equal("SALESINVOICE", (string)listed["VoucherType"]);

            // A credit note of 2 against the 5-unit bill leaves 5 − 2 = 3 units, which
            // getTotalQtyWithReverseDelivery reports.
            await Save(client, Voucher("CREDITNOTE", "CN", 2, new { REFBILL = bill }));
            var left = await ApiFixture.Ok(client, HttpMethod.Post, "api/getTotalQtyWithReverseDelivery", new { VCHRNO = bill });
            Assert.Equal(3m, (decimal)left["result"].Single()["QUANTITY"]);
        }

        [Fact]
        public async Task OrderTakesTheNumberGivenPastTheSeededOrdersAndIsListed()
        {
            var client = await _api.SignIn();
            // Overrides the year to 82/83 and the date, so the number falls in the seeded year's
            // PO series.
            var order = Voucher("PURCHASEORDER", "PO", 4, new { PhiscalID = "82/83", TRNDATE = "2026-03-10" });
            // getVoucherNo takes the voucher itself as its body and proposes the next number.
            string given = (string)(await ApiFixture.Ok(client, HttpMethod.Post, "api/getVoucherNo", order))["result"];
            Assert.Equal("PO902-MMX-82/83", given);
            // The first save takes the proposed number. Saving the same object again in NEW mode
            // gets the next one, 903.
            Assert.Equal(given, await Save(client, order));
            Assert.Equal("PO903-MMX-82/83", await Save(client, order));
            string filters = Uri.EscapeDataString(JsonConvert.SerializeObject(new[] { new { field = "VCHRNO", @operator = "eq", value = given } }));
            Assert.Single((await ApiFixture.Ok(client, HttpMethod.Get, "api/getordermainListForEdit/PO?currentPage=1&maxResultCount=10&filters=" + filters))["items"]);
        }

        [Fact]
        public async Task SavedJournalIsListedAndRead()
        {
            var client = await _api.SignIn();
            // A quantity of 0 zeroes the default amounts; NETAMNT is then set to 3201, with one
            // debit and one credit line that balance.
            var journal = Voucher("JOURNALVOUCHER", "JV", 0, new
            {
                NETAMNT = 3201m,
                TrntranList = new[] { new { A_ACID = "PA1601", DRAMNT = 3201m, CRAMNT = 0m }, new { A_ACID = "AT01002", DRAMNT = 0m, CRAMNT = 3201m } }
            });
            // Assigning through the indexer drops the default M1601 line. Merge would have
            // appended to ProdList instead of clearing it.
            journal["ProdList"] = new JArray();
            string saved = await Save(client, journal);
            Assert.Matches(@"^JV\d+-MMX-83/84$", saved);
            Assert.Contains(saved, (await ApiFixture.Ok(client, HttpMethod.Get, "api/getJournalList", new { VoucherType = "JV" })).Select(j => (string)j["VCHRNO"]));
            var read = (await ApiFixture.Ok(client, HttpMethod.Post, "api/getJournal", new { VCHRNO = saved }))["result"];
            Assert.Equal(3201m, (decimal)read["main"]["NETAMNT"]);
            // The debits are sorted because the order of the lines is not part of what is checked.
            Assert.Equal(new[] { 0m, 3201m }, read["tranList"].Select(l => (decimal)l["DRAMNT"]).OrderBy(d => d));
        }

        [Fact]
        public async Task PurchaseMovesStockAndItsEditReplacesTheMove()
        {
            var client = await _api.SignIn();
            // Sums stock of M1601 in Store 3202 only, so stock of the item in other warehouses
            // does not affect the totals.
            async Task<decimal> Stock() => (await ApiFixture.Ok(client, HttpMethod.Get, "api/getitemstock/M1601"))["result"]
                .Where(s => (string)s["WAREHOUSE"] == "Store 3202").Sum(s => (decimal)s["STOCK"]);
            var purchase = Voucher("PURCHASEINVOICE", "PI", 7, new { REFBILL = "INV3202", MWAREHOUSE = "Store 3202", BILLTO = "Supplier 3202" });
            string saved = await Save(client, purchase);
            Assert.Equal(7m, await Stock());

            // Switching to EDIT with the saved number turns the next save into an edit of that
            // purchase.
            purchase.Merge(JObject.FromObject(new { Mode = "EDIT", VCHRNO = saved }));
            purchase["ProdList"][0]["Quantity"] = 4m;
            // The edit keeps the number, and stock falls to 4 rather than 11, so the old movement
            // is replaced and not added to.
            Assert.Equal(saved, await Save(client, purchase));
            Assert.Equal(4m, await Stock());
            // Items bought from the supplier named in billTo, with its space escaped, are listed
            // with the edited quantity.
            var bought = await ApiFixture.Ok(client, HttpMethod.Get, "api/getMenuitemFromProdForReturnPagedList?currentPage=1&maxResultCount=10&billTo=Supplier%203202");
            Assert.Equal(("M1601", 4m), ((string)bought["items"].Single()["MCODE"], (decimal)bought["items"].Single()["QUANTITY"]));
        }

        [Fact]
        public async Task DashboardCountsSavedSalesmanSalesExpiriesAndSchemes()
        {
            var client = await _api.SignIn();
            string today = DateTime.Today.ToString("yyyy-MM-dd");
            // A value target of 9000 for SM3201 runs from today for 30 days.
            await ApiFixture.Ok(client, HttpMethod.Post, "api/saveAchievement", new { mode = "add", data = new { SSMCODE = "SM3201", FromDate = today, ToDate = DateTime.Today.AddDays(30).ToString("yyyy-MM-dd"), SalesValueTarget = 9000 } });
            // The sale carries the salesman, which counts toward the target, and a PrimaryDiscount
            // that the scheme list should show.
            string sale = await Save(client, Voucher("SALESINVOICE", "TI", 3, new
            {
                SALESMANID = "SM3201", BILLTO = "Walk-in 3203",
                ProdList = new[] { new { MCODE = "M1601", Quantity = 3m, RATE = 100m, AMOUNT = 300m, PrimaryDiscount = 3201m } }
            }));
            // The purchase line expires tomorrow, which puts it in the high-expiry list.
            string purchase = await Save(client, Voucher("PURCHASEINVOICE", "PI", 2, new
            {
                REFBILL = "INV3203",
                ProdList = new[] { new { MCODE = "M1601", Quantity = 2m, RATE = 100m, AMOUNT = 200m, EXPDATE = DateTime.Today.AddDays(1) } }
            }));

            var target = (await ApiFixture.Ok(client, HttpMethod.Get, $"api/getDashboardSalesByValueTarget?date={today}&salesmanId=SM3201&reporttype=V")).Single();
            Assert.Equal((9000m, 300m), ((decimal)target["TARGET"], (decimal)target["SALES"]));
            Assert.Contains(purchase, (await ApiFixture.Ok(client, HttpMethod.Get, "api/getDashboardHighExpiry?phiscalid=83/84")).Select(l => (string)l["VCHRNO"]));
            // Only the first row is taken, so this sale's discount line is expected to lead the
            // scheme list.
            var scheme = (await ApiFixture.Ok(client, HttpMethod.Get, "api/getDashboardHighScheme?phiscalid=83/84")).First();
            Assert.Equal((sale, 3201m), ((string)scheme["VCHRNO"], (decimal)scheme["PrimaryDiscount"]));
        }

        [Fact]
        public async Task PurchaseOfALatePostingPrefixWaitsToBePosted()
        {
            var client = await _api.SignIn();
            // Enables late posting for the PI prefix only, so TI vouchers are not held for
            // posting.
            await ApiFixture.Ok(client, HttpMethod.Post, "api/saveEnableLatePost", new { mode = "add", data = new { VOUCHERTYPE = "PI", ENABLELATEPOST = 1 } });
            string purchase = await Save(client, Voucher("PURCHASEINVOICE", "PI", 1, new { REFBILL = "INV3204" }));
            string sale = await Save(client, Voucher("SALESINVOICE", "TI", 1, new { BILLTO = "Walk-in 3204" }));
            async Task<IEnumerable<string>> Waiting(string prefix) =>
                (await ApiFixture.Ok(client, HttpMethod.Post, "api/getIndLateVoucherPosts", new { VOUCHERPREFIX = prefix }))["result"].Select(v => (string)v["VCHRNO"]);
            Assert.Contains(purchase, await Waiting("PI"));
            Assert.DoesNotContain(sale, await Waiting("TI"));

            // Posting the purchase removes it from the list of vouchers waiting for posting.
            Assert.Equal("1 vouchers posted", (string)(await ApiFixture.Ok(client, HttpMethod.Post, "api/saveVocuherPost", new { data = new[] { new { VCHRNO = purchase } } }))["result"]);
            Assert.DoesNotContain(purchase, await Waiting("PI"));
        }
    }
}
