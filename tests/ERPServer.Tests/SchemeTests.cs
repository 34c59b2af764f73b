/*
 * Drives the scheme routes end to end: dated schemes and combo lists, scheme-setting groups and
 * the item trees used to pick discounts, the DMS scheme search that prices order lines, the scheme
 * view, and memberships with member schemes and point settings. Each test signs in through the
 * shared fixture and goes through small helpers that return only the parsed body. Where a refusal
 * must be checked by status, the test calls Send directly instead. Keys returned in "result2" by
 * the first saves are fed into the edits, reads and deletes that follow. The tests also depend on
 * seeded items, groups and DMS schemes.
 */
using System.Net;
using Newtonsoft.Json;
using Newtonsoft.Json.Linq;
using Xunit;

namespace ERPServer.Tests
{
    /// <summary>
    /// Schemes and combo lists, scheme settings and the item trees, the DMS scheme search and view,
    /// member schemes, memberships and point settings.
    /// </summary>
    [Collection("api")]
    public class SchemeTests
    {
        private readonly ApiFixture _api;

        public SchemeTests(ApiFixture api)
        {
            _api = api;
        }

        /// <summary>
        /// Returns only the body and drops the status. Checks on a refusal's status call
        /// ApiFixture.Send directly.
        /// </summary>
        private static async Task<JToken> Post(HttpClient client, string route, object body) => (await ApiFixture.Send(client, HttpMethod.Post, route, body)).body;

        private static async Task<JToken> Get(HttpClient client, string route) => (await ApiFixture.Send(client, HttpMethod.Get, route)).body;

        /// <summary>
        /// Builds page 1 of 10 with no sort and one equality filter. For example, Page("MCODE",
        /// "M2102") yields filters=[{"field":"MCODE","operator":"eq","value":"M2102"}], escaped for
        /// the query.
        /// </summary>
        private static string Page(string field, object value) =>
            $"?currentPage=1&maxResultCount=10&sort=&filters={Uri.EscapeDataString(JsonConvert.SerializeObject(new[] { new { field, @operator = "eq", value } }))}";

        [Fact]
        public async Task SchemesAndCombos()
        {
            var client = await _api.SignIn();
            // Dates are set relative to today, so one scheme is always running and the other has
            // always ended, whatever day the test runs.
            var today = DateTime.Today;
            // Runs from yesterday to 30 days ahead, so it is in force today. Its key is kept for
            // the edit.
            int live = (int)(await Post(client, "api/schemeSave", new { mode = "add", data = new { SchemeName = "S21 Tea Week", SchemeType = "ITEM", MCODE = "M2101", Discount = 5, DateStart = today.AddDays(-1), DateEnd = today.AddDays(30), STATUS = 1 } }))["result2"];
            // Started 60 days ago and ended 30 days ago, so it is out of force today. Its key is
            // kept for the delete.
            int old = (int)(await Post(client, "api/schemeSave", new { mode = "add", data = new { SchemeName = "S21 Old Offer", SchemeType = "ITEM", MCODE = "M2102", DateStart = today.AddDays(-60), DateEnd = today.AddDays(-30), STATUS = 1 } }))["result2"];

            // The master list includes schemes that have already ended.
            Assert.Contains("S21 Old Offer", (await Get(client, "api/getMasterSchemeList")).Select(s => (string)s["SchemeName"]));
            // GetAllScheme keeps only schemes in force today, so the live scheme appears and the
            // ended one does not.
            var inForce = (await Get(client, "api/GetAllScheme")).Select(s => (string)s["SchemeName"]).ToList();
            Assert.Contains("S21 Tea Week", inForce);
            Assert.DoesNotContain("S21 Old Offer", inForce);
            // The name "S21" would match both schemes. The MCODE M2101 leaves only Tea Week,
            // because the old offer is on M2102.
            Assert.Equal(new[] { "S21 Tea Week" }, (await Post(client, "api/GetAllSchemeList", new { data = new { SchemeName = "S21", MCODE = "M2101" } }))["result"].Select(s => (string)s["SchemeName"]));

            // The edit sends only the key and Discount. The read below shows that the discount
            // changed to 7 while the name was kept.
            await Post(client, "api/schemeSave", new { mode = "edit", data = new { SchemeID = live, Discount = 7 } });
            var read = await Post(client, "api/getSchemeByID", new { data = new { SchemeID = live } });
            Assert.Equal(7m, (decimal)read["result"]["Discount"]);
            Assert.Equal("S21 Tea Week", (string)read["result"]["SchemeName"]);
            Assert.Equal("Scheme deleted", (string)(await Post(client, "api/deleteScheme", new { data = new { SchemeID = old } }))["result"]);
            // Send is called directly because this check needs the 400 status, which the Post
            // helper would drop.
            var gone = await ApiFixture.Send(client, HttpMethod.Post, "api/getSchemeByID", new { data = new { SchemeID = old } });
            Assert.Equal((HttpStatusCode.BadRequest, "Scheme not found"), (gone.status, (string)gone.body));

            // The group MG2101 is part of the route, and the MCODE filter narrows the page to
            // exactly one item.
            var items = await Get(client, "api/getMenuitemPagedListForScheme/MG2101" + Page("MCODE", "M2102"));
            Assert.Equal("Mint Tea 100g", (string)items["items"].Single()["DESCA"]);

            // A combo is saved as an array of lines that share one ComboName. The new combo's key
            // comes back in "result2".
            int combo = (int)(await Post(client, "api/saveComboList", new[] { new { ComboName = "C21 Tea Pair", MCODE = "M2101", Quantity = 1, Rate = 90 }, new { ComboName = "C21 Tea Pair", MCODE = "M2102", Quantity = 1, Rate = 90 } }))["result2"];
            // Sending the lines again with the ComboId renames the combo and changes the quantity
            // of M2101 to 2.
            await Post(client, "api/saveComboList", new[] { new { ComboId = combo, ComboName = "C21 Tea Trio", MCODE = "M2101", Quantity = 2, Rate = 85 }, new { ComboId = combo, ComboName = "C21 Tea Trio", MCODE = "M2102", Quantity = 1, Rate = 85 } });
            var combos = await ApiFixture.Send(client, HttpMethod.Post, "api/GETcombolist");
            // ItemCount is 2, not 4, after the second save. This shows the resave replaced the
            // combo's lines instead of adding to them.
            Assert.Equal(2, (int)combos.body.Single(c => (int)c["ComboId"] == combo)["ItemCount"]);
            Assert.Equal("C21 Tea Trio", (string)combos.body.Single(c => (int)c["ComboId"] == combo)["ComboName"]);
            // The descriptions are sorted before comparing, so the order in which the server
            // returns the lines does not matter.
            Assert.Equal(new[] { "Jasmine Tea 100g", "Mint Tea 100g" }, (await Post(client, "api/getItemfromComboId", new { ComboId = combo })).Select(i => (string)i["DESCA"]).OrderBy(d => d));
            // The quantity 2 comes from the resave, which shows the line values were replaced as
            // well as the name.
            Assert.Equal(2m, (decimal)(await Post(client, "api/GETSelectedComboList", new { data = new { ComboId = combo } }))["result"].Single(l => (string)l["MCODE"] == "M2101")["Quantity"]);
        }

        [Fact]
        public async Task SchemeSettingsAndItemTrees()
        {
            var client = await _api.SignIn();
            // A scheme group is saved first. Its key becomes the setting's PARENT and the id in
            // the sub-scheme route.
            int group = (int)(await Post(client, "api/saveNewScheme", new { mode = "add", data = new { SchemeName = "SS21 Festive" } }))["result2"];
            // PARENT is sent as the group key's text.
            int setting = (int)(await Post(client, "api/saveSchemeSetting", new { mode = "add", data = new { SchemeName = "SS21 Festive Tea", PARENT = group.ToString(), DiscountRate = 5, MinQty = 10, STATUS = 1 } }))["result2"];

            Assert.Contains("SS21 Festive", (await Get(client, "api/getSchemeGroupList")).Select(s => (string)s["SchemeName"]));
            // The setting list holds settings but not groups, so the group's own name must be
            // missing from it.
            var settings = (await Get(client, "api/getSchemeList")).Select(s => (string)s["SchemeName"]).ToList();
            Assert.Contains("SS21 Festive Tea", settings);
            Assert.DoesNotContain("SS21 Festive", settings);
            Assert.Equal(new[] { "SS21 Festive Tea" }, (await Get(client, $"api/getSubSchemeList/{group}")).Select(s => (string)s["SchemeName"]));
            // Only DiscountRate is sent on edit. The read below expects 8 and a TYPE of "A", even
            // though no save in this test sent a TYPE.
            await Post(client, "api/saveSchemeSetting", new { mode = "edit", data = new { SchemeSettingID = setting, DiscountRate = 8 } });
            var read = await Post(client, "api/getScheme", new { data = new { SchemeSettingID = setting } });
            Assert.Equal(8m, (decimal)read["result"]["DiscountRate"]);
            Assert.Equal("A", (string)read["result"]["TYPE"]);

            Assert.Contains("MG2101", (await Get(client, "api/getTreeForSchemeDiscount_MGroup")).Select(g => (string)g["MCODE"]));
            // The parent tree is nested: node MG2101 lists its items under "children", and those
            // include the seeded item M001.
            var root = (await Get(client, "api/getTreeForSchemeDiscount_Parent")).Single(g => (string)g["MCODE"] == "MG2101");
            Assert.Contains("M001", root["children"].Select(c => (string)c["MCODE"]));
        }

        [Fact]
        public async Task DmsSchemeSearchAndView()
        {
            var client = await _api.SignIn();
            // One line of 5 at rate 100 is worth 500, and it matches scheme SCH2101 with a
            // discount of 50. The batch sent on the line comes back unchanged.
            var single = await Post(client, "api/dmsScheme/searchscheme", new { data = new[] { new { mcode = "M001", qty = 5, rate = 100, batch = "B21" } } });
            Assert.Equal("ok", (string)single["status"]);
            var line = single["result"].Single();
            Assert.Equal(("SCH2101", 50.0, "B21"), ((string)line["SCHEMENO"], (double)line["DISCOUNTAMOUNT"], (string)line["BATCH"]));

            var combi = await Post(client, "api/dmsScheme/searchscheme", new { data = new[] { new { mcode = "M2101", qty = 3, rate = 10 }, new { mcode = "M2102", qty = 4, rate = 10 } } });
            // SCH2102 combines M2101 and M2102. Lines of 3 and 4 at rate 10 give TotalQty 7 and
            // TotalAmt 70, and every line shows the same discount of 20.
            Assert.All(combi["result"], l => Assert.Equal(("SCH2102", 7.0, 70.0, 20.0), ((string)l["SCHEMENO"], (double)l["TotalQty"], (double)l["TotalAmt"], (double)l["DISCOUNTAMOUNT"])));
            // ActualQty keeps each line's own quantity, 3 and 4, alongside the shared totals.
            Assert.Equal(new[] { 3.0, 4.0 }, combi["result"].Select(l => (double)l["ActualQty"]));
            // A product outside the combination keeps its own quantity and amount for its scheme.
            var mixed = await Post(client, "api/dmsScheme/searchscheme", new { data = new[] { new { mcode = "M2101", qty = 3, rate = 10 }, new { mcode = "M001", qty = 5, rate = 100 } } });
            Assert.Equal(50.0, (double)mixed["result"].Single(l => (string)l["SCHEMENO"] == "SCH2101")["DISCOUNTAMOUNT"]);
            // At a quantity of 500, no scheme is returned for M001, and the result is empty.
            Assert.Empty((await Post(client, "api/dmsScheme/searchscheme", new { data = new[] { new { mcode = "M001", qty = 500, rate = 100 } } }))["result"]);

            // The view returns the scheme's master row with its COMBI flag and the brand-detail
            // lines. Their codes are sorted before comparing.
            var view = await Post(client, "api/dmsScheme/schemeView", new { schemeNo = "SCH2102" });
            Assert.Equal("ok", (string)view["status"]);
            Assert.True((bool)view["result"]["SCHEME_MASTER"]["COMBI"]);
            Assert.Equal(new[] { "M2101", "M2102" }, view["result"]["SCHEME_BRAND_DETAIL"].Select(b => (string)b["MCODE"]).OrderBy(m => m));
            // An unknown scheme number still answers, but with status "error".
            Assert.Equal("error", (string)(await Post(client, "api/dmsScheme/schemeView", new { schemeNo = "SCH2199" }))["status"]);
            // A schemeNo sent as an object still gets 200. The failure is reported in the body
            // with status "error", and the message equals Ex.Message.
            var failed = await ApiFixture.Send(client, HttpMethod.Post, "api/dmsScheme/schemeView", new { schemeNo = new { no = 1 } });
            Assert.Equal(HttpStatusCode.OK, failed.status);
            Assert.Equal("error", (string)failed.body["status"]);
            Assert.False(string.IsNullOrEmpty((string)failed.body["message"]));
            Assert.Equal((string)failed.body["message"], (string)failed.body["Ex"]["Message"]);

            // This route answers plain text, not JSON, so the raw content is read.
            var test = await client.GetAsync("api/TestScheme");
            Assert.Equal("Test Only", await test.Content.ReadAsStringAsync());
        }

        [Fact]
        public async Task MembershipsMemberSchemesAndPoints()
        {
            var client = await _api.SignIn();
            // Both memberships are saved first. Their keys drive the edit, the point settings and
            // the delete further down.
            int gold = (int)(await Post(client, "api/saveMembership", new { mode = "add", data = new { MembershipName = "M21 Gold", Discount = 5, STATUS = 1 } }))["result2"];
            int silver = (int)(await Post(client, "api/saveMembership", new { mode = "add", data = new { MembershipName = "M21 Silver", Discount = 2, STATUS = 1 } }))["result2"];
            Assert.Contains("M21 Silver", (await Get(client, "api/getMembershipList")).Select(m => (string)m["MembershipName"]));
            Assert.Contains("M21 Gold", (await Get(client, "api/getMembershipCategoryList")).Select(m => (string)m["MembershipName"]));
            // The edit sends only MinimumPoints. Reading by key afterwards shows 100.
            await Post(client, "api/saveMembership", new { mode = "edit", data = new { MembershipID = gold, MinimumPoints = 100 } });
            // getMembership finds the row by MembershipName and must return the key that the save
            // gave.
            Assert.Equal(gold, (int)(await Post(client, "api/getMembership", new { data = new { MembershipName = "M21 Gold" } }))["result"]["MembershipID"]);
            Assert.Equal(100m, (decimal)(await Post(client, "api/getMembershipMaster", new { data = new { MembershipID = gold } }))["result"]["MinimumPoints"]);

            // Member schemes are keyed by the SCHEMEID text sent by the caller. The edit that
            // follows uses that same text to change only VALIDITY.
            await Post(client, "api/saveMemberScheme", new { mode = "add", data = new { SCHEMEID = "MS21", SCHEMENAME = "MS21 Loyal", DISCOUNT = 3, VALIDITY = 12, STATUS = 1 } });
            await Post(client, "api/saveMemberScheme", new { mode = "edit", data = new { SCHEMEID = "MS21", VALIDITY = 24 } });
            // A client that has not signed in is refused with 401 before the body, here "{}",
            // matters.
            Assert.Equal(HttpStatusCode.Unauthorized, (await _api.Anonymous().PostAsync("api/saveMemberScheme", new StringContent("{}", System.Text.Encoding.UTF8, "application/json"))).StatusCode);
            Assert.Contains("MS21 Loyal", (await Get(client, "api/getMemberSchemeList")).Select(s => (string)s["SCHEMENAME"]));
            Assert.Equal(24, (int)(await Post(client, "api/getMemberScheme", new { data = new { SCHEMEID = "MS21" } }))["result"]["VALIDITY"]);

            // Several point settings are saved in one call. "result2" comes back as an array of
            // keys, and the test treats keys[0] as the gold row and keys[1] as the silver row.
            var keys = (await Post(client, "api/savePointSetting", new { mode = "add", data = new[] { new { MembershipID = gold, Amount = 100, Points = 2 }, new { MembershipID = silver, Amount = 100, Points = 1 } } }))["result2"].Select(k => (int)k).ToArray();
            Assert.Contains(keys[1], (await Get(client, "api/getPointList")).Select(p => (int)p["PointSettingID"]));
            // The page is filtered by the silver membership's key, and its one row carries the
            // membership's name together with its Points of 1.
            var page = await Get(client, "api/getPointSettingPagedList" + Page("MembershipID", silver));
            Assert.Equal(("M21 Silver", 1m), ((string)page["items"].Single()["MembershipName"], (decimal)page["items"].Single()["Points"]));
            await Post(client, "api/savePointSetting", new { mode = "edit", data = new[] { new { PointSettingID = keys[0], Points = 3 } } });
            Assert.Equal(3m, (decimal)(await Post(client, "api/getPointMaster", new { data = new { PointSettingID = keys[0] } }))["result"]["Points"]);
            Assert.Equal("Point setting deleted", (string)(await Post(client, "api/deletePointMaster", new { data = new { PointSettingID = keys[0] } }))["result"]);
            // After the delete, the read's body is a bare string, so the whole body is cast
            // instead of reading "result".
            Assert.Equal("Point setting not found", (string)(await Post(client, "api/getPointMaster", new { data = new { PointSettingID = keys[0] } })));

            Assert.Equal("Membership deleted", (string)(await Post(client, "api/deleteMembershipMaster", new { data = new { MembershipID = silver } }))["result"]);
            // Send is called directly so that both the 400 status and the bare message can be
            // compared as one tuple.
            var gone = await ApiFixture.Send(client, HttpMethod.Post, "api/getMembershipMaster", new { data = new { MembershipID = silver } });
            Assert.Equal((HttpStatusCode.BadRequest, "Membership not found"), (gone.status, (string)gone.body));
        }
    }
}
