/*
 * Manages the per-import column layouts in EXCEL_IMPORT_CONFIG and turns them into downloadable
 * templates: a CSV header as UTF-8 bytes, or a DataSet with one empty table per sheet. saveConfig
 * replaces an import's whole layout inside one transaction, and every read of a layout goes
 * through Columns, so CSVs and samples see the columns in the same SORTORDER, ID order. It also
 * checks each line of a transfer voucher against the stock of its item and warehouse and returns
 * the outcome as a one-table DataSet.
 */
using Dapper;
using ERPServer.Models;
using ImsPosLibraryCore.Models;
using Newtonsoft.Json.Linq;
using System;
using System.Collections.Generic;
using System.Data;
using System.Data.SqlClient;
using System.Linq;
using System.Text;
using System.Threading.Tasks;

namespace ERPServer.DataAccess
{
    /// <summary>
    /// The columns of each import's file (EXCEL_IMPORT_CONFIG: import name, sheet, column, place),
    /// the samples made from them, and the stock check of a branch transfer's lines.
    /// </summary>
    public class ExcelImportConfigDal
    {
        private const string ConfigQuery = "SELECT [ID], [IMPORTNAME], [SHEETNAME], [COLUMNNAME], [DATATYPE], [ISMANDATORY], [SORTORDER] FROM [dbo].[EXCEL_IMPORT_CONFIG]";
        private readonly DbConnectionInfo _dbConnectionInfo;

        public ExcelImportConfigDal(DbConnectionInfo dbConnectionInfo)
        {
            _dbConnectionInfo = dbConnectionInfo;
        }

        /// <summary>The names of the imports that have columns.</summary>
        public Task<FunctionResponse> getMasterList(ConnectingUser conUser)
        {
            return _dbConnectionInfo.Run(conUser, async con => new FunctionResponse
            {
                status = "ok",
                result = (await con.QueryAsync<string>("SELECT DISTINCT [IMPORTNAME] FROM [dbo].[EXCEL_IMPORT_CONFIG] ORDER BY [IMPORTNAME]")).ToList(),
            });
        }

        public Task<FunctionResponse> getWarehouseLists(ConnectingUser conUser)
        {
            return _dbConnectionInfo.Run(conUser, async con => new FunctionResponse
            {
                status = "ok",
                result = (await con.QueryAsync("SELECT [NAME], [DIVISION], [WarehouseType] FROM [dbo].[RMD_WAREHOUSE] ORDER BY [NAME]")).ToList(),
            });
        }

        public Task<FunctionResponse> getConfig(ConnectingUser conUser, string importName)
        {
            return _dbConnectionInfo.Run(conUser, async con => new FunctionResponse { status = "ok", result = await Columns(con, importName) });
        }

        /// <summary>
        /// The rows given replace the columns of their imports.
        /// </summary>
        public Task<FunctionResponse> saveConfig(ConnectingUser conUser, RequestDto<IEnumerable<ExcelImportConfig>> param)
        {
            return _dbConnectionInfo.Run(conUser, async con =>
            {
                // A null request or null data becomes an empty list, which the next check rejects;
                // the check runs before any delete, so one row without IMPORTNAME or COLUMNNAME
                // leaves every existing layout untouched.
                var rows = param?.data?.ToList() ?? new List<ExcelImportConfig>();
                if (rows.Count == 0 || rows.Any(r => string.IsNullOrEmpty(r.IMPORTNAME) || string.IsNullOrEmpty(r.COLUMNNAME)))
                    return new FunctionResponse { status = "error", result = "Each row needs IMPORTNAME and COLUMNNAME" };
                await con.OpenAsync();
                // The deletes and inserts share one transaction: if any insert throws, the
                // transaction is disposed without Commit and rolled back, so the import keeps its
                // old columns instead of losing them.
                using (var tran = con.BeginTransaction())
                {
                    // Every import named in the rows is cleared first, so a column left out of the
                    // request is removed rather than kept; layouts of other imports are untouched.
                    foreach (var importName in rows.Select(r => r.IMPORTNAME).Distinct())
                        await con.ExecuteAsync("DELETE FROM [dbo].[EXCEL_IMPORT_CONFIG] WHERE [IMPORTNAME] = @importName", new { importName }, tran);
                    int order = 0;
                    foreach (var row in rows)
                    {
                        // Only rows without a SORTORDER draw from the counter, so rows given as 5,
                        // none, none end up with 5, 1 and 2.
                        row.SORTORDER ??= ++order;
                        await con.ExecuteAsync("INSERT INTO [dbo].[EXCEL_IMPORT_CONFIG] ([IMPORTNAME], [SHEETNAME], [COLUMNNAME], [DATATYPE], [ISMANDATORY], [SORTORDER]) VALUES (@IMPORTNAME, @SHEETNAME, @COLUMNNAME, @DATATYPE, ISNULL(@ISMANDATORY, 0), @SORTORDER)", row, tran);
                    }
                    tran.Commit();
                }
                return new FunctionResponse { status = "ok", result = "Config saved" };
            });
        }

        /// <summary>A .csv of the import's column names, in their order.</summary>
        public Task<FunctionResponse> downloadCsv(ConnectingUser conUser, string importName)
        {
            return _dbConnectionInfo.Run(conUser, async con =>
            {
                var columns = await Columns(con, importName);
                if (columns.Count == 0)
                    return new FunctionResponse { status = "error", result = "No columns for " + importName };
                // Names containing a comma are wrapped in double quotes so they stay one field:
                // columns Code and Rate, Net give the header Code,"Rate, Net" followed by CRLF.
                string header = string.Join(",", columns.Select(c => c.COLUMNNAME.Contains(',') ? "\"" + c.COLUMNNAME + "\"" : c.COLUMNNAME));
                return new FunctionResponse { status = "ok", result = Encoding.UTF8.GetBytes(header + "\r\n") };
            });
        }

        /// <summary>
        /// The empty sample: a table of the import's columns per sheet, named by the sheet
        /// ("Sheet1" where none is given), in their order.
        /// </summary>
        public Task<FunctionResponse> downloadSampleExcelFile(ConnectingUser conUser, string importName)
        {
            return _dbConnectionInfo.Run(conUser, async con =>
            {
                var columns = await Columns(con, importName);
                if (columns.Count == 0)
                    return new FunctionResponse { status = "error", result = "No columns for " + importName };
                var sample = new DataSet();
                // GroupBy keeps the order in which sheets first appear in the sorted columns, so
                // tables and the columns within each follow SORTORDER; a column name repeated
                // within one sheet makes Columns.Add throw DuplicateNameException.
                foreach (var sheet in columns.GroupBy(c => string.IsNullOrEmpty(c.SHEETNAME) ? "Sheet1" : c.SHEETNAME))
                {
                    var table = sample.Tables.Add(sheet.Key);
                    foreach (var column in sheet)
                        table.Columns.Add(column.COLUMNNAME);
                }
                return new FunctionResponse { status = "ok", result = sample };
            });
        }

        /// <summary>
        /// Each line of the transfer { VCHRNO } against the stock of its item in the voucher's
        /// warehouse (quantities in less quantities out over TRNPROD): "OK" or "Insufficient stock".
        /// </summary>
        public Task<FunctionResponse> getTransferOutPIWiseStockValidationExcelStatusAsync(ConnectingUser conUser, object voucherObject)
        {
            return _dbConnectionInfo.Run(conUser, async con =>
            {
                var voucher = voucherObject == null ? new JObject() : JObject.FromObject(voucherObject);
                // The voucher number is read from the top level first and from a "data" object
                // otherwise, so both { VCHRNO } and { data: { VCHRNO } } work; a null body becomes
                // an empty object and ends in "Invalid voucher".
                string vchrno = (string)(voucher["VCHRNO"] ?? voucher["data"]?["VCHRNO"]);
                if (string.IsNullOrEmpty(vchrno))
                    return new FunctionResponse { status = "error", result = "Invalid voucher" };
                // STOCK sums REALQTY_IN minus RealQty over every TRNPROD line of the same item and
                // warehouse from other vouchers, leaving out this voucher's own lines; with nulls
                // counted as zero, an item never moved elsewhere has stock 0.
                var lines = await con.QueryAsync(@"SELECT P.[MCODE], M.[DESCA], P.[WAREHOUSE], P.[QUANTITY],
                    (SELECT ISNULL(SUM(ISNULL(S.[REALQTY_IN], 0) - ISNULL(S.[RealQty], 0)), 0) FROM [dbo].[TRNPROD] S WHERE S.[MCODE] = P.[MCODE] AND S.[WAREHOUSE] = P.[WAREHOUSE] AND S.[VCHRNO] <> P.[VCHRNO]) AS [STOCK]
                    FROM [dbo].[TRNPROD] P LEFT JOIN [dbo].[MENUITEM] M ON M.[MCODE] = P.[MCODE] WHERE P.[VCHRNO] = @vchrno", new { vchrno });
                var table = new DataTable("Error_Status");
                // The columns are added without a type, so the DataTable stores every value as a
                // string, quantities and stock included.
                foreach (var name in new[] { "MCODE", "DESCA", "WAREHOUSE", "QUANTITY", "STOCK", "STATUS" })
                    table.Columns.Add(name);
                foreach (var line in lines)
                {
                    decimal quantity = Convert.ToDecimal(line.QUANTITY ?? 0m), stock = Convert.ToDecimal(line.STOCK ?? 0m);
                    // Stock equal to the quantity passes: with 10 received and 3 issued elsewhere
                    // the stock is 7, so a line of 7 is OK and a line of 8 is Insufficient stock.
                    table.Rows.Add(line.MCODE, line.DESCA, line.WAREHOUSE, quantity, stock, stock >= quantity ? "OK" : "Insufficient stock");
                }
                // No rows means the voucher has no TRNPROD lines, which is reported as not found.
                if (table.Rows.Count == 0)
                    return new FunctionResponse { status = "error", result = "Voucher " + vchrno + " not found" };
                var set = new DataSet();
                set.Tables.Add(table);
                return new FunctionResponse { status = "ok", result = set };
            });
        }

        private static async Task<List<ExcelImportConfig>> Columns(SqlConnection con, string importName)
        {
            return (await con.QueryAsync<ExcelImportConfig>(ConfigQuery + " WHERE [IMPORTNAME] = @importName ORDER BY [SORTORDER], [ID]", new { importName })).ToList();
        }
    }
}
