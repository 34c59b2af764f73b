/*
 * Drives the sales-organisation routes of the running API over HTTP and checks the JSON they
 * return, reading or editing the company database directly where no route can. Each test signs in,
 * saves records through save routes, then reads them back through list, paged, single-record and
 * Excel routes, so each read depends on the saves before it. Get builds the paging, sort and
 * filter query that every paged route takes. SignInAs rewrites the user JSON stored with a
 * session's token, which gives profiles that no route produces. Seeded salesmen, routes and
 * parties are read as they stand, and new names carry prefixes so that filters pick them out from
 * other rows.
 */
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
    /// The sales organisation: salesmen, their routes and parties (the seed of company.territory.sql),
    /// and the masters around them (types, hierarchies, organisations, areas, geography, channels).
    /// </summary>
    [Collection("api")]
    public class SalesOrganisationTests
    {
        /// <summary>
        /// The fixture is injected by xUnit for the "api" collection. It supplies signed-in clients
        /// and the company connection string.
        /// </summary>
        private readonly ApiFixture _api;

        public SalesOrganisationTests(ApiFixture api)
        {
            _api = api;
        }

        /// <summary>
        /// Post asserts nothing about the status. Tests that expect a refusal read the status from
        /// the returned tuple.
        /// </summary>
        private static Task<(HttpStatusCode status, JToken body)> Post(HttpClient client, string route, object body) => ApiFixture.Send(client, HttpMethod.Post, route, JsonConvert.SerializeObject(body));

        /// <summary>
        /// Every call asks for page 1 with ten rows, so a test that expects more than ten matches
        /// would see only the first ten. Filters is serialised as a JSON array of {field, operator,
        /// value} objects; null sends an empty filters value.
        /// </summary>
        private static async Task<JToken> Get(HttpClient client, string route, string sort = "", object filters = null)
        {
            // The separator depends on the route: "api/getSalesmanByCompanyId" gets
            // "?currentPage=1…", while "api/getSSMCODEBySalesMan?SALESMANID=5" gets
            // "&currentPage=1…". Sort and filters are URI-escaped because they hold spaces, quotes
            // and brackets.
            string query = (route.Contains('?') ? "&" : "?") + $"currentPage=1&maxResultCount=10&sort={Uri.EscapeDataString(sort)}&filters={Uri.EscapeDataString(filters == null ? "" : JsonConvert.SerializeObject(filters))}";
            var response = await client.GetAsync(route + query);
            // A refused GET fails the test here, not later at a field read on an error body.
            Assert.Equal(HttpStatusCode.OK, response.StatusCode);
            return await ApiFixture.Read(response);
        }

        /// <summary>
        /// Projects one field of each row as a string and keeps row order, so sorted pages can be
        /// compared with Assert.Equal.
        /// </summary>
        private static IEnumerable<string> Values(JToken list, string field) => list.Select(r => (string)r[field]);

        /// <summary>
        /// A session whose signed-in user (as the session row keeps it) is changed as no route changes it.
        /// </summary>
        private async Task<HttpClient> SignInAs(Action<JObject> change)
        {
            // The Authorization header value is the key of the session row in tokenvalidation.
            // Single() expects exactly one such header on the client.
            var client = await _api.SignIn();
            string token = client.DefaultRequestHeaders.GetValues("Authorization").Single();
            using (var con = new SqlConnection(_api.CompanyConnectionString))
            {
                // The session's user is stored as JSON text. It is parsed and handed to the
                // caller's change, then written back.
                var user = JObject.Parse(con.ExecuteScalar<string>("SELECT [user] FROM tokenvalidation WHERE token = @token", new { token }));
                change(user);
                // Only this token's session is changed. The change must be written before any
                // request whose answer depends on it.
                con.Execute("UPDATE tokenvalidation SET [user] = @user WHERE token = @token", new { user = user.ToString(), token });
            }
            return client;
        }

        [Fact]
        public async Task Salesmen()
        {
            var client = await _api.SignIn();
            // The area manager is saved first because the officer saved next names ASM7 as PARENT,
            // and getSalesOfficerPagedList/ASM7 reads that link.
            await Post(client, "api/saveSalesman", new { mode = "add", data = new { NAME = "Zed Area Manager", SSMCODE = "ASM7", TYPE = "ASM", COMPANYID = "C001" } });
            // result2 of an add answer holds the new SALESMANID, which the edit and the reads
            // below use.
            int id = (int)(await Post(client, "api/saveSalesman", new { mode = "add", data = new { NAME = "Zed Officer", SSMCODE = "SO7", TYPE = "SO", PARENT = "ASM7", COMPANYID = "C001" } })).body["result2"];

            Assert.Contains("Zed Officer", Values(await Get(client, "api/getSalesmanList"), "NAME"));
            // With "NAME desc" and a "Zed" prefix filter, exactly two rows come back, "Zed
            // Officer" before "Zed Area Manager" because 'O' sorts after 'A'.
            var page = await Get(client, "api/getSalesmanPagedList", "NAME desc", new[] { new { field = "NAME", @operator = "startswith", value = "Zed" } });
            Assert.Equal(new[] { "Zed Officer", "Zed Area Manager" }, Values(page["items"], "NAME"));
            // TYPE decides which paged list shows a salesman: ASM7 appears in the ASM list but not
            // in the RSM list.
            Assert.Contains("ASM7", Values((await Get(client, "api/getASMPagedList"))["items"], "SSMCODE"));
            Assert.DoesNotContain("ASM7", Values((await Get(client, "api/getRSMPagedList"))["items"], "SSMCODE"));
            // The path segment is the parent's SSMCODE. SO7 is the only salesman saved under ASM7.
            Assert.Equal(new[] { "SO7" }, Values((await Get(client, "api/getSalesOfficerPagedList/ASM7"))["items"], "SSMCODE"));

            // The edit sends only the id and NAME.
            await Post(client, "api/saveSalesman", new { mode = "edit", data = new { SALESMANID = id, NAME = "Zed Sales Officer" } });
            Assert.Equal("Zed Sales Officer", (string)(await Post(client, "api/getSalesman", new { data = new { SALESMANID = id } })).body["result"]["NAME"]);
            // SSMCODE is still SO7 after the edit, so an edit keeps the fields it was not sent.
            Assert.Equal("SO7", (string)(await Get(client, $"api/getSSMCODEBySalesMan?SALESMANID={id}"))["result"]);
            // No company is passed. RefusedReadsAndSaves shows that this route fails once the
            // session profile's CompanyInfo is null.
            Assert.Contains("Zed Sales Officer", Values((await Get(client, "api/getSalesmanByCompanyId"))["result"], "NAME"));

            // The export is a POST with no body.
            var excel = await client.PostAsync("api/getSalesmanExcel", null);
            Assert.Equal("application/vnd.openxmlformats-officedocument.spreadsheetml.sheet", excel.Content.Headers.ContentType.MediaType);
            // An xlsx file is a zip package, so its first two bytes are the zip signature "PK".
            Assert.Equal("PK", Encoding.ASCII.GetString((await excel.Content.ReadAsByteArrayAsync()).Take(2).ToArray()));
        }

        [Fact]
        public async Task RoutesAndPartiesOfASalesman()
        {
            var client = await _api.SignIn();
            int id;
            // Path routes take the numeric SALESMANID, while query routes take SSMCODE, so the
            // seeded SSM1's id is read from the database.
            using (var con = new System.Data.SqlClient.SqlConnection(_api.CompanyConnectionString))
                id = Dapper.SqlMapper.ExecuteScalar<int>(con, "SELECT SALESMANID FROM SALESMAN WHERE SSMCODE = 'SSM1'");
            // The seed gives SSM1 exactly one route, RT1 named "Hill Route".
            Assert.Equal(new[] { "Hill Route" }, Values(await Get(client, "api/getRouteBySalesMan?SSMCODE=SSM1"), "RouteName"));
            Assert.Equal(new[] { "RT1" }, Values((await Get(client, "api/getPagedRouteListBySalesMan/" + id))["items"], "RouteCode"));
            Assert.Equal("Hill Route", (string)(await Get(client, "api/getRouteNamebySalesmanandRouteCode?SSMCODE=SSM1&ROUTECODE=RT1"))["result"]);
            Assert.Equal(new[] { "SSM1" }, Values((await Get(client, "api/getSalesmanFromRouteCode?routeCode=RT1"))["result"], "SSMCODE"));

            // PA1 is the only customer of SSM1 and lies on RT1.
            Assert.Equal(new[] { "PA1" }, Values((await Get(client, "api/getPagedCustomerListBySalesMan/" + id))["items"], "ACID"));
            Assert.Equal(new[] { "PA1" }, Values((await Get(client, "api/getPagedCustomerListBySalesmanAndRoute/" + id + "/RT1"))["items"], "ACID"));
            // A route code the salesman lacks gives an empty page, not an error.
            Assert.Empty((await Get(client, "api/getPagedCustomerListBySalesmanAndRoute/" + id + "/RT9"))["items"]);
            // The same salesman and route give only PA2 as a retailer, so customers and retailers
            // come from separate lists.
            Assert.Equal(new[] { "PA2" }, Values((await Get(client, "api/getPagedRetailerListBySalesmanAndRouteId/" + id + "/RT1"))["items"], "ACID"));
            Assert.Contains("PA2", Values((await Get(client, "api/getRetailerPagedList"))["items"], "ACID"));
            // The seeded parties PA3 and PA4 fall under the distributor and importer kinds
            // respectively.
            Assert.Contains("PA3", Values((await Get(client, "api/getDistributorCodePagedList"))["items"], "ACID"));
            Assert.Contains("PA4", Values((await Get(client, "api/getImporterCodePagedList"))["items"], "ACID"));
            Assert.Contains("MEM1", Values((await Get(client, "api/getMemberPagedList"))["items"], "MEMID"));
        }

        /// <summary>
        /// Each master: save two, list, a page filtered and sorted, edit, read back.
        /// </summary>
        [Theory]
        [InlineData("SalesmanType", "getAllSalesmanTypeList", "getAllSalesmanTypePagedList", "Id", "Name", false)]
        [InlineData("SalesHierarchy", "getAllSalesHierarchyList", "getAllSalesHierarchyPagedList", "ID", "NAME", false)]
        [InlineData("SalesOrganization", "getAllSalesOrganizationList", "getAllSalesOrganizationPagedList", "Id", "Name", false)]
        [InlineData("GeographicalHierarchy", "getAllGeographicalHierarchyList", "getAllGeographicalHierarchyPagedList", "Id", "NAME", false)]
        [InlineData("AreaMaster", "getAllAreaMasterList", "getAreaMasterPagedList", "AREA_ID", "AREA_NAME", false)]
        [InlineData("SalesAreaType", "getAllParentSalesAreaTypeCode", "getAllSalesAreaTypePagedList", "SalesAreaTypeCode", "SalesAreaTypeName", true)]
        [InlineData("SalesArea", null, "getAllSalesAreaPagedList", "SalesAreaCode", "SalesAreaName", true)]
        [InlineData("OrganizationHierarchy", "getAllOrganizationHierarchyList", "getAllOrganizationHierarchyPagedList", "OrgCode", "OrgName", true)]
        [InlineData("OrganizationType", "getAllOrganizationTypeList", "getAllOrganizationTypePagedList", "OrgTypeCode", "OrgTypeName", true)]
        public async Task Masters(string kind, string listRoute, string pageRoute, string key, string name, bool coded)
        {
            // kind names the save and get routes; key and name are the id and name fields. When
            // coded is true the test supplies the key ("A"+kind, "B"+kind); otherwise the server
            // assigns an int returned in result2. A null listRoute, as for SalesArea, skips the
            // plain list check.
            var client = await _api.SignIn();
            // The kind is put into the token so that the "contains" filter matches only the two
            // rows this case saves.
            string token = kind + "Zq";
            // When code is null, data carries only the name, so adds for uncoded masters leave the
            // key to the server.
            JToken Save(string mode, object code, string value) => new JObject { ["mode"] = mode, ["data"] = code == null ? new JObject { [name] = value } : new JObject { [key] = JToken.FromObject(code), [name] = value } };
            await Post(client, $"api/save{kind}", Save("add", coded ? "A" + kind : null, token + " One"));
            var second = (await Post(client, $"api/save{kind}", Save("add", coded ? "B" + kind : null, token + " Two"))).body;
            Assert.Equal("ok", (string)second["status"]);
            // Coded masters are edited by the code they were saved under, and uncoded ones by the
            // int id from result2.
            object id = coded ? "B" + kind : (int)second["result2"];

            if (listRoute != null)
                Assert.Contains(token + " Two", Values(await Get(client, "api/" + listRoute), name));
            // The leading minus asks for a descending sort, as the asserted order shows: "… Two"
            // comes before "… One".
            var page = await Get(client, "api/" + pageRoute, "-" + name, new[] { new { field = name, @operator = "contains", value = token } });
            Assert.Equal(new[] { token + " Two", token + " One" }, Values(page["items"], name));

            await Post(client, $"api/save{kind}", Save("edit", id, token + " Three"));
            // The key is sent both inside data and at the top level, so the test passes whichever
            // place a get route reads it from.
            var read = await Post(client, $"api/get{kind}", new JObject { ["data"] = new JObject { [key] = JToken.FromObject(id) }, [key] = JToken.FromObject(id) });
            Assert.Equal(token + " Three", (string)read.body["result"][name]);
        }

        [Fact]
        public async Task ParentListsAndProductLines()
        {
            var client = await _api.SignIn();
            // The parent-list reads below find these adds among the rows that can serve as
            // parents.
            await Post(client, "api/saveSalesHierarchy", new { mode = "add", data = new { Name = "Zone Head" } });
            await Post(client, "api/saveOrganizationHierarchy", new { mode = "add", data = new { OrgCode = "ORGP", OrgName = "Parent Org" } });
            await Post(client, "api/saveGeographicalHierarchy", new { mode = "add", data = new { NAME = "Koshi Zone", CODE = "KZ", Type = "Zone" } });
            // Morang is a District under KZ and gives the parent list a row of another Type to
            // leave out.
            await Post(client, "api/saveGeographicalHierarchy", new { mode = "add", data = new { NAME = "Morang", CODE = "MR", PARENT = "KZ", Type = "District" } });

            Assert.Contains("Zone Head", Values(await Get(client, "api/getAllSalesHierarchyParentList"), "NAME"));
            Assert.Contains("ORGP", Values(await Get(client, "api/getAllOrganizationHierarchyParentList"), "OrgCode"));
            // The parent list is posted with Type "Zone" and returns KZ but not MR, so it filters
            // on Type.
            var zones = (await Post(client, "api/getGeographicalHierarchyParentList", new { data = new { Type = "Zone" } })).body["result"];
            Assert.Contains("KZ", Values(zones, "CODE"));
            Assert.DoesNotContain("MR", Values(zones, "CODE"));
            // The seed holds exactly one product category line, PCL1.
            Assert.Equal(new[] { "PCL1" }, Values(await Get(client, "api/getProdcutCategoryLineList"), "PCL"));
        }

        [Fact]
        public async Task AreasAndChannelsAreDeleted()
        {
            var client = await _api.SignIn();
            // result2 holds the new AREA_ID used by the delete and the reads.
            int area = (int)(await Post(client, "api/saveAreaMaster", new { mode = "add", data = new { AREA_NAME = "Gone Area" } })).body["result2"];
            Assert.Contains("Gone Area", Values((await Get(client, "api/getAreaMasterList"))["result"], "AREA_NAME"));
            // The delete reports success as a result string.
            Assert.Equal("Area deleted", (string)(await Post(client, "api/deleteAreaMaster", new { data = new { AREA_ID = area } })).body["result"]);
            var gone = await Post(client, "api/getAreaMaster", new { data = new { AREA_ID = area } });
            // After the delete, the read answers 400 and its body is the bare string "Area not
            // found", not an object.
            Assert.Equal(HttpStatusCode.BadRequest, gone.status);
            Assert.Equal("Area not found", (string)gone.body);
            // A second delete of the same id gives the same not-found text.
            Assert.Equal("Area not found", (string)(await Post(client, "api/deleteAreaMaster", new { data = new { AREA_ID = area } })).body);
        }

        [Fact]
        public async Task ChannelTreeNestsSubChannels()
        {
            var client = await _api.SignIn();
            // The three adds cover one Channel (CHT), one SubChannel under it (CHS) and one
            // Segment (CHG), which the tree and list routes sort apart.
            await Post(client, "api/saveChanel", new { mode = "add", data = new { ChannelCode = "CHT", ChannelName = "Tree Trade", ChannelType = "Channel" } });
            await Post(client, "api/saveChanel", new { mode = "add", data = new { ChannelCode = "CHS", ChannelName = "Tree Shops", ChannelType = "SubChannel", ParentChannelCode = "CHT" } });
            await Post(client, "api/saveChanel", new { mode = "add", data = new { ChannelCode = "CHG", ChannelName = "Tree Segment", ChannelType = "Segment" } });

            // Single requires exactly one root with code CHT.
            var tree = (await Get(client, "api/getChannelTree")).Single(c => (string)c["ChannelCode"] == "CHT");
            Assert.Equal("CHS", (string)tree["children"].Single()["ChannelCode"]);
            // Each child carries a PARENT object that points back to its root.
            Assert.Equal("CHT", (string)tree["children"][0]["PARENT"]["ChannelCode"]);
            // This is a separate session with a settings flag set to 1. The original client keeps
            // the default settings for the lines below.
            var segments = await SignInAs(user => user["settings"]["IsWelleroBreweryDMS"] = 1);
            // With that flag set, the tree lists segments. The StartsWith("CH") filter leaves out
            // other rows, so only CHG remains.
            Assert.Equal(new[] { "CHG" }, Values(await Get(segments, "api/getChannelTree"), "ChannelCode").Where(c => c.StartsWith("CH")));
            Assert.Contains("Tree Shops", Values(await Get(client, "api/getAllChanelList"), "ChannelName"));
            Assert.Contains("CHT", Values(await Get(client, "api/getAllChanelParentList"), "ChannelCode"));
            Assert.Equal(new[] { "CHG" }, Values(await Get(client, "api/getAllSegmentParentList"), "ChannelCode").Where(c => c.StartsWith("CH")));
            Assert.Equal(new[] { "CHS" }, Values((await Get(client, "api/getAllSubChannelPagedList/CHT"))["items"], "ChannelCode"));
            var filter = new[] { new { field = "ChannelName", @operator = "startswith", value = "Tree" } };
            // All three channel names start with "Tree", so totalCount is 3, and both paged routes
            // count the same rows.
            Assert.Equal(3, (int)(await Get(client, "api/getAllChanelPagedList", "ChannelName", filter))["totalCount"]);
            Assert.Equal(3, (int)(await Get(client, "api/getAllChanelPagedListforCentral", "ChannelName", filter))["totalCount"]);

            // The edit is keyed by ChannelCode and resends every field, parent included.
            await Post(client, "api/saveChanel", new { mode = "edit", data = new { ChannelCode = "CHS", ChannelName = "Tree Stores", ChannelType = "SubChannel", ParentChannelCode = "CHT" } });
            Assert.Equal("Tree Stores", (string)(await Post(client, "api/getChanel", new { data = new { ChannelCode = "CHS" } })).body["result"]["ChannelName"]);
            Assert.Equal("Channel deleted", (string)(await Post(client, "api/deleteChannel", new { data = new { ChannelCode = "CHS" } })).body["result"]);
            // Once CHS is deleted, CHT stays a root with no children, so FirstOrDefault gives
            // null.
            Assert.Null((await Get(client, "api/getChannelTree")).Single(c => (string)c["ChannelCode"] == "CHT")["children"].FirstOrDefault());
        }

        [Fact]
        public async Task RefusedReadsAndSaves()
        {
            var client = await _api.SignIn();
            // This raw post puts SalesAreaCode at the top level with no data wrapper. The refusal
            // comes back as plain text, which is read directly.
            var missing = await client.PostAsync("api/getSalesArea", new StringContent("{\"SalesAreaCode\":\"NONE\"}", Encoding.UTF8, "application/json"));
            Assert.Equal(HttpStatusCode.BadRequest, missing.StatusCode);
            Assert.Equal("Sales area not found", await missing.Content.ReadAsStringAsync());
            // The second identical add is sent raw so that its plain-text error can be read.
            var twice = new { mode = "add", data = new { SalesAreaCode = "DUP", SalesAreaName = "Twice" } };
            await Post(client, "api/saveSalesArea", twice);
            var again = await client.PostAsync("api/saveSalesArea", new StringContent(JsonConvert.SerializeObject(twice), Encoding.UTF8, "application/json"));
            Assert.Equal(HttpStatusCode.BadRequest, again.StatusCode);
            // The duplicate SalesAreaCode gives 400 with a message containing "UNIQUE".
            Assert.Contains("UNIQUE", await again.Content.ReadAsStringAsync());

            // A profile without a company: the raw message, not JSON.
            var other = await SignInAs(user => user["userProfile"]["CompanyInfo"] = null);
            // With CompanyInfo null, the route answers 400 with the runtime's null-reference
            // message.
            var noCompany = await other.GetAsync("api/getSalesmanByCompanyId");
            Assert.Equal(HttpStatusCode.BadRequest, noCompany.StatusCode);
            Assert.Equal("Object reference not set to an instance of an object.", await noCompany.Content.ReadAsStringAsync());
        }
    }
}
