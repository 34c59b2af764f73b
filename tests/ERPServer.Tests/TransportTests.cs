/*
 * Exercises the distribution and transport routes of the API with a signed-in client, checking
 * results only through the API's own JSON and file responses. Each test writes records under its
 * own codes, reads them back through the list, paged, lookup and edit routes, and checks that
 * unknown keys are answered 400 with a not-found message. Sale names a sales voucher that the load
 * chart, delivery chalan and collection sheet steps all use, so those steps run in order: putting
 * it on a chart or a chalan removes it from the matching candidate list. Page builds the paging
 * and filter query string that the paged routes share.
 */
using System.Net;
using System.Text;
using Newtonsoft.Json;
using Newtonsoft.Json.Linq;
using Xunit;

namespace ERPServer.Tests
{
    /// <summary>
    /// Distribution and routes: routes and their schedules, load charts, delivery chalans, load-sheet
    /// and registered vehicles, discount schedules, merchandisers, locations, outlet mapping and the map.
    /// </summary>
    [Collection("api")]
    public class TransportTests
    {
        /// <summary>
        /// A sales voucher that the tests never create, so it must already exist; it is expected to
        /// have customer RTL01, one M001 line of quantity 3 and a collection total of 1350.
        /// </summary>
        private const string Sale = "TI1-MMX-019/20";
        /// <summary>
        /// The fixture shared by the "api" collection, so these tests see data written by the other
        /// classes in that collection.
        /// </summary>
        private readonly ApiFixture _api;

        public TransportTests(ApiFixture api)
        {
            _api = api;
        }

        /// <summary>
        /// Returns only the parsed body; tests that need the status call ApiFixture.Send
        /// themselves.
        /// </summary>
        private static async Task<JToken> Post(HttpClient client, string route, object body) => (await ApiFixture.Send(client, HttpMethod.Post, route, body)).body;

        private static async Task<JToken> Get(HttpClient client, string route) => (await ApiFixture.Send(client, HttpMethod.Get, route)).body;

        /// <summary>
        /// Asks for one page of up to 10 rows with a single startswith filter sent as URL-escaped
        /// JSON; a leading - in sort orders descending, so Page("RouteName", "TR ", "-RouteName")
        /// returns TR South before TR North.
        /// </summary>
        private static string Page(string field, string value, string sort = "") =>
            $"currentPage=1&maxResultCount=10&sort={sort}&filters={Uri.EscapeDataString(JsonConvert.SerializeObject(new[] { new { field, @operator = "startswith", value } }))}";

        [Fact]
        public async Task RoutesSchedulesAndLookups()
        {
            var client = await _api.SignIn();
            // Routes are saved with mode add and keyed by RouteCode; the day flags are plain
            // booleans.
            await Post(client, "api/saveRouteMaster", new { mode = "add", data = new { RouteCode = "TR01", RouteName = "TR North", status = 1, Monday = true } });
            var saved = await Post(client, "api/saveRouteMaster", new { mode = "add", data = new { RouteCode = "TR02", RouteName = "TR South", status = 1, SelectedDistributor = "DST01" } });
            Assert.Equal("Route saved", (string)saved["result"]);
            Assert.Contains("TR South", (await Get(client, "api/getAllRouteMasterList")).Select(r => (string)r["RouteName"]));
            // The filter value keeps its trailing space, so only route names that start with "TR "
            // match.
            var page = await Get(client, "api/getAllRouteMasterPagedList?" + Page("RouteName", "TR ", "-RouteName"));
            Assert.Equal(new[] { "TR South", "TR North" }, page["items"].Select(r => (string)r["RouteName"]));
            // An edit replaces the day flags: Friday is sent, Monday is omitted, and Monday then
            // reads back false.
            await Post(client, "api/saveRouteMaster", new { mode = "edit", data = new { RouteCode = "TR01", RouteName = "TR East", status = 1, Friday = true } });
            var route = (await Post(client, "api/getRouteMaster", new { data = new { RouteCode = "TR01" } }))["result"];
            Assert.Equal(("TR East", true, false), ((string)route["RouteName"], (bool)route["Friday"], (bool)route["Monday"]));
            var missing = await ApiFixture.Send(client, HttpMethod.Post, "api/getRouteMaster", new { data = new { RouteCode = "TR99" } });
            Assert.Equal((HttpStatusCode.BadRequest, "Route not found"), (missing.status, (string)missing.body));

            // An empty post returns an Excel workbook; .xlsx files are ZIP containers, so their
            // first two bytes spell PK.
            var excel = await client.PostAsync("api/getRouteExcel", null);
            Assert.Equal("application/vnd.openxmlformats-officedocument.spreadsheetml.sheet", excel.Content.Headers.ContentType.MediaType);
            Assert.Equal("PK", Encoding.ASCII.GetString((await excel.Content.ReadAsByteArrayAsync()).Take(2).ToArray()));

            // Each lookup name is put into the route, so HQ gives api/getHQPagedList, and each
            // list must hold its named row.
            foreach (var (list, name) in new[] { ("HQ", "Central Office"), ("BusinessType", "Wholesale"), ("TradeType", "General Trade"), ("OutletType", "Grocery"), ("TradeChannel", "Retail Channel") })
                Assert.Contains(name, (await Get(client, $"api/get{list}PagedList?currentPage=1&maxResultCount=10"))["items"].Select(r => (string)r["NAME"]));

            // Two saves for the same route and salesman: the second replaces the first, so Sunday
            // reads true and Tuesday false, and the plan lists salesman 71 only once.
            await Post(client, "api/saveRouteSchedule", new { data = new { RouteCode = "TR01", SalesmanID = 71, Tuesday = true } });
            await Post(client, "api/saveRouteSchedule", new { data = new { RouteCode = "TR01", SalesmanID = 71, Sunday = true } });
            var schedule = (await Get(client, "api/getRouteSchedule?routeCode=TR01&SalesmanID=71"))["result"];
            Assert.Equal((true, false), ((bool)schedule["Sunday"], (bool)schedule["Tuesday"]));
            Assert.Equal(new[] { 71 }, (await Get(client, "api/getRoutePlan?RouteCode=TR01"))["result"].Select(s => (int)s["SalesmanID"]));
            Assert.Equal(new[] { "TR01" }, (await Get(client, "api/getPagedRouteListBySalesManId/71?currentPage=1&maxResultCount=10"))["items"].Select(r => (string)r["RouteCode"]));
            // TR02 has no schedule for salesman 71, and the request is answered 400.
            Assert.Equal(HttpStatusCode.BadRequest, (await ApiFixture.Send(client, HttpMethod.Get, "api/getRouteSchedule?routeCode=TR02&SalesmanID=71")).status);
        }

        [Fact]
        public async Task LoadChartsAndDeliveryChalans()
        {
            var client = await _api.SignIn();
            // Before charting, Sale is offered for a load chart together with its address and item
            // quantity.
            var toLoad = await Get(client, "api/getVoucherInfoForLoadChart");
            Assert.Equal("Market Street", (string)toLoad.Single(v => (string)v["SalesVoucherNumber"] == Sale)["Address"]);
            Assert.Equal(3m, (decimal)(await Get(client, "api/getVoucherItemsForLoadChart?voucherNo=" + Uri.EscapeDataString(Sale)))[0]["Quantity"]);
            Assert.Equal(1, (int)(await Get(client, "api/getLoadChartVoucherPagedList?" + Page("SalesVoucherNumber", Sale)))["totalCount"]);
            Assert.Contains("RTL01", (await Get(client, "api/getLoadChartCustomerPagedList?currentPage=1&maxResultCount=10"))["items"].Select(c => (string)c["ACID"]));

            // Saving a chart with Sale attached returns the chart number under result2.
            var saved = await Post(client, "api/saveLoadChartInfo", new { mode = "add", data = new { Vechicleno = "BA 1 KHA 2020", DriverName = "Hari", DriverlicNo = "L-77", RouteNo = "VR01", SalesVoucher = new[] { new { SalesVoucherNumber = Sale, ClientName = "Walk-in Customer" } } } });
            string number = (string)saved["result2"];
            Assert.Contains(number, (await Get(client, "api/getAllLoadCharts")).Select(c => (string)c["VoucherNumber"]));
            var chart = (await Post(client, "api/getLoadChart", new { data = new { VoucherNumber = number } }))["result"];
            Assert.Equal("BA 1 KHA 2020", (string)chart["Vechicleno"]);
            // The chart returns each attached voucher with its item lines filled in.
            Assert.Equal("M001", (string)chart["SalesVoucher"].Single()["SalesVoucherItem"].Single()["ItemCode"]);
            // Once Sale is on a chart, it is no longer offered for another one.
            Assert.DoesNotContain(Sale, (await Get(client, "api/getVoucherInfoForLoadChart")).Select(v => (string)v["SalesVoucherNumber"]));
            var missing = await ApiFixture.Send(client, HttpMethod.Post, "api/getLoadChart", new { data = new { VoucherNumber = "LC-none" } });
            Assert.Equal((HttpStatusCode.BadRequest, "Load chart not found"), (missing.status, (string)missing.body));

            // Delivery chalans track vouchers apart from load charts: Sale is still offered here
            // for RTL01 after being charted.
            Assert.Contains(Sale, (await Post(client, "api/loadDeliveryChalanInvoice", new { PARAC = "RTL01" }))["result"].Select(v => (string)v["VCHRNO"]));
            Assert.Equal(3m, (decimal)(await Post(client, "api/loadDeliveryChalanItemSummary", new { vouchers = new[] { Sale } }))["result"].Single()["Quantity"]);
            // Saving the chalan returns its number under result2 and records the REFBILL, so the
            // count for REF-T23 then reads 1.
            string chalan = (string)(await Post(client, "api/saveDeliveryChalans", new { REFBILL = "REF-T23", vouchers = new[] { Sale } }))["result2"];
            Assert.Equal(1, (int)(await Get(client, "api/getRefBillNoCount?REFBILL=REF-T23"))["result"]);
            // A voucher on a chalan is no longer offered for another chalan.
            Assert.DoesNotContain(Sale, (await Post(client, "api/loadDeliveryChalanInvoice", new { PARAC = "RTL01" }))["result"].Select(v => (string)v["VCHRNO"]));
            var voucherWise = (await Post(client, "api/loadDeliveryChalanVoucherWise", new { CHALANNO = chalan }))["result"].Single();
            Assert.Equal((Sale, "M001"), ((string)voucherWise["voucher"]["VCHRNO"], (string)voucherWise["items"].Single()["ItemCode"]));
            // Cancelling frees the reference, so the count drops back to 0; cancelling the same
            // chalan a second time is refused.
            Assert.Equal("Delivery chalan cancelled", (string)(await Post(client, "api/cancelLoadDeliveryChalan", new { CHALANNO = chalan }))["result"]);
            Assert.Equal(0, (int)(await Get(client, "api/getRefBillNoCount?REFBILL=REF-T23"))["result"]);
            Assert.Equal(HttpStatusCode.BadRequest, (await ApiFixture.Send(client, HttpMethod.Post, "api/cancelLoadDeliveryChalan", new { CHALANNO = chalan })).status);

            Assert.Contains(Sale, (await Get(client, "api/getRefbillList/RTL01?currentPage=1&maxResultCount=10"))["items"].Select(v => (string)v["VCHRNO"]));
            var sheet = await Post(client, "api/getCollectionSheet", new { vouchers = new[] { Sale } });
            // The sheet lists the account of each voucher and puts the total under result2.
            Assert.Equal(("Corner Retailer", 1350m), ((string)sheet["result"].Single()["ACNAME"], (decimal)sheet["result2"]));
            // An empty voucher list is answered 400 with a status of error in the body.
            var noSheet = await ApiFixture.Send(client, HttpMethod.Post, "api/getCollectionSheet", new { vouchers = new string[0] });
            Assert.Equal((HttpStatusCode.BadRequest, "error"), (noSheet.status, (string)noSheet.body["status"]));
        }

        [Fact]
        public async Task Vehicles()
        {
            var client = await _api.SignIn();
            await Post(client, "api/SaveVehicle", new { mode = "add", data = new { VEHICLENO = "VH-T23-1", VEHICLETYPE = "Truck", CAPACITY = 5000 } });
            // A new vehicle's generated ID comes back under result2 and is the key for the edit
            // and the lookup; CAPACITY may be left out.
            int id = (int)(await Post(client, "api/SaveVehicle", new { mode = "add", data = new { VEHICLENO = "VH-T23-2", VEHICLETYPE = "Van" } }))["result2"];
            Assert.Contains("VH-T23-1", (await Get(client, "api/getAllVehicleList")).Select(v => (string)v["VEHICLENO"]));
            await Post(client, "api/SaveVehicle", new { mode = "edit", data = new { VEHICLEID = id, VEHICLENO = "VH-T23-2", VEHICLETYPE = "Pickup" } });
            Assert.Equal("Pickup", (string)(await Post(client, "api/getVehicleFromID", new { data = new { VEHICLEID = id } }))["result"]["VEHICLETYPE"]);
            var missing = await ApiFixture.Send(client, HttpMethod.Post, "api/getVehicleFromID", new { data = new { VEHICLEID = -1 } });
            Assert.Equal((HttpStatusCode.BadRequest, "Vehicle not found"), (missing.status, (string)missing.body));

            // Load-sheet vehicles are keyed by vehicle number and licence number together: the
            // third save uses the same pair and so updates the first record's driver.
            await Post(client, "api/saveLoadSheetVehicleInfo", new { VehicleNumber = "LS-T23-1", DriverName = "Ram", DriverLicenseNumber = "DL-1", Transporter = "Valley Transport" });
            await Post(client, "api/saveLoadSheetVehicleInfo", new { VehicleNumber = "LS-T23-2", DriverName = "Shyam", DriverLicenseNumber = "DL-2" });
            await Post(client, "api/saveLoadSheetVehicleInfo", new { VehicleNumber = "LS-T23-1", DriverName = "Ram Bahadur", DriverLicenseNumber = "DL-1" });
            // This route takes its filter under the name filter, so the parameter name produced by
            // Page is rewritten.
            var page = await Get(client, "api/getVehicleDriverInfo?" + Page("VehicleNumber", "LS-T23", "-VehicleNumber").Replace("filters=", "filter="));
            Assert.Equal(new[] { "LS-T23-2", "LS-T23-1" }, page["items"].Select(v => (string)v["VehicleNumber"]));
            Assert.Equal("Ram Bahadur", (string)(await Get(client, "api/getVehicleInfoByNumber?vehicleNumber=LS-T23-1&driverLicenseNumber=DL-1"))["result"].Single()["DriverName"]);
            // A known vehicle number with a different licence number is not found; unlike the
            // other routes, the message sits under result.
            var unknown = await ApiFixture.Send(client, HttpMethod.Get, "api/getVehicleInfoByNumber?vehicleNumber=LS-T23-1&driverLicenseNumber=DL-9");
            Assert.Equal((HttpStatusCode.BadRequest, "Vehicle not found"), (unknown.status, (string)unknown.body["result"]));
            Assert.Contains("LS-T23-2", (await Get(client, "api/getVehicleNoDetail"))["result"].Select(v => (string)v["VehicleNumber"]));
            Assert.Contains("Shyam", (await Get(client, "api/getDriverNameDetail"))["result"].Select(v => (string)v["DriverName"]));
            // The transporter given with the first load-sheet save appears in the transport list.
            Assert.Contains("Valley Transport", (await Get(client, "api/getTransportDetail"))["result"].Select(v => (string)v["NAME"]));
        }

        [Fact]
        public async Task SchedulesMerchandisersAndLocations()
        {
            var client = await _api.SignIn();
            // The new schedule's ID comes back under result2; the edit keyed by that ID changes
            // the rate from 10 to 15.
            int id = (int)(await Post(client, "api/saveschedule", new { mode = "add", data = new { ScheduleName = "T23 Happy Hour", DiscountRate = 10, TimeStart = "16:00", TimeEnd = "18:00" } }))["result2"];
            await Post(client, "api/saveschedule", new { mode = "edit", data = new { ScheduleID = id, ScheduleName = "T23 Happy Hour", DiscountRate = 15 } });
            Assert.Contains("T23 Happy Hour", (await Get(client, "api/getSchedule")).Select(s => (string)s["ScheduleName"]));
            Assert.Equal(15m, (decimal)(await Post(client, "api/getScheduleEdit", new { data = new { ScheduleID = id } }))["result"]["DiscountRate"]);
            var missing = await ApiFixture.Send(client, HttpMethod.Post, "api/getScheduleEdit", new { data = new { ScheduleID = -1 } });
            Assert.Equal((HttpStatusCode.BadRequest, "Schedule not found"), (missing.status, (string)missing.body));

            await Post(client, "api/saveMerchandizer", new { mode = "add", data = new { MERCHANDISERID = "MD-T23", DMCODE = "DST01", NAME = "Sita" } });
            // The edit sends only MERCHANDISERID, yet the lookup with DMCODE DST01 finds the new
            // name, while DST99 finds none.
            await Post(client, "api/saveMerchandizer", new { mode = "edit", data = new { MERCHANDISERID = "MD-T23", NAME = "Sita Rai" } });
            Assert.Contains("Sita Rai", (await Get(client, "api/getMerchandiserList")).Select(m => (string)m["NAME"]));
            Assert.Equal("Sita Rai", (string)(await Get(client, "api/getMechandiserMaster?MERCHANDISERID=MD-T23&DMCODE=DST01"))["result"]["NAME"]);
            Assert.Equal(HttpStatusCode.BadRequest, (await ApiFixture.Send(client, HttpMethod.Get, "api/getMechandiserMaster?MERCHANDISERID=MD-T23&DMCODE=DST99")).status);

            // Locations are grouped by TYPE: the name list for T23 holds both entries, Dock then
            // Gate, and the optional LOCATIONGROUP feeds the group list.
            await Post(client, "api/saveLocation", new { mode = "add", data = new { NAME = "T23 Dock", TYPE = "T23", LOCATIONGROUP = "T23 Yard" } });
            await Post(client, "api/saveLocation", new { mode = "add", data = new { NAME = "T23 Gate", TYPE = "T23" } });
            Assert.Equal(new[] { "T23 Dock", "T23 Gate" }, (await Get(client, "api/getLocationNameList/T23"))["result"].Select(n => (string)n));
            Assert.Contains("T23 Yard", (await Get(client, "api/getLocationGroupList")).Select(g => (string)g));
            Assert.Equal("T23 Yard", (string)(await Get(client, "api/getLocationByName?name=T23 Dock"))["result"]["LOCATIONGROUP"]);
            // After deletion, the lookup by name answers with the not-found message.
            Assert.Equal("Location deleted", (string)(await Post(client, "api/deleteLocation", new { data = new { NAME = "T23 Gate" } }))["result"]);
            Assert.Equal("Location not found", (string)(await ApiFixture.Send(client, HttpMethod.Get, "api/getLocationByName?name=T23 Gate")).body);
        }

        [Fact]
        public async Task OutletMappingAndMap()
        {
            var client = await _api.SignIn();
            // Maps two retailers under distributor DST01 in one call.
            await Post(client, "api/saveOutletMapping", new { ParentId = "DST01", retail = new[] { new { ACID = "RTL01" }, new { ACID = "RTL-T23" } } });
            var mapped = (await Get(client, "api/getOutletMapping?param=DST01"))["result"]["retail"];
            // The expected order, RTL-T23 before RTL01, matches sorting by ACID, where '-' comes
            // before '0'; mapped[1] is therefore RTL01, with its name and PAN filled in.
            Assert.Equal(new[] { "RTL-T23", "RTL01" }, mapped.Select(r => (string)r["ACID"]));
            Assert.Equal(("Corner Retailer", "300000102"), ((string)mapped[1]["ACNAME"], (string)mapped[1]["PANNO"]));

            // The visit log holds RTL01 for salesman SSM1 on one day and nothing on the next.
            Assert.Equal("RTL01", (string)(await Get(client, "api/GetVisitedOutletbySalesman?date=2025-08-04&ssmCode=SSM1"))["result"].Single()["ACID"]);
            Assert.Empty((await Get(client, "api/GetVisitedOutletbySalesman?date=2025-08-05&ssmCode=SSM1"))["result"]);
            Assert.Equal("RTL01", (string)(await Get(client, "api/getAllRetailerListForMap?distributorId=DST01&routeCode=VR01"))["result"].Single()["ACID"]);
            Assert.Contains("DST01", (await Get(client, "api/getAllDistributorListForMap"))["result"].Select(d => (string)d["ACID"]));
            Assert.Contains("VR01", (await Get(client, "api/getRouteByDistributorForMap?distributorId=DST01"))["result"].Select(r => (string)r["RouteCode"]));
            // A date that cannot be parsed is answered 400, and the message includes the value
            // that was sent.
            var badDate = await client.GetAsync("api/GetVisitedOutletbySalesman?date=someday&ssmCode=SSM1");
            Assert.Equal(HttpStatusCode.BadRequest, badDate.StatusCode);
            Assert.Contains("someday", await badDate.Content.ReadAsStringAsync());
        }
    }
}
