/*
 * Drives the product master API through the shared ApiFixture. One test builds a main group, a
 * sub-group and two items, walks the tree, list, code, barcode and bill-item routes, then edits
 * and deletes them in an order the deletes depend on. The other covers variants, batch prices and
 * transfers, item locations, counter products and menu-item attributes. Post serializes its body
 * to JSON before calling ApiFixture.Send, and both helpers return status and body so each call can
 * be checked for 200 or 400. A six-character tag from a new Guid keeps names and codes apart
 * between runs, while some calls rely on existing records such as M001 and M1801.
 */
using System.Net;
using Newtonsoft.Json;
using Newtonsoft.Json.Linq;
using Xunit;

namespace ERPServer.Tests
{
    /// <summary>
    /// The product tree (groups, items with barcodes, rates, units and brands), item look-ups and
    /// codes; variants, batch prices and transfers, locations, counter products and attributes.
    /// </summary>
    [Collection("api")]
    public class ProductTests
    {
        /// <summary>
        /// Fixture that supplies SignIn for each test.
        /// </summary>
        private readonly ApiFixture _api;

        /// <summary>
        /// xUnit passes the fixture in when it builds the class, and the field keeps it for both
        /// tests.
        /// </summary>
        public ProductTests(ApiFixture api)
        {
            _api = api;
        }

        /// <summary>
        /// The body is turned into JSON here before it is sent; for example, the string M001
        /// becomes the JSON string literal, the same characters wrapped in double quotes.
        /// </summary>
        private static Task<(HttpStatusCode status, JToken body)> Post(HttpClient client, string route, object body) => ApiFixture.Send(client, HttpMethod.Post, route, JsonConvert.SerializeObject(body));

        /// <summary>
        /// A GET without a body, returning the status and the parsed body together.
        /// </summary>
        private static Task<(HttpStatusCode status, JToken body)> Get(HttpClient client, string route) => ApiFixture.Send(client, HttpMethod.Get, route);

        /// <summary>
        /// Builds a full saveProductMaster payload: the product row plus four lists, namely the
        /// rates, one BOX alternate unit of 12 at 1100, one barcode with batch B1, and one Acme X1
        /// brand and model. The fixed FCODE 7, ECODE 5, RECMARGIN 12.5 and MCAT Drinks are what the
        /// later look-ups assert. mcode may be null so the server picks the code.
        /// </summary>
        private static object Item(string mcode, string desca, string parent, string bcode, object[] rates) => new
        {
            product = new { MCODE = mcode, DESCA = desca, PARENT = parent, BASEUNIT = "PCS", RATE_A = 100, MRP = 120, FCODE = 7, ECODE = 5, RECMARGIN = 12.5, MCAT = "Drinks" },
            rglist = rates,
            alternateunits = new[] { new { ALTUNIT = "BOX", CONFACTOR = 12, RATE = 1100 } },
            bcodeList = new[] { new { BCODE = bcode, UNIT = "PCS", BCodeDetails = new[] { new { BATCH = "B1", MRP = 120 } } } },
            bmList = new[] { new { BRAND = "Acme", MODEL = "X1" } },
        };

        [Fact]
        public async Task ProductTreeAndItems()
        {
            var client = await _api.SignIn();
            // The first six hex characters of a new Guid, so names and barcodes differ between
            // runs.
            string tag = Guid.NewGuid().ToString("N").Substring(0, 6);
            // groupType main makes a top-level group, and result2 returns its generated code.
            var main = await Post(client, "api/saveProductMasterGroup", new { mode = "add", groupType = "main", data = new { product = new { DESCA = "Drinks " + tag } } });
            Assert.Equal(HttpStatusCode.OK, main.status);
            string gMain = (string)main.body["result2"];
            // The sub-group points to the main group through PARENT; its MENUCODE is the base for
            // item menu codes.
            var sub = await Post(client, "api/saveProductMasterGroup", new { mode = "add", groupType = "sub", data = new { product = new { DESCA = "Tea " + tag, PARENT = gMain, FCODE = 7, MCAT = "Drinks" } } });
            string gSub = (string)sub.body["result2"], subMenucode = (string)sub.body["result"]["MENUCODE"];

            var tree = (await Get(client, "api/getProductGroupTree")).body;
            // The tree lists the main group with the sub-group as its first child.
            Assert.Equal(gSub, (string)tree.Single(n => (string)n["id"] == gMain)["children"][0]["id"]);
            Assert.Contains(gMain, (await Get(client, "api/getMainGroupList")).body.Select(g => (string)g["MCODE"]));
            Assert.Equal(gSub, (string)(await Get(client, "api/getSubGroupList?SELECTEDGROUPID=" + gMain)).body[0]["MCODE"]);
            // The hierarchy of the sub-group runs from the main group down to the sub-group
            // itself.
            Assert.Equal(new[] { gMain, gSub }, (await Get(client, "api/getGroupHierarchy?GROUPID=" + gSub)).body.Select(g => (string)g["MCODE"]));
            // A new product under the sub-group reports LEVELS 3.
            Assert.Equal(3, (int)(await Get(client, $"api/getInitialValuesForNewProduct/{gSub}")).body["result"]["LEVELS"]);

            // New codes: the next menu code under the group, and a free item code.
            Assert.Equal(subMenucode + "001", (string)(await Get(client, $"api/GetNewProductCode?MGROUP={gMain}&PARENT={gSub}")).body["result"]);
            // Both code routes give the same next menu code, and fetching it twice still yields
            // 001.
            Assert.Equal(subMenucode + "001", (string)(await Get(client, $"api/getNewMenucode/{gMain}/{gSub}")).body["result"]);
            // A free item code is fetched so the first item can be saved with an explicit MCODE.
            string mcode1 = (string)(await Get(client, "api/getUniqueMcode")).body["result"];

            // Two items with their lists; a name is required and every list must be sent.
            Assert.Equal(HttpStatusCode.BadRequest, (await Post(client, "api/validateProduct", new { mode = "add", data = new { product = new { DESCA = "" } } })).status);
            Assert.Equal(HttpStatusCode.OK, (await Post(client, "api/validateProduct", new { mode = "add", data = new { product = new { DESCA = "Green " + tag } } })).status);
            var rates = new object[] { new { RATEGROUPID = "WHOLESALE", RATE = 90 } };
            // The first item takes the fetched code and the WHOLESALE rate of 90 that
            // GetRateGroupList returns later.
            Assert.Equal(HttpStatusCode.OK, (await Post(client, "api/saveProductMaster", new { mode = "add", data = Item(mcode1, "Green " + tag, gSub, "BC1" + tag, rates) })).status);
            // The second item has no MCODE, so its code comes back in result2 and it gets the next
            // menu code: if the sub-group's menu code were X, the first item would take X001 and
            // this one X002.
            var second = await Post(client, "api/saveProductMaster", new { mode = "add", data = Item(null, "Black " + tag, gSub, "BC2" + tag, new object[0]) });
            string mcode2 = (string)second.body["result2"];
            Assert.Equal(subMenucode + "002", (string)second.body["result"]["MENUCODE"]);
            // A product sent without the four lists is refused with 400.
            Assert.Equal(HttpStatusCode.BadRequest, (await Post(client, "api/saveProductMaster", new { mode = "add", data = new { product = new { DESCA = "X", PARENT = gSub } } })).status);
            // Reusing mcode1 for another add is refused with 400.
            Assert.Equal(HttpStatusCode.BadRequest, (await Post(client, "api/saveProductMaster", new { mode = "add", data = Item(mcode1, "Again", gSub, "BC3" + tag, rates) })).status);

            // Both items are counted under the sub-group, and also under the main group for
            // schemes.
            Assert.Equal(2, (await Get(client, $"api/getParentWiseProduct/{gSub}")).body.Count());
            Assert.Equal(2, (await Get(client, $"api/getParentWiseProductforScheme/{gMain}")).body.Count());
            Assert.Equal(2, (await Get(client, "api/getProductInfo?GROUPID=" + gSub)).body["result"].Count());
            Assert.Equal(gSub, (string)(await Get(client, $"api/getChildrenGrpAndItem/{gMain}")).body["result"][0]["MCODE"]);
            // The item's MGROUP is the main group, even though its PARENT is the sub-group.
            Assert.Equal(gMain, (string)(await Get(client, $"api/getProduct/{mcode1}")).body["result"]["MGROUP"]);
            var full = (await Get(client, $"api/getProductByMcode/{mcode1}")).body["result"];
            Assert.Equal("B1", (string)full["bcodeList"][0]["BCodeDetails"][0]["BATCH"]);
            // Each list saved with the item can be read back on its own route.
            Assert.Equal(90m, (decimal)(await Get(client, $"api/GetRateGroupList/{mcode1}")).body["result"][0]["RATE"]);
            Assert.Equal("BOX", (string)(await Get(client, $"api/GetAlternateUnitList/{mcode1}")).body["result"][0]["ALTUNIT"]);
            Assert.Equal("Acme", (string)(await Get(client, $"api/GetMultiBrandModeByMCode/{mcode1}")).body["result"][0]["BRAND"]);
            Assert.Equal("B1", (string)(await Get(client, $"api/GetProductBarcodeByMCode/{mcode1}")).body["result"][0]["BCodeDetails"][0]["BATCH"]);
            // These routes return a bare value rather than a result wrapper, so the body is cast
            // directly.
            Assert.Equal("Drinks", (string)(await Get(client, $"api/getMCATbyId/{mcode1}")).body);
            Assert.Equal(12.5m, (decimal)(await Get(client, $"api/getRecMargin/{mcode1}")).body);
            Assert.Equal(7, (int)(await Get(client, $"api/getFcodeFromTreeNode/{mcode1}")).body);
            // For the sub-group and FCODE 7 the highest ECODE is 5, the value both items were
            // saved with.
            Assert.Equal(5, (int)(await Get(client, $"api/getMaxECode/{gSub}/7")).body);

            // Barcodes: one item's barcode is refused for another; an unknown one answers "invalid".
            Assert.Equal(HttpStatusCode.BadRequest, (await Get(client, $"api/checkDuplicateBarcode/BC1{tag}/{mcode2}")).status);
            Assert.Equal(HttpStatusCode.OK, (await Get(client, $"api/checkDuplicateBarcode/BC1{tag}/{mcode1}")).status);
            // A known barcode gives one row holding the item, and an unknown one still gives one
            // row, with BCODE set to invalid.
            Assert.Equal(mcode1, (string)(await Get(client, $"api/getBarcodeWiseProductForTran/BC1{tag}")).body.Single()["MCODE"]);
            Assert.Equal("invalid", (string)(await Get(client, "api/getBarcodeWiseProductForTran/NOPE" + tag)).body.Single()["BCODE"]);
            // Mappings are posted as an array of item, extra barcode and quantity; the mapping
            // list and the item's own barcode list are read separately.
            await Post(client, "api/UpdateBarcodeMapping", new[] { new { MCODE = mcode1, BARCODE = "MAP" + tag, QUANTITY = 6 } });
            Assert.Equal("MAP" + tag, (string)(await Get(client, $"api/GetBarcodeMappingList/{mcode1}")).body["result"].Single()["BARCODE"]);
            Assert.Equal("BC1" + tag, (string)(await Get(client, $"api/getItemWiseBarcodeList/{mcode1}")).body["result"].Single()["BCODE"]);
            Assert.Contains(mcode2, (await Get(client, "api/getAllProductWiseList")).body.Select(i => (string)i["MCODE"]));

            // Bill items.
            Assert.Equal(mcode1, (string)(await Get(client, "api/getSearchProducts/Green " + tag)).body.Single()["MCODE"]);
            Assert.Contains(mcode2, (await Get(client, "api/getProductSFA")).body["result"].Select(i => (string)i["MCODE"]));
            Assert.Equal("Green " + tag, (string)(await Post(client, "api/getProductForTran", new { mcode = mcode1 })).body["DESCA"]);
            // Without mcode the call still answers 200, but with status error in the body.
            var noCode = await Post(client, "api/getProductForTran", new { });
            Assert.Equal((HttpStatusCode.OK, "error"), (noCode.status, (string)noCode.body["status"]));
            Assert.Equal(mcode1, (string)(await Post(client, "api/getProdutfromMcode", new { mcode = mcode1 })).body["result"]["MCODE"]);

            // Edit, then delete: a group that still holds items stays.
            var edit = new { mode = "edit", data = new { product = new { MCODE = mcode1, DESCA = "Jasmine " + tag }, rglist = new[] { new { RATEGROUPID = "RETAIL", RATE = 95 } }, alternateunits = new object[0], bcodeList = new object[0], bmList = new object[0] } };
            Assert.Equal(HttpStatusCode.OK, (await Post(client, "api/saveProductMaster", edit)).status);
            Assert.Equal("Jasmine " + tag, (string)(await Get(client, $"api/getProduct/{mcode1}")).body["result"]["DESCA"]);
            Assert.Equal("RETAIL", (string)(await Get(client, $"api/GetRateGroupList/{mcode1}")).body["result"].Single()["RATEGROUPID"]);
            Assert.Empty((await Get(client, $"api/GetProductBarcodeByMCode/{mcode1}")).body["result"]);
            // The new sub-group has no transactions, while existing item M001 does.
            Assert.False((bool)(await Get(client, "api/checkProductTransaction?GROUPID=" + gSub)).body);
            Assert.True((bool)(await Get(client, "api/checkProductTransaction?GROUPID=M001")).body);
            // M001 cannot be deleted, and the sub-group cannot be deleted while it still holds
            // items; the last segment is true for the group delete and false for the item deletes.
            Assert.Equal(HttpStatusCode.BadRequest, (await Get(client, $"api/DeleteProductMasterFromMCode/M001/false")).status);
            Assert.Equal(HttpStatusCode.BadRequest, (await Get(client, $"api/DeleteProductMasterFromMCode/{gSub}/true")).status);
            // Deleting both items first lets the group delete succeed, after which reading an item
            // answers 400.
            Assert.Equal(HttpStatusCode.OK, (await Get(client, $"api/DeleteProductMasterFromMCode/{mcode1}/false")).status);
            Assert.Equal(HttpStatusCode.OK, (await Get(client, $"api/DeleteProductMasterFromMCode/{mcode2}/false")).status);
            Assert.Equal(HttpStatusCode.OK, (await Get(client, $"api/DeleteProductMasterFromMCode/{gSub}/true")).status);
            Assert.Equal(HttpStatusCode.BadRequest, (await Get(client, $"api/getProduct/{mcode1}")).status);

            // Brand and model.
            string brand = (string)(await Post(client, "api/saveBrand", new { mode = "add", data = new { BrandId = "BA" + tag, BrandName = "Acme " + tag } })).body["result2"];
            Assert.Equal("Model saved", (string)(await Post(client, "api/saveModel", new { mode = "add", data = new { ModelName = "X1", BrandId = brand } })).body["result"]);
        }

        [Fact]
        public async Task VariantsBatchesLocationsCountersAttributes()
        {
            var client = await _api.SignIn();
            string tag = Guid.NewGuid().ToString("N").Substring(0, 6);

            // A variant is added to existing item M001, and result2 gives its integer ID for the
            // read and the delete.
            int variant = (int)(await Post(client, "api/saveProductWiseVariant", new { mode = "add", data = new { MCODE = "M001", VARIANTNAME = "Colour", VARIANTVALUE = "Red" + tag } })).body["result2"];
            Assert.Contains("Red" + tag, (await Get(client, "api/getAllVariantProductWiseList")).body.Select(v => (string)v["VARIANTVALUE"]));
            Assert.Equal("Red" + tag, (string)(await Post(client, "api/getProductWiseMaster", new { data = new { ID = variant } })).body["result"]["VARIANTVALUE"]);
            // After deletion, the read by ID answers 400.
            Assert.Equal(HttpStatusCode.OK, (await Post(client, "api/deleteProductWiseMaster", new { data = new { ID = variant } })).status);
            Assert.Equal(HttpStatusCode.BadRequest, (await Post(client, "api/getProductWiseMaster", new { data = new { ID = variant } })).status);

            // Batch prices, and stock moved from the seeded batch to a new one.
            int batch = (int)(await Post(client, "api/saveBatchPrice", new { mode = "add", data = new { MCODE = "M1801", BATCHCODE = "A" + tag, MRP = 520, EXPDATE = "2027-06-01" } })).body["result2"];
            await Post(client, "api/saveBatchPrice", new { mode = "add", data = new { MCODE = "M1801", BATCHCODE = "B" + tag, MRP = 530 } });
            // The filter uses contains, so both batches match on the tag.
            string filters = Uri.EscapeDataString(JsonConvert.SerializeObject(new[] { new { field = "BATCHCODE", @operator = "contains", value = tag } }));
            // With one row per page and BATCHCODE descending, totalCount still counts both
            // batches, and the row shown is B, which sorts ahead of A.
            var page = (await Get(client, $"api/getAllBatchPricePagedList?currentPage=1&maxResultCount=1&sort=-BATCHCODE&filters={filters}")).body;
            Assert.Equal((2, "B" + tag), ((int)page["totalCount"], (string)page["items"][0]["BATCHCODE"]));
            Assert.Contains("A" + tag, (await Get(client, "api/getBatchWisePrice?mcode=M1801")).body["result"].Select(b => (string)b["BATCHCODE"]));
            Assert.Equal(520m, (decimal)(await Post(client, "api/getBatchPrice", new { MCODE = "M1801", BATCHCODE = "A" + tag })).body["result"]["MRP"]);
            // The ID of the existing batch SEED01 is the transfer source.
            int seeded = (int)(await Post(client, "api/getBatchPrice", new { MCODE = "M1801", BATCHCODE = "SEED01" })).body["result"]["ID"];
            // Moves 4 units of M1801 in Main Store, division MMX, from SEED01 to batch A.
            var transfer = new { MCODE = "M1801", WAREHOUSE = "Main Store", DIVISION = "MMX", FROMBATCHID = seeded, TOBATCHID = batch, QUANTITY = 4 };
            Assert.Equal(HttpStatusCode.OK, (await Post(client, "api/saveBatchIDTransfer", new { mode = "add", data = transfer })).status);
            // The with expression copies the anonymous object, changing only QUANTITY; 100 units
            // are refused with 400.
            Assert.Equal(HttpStatusCode.BadRequest, (await Post(client, "api/saveBatchIDTransfer", new { mode = "add", data = transfer with { QUANTITY = 100 } })).status);
            // The stock list filtered by the tag must hold a single batch, the one that received
            // the 4 units, with BATCHID equal to batch.
            var stock = (await Get(client, "api/getbatchidpagedlist/M1801/Main Store?BATCH=" + tag)).body["result"].Single();
            Assert.Equal((batch, 4m), ((int)stock["BATCHID"], (decimal)stock["STOCK"]));

            // Locations.
            await Post(client, "api/saveItemLocationInfo", new { data = new[] { new { MCODE = "M001", WAREHOUSE = "Main Store", LOCATION = "Rack " + tag } } });
            Assert.Equal("Rack " + tag, (string)(await Get(client, "api/getItemLocationInfo?mcode=M001&warehouse=Main Store")).body["result"].Single()["LOCATION"]);
            Assert.Contains("Rack " + tag, (await Get(client, "api/getItemLocation")).body.Select(l => (string)l["LOCATION"]));
            Assert.Contains("Rack " + tag, (await Get(client, "api/getLocationDropDown?warehouse=Main Store")).body.Select(l => (string)l["LOCATION"]));
            // A row without WAREHOUSE and LOCATION is refused with 400.
            Assert.Equal(HttpStatusCode.BadRequest, (await Post(client, "api/saveItemLocationInfo", new { data = new[] { new { MCODE = "M001" } } })).status);

            // Counter products.
            await Post(client, "api/saveCounterProduct", new { mode = "add", data = new { COUNTER = "C" + tag, PRODUCT = "M001", WAREHOUSE = "W" + tag } });
            Assert.Contains("C" + tag, (await Get(client, "api/getCounterProductList")).body.Select(c => (string)c["COUNTER"]));
            // The counter's row carries the item's description, Green Tea 500g for M001.
            Assert.Equal("Green Tea 500g", (string)(await Post(client, "api/getCounterProduct", new { data = new { COUNTER = "C" + tag } })).body["result"].Single()["DESCA"]);
            Assert.Equal("C" + tag, (string)(await Post(client, "api/getWarehouseWiseCounterProduct", new { data = new { WAREHOUSE = "W" + tag } })).body["result"].Single()["COUNTER"]);

            // Attributes.
            await Post(client, "api/saveMenuItemAttributes", new { Mode = "add", MenuItemAttributes = new { MCODE = "M001", COLOR = "Green" } });
            await Post(client, "api/saveMenuItemAttributes", new { Mode = "edit", MenuItemAttributes = new { MCODE = "M001", SIZE = "500g" } });
            // After the edit both values are present, so the edit kept the COLOR it did not send.
            var attributes = (await Get(client, "api/getMenuItemAttributes")).body.Single(a => (string)a["MCODE"] == "M001");
            Assert.Equal(("Green", "500g"), ((string)attributes["COLOR"], (string)attributes["SIZE"]));
            // The body is the item code alone; a second delete finds nothing and answers 400.
            Assert.Equal(HttpStatusCode.OK, (await Post(client, "api/deleteMenuItemAttributes", "M001")).status);
            Assert.Equal(HttpStatusCode.BadRequest, (await Post(client, "api/deleteMenuItemAttributes", "M001")).status);
        }
    }
}
