/*
 * Checks the drop-down and look-up routes. Tests save a few rows (units, warehouses, a model, a
 * brand) through the API, then read lists, paged lists and single look-ups and assert which keys
 * appear or stay out. Post and Get forward to ApiFixture.Send. Column requires 200 and projects
 * one field from an array body. Paged builds a first-page, ten-row query with an escaped sort and
 * JSON filters. Some routes wrap their list in status and result and others return a bare array,
 * so tests read each shape directly.
 */
using System.Net;
using Newtonsoft.Json;
using Newtonsoft.Json.Linq;
using Xunit;

namespace ERPServer.Tests
{
    /// <summary>
    /// The drop-down lists (GetDropDownListController): units and warehouses saved through their
    /// routes, the seeded item groups and attributes, products, accounts, members, users,
    /// merchandisers and look-ups (keys with 25 in them, company.lists.sql).
    /// </summary>
    [Collection("api")]
    public class DropDownListTests
    {
        private readonly ApiFixture _api;

        public DropDownListTests(ApiFixture api)
        {
            _api = api;
        }

        private static Task<(HttpStatusCode status, JToken body)> Post(HttpClient client, string route, object body) => ApiFixture.Send(client, HttpMethod.Post, route, JsonConvert.SerializeObject(body));

        private static Task<(HttpStatusCode status, JToken body)> Get(HttpClient client, string route) => ApiFixture.Send(client, HttpMethod.Get, route);

        /// <summary>
        /// Fails the test on any non-200 status, then materialises the projected field with ToList
        /// so callers can enumerate it more than once.
        /// </summary>
        private static async Task<IEnumerable<string>> Column(HttpClient client, string route, string field)
        {
            var (status, body) = await Get(client, route);
            Assert.Equal(HttpStatusCode.OK, status);
            return body.Select(r => (string)r[field]).ToList();
        }

        /// <summary>
        /// sort must not be null, because Uri.EscapeDataString throws on null. Unlike the other
        /// test class, this helper has no empty fallback.
        /// </summary>
        private static string Paged(string route, string sort, object filters) =>
            $"{route}?currentPage=1&maxResultCount=10&sort={Uri.EscapeDataString(sort)}&filters={Uri.EscapeDataString(JsonConvert.SerializeObject(filters))}";

        [Fact]
        public async Task UnitsAndWarehouses()
        {
            var client = await _api.SignIn();
            await Post(client, "api/saveUnit", new { mode = "add", data = new { UnitName = "Lists25 Crate" } });
            await Post(client, "api/saveUnit", new { mode = "add", data = new { UnitName = "Lists25 Pallet" } });
            await Post(client, "api/saveWarehouse", new { mode = "add", data = new { NAME = "Lists25 Front", DIVISION = "MMX", WarehouseType = "sellable", STATUS = 1 } });
            // The second warehouse belongs to division L25 and has the damage type, which the
            // lists below separate from the sellable MMX one.
            await Post(client, "api/saveWarehouse", new { mode = "add", data = new { NAME = "Lists25 Damage", DIVISION = "L25", WarehouseType = "damage", STATUS = 1 } });

            Assert.Superset(new HashSet<string> { "Lists25 Crate", "Lists25 Pallet" }, (await Column(client, "api/getUnits", "UnitName")).ToHashSet());
            // This list wraps rows in status and result. It holds the MMX warehouse but not the
            // L25 one, while the all-division list holds both.
            var own = (await Get(client, "api/getWarehouseList")).body;
            Assert.Equal("ok", (string)own["status"]);
            Assert.Contains("Lists25 Front", own["result"].Select(w => (string)w["NAME"]));
            Assert.DoesNotContain("Lists25 Damage", own["result"].Select(w => (string)w["NAME"]));
            Assert.Contains("Lists25 Damage", await Column(client, "api/getAllDivWarehouseList", "NAME"));
            // The damage warehouse appears in the unsaleable list and the sellable one does not.
            var unsaleable = await Column(client, "api/getUnsaleableWarehouseList", "NAME");
            Assert.Contains("Lists25 Damage", unsaleable);
            Assert.DoesNotContain("Lists25 Front", unsaleable);
            // The mapped route accepts either plain division codes or objects with INITIAL.
            // ["L25"] must return exactly the damage store.
            Assert.Equal(new[] { "Lists25 Damage" }, (await Post(client, "api/getWarehouseListByDivisionMapped", new[] { "L25" })).body.Select(w => (string)w["NAME"]));
            Assert.Contains("Lists25 Front", (await Post(client, "api/getWarehouseListByDivisionMapped", new[] { new { INITIAL = "MMX" } })).body.Select(w => (string)w["NAME"]));
        }

        [Fact]
        public async Task ItemGroupsAndAttributes()
        {
            var client = await _api.SignIn();
            await Post(client, "api/saveModel", new { mode = "add", data = new { ModelName = "Lists25 Model" } });

            var mcat = (await Get(client, "api/getMCatList")).body;
            Assert.Equal("ok", (string)mcat["status"]);
            Assert.Contains("Lists25 Drinks", mcat["result"].Select(r => (string)r["MCAT"]));
            Assert.Contains("Lists25 Pack", await Column(client, "api/getMCat1List", "MCAT1"));
            Assert.Contains("G2501", await Column(client, "api/getAllItemGroupList", "MCODE"));
            Assert.Contains("G2501", (await Get(client, "api/getItemGroup")).body["result"].Select(r => (string)r["MCODE"]));
            Assert.Contains("Lists25 Model", await Column(client, "api/getModelList", "ModelName"));
            // The mother-pack list includes M2502 and leaves M2501 out.
            var packs = await Column(client, "api/getMotherPackList", "MCODE");
            Assert.Contains("M2502", packs);
            Assert.DoesNotContain("M2501", packs);
            // Single fails if the barcode matches no row or several, and it must map to M2501.
            Assert.Equal("M2501", (string)(await Get(client, "api/getBCodeDetails")).body.Single(b => (string)b["BCODE"] == "8925010000001")["MCODE"]);
            Assert.Contains("Lists25 Kitchen", await Column(client, "api/getKotCategoryList", "KOTCATEGORY"));
            var ptype = (await Get(client, "api/getPType")).body;
            Assert.Equal("ok", (string)ptype["status"]);
            // The seeded "Lists25 Service" type must carry NATURETYPE 2.
            Assert.Equal(2, (int)ptype["result"].Single(p => (string)p["PTYPENAME"] == "Lists25 Service")["NATURETYPE"]);
            Assert.Contains("TX2501", await Column(client, "api/getTaxCatList", "TAXCATID"));
            Assert.Contains("Lists25 Retail", await Column(client, "api/getRGroupList", "RateGroupName"));
        }

        [Fact]
        public async Task BrandsAndProducts()
        {
            var client = await _api.SignIn();
            await Post(client, "api/saveBrand", new { mode = "add", data = new { BrandId = "BD2501", BrandName = "Lists25 Brand", BRANDCODE = "LB25" } });

            Assert.Contains("BD2501", await Column(client, "api/getBrandList", "BrandId"));
            var brands = (await Get(client, Paged("api/getBrandCodePagedList", "BrandName", new[] { new { field = "BRANDCODE", value = "LB25" } }))).body;
            // totalCount 1 means only this brand carries code LB25.
            Assert.Equal(1, (int)brands["totalCount"]);
            var codes = (await Get(client, Paged("api/getProductCodePagedList", "-MENUCODE", new[] { new { field = "MENUCODE", @operator = "startswith", value = "L250" } }))).body;
            // "-MENUCODE" sorts descending, so over the L250 prefix L2502 comes before L2501.
            Assert.Equal(new[] { "L2502", "L2501" }, codes["items"].Select(i => (string)i["MENUCODE"]));

            // With EDATE 2025-09-02 the list keeps M2502 and leaves out M2501.
            var changed = (await Post(client, "api/getProductList", new { EDATE = "2025-09-02" })).body.Select(i => (string)i["MCODE"]).ToList();
            Assert.Contains("M2502", changed);
            Assert.DoesNotContain("M2501", changed);
            // maxPageSize 1 with skip 0 and then skip 1 walks the Lists25 products one at a time:
            // M2501, then M2502.
            var first = (await Post(client, "api/getProductPagedList?maxPageSize=1&skip=0&searchText=Lists25", new { EDATE = "2025-08-30" })).body;
            var next = (await Post(client, "api/getProductPagedList?maxPageSize=1&skip=1&searchText=Lists25", new { EDATE = "2025-08-30" })).body;
            Assert.Equal(new[] { "M2501" }, first.Select(i => (string)i["MCODE"]));
            Assert.Equal(new[] { "M2502" }, next.Select(i => (string)i["MCODE"]));
        }

        [Fact]
        public async Task Accounts()
        {
            var client = await _api.SignIn();
            Assert.Contains("TR2502", await Column(client, "api/getAcList", "ACID"));
            var suppliers = await Column(client, "api/getSupplierList", "ACID");
            Assert.Contains("PA2501", suppliers);
            // PA2501 is a supplier and PA2502 is not, while the customer list carries PA2502.
            Assert.DoesNotContain("PA2502", suppliers);
            Assert.Contains("PA2502", await Column(client, "api/getCustomers", "ACID"));
            Assert.Equal("Lists25 Customer", (string)(await Get(client, "api/getCustomerbyCustomerID/PA2502")).body["ACNAME"]);
            var unknown = await Get(client, "api/getCustomerbyCustomerID/PA2599");
            // An unknown customer ID is refused with a bare string message.
            Assert.Equal(HttpStatusCode.BadRequest, unknown.status);
            Assert.Equal("Customer not found", (string)unknown.body);

            // Filtering on "25" narrows each account list to the script's accounts. Cash and bank
            // each give one, and the combined list gives both, sorted first because its order is
            // not asserted.
            Assert.Equal(new[] { "AT2501" }, (await Column(client, "api/getCashList", "ACID")).Where(a => a.Contains("25")));
            Assert.Equal(new[] { "AT2502" }, (await Column(client, "api/getBankList", "ACID")).Where(a => a.Contains("25")));
            Assert.Equal(new[] { "AT2501", "AT2502" }, (await Column(client, "api/getCashAndBankList", "ACID")).Where(a => a.Contains("25")).OrderBy(a => a));
            Assert.Equal(new[] { "TR2501" }, (await Column(client, "api/getPurchaseAcList", "ACID")).Where(a => a.Contains("25")));
            Assert.Equal(new[] { "TR2502" }, (await Column(client, "api/getSalesAcList", "ACID")).Where(a => a.Contains("25")));
            Assert.Contains("SL2501", await Column(client, "api/getSubLedgerList", "SL_ACID"));
            Assert.Contains("USD", await Column(client, "api/getCurrencyList", "CURRENCYCODE"));
            var modes = (await Get(client, Paged("api/getSettlementModeList", "-MODENAME", new[] { new { field = "MODENAME", @operator = "startswith", value = "Lists25" } }))).body;
            // Descending MODENAME puts "Sample" before "Expiry".
            Assert.Equal(new[] { "Lists25 Sample", "Lists25 Expiry" }, modes["items"].Select(m => (string)m["MODENAME"]));
        }

        [Fact]
        public async Task CustomersMembersUsersAndReports()
        {
            var client = await _api.SignIn();
            // The body here is a bare string, not an object.
            Assert.Equal("CP2501", (string)(await Get(client, "api/getCustomerIDFromCProfile/PA2502")).body);
            Assert.Equal("MEM2501", (string)(await Get(client, "api/getMemershipFromCustID/PA2502")).body["MEMID"]);
            Assert.Equal("Lists25", (string)(await Get(client, "api/getMemershipFromMemberNo/MEM2501")).body["FNAME"]);
            var unknown = await Get(client, "api/getMemershipFromMemberNo/MEM2599");
            Assert.Equal(HttpStatusCode.BadRequest, unknown.status);
            Assert.Equal("Member not found", (string)unknown.body);

            Assert.Contains("admin", await Column(client, "api/getUsernameList", "USERNAME"));
            var mine = new[] { new { field = "NAME", @operator = "startswith", value = "Lists25" } };
            // Two merchandisers have names starting Lists25. The DM list returns only MD2501 for
            // the same filter.
            Assert.Equal(2, (int)(await Get(client, Paged("api/getMerchandiserPagedList", "NAME", mine))).body["totalCount"]);
            Assert.Equal(new[] { "MD2501" }, (await Get(client, Paged("api/getDMMerchandiserPagedList", "NAME", mine))).body["items"].Select(m => (string)m["MERCHANDISERID"]));
            Assert.Contains("RD2501", await Column(client, "api/getRawDataReportList", "REPORTID"));
        }
    }
}
