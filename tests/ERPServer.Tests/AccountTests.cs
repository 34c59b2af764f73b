/*
 * Drives the account routes over HTTP against the hosted program and checks their answers, with
 * each test signing in for its own client. The local Post and Get helpers hand off to
 * ApiFixture.Send and return the status together with the parsed answer, so tests can check
 * refusals as well as results. SaveAndWalkTheAccountTree relies on the order of its own steps: the
 * group AT912 must be saved before its two ledgers, and the later tree, page, parent and GST
 * look-ups read those rows. All tests share one fixture through the "api" collection, so rows
 * saved here stay visible to later tests in the run.
 */
using System.Net;
using Newtonsoft.Json;
using Newtonsoft.Json.Linq;
using Xunit;

namespace ERPServer.Tests
{
    /// <summary>
    /// Accounts: the account tree saved and walked, the lists and pages, the party groups,
    /// customer profiles, banks, late posting and the voucher look-ups.
    /// </summary>
    [Collection("api")]
    public class AccountTests
    {
        /// <summary>
        /// The collection-wide fixture that xUnit injects; every test in the "api" collection gets
        /// this same instance and the same database.
        /// </summary>
        private readonly ApiFixture _api;

        public AccountTests(ApiFixture api)
        {
            _api = api;
        }

        /// <summary>
        /// The body is serialized here, so Send receives a string and posts it as JSON text without
        /// serializing it again.
        /// </summary>
        private static Task<(HttpStatusCode status, JToken body)> Post(HttpClient client, string route, object body) => ApiFixture.Send(client, HttpMethod.Post, route, JsonConvert.SerializeObject(body));

        /// <summary>
        /// Sends no body, so no content is attached; the status is kept so that refusal tests can
        /// assert on it.
        /// </summary>
        private static Task<(HttpStatusCode status, JToken body)> Get(HttpClient client, string route) => ApiFixture.Send(client, HttpMethod.Get, route);

        /// <summary>
        /// Builds the filters query value as a one-element JSON array escaped for the URL. For
        /// example, Filter("ACNAME", "furniture 12", "contains") gives
        /// [{"field":"ACNAME","operator":"contains","value":"furniture 12"}] before escaping; the @
        /// lets the member be named operator.
        /// </summary>
        private static string Filter(string field, string value, string op = "eq") =>
            Uri.EscapeDataString(JsonConvert.SerializeObject(new[] { new { field, @operator = op, value } }));

        [Fact]
        public async Task SaveAndWalkTheAccountTree()
        {
            var client = await _api.SignIn();
            // Asks for the next child of the top group AT; only the AT prefix and level 2 are
            // fixed, since the number depends on which accounts already exist.
            var fresh = (await Get(client, "api/getNewValues/AT")).body["result"];
            Assert.StartsWith("AT", (string)fresh["ACID"]);
            Assert.Equal(2, (int)fresh["LEVELS"]);

            // The group has to exist before the ledgers that name it as PARENT; its GSTRATE of 13
            // is the rate that the last assertion expects a child without its own rate to inherit.
            await Post(client, "api/saveAccount", new { mode = "add", data = new { ACID = "AT912", ACNAME = "Fixed Assets 12", PARENT = "AT", TYPE = "G", LEVELS = 2, GSTRATE = 13 } });
            // Furniture 12 has no GSTRATE, while Vehicles 12 below has 5, so the GST look-ups at
            // the end can check both an own rate and an inherited one.
            var saved = await Post(client, "api/saveAccount", new { mode = "add", data = new { ACID = "AT912001", ACNAME = "Furniture 12", PARENT = "AT912", TYPE = "A", LEVELS = 3 } });
            Assert.Equal("Account saved", (string)saved.body["result"]);
            await Post(client, "api/saveAccount", new { mode = "add", data = new { ACID = "AT912002", ACNAME = "Vehicles 12", PARENT = "AT912", TYPE = "A", LEVELS = 3, GSTRATE = 5 } });
            Assert.Equal("Furniture 12", (string)(await Post(client, "api/getAccount", new { ACID = "AT912001" })).body["result"]["ACNAME"]);
            // An edit sends only ACID and the changed field; the tree check below expects the new
            // name, which confirms that the edit was stored.
            Assert.Equal("Account updated", (string)(await Post(client, "api/saveAccount", new { mode = "edit", data = new { ACID = "AT912001", ACNAME = "Office Furniture 12" } })).body["result"]);

            var tree = (await Get(client, "api/getAccountTree")).body;
            // The roots must carry exactly the parent ids BS, PL and TD, in that order of first
            // appearance, because Assert.Equal compares the sequences item by item.
            Assert.Equal(new[] { "BS", "PL", "TD" }, tree.Select(t => (string)t["PARENTID"]).Distinct());
            // Walks from root AT down to its child AT912; First throws when either node is
            // missing, which fails the test.
            var group = tree.First(t => (string)t["ACID"] == "AT")["children"].First(t => (string)t["ACID"] == "AT912");
            // The names are sorted before the comparison, so the order in which the server lists
            // the children does not matter.
            Assert.Equal(new[] { "Office Furniture 12", "Vehicles 12" }, group["children"].Select(t => (string)t["ACNAME"]).OrderBy(n => n));

            Assert.Equal(2, (await Get(client, "api/getChildren?acid=AT912")).body["result"].Count());
            // The lower-case "furniture 12" has to match "Office Furniture 12", so the contains
            // filter is expected to ignore case; a total of 1 also requires that no other account
            // name contains that text.
            var page = (await Get(client, "api/getAccountPagedList?currentPage=1&maxResultCount=10&filters=" + Filter("ACNAME", "furniture 12", "contains"))).body;
            Assert.Equal(1, (int)page["totalCount"]);
            Assert.Equal("AT912001", (string)page["items"][0]["ACID"]);
            // Ancestors are expected nearest first: AT912 comes before AT.
            Assert.Equal(new[] { "AT912", "AT" }, (await Get(client, "api/getParents?acid=AT912001")).body["result"].Select(a => (string)a["ACID"]));
            Assert.Contains("AT912002", (await Get(client, "api/getParentWiseAccount/AT")).body.Select(a => (string)a["ACID"]));
            // AT912001 and AT912002 are already taken, so the proposed next id under AT912 is
            // AT912003.
            Assert.Equal("AT912003", (string)(await Get(client, "api/getNewValues/AT912")).body["result"]["ACID"]);
            Assert.Contains("AT912", (await Get(client, "api/getAccountGroup")).body["result"].Select(a => (string)a["ACID"]));
            Assert.Contains("AT912002", (await Get(client, "api/getAccountItem/AT912")).body["result"].Select(a => (string)a["ACID"]));
            Assert.Contains("Vehicles 12", (await Get(client, "api/getAccountList")).body.Select(a => (string)a["ACNAME"]));

            // The GST rate is the account's own, else its parent's.
            Assert.Equal(5m, (decimal)(await Get(client, "api/getAccountAutomationGSTRate?ACID=AT912002&PARENT=AT912")).body);
            // AT912009 is never saved, so it has no rate of its own and gets 13 from AT912.
            Assert.Equal(13m, (decimal)(await Get(client, "api/getAccountAutomationGSTRate?ACID=AT912009&PARENT=AT912")).body);
        }

        [Fact]
        public async Task RefusedAccountRequests()
        {
            var client = await _api.SignIn();
            // Each of these routes is called without any query string, and each must answer 400
            // with the text "empty parameter".
            foreach (var route in new[] { "api/getParents", "api/getChildren", "api/getPartyLedger" })
            {
                var answer = await Get(client, route);
                Assert.Equal(HttpStatusCode.BadRequest, answer.status);
                Assert.Equal("empty parameter", (string)answer.body);
            }
            // An id that does not exist is refused with 400 rather than answered with an empty
            // result.
            var unknown = await Post(client, "api/getAccount", new { ACID = "NO-SUCH-AC" });
            Assert.Equal(HttpStatusCode.BadRequest, unknown.status);
            Assert.Equal("Account not found", (string)unknown.body);
            // Adding the seeded id AT a second time is refused with 400.
            Assert.Equal(HttpStatusCode.BadRequest, (await Post(client, "api/saveAccount", new { mode = "add", data = new { ACID = "AT", ACNAME = "Twice" } })).status);
        }

        [Fact]
        public async Task PartiesAndPagedLists()
        {
            var client = await _api.SignIn();
            // This route returns the tree as the whole answer body, not inside a result field.
            var party = (await Get(client, "api/getPartyListTree")).body.First(t => (string)t["ACID"] == "PAC");
            Assert.Contains("PAC00001", party["children"].Select(t => (string)t["ACID"]));
            Assert.Contains("PAC", (await Get(client, "api/getTopPartyGroups")).body["result"].Select(a => (string)a["ACID"]));
            Assert.Contains("AT", (await Get(client, "api/getTopGroups")).body["result"].Select(a => (string)a["ACID"]));
            Assert.Contains("PAC", (await Get(client, "api/getPartyGroup/C")).body["result"].Select(a => (string)a["ACID"]));
            Assert.Contains("PAC00001", (await Get(client, "api/getPartyItem/C")).body["result"].Select(a => (string)a["ACID"]));
            Assert.Contains("PAC00001", (await Get(client, "api/getPartyLedger?ptype=PAC")).body["result"].Select(a => (string)a["ACID"]));
            // PAC00001 is already taken by the seeded party, so the next customer id proposed for
            // PAC is PAC00002.
            Assert.Equal("PAC00002", (string)(await Get(client, "api/getNewCustomerId?type=PAC")).body["result"]);

            // Asks for stockists only; the Assert.All below expects every returned row to have
            // ISSTOCKIST 1, so the flag filters the rows.
            var stockists = (await Get(client, "api/getAllAccountList?ISSTOCKISTMASTER=true&currentPage=1&maxResultCount=50")).body["result"]["items"];
            Assert.Contains("PAC00001", stockists.Select(a => (string)a["ACID"]));
            Assert.All(stockists, a => Assert.Equal(1, (int)a["ISSTOCKIST"]));
            Assert.Contains("PAC00001", (await Get(client, "api/getAccountPagedListByPType/PA/C?currentPage=1&maxResultCount=10")).body["items"].Select(a => (string)a["ACID"]));

            // Both accounts share MAPID MAP13; the two look-ups below expect Master to return only
            // the group and ledger to return only the ledger, and Single fails if either returns
            // both.
            await Post(client, "api/saveAccount", new { mode = "add", data = new { ACID = "AT913", ACNAME = "Mapped Group 13", PARENT = "AT", TYPE = "G", MAPID = "MAP13" } });
            await Post(client, "api/saveAccount", new { mode = "add", data = new { ACID = "AT913001", ACNAME = "Mapped Ledger 13", PARENT = "AT913", TYPE = "A", MAPID = "MAP13" } });
            Assert.Equal("AT913", (string)(await Get(client, "api/getAccountPagedListByMapId/Master/MAP13?currentPage=1&maxResultCount=10")).body["items"].Single()["ACID"]);
            Assert.Equal("AT913001", (string)(await Get(client, "api/getAccountPagedListByMapId/ledger/MAP13?currentPage=1&maxResultCount=10")).body["items"].Single()["ACID"]);
        }

        [Fact]
        public async Task ProfilesBanksLatePostAndLookups()
        {
            var client = await _api.SignIn();
            Assert.Contains("CP0001", (await Get(client, "api/getCustomerProfileList")).body.Select(c => (string)c["CUSTID"]));
            Assert.Equal("Walk-in Customer", (string)(await Get(client, "api/getCustomerProfileListByID/CP0001")).body["result"]["CUSTNAME"]);
            Assert.Contains("CP0001", (await Get(client, "api/getCustomerFromCustomerProfile?currentPage=1&maxResultCount=10")).body["items"].Select(c => (string)c["CUSTID"]));
            // Ties the profile CP0001 to party PAC00001: the by-ACID look-up must return that one
            // profile.
            Assert.Equal("CP0001", (string)(await Get(client, "api/getCustomerProfilebyACID/PAC00001?currentPage=1&maxResultCount=10")).body["items"].Single()["CUSTID"]);

            // Filters by bank code with the default eq operator; Single expects exactly one match.
            var banks = (await Get(client, "api/getAllBankMasterPagedList?currentPage=1&maxResultCount=10&filters=" + Filter("BANKCODE", "NBL"))).body;
            Assert.Equal("National Bank", (string)banks["items"].Single()["BANKNAME"]);
            // This bank list is fetched by POST with an empty object as the body.
            Assert.Contains("City Bank", (await Post(client, "api/getBankMasterlist", new { })).body["result"].Select(b => (string)b["BANKNAME"]));

            // Saves a late-post setting for voucher type TI12; the read-back picks that row by
            // type and expects 3 days.
            Assert.Equal("Late post setting saved", (string)(await Post(client, "api/saveEnableLatePost", new { mode = "add", data = new { VOUCHERTYPE = "TI12", ENABLELATEPOST = 1, LATEPOSTDAYS = 3 } })).body["result"]);
            var latePost = (await Get(client, "api/getEnableLatePost")).body["result"].Single(l => (string)l["VOUCHERTYPE"] == "TI12");
            Assert.Equal(3, (int)latePost["LATEPOSTDAYS"]);

            Assert.Contains("Export", (await Get(client, "api/getTrnType")).body["result"].Select(t => (string)t["TRNTYPE"]));
            Assert.Contains("Region", (await Get(client, "api/getAllHierachy")).body["result"].Select(h => (string)h["HIERARCHYNAME"]));
            // The route code R01 is expected to lead to exactly one sales order voucher.
            Assert.Equal("SO1-MMX-82/83", (string)(await Get(client, "api/getSOfromRCode/R01")).body["result"].Single()["VCHRNO"]);
            Assert.Contains("PI1-MMX-81/82", (await Get(client, "api/getMobileItemRefBillPagedList?currentPage=1&maxResultCount=100")).body["items"].Select(b => (string)b["VCHRNO"]));
        }
    }
}
