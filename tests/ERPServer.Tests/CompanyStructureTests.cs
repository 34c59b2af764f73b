/*
 * Runs the company-setup routes end to end through a client signed in from the shared ApiFixture.
 * Each test saves records with "add" or "edit" posts, then reads them back through list, paged and
 * single-record routes and checks the JSON. Post serialises a body and sends it. Get appends
 * paging, sort and filter parameters to the route's query string. Names carry a prefix (Dv, Br,
 * Tm, Tr), and startswith filters limit the asserted pages to rows with that prefix. The last test
 * collects requests that must fail and expects 400 from every one of them.
 */
using System.Net;
using System.Text;
using Newtonsoft.Json;
using Newtonsoft.Json.Linq;
using Xunit;

namespace ERPServer.Tests
{
    /// <summary>
    /// Company structure and settings: divisions and their warehouses, fiscal years, voucher
    /// types, beat plans and salesmen, branches, items with stock and prices, terminals,
    /// transporters, distributors, purchase-order delivery, defaults, dates and the test PDF.
    /// </summary>
    [Collection("api")]
    public class CompanyStructureTests
    {
        private readonly ApiFixture _api;

        public CompanyStructureTests(ApiFixture api)
        {
            _api = api;
        }

        /// <summary>
        /// JsonConvert.SerializeObject turns a null body into the JSON text "null", which is how
        /// the refusal test posts an empty body to the read routes.
        /// </summary>
        private static Task<(HttpStatusCode status, JToken body)> Post(HttpClient client, string route, object body) => ApiFixture.Send(client, HttpMethod.Post, route, JsonConvert.SerializeObject(body));

        private static async Task<(HttpStatusCode status, JToken body)> Get(HttpClient client, string route, string sort = null, object filters = null, int page = 1, int size = 10)
        {
            // A null sort and null filters both become empty parameters, and filters are
            // serialised to JSON before escaping. For example, Get(client, "api/getDIV") requests
            // "api/getDIV?currentPage=1&maxResultCount=10&sort=&filters=". A route that already
            // holds "?USER=admin" gets the same parameters joined with "&" instead.
            string query = (route.Contains('?') ? "&" : "?") + $"currentPage={page}&maxResultCount={size}&sort={Uri.EscapeDataString(sort ?? "")}&filters={Uri.EscapeDataString(filters == null ? "" : JsonConvert.SerializeObject(filters))}";
            var response = await client.GetAsync(route + query);
            return (response.StatusCode, await ApiFixture.Read(response));
        }

        /// <summary>
        /// Builds a one-element filter array. The @ prefix lets the C# keyword become the JSON
        /// property "operator".
        /// </summary>
        private static object[] Like(string field, string value) => new object[] { new { field, @operator = "startswith", value } };

        [Fact]
        public async Task DivisionsWarehousesFiscalYearsAndVoucherTypes()
        {
            var client = await _api.SignIn();
            // The first division sets RATEGROUPID 2, which the later edit omits and the read-back
            // still expects.
            Assert.Equal("Division saved", (string)(await Post(client, "api/saveDivision", new { mode = "add", data = new { INITIAL = "DV1", NAME = "Dv North", MAIN = 0, RATEGROUPID = 2 } })).body["result"]);
            await Post(client, "api/saveDivision", new { mode = "add", data = new { INITIAL = "DV2", NAME = "Dv South" } });

            Assert.Contains("Dv North", (await Get(client, "api/getDivisionList")).body.Select(d => (string)d["NAME"]));
            Assert.Contains("DV2", (await Get(client, "api/getDIV")).body.Select(d => (string)d["INITIAL"]));
            // The page has size 1, is sorted NAME desc and is filtered to names starting "Dv".
            // totalCount counts both divisions (2), while items holds only the top row, and "Dv
            // South" sorts above "Dv North" when descending.
            var page = (await Get(client, "api/getDivisionPagedlist", "NAME desc", Like("NAME", "Dv"), 1, 1)).body;
            Assert.Equal(2, (int)page["totalCount"]);
            Assert.Equal("Dv South", (string)page["items"][0]["NAME"]);
            // An ascending INITIAL sort over DV-prefixed rows puts DV1 first.
            Assert.Equal("DV1", (string)(await Get(client, "api/getDivPagedList", "INITIAL", Like("INITIAL", "DV"))).body["items"][0]["INITIAL"]);

            // The edit sends no RATEGROUPID, and the assertions below expect the stored "2" to
            // remain, so an edit changes only the fields it carries.
            await Post(client, "api/saveDivision", new { mode = "edit", data = new { INITIAL = "DV1", NAME = "Dv East", REMARKS = "moved" } });
            var division = (await Post(client, "api/getDivision", new { data = new { INITIAL = "DV1" } })).body;
            Assert.Equal("ok", (string)division["status"]);
            Assert.Equal(new[] { "Dv East", "moved", "2" }, new[] { (string)division["result"]["NAME"], (string)division["result"]["REMARKS"], (string)division["result"]["RATEGROUPID"] });

            // A known user's list includes MMX, and an unknown user yields an empty array rather
            // than a refusal. The not-login list holds DV2 but leaves MMX out.
            Assert.Contains("MMX", (await Get(client, "api/getDivisionByUser?USER=admin")).body.Select(d => (string)d["INITIAL"]));
            Assert.Empty((await Get(client, "api/getDivisionByUser?USER=nobody")).body);
            var notLogin = (await Get(client, "api/getNotLoginDivisionList")).body.Select(d => (string)d["INITIAL"]);
            Assert.Contains("DV2", notLogin);
            Assert.DoesNotContain("MMX", notLogin);

            await Post(client, "api/saveWarehouse", new { mode = "add", data = new { NAME = "Dv North Store", DIVISION = "DV1", STATUS = 1 } });
            await Post(client, "api/saveWarehouse", new { mode = "add", data = new { NAME = "Counter Store", DIVISION = "MMX", STATUS = 1 } });
            // Assert.Equal on the sequence requires exactly one warehouse for DV1. The MMX store
            // appears in the login list and is absent from the not-login list.
            Assert.Equal(new[] { "Dv North Store" }, (await Get(client, "api/getWarehouseByDivision?DIVISION=DV1")).body.Select(w => (string)w["NAME"]));
            Assert.Contains("Counter Store", (await Get(client, "api/getLoginWarehouseList")).body.Select(w => (string)w["NAME"]));
            var otherStores = (await Get(client, "api/getNotLoginWarehouseList")).body.Select(w => (string)w["NAME"]);
            Assert.Contains("Dv North Store", otherStores);
            Assert.DoesNotContain("Counter Store", otherStores);

            var years = (await Get(client, "api/getPhiscalYearList")).body.Select(y => (string)y["PhiscalID"]).ToList();
            // The fiscal-year list puts the later year 82/83 ahead of 81/82.
            Assert.True(years.IndexOf("82/83") < years.IndexOf("81/82"));
            Assert.Contains("TI", (await Get(client, "api/getAllVoucherType")).body.Select(v => (string)v["ID"]));
        }

        [Fact]
        public async Task BeatPlansSalesmenAndCompanies()
        {
            var client = await _api.SignIn();
            // saveBeatPlan takes no mode field, and the second plan omits VISITDAY.
            var saved = await Post(client, "api/saveBeatPlan", new { data = new { COMPANYID = "BP01", SSMCODE = "SSM01", BEAT = "Kalimati", ACID = "PA001", VISITDAY = "Sunday" } });
            Assert.Equal("ok", (string)saved.body["status"]);
            await Post(client, "api/saveBeatPlan", new { data = new { COMPANYID = "BP02", SSMCODE = "SSM02", BEAT = "Tinkune", ACID = "PA002" } });
            // The segment BP01 is the first plan's COMPANYID. The test expects that plan alone,
            // with ACID and VISITDAY joined as "PA001|Sunday".
            var plans = (await Get(client, "api/getBeatPlanBySSMCODE/BP01")).body;
            Assert.Equal(new[] { "PA001|Sunday" }, plans.Select(p => p["ACID"] + "|" + p["VISITDAY"]));

            // "-NAME" asks for descending names. Where keeps only the two seeded salesmen without
            // changing their order, so other C001 rows don't affect the assertion.
            var salesmen = (await Get(client, "api/getSalesmanPagedList/C001", "-NAME")).body;
            Assert.Equal(new[] { "Sita Rai", "Hari Thapa" }, salesmen["items"].Select(s => (string)s["NAME"]).Where(n => n == "Sita Rai" || n == "Hari Thapa"));
            // An unknown company gives an empty items array, not an error status.
            Assert.Empty((await Get(client, "api/getSalesmanPagedList/C999")).body["items"]);
            Assert.Equal("Kalimati - Balkhu", (string)(await Get(client, "api/getSalesmanRoute/SSM01")).body[0]["ROUTE"]);
            var regions = (await Get(client, "api/getSalesHierarchyTypePagedList/Region")).body["items"].Select(h => (string)h["NAME"]);
            Assert.Contains("Gandaki", regions);
            Assert.DoesNotContain("Nepal", regions);
            Assert.Contains("C001", (await Get(client, "api/getCompanyIDPagedList")).body["items"].Select(c => (string)c["COMPANYID"]));
            // Naming the filters argument skips sort. This filter has no operator, unlike the ones
            // Like builds.
            Assert.Equal("Demo Trading", (string)(await Get(client, "api/getAllCompanyPagedList", filters: new[] { new { field = "COMPANYID", value = "C001" } })).body["items"][0]["NAME"]);
        }

        [Fact]
        public async Task Branches()
        {
            var client = await _api.SignIn();
            await Post(client, "api/saveBranch", new { mode = "add", data = new { BRANCHID = "BR1", NAME = "Br Pokhara", DIVISION = "MMX" } });
            // BR2 names BR1 as its parent. Renaming BR1 afterwards must leave that link on BR2, as
            // the last assertion checks.
            await Post(client, "api/saveBranch", new { mode = "add", data = new { BRANCHID = "BR2", NAME = "Br Butwal", DIVISION = "MMX", PARENTBRANCHID = "BR1" } });

            Assert.Contains("Br Butwal", (await Get(client, "api/getAllBranchList")).body.Select(b => (string)b["NAME"]));
            await Post(client, "api/saveBranch", new { mode = "edit", data = new { BRANCHID = "BR1", NAME = "Br Lakeside" } });
            var branch = (await Post(client, "api/getBranch", new { data = new { BRANCHID = "BR1" } })).body;
            Assert.Equal("Br Lakeside", (string)branch["result"]["NAME"]);
            Assert.Equal("BR1", (string)(await Post(client, "api/getBranch", new { data = new { BRANCHID = "BR2" } })).body["result"]["PARENTBRANCHID"]);
        }

        [Fact]
        public async Task TerminalsAndCategories()
        {
            var client = await _api.SignIn();
            await Post(client, "api/saveTerminalCategory", new { mode = "add", data = new { CATEGORY = "Retail", DESCRIPTION = "Shop counters" } });
            Assert.Contains("Retail", (await Get(client, "api/getTerminalCategoryList")).body.Select(c => (string)c["CATEGORY"]));

            await Post(client, "api/saveSalesTerminal", new { mode = "add", data = new { INITIAL = "T1", NAME = "Tm Counter A", CATEGORY = "Retail", DIVISION = "MMX", STATUS = 1 } });
            await Post(client, "api/saveSalesTerminal", new { mode = "add", data = new { INITIAL = "T2", NAME = "Tm Counter B", CATEGORY = "Retail", DIVISION = "MMX", STATUS = 1 } });
            Assert.Contains("Tm Counter B", (await Get(client, "api/getSalesTerminalList")).body.Select(t => (string)t["NAME"]));
            // Descending NAME over the Tm prefix puts Counter B above Counter A.
            Assert.Equal("Tm Counter B", (string)(await Get(client, "api/getSalesCounterList", "-NAME", Like("NAME", "Tm"))).body["items"][0]["NAME"]);
            // This edit carries only STATUS 0, and the read-back must return 0 for it.
            await Post(client, "api/saveSalesTerminal", new { mode = "edit", data = new { INITIAL = "T1", STATUS = 0 } });
            Assert.Equal(0, (int)(await Post(client, "api/getSalesTerminal", new { data = new { INITIAL = "T1" } })).body["result"]["STATUS"]);

            await Post(client, "api/saveClientTerminal", new { mode = "add", data = new { CLIENTID = "PC-01", NAME = "Front desk", TERMINAL = "T1" } });
            Assert.Equal("T1", (string)(await Post(client, "api/getClientTerminal", new { data = new { CLIENTID = "PC-01" } })).body["result"]["TERMINAL"]);
        }

        [Fact]
        public async Task TransportersDistributorsMappingsAndPurchaseOrderDelivery()
        {
            var client = await _api.SignIn();
            // STATUS is sent as a boolean here, unlike the integer STATUS of warehouses and
            // terminals.
            var saved = await Post(client, "api/saveTransporter", new { mode = "add", data = new { TRANSPORTERID = "TR1", NAME = "Tr Express", TRANSMODE = 1, STATUS = true } });
            Assert.Equal("Transporter saved", (string)saved.body["result"]);
            await Post(client, "api/saveTransporter", new { mode = "add", data = new { TRANSPORTERID = "TR2", NAME = "Tr Cargo", TRANSMODE = 2, STATUS = true } });
            var page = (await Get(client, "api/getAllTransporterPagedList", "NAME", Like("NAME", "Tr"))).body;
            // An ascending NAME sort puts "Tr Cargo" before "Tr Express".
            Assert.Equal(new[] { "Tr Cargo", "Tr Express" }, page["items"].Select(t => (string)t["NAME"]));
            await Post(client, "api/saveTransporter", new { mode = "edit", data = new { TRANSPORTERID = "TR1", NAME = "Tr Express Line", PHONE = "01-5550000", STATUS = true } });
            var transporter = (await Post(client, "api/getTransporter", new { data = new { TRANSPORTERID = "TR1" } })).body["result"];
            // The audit fields CreateBy and UpdatedBy are both expected to be "admin", one from
            // the add and one from the edit.
            Assert.Equal(new[] { "Tr Express Line", "01-5550000", "admin", "admin" }, new[] { (string)transporter["NAME"], (string)transporter["PHONE"], (string)transporter["CreateBy"], (string)transporter["UpdatedBy"] });

            Assert.Contains("C001", (await Get(client, "api/getDistributorPagedList")).body["items"].Select(c => (string)c["COMPANYID"]));
            Assert.Contains("MMX", (await Get(client, "api/getVerticals")).body.Select(v => (string)v["INITIAL"]));

            // The first call stores SD1 and SD2 for DB1, and the second stores SD3 for DB1. The
            // read-back expects SD3 alone, so a save for a DBCODE replaces that distributor's
            // earlier mappings.
            await Post(client, "api/SaveCustomerItemMapping", new[] { new { DBCODE = "DB1", SDCODE = "SD1", BrandId = "B1" }, new { DBCODE = "DB1", SDCODE = "SD2", BrandId = "B1" } });
            Assert.Equal("ok", (string)(await Post(client, "api/SaveCustomerItemMapping", new[] { new { DBCODE = "DB1", SDCODE = "SD3", BrandId = "B2" } })).body["status"]);
            Assert.Equal(new[] { "SD3" }, (await Post(client, "api/getCustomerItemMappingForDistributor", new { DBCODE = "DB1" })).body.Select(m => (string)m["SDCODE"]));

            // getPoList takes paging in the query string and its filters in the JSON body. The 2
            // to 30 September range must yield PO2-MMX-82/83 only.
            var orders = (await Post(client, "api/getPoList?currentPage=1&maxResultCount=10", new { FROMDATE = "2025-09-02", TODATE = "2025-09-30" })).body["result"];
            Assert.Equal(new[] { "PO2-MMX-82/83" }, orders["items"].Select(o => (string)o["VCHRNO"]));
            // savepodelivery takes a bare array of voucher numbers. Afterwards the DELIVERED = 1
            // filter lists the same voucher.
            Assert.Equal("ok", (string)(await Post(client, "api/savepodelivery", new[] { "PO2-MMX-82/83" })).body["status"]);
            var delivered = (await Post(client, "api/getPoList?currentPage=1&maxResultCount=10", new { DELIVERED = 1 })).body["result"];
            Assert.Equal(new[] { "PO2-MMX-82/83" }, delivered["items"].Select(o => (string)o["VCHRNO"]));
        }

        [Fact]
        public async Task ItemsWithStockAndPrices()
        {
            var client = await _api.SignIn();
            var all = (await Get(client, "api/multiBusinessitem/0/all/M/Main%20Store", "MCODE")).body;
            // Sorting by MCODE plus Intersect, which keeps the left sequence's order and drops
            // other items, checks M001, M002, M003 in that order.
            Assert.Equal(new[] { "M001", "M002", "M003" }, all["items"].Select(i => (string)i["MCODE"]).Intersect(new[] { "M001", "M002", "M003" }));
            // Putting SUP01 in place of "all" in the second segment keeps M002 and drops M003.
            var supplier = (await Get(client, "api/multiBusinessitem/0/SUP01/M/Main%20Store")).body["items"].Select(i => (string)i["MCODE"]);
            Assert.Contains("M002", supplier);
            Assert.DoesNotContain("M003", supplier);
            // With the first segment 1 and the segment M00, the list keeps M001 and leaves M002
            // out.
            var inStock = (await Get(client, "api/multiBusinessitem/1/all/M00/Main%20Store")).body["items"].Select(i => (string)i["MCODE"]);
            Assert.Contains("M001", inStock);
            Assert.DoesNotContain("M002", inStock);

            var price = (await Post(client, "api/getPricingDetails", new { mcode = "M002", rateType = "SRate" })).body;
            Assert.Equal(new[] { 200.0, 220.0 }, new[] { (double)price["result"]["SRate"], (double)price["result"]["MRP"] });
            var check = (await Get(client, "api/gerProductPriceForCheck/M001")).body;
            Assert.Equal(450m, (decimal)check["result"]["RATE_A"]);
            // Superset requires every value in result2 to be 400 or 450.
            Assert.Superset(new HashSet<decimal> { 400m, 450m }, check["result2"].Select(r => (decimal)r).ToHashSet());
        }

        [Fact]
        public async Task DefaultsDatesAndTestPdf()
        {
            var client = await _api.SignIn();
            // The reset takes an array of setting names and returns rows with their VALUE, so
            // BillCopies comes back as "1".
            var reset = (await Post(client, "api/resetToDefaultValue", new[] { "BillCopies" })).body;
            Assert.Equal("1", (string)reset["result"][0]["VALUE"]);
            Assert.Equal(HttpStatusCode.OK, (await client.GetAsync("api/getCurrentDate")).StatusCode);

            var year = (await Get(client, "api/DateMiti?fiscalId=82/83")).body["result"];
            Assert.Equal(new[] { "01/04/2082", "32/03/2083" }, new[] { (string)year["BeginMiti"], (string)year["EndMiti"] });

            // The fixture's anonymous client fetches the file without signing in. The first four
            // bytes must be "%PDF", the signature that PDF files start with.
            var pdf = await _api.Anonymous().GetAsync("api/getFile");
            Assert.Equal("application/pdf", pdf.Content.Headers.ContentType.MediaType);
            Assert.Equal("%PDF", Encoding.ASCII.GetString((await pdf.Content.ReadAsByteArrayAsync()).Take(4).ToArray()));
        }

        [Fact]
        public async Task SavesWithoutDataReadsOfUnknownKeysAndBadBodiesAreRefused()
        {
            var client = await _api.SignIn();
            // The array initializer awaits each request in turn and records its status instead of
            // throwing. It mixes saves without data, an edit of an unknown key, reads of unknown
            // keys, null bodies, an unknown setting, an unknown voucher, product and fiscal year.
            var refused = new[]
            {
                await Post(client, "api/saveDivision", new { mode = "add" }),
                await Post(client, "api/saveBranch", new { mode = "edit", data = new { BRANCHID = "NOPE", NAME = "x" } }),
                await Post(client, "api/saveBeatPlan", new { mode = "add" }),
                await Post(client, "api/getDivision", new { data = new { INITIAL = "NOPE" } }),
                await Post(client, "api/getDivision", null),
                await Post(client, "api/getBranch", null),
                await Post(client, "api/getTransporter", new { data = new { TRANSPORTERID = "NOPE" } }),
                await Post(client, "api/getSalesTerminal", null),
                await Post(client, "api/getClientTerminal", new { data = new { CLIENTID = "NOPE" } }),
                await Post(client, "api/getPricingDetails", null),
                await Post(client, "api/resetToDefaultValue", new[] { "NoSuchValue" }),
                await Post(client, "api/savepodelivery", new[] { "NOPE" }),
                await Get(client, "api/gerProductPriceForCheck/NOPE"),
                await Get(client, "api/DateMiti?fiscalId=99/00"),
            };
            Assert.All(refused, r => Assert.Equal(HttpStatusCode.BadRequest, r.status));
            // Index 3 is getDivision for INITIAL "NOPE", whose body is a bare JSON string.
            Assert.Equal("Division not found", (string)refused[3].body);
        }
    }
}
