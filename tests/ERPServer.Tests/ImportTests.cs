/*
 * Drives the server's import routes end to end through a signed-in client, building each upload in
 * memory as a workbook, a .csv or JSON rows. Each test checks the answer, then the refused-row
 * lists and downloads, and finally the rows read straight from the company or master database with
 * Dapper. Refused rows are kept by the server between requests, so reading an error list only
 * makes sense after the import that filled it. Some tests therefore first delete the folders where
 * earlier runs left refused rows. Names and codes carry a test-specific tag such as Import28, so
 * database checks by name or LIKE pattern find only that test's rows.
 */
using System.Data.SqlClient;
using System.Net;
using System.Text;
using ClosedXML.Excel;
using Dapper;
using Newtonsoft.Json;
using Newtonsoft.Json.Linq;
using Xunit;

namespace ERPServer.Tests
{
    /// <summary>
    /// Imports from Excel: masters and customers from a workbook or .csv with their refused rows
    /// and corrections, import settings and samples, the catalogue from a .csv, margins, schemes,
    /// files and voucher lines.
    /// </summary>
    [Collection("api")]
    public class ImportTests
    {
        /// <summary>
        /// Fixture shared by every class in the "api" collection; xUnit runs those classes one
        /// after another, which matters because they share one server and database.
        /// </summary>
        private readonly ApiFixture _api;

        public ImportTests(ApiFixture api)
        {
            _api = api;
        }

        /// <summary>
        /// Builds the multipart body the import routes read. The bytes go in a part named "file"
        /// under the given file name, whose extension the server checks. When data is given, it is
        /// added as a text part named "data", as saveSchemeFromExcelNew needs for its SAP and state
        /// lists.
        /// </summary>
        private static MultipartFormDataContent Upload(string fileName, byte[] content, string data = null)
        {
            var form = new MultipartFormDataContent { { new ByteArrayContent(content), "file", fileName } };
            if (data != null)
                form.Add(new StringContent(data), "data");
            return form;
        }

        /// <summary>
        /// Writes the rows into a new sheet and returns the saved .xlsx bytes; rows[0] is the
        /// header. Cells are 1-based, so rows[r][c] lands in sheet row r + 1, column c + 1:
        /// rows[1][0] becomes cell A2. Every value is written as text.
        /// </summary>
        private static byte[] Workbook(params string[][] rows)
        {
            using var workbook = new XLWorkbook();
            var sheet = workbook.Worksheets.Add("Sheet1");
            for (int r = 0; r < rows.Length; r++)
                for (int c = 0; c < rows[r].Length; c++)
                    sheet.Cell(r + 1, c + 1).Value = rows[r][c];
            using var stream = new MemoryStream();
            workbook.SaveAs(stream);
            return stream.ToArray();
        }

        /// <summary>
        /// Reads the raw body, for routes that answer with a bare message rather than JSON.
        /// </summary>
        private static Task<string> Text(HttpResponseMessage response) => response.Content.ReadAsStringAsync();

        /// <summary>
        /// Serialises the body with Json.NET and sends it as UTF-8 JSON.
        /// </summary>
        private static StringContent Json(object body) => new StringContent(JsonConvert.SerializeObject(body), Encoding.UTF8, "application/json");

        /// <summary>Takes away the refused rows that an earlier run kept in these folders.</summary>
        private static void NoErrorsKept(params string[] folders)
        {
            // Folders are resolved under wwwroot in the test process's working directory, and
            // folders that don't exist are skipped. Each existing one is deleted with all its
            // contents, so the error lists read later hold only the rows refused in this test.
            foreach (string folder in folders.Select(f => Path.Combine(Directory.GetCurrentDirectory(), "wwwroot", f)).Where(Directory.Exists))
                Directory.Delete(folder, true);
        }

        [Fact]
        public async Task CustomersFromWorkbookAndCsv()
        {
            var client = await _api.SignIn();
            // The third row has an empty ACNAME, so it is the one expected to be refused while
            // PA2801 is saved.
            var file = Workbook(new[] { "ACID", "ACNAME", "MOBILE" }, new[] { "PA2801", "Import28 Customer", "9800000028" }, new[] { "PA2802", "", "9800000029" });
            var saved = await ApiFixture.Read(await client.PostAsync("api/masterImport2/Customer Master", Upload("customers.xlsx", file)));
            Assert.Equal("ok", (string)saved["status"]);

            var errors = await ApiFixture.Read(await client.GetAsync("api/masterImportErrorList2/Customer Master"));
            // Assert.Single requires exactly one refused row. That row keeps its own columns plus
            // an ERROR column naming the missing field.
            var refused = Assert.Single(errors["result"]);
            Assert.Equal("PA2802", (string)refused["ACID"]);
            Assert.Equal("ACNAME is required", (string)refused["ERROR"]);

            // The correction resends the refused row with ACNAME filled in, and with the ERROR
            // column as the list returned it, to be saved under the same ACID.
            var corrected = await ApiFixture.Read(await client.PostAsync("api/masterImportCorrection/Customer Master", Json(new[] { new { ACID = "PA2802", ACNAME = "Import28 Corrected", MOBILE = "9800000029", ERROR = "ACNAME is required" } })));
            Assert.Equal("ok", (string)corrected["status"]);

            // A supplier from a .csv through its own route gets the next supplier code.
            var csv = Encoding.UTF8.GetBytes("ACNAME,ADDRESS\n\"Import28 Supplier, Ltd\",Kathmandu\n");
            // The quoted supplier name holds a comma, so the saved name checked at the end also
            // shows the .csv reader keeps quoted fields whole. An empty error list means no row
            // was refused.
            Assert.Equal("ok", (string)(await ApiFixture.Read(await client.PostAsync("api/Supplierimport", Upload("suppliers.csv", csv))))["status"]);
            Assert.Empty(await ApiFixture.Read(await client.GetAsync("api/supplierimporterrorlist")));

            // A vertical mapping changes existing accounts and refuses unknown ones.
            var mapping = Encoding.UTF8.GetBytes("ACID,CLASSIFICATION\nPA2801,Gold28\nPA2899,Silver28\n");
            // PA2801 exists from the workbook above and gets CLASSIFICATION Gold28. PA2899 was
            // never created, so it is the single refused row.
            Assert.Equal("ok", (string)(await ApiFixture.Read(await client.PostAsync("api/VerticalMappingimport", Upload("mapping.csv", mapping))))["status"]);
            Assert.Equal("ACID PA2899 not found", (string)Assert.Single(await ApiFixture.Read(await client.GetAsync("api/VerticalMappingerrorlist")))["ERROR"]);

            // Masters by name from JSON rows; brands from a workbook, the refused ones downloadable.
            Assert.Equal("ok", (string)(await ApiFixture.Read(await client.PostAsync("api/masterImportJson/State Master", Json(new[] { new { StateCode = "S28", StateName = "Import28 State" } }))))["status"]);
            // The second brand has no name and is refused. The downloaded error workbook has a
            // header in row 1, so the refused code sits in cell A2.
            var brands = Workbook(new[] { "BRANDCODE", "BrandName" }, new[] { "B2801", "Import28 Brand" }, new[] { "B2802", "" });
            Assert.Equal("ok", (string)(await ApiFixture.Read(await client.PostAsync("api/masterImport2/Brand Master", Upload("brands.xlsx", brands))))["status"]);
            // The download is an .xlsx stream, opened directly with ClosedXML.
            var status = await client.GetAsync("api/downloadExcelErrorStatus/Brand Master");
            using (var workbook = new XLWorkbook(await status.Content.ReadAsStreamAsync()))
                Assert.Equal("B2802", workbook.Worksheets.First().Cell(2, 1).GetString());

            // Direct reads of the company database confirm what the routes only answered "ok" for.
            using var con = new SqlConnection(_api.CompanyConnectionString);
            Assert.Equal("Gold28", con.ExecuteScalar<string>("SELECT CLASSIFICATION FROM RMD_ACLIST WHERE ACID = 'PA2801'"));
            Assert.Equal("Import28 State", con.ExecuteScalar<string>("SELECT StateName FROM STATE WHERE StateCode = 'S28'"));
            // The brand import is expected to fill TYPE with "Brand", although the workbook has no
            // such column.
            Assert.Equal("Brand", con.ExecuteScalar<string>("SELECT TYPE FROM BRAND WHERE BrandId = 'B2801'"));
            // Every name from this test starts with Import28, so one LIKE query gathers the two
            // customers and the supplier. PTYPE is C for customers and V for suppliers.
            var names = con.Query<(string ACID, string ACNAME, string PTYPE)>("SELECT ACID, ACNAME, PTYPE FROM RMD_ACLIST WHERE ACNAME LIKE 'Import28%'").ToList();
            Assert.Contains(("PA2801", "Import28 Customer", "C"), names);
            Assert.Contains(("PA2802", "Import28 Corrected", "C"), names);
            // The supplier code is generated by the server, so only its PAV prefix is checked.
            Assert.Contains(names, n => n.ACNAME == "Import28 Supplier, Ltd" && n.PTYPE == "V" && n.ACID.StartsWith("PAV"));
        }

        [Fact]
        public async Task MasterImportErrors()
        {
            var client = await _api.SignIn();
            // The .pdf extension is refused with a message naming the csv format; the body is a
            // single byte.
            Assert.Equal("Invalid File. File should be in csv format", await Text(await client.PostAsync("api/masterImport2/Customer Master", Upload("customers.pdf", new byte[] { 1 }))));
            // A multipart body with no part named "file" gets this message instead.
            Assert.Equal("Please select file", await Text(await client.PostAsync("api/masterImport2/Customer Master", new MultipartFormDataContent { { new StringContent("x"), "note" } })));
            // An import name the server has no master for answers 400, even with a well-formed
            // .csv.
            Assert.Equal(HttpStatusCode.BadRequest, (await client.PostAsync("api/masterImport2/Nothing Master", Upload("a.csv", Encoding.UTF8.GetBytes("A\n1\n")))).StatusCode);
            // insertMargins words its missing-file answer differently from the master import.
            Assert.Equal("file not selected", await Text(await client.PostAsync("api/insertMargins", new MultipartFormDataContent { { new StringContent("x"), "note" } })));
            // The JSON literal null as the body gives 400 with a JSON string message, read back
            // through ApiFixture.Read.
            var noVoucher = await client.PostAsync("api/getRequisitionVoucher", new StringContent("null", Encoding.UTF8, "application/json"));
            Assert.Equal(HttpStatusCode.BadRequest, noVoucher.StatusCode);
            Assert.Equal("Invalid voucher", (string)await ApiFixture.Read(noVoucher));
            // An import name with no sample file answers 404 with a plain-text message.
            var sample = await client.GetAsync("api/downloadSampleExcelforMasterMigration?importName=Incentive Metrics Master");
            Assert.Equal(HttpStatusCode.NotFound, sample.StatusCode);
            Assert.Equal("Sample file not found.", await Text(sample));
        }

        [Fact]
        public async Task ImportSettingsAndSamples()
        {
            var client = await _api.SignIn();
            // Two column settings for one import name; ISMANDATORY 1 marks MCODE as required and 0
            // leaves QUANTITY optional.
            var rows = new[] { new { IMPORTNAME = "Outlet Master", COLUMNNAME = "MCODE", ISMANDATORY = 1 }, new { IMPORTNAME = "Outlet Master", COLUMNNAME = "QUANTITY", ISMANDATORY = 0 } };
            Assert.Equal("ok", (string)(await ApiFixture.Read(await client.PostAsync("api/saveConfig", Json(new { mode = "add", data = rows }))))["status"]);

            // The columns are expected back in the order they were saved.
            var config = await ApiFixture.Read(await client.GetAsync("api/getConfig/Outlet Master"));
            Assert.Equal(new[] { "MCODE", "QUANTITY" }, config.Select(c => (string)c["COLUMNNAME"]));
            Assert.Contains("Outlet Master", (await ApiFixture.Read(await client.GetAsync("api/getExcelConfigMasterList"))).Select(n => (string)n));
            // The .csv template is the configured column names on one line; Trim drops the
            // trailing line break.
            Assert.Equal("MCODE,QUANTITY", (await Text(await client.GetAsync("api/downloadCSV/Outlet Master"))).Trim());

            // The sample workbook lists the import's columns on a sheet named Outlet, with
            // QUANTITY in the second column of the header row.
            var sample = await client.GetAsync("api/downloadSampleExcelforMasterMigration?importName=Outlet Master");
            using (var workbook = new XLWorkbook(await sample.Content.ReadAsStreamAsync()))
                Assert.Equal("QUANTITY", workbook.Worksheet("Outlet").Cell(1, 2).GetString());
            // An import name with no settings answers 400.
            Assert.Equal(HttpStatusCode.BadRequest, (await client.GetAsync("api/downloadCSV/Import28 None")).StatusCode);
        }

        [Fact]
        public async Task CatalogueFromCsv()
        {
            var client = await _api.SignIn();
            // The 49 header columns the catalogue import reads; each data line must carry the same
            // number of fields.
            const string header = "PRODUCTS BRANDS,VERTICAL,DIVISIONS,Item name,Unicode Item Name,Manufacturer,Item alias,Product type,Phone,Weighable,Discount,Status,Item Short Name,Landing cost,MRP,Pur net,Packed price,Selling,ISBN,Yop,Author,Total pages,Expiry Date Format,Show online store,BEM %,GST Rate,HSN Code,Purchase Abatement,Sales Abatement,Purchase GST On,Sales GST On,Is Exempted,Tax Type,Image Upload,Item Open Type,Weight,Supplier,Store Pickup,Inclusive of tax,Batch/Expiry,Mfg Date,Digits after decimal,Item Preparation Status,Repack Conversion(in Grams),Description,Base UOM Volume,Base UOM,Sub UOM Volume,Sub UOM";
            // Builds a line that matches the header. Brand, vertical, division, item name, two
            // blanks and the alias fill columns 1 to 7. Eight blanks take columns 8 to 15, up to
            // MRP. Then 80 goes to Pur net, a blank to Packed price and 100 to Selling. Finally 31
            // blanks run to Sub UOM, giving 7 + 8 + 3 + 31 = 49 fields.
            string Line(string brand, string name, string alias) => string.Join(",", new[] { brand, "Vert28", "Div28", name, "", "", alias }.Concat(Enumerable.Repeat("", 8)).Append("80").Append("").Append("100").Concat(Enumerable.Repeat("", 31)));
            var csv = Encoding.UTF8.GetBytes(header + "\n" + Line("Brand28", "Import28 Tea", "I2801") + "\n" + Line("Brand28", "Import28 Coffee", "I2802") + "\n");
            var response = await client.PostAsync("api/SaveImportMenuitemFile", Upload("catalogue28.csv", csv));
            Assert.Equal(HttpStatusCode.OK, response.StatusCode);

            using var con = new SqlConnection(_api.CompanyConnectionString);
            // Both lines are first written to the raw dump table, found here by alias.
            Assert.Equal(2, con.ExecuteScalar<int>("SELECT COUNT(*) FROM MENUITEM_EXCEL_DUMP WHERE ItemAlias IN ('I2801', 'I2802')"));
            // The division, vertical and brand become groups (TYPE G) at levels 1, 2 and 3, so the
            // brand sits deepest and the items hang under it.
            var groups = con.Query<(string DESCA, int LEVELS)>("SELECT DESCA, LEVELS FROM MENUITEM WHERE TYPE = 'G' AND DESCA IN ('Div28', 'Vert28', 'Brand28')").ToList();
            Assert.Equal(new[] { ("Brand28", 3), ("Div28", 1), ("Vert28", 2) }, groups.OrderBy(g => g.DESCA));
            // The brand group's generated MCODE is the parent of both items (TYPE A). It is reused
            // below as PARENT for the workbook items.
            string brand = con.ExecuteScalar<string>("SELECT MCODE FROM MENUITEM WHERE TYPE = 'G' AND DESCA = 'Brand28'");
            Assert.Equal(new[] { "Import28 Coffee", "Import28 Tea" }, con.Query<string>("SELECT DESCA FROM MENUITEM WHERE TYPE = 'A' AND MENUCODE IN ('I2801', 'I2802') AND PARENT = @brand ORDER BY DESCA", new { brand }));

            // Items under a group, then their opening stock, status and expired stock, by masters' names.
            var items = Workbook(new[] { "DESCA", "PARENT", "MENUCODE" }, new[] { "Import28 Juice", brand, "I2803" }, new[] { "Import28 Orphan", "G2899", "I2804" });
            // I2804 names a parent group G2899 that doesn't exist, so one row is refused and
            // counted in result.refused.
            Assert.Equal(1, (int)(await ApiFixture.Read(await client.PostAsync("api/masterImport2/Product Master Hierarchy", Upload("items28.xlsx", items))))["result"]["refused"]);
            // The juice item's generated MCODE is what the stock, status and expiry files refer
            // to.
            string juice = con.ExecuteScalar<string>("SELECT MCODE FROM MENUITEM WHERE MENUCODE = 'I2803' AND PARENT = @brand", new { brand });
            // X2899 is not an item, so only one of the two rows is saved.
            var stock = Encoding.UTF8.GetBytes($"MCODE,QUANTITY\n{juice},12\nX2899,3\n");
            Assert.Equal(1, (int)(await ApiFixture.Read(await client.PostAsync("api/masterImport2/Opening Stocks", Upload("stock28.csv", stock))))["result"]["saved"]);
            Assert.Equal("Item X2899 not found", (string)Assert.Single(await ApiFixture.Read(await client.GetAsync("api/masterImportErrorList2/Opening Stocks")))["ERROR"]);
            // The status and expiry answers are not checked here; the database reads below confirm
            // both.
            await client.PostAsync("api/masterImport2/Product Status", Upload("status28.csv", Encoding.UTF8.GetBytes($"MCODE,DISCONTINUE\n{juice},1\n")));
            await client.PostAsync("api/masterImport2/ExpiredDamaged", Upload("expired28.csv", Encoding.UTF8.GetBytes($"MCODE,QUANTITY,TYPE\n{juice},2,Expired\n")));
            Assert.Equal(12m, con.ExecuteScalar<decimal>("SELECT QUANTITY FROM OPENINGSTOCK WHERE MCODE = @juice", new { juice }));
            Assert.Equal(1, con.ExecuteScalar<int>("SELECT DISCONTINUE FROM MENUITEM WHERE MCODE = @juice", new { juice }));
            Assert.Equal(2m, con.ExecuteScalar<decimal>("SELECT QUANTITY FROM EXPIREDDAMAGED WHERE MCODE = @juice", new { juice }));
        }
    
        [Fact]
        public async Task MarginsSchemesFilesAndVoucherLines()
        {
            var client = await _api.SignIn();
            // One margin row with an empty BatchCode; insertMargins wraps its status inside a
            // response object.
            var margins = Encoding.UTF8.GetBytes("Mcode,BatchCode,PartyType,MarginPercent,MarginType,ProductMarginType\nM2801,,Retailer28,12.5,Percent,Flat\n");
            var inserted = await ApiFixture.Read(await client.PostAsync("api/insertMargins", Upload("margins28.csv", margins)));
            Assert.Equal("ok", (string)inserted["response"]["status"]);
            // The update sends the same row with only the percent changed from 12.5 to 15, the
            // value the database check at the end expects.
            var updated = await ApiFixture.Read(await client.PostAsync("api/UpdateMargins", Upload("margins28.csv", Encoding.UTF8.GetBytes(Encoding.UTF8.GetString(margins).Replace("12.5", "15")))));
            Assert.Equal("ok", (string)updated["response"]["status"]);

            // A scheme row with three discounts and a date range. The same file is posted twice:
            // first alone, then with the SAP and state lists that link it to a party and an area.
            var schemes = Encoding.UTF8.GetBytes("MCODE,PRIMARYDISCOUNT,SECONDARYDISCOUNT,LIQUIDATIONDISCOUNT,FROMDATE,TODATE\nM2801,5,2,1,2025-08-20,2025-12-31\n");
            Assert.Equal("ok", (string)(await ApiFixture.Read(await client.PostAsync("api/InsertPrimarySecondarySchemes", Upload("schemes28.csv", schemes))))["status"]);
            // The data part carries one SAP link and one state, which become the party and area
            // rows checked in the master database.
            var data = JsonConvert.SerializeObject(new { selectedsapList = new[] { new { COMPANYID = "C001", SAPID = "SAP28" } }, selectedStateList = new[] { "State28" } });
            Assert.Equal("ok", (string)(await ApiFixture.Read(await client.PostAsync("api/saveSchemeFromExcelNew", Upload("schemes28.csv", schemes, data))))["status"]);
            // A scheme entered without a file for M2802, with no party but the same state, so
            // State28 ends up with two schemes.
            var manual = new { schemeList = new[] { new { MCODE = "M2802", PRIMARYDISCOUNT = 10, SECONDARYDISCOUNT = 4, LIQUIDATIONDISCOUNT = 2 } }, partySchemeList = new object[0], areaSchemeList = new[] { "State28" } };
            Assert.Equal("ok", (string)(await ApiFixture.Read(await client.PostAsync("api/saveSchemeManualNew", Json(manual))))["status"]);
            // Raises M2802's primary discount from 10 to 20. The master database then holds 0.2,
            // so the percent is stored divided by 100.
            var changed = Encoding.UTF8.GetBytes("MCODE,PRIMARYDISCOUNT,SECONDARYDISCOUNT,LIQUIDATIONDISCOUNT\nM2802,20,4,2\n");
            Assert.Equal("ok", (string)(await ApiFixture.Read(await client.PostAsync("api/UpdatePrimarySecondarySchemes", Upload("schemes28b.csv", changed))))["response"]["status"]);

            // The answer's result is the relative path the upload was saved under.
            var image = await ApiFixture.Read(await client.PostAsync("api/uploadFileMasterAnonymous", Upload("card28.png", new byte[] { 137, 80, 78, 71 })));
            Assert.Equal("ProductImage/card28.png", (string)image["result"]);
            // A name ending in .exe is refused with status errorValidation.
            Assert.Equal("errorValidation", (string)(await ApiFixture.Read(await client.PostAsync("api/uploadFileMasterAnonymous", Upload("card28.exe", new byte[] { 1 }))))["status"]);
            // The warranty row points at the path the upload just returned.
            var warranty = new { data = new { VCHRNO = "TI2801-MMX-82/83", MCODE = "M2801", SERIALNO = "SN28", IMAGEPATH = (string)image["result"] } };
            Assert.Equal("ok", (string)(await ApiFixture.Read(await client.PostAsync("api/uploadWarrantyImg", Json(warranty))))["status"]);

            // Item lines of a file matched to the catalogue (read only), and a voucher with its lines.
            var lines = await ApiFixture.Read(await client.PostAsync("api/importFileForTransaction2/TO", Upload("lines28.csv", Encoding.UTF8.GetBytes("MCODE,QUANTITY\nM001,2\n"))));
            Assert.Equal(900m, (decimal)Assert.Single(lines["result"]["prodList"])["AMOUNT"]);
            // An unknown code makes the whole file fail, with an answer that names the code.
            var unknown = await client.PostAsync("api/importFileForTransaction2/TO", Upload("lines28.csv", Encoding.UTF8.GetBytes("MCODE,QUANTITY\nX2899,2\n")));
            Assert.Equal("Items not found: X2899", (string)await ApiFixture.Read(unknown));
            var voucher = await ApiFixture.Read(await client.PostAsync("api/getRequisitionVoucher", Json(new { VCHRNO = "PI1-MMX-81/82" })));
            Assert.Equal("M001", (string)voucher["result"]["prodList"][0]["MCODE"]);
            // This route is a GET that reads its voucher from a JSON body, so the request is built
            // by hand for SendAsync. The answer is a workbook whose Error_Status sheet lists M001
            // in A2.
            var check = await client.SendAsync(new HttpRequestMessage(HttpMethod.Get, "api/getTransferOutPIWiseStockValidationExcelStatus") { Content = Json(new { VCHRNO = "PI1-MMX-81/82" }) });
            using (var workbook = new XLWorkbook(await check.Content.ReadAsStreamAsync()))
                Assert.Equal("M001", workbook.Worksheet("Error_Status").Cell(2, 1).GetString());
            Assert.Equal(HttpStatusCode.OK, (await client.GetAsync("api/WarehouseList")).StatusCode);

            using var con = new SqlConnection(_api.CompanyConnectionString);
            Assert.Equal(15.0, con.ExecuteScalar<double>("SELECT MARGINPERCENT FROM PRODUCT_MARGIN WHERE MCODE = 'M2801' AND PARTYTYPE = 'Retailer28'"));
            Assert.Equal("SN28", con.ExecuteScalar<string>("SELECT SERIALNO FROM WARRANTY_INFO WHERE VCHRNO = 'TI2801-MMX-82/83'"));
            // The master database is reached by swapping the database name in the company
            // connection string, which works only while that string contains ERPCompany.
            using var master = new SqlConnection(_api.CompanyConnectionString.Replace("ERPCompany", "ERPMaster"));
            Assert.Equal(0.2m, master.ExecuteScalar<decimal>("SELECT PRIMARYDISCOUNT FROM PRODUCT_SCHEME WHERE MCODE = 'M2802'"));
            // One area row comes from the Excel scheme for M2801 and one from the manual scheme
            // for M2802.
            Assert.Equal(2, master.ExecuteScalar<int>("SELECT COUNT(*) FROM PRODUCT_SCHEME S JOIN PRODUCT_SCHEME_AREA A ON A.SCHEMEID = S.SCHEMEID WHERE A.STATE = 'State28' AND S.MCODE IN ('M2801', 'M2802')"));
            Assert.Equal("SAP28", master.ExecuteScalar<string>("SELECT SAPID FROM PRODUCT_SCHEME_PARTY P JOIN PRODUCT_SCHEME S ON S.SCHEMEID = P.SCHEMEID WHERE S.MCODE = 'M2801'"));
        }

        [Fact]
        public async Task RefusedRowsInErrorListsAndDownloads()
        {
            // Clears the refused rows earlier runs kept for the three imports used here, so each
            // error list below can hold exactly one row.
            NoErrorsKept("ItemMaster", "OpeningStocks", "State Master");
            var client = await _api.SignIn();
            // Downloads an import's error workbook and returns cell A2, the first column of the
            // first refused row under the header.
            async Task<string> Downloaded(string importName)
            {
                var response = await client.GetAsync("api/downloadExcelErrorStatus/" + importName);
                Assert.Equal(HttpStatusCode.OK, response.StatusCode);
                using var workbook = new XLWorkbook(await response.Content.ReadAsStreamAsync());
                return workbook.Worksheets.First().Cell(2, 1).GetString();
            }

            // The only row names a parent group that doesn't exist.
            var items = Workbook(new[] { "DESCA", "PARENT" }, new[] { "Import34 Orphan", "G3499" });
            await client.PostAsync("api/masterImport2/Product Master Hierarchy", Upload("items34.xlsx", items));
            // Refused rows of the hierarchy import are listed under the name Product Master.
            var refused = Assert.Single((await ApiFixture.Read(await client.GetAsync("api/masterImportErrorList2/Product Master")))["result"]);
            Assert.Equal("Parent group G3499 not found", (string)refused["ERROR"]);
            Assert.Equal("Import34 Orphan", await Downloaded("Product Master"));

            await client.PostAsync("api/masterImport2/Opening Stocks", Upload("stock34.csv", Encoding.UTF8.GetBytes("MCODE,QUANTITY\nX3499,3\n")));
            Assert.Equal("X3499", await Downloaded("Opening Stocks"));

            // The JSON row has no StateName, which the check reports as required.
            await client.PostAsync("api/masterImportJson/State Master", Json(new[] { new { StateCode = "S34" } }));
            Assert.Equal("StateName is required", (string)Assert.Single(await ApiFixture.Read(await client.GetAsync("api/masterImportErrorList2/State Master")))["ERROR"]);
        }

        [Fact]
        public async Task MinQtyAndMaxQty()
        {
            // The folder name keeps the plain ampersand, while the routes below carry it encoded
            // as %26.
            NoErrorsKept("MinQty & MaxQty Update");
            var client = await _api.SignIn();
            // The correction route saves rows directly, counts them in result.saved, and accepts
            // the quantities as strings.
            var corrected = await ApiFixture.Read(await client.PostAsync("api/masterImportCorrection/MinQty %26 MaxQty Update", Json(new[] { new { MCODE = "M001", MINQTY = "2", MAXQTY = "20" } })));
            Assert.Equal(1, (int)corrected["result"]["saved"]);
            // A row with no matching MCODE is refused with the code in its message.
            await client.PostAsync("api/masterImportJson/MinQty %26 MaxQty Update", Json(new[] { new { MCODE = "X3498", MINQTY = "1" } }));
            Assert.Equal("MCODE X3498 not found", (string)Assert.Single(await ApiFixture.Read(await client.GetAsync("api/masterImportErrorList2/MinQty %26 MaxQty Update")))["ERROR"]);

            using var con = new SqlConnection(_api.CompanyConnectionString);
            // M001 now holds the corrected minimum and maximum, 2 and 20.
            Assert.Equal((2m, 20m), con.QuerySingle<(decimal, decimal)>("SELECT MINQTY, MAXQTY FROM MENUITEM WHERE MCODE = 'M001'"));
        }

        [Fact]
        public async Task BrandImportedTwice()
        {
            var client = await _api.SignIn();
            // The same BRANDCODE is imported twice with different names. Each run reports one
            // saved row and the table ends with the second name, so a repeated code updates the
            // brand instead of being refused.
            foreach (var name in new[] { "Import34 Brand", "Import34 Brand Renamed" })
            {
                var saved = await ApiFixture.Read(await client.PostAsync("api/masterImport2/Brand Master", Upload("brands34.xlsx", Workbook(new[] { "BRANDCODE", "BrandName" }, new[] { "B3401", name }))));
                Assert.Equal(1, (int)saved["result"]["saved"]);
            }
            using var con = new SqlConnection(_api.CompanyConnectionString);
            Assert.Equal("Import34 Brand Renamed", con.ExecuteScalar<string>("SELECT BrandName FROM BRAND WHERE BRANDCODE = 'B3401'"));
        }
    }
}
