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
    /// Sales and purchase transactions: voucher numbers, recalculation, saves and their checks,
    /// prints, held bills, stock settlements, approvals, backup and restore.
    /// </summary>
    [Collection("api")]
    public class TransactionTests
    {
        private readonly ApiFixture _api;

        public TransactionTests(ApiFixture api)
        {
            _api = api;
        }

        private static async Task<(HttpStatusCode status, JToken body)> Send(HttpClient client, HttpMethod method, string route, object body = null)
        {
            var request = new HttpRequestMessage(method, route);
            if (body != null)
                request.Content = new StringContent(body as string ?? JsonConvert.SerializeObject(body), Encoding.UTF8, "application/json");
            var response = await client.SendAsync(request);
            return (response.StatusCode, await ApiFixture.Read(response));
        }

        private static Task<(HttpStatusCode status, JToken body)> Post(HttpClient client, string route, object body) => Send(client, HttpMethod.Post, route, body);

        /// <summary>A cash sales invoice of the fiscal year that today lies in.</summary>
        private static JObject Invoice(string billTo, decimal quantity, object extra = null)
        {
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
            if (extra != null)
                bill.Merge(JObject.FromObject(extra));
            return bill;
        }

        [Fact]
        public async Task SalesInvoicesAreNumberedSavedPrintedEditedAndRecalculated()
        {
            var client = await _api.SignIn();
            var number = await Post(client, "api/getVoucherNo", Invoice("Walk-in 1601", 1));
            Assert.Equal(HttpStatusCode.OK, number.status);
            string next = (string)number.body["result"];
            Assert.Matches(@"^TI\d+-MMX-83/84$", next);

            var first = await Post(client, "api/saveTransaction", new { data = Invoice("Walk-in 1601", 2) });
            Assert.Equal(HttpStatusCode.OK, first.status);
            Assert.Equal("ok", (string)first.body["status"]);
            string vchrno = (string)first.body["savedvchrno"];
            Assert.Equal("Walk-in 1601", (string)first.body["result"]["TrnMain"]["BILLTO"]);
            var second = await Post(client, "api/saveTransaction", new { data = Invoice("Walk-in 1601", 3) });
            string vchrno2 = (string)second.body["savedvchrno"];
            Assert.NotEqual(vchrno, vchrno2);
            Assert.True(int.Parse(vchrno2.Substring(2, vchrno2.IndexOf('-') - 2)) > int.Parse(vchrno.Substring(2, vchrno.IndexOf('-') - 2)));

            var print = await Post(client, "api/getDataForPrint", new { VCHRNO = vchrno, DIVISION = "MMX", PHISCALID = "83/84" });
            Assert.Equal(200m, (decimal)print.body["result"]["TrnMain"]["NETAMNT"]);
            Assert.Equal(2m, (decimal)print.body["result"]["ProdList"][0]["RealQty"]);
            Assert.Equal("Original", (string)(await Post(client, "api/GetReprintCaption", new { VCHRNO = vchrno, DIVISION = "MMX", PHISCALID = "83/84", REMARKS = "lost" })).body["result"]);
            Assert.Equal("Copy of Original (1)", (string)(await Post(client, "api/GetReprintCaption", new { VCHRNO = vchrno, DIVISION = "MMX", PHISCALID = "83/84", REMARKS = "again" })).body["result"]);

            var edited = await Post(client, "api/saveTransaction", new { data = Invoice("Walk-in 1601 edited", 4, new { Mode = "EDIT", VCHRNO = vchrno, TRNDATE = DateTime.Today }) });
            Assert.True(edited.status == HttpStatusCode.OK, edited.body.ToString());
            Assert.Equal(vchrno, (string)edited.body["savedvchrno"]);
            using (var con = new SqlConnection(_api.CompanyConnectionString))
            {
                Assert.Equal("Walk-in 1601 edited", con.ExecuteScalar<string>("SELECT BILLTO FROM TRNMAIN WHERE VCHRNO = @vchrno", new { vchrno }));
                Assert.Equal(1, con.ExecuteScalar<int>("SELECT COUNT(*) FROM TRNPROD WHERE VCHRNO = @vchrno", new { vchrno }));
            }

            var recalculated = await Post(client, "api/recalculate", new { data = new { ProdList = new object[] { new { MCODE = "M1601", Quantity = 2m, INDDISCOUNTRATE = 10m }, new { MCODE = "" } } } });
            Assert.True(recalculated.status == HttpStatusCode.OK, recalculated.body.ToString());
            var bill = JObject.Parse((string)recalculated.body["result"]);
            Assert.Single(bill["ProdList"]);
            Assert.Equal(200m, (decimal)bill["TOTAMNT"]);
            Assert.Equal(23.4m, (decimal)bill["VATAMNT"]);
            Assert.Equal(203.4m, (decimal)bill["NETAMNT"]);
        }
    }
}
