/*
 * Exercises the pricing, tax, place and log routes through a signed-in client. Rows are saved with
 * mode add or edit, read back by key, list or paged filter, and deleted. Answers come back as a
 * status plus a parsed JSON body. Look-ups on missing rows are expected to answer 400 with a
 * message, and save routes return a new row's ID under result2.
 */
using System.Net;
using System.Text;
using Newtonsoft.Json;
using Newtonsoft.Json.Linq;
using Xunit;

namespace ERPServer.Tests
{
    /// <summary>
    /// Prices and taxes: rate groups, brand pricing, company selling rates and their import,
    /// customer contracts, bulk price change, item taxes, the place look-ups and the log filters.
    /// </summary>
    [Collection("api")]
    public class PricingTests
    {
        /// <summary>
        /// Fixture shared by the api collection.
        /// </summary>
        private readonly ApiFixture _api;

        public PricingTests(ApiFixture api)
        {
            _api = api;
        }

        /// <summary>
        /// Sends the body as JSON through the fixture's Send and returns the status with the parsed
        /// body.
        /// </summary>
        private static Task<(HttpStatusCode status, JToken body)> Post(HttpClient client, string route, object body) => ApiFixture.Send(client, HttpMethod.Post, route, JsonConvert.SerializeObject(body));

        /// <summary>
        /// With filters, the route gets page 1 of up to 10 rows plus the filter list as escaped
        /// JSON. These are joined with &amp; when the route already carries a query, as getDistrict
        /// does. Without filters the route is sent as given.
        /// </summary>
        private static async Task<(HttpStatusCode status, JToken body)> Get(HttpClient client, string route, object filters = null)
        {
            string query = filters == null ? "" : (route.Contains('?') ? "&" : "?") + "currentPage=1&maxResultCount=10&filters=" + Uri.EscapeDataString(JsonConvert.SerializeObject(filters));
            var response = await client.GetAsync(route + query);
            return (response.StatusCode, await ApiFixture.Read(response));
        }

        private static object Eq(string field, string value) => new[] { new { field, @operator = "eq", value } };

        [Fact]
        public async Task RateGroups()
        {
            var client = await _api.SignIn();
            // result2 holds the ID of the new group.
            int retail = (int)(await Post(client, "api/saveRateGroup", new { mode = "add", data = new { RateGroupName = "RG2001 Retail", DIVISION = "D2001" } })).body["result2"];
            int wholesale = (int)(await Post(client, "api/saveRateGroup", new { mode = "add", data = new { RateGroupName = "RG2001 Wholesale", DIVISION = "MMX" } })).body["result2"];

            Assert.Contains("RG2001 Retail", (await Get(client, "api/getRateGroupList")).body.Select(g => (string)g["RateGroupName"]));
            Assert.Contains("RG2001 Wholesale", (await Get(client, "api/getAllRateGroupList")).body.Select(g => (string)g["RateGroupName"]));
            // Editing by ID renames the group.
            await Post(client, "api/saveRateGroup", new { mode = "edit", data = new { RateGroupID = retail, RateGroupName = "RG2001 Shop", DIVISION = "D2001" } });
            Assert.Equal("RG2001 Shop", (string)(await Post(client, "api/getRateGroupByID", new { data = new { RateGroupID = retail } })).body["result"]["RateGroupName"]);
            Assert.Equal(wholesale, (int)(await Post(client, "api/getRateGroup", new { data = new { RateGroupName = "RG2001 Wholesale" } })).body["result"]["RateGroupID"]);
            // Only the renamed group belongs to division D2001; the wholesale one is under MMX, so
            // the report holds a single name.
            Assert.Equal(new[] { "RG2001 Shop" }, (await Get(client, "api/getRateGroupReportList/any/D2001")).body["result"].Select(g => (string)g["RateGroupName"]));

            Assert.Equal("Rate group deleted", (string)(await Post(client, "api/deleteRateGroup", new { data = new { RateGroupID = retail } })).body["result"]);
            await Post(client, "api/deleteRateGroup", new { data = new { RateGroupID = wholesale } });
            // After deletion the look-up answers 400 with a JSON string message.
            var gone = await Post(client, "api/getRateGroupByID", new { data = new { RateGroupID = retail } });
            Assert.Equal((HttpStatusCode.BadRequest, "Rate group not found"), (gone.status, (string)gone.body));
        }

        [Fact]
        public async Task BrandPricing()
        {
            var client = await _api.SignIn();
            // Two rows share a brand and differ by SIZE; brand and size together address each
            // price.
            await Post(client, "api/saveBrandPricing", new { mode = "add", data = new { BRANDNAME = "Brand2001", SIZE = 750, ND = 900, RETAIL = 1000, CONSUMER = 1100 } });
            await Post(client, "api/saveBrandPricing", new { mode = "add", data = new { BRANDNAME = "Brand2001", SIZE = 375, ND = 450, RETAIL = 500, CONSUMER = 550 } });
            var list = (await Get(client, "api/getAllPricingList")).body["result"].Where(p => (string)p["BRANDNAME"] == "Brand2001");
            // The list is expected in ascending size, 375 before 750.
            Assert.Equal(new[] { 375m, 750m }, list.Select(p => (decimal)p["SIZE"]));

            // The edit is addressed by brand and size, not by an ID.
            await Post(client, "api/saveBrandPricing", new { mode = "edit", data = new { BRANDNAME = "Brand2001", SIZE = 750, ND = 910, RETAIL = 1010, CONSUMER = 1150 } });
            var read = await Post(client, "api/getBrandPricing", new { data = new { BRANDNAME = "Brand2001", SIZE = 750 } });
            Assert.Equal(1150m, (decimal)read.body["result"]["CONSUMER"]);
            Assert.Equal("Brand pricing deleted", (string)(await Post(client, "api/deleteBrandPricing", new { data = new { BRANDNAME = "Brand2001", SIZE = 750 } })).body["result"]);
            await Post(client, "api/deleteBrandPricing", new { data = new { BRANDNAME = "Brand2001", SIZE = 375 } });
            // With both sizes deleted, the look-up answers 400.
            Assert.Equal(HttpStatusCode.BadRequest, (await Post(client, "api/getBrandPricing", new { data = new { BRANDNAME = "Brand2001", SIZE = 750 } })).status);

            // The paged item list filtered by one MCODE returns a single item.
            var items = (await Get(client, "api/getAllItemPagedList", Eq("MCODE", "M2001"))).body;
            Assert.Equal("Tulsi Tea 100g", (string)items["items"].Single()["DESCA"]);
        }

        [Fact]
        public async Task CompanySellingRates()
        {
            var client = await _api.SignIn();
            // Two rates for one company are added in one call as an array.
            await Post(client, "api/saveCompanySellingRate", new { mode = "add", data = new[] {
                new { COMPANYID = "C2001", COMPANYRATE_NAME = "Dealer", MCODE = "M2001", RATE_A = 280, RATE_B = 270 },
                new { COMPANYID = "C2001", COMPANYRATE_NAME = "Dealer", MCODE = "M2002", RATE_A = 180, RATE_B = 170 } } });
            await Post(client, "api/saveCompanySellingRate", new { mode = "edit", data = new[] { new { COMPANYID = "C2001", COMPANYRATE_NAME = "Dealer", MCODE = "M2001", RATE_A = 285, RATE_B = 275 } } });
            // Still two rows after the edit, so the edit changed M2001 in place.
            Assert.Equal(2, (await Get(client, "api/getCompanySellingRateList")).body.Count(r => (string)r["COMPANYID"] == "C2001"));
            var one = (await Post(client, "api/getCompanyRateByID", new { data = new { COMPANYID = "C2001", MCODE = "M2001" } })).body["result"].Single();
            Assert.Equal(285m, (decimal)one["RATE_A"]);
            Assert.Equal("Company rate deleted", (string)(await Post(client, "api/deleteCompanyRate", new { data = new { COMPANYID = "C2001", MCODE = "M2001" } })).body["result"]);
            await Post(client, "api/deleteCompanyRate", new { data = new { COMPANYID = "C2001", MCODE = "M2002" } });
            // Without MCODE the look-up returns all of the company's rates; none are left, so it
            // answers 400.
            Assert.Equal(HttpStatusCode.BadRequest, (await Post(client, "api/getCompanyRateByID", new { data = new { COMPANYID = "C2001" } })).status);

            // The quoted rate name contains a comma, which must survive parsing as one field.
            var csv = "COMPANYID,COMPANYRATE_NAME,MCODE,RATE_A,RATE_B\nC2002,\"Retail, north\",M2001,290,280\nC2002,\"Retail, north\",M2002,190,185\n";
            var imported = await Import(client, "rates.csv", csv);
            Assert.Equal(HttpStatusCode.OK, imported.status);
            var rates = (await Get(client, "api/getCompanySellingRateList")).body.Where(r => (string)r["COMPANYID"] == "C2002").ToList();
            // Rates come back in file order, 290 then 190.
            Assert.Equal(new[] { 290m, 190m }, rates.Select(r => (decimal)r["RATE_A"]));
            Assert.Equal("Retail, north", (string)rates[0]["COMPANYRATE_NAME"]);

            // A workbook with only three columns, the rate stored as a number, goes through the
            // same import route.
            using (var book = new ClosedXML.Excel.XLWorkbook())
            using (var file = new MemoryStream())
            {
                var sheet = book.AddWorksheet("Rates");
                sheet.Cell(1, 1).Value = "COMPANYID"; sheet.Cell(1, 2).Value = "MCODE"; sheet.Cell(1, 3).Value = "RATE_A";
                sheet.Cell(2, 1).Value = "C2003"; sheet.Cell(2, 2).Value = "M2001"; sheet.Cell(2, 3).Value = 295;
                book.SaveAs(file);
                var form = new MultipartFormDataContent { { new ByteArrayContent(file.ToArray()), "file", "rates.xlsx" } };
                Assert.Equal(HttpStatusCode.OK, (await client.PostAsync("api/importCompanyWiseSellingRate", form)).StatusCode);
            }
            Assert.Equal(295m, (decimal)(await Post(client, "api/getCompanyRateByID", new { data = new { COMPANYID = "C2003" } })).body["result"].Single()["RATE_A"]);

            // The .txt extension is refused with the same csv message the master imports use.
            Assert.Equal((HttpStatusCode.BadRequest, "Invalid File. File should be in csv format"), await Import(client, "rates.txt", csv));
            // A body with no file part gives "Please select file".
            var empty = await client.PostAsync("api/importCompanyWiseSellingRate", new MultipartFormDataContent { { new StringContent("x"), "note" } });
            Assert.Equal("Please select file", (string)await ApiFixture.Read(empty));
        }

        /// <summary>
        /// Posts the text as a file with the given name and returns the status with the body as
        /// text. A JSON string is unwrapped; anything else is kept as JSON text.
        /// </summary>
        private static async Task<(HttpStatusCode status, string body)> Import(HttpClient client, string name, string text)
        {
            var form = new MultipartFormDataContent { { new ByteArrayContent(Encoding.UTF8.GetBytes(text)), "file", name } };
            var response = await client.PostAsync("api/importCompanyWiseSellingRate", form);
            var body = await ApiFixture.Read(response);
            return (response.StatusCode, body.Type == JTokenType.String ? (string)body : body.ToString());
        }

        [Fact]
        public async Task Contracts()
        {
            var client = await _api.SignIn();
            // A contract for one customer with two item lines; result2 carries its CMID.
            var saved = await Post(client, "api/saveContractPricing", new { mode = "add", data = new { CUSTID = "PA2001", ITEMWISECONTRACTS = new[] {
                new { MCODE = "M2001", CONTRACTTYPE = "FLAT", RATE = 260 }, new { MCODE = "M2002", CONTRACTTYPE = "FLAT", RATE = 160 } } } });
            int cmid = (int)saved.body["result2"];

            var page = (await Get(client, "api/getContractPricePagedList", Eq("CUSTID", "PA2001"))).body;
            // The paged list shows one contract for the customer, counting its two lines.
            Assert.Equal(2, (int)page["items"].Single()["ITEMCOUNT"]);
            var loaded = (await Get(client, $"api/loadContractPriceDetails/{cmid}/PA2001")).body["result"];
            Assert.Equal(new[] { "M2001", "M2002" }, loaded["ITEMWISECONTRACTS"].Select(l => (string)l["MCODE"]));
            // The duplicate check is true for a customer that has a contract and false for one
            // that doesn't.
            Assert.True((bool)(await Get(client, "api/getDuplicateCustomer/PA2001")).body["result"]);
            Assert.False((bool)(await Get(client, "api/getDuplicateCustomer/PA2099")).body["result"]);

            // One line is edited by CMID and MCODE; the item-and-type look-up is then narrowed to
            // this contract.
            await Post(client, "api/updateItemWiseContract", new { mode = "edit", data = new { CMID = cmid, CUSTID = "PA2001", MCODE = "M2001", CONTRACTTYPE = "FLAT", RATE = 255 } });
            var lines = (await Get(client, "api/getItemWiseContract/M2001/FLAT")).body["result"].Where(l => (int)l["CMID"] == cmid);
            Assert.Equal(255m, (decimal)lines.Single()["RATE"]);
            // An item that isn't in the contract is refused with 400.
            Assert.Equal(HttpStatusCode.BadRequest, (await Post(client, "api/updateItemWiseContract", new { mode = "edit", data = new { CMID = cmid, MCODE = "M2099", CONTRACTTYPE = "FLAT", RATE = 1 } })).status);

            // Deletion is a GET with the CMID and customer in the path. Afterwards the contract no
            // longer loads and its lines are gone from the item look-up.
            Assert.Equal("Contract deleted", (string)(await Get(client, $"api/deleteContractPricing/{cmid}/PA2001")).body["result"]);
            Assert.Equal(HttpStatusCode.BadRequest, (await Get(client, $"api/loadContractPriceDetails/{cmid}/PA2001")).status);
            Assert.DoesNotContain((await Get(client, "api/getItemWiseContract/M2001/FLAT")).body["result"], l => (int)l["CMID"] == cmid);
        }

        [Fact]
        public async Task BulkPriceChange()
        {
            var client = await _api.SignIn();
            // The bulk save takes new selling rates keyed by MCODE.
            var saved = await Post(client, "api/bulkPriceChangeSave", new { data = new { items = new[] { new { MCODE = "M2001", RATE_A = 310 } } } });
            Assert.Equal("ok", (string)saved.body["status"]);
            var item = (await Get(client, "api/getItemPagedListForPriceChange", Eq("MCODE", "M2001"))).body["items"].Single();
            // RATE_A becomes 310 while MRP stays at 320.
            Assert.Equal((310m, 320m), ((decimal)item["RATE_A"], (decimal)item["MRP"]));
            // The category, group and batch look-ups show the same item; the stock of 12 in Main
            // Store comes from seeded data.
            Assert.Equal(310m, (decimal)(await Get(client, "api/getCategoryWiseItemList/Tea2001")).body["result"].Single()["RATE_A"]);
            Assert.Equal("M2001", (string)(await Get(client, "api/getGroupWiseItemList/MG2001/Herbal Teas")).body["result"].Single()["MCODE"]);
            Assert.Equal(12m, (decimal)(await Get(client, "api/getItemWiseBatch/M2001/Main Store")).body["result"].Single()["STOCK"]);
            // An unknown MCODE rejects the whole save with 400.
            Assert.Equal(HttpStatusCode.BadRequest, (await Post(client, "api/bulkPriceChangeSave", new { data = new { items = new[] { new { MCODE = "M2099", RATE_A = 1 } } } })).status);

            // A signed-out session makes the look-ups throw: they answer 200 with status "error".
            await client.GetAsync("api/logout");
            // The group route gets x as its group name, and it is expected to answer with an error
            // status too.
            foreach (var route in new[] { "api/getItemWiseBatch/M2001/Main Store", "api/getCategoryWiseItemList/Tea2001", "api/getGroupWiseItemList/MG2001/x" })
            {
                var answer = await Get(client, route);
                Assert.Equal((HttpStatusCode.OK, "error"), (answer.status, (string)answer.body["status"]));
            }
        }

        [Fact]
        public async Task Taxes()
        {
            var client = await _api.SignIn();
            // Taxes are kept per item and state. The second save returns its row ID in result2,
            // which the edit uses to change 5 to 7.
            await Post(client, "api/saveTax", new { mode = "add", data = new { MCODE = "M2001", STATE = "P2001", TAX = 13, HSNCODE = "0902", STATUS = 1 } });
            int id = (int)(await Post(client, "api/saveTax", new { mode = "add", data = new { MCODE = "M2001", STATE = "P2002", TAX = 5, STATUS = 1 } })).body["result2"];
            await Post(client, "api/saveTax", new { mode = "edit", data = new { ID = id, MCODE = "M2001", STATE = "P2002", TAX = 7, STATUS = 1 } });

            var taxes = (await Post(client, "api/getTaxfromMCODE", new { data = new { MCODE = "M2001" } })).body["result"];
            // Without STATE both rows come back, 13 then 7; with STATE only the edited row comes
            // back.
            Assert.Equal(new[] { 13m, 7m }, taxes.Select(t => (decimal)t["TAX"]));
            Assert.Equal(7m, (decimal)(await Post(client, "api/getTaxfromMCODE", new { data = new { MCODE = "M2001", STATE = "P2002" } })).body["result"].Single()["TAX"]);
            // A paged total of 2 shows the edit didn't add a row.
            Assert.Equal(2, (int)(await Get(client, "api/getAllTAXPagedList", Eq("MCODE", "M2001"))).body["totalCount"]);
        }

        [Fact]
        public async Task PlacesAndLogFilters()
        {
            var client = await _api.SignIn();
            // The state, district and municipality look-ups chain together: the district's ID from
            // the first read selects municipalities, by path and by query string alike.
            Assert.Contains("P2001", (await Get(client, "api/getStates")).body["result"].Select(s => (string)s["StateCode"]));
            Assert.Equal("Bagmati Province", (string)(await Get(client, "api/getStatesPagedList", Eq("StateCode", "P2001"))).body["items"].Single()["StateName"]);
            var district = (await Get(client, "api/getDistrict?statecode=P2001")).body["result"].Single();
            Assert.Equal("Lalitpur", (string)district["DistrictName"]);
            int districtId = (int)district["DistrictId"];
            Assert.Equal("Godawari", (string)(await Get(client, $"api/getMunicipality/{districtId}")).body["result"].Single()["MunicipalityName"]);
            Assert.Equal("Godawari", (string)(await Get(client, $"api/getMunicipality?district_id={districtId}")).body["result"].Single()["MunicipalityName"]);
            Assert.Contains("PCL1", (await Get(client, "api/getPCL")).body["result"].Select(p => (string)p["PCL"]));
            // SAP records are filtered by category.
            Assert.Contains("SAP1001", (await Get(client, "api/getSapPagedList", Eq("CATEGORY", "DISTRIBUTOR"))).body["items"].Select(s => (string)s["SAPID"]));

            // A second session makes a request and logs out, so the log holds a log-out entry for
            // the filters to find.
            var other = await _api.SignIn();
            await other.GetAsync("api/getPCL");
            await other.GetAsync("api/logout");
            Assert.Contains("admin", (await Get(client, "api/getUsersFromLog")).body["result"].Select(u => (string)u["USERNAME"]));
            Assert.Contains("LogOut Form", (await Get(client, "api/getFormNameFromLog?userID=admin")).body["result"].Select(u => (string)u["FORMNAME"]));
            Assert.Contains("Log Out", (await Get(client, "api/getActionFromLog?userID=admin")).body["result"].Select(u => (string)u["ACTIVITY"]));
            // The logged host name is expected to match this machine's name.
            Assert.Contains(Environment.MachineName, (await Get(client, "api/getHostNameFromLog?userID=admin")).body["result"].Select(h => (string)h["HOSTNAME"]));
        }
    }
}
