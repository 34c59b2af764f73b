/*
 * Three scenarios through a signed-in client. A sale saved today and a seeded 2019 voucher are
 * each found by a range whose from and to are the same day. Two batch stock rows are inserted
 * directly with Dapper, one unit is moved between them through the API, and both batch-wise and
 * dated stock reads are checked. A second user picks a fiscal year and a division, then asks for a
 * voucher number carrying both.
 */
using System.Data.SqlClient;
using System.Net;
using Dapper;
using Newtonsoft.Json.Linq;
using Xunit;

namespace ERPServer.Tests
{
    /// <summary>
    /// One-day date ranges, batch stock after a batch move, and the fiscal year and
    /// division chosen for a session.
    /// </summary>
    [Collection("api")]
    public class DateRangeBatchAndSessionTests
    {
        private readonly ApiFixture _api;

        public DateRangeBatchAndSessionTests(ApiFixture api)
        {
            _api = api;
        }

        [Fact]
        public async Task AOneDayRangeListsTheVouchersOfThatDay()
        {
            var client = await _api.SignIn();
            // The sale sets no date. The returned savedvchrno is then looked up under today's
            // date.
            var sale = await ApiFixture.Send(client, HttpMethod.Post, "api/saveTransaction", new
            {
                data = new
                {
                    VoucherType = "SALESINVOICE", Mode = "NEW", VoucherPrefix = "TI", DIVISION = "MMX", PhiscalID = "83/84", TRNMODE = "Cash",
                    TRNAC = "AT01002", BILLTO = "Walk-in 3505", MWAREHOUSE = "Main Store", NETAMNT = 100m,
                    ProdList = new[] { new { MCODE = "M1601", Quantity = 1m, RATE = 100m, AMOUNT = 100m } }
                }
            });
            string today = DateTime.Today.ToString("yyyy-MM-dd"), vchrno = (string)sale.body["savedvchrno"];
            // from equals to in both cases, so a one-day range must include vouchers on that day.
            // For example, 2019-08-01 must return TI1-MMX-019/20.
            foreach (var (day, voucher) in new[] { (today, vchrno), ("2019-08-01", "TI1-MMX-019/20") })
            {
                var range = await ApiFixture.Send(client, HttpMethod.Post, "api/getEwayFromDateRange", new { data = new { from = day, to = day, type = "Sales" } });
                Assert.Contains(voucher, range.body["result"].Select(r => (string)r["VCHRNO"]));
            }
        }

        [Fact]
        public async Task AMoveBetweenBatchesLeavesOneStockRowABatch()
        {
            var client = await _api.SignIn();
            int[] ids;
            using (var con = new SqlConnection(_api.CompanyConnectionString))
            {
                con.Execute(@"INSERT INTO MENUITEM (MCODE, DESCA) VALUES ('M3506', N'Mends35 Soap');
                    INSERT INTO BATCHPRICE_MASTER (MCODE, BATCHCODE, MRP) VALUES ('M3506', 'B3501', 100);
                    INSERT INTO BATCHPRICE_MASTER (MCODE, BATCHCODE, MRP) VALUES ('M3506', 'B3502', 100)");
                // Reading the IDs ordered by BATCHCODE makes ids[0] belong to B3501 and ids[1] to
                // B3502.
                ids = con.Query<int>("SELECT ID FROM BATCHPRICE_MASTER WHERE MCODE = 'M3506' ORDER BY BATCHCODE").ToArray();
                // Dapper runs the insert once per array element, putting 8 units in B3501's row
                // and 5 in B3502's.
                con.Execute("INSERT INTO STOCKSUMMARY (MCODE, DIVISION, WAREHOUSE, BATCHID, BC, INQTY, OUTQTY, STAMP) VALUES ('M3506', 'MMX', 'Main Store', @id, @bc, @qty, 0, '2025-08-01')",
                    new[] { new { id = ids[0], bc = "BC3501", qty = 8 }, new { id = ids[1], bc = "BC3502", qty = 5 } });
            }
            // Moving 1 unit gives 8 − 1 = 7 and 5 + 1 = 6. Both later routes assert these amounts
            // per batch, sorted so that row order does not matter.
            var move = await ApiFixture.Send(client, HttpMethod.Post, "api/saveBatchIDTransfer", new { data = new { MCODE = "M3506", WAREHOUSE = "Main Store", FROMBATCHID = ids[0], TOBATCHID = ids[1], QUANTITY = 1 } });
            Assert.Equal(HttpStatusCode.OK, move.status);

            var batches = (await ApiFixture.Send(client, HttpMethod.Get, "api/getProuductMultiplePriceBatchWise?mcode=M3506&warehouse=Main%20Store")).body["result"];
            Assert.Equal(new[] { ("B3501", "BC3501", 7m), ("B3502", "BC3502", 6m) }, batches.Select(b => ((string)b["BATCH"], (string)b["BC"], (decimal)b["STOCK"])).OrderBy(b => b.Item1));
            var moved = (await ApiFixture.Send(client, HttpMethod.Get, "api/getStock/" + DateTime.Today.ToString("yyyy-MM-dd"))).body["result"].Where(s => (string)s["MCODE"] == "M3506");
            Assert.Equal(new[] { (ids[0], 7m), (ids[1], 6m) }, moved.Select(s => ((int)s["BATCHID"], (decimal)s["STOCK"])).OrderBy(s => s.Item1));
        }

        [Fact]
        public async Task TheYearAndDivisionChosenHoldForTheNextRequests()
        {
            // Signs in as a separate user, so the year and division chosen here are that session's
            // own.
            var client = await _api.SignIn("user0901", "pw0901");
            // %2F escapes the slash of 83/84 so the year stays one route segment.
            var year = await ApiFixture.Send(client, HttpMethod.Get, "api/updatePhiscalYear/83%2F84");
            Assert.Equal("Fiscal year 83/84 selected", (string)year.body["result"]);
            Assert.Equal(HttpStatusCode.OK, (await ApiFixture.Send(client, HttpMethod.Get, "api/updateDivison/D0901/Main%20Store/user0901")).status);
            var number = await ApiFixture.Send(client, HttpMethod.Post, "api/getVoucherNo", new { VoucherType = "SALESINVOICE", VoucherPrefix = "TI" });
            // The request names no division or year, yet the number must end with D0901 and 83/84,
            // the values chosen above.
            Assert.EndsWith("-D0901-83/84", (string)number.body["result"]);
        }
    }
}
