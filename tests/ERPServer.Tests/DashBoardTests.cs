/*
 * Checks dashboard routes against fixed amounts for division MMX in 82/83. Every call signs in
 * afresh, requests the route, requires 200 and returns the parsed body. Tests cover day totals and
 * balances, best-seller order and top-three vouchers, and the year's "high" lists. They also cover
 * the top-five routes, whose cache table is counted directly through Dapper. A date that does not
 * parse is refused, and its text is echoed in the message.
 */
using System.Data.SqlClient;
using System.Net;
using Dapper;
using Newtonsoft.Json.Linq;
using Xunit;

namespace ERPServer.Tests
{
    /// <summary>
    /// DashBoardController on the vouchers that company.stats.sql seeds for division MMX in 82/83,
    /// dated 2025-07-20 to 2025-07-30; other scripts' vouchers of the year come later.
    /// </summary>
    [Collection("api")]
    public class DashBoardTests
    {
        /// <summary>
        /// Fixes the report date to 2025-07-31, after the last seeded voucher, with division MMX
        /// and fiscal year 82/83.
        /// </summary>
        private const string Year = "date=2025-07-31&div=MMX&fyid=82/83";
        private readonly ApiFixture _api;

        public DashBoardTests(ApiFixture api)
        {
            _api = api;
        }

        private async Task<JToken> Get(string route)
        {
            // Each call signs in again, so no state carries between the requests of a test.
            var response = await (await _api.SignIn()).GetAsync(route);
            Assert.Equal(HttpStatusCode.OK, response.StatusCode);
            return await ApiFixture.Read(response);
        }

        [Fact]
        public async Task DayTotalsAddUpTheSeededVouchers()
        {
            var main = await Get("api/getDashBoardMainData?" + Year);
            Assert.Equal(3250m, (decimal)main["SALES"]);
            Assert.Equal(450m, (decimal)main["SALESRETURN"]);
            Assert.Equal(6000m, (decimal)main["PURCHASE"]);
            var balances = await Get("api/getDashBoardDebtorsCreditorsValue?" + Year);
            Assert.Equal(2250m, (decimal)balances["DEBTORS"]);
            Assert.Equal(6000m, (decimal)balances["CREDITORS"]);
            var cash = await Get("api/getDashBoardReceivePayment?" + Year);
            Assert.Equal(1000m, (decimal)cash["RECEIVED"]);
            Assert.Equal(450m, (decimal)cash["PAID"]);
            var days = await Get("api/getPurchaseSalesReport?reportmode=1&" + Year);
            Assert.Equal(1000m, (decimal)days.Single(d => (string)d["TRNDATE"] == "2025-07-30")["SALES"]);
            var stock = await Get("api/getDashboardStockPosition?reportmode=0&" + Year);
            // Single fails if DB001 is missing or listed twice, and its balance must be 6.
            Assert.Equal(6m, (decimal)stock.Single(i => (string)i["MCODE"] == "DB001")["BALANCE"]);
        }

        [Fact]
        public async Task BestSellersPutTheBiggerItemFirst()
        {
            var byQty = await Get("api/getDashboardTopSalesByQty?reportmode=0&" + Year);
            // Assert.Equal on the sequence requires exactly these two items, with M001 sold in the
            // larger quantity first.
            Assert.Equal(new[] { "M001", "DB001" }, byQty.Select(i => (string)i["MCODE"]));
            var byValue = await Get("api/getDashboardTopSalesByValue?reportmode=0&" + Year);
            Assert.Equal("M001", (string)byValue[0]["MCODE"]);
            // 69.23 is consistent with M001's 2250 of the 3250 sales total, since 2250 / 3250 ×
            // 100 is 69.23 to two places.
            Assert.Equal(69.23m, (decimal)byValue[0]["CONTRIBUTION"]);
            // reportmode 2 with date 2025-07-30 leaves DB001 as the only item.
            var monthShare = await Get("api/getDashboardSalesContribution?reportmode=2&date=2025-07-30&div=MMX&fyid=82/83");
            Assert.Equal("DB001", (string)monthShare.Single()["MCODE"]);
            Assert.Equal("TI902-MMX-82/83", (string)(await Get("api/getDashboardTopThreeSales?date=2025-07-30"))[0]["VCHRNO"]);
            Assert.Equal("CN901-MMX-82/83", (string)(await Get("api/getDashboardTopThreeSalesReturn?date=2025-07-28"))[0]["VCHRNO"]);
            var holding = await Get("api/getDashboardTopThreeStockHolding?mcode=DB001&date=2025-07-31&phiscalid=82/83");
            Assert.Equal(6m, (decimal)holding.Single()["STOCK"]);
            // Leaving out the date still gives the stock of 6.
            Assert.Equal(6m, (decimal)(await Get("api/getDashboardTopThreeStockHolding?mcode=DB001&phiscalid=82/83")).Single()["STOCK"]);
            var target = await Get("api/getDashboardSalesByValueTarget?date=2025-07-31&salesmanId=SM901&reporttype=V");
            Assert.Equal(5000m, (decimal)target[0]["TARGET"]);
            Assert.Equal(3250m, (decimal)target[0]["SALES"]);
        }

        [Fact]
        public async Task HighestOfTheYearComeFirst()
        {
            // A local static function that projects one field per row, keeping the row order the
            // route returned.
            static List<string> Order(JToken rows, string field) => rows.Select(r => (string)r[field]).ToList();
            var sales = Order(await Get("api/getDashboardHighSales?phiscalid=82/83"), "VCHRNO");
            // "is >= 0 and var big" fails if TI901 is absent. Otherwise it requires TI901 to sit
            // above TI902.
            Assert.True(sales.IndexOf("TI901-MMX-82/83") is >= 0 and var big && big < sales.IndexOf("TI902-MMX-82/83"));
            Assert.Contains("CN901-MMX-82/83", Order(await Get("api/getDashboardHighSalesReturn?phiscalid=82/83"), "VCHRNO"));
            var expiry = Order(await Get("api/getDashboardHighExpiry?phiscalid=82/83"), "MCODE");
            Assert.True(expiry.IndexOf("DB001") is >= 0 and var first && first < expiry.IndexOf("M001"));
            var scheme = Order(await Get("api/getDashboardHighScheme?phiscalid=82/83"), "MCODE");
            Assert.True(scheme.IndexOf("M001") is >= 0 and var most && most < scheme.IndexOf("DB001"));
        }

        [Fact]
        public async Task TopFiveAreSavedAndAnsweredFromTheCache()
        {
            const string range = "date1=2025-07-17&date2=2025-07-31&Type=1&Category=7";
            // With cache=0 the route computes its result. The cache table then holds 2 rows for
            // this endpoint and Category 7, matching the two products returned.
            var worked = await Get("api/getDAB_TOP5PRODUCTSALES?cache=0&" + range);
            Assert.Equal(new[] { "M001", "DB001" }, worked.Select(r => (string)r["Name"]));
            Assert.Equal("2250.00", (string)worked[0]["Value"]);
            using (var con = new SqlConnection(_api.CompanyConnectionString))
                Assert.Equal(2, con.ExecuteScalar<int>("SELECT COUNT(*) FROM DASHBOARD_OPTIMIZATION WHERE EndPoint = 'getDAB_TOP5PRODUCTSALES' AND Category = 7"));
            // cache=1 must give back exactly the JSON text computed before.
            Assert.Equal(worked.ToString(), (await Get("api/getDAB_TOP5PRODUCTSALES?cache=1&" + range)).ToString());

            Assert.Equal("Valley Mart", (string)(await Get("api/getDAB_TOP5STOCKIESTSALES?cache=0&" + range))[0]["Name"]);
            Assert.Equal("M001", (string)(await Get("api/getDAB_TOP5SCHEMEUTILIZATION?cache=1&" + range))[0]["Name"]);
            var tiles = await Get("api/getDAB_REPORT_DASHBOARD?date1=2025-07-17&date2=2025-07-31&ReportMode=1&category=1&cache=1");
            Assert.Contains("getDashBoardMainData", tiles.Select(t => (string)t["EndPoint"]));
        }

        [Fact]
        public async Task DateThatIsNoneIsRefused()
        {
            // Bypasses Get because that helper asserts 200.
            var response = await (await _api.SignIn()).GetAsync("api/getDashBoardMainData?date=someday&div=MMX&fyid=82/83");
            Assert.Equal(HttpStatusCode.BadRequest, response.StatusCode);
            Assert.Contains("someday", (string)await ApiFixture.Read(response));
        }
    }
}
