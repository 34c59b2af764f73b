/*
 * Exercises the staff-side routes end to end. Each test signs in, writes through save routes (JSON
 * through Post, multipart forms for uploads), then reads back through list, paged, single-record
 * and Excel routes. The Excel checks open the workbook with ClosedXML and look for a value in one
 * column. New names and codes carry a "29" marker so they can be picked out. Several tests also
 * rely on seeded rows: notifications PO2901 and TI2901, HQ2901 with its distributors, the
 * transporter, the job card masters and item M001. Refusals are checked as 400 with plain-text or
 * message bodies.
 */
using System.Net;
using System.Text;
using ClosedXML.Excel;
using Newtonsoft.Json;
using Newtonsoft.Json.Linq;
using Xunit;

namespace ERPServer.Tests
{
    /// <summary>
    /// People, notices, targets and job cards: claim types, notices, notifications, study material,
    /// targets, incentives, recipes, the leave calendar, e-way bills and job cards.
    /// </summary>
    [Collection("api")]
    public class StaffTests
    {
        /// <summary>
        /// The shared fixture of the "api" collection provides each signed-in client.
        /// </summary>
        private readonly ApiFixture _api;

        public StaffTests(ApiFixture api)
        {
            _api = api;
        }

        /// <summary>
        /// Post returns status and body without asserting, so refusals can be checked from the
        /// tuple.
        /// </summary>
        private static Task<(HttpStatusCode status, JToken body)> Post(HttpClient client, string route, object body) => ApiFixture.Send(client, HttpMethod.Post, route, JsonConvert.SerializeObject(body));

        /// <summary>
        /// Unlike the Get in the sales tests, this one takes the full route with any query already
        /// in it and adds no paging.
        /// </summary>
        private static async Task<JToken> Get(HttpClient client, string route)
        {
            var response = await client.GetAsync(route);
            // A refused GET fails the test here.
            Assert.Equal(HttpStatusCode.OK, response.StatusCode);
            return await ApiFixture.Read(response);
        }

        [Fact]
        public async Task ClaimTypes()
        {
            var client = await _api.SignIn();
            await Post(client, "api/saveClaimType", new { mode = "add", data = new { ClaimTypeName = "Claim29 Travel" } });
            // result2 of the add holds the new ClaimTypeID for the edit and the read.
            int id = (int)(await Post(client, "api/saveClaimType", new { mode = "add", data = new { ClaimTypeName = "Claim29 Meals" } })).body["result2"];

            Assert.Contains("Claim29 Meals", (await Get(client, "api/getAllClaimTypeList")).Select(c => (string)c["ClaimTypeName"]));
            var filters = Uri.EscapeDataString(JsonConvert.SerializeObject(new[] { new { field = "ClaimTypeName", @operator = "startswith", value = "Claim29" } }));
            // The page holds one row sorted by name, so totalCount is 2 while the single item is
            // "Claim29 Meals", because "Meals" sorts before "Travel".
            var page = await Get(client, $"api/getAllClaimTypePagedList?currentPage=1&maxResultCount=1&sort=ClaimTypeName&filters={filters}");
            Assert.Equal((2, "Claim29 Meals"), ((int)page["totalCount"], (string)page["items"][0]["ClaimTypeName"]));

            // An edit in this route reports success with a fixed result string.
            Assert.Equal("Claim type updated", (string)(await Post(client, "api/saveClaimType", new { mode = "edit", data = new { ClaimTypeID = id, ClaimTypeName = "Claim29 Lodging" } })).body["result"]);
            Assert.Equal("Claim29 Lodging", (string)(await Post(client, "api/getClaimType", new { data = new { ClaimTypeID = id } })).body["result"]["ClaimTypeName"]);
        }

        [Fact]
        public async Task Notices()
        {
            var client = await _api.SignIn();
            // saveGroup takes the fields flat with no mode/data wrapper and answers with a success
            // flag.
            Assert.True((bool)(await Post(client, "api/saveGroup", new { GROUPNAME = "Notice29 Staff", DESCRIPTION = "All staff" })).body["success"]);
            Assert.Contains("Notice29 Staff", (await Get(client, "api/getNoticeGroups"))["result"].Select(g => (string)g["GROUPNAME"]));
            // Saving an event under a new GROUPNAME makes that group appear in the event group
            // list.
            await Post(client, "api/saveEvent", new { TITLE = "Picnic", GROUPNAME = "Event29 Outing", EVENTDATE = "2025-09-01" });
            Assert.Contains("Event29 Outing", (await Get(client, "api/getEventGroups"))["result"].Select(g => (string)g["GROUPNAME"]));

            // The form pairs a noticeDetails part holding JSON text with one attached file.
            MultipartFormDataContent Form(string details) => new MultipartFormDataContent
            {
                { new StringContent(details), "noticeDetails" },
                { new ByteArrayContent(Encoding.UTF8.GetBytes("closed on Friday")), "file", "notice29.txt" }
            };
            var saved = await client.PostAsync("api/saveNotice", Form(JsonConvert.SerializeObject(new { TITLE = "Holiday", GROUPNAME = "Notice29 Staff" })));
            Assert.True((bool)(await ApiFixture.Read(saved))["success"]);
            // Malformed details JSON gives 400, and the message is the parser's "Unexpected end…"
            // text.
            var bad = await client.PostAsync("api/saveNotice", Form("{ TITLE: "));
            Assert.Equal(HttpStatusCode.BadRequest, bad.StatusCode);
            Assert.StartsWith("Unexpected end", (string)(await ApiFixture.Read(bad))["message"]);
        }

        [Fact]
        public async Task NotificationsAndStudyMaterial()
        {
            var client = await _api.SignIn();
            // The count route returns a bare number. It is read before the mark below so the drop
            // can be measured.
            int count = (int)await Get(client, "api/getNotificationCount");
            // The seeded notification PO2901 must appear exactly once in the full list.
            var mine = (await Get(client, "api/getAllNotificationList")).Single(n => (string)n["REFNO"] == "PO2901");
            int id = (int)mine["ID"];
            Assert.Equal("PO2901", (string)(await Post(client, "api/getNotification", new { data = new { ID = id } })).body["result"]["REFNO"]);
            // The paged list asks for 50 rows so that the seeded TI2901 falls within one page.
            Assert.Contains("TI2901", (await Get(client, "api/getAllNotificationPagedList?currentPage=1&maxResultCount=50"))["items"].Select(n => (string)n["REFNO"]));
            await Get(client, $"api/notificationMarkAsRead/{id}");
            // Marking PO2901 as read lowers the count by one, for example from 5 to 4, so PO2901
            // must start unread.
            Assert.Equal(count - 1, (int)await Get(client, "api/getNotificationCount"));

            // The file's content is plain text, so the ".pdf" asserted below comes from the file
            // name.
            var form = new MultipartFormDataContent { { new StringContent("Study29 Handbook"), "NAME" }, { new ByteArrayContent(Encoding.UTF8.GetBytes("chapter 1")), "File", "handbook.pdf" } };
            var uploaded = await ApiFixture.Read(await client.PostAsync("api/StudyMaterialFileUpload", form));
            Assert.Equal(("ok", ".pdf"), ((string)uploaded["status"], (string)uploaded["result"]["FileType"]));
        }

        [Fact]
        public async Task Targets()
        {
            var client = await _api.SignIn();
            // result2 of the add holds the TargetID used by the reads and the delete.
            var saved = await Post(client, "api/saveAchievement", new { mode = "add", data = new { SSMCODE = "SM2901", FromDate = "2025-09-01", ToDate = "2025-09-30", SalesValueTarget = 7500 } });
            int id = (int)saved.body["result2"];
            Assert.Equal(7500m, (decimal)(await Post(client, "api/getAchievementMaster", new { data = new { TargetID = id } })).body["result"]["SalesValueTarget"]);
            Assert.Contains("SM2901", (await Get(client, "api/getTargetList")).Select(t => (string)t["SSMCODE"]));

            var excel = await client.PostAsync("api/getAchievementExcel", null);
            using (var book = new XLWorkbook(await excel.Content.ReadAsStreamAsync()))
                Assert.Contains("SM2901", book.Worksheet(1).Column(2).CellsUsed().Select(c => c.GetString()));

            Assert.Equal("Target deleted", (string)(await Post(client, "api/deleteAchievementMaster", new { data = new { TargetID = id } })).body["result"]);
            var gone = await Post(client, "api/getAchievementMaster", new { data = new { TargetID = id } });
            // After the delete, the read answers 400 with a bare not-found string.
            Assert.Equal((HttpStatusCode.BadRequest, "Target not found"), (gone.status, (string)gone.body));
        }

        [Fact]
        public async Task Incentives()
        {
            var client = await _api.SignIn();
            await Post(client, "api/saveIncentive", new { mode = "add", data = new { NAME = "Incentive29 Volume", AMOUNT = 1000 } });
            // A page size of 100 keeps the new incentive within the first page.
            Assert.Contains("Incentive29 Volume", (await Get(client, "api/getIncentives?currentPage=1&maxResultCount=100"))["items"].Select(i => (string)i["NAME"]));

            var metric = new { METRICSID = "MT2901", INCENTIVEID = "IN2901", YEAR = "2025", MONTH = 9, METRICNAME = "Lines sold", TARGET = 120 };
            // The mode goes in the query string here, and the metric's fields are sent flat.
            Assert.Equal("ok", (string)(await Post(client, "api/save-edit-incentive-metrics?mode=add", metric)).body["status"]);
            // The edit resends the key fields and replaces TARGET 120 with 150.
            await Post(client, "api/save-edit-incentive-metrics?mode=edit", new { metric.METRICSID, metric.INCENTIVEID, metric.YEAR, metric.MONTH, metric.METRICNAME, TARGET = 150 });
            // The lookup by incentive, month and year must return exactly one row, and its TARGET
            // now reads 150.
            Assert.Equal(150m, (decimal)(await Get(client, "api/getIncentiveMetricsById?incentiveId=IN2901&month=9&year=2025")).Single()["TARGET"]);
            Assert.Equal("MT2901", (string)(await Get(client, "api/getIncentiveMetrics?page=1&pageSize=10&year=2025&month=9"))["items"].Single(m => (string)m["INCENTIVEID"] == "IN2901")["METRICSID"]);
            using (var book = new XLWorkbook(await (await client.PostAsync("api/exportExcelIncentiveMetrics", null)).Content.ReadAsStreamAsync()))
                Assert.Contains("MT2901", book.Worksheet(1).Column(1).CellsUsed().Select(c => c.GetString()));

            // This route is an HTTP DELETE keyed by metricsId, year and month.
            Assert.Equal(HttpStatusCode.OK, (await client.DeleteAsync("api/delete-incentive-metrics?metricsId=MT2901&year=2025&month=9")).StatusCode);
            Assert.Empty(await Get(client, "api/getIncentiveMetricsById?incentiveId=IN2901&month=9&year=2025"));
            var again = await client.DeleteAsync("api/delete-incentive-metrics?metricsId=MT2901&year=2025&month=9");
            // Deleting the same metric again gives 400 with plain text.
            Assert.Equal((HttpStatusCode.BadRequest, "Incentive metrics not found"), (again.StatusCode, await again.Content.ReadAsStringAsync()));
        }

        [Fact]
        public async Task Recipes()
        {
            var client = await _api.SignIn();
            // One Pcs of M2901 is made from 2.5 Kg of M2902. result2 of the add holds the new
            // ENOID.
            var saved = await Post(client, "api/saveReceipeItem", new { mode = "add", data = new { MCODE = "M2901", QUANTITY = 1, UNIT = "Pcs", prodList = new[] { new { MCODE = "M2902", QUANTITY = 2.5, UNIT = "Kg" } } } });
            int enoid = (int)saved.body["result2"];
            var read = (await Post(client, "api/getReceipeListByID", new { data = new { ENOID = enoid } })).body;
            // The read returns the header in result and the ingredient lines in result2.
            Assert.Equal(("M2901", "M2902", 2.5m), ((string)read["result"]["MCODE"], (string)read["result2"][0]["MCODE"], (decimal)read["result2"][0]["QUANTITY"]));
            Assert.Contains("M2902", (await Post(client, "api/getReceipeProdList", new { data = new { MCODE = "M2901" } })).body["result"].Select(p => (string)p["MCODE"]));
            // With maxResultCount=0, the page still lists the new recipe.
            Assert.Contains(enoid, (await Get(client, "api/getReceipeListByEdit?currentPage=1&maxResultCount=0"))["items"].Select(r => (int)r["ENOID"]));
            // checkReceipe is a GET that carries a JSON body "{}", so the request is built by
            // hand. It answers with a bare array of item codes.
            var check = await client.SendAsync(new HttpRequestMessage(HttpMethod.Get, "api/checkReceipe") { Content = new StringContent("{}", Encoding.UTF8, "application/json") });
            Assert.Contains("M2901", (await ApiFixture.Read(check)).Select(m => (string)m));
            Assert.True((bool)(await Get(client, "api/checkNormsItemTransaction?MCODE=M001"))["result"]);
            // Seeded M001 reports item transactions, while the new M2901 has none.
            Assert.False((bool)(await Get(client, "api/checkNormsItemTransaction?MCODE=M2901"))["result"]);
            Assert.Contains("M001", (await Get(client, "api/getItemListExceptService?currentPage=1&maxResultCount=0"))["items"].Select(i => (string)i["MCODE"]));

            // The delete answers with a bare string, and a later read of that ENOID returns
            // "Recipe not found".
            Assert.Equal("Recipe deleted", (string)(await Post(client, "api/deleteNorms", new { data = new { ENOID = enoid } })).body);
            Assert.Equal("Recipe not found", (string)(await Post(client, "api/getReceipeListByID", new { data = new { ENOID = enoid } })).body);
        }

        [Fact]
        public async Task LeaveCalendar()
        {
            var client = await _api.SignIn();
            Assert.Contains("HQ2901", (await Get(client, "api/getAllHQ?currentPage=1&maxResultCount=0"))["items"].Select(h => (string)h["CODE"]));
            // The distributors of HQ2901 come back in DISTRIBUTOR order, exactly DS2901 then
            // DS2902.
            Assert.Equal(new[] { "DS2901", "DS2902" }, (await Get(client, "api/getAllDivision?hq=HQ2901&currentPage=1&maxResultCount=0&sort=DISTRIBUTOR"))["items"].Select(d => (string)d["DISTRIBUTOR"]));

            var day = new { PhiscalID = "82/83", CALENDERDATE = "2025-10-21", MONTH = 10, YEAR = 2025, DAYTYPE = "Holiday", REMARKS = "Festival" };
            // One day is saved for both the HQ list and the distributor list.
            var saved = await Post(client, "api/save-calender-valretec", new { mode = "add", hqList = new[] { "HQ2901" }, distributorList = new[] { "DS2901" }, leaveMasterCalenders = new[] { day } });
            Assert.Equal(HttpStatusCode.OK, saved.status);
            var month = await Get(client, "api/get-calender-month?levelId=DS2901&phiscalId=82/83&month=10&year=2025");
            // The month read by distributor level returns exactly that one day.
            Assert.Equal("Festival", (string)month.Single()["REMARKS"]);
            // The same day is also stored under the HQ level, as the LEVELID HQ2901 shows.
            Assert.Contains("HQ2901", (await Get(client, "api/get-all-calender?phiscalId=82/83")).Select(d => (string)d["LEVELID"]));

            // An empty body is refused with plain text before anything is saved.
            var empty = await client.PostAsync("api/save-calender-valretec", new StringContent("", Encoding.UTF8, "application/json"));
            Assert.Equal((HttpStatusCode.BadRequest, "Payload is empty"), (empty.StatusCode, await empty.Content.ReadAsStringAsync()));
        }

        [Fact]
        public async Task EwayBills()
        {
            var client = await _api.SignIn();
            // This is the seeded sale voucher that the e-way steps below attach to.
            const string sale = "TI1-MMX-019/20";
            Assert.Contains("Staff29 Movers", (await Get(client, "api/getAllTransporterName")).Select(t => (string)t["TRANSPORTER"]));
            Assert.Equal(HttpStatusCode.OK, (await client.GetAsync("api/getAllTodaysEwayBills")).StatusCode);

            // A row saved first without a transporter is updated, not saved twice.
            await Post(client, "api/updateTableRowData", new { data = new { VCHRNO = sale, TRANSPORTER = "" } });
            // This second call fills in the transporter, vehicle and distance on the row the first
            // call made.
            var row = await Post(client, "api/updateTableRowData", new { data = new { VCHRNO = sale, TRANSPORTER = "Staff29 Movers", TRANSPORTERID = "TR2901", VEHICLENO = "BA 1 PA 2901", DISTANCE = "120" } });
            Assert.Equal("ok", (string)row.body["status"]);
            // updateEway takes an array of voucher and e-way number pairs.
            Assert.Equal("ok", (string)(await Post(client, "api/updateEway", new { data = new[] { new { VCHRNO = sale, EWAYNO = "EW2901" } } })).body["status"]);
            // The date range brackets the sale's date, and each row's Date comes back as text.
            var range = (await Post(client, "api/getEwayFromDateRange", new { data = new { from = "2019-07-31", to = "2019-08-02", type = "Sales" } })).body["result"];
            var bill = range.Single(r => (string)r["VCHRNO"] == sale);
            Assert.Equal(("Staff29 Movers", "EW2901", "01/08/2019"), ((string)bill["TRANSPORTER"], (string)bill["EWAYNO"], (string)bill["Date"]));

            var json = (await Post(client, "api/getEwayJSONBill", new { data = new { vchrno = sale } })).body;
            // result is a JSON string, so it is parsed a second time to reach billLists.
            var eway = JObject.Parse((string)json["result"]);
            Assert.Equal((sale, "M001"), ((string)eway["result"]["billLists"][0]["docNo"], (string)eway["result"]["billLists"][0]["itemList"][0]["itemNo"]));

            var backwards = await Post(client, "api/getEwayFromDateRange", new { data = new { from = "2019-08-02", to = "2019-07-31", type = "Sales" } });
            // A from-date after the to-date gives 400 with a plain-text message.
            Assert.Equal((HttpStatusCode.BadRequest, "To-Date is greather than From-date"), (backwards.status, (string)backwards.body));
            // A request with no data object is refused with 400.
            var noData = await Post(client, "api/updateTableRowData", new { mode = "add" });
            Assert.Equal((HttpStatusCode.BadRequest, "Data doesnot match"), (noData.status, (string)noData.body));
        }

        [Fact]
        public async Task JobCards()
        {
            var client = await _api.SignIn();
            Assert.Contains("Staff29 Supervisor", (await Get(client, "api/getAllSuperVisorName")).Select(s => (string)s["NAME"]));
            Assert.Contains("Staff29 Mechanic", (await Get(client, "api/getAllMACHANIC")).Select(s => (string)s["NAME"]));
            Assert.Contains("JT2901", (await Get(client, "api/getTableList")).Select(t => (string)t["TABLENO"]));
            Assert.Contains("Staff29 Oil change", (await Get(client, "api/getJobDesciption")).Select(t => (string)t["DESCRIPTION"]));
            // The customer list is checked only for a 200 status.
            Assert.Equal(HttpStatusCode.OK, (await client.GetAsync("api/getCustomerList")).StatusCode);

            // The card has two work lines of 800 and 200 on seeded table, supervisor and mechanic
            // names.
            var card = new { CUSTOMERNAME = "Job29 Customer", TABLENO = "JT2901", SUPERVISOR = "Staff29 Supervisor", VEHICLENO = "BA 2 JA 2901", details = new[] { new { DESCRIPTION = "Staff29 Oil change", MECHANIC = "Staff29 Mechanic", AMOUNT = 800 }, new { DESCRIPTION = "Wash", MECHANIC = "Staff29 Mechanic", AMOUNT = 200 } } };
            // result2 of the add holds the new JOBCARDID.
            int id = (int)(await Post(client, "api/saveJobCard", new { mode = "add", data = card })).body["result2"];
            Assert.Contains(id, (await Get(client, "api/getJobCardList")).Select(j => (int)j["JOBCARDID"]));
            Assert.Contains(id, (await Get(client, "api/getJobCardMain")).Select(j => (int)j["JOBCARDID"]));
            var read = (await Post(client, "api/getJobCardFromID", new { data = new { JOBCARDID = id } })).body;
            // The header's TOTAL is the sum of the lines, 800 + 200 = 1000, and result2 holds both
            // lines.
            Assert.Equal((1000m, 2), ((decimal)read["result"]["TOTAL"], read["result2"].Count()));
            // At least one job is open, because other open cards may also be counted.
            Assert.True((int)(await Get(client, "api/getBusinessDashboard"))["result"]["OPENJOBS"] >= 1);
        }
    }
}
