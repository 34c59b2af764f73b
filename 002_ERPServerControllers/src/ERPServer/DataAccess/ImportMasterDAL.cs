/*
 * Reads uploaded spreadsheets into rows and writes them to the database: margins, warranty records
 * and voucher look-ups use the user's database, and schemes use the master database. Files are
 * read through Rows, which picks the Excel or CSV reader by the path's extension. Cells are
 * fetched through Text and Number, which match headers by trimmed, case-insensitive name and turn
 * blanks into null or zero. ReadExcelFormat lets its exceptions reach the caller. The other public
 * methods report exceptions through Error as a FunctionResponse with status "error", so callers
 * check status rather than catching. The class keeps no state beyond the static list of image
 * extensions.
 */
using Dapper;
using ERPServer.DataAccess.Helper.Extensions;
using ERPServer.Models;
using ERPServer.Models.Dto;
using ImsPosLibraryCore.Models;
using Microsoft.AspNetCore.Http;
using Newtonsoft.Json.Linq;
using System;
using System.Collections.Generic;
using System.Data;
using System.Data.SqlClient;
using System.Globalization;
using System.IO;
using System.Linq;
using System.Threading.Tasks;

namespace ERPServer.DataAccess
{
    /// <summary>
    /// Product margins (PRODUCT_MARGIN) and primary/secondary schemes (PRODUCT_SCHEME with the
    /// parties and areas given them, in the master database) from files, warranty card images
    /// (WARRANTY_INFO), item lines of a file matched to MENUITEM, and a voucher with its lines.
    /// </summary>
    public class ImportMasterDAL
    {
        /// <summary>
        /// Lower-case extensions accepted by CopyFile, which lowers the name's extension before the
        /// check, so "PHOTO.JPG" passes while a name with no extension does not.
        /// </summary>
        private static readonly string[] ImageTypes = { ".jpg", ".jpeg", ".png", ".gif", ".bmp", ".webp" };

        /// <summary>The rows of the file (.xlsx, else .csv), headed by ProductMargin's fields.</summary>
        public List<ProductMargin> ReadExcelFormat(string filePath, IFormFile file)
        {
            // Rows whose Mcode cell is blank, or whose file has no Mcode header, are dropped after
            // mapping. A blank MarginPercent becomes 0, while text that decimal.Parse rejects
            // throws, and this method has no catch, so that exception reaches the caller.
            return Rows(filePath).Select(r => new ProductMargin
            {
                Mcode = Text(r, "Mcode"),
                BatchCode = Text(r, "BatchCode"),
                PartyType = Text(r, "PartyType"),
                MarginPercent = (double)Number(r, "MarginPercent"),
                MarginType = Text(r, "MarginType"),
                ProductMarginType = Text(r, "ProductMarginType"),
            }).Where(m => !string.IsNullOrEmpty(m.Mcode)).ToList();
        }

        /// <summary>
        /// Dapper runs the INSERT once per element of margins and returns the summed count, so 40
        /// margins give "40 margins saved". No transaction is used, so rows inserted before a
        /// failing one stay in the table.
        /// </summary>
        public FunctionResponse InsertProductMargin(List<ProductMargin> margins, ConnectingUser user, string filePath)
        {
            try
            {
                using (var con = new SqlConnection(user.userConnectionString))
                {
                    int rows = con.Execute("INSERT INTO [dbo].[PRODUCT_MARGIN] ([MCODE], [BATCHCODE], [PARTYTYPE], [MARGINPERCENT], [MARGINTYPE], [PRODUCTMARGINTYPE]) VALUES (@Mcode, @BatchCode, @PartyType, @MarginPercent, @MarginType, @ProductMarginType)", margins);
                    return new FunctionResponse { status = "ok", result = rows + " margins saved" };
                }
            }
            catch (Exception ex)
            {
                return Error(ex);
            }
        }

        /// <summary>
        /// Changes the margin of each row's item, batch and party type.
        /// </summary>
        public async Task<FunctionResponse> UpdateProductMargin(List<ProductMargin> margins, ConnectingUser user)
        {
            try
            {
                using (var con = new SqlConnection(user.userConnectionString))
                {
                    // ISNULL on both sides lets a blank or null BatchCode or PartyType match a
                    // stored NULL or empty string, so a file row with no batch updates the item's
                    // batchless margin. One row can change several stored rows, and all of them
                    // are counted in the result.
                    int rows = await con.ExecuteAsync("UPDATE [dbo].[PRODUCT_MARGIN] SET [MARGINPERCENT] = @MarginPercent, [MARGINTYPE] = @MarginType, [PRODUCTMARGINTYPE] = @ProductMarginType WHERE [MCODE] = @Mcode AND ISNULL([BATCHCODE], '') = ISNULL(@BatchCode, '') AND ISNULL([PARTYTYPE], '') = ISNULL(@PartyType, '')", margins);
                    return new FunctionResponse { status = "ok", result = rows + " margins changed" };
                }
            }
            catch (Exception ex)
            {
                return Error(ex);
            }
        }

        /// <summary>
        /// Adds the schemes of the file (MCODE, PRIMARYDISCOUNT, SECONDARYDISCOUNT,
        /// LIQUIDATIONDISCOUNT in percent, FROMDATE, TODATE) for every party and area.
        /// </summary>
        public Task<FunctionResponse> ReadSchemesExcelFormat(string filePath, ConnectingUser user, IFormFile file)
        {
            // Runs the synchronous import on a thread-pool thread with empty party and area lists,
            // so the schemes are inserted without any PRODUCT_SCHEME_PARTY or PRODUCT_SCHEME_AREA
            // rows.
            return Task.Run(() => ConvertFileToList(filePath, new List<mainCompanyModel>(), new List<string>(), user));
        }

        /// <summary>
        /// Changes the discounts and dates of the items' schemes to those of the file.
        /// </summary>
        public FunctionResponse ReadSchemeExcelFormat(string filePath, ConnectingUser user)
        {
            try
            {
                var schemes = Schemes(filePath);
                using (var con = new SqlConnection(user.MasterDBConnectionString))
                {
                    // Matches on MCODE alone, so every scheme of that item takes the file's
                    // discounts. A blank FROMDATE or TODATE arrives as null, and ISNULL then keeps
                    // the stored date. Rows are updated one by one with no transaction.
                    int rows = con.Execute("UPDATE [dbo].[PRODUCT_SCHEME] SET [PRIMARYDISCOUNT] = @PRIMARYDISCOUNT, [SECONDARYDISCOUNT] = @SECONDARYDISCOUNT, [LIQUIDATIONDISCOUNT] = @LIQUIDATIONDISCOUNT, [FROMDATE] = ISNULL(@FROMDATE, [FROMDATE]), [TODATE] = ISNULL(@TODATE, [TODATE]) WHERE [MCODE] = @MCODE", schemes);
                    return new FunctionResponse { status = "ok", result = rows + " schemes changed" };
                }
            }
            catch (Exception ex)
            {
                return Error(ex);
            }
        }

        public FunctionResponse ConvertFileToList(string filePath, List<mainCompanyModel> parties, List<string> states, ConnectingUser user)
        {
            try
            {
                var schemes = Schemes(filePath);
                // An empty file, or one whose MCODE cells are all blank, ends here before any
                // connection is opened.
                if (schemes.Count == 0)
                    return new FunctionResponse { status = "error", result = "No scheme in the file", message = "No scheme in the file" };
                return insertProductScheme(parties, states, schemes, user.MasterDBConnectionString);
            }
            catch (Exception ex)
            {
                return Error(ex);
            }
        }

        /// <summary>
        /// Adds each scheme with the parties and the areas (states) it is given to, in one
        /// transaction.
        /// </summary>
        public FunctionResponse insertProductScheme(List<mainCompanyModel> parties, List<string> states, List<productSchemeModel> schemes, string connectionString)
        {
            try
            {
                using (var con = new SqlConnection(connectionString))
                {
                    con.Open();
                    using (var tran = con.BeginTransaction())
                    {
                        var ids = new List<int>();
                        // Null lists are treated as empty. For 2 schemes, 3 parties and 4 states
                        // this issues 2 scheme inserts, 6 party inserts and 8 area inserts, each
                        // linked to its scheme by the new identity.
                        foreach (var scheme in schemes ?? new List<productSchemeModel>())
                        {
                            // SELECT SCOPE_IDENTITY() in the same batch returns the identity made
                            // by this insert, which Dapper converts to int. Every command passes
                            // tran because the connection has a local transaction open.
                            int id = con.ExecuteScalar<int>("INSERT INTO [dbo].[PRODUCT_SCHEME] ([MCODE], [PRIMARYDISCOUNT], [SECONDARYDISCOUNT], [LIQUIDATIONDISCOUNT], [FROMDATE], [TODATE], [EDATE]) VALUES (@MCODE, @PRIMARYDISCOUNT, @SECONDARYDISCOUNT, @LIQUIDATIONDISCOUNT, @FROMDATE, @TODATE, GETDATE()); SELECT SCOPE_IDENTITY()", scheme, tran);
                            ids.Add(id);
                            foreach (var party in parties ?? new List<mainCompanyModel>())
                                con.Execute("INSERT INTO [dbo].[PRODUCT_SCHEME_PARTY] ([SCHEMEID], [COMPANYID], [SAPID]) VALUES (@id, @COMPANYID, @SAPID)", new { id, party.COMPANYID, party.SAPID }, tran);
                            foreach (var state in states ?? new List<string>())
                                con.Execute("INSERT INTO [dbo].[PRODUCT_SCHEME_AREA] ([SCHEMEID], [STATE]) VALUES (@id, @state)", new { id, state }, tran);
                        }
                        // Commit comes only after every insert. An exception before this point
                        // leaves the transaction uncommitted, and disposing it rolls all inserts
                        // back, so a file is saved whole or not at all.
                        tran.Commit();
                        // result carries the new scheme ids in file order.
                        return new FunctionResponse { status = "ok", result = ids, message = ids.Count + " schemes saved" };
                    }
                }
            }
            catch (Exception ex)
            {
                return Error(ex);
            }
        }

        /// <summary>
        /// Keeps an image in wwwroot/&lt;folder&gt;; another kind of file answers "errorValidation".
        /// </summary>
        public async Task<FunctionResponse> CopyFile(IFormFile file, string folderName, string fileName)
        {
            try
            {
                // Only the extension of fileName is checked, not the uploaded content.
                if (!ImageTypes.Contains(Path.GetExtension(fileName).ToLower()))
                    return new FunctionResponse { status = "errorValidation", result = "Only images can be uploaded", message = "Only images can be uploaded" };
                string folder = Path.Combine(Directory.GetCurrentDirectory(), "wwwroot", folderName);
                Directory.CreateDirectory(folder);
                // Path.GetFileName drops any folder part of fileName, so the file lands directly
                // in the folder. FileMode.Create overwrites an existing file of the same name.
                using (var stream = new FileStream(Path.Combine(folder, Path.GetFileName(fileName)), FileMode.Create))
                    await file.CopyToAsync(stream);
                // The answer is a path relative to wwwroot: folderName "cards" and fileName
                // "card.png" give "cards/card.png".
                return new FunctionResponse { status = "ok", result = folderName + "/" + Path.GetFileName(fileName) };
            }
            catch (Exception ex)
            {
                return Error(ex);
            }
        }

        public async Task<FunctionResponse> insertWarrantyInfo(FunctionRequest<warrantyInfoImg> request, ConnectingUser user)
        {
            try
            {
                var info = request?.data;
                // VCHRNO and IMAGEPATH are required. MCODE and SERIALNO may be null and are then
                // inserted as NULL.
                if (info == null || string.IsNullOrEmpty(info.VCHRNO) || string.IsNullOrEmpty(info.IMAGEPATH))
                    return new FunctionResponse { status = "error", result = "Voucher and image are required" };
                using (var con = new SqlConnection(user.userConnectionString))
                {
                    await con.ExecuteAsync("INSERT INTO [dbo].[WARRANTY_INFO] ([VCHRNO], [MCODE], [SERIALNO], [IMAGEPATH], [EDATE]) VALUES (@VCHRNO, @MCODE, @SERIALNO, @IMAGEPATH, GETDATE())", info);
                    return new FunctionResponse { status = "ok", result = "Warranty saved" };
                }
            }
            catch (Exception ex)
            {
                return Error(ex);
            }
        }

        /// <summary>
        /// The item lines of a file (MCODE, or MENUCODE or BARCODE; QUANTITY; RATE, else the item's
        /// RATE_A) for a voucher of the prefix, each matched to its MENUITEM row; lines that
        /// match no item answer "error" with their codes.
        /// </summary>
        public async Task<FunctionResponse> ProcessImportFileForTransaction(ConnectingUser user, IFormFile file, string prefix, string extension)
        {
            try
            {
                string folder = Path.Combine(Directory.GetCurrentDirectory(), "wwwroot", "TransactionImport");
                Directory.CreateDirectory(folder);
                // The upload is kept under wwwroot/TransactionImport as prefix-name, overwriting
                // an earlier upload with the same prefix and name. It is then read back from disk
                // by this path, whose extension picks the reader.
                string path = Path.Combine(folder, prefix + "-" + Path.GetFileName(file.FileName));
                using (var stream = new FileStream(path, FileMode.Create))
                    await file.CopyToAsync(stream);
                var lines = new List<object>();
                var missing = new List<string>();
                using (var con = new SqlConnection(user.userConnectionString))
                {
                    foreach (var row in Rows(path))
                    {
                        // The first non-blank of MCODE, MENUCODE and BARCODE becomes the code. A
                        // row with none of them is skipped without being reported.
                        string code = Text(row, "MCODE") ?? Text(row, "MENUCODE") ?? Text(row, "BARCODE");
                        if (code == null)
                            continue;
                        // One query runs per row. The code may match any of the three columns of a
                        // type 'A' item, and if several items match, the first row returned is
                        // used.
                        var item = await con.QueryFirstOrDefaultAsync("SELECT [MCODE], [MENUCODE], [DESCA], [BASEUNIT], [RATE_A], [MRP] FROM [dbo].[MENUITEM] WHERE [TYPE] = 'A' AND ([MCODE] = @code OR [MENUCODE] = @code OR [BARCODE] = @code)", new { code });
                        // Unmatched codes are collected and the loop continues, so the error
                        // answer lists every unknown code in the file, not only the first.
                        if (item == null)
                        {
                            missing.Add(code);
                            continue;
                        }
                        decimal quantity = Number(row, "QUANTITY");
                        // A blank RATE cell takes the item's RATE_A, or 0 when that is NULL, and a
                        // blank QUANTITY is 0. With QUANTITY 3 and RATE 12.5, AMOUNT is 37.5.
                        decimal rate = Text(row, "RATE") == null ? (decimal)(item.RATE_A ?? 0m) : Number(row, "RATE");
                        lines.Add(new { item.MCODE, item.MENUCODE, item.DESCA, UNIT = item.BASEUNIT, item.MRP, QUANTITY = quantity, RATE = rate, AMOUNT = quantity * rate, BATCH = Text(row, "BATCH") });
                    }
                }
                // A single unmatched code discards all matched lines and makes the whole answer an
                // error.
                if (missing.Count > 0)
                    return new FunctionResponse { status = "error", result = "Items not found: " + string.Join(", ", missing) };
                return new FunctionResponse { status = "ok", result = new { prefix, prodList = lines } };
            }
            catch (Exception ex)
            {
                return Error(ex);
            }
        }

        /// <summary>
        /// The voucher { VCHRNO } (TRNMAIN) with its lines (TRNPROD) and their items' names.
        /// </summary>
        public async Task<FunctionResponse> getRequisitionVoucherAsync(ConnectingUser user, object voucherObj)
        {
            try
            {
                var voucher = JObject.FromObject(voucherObj);
                // The voucher number is sought at the top as VCHRNO, then as vchrno, then inside
                // data. If none is present, vchrno is null, the query finds nothing, and the
                // answer is a not-found error.
                string vchrno = (string)(voucher["VCHRNO"] ?? voucher["vchrno"] ?? voucher["data"]?["VCHRNO"]);
                using (var con = new SqlConnection(user.userConnectionString))
                {
                    var header = await con.QueryFirstOrDefaultAsync("SELECT * FROM [dbo].[TRNMAIN] WHERE [VCHRNO] = @vchrno", new { vchrno });
                    if (header == null)
                        return new FunctionResponse { status = "error", result = "Voucher " + vchrno + " not found" };
                    // The LEFT JOIN keeps lines whose MCODE has no MENUITEM row, with DESCA and
                    // MENUCODE null.
                    var lines = await con.QueryAsync("SELECT P.*, M.[DESCA], M.[MENUCODE] FROM [dbo].[TRNPROD] P LEFT JOIN [dbo].[MENUITEM] M ON M.[MCODE] = P.[MCODE] WHERE P.[VCHRNO] = @vchrno", new { vchrno });
                    return new FunctionResponse { status = "ok", result = new { header, prodList = lines } };
                }
            }
            catch (Exception ex)
            {
                return Error(ex);
            }
        }

        /// <summary>Scheme rows of a file; the discounts, given in percent, as fractions.</summary>
        private static List<productSchemeModel> Schemes(string filePath)
        {
            // Rows with a blank MCODE are skipped. Percent cells become fractions, so 12.5 is
            // stored as 0.125. Blank discounts become 0 and blank dates null, while a date
            // DateTime.Parse cannot read throws to the caller's catch.
            return Rows(filePath).Where(r => Text(r, "MCODE") != null).Select(r => new productSchemeModel
            {
                MCODE = Text(r, "MCODE"),
                PRIMARYDISCOUNT = Number(r, "PRIMARYDISCOUNT") / 100,
                SECONDARYDISCOUNT = Number(r, "SECONDARYDISCOUNT") / 100,
                LIQUIDATIONDISCOUNT = Number(r, "LIQUIDATIONDISCOUNT") / 100,
                FROMDATE = Text(r, "FROMDATE") is string f ? DateTime.Parse(f, CultureInfo.InvariantCulture) : null,
                TODATE = Text(r, "TODATE") is string t ? DateTime.Parse(t, CultureInfo.InvariantCulture) : null,
            }).ToList();
        }

        private static List<DataRow> Rows(string filePath)
        {
            // An .xlsx path in any letter case goes to the Excel reader, whose task is waited on
            // synchronously; every other extension is read as CSV.
            var table = Path.GetExtension(filePath).ToLower() == ".xlsx" ? filePath.ReadFromExcelToDataTableAsync().Result : ImportFileHelperDAL.ReadCsv(filePath);
            return table.Rows.Cast<DataRow>().ToList();
        }

        private static string Text(DataRow row, string column)
        {
            // Headers are compared trimmed and case-insensitively, so " mcode " matches "MCODE". A
            // missing column gives null, just as a blank cell does.
            var name = row.Table.Columns.Cast<DataColumn>().FirstOrDefault(c => c.ColumnName.Trim().Equals(column, StringComparison.OrdinalIgnoreCase));
            string text = name == null ? null : row[name]?.ToString().Trim();
            return string.IsNullOrEmpty(text) ? null : text;
        }

        private static decimal Number(DataRow row, string column)
        {
            // A blank or missing cell is 0. Other text is parsed with the invariant culture, so
            // "12.5" is 12.5 whatever the server's locale, and text that cannot be parsed throws.
            return Text(row, column) is string text ? decimal.Parse(text, CultureInfo.InvariantCulture) : 0m;
        }

        private static FunctionResponse Error(Exception ex)
        {
            // GetBaseException gives the innermost exception, so a wrapped SqlException still
            // shows its own message. The same text fills both result and message.
            string message = ex.GetBaseException().Message;
            return new FunctionResponse { status = "error", result = message, message = message };
        }
    }
}
