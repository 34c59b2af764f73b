/*
 * Exercises the report and printing endpoints against seeded data, each test signing in, or using
 * an anonymous client for custom reports, and checking answers by figures, status codes or file
 * signatures. Two helpers post or get JSON and return the status with the parsed body, and
 * AssertWorkbook checks that a response is an Excel workbook. Some tests change shared state and
 * restore it: DefaultReportFormats blanks acledger's query and resets it from a default format it
 * then deletes, and Printing relies on print logs building up across its own calls.
 */
using System.Net;
using System.Text;
using Newtonsoft.Json;
using Newtonsoft.Json.Linq;
using Xunit;

namespace ERPServer.Tests
{
    /// <summary>
    /// Reports and printing: the catalogue, running a report, column formats, default formats,
    /// the accounting, stock and fiscal reports, the Excel exports, printing and custom reports,
    /// over the seeded voucher TI2601-MMX-82/83 and the seeded report acledger.
    /// </summary>
    [Collection("api")]
    public class ReportTests
    {
        /// <summary>
        /// Dialog parameters for acledger: account AT2601 over August 2025, the period holding
        /// TI2601-MMX-82/83 with a debit of 500.
        /// </summary>
        private const string LedgerParam = "{\"ACID\":\"AT2601\",\"DATE1\":\"2025-08-01\",\"DATE2\":\"2025-08-31\"}";
        private readonly ApiFixture _api;

        public ReportTests(ApiFixture api)
        {
            _api = api;
        }

        private static async Task<(HttpStatusCode status, JToken body)> Post(HttpClient client, string route, object body)
        {
            // A null body is sent as empty content with a JSON content type rather than the text
            // null; ColumnFormats uses this to post nothing to the format routes.
            var response = await client.PostAsync(route, new StringContent(body == null ? "" : JsonConvert.SerializeObject(body), Encoding.UTF8, "application/json"));
            return (response.StatusCode, await ApiFixture.Read(response));
        }

        private static Task<(HttpStatusCode status, JToken body)> Get(HttpClient client, string route) => ApiFixture.Send(client, HttpMethod.Get, route);

        /// <summary>The answer is an Excel workbook (a zip file).</summary>
        private static async Task AssertWorkbook(HttpResponseMessage response)
        {
            Assert.Equal(HttpStatusCode.OK, response.StatusCode);
            // The media type alone isn't enough, so the first two bytes must also be PK, the
            // signature of the zip container an xlsx file is.
            Assert.Equal("application/vnd.openxmlformats-officedocument.spreadsheetml.sheet", response.Content.Headers.ContentType.MediaType);
            Assert.Equal("PK", Encoding.ASCII.GetString((await response.Content.ReadAsByteArrayAsync()).Take(2).ToArray()));
        }

        [Fact]
        public async Task ReportCatalogue()
        {
            var client = await _api.SignIn();
            var menus = (await Get(client, "api/getReportMenus")).body;
            // The menu is a tree: finance lists acledger directly and holds ledgergroup one level
            // down under groupreport.
            var finance = menus.Single(m => (string)m["name"] == "finance");
            Assert.Contains("acledger", finance["children"].Select(c => (string)c["name"]));
            Assert.Contains("ledgergroup", finance["children"].Single(c => (string)c["name"] == "groupreport")["children"].Select(c => (string)c["name"]));

            Assert.Equal("NSP_LEDGERREPORT", (string)(await Get(client, "api/getReportMaster/acledger")).body["result"]["procName"]);
            // An unknown report name must give a 400, not an empty result.
            Assert.Equal(HttpStatusCode.BadRequest, (await Get(client, "api/getReportMaster/none2601")).status);
            Assert.Equal("Account Ledger", (string)(await Get(client, "api/getReportTitle/acledger")).body["result"]);
            Assert.Contains("acledger", (await Get(client, "api/getReportDetails")).body["result"].Select(r => (string)r["name"]));
            // reportQuery comes back as a JSON string; only that it names the ACID parameter is
            // checked.
            Assert.Contains("\"ACID\"", (string)(await Get(client, "api/GetDynamicReportFields/acledger")).body["result"]["reportQuery"]);
            Assert.Contains("acledger", (await Get(client, "api/GetDynamicMenuFields/finance")).body["result"].Select(r => (string)r["name"]));
            // acl is partial text; the route search must match acledger from it, and the paged
            // list below must put acledger first for the same text.
            Assert.Contains("acledger", (await Get(client, "api/GetRouteReportFields/acl")).body["result"].Select(r => (string)r["name"]));
            var page = (await Get(client, "api/getAllReportPagedList/acl?currentPage=1&maxResultCount=10")).body;
            Assert.Equal("acledger", (string)page["items"][0]["name"]);
            Assert.Equal("Account Ledger", (string)(await Get(client, "api/getReportForAnalysis?reportname=acledger")).body["result"][0]["title"]);
        }

        [Fact]
        public async Task RunReport()
        {
            var client = await _api.SignIn();
            var check = new { reportname = "acledger", reportparam = LedgerParam };
            // The three loading routes must agree: each must give the seeded invoice's row with a
            // debit of 500 for the same parameters.
            foreach (var route in new[] { "api/loadReports", "api/loadReportsFromLibrary", "api/loadreportdata" })
            {
                var rows = (await Post(client, route, check)).body["result"];
                Assert.Equal(500m, (decimal)rows.Single(r => (string)r["VNO"] == "TI2601-MMX-82/83")["DRAMNT"]);
            }
            // The same request exported; only the workbook's type and signature are checked.
            await AssertWorkbook(await client.PostAsync("api/downLoadAllReportExcel", new StringContent(JsonConvert.SerializeObject(check), Encoding.UTF8, "application/json")));
            var sp = (await Get(client, "api/reportspcall/acledger?start=2025-08-01&end=2025-08-31")).body;
            Assert.Contains("TI2601-MMX-82/83", sp["res"].Select(r => (string)r["VNO"]));
            // Without reportparam, an unknown name gives a 400 whose body is a bare JSON string,
            // not an object with result.
            var unknown = await Post(client, "api/loadReports", new { reportname = "none2601" });
            Assert.Equal(HttpStatusCode.BadRequest, unknown.status);
            Assert.Equal("Report not found: none2601", (string)unknown.body);
        }

        [Fact]
        public async Task ColumnFormats()
        {
            var client = await _api.SignIn();
            var formats = new[]
            {
                new { REPORTNAME = "rpt2601", MAPPINGNAME = "VNO", TITLE = "Voucher", TYPE = "string", WIDTH = "10%", HIDDEN = 0, SNO = 1 },
                new { REPORTNAME = "rpt2601", MAPPINGNAME = "DRAMNT", TITLE = "Debit", TYPE = "number", WIDTH = "10%", HIDDEN = 0, SNO = 2 },
            };
            // Formats are saved as an array, one entry per column, with SNO giving their place.
            Assert.Equal("ok", (string)(await Post(client, "api/saveReportColumnFormat", formats)).body["status"]);
            var saved = (await Get(client, "api/getReportColumnFormate/rpt2601")).body["result"];
            // Read back in the order saved, VNO then DRAMNT, so index 1 below is the DRAMNT entry.
            Assert.Equal(new[] { "VNO", "DRAMNT" }, saved.Select(f => (string)f["MAPPINGNAME"]));
            // Only the TITLE change is checked after the update.
            var update = (await Post(client, "api/updateReportColumnFormat", new[] { new { REPORTNAME = "rpt2601", MAPPINGNAME = "DRAMNT", TITLE = "Dr", TYPE = "number", WIDTH = "20%", HIDDEN = 1, SNO = 2 } })).body;
            Assert.Equal("ok", (string)update["status"]);
            Assert.Equal("Dr", (string)(await Get(client, "api/getReportColumnFormate/rpt2601")).body["result"][1]["TITLE"]);

            // For acledger the refreshed column list must end with BALANCE.
            var refreshed = (await Post(client, "api/refreshReportColumnFormate", new { reportname = "acledger" })).body["result"];
            Assert.Equal("BALANCE", (string)refreshed.Last["MAPPINGNAME"]);

            foreach (var route in new[] { "api/saveReportColumnFormat", "api/updateReportColumnFormat" })
            {
                // An empty body is no transport error: both routes answer 200 and report the
                // failure in status.
                var empty = await Post(client, route, null);
                Assert.Equal(HttpStatusCode.OK, empty.status);
                Assert.Equal("error", (string)empty.body["status"]);
            }
        }

        [Fact]
        public async Task DefaultReportFormats()
        {
            var client = await _api.SignIn();
            // Format A names a procedure and an empty query, Format B only names; both must be
            // accepted.
            Assert.Equal("ok", (string)(await Post(client, "api/saveDefaultReportFormat", new { mode = "add", data = new { ReportName = "fmt2601a", DisplayName = "Format A", ProcName = "NSP_LEDGERREPORT", Project = "erp", REPORTQUERY = "[]" } })).body["status"]);
            Assert.Equal("ok", (string)(await Post(client, "api/saveDefaultReportFormat", new { mode = "add", data = new { ReportName = "fmt2601b", DisplayName = "Format B", Project = "erp" } })).body["status"]);
            var list = (await Get(client, "api/getDefaultReportFormatList")).body;
            Assert.Contains("fmt2601b", list.Select(f => (string)f["ReportName"]));
            // Edit finds the row through OldReportName; the name stays fmt2601a and only
            // DisplayName changes.
            Assert.Equal("ok", (string)(await Post(client, "api/saveDefaultReportFormat", new { mode = "edit", data = new { ReportName = "fmt2601a", DisplayName = "Format A2", OldReportName = "fmt2601a" } })).body["status"]);
            Assert.Equal("Format A2", (string)(await Get(client, "api/getDefaultReportFormatDetails?ReportName=fmt2601a")).body["result"]["DisplayName"]);

            var download = await client.GetAsync("api/downloadReportFormat?reportName=fmt2601a");
            Assert.Equal(HttpStatusCode.OK, download.StatusCode);
            // Downloaded as a .txt attachment named after the report, whose content is the
            // format's JSON with the edited DisplayName.
            Assert.Equal("fmt2601a.txt", download.Content.Headers.ContentDisposition.FileName);
            Assert.Equal("Format A2", (string)JObject.Parse(await download.Content.ReadAsStringAsync())["DisplayName"]);
            // Resetting fmt2601a must fail with 400, while the same call for acledger below
            // succeeds.
            Assert.Equal(HttpStatusCode.BadRequest, (await Get(client, "api/resetReportFormatToDefault?reportName=fmt2601a")).status);

            // acledger's query changed through updateReportMaster, then reset to its default format.
            var master = (await Get(client, "api/getReportMaster/acledger")).body["result"];
            // Kept so it can be saved as acledger's default and compared after the reset.
            string query = (string)master["reportQuery"];
            // The default must hold the original query before the master is blanked; saved
            // afterwards it would restore [] instead.
            await Post(client, "api/saveDefaultReportFormat", new { mode = "add", data = new { ReportName = "acledger", DisplayName = "Account Ledger", REPORTQUERY = query } });
            master["reportQuery"] = "[]";
            Assert.Equal("Report updated", (string)(await Post(client, "api/updateReportMaster", master)).body["result"]);
            Assert.Equal("[]", (string)(await Get(client, "api/getReportMaster/acledger")).body["result"]["reportQuery"]);
            // Reset must copy the default format's query back into the master, undoing the
            // blanking.
            Assert.Equal("ok", (string)(await Get(client, "api/resetReportFormatToDefault?reportName=acledger")).body["status"]);
            Assert.Equal(query, (string)(await Get(client, "api/getReportMaster/acledger")).body["result"]["reportQuery"]);
            // Removes the default format made for acledger; its answer is not checked.
            await Get(client, "api/deleteDefaultReportFormat?ReportName=acledger");

            Assert.Equal("ok", (string)(await Get(client, "api/deleteDefaultReportFormat?ReportName=fmt2601a")).body["status"]);
            // Once deleted, the details route gives 400 for the name.
            Assert.Equal(HttpStatusCode.BadRequest, (await Get(client, "api/getDefaultReportFormatDetails?ReportName=fmt2601a")).status);
        }

        [Fact]
        public async Task AccountingStockAndFiscal()
        {
            var client = await _api.SignIn();
            // Over August 2025 in division MMX the AT2601 ledger must hold one row, the seeded
            // invoice's 500 debit.
            var ledger = (await Get(client, "api/getLedgerVoucherData?DATE1=2025-08-01&DATE2=2025-08-31&ACID=AT2601&DIV=MMX")).body["result"];
            Assert.Equal(500m, (decimal)ledger.Single()["DRAMNT"]);
            // The voucher register and the day book take the same filters and must each hold one
            // TI2601 voucher with a net amount of 500.
            foreach (var route in new[] { "api/getVoucherRegisterData", "api/getDayBookData" })
                Assert.Equal(500m, (decimal)(await Get(client, route + "?VTYPE=TI2601&DATE1=2025-08-01&DATE2=2025-08-31&SHOWNARATION=1&DIV=MMX")).body["result"].Single()["NETAMNT"]);

            var period = new { DATE1 = "2025-08-01", DATE2 = "2025-08-31", DIV = "MMX" };
            // One period, posted as JSON, feeds the trial balance, profit and loss and balance
            // sheet.
            Assert.Contains("DI2601", (await Post(client, "api/getTrialBalanceData", period)).body["result"].Select(a => (string)a["ACID"]));
            var profitLoss = (await Post(client, "api/getProfitLossData", period)).body["result"].Select(a => (string)a["ACID"]).ToList();
            var balanceSheet = (await Post(client, "api/getBalanceSheetData", period)).body["result"].Select(a => (string)a["ACID"]).ToList();
            // DI2601 must fall on the profit and loss side and AT2601 only in the balance sheet,
            // checking how accounts are split between the two.
            Assert.Contains("DI2601", profitLoss);
            Assert.DoesNotContain("AT2601", profitLoss);
            Assert.Contains("AT2601", balanceSheet);
            // Stock of M2601 at month end must come out as −3, so the calculation must allow a
            // negative stock.
            Assert.Equal(-3m, (decimal)(await Post(client, "api/stockCalculation", new { MCODE = "M2601", DATE = "2025-08-31" })).body["result"].Single()["STOCK"]);
            var variance = (await Post(client, "api/getStockVarianceReportForTransferout", new { data = new { VCHRNO = "TO2601-MMX-82/83" } })).body["result"].Single();
            // Transfer out TO2601 must show 5 sent and 4 received, compared as one tuple.
            Assert.Equal((5m, 4m), ((decimal)variance["SENTQTY"], (decimal)variance["RECEIVEDQTY"]));

            Assert.Contains("82/83", (await Get(client, "api/GetReportFiscal")).body["result"].Select(y => (string)y["PhiscalID"]));
            // The year goes in the route as 82-83, since a slash would split the path, and must
            // come back as 82/83.
            Assert.Equal("82/83", (string)(await Get(client, "api/selectPhiscalYearDate/82-83")).body["result"]["PhiscalID"]);
            // The month holding 2025-08-20 must end on 2025-08-31.
            var month = (await Post(client, "api/getStartEndMonthDate", new { DATE = "2025-08-20" })).body["result"];
            Assert.Equal("2025-08-31", (string)month["endDate"]);
        }

        [Fact]
        public async Task ExcelExportsAndHierarchy()
        {
            var client = await _api.SignIn();
            // These three exports take a POST with no content at all.
            foreach (var route in new[] { "api/getProductListByFilter", "api/getSalesHierachyMasterByFilter", "api/getCustomerListExcel" })
                await AssertWorkbook(await client.PostAsync(route, null));
            await AssertWorkbook(await client.GetAsync("api/getMenuItemForExcel"));
            // Scheme and fixed discount exports are sent a data object with a fileName.
            foreach (var route in new[] { "api/getSchemeForExport", "api/getFixedDiscountForExport" })
                await AssertWorkbook(await client.PostAsync(route, new StringContent("{\"data\":{\"fileName\":\"x2601\"}}", Encoding.UTF8, "application/json")));

            string paged = "?currentPage=1&maxResultCount=10";
            // The sales hierarchy is walked by ID: RSM2601 must lead to a single TM, TM2601, and
            // that to a single SO, SO2601, each level paged with the same query.
            var rsm = (await Get(client, "api/getRSM" + paged)).body["items"].Single(r => (string)r["CODE"] == "RSM2601");
            var tm = (await Get(client, "api/getTM/" + rsm["ID"] + paged)).body["items"].Single();
            Assert.Equal("TM2601", (string)tm["CODE"]);
            Assert.Equal("SO2601", (string)(await Get(client, "api/getSO/" + tm["ID"] + paged)).body["items"].Single()["CODE"]);
            // A missing image answers with a bare string body naming the item code.
            Assert.Equal("Image not found: M2601", (string)(await Get(client, "api/getItemImage/M2601")).body);
        }

        [Fact]
        public async Task Printing()
        {
            var client = await _api.SignIn();
            // Asks for two copies of bill TI1-MMX-019/20 as text.
            var reprint = (await Get(client, "api/getReprintData?VCHRNO=TI1-MMX-019/20&PhiscalID=019/20&DIVISION=MMX&TRNUSER=admin&COUNT=2")).body;
            // Counts occurrences by splitting: two occurrences give three parts, so the count is
            // one less than the parts.
            Assert.Equal(2, ((string)reprint["result"]).Split("Bill No: TI1-MMX-019/20").Length - 1);

            string bill = "VCHRNO=TI2601-MMX-82/83&PhiscalID=82/83&DIVISION=MMX&TRNUSER=admin";
            // Before any print log the title must be empty; each savePrintLog changes what the
            // title routes return, so these calls must run in this order.
            Assert.Equal("", (string)(await Get(client, "api/getPrintInvoiceTitle?" + bill)).body["result"]);
            await Get(client, "api/savePrintLog?" + bill);
            // After one logged print the title must be Tax Invoice.
            Assert.Equal("Tax Invoice", (string)(await Get(client, "api/getPrintInvoiceTitle?" + bill)).body["result"]);
            await Get(client, "api/savePrintLog?" + bill);
            // After the second logged print the copy title must number the copy as 1.
            Assert.Equal("Copy of Original (1)", (string)(await Get(client, "api/getPrintInvoiceTitleAsCopy?" + bill)).body["result"]);
            Assert.Contains("Business Dashboard", (string)(await Get(client, "api/getprintBusinessdashboard")).body["result"]);
        }

        [Fact]
        public async Task CustomReports()
        {
            // Custom report routes are called without signing in.
            var client = _api.Anonymous();
            // The list gives bare file names; SalesSummary.ims must be among them.
            Assert.Contains("SalesSummary.ims", (await Get(client, "api/customreportlist")).body["result"].Select(f => (string)f));
            Assert.Contains("From Date", (string)(await Get(client, "api/getcustomReportDialog?reportFileName=SalesSummary")).body["result"]);
            // Printed with a DATE1 parameter; the answer must be a PDF by media type and by its
            // %PDF signature.
            var pdf = await client.PostAsync("api/PrintCustomReport", new StringContent("{\"filename\":\"SalesSummary.ims\",\"Parameter\":{\"DATE1\":\"2025-08-01\"}}", Encoding.UTF8, "application/json"));
            Assert.Equal("application/pdf", pdf.Content.Headers.ContentType.MediaType);
            Assert.Equal("%PDF", Encoding.ASCII.GetString((await pdf.Content.ReadAsByteArrayAsync()).Take(4).ToArray()));

            // A name containing .. must be refused with 400 and the message Invalid file Name.
            var outside = await Get(client, "api/getcustomReportDialog?reportFileName=../x");
            Assert.Equal(HttpStatusCode.BadRequest, outside.status);
            Assert.Equal("Invalid file Name", (string)outside.body["result"]);
            // A name with no file gives File not found; its status isn't checked.
            Assert.Equal("File not found", (string)(await Get(client, "api/getcustomReportDialog?reportFileName=none2601")).body["result"]);
        }
    }
}
