/*
 * Exercises the product classification API end to end through the shared ApiFixture. Each test
 * gets a client from SignIn, creates records through save routes, then reads them back through
 * list, paged, look-up and tree routes. It also checks the error answers for missing or invalid
 * input. Post and Get keep only the parsed response body, so calls that must inspect a status code
 * go straight to ApiFixture.Send. Records carry prefixes such as "PH ", "BR ", "BT " and "PT " so
 * that the startswith filters built by Page pick out only this test's rows, while several look-ups
 * expect existing records such as group G101 and item M101.
 */
using System.Net;
using System.Net.Http.Headers;
using System.Text;
using Newtonsoft.Json;
using Newtonsoft.Json.Linq;
using Xunit;

namespace ERPServer.Tests
{
    /// <summary>
    /// Product classification: the product hierarchy and item look-ups, categories and their
    /// variant configuration, brands and brand types, the brand catalog images, colour, size and
    /// volume groups, item serials and product types.
    /// </summary>
    [Collection("api")]
    public class ProductClassificationTests
    {
        /// <summary>
        /// Source of the clients (SignIn, Anonymous) and of ContentRoot, which BrandCatalogImages
        /// uses to find stored image files.
        /// </summary>
        private readonly ApiFixture _api;

        /// <summary>
        /// xUnit passes the fixture in when it builds the class for a test, and the field keeps it
        /// for every test method.
        /// </summary>
        public ProductClassificationTests(ApiFixture api)
        {
            _api = api;
        }

        /// <summary>
        /// Sends a POST through ApiFixture.Send and keeps only the parsed body, dropping the
        /// status; tests that must see a 400 call Send themselves.
        /// </summary>
        private static async Task<JToken> Post(HttpClient client, string route, object body) => (await ApiFixture.Send(client, HttpMethod.Post, route, body)).body;

        /// <summary>
        /// Same as Post but for GET; the optional body lets SizeAndVolumeGroups send a bare JSON
        /// value with a GET to the by-id routes.
        /// </summary>
        private static async Task<JToken> Get(HttpClient client, string route, object body = null) => (await ApiFixture.Send(client, HttpMethod.Get, route, body)).body;

        /// <summary>
        /// Builds the paged query string: first page, ten rows, the given sort and a URL-escaped
        /// JSON array holding one startswith filter. For example Page("-Name", "Name", "PH ") gives
        /// sort=-Name and filters holding [{"field":"Name","operator":"startswith","value":"PH "}]
        /// escaped. The @ is needed because operator is a C# keyword, and the JSON property name
        /// still comes out as operator.
        /// </summary>
        private static string Page(string sort, string field, string value) =>
            $"?currentPage=1&maxResultCount=10&sort={sort}&filters={Uri.EscapeDataString(JsonConvert.SerializeObject(new[] { new { field, @operator = "startswith", value } }))}";

        [Fact]
        public async Task ProductHierarchyAndItemLookups()
        {
            var client = await _api.SignIn();
            // The parent is added first and the child names it by Name in Parent, so this order
            // cannot be swapped.
            await Post(client, "api/saveProductHierarchy", new { mode = "add", data = new { Name = "PH Electronics" } });
            // result2 of an add carries the new row's integer Id, which the edit and the read
            // below use.
            int id = (int)(await Post(client, "api/saveProductHierarchy", new { mode = "add", data = new { Name = "PH Phones", Parent = "PH Electronics" } }))["result2"];
            Assert.Contains("PH Phones", (await Get(client, "api/getAllProductHierarchyList")).Select(r => (string)r["Name"]));
            // The parent list contains the top node but not its child, so it differs from the full
            // list in what it returns.
            var parents = (await Get(client, "api/getAllProductHierarchyParentList")).Select(r => (string)r["Name"]).ToList();
            Assert.Contains("PH Electronics", parents);
            Assert.DoesNotContain("PH Phones", parents);
            // Sort "-Name" orders descending, putting "PH Phones" before "PH Electronics"; the
            // prefix filter keeps other rows out so the list is exactly these two.
            var page = await Get(client, "api/getAllProductHierarchyPagedList" + Page("-Name", "Name", "PH "));
            Assert.Equal(new[] { "PH Phones", "PH Electronics" }, page["items"].Select(r => (string)r["Name"]));
            // An edit sends Id and Parent again alongside the new Name, and the read-back checks
            // that the rename took.
            await Post(client, "api/saveProductHierarchy", new { mode = "edit", data = new { Id = id, Name = "PH Mobiles", Parent = "PH Electronics" } });
            Assert.Equal("PH Mobiles", (string)(await Post(client, "api/getProductHierarchy", new { data = new { Id = id } }))["result"]["Name"]);

            // The same G10 prefix finds group G101 through GetAllProduct and getAllGroupList but
            // nothing through getAllProductList, which instead returns item M101 for M10; the
            // three routes split groups from items differently.
            Assert.Equal("G101", (string)(await Get(client, "api/GetAllProduct" + Page("", "MCODE", "G10")))["items"][0]["MCODE"]);
            Assert.Empty((await Get(client, "api/getAllProductList" + Page("", "MCODE", "G10")))["items"]);
            Assert.Equal(new[] { "M101" }, (await Get(client, "api/getAllProductList" + Page("", "MCODE", "M10")))["items"].Select(r => (string)r["MCODE"]));
            Assert.Equal(new[] { "G101" }, (await Get(client, "api/getAllGroupList" + Page("", "MCODE", "G10")))["items"].Select(r => (string)r["MCODE"]));
            // A null MCODE still returns a group list, and it contains G101.
            Assert.Contains("G101", (await Post(client, "api/getProductGroupListByID", new { MCODE = (string)null }))["result"].Select(r => (string)r["MCODE"]));
            // Items under group G101 are expected to start with M101.
            Assert.Equal("M101", (string)(await Post(client, "api/getProductListByID", new { MCODE = "G101" }))["result"][0]["MCODE"]);
            // Sales history of M101 for the customer Phone Buyer; only the voucher number of the
            // first row is checked.
            Assert.Equal("TI12-MMX-82/83", (string)(await Post(client, "api/getProductCustomerHistory", new { MCODE = "M101", BILLTO = "Phone Buyer" }))["result"][0]["VCHRNO"]);
            // The barcode look-up is reached both as a GET path segment and as a POST body field,
            // and both resolve to M101.
            Assert.Equal("M101", (string)(await Get(client, "api/getMCODEusingBARCODE/8800000000101"))["result"]["MCODE"]);
            Assert.Equal("M101", (string)(await Post(client, "api/getMCODEusingBCODE", new { BCODE = "8800000000101" }))["result"]["MCODE"]);
            // An unknown barcode answers 400 with a JSON body whose status is "error", rather than
            // an empty result.
            var unknown = await ApiFixture.Send(client, HttpMethod.Get, "api/getMCODEusingBARCODE/000");
            Assert.Equal(HttpStatusCode.BadRequest, unknown.status);
            Assert.Equal("error", (string)unknown.body["status"]);
        }

        [Fact]
        public async Task CategoriesAndVariantConfiguration()
        {
            var client = await _api.SignIn();
            // One STATUS 1 and one STATUS 0 category are added so the active-only and full lists
            // can be told apart.
            await Post(client, "api/saveCategory", new { mode = "add", data = new { NAME = "Phones", STATUS = 1 } });
            int id = (int)(await Post(client, "api/saveCategory", new { mode = "add", data = new { NAME = "Tablets", STATUS = 0 } }))["result2"];
            // getCategoryList leaves out the STATUS 0 category while getAllCategoryList includes
            // it.
            Assert.DoesNotContain("Tablets", (await Get(client, "api/getCategoryList")).Select(c => (string)c["NAME"]));
            Assert.Contains("Tablets", (await Get(client, "api/getAllCategoryList")).Select(c => (string)c["NAME"]));
            Assert.Equal("Phones", (string)(await Post(client, "api/getCategory", new { NAME = "Phones" }))["result"]["NAME"]);
            // The edit finds the row by the CATEGORYID from result2 and renames Tablets to Tabs.
            await Post(client, "api/saveCategory", new { mode = "edit", data = new { CATEGORYID = id, NAME = "Tabs" } });
            Assert.Equal("Tabs", (string)(await Post(client, "api/getCategoryMaster", new { data = new { CATEGORYID = id } }))["result"]["NAME"]);
            Assert.Equal("Category deleted", (string)(await Post(client, "api/deleteCategoryMaster", new { data = new { CATEGORYID = id } }))["result"]);
            // After the delete, the same read answers 400 with the message itself as the body, so
            // the body is cast straight to string.
            var gone = await ApiFixture.Send(client, HttpMethod.Post, "api/getCategoryMaster", new { data = new { CATEGORYID = id } });
            Assert.Equal((HttpStatusCode.BadRequest, "Category not found"), (gone.status, (string)gone.body));
            // Items are found by MCAT name, and M101 is expected as the first item in Phones.
            Assert.Equal("M101", (string)(await Post(client, "api/getitemfromMenuCat", new { MCAT = "Phones" }))[0]["MCODE"]);

            // Saving the Mobile configuration a second time with only Phones drops Tabs, so a save
            // replaces the department's category set instead of adding to it, as the assertion
            // below checks.
            await Post(client, "api/savecategorywiseconfiguration", new[] { new { DEPARTMENT = "Mobile", CATEGORY = "Phones" }, new { DEPARTMENT = "Mobile", CATEGORY = "Tabs" } });
            await Post(client, "api/savecategorywiseconfiguration", new[] { new { DEPARTMENT = "Mobile", CATEGORY = "Phones" } });
            // Variant attributes attach per category; Colour and Storage are saved in that order,
            // and that order is asserted later.
            await Post(client, "api/savecategorywiseconfigurationdetail", new[] { new { CATEGORY = "Phones", ATTRIBUTE = "Colour" }, new { CATEGORY = "Phones", ATTRIBUTE = "Storage" } });
            // An empty body returns both lists: result holds department and category pairs, and
            // result2 holds the attribute rows with their IDs.
            var config = await Post(client, "api/getcategorywiseconfiguration", new { });
            Assert.Equal(new[] { "Phones" }, config["result"].Where(c => (string)c["DEPARTMENT"] == "Mobile").Select(c => (string)c["CATEGORY"]));
            // Single needs exactly one Storage row, and its ID is what editVariantCategory uses to
            // find the attribute to rename.
            int storage = (int)config["result2"].Single(a => (string)a["ATTRIBUTE"] == "Storage")["ID"];
            await Post(client, "api/editVariantCategory", new { ID = storage, CATEGORY = "Phones", ATTRIBUTE = "Memory" });
            // The route takes the category, then the item code; result lists the category's
            // attributes in saved order with Storage now Memory, and result2 holds the item
            // itself.
            var attributes = await Get(client, "api/getItemWiseVariantAttributes/Phones/M101");
            Assert.Equal(new[] { "Colour", "Memory" }, attributes["result"].Select(a => (string)a["ATTRIBUTE"]));
            Assert.Equal("M101", (string)attributes["result2"]["MCODE"]);
        }

        [Fact]
        public async Task BrandsTreeAndBrandTypes()
        {
            var client = await _api.SignIn();
            // Category-type brand BC1 is the parent, and BB1 of type Brand points to it through
            // PARENTBRANDCODE.
            await Post(client, "api/saveProductBrand", new { mode = "add", data = new { BrandId = "BC1", BrandName = "BR Drinks", TYPE = "Category" } });
            await Post(client, "api/saveProductBrand", new { mode = "add", data = new { BrandId = "BB1", BrandName = "BR Fizz", TYPE = "Brand", PARENTBRANDCODE = "BC1" } });
            Assert.Contains("BR Fizz", (await Get(client, "api/getAllBrandList")).Select(b => (string)b["BrandName"]));
            // Category-type brands are returned by getAllBrandCategoryList, and by
            // getAllBrandParentList when TYPE is Category.
            Assert.Contains("BC1", (await Get(client, "api/getAllBrandCategoryList")).Select(b => (string)b["BrandId"]));
            Assert.Contains("BC1", (await Post(client, "api/getAllBrandParentList", new { TYPE = "Category" })).Select(b => (string)b["BrandId"]));
            // Children of BC1 can be read through a POST body or through a query string, and both
            // return BB1 first.
            Assert.Equal("BB1", (string)(await Post(client, "api/getAllBrandLevelList", new { PARENTBRANDCODE = "BC1" }))[0]["BrandId"]);
            Assert.Equal("BB1", (string)(await Get(client, "api/getBrandData?parentBrandCode=BC1"))["result"][0]["BrandId"]);
            // A descending name sort puts BR Fizz before BR Drinks; the exact two-item list and
            // the count of 2 hold only because BR North and BR Retail are added further down.
            Assert.Equal(new[] { "BR Fizz", "BR Drinks" }, (await Get(client, "api/getAllBrandPagedList" + Page("BrandName desc", "BrandName", "BR ")))["items"].Select(b => (string)b["BrandName"]));
            Assert.Equal(2, (int)(await Get(client, "api/getBrandForCentralReport" + Page("", "BrandName", "BR ")))["totalCount"]);
            // An edit sends the whole brand again, keyed by BrandId.
            await Post(client, "api/saveProductBrand", new { mode = "edit", data = new { BrandId = "BB1", BrandName = "BR Fizzy", TYPE = "Brand", PARENTBRANDCODE = "BC1" } });
            Assert.Equal("BR Fizzy", (string)(await Post(client, "api/getBrand", new { BrandId = "BB1" }))["result"]["BrandName"]);
            // The tree nests children under their root, and each child carries a PARENT object
            // pointing back, here BB1 under BC1.
            var root = (await Get(client, "api/getBrandTree")).Single(b => (string)b["BrandId"] == "BC1");
            Assert.Equal(("BB1", "BC1"), ((string)root["children"][0]["BrandId"], (string)root["children"][0]["PARENT"]["BrandId"]));
            // The DIVISION and VERTICAL types form a second two-level pair, read through their own
            // routes.
            await Post(client, "api/saveProductBrand", new { mode = "add", data = new { BrandId = "BD1", BrandName = "BR North", TYPE = "DIVISION" } });
            await Post(client, "api/saveProductBrand", new { mode = "add", data = new { BrandId = "BV1", BrandName = "BR Retail", TYPE = "VERTICAL", PARENTBRANDCODE = "BD1" } });
            Assert.Contains("BD1", (await Get(client, "api/getDivisionData"))["result"].Select(b => (string)b["BrandId"]));
            Assert.Equal("BV1", (string)(await Get(client, "api/getVerticalData?parentBrandCode=BD1"))["result"].Single()["BrandId"]);
            // Editing a BrandId that does not exist gives 400 with the message as a plain string
            // body.
            var missing = await ApiFixture.Send(client, HttpMethod.Post, "api/saveProductBrand", new { mode = "edit", data = new { BrandId = "NONE", BrandName = "x" } });
            Assert.Equal((HttpStatusCode.BadRequest, "Brand not found"), (missing.status, (string)missing.body));

            // Brand types are keyed by their own codes, BT1 and BT2.
            await Post(client, "api/saveBrandType", new { mode = "add", data = new { BrandTypeCode = "BT1", BrandTypeName = "BT Own", Status = 1 } });
            await Post(client, "api/saveBrandType", new { mode = "add", data = new { BrandTypeCode = "BT2", BrandTypeName = "BT Agency", Status = 1 } });
            Assert.Contains("BT Agency", (await Get(client, "api/getAllBrandTypeList")).Select(b => (string)b["BrandTypeName"]));
            // An ascending sort on BrandTypeName puts BT Agency before BT Own.
            Assert.Equal(new[] { "BT Agency", "BT Own" }, (await Get(client, "api/getAllBrandTypePagedList" + Page("BrandTypeName", "BrandTypeName", "BT ")))["items"].Select(b => (string)b["BrandTypeName"]));
            // The edit omits Status, and the read-back checks only the new name.
            await Post(client, "api/saveBrandType", new { mode = "edit", data = new { BrandTypeCode = "BT2", BrandTypeName = "BT Agent" } });
            Assert.Equal("BT Agent", (string)(await Post(client, "api/getBrandType", new { data = new { BrandTypeCode = "BT2" } }))["result"]["BrandTypeName"]);
        }

        /// <summary>
        /// Builds the multipart form that addEdit-catalog reads: mode, brand_code and a fixed
        /// brand_description. When image is true it adds a part named image with file name logo.png
        /// and content type image/png. Callers may add more parts, such as id, before posting.
        /// </summary>
        private static MultipartFormDataContent Catalog(string brandCode, bool image, string mode = "add")
        {
            var form = new MultipartFormDataContent { { new StringContent(mode), "mode" }, { new StringContent(brandCode), "brand_code" }, { new StringContent("How to pour"), "brand_description" } };
            if (image)
            {
                // Fixed image bytes held as base64, so the test needs no file of its own on disk.
                var png = new ByteArrayContent(Convert.FromBase64String("iVBORw0KGgoAAAANSUhEUgAAAAEAAAABCAYAAAAfFcSJAAAADUlEQVR42mNk+M9QDwADhgGAWjR9awAAAABJRU5ErkJggg=="));
                png.Headers.ContentType = new MediaTypeHeaderValue("image/png");
                form.Add(png, "image", "logo.png");
            }
            return form;
        }

        [Fact]
        public async Task BrandCatalogImages()
        {
            var client = await _api.SignIn();
            // An add with an image for BC1 succeeds; the file it stores is checked further down.
            var saved = await client.PostAsync("api/addEdit-catalog", Catalog("BC1", true));
            Assert.Equal(HttpStatusCode.OK, saved.StatusCode);
            // A brand code holding a path segment such as ../ is refused with 400 and a plain-text
            // message.
            var bad = await client.PostAsync("api/addEdit-catalog", Catalog("../x", true));
            Assert.Equal((HttpStatusCode.BadRequest, "Invalid brand code."), (bad.StatusCode, await bad.Content.ReadAsStringAsync()));
            // An add without an image is refused with 400.
            Assert.Equal(HttpStatusCode.BadRequest, (await client.PostAsync("api/addEdit-catalog", Catalog("BC2", false))).StatusCode);

            // The paged image list wraps its page inside result, while get-all-brand-manual
            // returns items at the top level.
            Assert.Equal("BC1", (string)(await Get(client, "api/get-brand-image" + Page("", "brand_code", "BC1")))["result"]["items"][0]["brand_code"]);
            Assert.Equal("How to pour", (string)(await Get(client, "api/get-all-brand-manual" + Page("", "brand_code", "BC1")))["items"][0]["brand_description"]);
            // Read through the client from Anonymous rather than the signed-in one; result carries
            // id, image_path and image_byte.
            var image = (await Get(_api.Anonymous(), "api/get-brand-image-by-id?brand_code=BC1"))["result"];
            // image_byte is checked only by its leading characters.
            Assert.StartsWith("/9j/", (string)image["image_byte"]);
            // image_path is relative to ContentRoot, so joining the two gives the stored file,
            // which must exist.
            string path = Path.Combine(_api.ContentRoot, (string)image["image_path"]);
            Assert.True(File.Exists(path));

            // An edit without a new image keeps the one the brand has.
            var edit = Catalog("BC1", false, "edit");
            // The edit names the catalog row by the id from the earlier read.
            edit.Add(new StringContent((string)image["id"]), "id");
            Assert.Equal(HttpStatusCode.OK, (await client.PostAsync("api/addEdit-catalog", edit)).StatusCode);
            Assert.Equal(image["image_byte"], (await Get(_api.Anonymous(), "api/get-brand-image-by-id?brand_code=BC1"))["result"]["image_byte"]);

            // Removal takes the brand code from the query string with no body, and it deletes the
            // file as well as clearing image_path.
            Assert.Equal("ok", (string)(await Post(client, "api/removeBrandImage?Brand_Code=BC1", null))["status"]);
            Assert.False(File.Exists(path));
            Assert.Null((string)(await Get(_api.Anonymous(), "api/get-brand-image-by-id?brand_code=BC1"))["result"]["image_path"]);
            // A second removal finds no image and answers 400.
            Assert.Equal(HttpStatusCode.BadRequest, (await ApiFixture.Send(client, HttpMethod.Post, "api/removeBrandImage?Brand_Code=BC1")).status);
        }

        [Fact]
        public async Task ColourGroupsAndItemSerials()
        {
            var client = await _api.SignIn();
            // The group object is kept in a variable so the same add can be sent twice.
            var group = new { GroupId = "CG1", GroupName = "Basic", Colors = new[] { new { ColorCode = "R", ColorName = "Red" }, new { ColorCode = "B", ColorName = "Blue" } } };
            await Post(client, "api/saveNewProductColorGroup", new { Mode = "add", ProductColorGroup = group });
            await Post(client, "api/saveNewProductColorGroup", new { Mode = "add", ProductColorGroup = new { GroupId = "CG2", GroupName = "Metal", Colors = new[] { new { ColorCode = "S", ColorName = "Silver" } } } });
            // A second add with GroupId CG1 is refused with 400 and status error.
            var twice = await ApiFixture.Send(client, HttpMethod.Post, "api/saveNewProductColorGroup", new { Mode = "add", ProductColorGroup = group });
            Assert.Equal((HttpStatusCode.BadRequest, "error"), (twice.status, (string)twice.body["status"]));
            // Colours come back ordered B then R, although R was sent first.
            Assert.Equal(new[] { "B", "R" }, (await Get(client, "api/getAllProductColorGroup"))["result"].Single(g => (string)g["GroupId"] == "CG1")["Colors"].Select(c => (string)c["ColorCode"]));
            // The update replaces the colour list: Blue is dropped and Green added, which leaves
            // two colours under the new name.
            await Post(client, "api/updateProductColorGroup", new { Mode = "edit", ProductColorGroup = new { GroupId = "CG1", GroupName = "Primary", Colors = new[] { new { ColorCode = "R", ColorName = "Red" }, new { ColorCode = "G", ColorName = "Green" } } } });
            var read = await Get(client, "api/getProductColorGroupById?groupID=CG1");
            Assert.Equal(("Primary", 2), ((string)read["result"]["GroupName"], read["result"]["Colors"].Count()));
            // A single colour is deleted by its group and code.
            Assert.Equal("ok", (string)(await Post(client, "api/deleteProductColor", new { GroupId = "CG1", ColorCode = "G" }))["status"]);
            // Across groups whose ids start with CG, only R of CG1 and S of CG2 remain, in that
            // order.
            Assert.Equal(new[] { "R", "S" }, (await Get(client, "api/getAllProductColor"))["result"].Where(c => ((string)c["GroupId"]).StartsWith("CG")).Select(c => (string)c["ColorCode"]));
            Assert.Equal("ok", (string)(await Post(client, "api/deleteProductColorGroup", new { data = new { GroupId = "CG2" } }))["status"]);
            // After CG2 is deleted, the by-id read answers 400 with plain text, read here with
            // GetAsync so the raw string is compared.
            var gone = await client.GetAsync("api/getProductColorGroupById?groupID=CG2");
            Assert.Equal((HttpStatusCode.BadRequest, "Colour group not found"), (gone.StatusCode, await gone.Content.ReadAsStringAsync()));

            // The colour and serial look-ups use existing item M101, which has the colours Black
            // and Blue.
            Assert.Equal(new[] { "Black", "Blue" }, (await Get(client, "api/getProductColorByMCode/M101"))["result"].Select(c => (string)c["COLOR"]));
            // The route segments are item, colour and batch; the two serials of Black in batch B1
            // are expected in ascending order.
            Assert.Equal(new[] { "350000000000011", "350000000000012" }, (await Get(client, "api/getProductIMEINOByMCodeAndColor/M101/Black/B1"))["result"].Select(s => (string)s["IMEINO1"]));
            // A serial leads to its barcode detail, and the sales-return form of the route gives
            // the serial's colour, here Blue.
            Assert.Equal("8800000000101", (string)(await Get(client, "api/getProductBCodeDetail/M101/350000000000021"))["result"]["BARCODE"]);
            Assert.Equal("Blue", (string)(await Get(client, "api/getProductBCodeDetailForSalsReturn/M101/350000000000021"))["result"]["COLOR"]);
        }

        [Fact]
        public async Task SizeAndVolumeGroups()
        {
            var client = await _api.SignIn();
            // Runs the same checks for sizes and volumes; each tuple gives the word used in routes
            // and properties, the list property name and the code property name.
            foreach (var (kind, list, code) in new[] { ("Size", "Sizes", "SizeCode"), ("Volume", "Volumes", "VolumeCode") })
            {
                // The name property follows the kind: SizeName or VolumeName.
                string name = kind == "Size" ? "SizeName" : "VolumeName";
                // Builds the add payload with property names taken from the tuple. For example
                // Group("Size1", "Small", "S", "M") gives Mode add and ProductSizeGroup with
                // GroupId Size1, GroupName Small and Sizes holding {SizeCode S, SizeName "S Size"}
                // and {SizeCode M, SizeName "M Size"}.
                JObject Group(string id, string groupName, params string[] codes) => new JObject { ["Mode"] = "add", ["Product" + kind + "Group"] = new JObject { ["GroupId"] = id, ["GroupName"] = groupName, [list] = new JArray(codes.Select(c => new JObject { [code] = c, [name] = c + " " + kind })) } };
                await Post(client, $"api/saveNewProduct{kind}Group", Group(kind + "1", "Small", "S", "M"));
                await Post(client, $"api/saveNewProduct{kind}Group", Group(kind + "2", "Large", "L"));
                // The codes of group 1 come back as M then S, not in the order sent.
                Assert.Equal(new[] { "M", "S" }, (await Get(client, $"api/getAllProduct{kind}Group"))["result"].Single(g => (string)g["GroupId"] == kind + "1")[list].Select(s => (string)s[code]));
                // The edit payload reuses Group and switches Mode to edit, replacing the codes
                // with S and XS.
                var edit = Group(kind + "1", "Smaller", "S", "XS");
                edit["Mode"] = "edit";
                // The update uses PUT rather than POST.
                Assert.Equal(HttpStatusCode.OK, (await ApiFixture.Send(client, HttpMethod.Put, $"api/updateProduct{kind}Group", edit)).status);
                // The by-id read sends the group id as a bare JSON string in the body of a GET.
                var read = await Get(client, $"api/getProduct{kind}GroupById", new JValue(kind + "1"));
                Assert.Equal("Smaller", (string)read["result"]["GroupName"]);
                Assert.Equal(new[] { "S", "XS" }, read["result"][list].Select(s => (string)s[code]));
                // Deleting one code takes GroupId and the code in a JSON object, and one code is
                // left afterwards.
                Assert.Equal("ok", (string)(await ApiFixture.Send(client, HttpMethod.Delete, $"api/deleteProduct{kind}", new JObject { ["GroupId"] = kind + "1", [code] = "XS" })).body["status"]);
                Assert.Single((await Get(client, $"api/getProduct{kind}GroupById", new JValue(kind + "1")))["result"][list]);
                // Group deletion takes a bare id; deleting Size2 or Volume2 again answers 400 with
                // "Size group not found" or "Volume group not found".
                Assert.Equal("ok", (string)(await ApiFixture.Send(client, HttpMethod.Delete, $"api/deleteProduct{kind}Group", new JValue(kind + "2"))).body["status"]);
                var gone = await ApiFixture.Send(client, HttpMethod.Delete, $"api/deleteProduct{kind}Group", new JValue(kind + "2"));
                Assert.Equal((HttpStatusCode.BadRequest, kind + " group not found"), (gone.status, (string)gone.body));
            }
        }

        [Fact]
        public async Task ProductTypes()
        {
            var client = await _api.SignIn();
            await Post(client, "api/savePType", new { mode = "add", data = new { PTYPENAME = "PT Goods", STATUS = 1 } });
            // result2 holds the new PTYPEID, which the edit uses.
            int id = (int)(await Post(client, "api/savePType", new { mode = "add", data = new { PTYPENAME = "PT Service", STATUS = 1 } }))["result2"];
            await Post(client, "api/savePType", new { mode = "edit", data = new { PTYPEID = id, PTYPENAME = "PT Services" } });
            // Null names are skipped before StartsWith so that rows without a name do not throw;
            // only the two PT rows, in list order, are compared.
            Assert.Equal(new[] { "PT Goods", "PT Services" }, (await Get(client, "api/getPTypeList")).Select(p => (string)p["PTYPENAME"]).Where(n => n != null && n.StartsWith("PT ")));
        }
    }
}
