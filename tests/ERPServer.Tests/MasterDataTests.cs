/*
 * Runs create, read, list, page, edit and delete round trips against the master-data routes for
 * units, warehouses, states, cost centres, occupations and designations, and checks how bad saves
 * and bad filters are refused. Each test signs in through the shared fixture to get its own
 * client. It then drives the server only through the Post and Get helpers, which return the HTTP
 * status together with the parsed JSON body. Within a test the order matters: rows are added
 * first, their returned keys are reused for edit, read and delete, and a final read shows the row
 * is gone.
 */
using System.Net;
using Newtonsoft.Json;
using Newtonsoft.Json.Linq;
using Xunit;

namespace ERPServer.Tests
{
    /// <summary>
    /// The first master data (units, warehouses, states, cost centres, occupations, designations):
    /// save two, read the list and a page sorted and filtered, edit, delete.
    /// </summary>
    [Collection("api")]
    public class MasterDataTests
    {
        /// <summary>
        /// Fixture shared by every test in the "api" collection. Tests only call SignIn on it, so
        /// each test works with a freshly signed-in client.
        /// </summary>
        private readonly ApiFixture _api;

        public MasterDataTests(ApiFixture api)
        {
            _api = api;
        }

        /// <summary>
        /// The body is turned into JSON text here before it is passed on. Returning the status with
        /// the body lets tests check refusals (400 with a bare message) as well as normal answers.
        /// </summary>
        private static Task<(HttpStatusCode status, JToken body)> Post(HttpClient client, string route, object body) => ApiFixture.Send(client, HttpMethod.Post, route, JsonConvert.SerializeObject(body));

        private static async Task<(HttpStatusCode status, JToken body)> Get(HttpClient client, string route, string sort = null, object filters = null, int page = 1, int size = 10)
        {
            // Every paged route gets all four parameters, and a null sort or filter is sent as an
            // empty value rather than left out. For example, sort "UnitName desc" is escaped into
            // the query. A filter array such as [{field, operator, value}] is serialised to JSON
            // and then escaped into a single filters parameter.
            string query = $"?currentPage={page}&maxResultCount={size}&sort={Uri.EscapeDataString(sort ?? "")}&filters={Uri.EscapeDataString(filters == null ? "" : JsonConvert.SerializeObject(filters))}";
            var response = await client.GetAsync(route + query);
            return (response.StatusCode, await ApiFixture.Read(response));
        }

        [Fact]
        public async Task Units()
        {
            var client = await _api.SignIn();
            // A save answers with a message in "result" and the new row's key in "result2". The
            // second save's key is the one edited and deleted below.
            var first = await Post(client, "api/saveUnit", new { mode = "add", data = new { UnitName = "Litre" } });
            var second = await Post(client, "api/saveUnit", new { mode = "add", data = new { UnitName = "Millilitre" } });
            Assert.Equal("Unit saved", (string)first.body["result"]);
            int id = (int)second.body["result2"];

            var list = (await Get(client, "api/getUnitList")).body;
            Assert.Contains("Millilitre", list.Select(u => (string)u["UnitName"]));
            // Page 1 with size 1 holds a single row, but totalCount still counts every row whose
            // UnitName contains "litre". With the descending sort that single row is Millilitre,
            // ahead of Litre.
            var page = (await Get(client, "api/getUnitPagedList", "UnitName desc", new[] { new { field = "UnitName", @operator = "contains", value = "litre" } }, 1, 1)).body;
            Assert.Equal(2, (int)page["totalCount"]);
            Assert.Equal("Millilitre", (string)page["items"][0]["UnitName"]);

            // Edit mode finds the row by the UnitID inside data, and the read that follows shows
            // that the new name was stored.
            await Post(client, "api/saveUnit", new { mode = "edit", data = new { UnitID = id, UnitName = "Centilitre" } });
            Assert.Equal("Centilitre", (string)(await Post(client, "api/getUnitMaster", new { data = new { UnitID = id } })).body["result"]["UnitName"]);
            Assert.Equal("Unit deleted", (string)(await Post(client, "api/deleteUnitMaster", new { data = new { UnitID = id } })).body["result"]);
            // Once the unit is deleted, the same read fails with 400. Its body is a bare JSON
            // string, not an object with "result".
            var gone = await Post(client, "api/getUnitMaster", new { data = new { UnitID = id } });
            Assert.Equal(HttpStatusCode.BadRequest, gone.status);
            Assert.Equal("Unit not found", (string)gone.body);
        }

        [Fact]
        public async Task Warehouses()
        {
            var client = await _api.SignIn();
            // Warehouses are keyed by NAME. No numeric key is read back, so the later edit, read
            // and delete all send NAME.
            await Post(client, "api/saveWarehouse", new { mode = "add", data = new { NAME = "Shop Floor", DIVISION = "MMX", WarehouseType = "sellable", STATUS = 1 } });
            await Post(client, "api/saveWarehouse", new { mode = "add", data = new { NAME = "Repair Bay", DIVISION = "MMX", WarehouseType = "unsalable", STATUS = 1 } });

            Assert.Contains("Repair Bay", (await Get(client, "api/getAllWarehouseList")).body.Select(w => (string)w["NAME"]));
            // A leading minus sorts NAME descending, so Shop Floor comes before Repair Bay. The
            // Where clause keeps only this test's two names, so other warehouses in the MMX
            // division cannot affect the order check.
            var page = (await Get(client, "api/getAllWarehousePagedList", "-NAME", new[] { new { field = "DIVISION", value = "MMX" } })).body;
            Assert.Equal(new[] { "Shop Floor", "Repair Bay" }, page["items"].Select(w => (string)w["NAME"]).Where(n => n is "Shop Floor" or "Repair Bay"));
            // Repair Bay was saved with WarehouseType "unsalable", so it must be missing from the
            // sellable list and present in the unsalable one, while Shop Floor must be the other
            // way round.
            Assert.DoesNotContain("Repair Bay", (await Get(client, "api/getSellableWarehouseForPI")).body["items"].Select(w => (string)w["NAME"]));
            var unsalable = (await Get(client, "api/getUnsalableWarehousePagedList")).body["items"].Select(w => (string)w["NAME"]);
            Assert.Contains("Repair Bay", unsalable);
            Assert.DoesNotContain("Shop Floor", unsalable);
            Assert.Contains("unsalable", (await Get(client, "api/getWarehouseTypePagedList")).body["items"].Select(t => (string)t["WarehouseType"]));

            // The edit sends only NAME and ADDRESS. The read afterwards expects the new address
            // stored against the existing row.
            await Post(client, "api/saveWarehouse", new { mode = "edit", data = new { NAME = "Repair Bay", ADDRESS = "Back yard" } });
            Assert.Equal("Back yard", (string)(await Post(client, "api/getWarehouse", new { data = new { NAME = "Repair Bay" } })).body["result"]["ADDRESS"]);
            Assert.Equal("Warehouse deleted", (string)(await Post(client, "api/deleteWarehouse", new { data = new { NAME = "Repair Bay" } })).body["result"]);
            Assert.Equal("Warehouse not found", (string)(await Post(client, "api/getWarehouse", new { data = new { NAME = "Repair Bay" } })).body);
        }

        [Fact]
        public async Task States()
        {
            var client = await _api.SignIn();
            // S1 is saved as active (STATUS 1) and S2 as inactive (STATUS 0). The active-list
            // check below depends on this difference.
            await Post(client, "api/saveState", new { mode = "add", data = new { StateCode = "S1", StateName = "Koshi", STATUS = 1 } });
            await Post(client, "api/saveState", new { mode = "add", data = new { StateCode = "S2", StateName = "Madhesh", STATUS = 0 } });

            // The startswith filter on StateCode matches both states, and sorting by StateName
            // ascending gives Koshi and then Madhesh. The sequence is compared exactly.
            var page = (await Get(client, "api/getAllStatePagedList", "StateName", new[] { new { field = "StateCode", @operator = "startswith", value = "S" } })).body;
            Assert.Equal(new[] { "Koshi", "Madhesh" }, page["items"].Select(s => (string)s["StateName"]));
            // Only state codes starting with "S" are compared, so other states cannot interfere.
            // Only S1 is expected because S2 is still inactive at this point.
            var active = (await Get(client, "api/getActiveStateList")).body["result"];
            Assert.Equal(new[] { "S1" }, active.Select(s => (string)s["StateCode"]).Where(c => c.StartsWith("S")));

            await Post(client, "api/saveState", new { mode = "edit", data = new { StateCode = "S2", StateName = "Madhesh Province", STATUS = 1 } });
            // Unlike the other reads, this request sends StateCode at the top level of the body,
            // not inside data.
            Assert.Equal("Madhesh Province", (string)(await Post(client, "api/getState", new { StateCode = "S2" })).body["result"]["StateName"]);
            Assert.Empty((await Get(client, "api/getTDSDetails")).body);
        }

        [Fact]
        public async Task CostCenters()
        {
            var client = await _api.SignIn();
            // The two centres go to different divisions, MMX and OTH. This is what separates the
            // division-limited list from the full list below.
            await Post(client, "api/saveCostCenter", new { mode = "add", data = new { CostCenterName = "Head Office", DIVISION = "MMX", type = "A" } });
            int id = (int)(await Post(client, "api/saveCostCenter", new { mode = "add", data = new { CostCenterName = "Field Office", DIVISION = "OTH", type = "A" } })).body["result2"];

            // The plain list must hold exactly the MMX centre, while the all-list returns both, so
            // only the all-list includes the OTH centre.
            Assert.Equal(new[] { "Head Office" }, (await Get(client, "api/getCostCenterList")).body.Select(c => (string)c["CostCenterName"]));
            Assert.Equal(2, (await Get(client, "api/getAllCostCenterList")).body.Count());
            // Sorted ascending by name, the matches are Field Office and Head Office. Page 2 of
            // size 1 is therefore Head Office.
            var page = (await Get(client, "api/getCostCenterPagedList", "CostCenterName", new[] { new { field = "type", value = "A" } }, 2, 1)).body;
            Assert.Equal("Head Office", (string)page["items"][0]["CostCenterName"]);

            await Post(client, "api/saveCostCenter", new { mode = "edit", data = new { CostCenterID = id, CostCenterName = "Site Office" } });
            Assert.Equal("Site Office", (string)(await Post(client, "api/getCostCenter", new { data = new { CostCenterID = id } })).body["result"]["CostCenterName"]);
            Assert.Equal("Cost center deleted", (string)(await Post(client, "api/deleteCostCenter", new { data = new { CostCenterID = id } })).body["result"]);
            // After the Field Office centre is deleted, exactly one row remains in the all-list.
            Assert.Single((await Get(client, "api/getAllCostCenterList")).body);
        }

        [Theory]
        [InlineData("Occupation", "saveOccupation")]
        [InlineData("Designation", "saveDesignation")]
        public async Task OccupationsAndDesignations(string kind, string saveRoute)
        {
            var client = await _api.SignIn();
            // JObject is used because the property names are built from kind at run time, for
            // example "OccupationName" or "DesignationName", which an anonymous type cannot
            // express.
            await Post(client, "api/" + saveRoute, new JObject { ["mode"] = "add", ["data"] = new JObject { [kind + "Name"] = "First" } });
            int id = (int)(await Post(client, "api/" + saveRoute, new JObject { ["mode"] = "add", ["data"] = new JObject { [kind + "Name"] = "Second" } })).body["result2"];

            // The list must equal First and then Second exactly, in the order they were saved.
            Assert.Equal(new[] { "First", "Second" }, (await Get(client, $"api/get{kind}List")).body.Select(r => (string)r[kind + "Name"]));
            await Post(client, "api/" + saveRoute, new JObject { ["mode"] = "edit", ["data"] = new JObject { [kind + "ID"] = id, [kind + "Name"] = "Third" } });
            Assert.Equal("Third", (string)(await Post(client, $"api/get{kind}", new JObject { ["data"] = new JObject { [kind + "ID"] = id } })).body["result"][kind + "Name"]);
        }

        [Fact]
        public async Task SaveWithoutDataOrOfMissingRecordOrBadFieldIsRefused()
        {
            var client = await _api.SignIn();
            // An add request without data is refused with 400, and the message is inside "result".
            var empty = await Post(client, "api/saveUnit", new { mode = "add" });
            Assert.Equal(HttpStatusCode.BadRequest, empty.status);
            Assert.Equal("No data to save in Unit", (string)empty.body["result"]);
            // Editing a UnitID that was never saved answers "Unit not found" in "result" instead
            // of creating a row.
            Assert.Equal("Unit not found", (string)(await Post(client, "api/saveUnit", new { mode = "edit", data = new { UnitID = 999, UnitName = "None" } })).body["result"]);
            // A data key containing a closing bracket is refused by name, and this answer comes
            // back as a bare string, not inside "result".
            Assert.Equal("Invalid field name NAME]", (string)(await Post(client, "api/saveWarehouse", new JObject { ["mode"] = "add", ["data"] = new JObject { ["NAME]"] = "x" } })).body);
        }

        [Fact]
        public async Task PageWithBadFilterIsRefused()
        {
            var client = await _api.SignIn();
            // The call uses named arguments to send only a filter. Its field name contains a
            // bracket and dashes, and the server refuses it with 400 and a bare message that
            // quotes the field.
            var field = await Get(client, "api/getUnitPagedList", filters: new[] { new { field = "UnitName] --", value = "x" } });
            Assert.Equal(HttpStatusCode.BadRequest, field.status);
            Assert.Equal("Invalid filter field UnitName] --", (string)field.body);
            // The "like" operator is refused, while "contains", "startswith" and "eq", as used in
            // the other tests, are accepted.
            Assert.Equal("Invalid filter operator like", (string)(await Get(client, "api/getUnitPagedList", filters: new[] { new { field = "UnitName", @operator = "like", value = "x" } })).body);
        }
    }
}
