/*
 * Signs in, saves five vouchers with known amounts through one helper plus a journal, asks for a
 * reprint caption on the sale, then checks that each of the fifteen report definitions gives the
 * figures those vouchers imply. Save builds every voucher the same way, so each expected number
 * follows from quantity times 100 plus VAT. Figure picks one row per report by a key that must be
 * unique in it. The reports are read twice: through api/reportspcall with only today's dates, and
 * through api/loadReports with a dialog's parameters.
 */
using System.Net;
using Newtonsoft.Json;
using Newtonsoft.Json.Linq;
using Xunit;

namespace ERPServer.Tests
{
    /// <summary>
    /// The fifteen report definitions that the program puts in REPORTMASTER, run on vouchers saved
    /// through api/saveTransaction for the accounts of company.reports2.sql (PA3301 a customer,
    /// PA3302 a supplier, AT3301 cash), which are deleted again, as other tests list the vouchers
    /// of a kind whole.
    /// </summary>
    [Collection("api")]
    public class ReportDefinitionTests
    {
        /// <summary>
        /// Formatted for the query strings; the vouchers themselves are dated with DateTime.Today,
        /// so both name the day the test runs.
        /// </summary>
        private static readonly string Today = DateTime.Today.ToString("yyyy-MM-dd");
        private readonly ApiFixture _api;

        public ReportDefinitionTests(ApiFixture api)
        {
            _api = api;
        }

        /// <summary>
        /// Serialises the body to JSON and hands it to ApiFixture.Send, giving back the status with
        /// the parsed answer.
        /// </summary>
        private static Task<(HttpStatusCode status, JToken body)> Post(HttpClient client, string route, object body) => ApiFixture.Send(client, HttpMethod.Post, route, JsonConvert.SerializeObject(body));


        /// <summary>Saves a voucher of one line of item M1601 at 100, with VAT at vat percent, and gives its number.</summary>
        private async Task<string> Save(HttpClient client, string type, string prefix, string billTo, decimal quantity, decimal vat, object extra)
        {
            // Worked example: quantity 3 at VAT 13 gives amount 300, TAXABLE 300, VATAMNT 39 and
            // NETAMNT 339; with VAT 0 the whole amount goes to NONTAXABLE and NETAMNT equals the
            // amount.
            decimal amount = quantity * 100;
            var voucher = JObject.FromObject(new
            {
                VoucherType = type, Mode = "NEW", VoucherPrefix = prefix, DIVISION = "MMX", PhiscalID = "83/84", TRNDATE = DateTime.Today, TRNMODE = "Credit",
                BILLTO = billTo, MWAREHOUSE = "Main Store", TOTAMNT = amount, TAXABLE = vat > 0 ? amount : 0, NONTAXABLE = vat > 0 ? 0 : amount,
                VATAMNT = amount * vat / 100, NETAMNT = amount + amount * vat / 100,
                ProdList = new[] { new { MCODE = "M1601", Quantity = quantity, RATE = 100m, AMOUNT = amount } }
            });
            // Merge overwrites default properties with those of extra, so the cash sale's TRNMODE
            // of Cash replaces Credit, and it adds fields such as TRNAC, PARAC, REFBILL or
            // REMARKS.
            voucher.Merge(JObject.FromObject(extra));
            var saved = await Post(client, "api/saveTransaction", new { data = voucher });
            // The body is the failure message, so a refused save shows the server's reason.
            Assert.True(saved.status == HttpStatusCode.OK, saved.body.ToString());
            return (string)saved.body["savedvchrno"];
        }

        /// <summary>The rows of the report through api/reportspcall for today.</summary>
        private static async Task<JToken> Rows(HttpClient client, string report)
        {
            var response = await client.GetAsync($"api/reportspcall/{report}?start={Today}&end={Today}");
            Assert.Equal(HttpStatusCode.OK, response.StatusCode);
            return (await ApiFixture.Read(response))["res"];
        }

        /// <summary>
        /// Single throws unless exactly one row has that key value, so each lookup also checks that
        /// the voucher or account appears once in the report.
        /// </summary>
        private static decimal Figure(JToken rows, string key, string value, string column) => (decimal)rows.Single(r => (string)r[key] == value)[column];

        [Fact]
        public async Task ReportsRunOnSavedVouchers()
        {
            var client = await _api.SignIn();
            // Customer sale: 3 × 100 plus 13% VAT gives 339, of which 39 is VAT and 300 taxable.
            string sale = await Save(client, "SALESINVOICE", "TI", "Report Customer 33", 3, 13, new { TRNAC = "PA3301", PARAC = "PA3301" });
            // Cash sale of 100 with no VAT to the cash account; it must appear in the abbreviated
            // sales report and be missing from the VAT register with WITHABB 0.
            string cashSale = await Save(client, "SALESINVOICE", "TI", "Walk-in 33", 1, 0, new { TRNMODE = "Cash", TRNAC = "AT3301" });
            // Supplier purchase: 500 plus 65 VAT gives 565 credited to PA3302, under supplier bill
            // SB3301, the key of the purchase register row.
            await Save(client, "PURCHASEINVOICE", "PI", "Report Supplier 33", 5, 13, new { TRNAC = "PA3302", PARAC = "PA3302", REFBILL = "SB3301", AdditionalObj = new { } });
            // Credit note of 100 plus 13 gives 113 against the customer, leaving it 339 − 113 =
            // 226 in debit.
            string creditNote = await Save(client, "CREDITNOTE", "CN", "Report Customer 33", 1, 13, new { TRNAC = "PA3301", PARAC = "PA3301", REMARKS = "Return 33" });
            string debitNote = await Save(client, "DEBITNOTE", "DN", "Report Supplier 33", 1, 13, new { TRNAC = "PA3302", PARAC = "PA3302" });
            // Journal moves 200 from cash to the supplier, so the supplier ends at 565 − 113
            // (debit note) − 200 = 252 Cr and cash at 100 − 200.
            var journal = await Post(client, "api/saveTransaction", new { data = new { VoucherType = "JOURNALVOUCHER", Mode = "NEW", VoucherPrefix = "JV", DIVISION = "MMX", PhiscalID = "83/84", TRNDATE = DateTime.Today,
                TrntranList = new[] { new { A_ACID = "PA3302", DRAMNT = 200m, CRAMNT = 0m }, new { A_ACID = "AT3301", DRAMNT = 0m, CRAMNT = 200m } } } });
            Assert.True(journal.status == HttpStatusCode.OK, journal.body.ToString());
            // The first caption asked for on this sale is expected to be Original; the
            // tranactivitylog checks at the end look for a REPRINT entry for this voucher.
            Assert.Equal("Original", (string)(await Post(client, "api/GetReprintCaption", new { VCHRNO = sale, DIVISION = "MMX", PHISCALID = "83/84", REMARKS = "report 33" })).body["result"]);

            var names = (await ApiFixture.Read(await client.GetAsync("api/getReportDetails")))["result"].Select(r => (string)r["name"]);
            // All fifteen names must be in the catalogue; Intersect ignores any other reports the
            // server lists.
            Assert.Equal(15, names.Intersect(new[] { "acledger", "partyLedger", "ledgergroup", "partygroup", "trialbalance", "debitorsreport", "creditorsreport", "abbreviatedsalesreport",
                "vatsalesregistery", "creditnotesalesregister", "annex7", "salescollectionuserwise", "purchaseregisterreport", "debitnoteregisterreport", "tranactivitylog" }).Count());

            // Through api/reportspcall: today's dates, and the values that each definition's reportQuery fixes.
            Assert.Equal(100m, Figure(await Rows(client, "acledger"), "VNO", cashSale, "DRAMNT"));
            Assert.Equal(113m, Figure(await Rows(client, "partyLedger"), "VNO", creditNote, "CRAMNT"));
            var ledgers = await Rows(client, "ledgergroup");
            Assert.Equal(200m, Figure(ledgers, "ACNAME", "Report Cash 33", "RUNNING_CR"));
            // The supplier is a party account: it must be absent from the ledger groups but
            // present in partygroup below.
            Assert.DoesNotContain("Report Supplier 33", ledgers.Select(r => (string)r["ACNAME"]));
            var parties = await Rows(client, "partygroup");
            Assert.Equal(252m, Figure(parties, "ACNAME", "Report Supplier 33", "CLOSING_BL"));
            Assert.Equal("Cr", (string)parties.Single(r => (string)r["ACNAME"] == "Report Supplier 33")["C_DRCR"]);
            // trialbalance and creditorsreport are keyed by ACCODE, S3302 for the supplier, and
            // both show the same 252.
            Assert.Equal(252m, Figure(await Rows(client, "trialbalance"), "ACCODE", "S3302", "CLOSING_CR"));
            Assert.Equal(226m, Figure(await Rows(client, "debitorsreport"), "ACCODE", "C3301", "AMOUNT"));
            Assert.Equal(252m, Figure(await Rows(client, "creditorsreport"), "ACCODE", "S3302", "AMOUNT"));
            Assert.Equal(100m, Figure(await Rows(client, "abbreviatedsalesreport"), "VOUCHER", cashSale, "NETSALES"));
            Assert.Equal(39m, Figure(await Rows(client, "vatsalesregistery"), "VCHRNO", sale, "VATAMNT"));
            Assert.Equal(13m, Figure(await Rows(client, "creditnotesalesregister"), "VCHRNO", creditNote, "VATAMNT"));
            var annex = (await Rows(client, "annex7")).Single(r => (string)r["BILL_NO"] == sale);
            Assert.Equal(300m, (decimal)annex["TAXABLE_AMOUNT"]);
            Assert.Equal("Yes", (string)annex["IS_PRINTED"]);
            Assert.Equal(339m, Figure(await Rows(client, "salescollectionuserwise"), "ACNAME", "Report Customer 33", "RUNNING_DR"));
            Assert.Equal(565m, Figure(await Rows(client, "purchaseregisterreport"), "Bill No", "SB3301", "Total Amount"));
            Assert.Equal(13m, Figure(await Rows(client, "debitnoteregisterreport"), "Bill No", debitNote, "Tax Amount"));
            // Checked as at least one, so other entries by the same user don't break it.
            Assert.True(Figure(await Rows(client, "tranactivitylog"), "UserId", ApiFixture.UserName, "TOT_REPRINT") >= 1);

            // Through api/loadReports with a dialog's parameters (a division of "%" is every division).
            async Task<JToken> Load(string report, object dialog) => (await Post(client, "api/loadReports", new { reportname = report, reportparam = JsonConvert.SerializeObject(dialog) })).body["result"];
            // The cash ledger for today must hold balances of 100 from the cash sale and −200 from
            // the journal credit; sorting first makes row order irrelevant.
            var ledger = await Load("acledger", new { ACID = "AT3301", DATE1 = Today, DATE2 = Today, DIVISION = "%", SHOWPRODUCTDETAIL = 0, ShowBsDate = 0, REPORTBYCOSTCENTER = 0, SUMMARYREPORT = 0 });
            Assert.Equal(new[] { -200m, 100m }, ledger.Select(r => (decimal)r["BALANCE"]).OrderBy(b => b));
            // With WITHABB 0 the VAT sales register must leave out the cash sale that
            // abbreviatedsalesreport holds.
            Assert.DoesNotContain(cashSale, (await Load("vatsalesregistery", new { DATE1 = Today, DATE2 = Today, DIVISION = "%", WITHABB = 0 })).Select(r => (string)r["VCHRNO"]));
            // Single requires exactly one log row for the sale, and its mode must be REPRINT.
            var log = await Load("tranactivitylog", new { DATE1 = Today, DATE2 = Today, USER = "%", FORM = "%", ACTION = "%", FLAG = 1 });
            Assert.Equal("REPRINT", (string)log.Single(r => (string)r["VchrNo"] == sale)["TrnMode"]);
        }
    }
}
