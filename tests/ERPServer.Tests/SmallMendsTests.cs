using System.Data.SqlClient;
using System.Net;
using System.Text;
using Dapper;
using Newtonsoft.Json;
using Newtonsoft.Json.Linq;
using Xunit;

namespace ERPServer.Tests
{
    /// <summary>
    /// Small mends: one-day date ranges, batch stock after a batch move, the fiscal year and
    /// division chosen for a session, and the scheme list.
    /// </summary>
    [Collection("api")]
    public class SmallMendsTests
    {
        private readonly ApiFixture _api;

        public SmallMendsTests(ApiFixture api)
        {
            _api = api;
        }

        private static async Task<(HttpStatusCode status, JToken body)> Send(HttpClient client, HttpMethod method, string route, object body = null)
        {
            var request = new HttpRequestMessage(method, route);
            if (body != null)
                request.Content = new StringContent(JsonConvert.SerializeObject(body), Encoding.UTF8, "application/json");
            var response = await client.SendAsync(request);
            string text = await response.Content.ReadAsStringAsync();
            return (response.StatusCode, text.StartsWith("{") || text.StartsWith("[") || text.StartsWith("\"") ? await ApiFixture.Read(response) : new JValue(text));
        }

        [Fact]
        public async Task AOneDayRangeListsTheVouchersOfThatDay()
        {
            var client = await _api.SignIn();
            var sale = await Send(client, HttpMethod.Post, "api/saveTransaction", new
            {
                data = new
                {
                    VoucherType = "SALESINVOICE", Mode = "NEW", VoucherPrefix = "TI", DIVISION = "MMX", PhiscalID = "83/84", TRNMODE = "Cash",
                    TRNAC = "AT01002", BILLTO = "Walk-in 3505", MWAREHOUSE = "Main Store", NETAMNT = 100m,
                    ProdList = new[] { new { MCODE = "M1601", Quantity = 1m, RATE = 100m, AMOUNT = 100m } }
                }
            });
            string today = DateTime.Today.ToString("yyyy-MM-dd"), vchrno = (string)sale.body["savedvchrno"];
            foreach (var (day, voucher) in new[] { (today, vchrno), ("2019-08-01", "TI1-MMX-019/20") })
            {
                var range = await Send(client, HttpMethod.Post, "api/getEwayFromDateRange", new { data = new { from = day, to = day, type = "Sales" } });
                Assert.Contains(voucher, range.body["result"].Select(r => (string)r["VCHRNO"]));
            }
        }
    }
}
