/*
 * Imports master-data rows from an uploaded spreadsheet or from JSON into the signed-in user's
 * company database, one row at a time, and records the rows that fail. Each public entry point
 * picks a folder, an error-file name and a SaveRow delegate (from Party, For or an inline lambda),
 * then hands off to FromFile or FromJson. Both of these turn the input into a DataTable and call
 * Import. Import opens one connection, reduces each row to its non-blank, identifier-like columns
 * and calls the delegate. It keeps a copy of each refused row with its message and rewrites the
 * error file afterwards. Upsert is the shared writer behind most delegates, and ReadErrors reads
 * the error file back for the two error-list methods.
 */
using ClosedXML.Excel;
using Dapper;
using ERPServer.DataAccess.Helper.Extensions;
using ImsPosLibraryCore.BusinessModels;
using ImsPosLibraryCore.DataAccessLayer;
using ImsPosLibraryCore.Models;
using Microsoft.AspNetCore.Http;
using Newtonsoft.Json;
using Newtonsoft.Json.Linq;
using System;
using System.Collections.Generic;
using System.Data;
using System.Data.SqlClient;
using System.IO;
using System.Linq;
using System.Text;
using System.Text.RegularExpressions;
using System.Threading.Tasks;

namespace ERPServer.DataAccess
{
    /// <summary>
    /// Master imports from a file (.xlsx, .csv or .txt headed by the table's column names) or from
    /// JSON rows: each row whose columns pass is saved (added, or changed where its key exists);
    /// the refused rows, with an ERROR column, are kept per company in
    /// wwwroot/&lt;folder&gt;/&lt;COMPANYID&gt;-&lt;file name&gt; (.xlsx or .csv as the name says; names
    /// parted by '|' keep them in each), where the error lists read them back.
    /// </summary>
    public class ImportFileHelperDAL
    {
        /// <summary>
        /// Import adds this column to refused rows and never passes an incoming column of exactly
        /// this name to the save delegate, so a re-uploaded error file does not store its old
        /// messages.
        /// </summary>
        private const string ErrorColumn = "ERROR";

        /// <summary>How one row is saved: null when saved, else why it is refused.</summary>
        private delegate Task<string> SaveRow(SqlConnection con, Dictionary<string, object> values);

        public Task<FunctionResponse> CustomerLoadAndSaveCSV(IFormFile file, string fileName, string folderName, string companyId, ConnectingUser user, string importName)
        {
            // The folder name chooses the party type: a folder containing "Supplier" (any case)
            // saves suppliers, any other saves customers; the refused rows go to
            // <COMPANYID>-<fileName> in that folder.
            return FromFile(file, user, folderName, fileName, Party(folderName, companyId));
        }

        public Task<FunctionResponse> CustomerLoadJSONAndSaveCSV(string json, string fileName, string folderName, string companyId, ConnectingUser user)
        {
            return FromJson(json, user, folderName, fileName, Party(folderName, companyId));
        }

        public Task<FunctionResponse> SupplierLoadJSONAndSaveCSV(string json, string fileName, string folderName, string companyId, ConnectingUser user)
        {
            // Unlike the customer entry points, this one always saves suppliers, whatever
            // folderName holds.
            return FromJson(json, user, folderName, fileName, Party("Supplier", companyId));
        }

        /// <summary>
        /// Changes the columns that the rows give of existing accounts (RMD_ACLIST, by ACID).
        /// </summary>
        public Task<FunctionResponse> VerticalMappingLoadAndSaveCSV(IFormFile file, string fileName, string folderName, string companyId, ConnectingUser user)
        {
            // With no defaults, Upsert only updates, so a row without a matching ACID is refused;
            // a row with no ACID at all gets the message "ACID  not found" (the null key value
            // leaves two spaces).
            return FromFile(file, user, folderName, fileName, (con, v) => Upsert(con, "RMD_ACLIST", "ACID", v, null));
        }

        /// <summary>
        /// Brands, categories, sub categories and variants: rows of BRAND of the level that the
        /// import names; the refused ones kept as &lt;COMPANYID&gt;-&lt;importName&gt;.xlsx.
        /// </summary>
        public Task<FunctionResponse> BrandMasterLoadAndSaveCSV(IFormFile file, string fileName, string importName, string companyId, ConnectingUser user)
        {
            // importName serves as both the folder and the error-file base, so "Brand Master"
            // keeps its errors at Brand Master/<COMPANYID>-Brand Master.xlsx.
            return FromFile(file, user, importName, importName + ".xlsx", For(importName, companyId, user));
        }

        public Task<FunctionResponse> OpeningStockLoadAndSaveCSV(IFormFile file, string fileName, string folderName, string companyId, ConnectingUser user)
        {
            // The '|' makes Import write the refused rows twice: for fileName "OpeningStocks.csv"
            // it writes <COMPANYID>-OpeningStocks.csv and <COMPANYID>-Opening Stocks.xlsx.
            return FromFile(file, user, folderName, fileName + "|Opening Stocks.xlsx", For("Opening Stocks", companyId, user));
        }

        public Task<FunctionResponse> OpeningStockLoadJSONAndSaveCSV(string json, string fileName, string folderName, string companyId, ConnectingUser user)
        {
            // The JSON path passes fileName alone, so only one error file is written.
            return FromJson(json, user, folderName, fileName, For("Opening Stocks", companyId, user));
        }

        /// <summary>
        /// Items (and groups, TYPE "G") of the product tree under the PARENT group that each row
        /// names, through ProductSaveAndUpdate.
        /// </summary>
        public Task<FunctionResponse> ItemMasterHierarchyLoadAndSaveCSV(IFormFile file, string fileName, string folderName, string companyId, ConnectingUser user)
        {
            return FromFile(file, user, folderName, fileName + ".xlsx", For("Product Master", companyId, user));
        }

        /// <summary>
        /// Expired or damaged stock of items (EXPIREDDAMAGED).
        /// </summary>
        public Task<FunctionResponse> expiredDamagedUpload(IFormFile file, string fileName, string folderName, string companyId, ConnectingUser user, string importName)
        {
            // The lambda captures companyId, which becomes the default company for rows that give
            // none.
            return FromFile(file, user, folderName, fileName, async (con, v) =>
            {
                // The ?? means ItemExists runs only after Required passes; ItemExists indexes
                // MCODE directly and would throw on a row without it.
                string error = Required(v, "MCODE", "QUANTITY") ?? await ItemExists(con, v);
                if (error != null)
                    return error;
                // TryAdd keeps a COMPANYID that the row gives itself; EDATE on the next line
                // always replaces any value in the row.
                v.TryAdd("COMPANYID", companyId);
                v["EDATE"] = DateTime.Now;
                // A null key makes Upsert insert every row, and a non-null empty defaults map
                // stops the insert from being refused.
                return await Upsert(con, "EXPIREDDAMAGED", null, v, new Dictionary<string, object>());
            });
        }

        /// <summary>
        /// Changes the columns that the rows give (e.g. DISCONTINUE) of existing items, by MCODE.
        /// </summary>
        public Task<FunctionResponse> ProductStatusUploadCSV(IFormFile file, ConnectingUser user, string extension)
        {
            // The extension sets the error-file format: ".xlsx" writes a workbook, and anything
            // else writes CSV text.
            return FromFile(file, user, "Product Status", "Product Status" + extension, (con, v) => Upsert(con, "MENUITEM", "MCODE", v, null));
        }

        public Task<FunctionResponse> MinMaxQtyLoadJSONAndSaveCSV(string json, string fileName, string folderName, string companyId, ConnectingUser user)
        {
            return FromJson(json, user, folderName, fileName, For("MinQty & MaxQty Update", companyId, user));
        }

        public Task<FunctionResponse> StateMasterLoadJSONAndSaveCSV(string json, string fileName, string folderName, string companyId, ConnectingUser user)
        {
            return FromJson(json, user, folderName, fileName, For("State Master", companyId, user));
        }

        /// <summary>
        /// JSON rows of the master that importName names; the refused ones kept where masterImport2
        /// keeps them and the error lists read them (else as &lt;importName&gt;/&lt;COMPANYID&gt;-&lt;importName&gt;.xlsx).
        /// </summary>
        public Task<FunctionResponse> ProductMasterDataSapFromJsonDbInsert(ConnectingUser user, string importName, object param)
        {
            // The company is taken from the profile, not from a parameter, so error files are
            // named for the caller's own company.
            string companyId = user.userProfile.CompanyInfo.COMPANYID;
            var save = For(importName, companyId, user);
            // An unknown name is rejected before any database work or error file is written.
            if (save == null)
                return Task.FromResult(new FunctionResponse { status = "error", result = "Unknown import " + importName });
            // These folder and file names are the ones that ReadErrors must be given to read this
            // import's refused rows back.
            var (folder, file) = importName switch
            {
                "Customer Master" => ("Customer", "Customer.xlsx"),
                "Supplier Master" => ("Supplier", "Supplier.xlsx"),
                "Opening Stocks" => ("OpeningStocks", "OpeningStocks.csv|Opening Stocks.xlsx"),
                "Product Master" => ("ItemMaster", "ITEM_IMPORT_FORMAT_NONGARMENT.xlsx"),
                "State Master" or "MinQty & MaxQty Update" => (importName, importName + ".csv"),
                _ => (importName, importName + ".xlsx"),
            };
            // A JArray param becomes its JSON text through ToString; a null param reaches FromJson
            // as null and imports zero rows, which still rewrites the error file as empty.
            return FromJson(param?.ToString(), user, folder, file, save);
        }

        /// <summary>
        /// The refused rows of the last import, as JSON text ("[]" when there are none).
        /// </summary>
        public string GetErrorListInCsv(string companyId, string folderName, string fileName)
        {
            // .Result blocks on the read, and any failure propagates to the caller because there
            // is no catch here; a missing file gives an empty table, which serializes as "[]".
            return JsonConvert.SerializeObject(ReadErrors(companyId, folderName, fileName).Result);
        }

        public FunctionResponse GetErrorListInExcel(string companyId, string folderName, string fileName)
        {
            try
            {
                // The same blocking read as above, but here a failure is turned into an error
                // response.
                return new FunctionResponse { status = "ok", result = ReadErrors(companyId, folderName, fileName).Result };
            }
            catch (Exception ex)
            {
                return new FunctionResponse { status = "error", result = ex.GetBaseException().Message };
            }
        }

        /// <summary>
        /// How a row of the master that importName names is saved; null for an unknown name.
        /// </summary>
        private SaveRow For(string importName, string companyId, ConnectingUser user)
        {
            switch (importName)
            {
                case "Customer Master":
                    return Party("Customer", companyId);
                case "Supplier Master":
                    return Party("Supplier", companyId);
                case "Brand Master":
                case "Category Master":
                case "Sub Category Master":
                case "Variant Master":
                    // The trailing " Master" is cut off, so "Sub Category Master" stores TYPE "Sub
                    // Category".
                    string type = importName.Substring(0, importName.Length - " Master".Length);
                    // BrandId falls back to BrandName when the row gives no BRANDCODE; like all
                    // defaults, it applies only when a new row is inserted.
                    return (con, v) => Required(v, "BrandName") is string e ? Task.FromResult(e)
                        : Upsert(con, "BRAND", "BRANDCODE", v, new Dictionary<string, object> { ["BrandId"] = v.GetValueOrDefault("BRANDCODE") ?? v["BrandName"], ["TYPE"] = type, ["STATUS"] = 1, ["STAMP"] = DateTime.Now });
                case "State Master":
                    // The StateCode row is changed if it exists; otherwise it is inserted, with
                    // CreateBy taken from the signed-in username.
                    return (con, v) => Required(v, "StateCode", "StateName") is string e ? Task.FromResult(e)
                        : Upsert(con, "STATE", "StateCode", v, new Dictionary<string, object> { ["STATUS"] = 1, ["STAMP"] = DateTime.Now, ["CreateBy"] = user.userProfile.username });
                case "MinQty & MaxQty Update":
                    // With no defaults, only existing items are changed; for example, an unknown
                    // MCODE "X1" is refused as "MCODE X1 not found".
                    return (con, v) => Upsert(con, "MENUITEM", "MCODE", v, null);
                case "Opening Stocks":
                    // Each ?? moves on only when the step before returned null, so the insert
                    // happens only for a present MCODE and QUANTITY and an existing item.
                    return async (con, v) => Required(v, "MCODE", "QUANTITY") ?? await ItemExists(con, v)
                        ?? await Upsert(con, "OPENINGSTOCK", null, v, new Dictionary<string, object>
                        {
                            ["PhiscalID"] = user.userProfile.CompanyInfo.PhiscalID,
                            ["DIVISION"] = user.userProfile.userDivision,
                            ["WAREHOUSE"] = user.userProfile.userWarehouse,
                        });
                case "Product Master":
                    return async (con, v) =>
                    {
                        // An existing MCODE updates only the columns the row gives, so DESCA and
                        // PARENT are not needed then.
                        if (v.TryGetValue("MCODE", out var mcode) && await con.ExecuteScalarAsync<int>("SELECT COUNT(*) FROM [dbo].[MENUITEM] WHERE [MCODE] = @mcode", new { mcode }) > 0)
                            return await Upsert(con, "MENUITEM", "MCODE", v, null);
                        if (Required(v, "DESCA", "PARENT") is string e)
                            return e;
                        // The dictionary is mapped onto Product through JSON property names, and
                        // every value is the trimmed text that Import produced.
                        var saved = new ProductSaveAndUpdate { product = JObject.FromObject(v).ToObject<Product>(), ConnString = user.userConnectionString }.SaveAll(user);
                        return saved.status == "ok" ? null : saved.result?.ToString();
                    };
                default:
                    return null;
            }
        }

        /// <summary>
        /// A customer (PTYPE "C", under the group PAC) or, where the folder is a supplier's, a
        /// supplier (PTYPE "V", under PAV): the name is needed, a new one gets the next ACID.
        /// </summary>
        private static SaveRow Party(string folderName, string companyId)
        {
            // For example, folder "Supplier" or "supplier-import" gives "V", while "Customer"
            // gives "C".
            string ptype = folderName.Contains("Supplier", StringComparison.OrdinalIgnoreCase) ? "V" : "C";
            return async (con, v) =>
            {
                bool exists = v.TryGetValue("ACID", out var acid) && await con.ExecuteScalarAsync<int>("SELECT COUNT(*) FROM [dbo].[RMD_ACLIST] WHERE [ACID] = @acid", new { acid }) > 0;
                // Only a new account needs ACNAME; an update may give just ACID and the columns to
                // change.
                if (!exists && Required(v, "ACNAME") is string e)
                    return e;
                // An existing account is updated before the defaults are used, so its null ACID is
                // never applied; for a new one, the row's own ACID is kept and NextAcid runs only
                // when the row has none.
                return await Upsert(con, "RMD_ACLIST", "ACID", v, new Dictionary<string, object>
                {
                    ["ACID"] = exists ? null : acid ?? await NextAcid(con, "PA" + ptype),
                    ["PARENT"] = "PA" + ptype,
                    ["TYPE"] = "A",
                    ["PTYPE"] = ptype,
                    ["LEVELS"] = 2,
                    ["COMPANYID"] = companyId,
                    ["ISACTIVE"] = 1,
                    ["EDATE"] = DateTime.Now,
                });
            };
        }

        /// <summary>
        /// Finds the next free account id for a prefix by scanning existing ids with exactly five
        /// characters after the prefix.
        /// </summary>
        private static async Task<string> NextAcid(SqlConnection con, string prefix)
        {
            // Each '_' in LIKE matches exactly one character, so "PAC_____" matches PAC00041 but
            // not PAC041.
            var ids = await con.QueryAsync<string>("SELECT [ACID] FROM [dbo].[RMD_ACLIST] WHERE [ACID] LIKE @pattern", new { pattern = prefix + "_____" });
            // A suffix that is not a number counts as 0: for PAC00041 and PAC0004X the maximum is
            // 41 and the result is PAC00042; with no matches the result is PAC00001.
            int last = ids.Select(id => int.TryParse(id.Substring(prefix.Length), out int n) ? n : 0).DefaultIfEmpty(0).Max();
            return prefix + (last + 1).ToString("D5");
        }

        private static string Required(Dictionary<string, object> values, params string[] columns)
        {
            // Import leaves blank cells out of the values, so a blank counts as missing; missing
            // MCODE and QUANTITY gives "MCODE, QUANTITY is required".
            var missing = columns.Where(c => !values.ContainsKey(c)).ToList();
            return missing.Count == 0 ? null : string.Join(", ", missing) + " is required";
        }

        private static async Task<string> ItemExists(SqlConnection con, Dictionary<string, object> values)
        {
            // The indexer throws when MCODE is absent, so callers must check it with Required
            // first.
            var mcode = values["MCODE"];
            return await con.ExecuteScalarAsync<int>("SELECT COUNT(*) FROM [dbo].[MENUITEM] WHERE [MCODE] = @mcode", new { mcode }) > 0 ? null : "Item " + mcode + " not found";
        }

        /// <summary>
        /// Changes the row of the key where it exists; else adds it with the defaults (the row's
        /// own values first), or, with no defaults, refuses it. A table without key only adds.
        /// </summary>
        private static async Task<string> Upsert(SqlConnection con, string table, string key, Dictionary<string, object> values, Dictionary<string, object> defaults)
        {
            // The table and key names, and the column names below, are written into the SQL text;
            // column names reach here through Import's identifier-pattern filter.
            if (key != null && values.TryGetValue(key, out var id)
                && await con.ExecuteScalarAsync<int>($"SELECT COUNT(*) FROM [dbo].[{table}] WHERE [{key}] = @id", new { id }) > 0)
            {
                // The key column is left out of SET whatever its casing, because it is only used
                // in the WHERE clause.
                var fields = values.Keys.Where(k => !k.Equals(key, StringComparison.OrdinalIgnoreCase)).ToList();
                // A row with only its key changes nothing but still counts as saved.
                if (fields.Count > 0)
                    await con.ExecuteAsync($"UPDATE [dbo].[{table}] SET {string.Join(", ", fields.Select(f => $"[{f}] = @{f}"))} WHERE [{key}] = @{key}", new DynamicParameters(values));
                return null;
            }
            // For example, key "ACID" with value "PAC00009" gives "ACID PAC00009 not found"; with
            // no key the message is just "not found".
            if (defaults == null)
                return (key == null ? "" : key + " " + values.GetValueOrDefault(key) + " ") + "not found";
            // A case-insensitive copy stops TryAdd from adding a default beside a column the row
            // gave in other casing, such as "acid" and "ACID".
            var row = new Dictionary<string, object>(values, StringComparer.OrdinalIgnoreCase);
            // Null defaults are skipped, so a missing profile value such as DIVISION leaves that
            // column out of the insert.
            foreach (var value in defaults.Where(d => d.Value != null))
                row.TryAdd(value.Key, value.Value);
            await con.ExecuteAsync($"INSERT INTO [dbo].[{table}] ({string.Join(", ", row.Keys.Select(k => $"[{k}]"))}) VALUES ({string.Join(", ", row.Keys.Select(k => "@" + k))})", new DynamicParameters(row));
            return null;
        }

        private async Task<FunctionResponse> FromFile(IFormFile file, ConnectingUser user, string folderName, string fileName, SaveRow save)
        {
            try
            {
                // Rejects a missing or zero-length upload before touching the disk or the
                // database.
                if (file == null || file.Length == 0)
                    return new FunctionResponse { status = "error", result = "Please select file" };
                string folder = Folder(folderName);
                // GetFileName drops any directory part of the client's name; FileMode.Create
                // overwrites an earlier upload of the same name.
                string path = Path.Combine(folder, "upload-" + Path.GetFileName(file.FileName));
                using (var stream = new FileStream(path, FileMode.Create))
                    await file.CopyToAsync(stream);
                // Only .xlsx goes to the Excel reader; .csv, .txt and any other extension are
                // parsed as comma-separated text.
                var rows = Path.GetExtension(path).ToLower() == ".xlsx" ? await path.ReadFromExcelToDataTableAsync() : ReadCsv(path);
                return await Import(user, rows, folderName, fileName, save);
            }
            catch (Exception ex)
            {
                // A failure here, such as a bad file or a failed connection, returns an error
                // without writing an error file.
                return new FunctionResponse { status = "error", result = ex.GetBaseException().Message };
            }
        }

        private async Task<FunctionResponse> FromJson(string json, ConnectingUser user, string folderName, string fileName, SaveRow save)
        {
            try
            {
                // The JSON must be an array of objects with the same properties; blank input
                // becomes "[]", an empty table.
                var rows = JsonConvert.DeserializeObject<DataTable>(string.IsNullOrWhiteSpace(json) ? "[]" : json);
                return await Import(user, rows, folderName, fileName, save);
            }
            catch (Exception ex)
            {
                return new FunctionResponse { status = "error", result = ex.GetBaseException().Message };
            }
        }

        /// <summary>
        /// Saves each row through save, with the columns that the table behind it holds (other
        /// columns, such as ERROR, are left out), and keeps the refused rows.
        /// </summary>
        private async Task<FunctionResponse> Import(ConnectingUser user, DataTable rows, string folderName, string fileName, SaveRow save)
        {
            // Clone copies the columns but not the rows, giving an empty table with the input's
            // shape.
            var errors = rows.Clone();
            if (!errors.Columns.Contains(ErrorColumn))
                errors.Columns.Add(ErrorColumn);
            // Every column is made text so that copies of the input and error messages fit,
            // whatever types the JSON inferred; this must happen while the table is still empty.
            foreach (DataColumn column in errors.Columns)
                column.DataType = typeof(string);
            int saved = 0;
            using (var con = new SqlConnection(user.userConnectionString))
            {
                await con.OpenAsync();
                foreach (DataRow row in rows.Rows)
                {
                    var values = new Dictionary<string, object>(StringComparer.OrdinalIgnoreCase);
                    foreach (DataColumn column in rows.Columns)
                    {
                        string name = column.ColumnName.Trim();
                        string text = row[column] == DBNull.Value ? "" : row[column].ToString().Trim();
                        // Names with spaces or symbols, such as "Item Name", are dropped, and
                        // blank cells are omitted; two columns that differ only in case leave the
                        // later one's value.
                        if (text != "" && name != ErrorColumn && Regex.IsMatch(name, "^[A-Za-z_][A-Za-z0-9_]*$"))
                            values[name] = text;
                    }
                    string error;
                    try
                    {
                        // Each row's exceptions are caught, so one failing row is refused with its
                        // message and the rest go on.
                        error = await save(con, values);
                    }
                    catch (Exception ex)
                    {
                        error = ex.GetBaseException().Message;
                    }
                    if (error == null)
                    {
                        saved++;
                        continue;
                    }
                    var refused = errors.NewRow();
                    foreach (DataColumn column in rows.Columns)
                        refused[column.ColumnName] = row[column] == DBNull.Value ? null : row[column].ToString();
                    // If the input already had an ERROR column, the new message replaces its
                    // value.
                    refused[ErrorColumn] = error;
                    errors.Rows.Add(refused);
                }
            }
            // The error files are rewritten after every import, even with no refusals, so the
            // error lists show only the last run.
            foreach (string name in fileName.Split('|'))
                WriteErrors(errors, folderName, user.userProfile.CompanyInfo.COMPANYID + "-" + name);
            // For example, 10 rows with 2 refused gives { saved = 8, refused = 2 } and "8 rows
            // saved, 2 refused".
            return new FunctionResponse
            {
                status = "ok",
                result = new { saved, refused = errors.Rows.Count },
                message = errors.Rows.Count == 0 ? saved + " rows saved" : saved + " rows saved, " + errors.Rows.Count + " refused",
            };
        }

        private static string Folder(string folderName)
        {
            // The path depends on the process's current directory, not on the assembly location.
            string folder = Path.Combine(Directory.GetCurrentDirectory(), "wwwroot", folderName);
            Directory.CreateDirectory(folder);
            return folder;
        }

        private static void WriteErrors(DataTable errors, string folderName, string fileName)
        {
            string path = Path.Combine(Folder(folderName), fileName);
            // The name's extension picks the format: .xlsx becomes a workbook with an "Errors"
            // sheet holding the table, and any other extension becomes CSV text.
            if (Path.GetExtension(path).ToLower() == ".xlsx")
            {
                using (var workbook = new XLWorkbook())
                {
                    workbook.Worksheets.Add(errors, "Errors");
                    workbook.SaveAs(path);
                }
                return;
            }
            var text = new StringBuilder();
            text.AppendLine(string.Join(",", errors.Columns.Cast<DataColumn>().Select(c => Quote(c.ColumnName))));
            foreach (DataRow row in errors.Rows)
                text.AppendLine(string.Join(",", row.ItemArray.Select(v => Quote(v?.ToString() ?? ""))));
            // The file is overwritten as a whole, including when it has only the header line.
            File.WriteAllText(path, text.ToString());
        }

        private static string Quote(string value)
        {
            // For example, a value of a,"b is written as "a,""b", while plain text is left as it
            // is.
            return value.IndexOfAny(new[] { ',', '"', '\n' }) < 0 ? value : "\"" + value.Replace("\"", "\"\"") + "\"";
        }

        private static async Task<DataTable> ReadErrors(string companyId, string folderName, string fileName)
        {
            // This follows WriteErrors' <companyId>-<fileName> naming in the same folder.
            string path = Path.Combine(Directory.GetCurrentDirectory(), "wwwroot", folderName, companyId + "-" + fileName);
            if (!File.Exists(path))
                return new DataTable();
            return Path.GetExtension(path).ToLower() == ".xlsx" ? await path.ReadFromExcelToDataTableAsync() : ReadCsv(path);
        }

        /// <summary>
        /// A .csv (or .txt) file as a table: the first line the column names; fields split on
        /// commas outside double quotes, the quotes taken off.
        /// </summary>
        internal static DataTable ReadCsv(string path)
        {
            var table = new DataTable();
            // Blank lines are dropped, so a file of only blank lines gives a table with no
            // columns.
            var lines = File.ReadAllLines(path).Where(l => l.Trim() != "").ToList();
            if (lines.Count == 0)
                return table;
            // A repeated header name makes Columns.Add throw, which FromFile turns into an error
            // response.
            foreach (var header in Split(lines[0]))
                table.Columns.Add(header);
            foreach (var line in lines.Skip(1))
            {
                var fields = Split(line);
                // Short lines are padded with empty strings, and fields beyond the header's count
                // are dropped.
                table.Rows.Add(Enumerable.Range(0, table.Columns.Count).Select(i => (object)(i < fields.Length ? fields[i] : "")).ToArray());
            }
            return table;
        }

        private static string[] Split(string line)
        {
            // A comma splits only when an even number of quotes follows it to the end of the line,
            // i.e. outside quotes: a,"b,c",d gives a / b,c / d, and a doubled quote inside a
            // quoted field becomes one. Fields are not trimmed here; Import trims them.
            return Regex.Split(line, ",(?=(?:[^\"]*\"[^\"]*\")*[^\"]*$)")
                .Select(f => f.Length > 1 && f.StartsWith("\"") && f.EndsWith("\"") ? f.Substring(1, f.Length - 2).Replace("\"\"", "\"") : f).ToArray();
        }
    }
}
