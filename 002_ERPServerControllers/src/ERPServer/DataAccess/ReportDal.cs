/*
 * Serves the report module. It keeps the REPORTMASTER catalogue filled from the in-code
 * definitions, runs a report's stored procedure with parameters mapped from the request, and
 * maintains REPORTCOLUMNFORMAT. It also answers ledger, voucher, trial balance, profit and loss,
 * balance sheet, stock, fiscal year, sales hierarchy and export queries. Calls that read the
 * catalogue go through RunSync or Reports, which call Catalogue on the connection first, so the
 * definitions exist before the read. Request bodies arrive as loose objects and are read
 * case-insensitively through Value. Most report date ranges widen the end date to cover its whole
 * day.
 */
using System;
using System.Collections.Generic;
using System.Data;
using System.Data.SqlClient;
using System.Dynamic;
using System.IO;
using System.Linq;
using System.Threading.Tasks;
using ClosedXML.Excel;
using Dapper;
using ERPServer.Models;
using ERPServer.Models.Dto;
using ImsPosLibraryCore.Models;
using Microsoft.AspNetCore.Hosting;
using Newtonsoft.Json;
using Newtonsoft.Json.Linq;
using ReportLibrary.Interface;

namespace ERPServer.DataAccess
{
    /// <summary>
    /// Reports: the catalogue (REPORTMASTER, the menu tree), running a report's procedure, column
    /// formats (REPORTCOLUMNFORMAT), the accounting and stock reports over TRNMAIN, TRNTRAN and
    /// TRNPROD, fiscal dates, the Excel exports and the sales hierarchy.
    /// </summary>
    public class ReportDal : IReportLibraryService
    {
        /// <summary>
        /// Methods append WHERE and ORDER BY to these texts, so they must end without any clause.
        /// </summary>
        private const string ReportMasterQuery = "SELECT [name], [title], [reportQuery], [reportGrid], [reportDrill], [procName], [ProcParamVsReportParam], [controls] FROM [dbo].[REPORTMASTER]";
        private const string ColumnFormatQuery = "SELECT [REPORTNAME], [MAPPINGNAME], [TITLE], [TYPE], [WIDTH], [HIDDEN], [SNO] FROM [dbo].[REPORTCOLUMNFORMAT]";
        private readonly DbConnectionInfo _db;
        /// <summary>
        /// The host environment supplies WebRootPath, which getItemImage uses to find product
        /// images.
        /// </summary>
        private readonly IWebHostEnvironment _env;

        public ReportDal(DbConnectionInfo db, IWebHostEnvironment env)
        {
            _db = db;
            _env = env;
        }

        /// <summary>
        /// The set is static, so every ReportDal instance shares it. It holds a DataSource/Database
        /// key for each database already catalogued in this process.
        /// </summary>
        private static readonly HashSet<string> Catalogued = new HashSet<string>();

        /// <summary>
        /// REPORTMASTER gets the definitions that InitializeReportMaster_JList builds, once per
        /// database; a definition already there (as updateReportMaster left it) is kept.
        /// </summary>
        public static void Catalogue(SqlConnection con)
        {
            // The lock makes the check, the inserts and the add one step, so two threads reaching
            // the same new database do not both run the inserts. Calls for other databases wait on
            // the same lock.
            lock (Catalogued)
            {
                // The key joins server and database, so two databases of the same name on
                // different servers are catalogued separately.
                if (Catalogued.Contains(con.DataSource + "/" + con.Database))
                    return;
                // The definitions are rebuilt from code on each first call for a database.
                var data = new ReportMenus_ReportMaster_J_Data();
                data.InitializeReportMaster_JList();
                // Dapper runs this command once for each definition in the list. IF NOT EXISTS
                // skips names already present, so rows edited through updateReportMaster keep
                // their edits, and a definition added to the in-code list is inserted the first
                // time the process reaches that database.
                con.Execute("IF NOT EXISTS (SELECT 1 FROM [dbo].[REPORTMASTER] WHERE [name] = @name) INSERT INTO [dbo].[REPORTMASTER] ([name], [title], [reportQuery], [reportGrid], [reportDrill], [procName], [ProcParamVsReportParam], [controls]) VALUES (@name, @title, @reportQuery, @reportGrid, @reportDrill, @procName, @ProcParamVsReportParam, @controls)", data.ReportMaster_J_DataList);
                // The key is added only after the inserts return, so if they throw, the database
                // is tried again on the next call.
                Catalogued.Add(con.DataSource + "/" + con.Database);
            }
        }

        /// <summary>Runs work on the user's database once REPORTMASTER holds the definitions (the synchronous form of Reports).</summary>
        private FunctionResponse RunSync(ConnectingUser user, Func<SqlConnection, FunctionResponse> work)
        {
            return _db.RunNow(user, con =>
            {
                // After the first call for a database, Catalogue returns at once, so this step
                // costs one set lookup under the lock.
                Catalogue(con);
                return work(con);
            });
        }

        /// <summary>Runs work on the user's database once REPORTMASTER holds the definitions.</summary>
        private Task<FunctionResponse> Reports(ConnectingUser user, Func<SqlConnection, Task<FunctionResponse>> work)
        {
            return _db.Run(user, con =>
            {
                Catalogue(con);
                // work runs after cataloguing and its task is returned as it is, so its result and
                // any exception pass straight to Run.
                return work(con);
            });
        }

        private static FunctionResponse Ok(object result) => new FunctionResponse { status = "ok", result = result };
        private static FunctionResponse Error(string message) => new FunctionResponse { status = "error", result = message };

        /// <summary>A value of a JSON body, by name whatever its case; null when absent.</summary>
        private static string Value(object body, string name)
        {
            // A JObject is used directly, and any other object is converted with
            // JObject.FromObject, which throws for a value that does not serialise to a JSON
            // object, such as a plain string.
            var obj = body == null ? null : body as JObject ?? JObject.FromObject(body);
            var token = obj?.GetValue(name, StringComparison.OrdinalIgnoreCase);
            // A nested object or array is returned as its JSON text, which is how
            // GetReportListFromProc passes reportparam on to Values for parsing.
            return token == null || token.Type == JTokenType.Null ? null : token.ToString();
        }

        private static DataSet ToDataSet(IDataReader reader)
        {
            // The table is named header, the same name DataSetOf passes to getDataSet.
            var table = new DataTable("header");
            // DataTable.Load reads the whole result and takes its columns from the reader's
            // schema.
            table.Load(reader);
            var set = new DataSet();
            set.Tables.Add(table);
            return set;
        }

        private Task<FunctionResponse> DataSetOf(ConnectingUser user, string sql, object param = null)
        {
            return _db.getDataSet(user, "header", sql, param);
        }

        // ---- catalogue

        public FunctionResponse getReportMenus(ConnectingUser user)
        {
            var data = new ReportMenus_ReportMaster_J_Data();
            // The menus come from the in-code list built by InitializerReportMenus, not from the
            // database, so this call opens no connection.
            data.InitializerReportMenus();
            var menus = new List<dynamic>();
            // Only entries whose isVisible equals 1 are returned, each copied into an
            // ExpandoObject carrying just these five fields.
            foreach (var m in data.ReportMenus_DataList.Where(x => x.isVisible == 1))
            {
                dynamic row = new ExpandoObject();
                row.name = m.name;
                row.title = m.title;
                row.reportName = m.reportName;
                row.parent = m.parent;
                row.isVisible = m.isVisible;
                menus.Add(row);
            }
            return Ok(menus);
        }

        public FunctionResponse getReportMaster(ConnectingUser user, string rname)
        {
            return RunSync(user, con =>
            {
                // The name is matched exactly, and an unknown name gives an error response instead
                // of an empty result.
                var report = con.QueryFirstOrDefault<ReportMaster_J>(ReportMasterQuery + " WHERE [name] = @rname", new { rname });
                return report == null ? Error("Report not found: " + rname) : Ok(report);
            });
        }

        public Task<FunctionResponse> getReportTitle(ConnectingUser user, string reportName)
        {
            return Reports(user, async con =>
            {
                // ExecuteScalarAsync returns null both when no row has the name and when the
                // stored title is NULL, and both cases give the not-found error.
                string title = await con.ExecuteScalarAsync<string>("SELECT [title] FROM [dbo].[REPORTMASTER] WHERE [name] = @reportName", new { reportName });
                return title == null ? Error("Report not found: " + reportName) : Ok(title);
            });
        }

        public FunctionResponse getReportDetails(ConnectingUser user)
        {
            return RunSync(user, con => Ok(con.Query("SELECT [name], [title], [procName] FROM [dbo].[REPORTMASTER] ORDER BY [name]").ToList()));
        }

        /// <summary>The dialog of a report: its query parameters and controls.</summary>
        public FunctionResponse getDynamicFields(ConnectingUser user, string rname)
        {
            return RunSync(user, con =>
            {
                var report = con.QueryFirstOrDefault<ReportMaster_J>(ReportMasterQuery + " WHERE [name] = @rname", new { rname });
                if (report == null)
                    return Error("Report not found: " + rname);
                // Only the name, title, parameter list and controls are sent; the grid, drill and
                // procedure columns stay on the server.
                return Ok(new { report.name, report.title, report.reportQuery, report.controls });
            });
        }

        /// <summary>The reports whose names begin with prefix, with their dialogs.</summary>
        public FunctionResponse getRoutesFields(ConnectingUser user, string prefix)
        {
            // A null prefix becomes "%" and lists every report, and LIKE also treats any % or _
            // inside the prefix as a wildcard.
            return RunSync(user, con => Ok(con.Query("SELECT [name], [title], [reportQuery], [controls] FROM [dbo].[REPORTMASTER] WHERE [name] LIKE @prefix ORDER BY [name]", new { prefix = prefix + "%" }).ToList()));
        }

        /// <summary>The entries of the report menu under menuName.</summary>
        public FunctionResponse getDynamicMenuFields(ConnectingUser user, string menuName)
        {
            var data = new ReportMenus_ReportMaster_J_Data();
            data.InitializerReportMenus();
            // A menu that exists but has no children returns an empty list, while an unknown name
            // returns an error. Visibility is not checked here.
            if (!data.ReportMenus_DataList.Any(x => x.name == menuName))
                return Error("Menu not found: " + menuName);
            return Ok(data.ReportMenus_DataList.Where(x => x.parent == menuName).ToList());
        }

        public FunctionResponse GetReportForAnalysis(ConnectingUser user, string reportname)
        {
            // A null or empty reportname returns every definition ordered by name; otherwise only
            // the definitions with that exact name.
            return RunSync(user, con => Ok(string.IsNullOrEmpty(reportname)
                ? con.Query<ReportMaster_J>(ReportMasterQuery + " ORDER BY [name]").ToList()
                : con.Query<ReportMaster_J>(ReportMasterQuery + " WHERE [name] = @reportname", new { reportname }).ToList()));
        }

        public Task<FunctionResponse> updateReportMaster(ConnectingUser user, ReportMaster_J report)
        {
            return Reports(user, async con =>
            {
                // The report object supplies every parameter by property name, and a zero row
                // count means no report had that name. Catalogue never overwrites an existing row,
                // so these changes persist.
                int rows = await con.ExecuteAsync("UPDATE [dbo].[REPORTMASTER] SET [title] = @title, [reportQuery] = @reportQuery, [reportGrid] = @reportGrid, [reportDrill] = @reportDrill, [procName] = @procName, [ProcParamVsReportParam] = @ProcParamVsReportParam, [controls] = @controls WHERE [name] = @name", report);
                return rows == 0 ? Error("Report not found: " + report?.name) : Ok("Report updated");
            });
        }

        public Task<FunctionResponse> getReportPagedList(ConnectingUser user, int currentPage, int maxResultCount, string sort, string filters, string prefix)
        {
            // Reports is used here only so the catalogue gets filled. The page itself is read by
            // getPagedList for the user, with the prefix sent as a query parameter and name as the
            // sort column argument.
            return Reports(user, con => _db.getPagedList(user, "SELECT [name], [title], [procName] FROM [dbo].[REPORTMASTER] WHERE [name] LIKE @prefix", currentPage, maxResultCount, sort, filters, "name", new { prefix = prefix + "%" }));
        }

        // ---- running a report

        /// <summary>
        /// Runs the report's procedure with the values (reportparam, else the values its reportQuery
        /// fixes) that its ProcParamVsReportParam maps to procedure parameters.
        /// </summary>
        private static async Task<List<dynamic>> RunReport(SqlConnection con, string reportname, JObject values)
        {
            // A missing report, or one with no procedure name, raises an exception instead of
            // returning an error response.
            var report = await con.QueryFirstOrDefaultAsync<ReportMaster_J>(ReportMasterQuery + " WHERE [name] = @reportname", new { reportname });
            if (report == null || string.IsNullOrEmpty(report.procName))
                throw new Exception("Report not found: " + reportname);
            // Defaults only fill gaps. A reportQuery entry with param DATE1 and value V sets DATE1
            // to V only if values has no DATE1 in any letter case. The passed JObject is changed
            // in place.
            foreach (var query in JsonConvert.DeserializeObject<List<reportQuery>>(report.reportQuery ?? "[]") ?? new List<reportQuery>())
                if (query.value != null && Value(values, query.param) == null)
                    values[query.param] = JToken.FromObject(query.value);
            var parameters = new DynamicParameters();
            // Each mapping copies one report value to one procedure parameter, and every value is
            // sent as a string. A report value that is absent or null is left out of the call, so
            // the procedure's own default for that parameter applies.
            foreach (var map in JsonConvert.DeserializeObject<List<ProcParamVsReportParam>>(report.ProcParamVsReportParam ?? "[]"))
            {
                string value = Value(values, map.reportparam);
                if (value != null)
                    parameters.Add(map.procparam, value);
            }
            // procName runs as a stored procedure, and each row comes back as a Dapper dynamic
            // row.
            return (await con.QueryAsync(report.procName, parameters, commandType: CommandType.StoredProcedure)).ToList();
        }

        public Task<FunctionResponse> GetReportsDynamically(ConnectingUser user, reportCheck param)
        {
            // A null param gives a null report name, which RunReport treats as not found and
            // throws.
            return Reports(user, async con => Ok(await RunReport(con, param?.reportname, Values(param?.reportparam))));
        }

        /// <summary>loadreportdata: a body { reportname, reportparam } as loadReports takes.</summary>
        public FunctionResponse GetReportListFromProc(ConnectingUser user, object param)
        {
            // reportparam may arrive as a nested object. Value returns its JSON text and Values
            // parses it, so { reportname: R, reportparam: { DATE1: D } } reaches RunReport as a
            // JObject holding DATE1.
            var check = new reportCheck { reportname = Value(param, "reportname"), reportparam = Value(param, "reportparam") };
            // The async path is waited on by blocking on GetResult, so this call holds its thread
            // until the procedure finishes.
            return GetReportsDynamically(user, check).GetAwaiter().GetResult();
        }

        public Task<FunctionResponse> downloadAllReportInExcelFormat(ConnectingUser user, reportCheck param)
        {
            return Reports(user, async con =>
            {
                var rows = await RunReport(con, param?.reportname, Values(param?.reportparam));
                var table = new DataTable(param.reportname);
                // Dapper's dynamic rows expose their columns as a dictionary, which this loop
                // relies on.
                foreach (IDictionary<string, object> row in rows)
                {
                    // A column is created the first time its name is seen, typed as object, so the
                    // table follows the first row's column order.
                    foreach (var column in row.Keys.Where(k => !table.Columns.Contains(k)))
                        table.Columns.Add(column, typeof(object));
                    // Values are placed by position, and nulls become DBNull.Value, which a
                    // DataTable needs for empty cells.
                    table.Rows.Add(row.Values.Select(v => v ?? DBNull.Value).ToArray());
                }
                var workbook = new XLWorkbook();
                // The worksheet is named after the report, and the workbook object itself is the
                // result, for the caller to write out.
                workbook.Worksheets.Add(table, param.reportname);
                return Ok(workbook);
            });
        }

        /// <summary>
        /// A null or empty string gives an empty object, while invalid JSON makes JObject.Parse
        /// throw.
        /// </summary>
        private static JObject Values(string reportparam) => string.IsNullOrEmpty(reportparam) ? new JObject() : JObject.Parse(reportparam);

        /// <summary>
        /// The rows of the report's procedure between start and end (DATE1 and DATE2, passed to the
        /// procedure parameters that its ProcParamVsReportParam maps them to).
        /// </summary>
        public result getSPData(ConnectingUser user, DateTime start, DateTime end, string reportname)
        {
            // The connection is built straight from the user's connection string instead of going
            // through _db, and it is disposed when the method ends.
            using (var con = new SqlConnection(user.userConnectionString))
            {
                Catalogue(con);
                // The dates go in as DATE1 and DATE2 in the sortable yyyy-MM-ddTHH:mm:ss form, and
                // they reach the procedure only if the report's mapping names those keys.
                var dates = new JObject { ["DATE1"] = start.ToString("s"), ["DATE2"] = end.ToString("s") };
                // The call blocks on the async RunReport. Dapper opens the closed connection for
                // each command and closes it again afterwards.
                return new result { res = RunReport(con, reportname, dates).GetAwaiter().GetResult(), from = start, to = end };
            }
        }

        // ---- column formats

        public Task<FunctionResponse> getReportColumnFormate(ConnectingUser user, string reportName)
        {
            // Formats come back in SNO order, the order refreshReportColumnFormate numbers them
            // in.
            return _db.getList<ReportColumnFormat>(user, ColumnFormatQuery + " WHERE [REPORTNAME] = @reportName ORDER BY [SNO]", new { reportName });
        }

        public FunctionResponse saveReportColumnFormat(ConnectingUser user, List<ReportColumnFormat> formats)
        {
            return RunSync(user, con =>
            {
                // One insert runs for each format in the list, and existing formats of the same
                // report are not removed first.
                con.Execute("INSERT INTO [dbo].[REPORTCOLUMNFORMAT] ([REPORTNAME], [MAPPINGNAME], [TITLE], [TYPE], [WIDTH], [HIDDEN], [SNO]) VALUES (@REPORTNAME, @MAPPINGNAME, @TITLE, @TYPE, @WIDTH, @HIDDEN, @SNO)", formats);
                return Ok("Report column format saved");
            });
        }

        public FunctionResponse updateReportColumnFormat(ConnectingUser user, List<ReportColumnFormat> formats)
        {
            return RunSync(user, con =>
            {
                // The row count is summed over the whole list, so the error appears only when no
                // format matched. A list where some formats match and others do not still reports
                // success.
                int rows = con.Execute("UPDATE [dbo].[REPORTCOLUMNFORMAT] SET [TITLE] = @TITLE, [TYPE] = @TYPE, [WIDTH] = @WIDTH, [HIDDEN] = @HIDDEN, [SNO] = @SNO WHERE [REPORTNAME] = @REPORTNAME AND [MAPPINGNAME] = @MAPPINGNAME", formats);
                return rows == 0 ? Error("Report column format not found") : Ok("Report column format updated");
            });
        }

        /// <summary>Makes the report's column formats anew from its grid's main header.</summary>
        public Task<FunctionResponse> refreshReportColumnFormate(ConnectingUser user, reportCheck param)
        {
            return Reports(user, async con =>
            {
                // A report with no row, or with a NULL grid, gives the not-found error.
                string grid = await con.ExecuteScalarAsync<string>("SELECT [reportGrid] FROM [dbo].[REPORTMASTER] WHERE [name] = @reportname", new { param.reportname });
                if (grid == null)
                    return Error("Report not found: " + param.reportname);
                // The grid's mainHeader columns are numbered from 1 in their order, so three
                // header columns get SNO 1, 2 and 3. A grid without mainHeader gives an empty
                // list.
                var columns = (JsonConvert.DeserializeObject<header>(grid)?.mainHeader ?? new List<reportGrid>())
                    .Select((c, i) => new ReportColumnFormat { REPORTNAME = param.reportname, MAPPINGNAME = c.mappingname, TITLE = c.title, TYPE = c.type, WIDTH = c.width, HIDDEN = c.hidden, SNO = i + 1 }).ToList();
                // The delete runs before the insert so the report ends with exactly the new set.
                // With an empty list, the report is left with no formats.
                await con.ExecuteAsync("DELETE FROM [dbo].[REPORTCOLUMNFORMAT] WHERE [REPORTNAME] = @reportname", new { param.reportname });
                await con.ExecuteAsync("INSERT INTO [dbo].[REPORTCOLUMNFORMAT] ([REPORTNAME], [MAPPINGNAME], [TITLE], [TYPE], [WIDTH], [HIDDEN], [SNO]) VALUES (@REPORTNAME, @MAPPINGNAME, @TITLE, @TYPE, @WIDTH, @HIDDEN, @SNO)", columns);
                return Ok(columns);
            });
        }

        // ---- accounting and stock

        public Task<FunctionResponse> getLedgerVoucherData(ConnectingUser user, string DATE1, string DATE2, string ACID, string DIV, string summaryReport, string type)
        {
            // Lists one account's entries (A_ACID) between the dates, joined to their voucher
            // header for the date, party and division. A DATE2 at any time of day moves to the
            // last tick of that day, so entries made during the end date are included. An empty or
            // null DIV covers every division, and a date that will not parse makes DateTime.Parse
            // throw.
            return _db.getList(user,
                "SELECT M.[TRNDATE], T.[VCHRNO], M.[BILLTO], M.[DIVISION], T.[DRAMNT], T.[CRAMNT] FROM [dbo].[TRNTRAN] T JOIN [dbo].[TRNMAIN] M ON M.[VCHRNO] = T.[VCHRNO] " +
                "WHERE T.[A_ACID] = @ACID AND M.[TRNDATE] >= @DATE1 AND M.[TRNDATE] <= @DATE2 AND (@DIV IS NULL OR @DIV = '' OR M.[DIVISION] = @DIV) ORDER BY M.[TRNDATE], T.[VCHRNO]",
                new { ACID, DATE1 = DateTime.Parse(DATE1), DATE2 = DateTime.Parse(DATE2).Date.AddDays(1).AddTicks(-1), DIV });
        }

        /// <summary>The vouchers of a type (the voucher number's prefix) between two dates.</summary>
        public Task<FunctionResponse> getVoucherRegisterData(ConnectingUser user, string VTYPE, string DATE1, string DATE2, string SHOWNARATION, string DIV)
        {
            // SHOWNARATION of "1", or "true" in any case, adds the REMARKS column; any other value
            // leaves it out.
            string remarks = SHOWNARATION == "1" || string.Equals(SHOWNARATION, "true", StringComparison.OrdinalIgnoreCase) ? ", [REMARKS]" : "";
            // VTYPE works as a prefix: SV matches every voucher number starting with SV, and a
            // null VTYPE matches all of them.
            return _db.getList(user,
                "SELECT [TRNDATE], [VCHRNO], [BILLTO], [DIVISION], [NETAMNT]" + remarks + " FROM [dbo].[TRNMAIN] WHERE [VCHRNO] LIKE @VTYPE AND [TRNDATE] >= @DATE1 AND [TRNDATE] <= @DATE2 AND (@DIV IS NULL OR @DIV = '' OR [DIVISION] = @DIV) ORDER BY [TRNDATE], [VCHRNO]",
                new { VTYPE = (VTYPE ?? "") + "%", DATE1 = DateTime.Parse(DATE1), DATE2 = DateTime.Parse(DATE2).Date.AddDays(1).AddTicks(-1), DIV });
        }

        /// <summary>Debit and credit totals of each account whose group (by ACID prefix) sits under parents.</summary>
        private Task<FunctionResponse> AccountTotals(ConnectingUser user, object param, string parents)
        {
            // The division is read from DIV, or from DIVISION when DIV is absent. Only a null
            // division means every division, so an empty string keeps only rows whose DIVISION is
            // empty.
            string div = Value(param, "DIV") ?? Value(param, "DIVISION");
            // BALANCE is debit minus credit per account, so 500 debit and 200 credit give 300, and
            // ISNULL stops a missing side from turning a line's difference into NULL. parents is
            // pasted in as a fixed list. An account counts when its ACID starts with the ACID of a
            // level-1 group whose PARENT is in that list, so group G05 takes in accounts G0501 and
            // G0502.
            return _db.getList(user,
                "SELECT A.[ACID], A.[ACNAME], SUM(ISNULL(T.[DRAMNT], 0)) AS DRAMNT, SUM(ISNULL(T.[CRAMNT], 0)) AS CRAMNT, SUM(ISNULL(T.[DRAMNT], 0) - ISNULL(T.[CRAMNT], 0)) AS BALANCE " +
                "FROM [dbo].[TRNTRAN] T JOIN [dbo].[TRNMAIN] M ON M.[VCHRNO] = T.[VCHRNO] JOIN [dbo].[RMD_ACLIST] A ON A.[ACID] = T.[A_ACID] " +
                "WHERE M.[TRNDATE] >= @DATE1 AND M.[TRNDATE] <= @DATE2 AND (@div IS NULL OR M.[DIVISION] = @div)" +
                (parents == null ? "" : " AND EXISTS (SELECT 1 FROM [dbo].[RMD_ACLIST] G WHERE G.[TYPE] = 'G' AND G.[LEVELS] = 1 AND G.[PARENT] IN " + parents + " AND A.[ACID] LIKE G.[ACID] + '%')") +
                " GROUP BY A.[ACID], A.[ACNAME] ORDER BY A.[ACID]",
                new { DATE1 = DateTime.Parse(Value(param, "DATE1")), DATE2 = DateTime.Parse(Value(param, "DATE2")).Date.AddDays(1).AddTicks(-1), div });
        }

        /// <summary>
        /// With no parent list, every account with entries in the range is totalled.
        /// </summary>
        public Task<FunctionResponse> getTrialBalanceData(ConnectingUser user, object param) => AccountTotals(user, param, null);

        /// <summary>
        /// Only accounts under level-1 groups whose PARENT is PL or TD.
        /// </summary>
        public Task<FunctionResponse> getProfitLossData(ConnectingUser user, object param) => AccountTotals(user, param, "('PL', 'TD')");

        /// <summary>
        /// Only accounts under level-1 groups whose PARENT is BS.
        /// </summary>
        public Task<FunctionResponse> getBalanceSheetData(ConnectingUser user, object param) => AccountTotals(user, param, "('BS')");

        /// <summary>The stock of each item (opening stock plus movements) up to DATE, in a warehouse or all.</summary>
        public Task<FunctionResponse> stockCalculation(ConnectingUser user, object param)
        {
            // Each filter is optional, and a missing WAREHOUSE or MCODE drops that condition.
            string warehouse = Value(param, "WAREHOUSE");
            string mcode = Value(param, "MCODE");
            // DATE falls back to DATE2 and then to the current time, and a given date is widened
            // to its last tick.
            string date = Value(param, "DATE") ?? Value(param, "DATE2");
            // Opening stock rows carry no date and are always counted. Each movement adds
            // REALQTY_IN and subtracts RealQty, so opening 10, receipts 5 and issues 3 give 12.
            // The LEFT JOIN keeps items missing from MENUITEM, with a null DESCA.
            return _db.getList(user,
                "SELECT S.[MCODE], I.[DESCA], SUM(S.[QTY]) AS STOCK FROM (" +
                "SELECT [MCODE], [WAREHOUSE], [QUANTITY] AS QTY FROM [dbo].[OPENINGSTOCK] " +
                "UNION ALL SELECT P.[MCODE], P.[WAREHOUSE], ISNULL(P.[REALQTY_IN], 0) - ISNULL(P.[RealQty], 0) FROM [dbo].[TRNPROD] P JOIN [dbo].[TRNMAIN] M ON M.[VCHRNO] = P.[VCHRNO] WHERE M.[TRNDATE] <= @date" +
                ") S LEFT JOIN [dbo].[MENUITEM] I ON I.[MCODE] = S.[MCODE] WHERE (@warehouse IS NULL OR S.[WAREHOUSE] = @warehouse) AND (@mcode IS NULL OR S.[MCODE] = @mcode) GROUP BY S.[MCODE], I.[DESCA] ORDER BY S.[MCODE]",
                new { warehouse, mcode, date = date == null ? DateTime.Now : DateTime.Parse(date).Date.AddDays(1).AddTicks(-1) });
        }

        /// <summary>
        /// For each transfer-out (TO) voucher between the dates, what each item sent against what
        /// the vouchers referring to it (REFBILL) received.
        /// </summary>
        public Task<FunctionResponse> getStockVarianceRpoert(ConnectingUser user, FunctionRequest<StockVariance> param)
        {
            // A null request or null data gives an all-null filter, so every TO voucher is listed.
            var f = param?.data ?? new StockVariance();
            // SENTQTY sums the RealQty of the voucher's lines for the item. RECEIVEDQTY sums that
            // item's REALQTY_IN over every voucher whose REFBILL names this voucher, and ISNULL
            // makes it 0 when nothing refers back. DATE2 is widened to its last tick.
            return _db.getList(user,
                "SELECT M.[VCHRNO], M.[TRNDATE], P.[MCODE], SUM(ISNULL(P.[RealQty], 0)) AS SENTQTY, " +
                "ISNULL((SELECT SUM(ISNULL(R.[REALQTY_IN], 0)) FROM [dbo].[TRNPROD] R JOIN [dbo].[TRNMAIN] RM ON RM.[VCHRNO] = R.[VCHRNO] WHERE RM.[REFBILL] = M.[VCHRNO] AND R.[MCODE] = P.[MCODE]), 0) AS RECEIVEDQTY " +
                "FROM [dbo].[TRNMAIN] M JOIN [dbo].[TRNPROD] P ON P.[VCHRNO] = M.[VCHRNO] WHERE M.[VCHRNO] LIKE 'TO%' " +
                "AND (@VCHRNO IS NULL OR M.[VCHRNO] = @VCHRNO) AND (@DIVISION IS NULL OR M.[DIVISION] = @DIVISION) AND (@DATE1 IS NULL OR M.[TRNDATE] >= @DATE1) AND (@DATE2 IS NULL OR M.[TRNDATE] <= @DATE2) " +
                "GROUP BY M.[VCHRNO], M.[TRNDATE], P.[MCODE] ORDER BY M.[VCHRNO], P.[MCODE]",
                new { f.VCHRNO, f.DIVISION, DATE1 = f.DATE1 == null ? (DateTime?)null : DateTime.Parse(f.DATE1), DATE2 = f.DATE2 == null ? (DateTime?)null : DateTime.Parse(f.DATE2).Date.AddDays(1).AddTicks(-1) });
        }

        /// <summary>The image of an item, wwwroot/ProductImage/{mcode}.*, as base64.</summary>
        public async Task<FunctionResponse> getItemImage(ConnectingUser user, string mcode)
        {
            // A host without a web root gives a null folder, and so the not-found error.
            string folder = _env.WebRootPath == null ? null : Path.Combine(_env.WebRootPath, "ProductImage");
            // The code must be letters or digits only, so it cannot carry a path separator or a
            // wildcard into the file search. When several extensions exist, the first file
            // matching mcode.* is used.
            string file = folder != null && Directory.Exists(folder) && !string.IsNullOrEmpty(mcode) && mcode.All(char.IsLetterOrDigit)
                ? Directory.GetFiles(folder, mcode + ".*").FirstOrDefault() : null;
            if (file == null)
                return Error("Image not found: " + mcode);
            // The whole file is read into memory and returned as a base64 string.
            return Ok(Convert.ToBase64String(await File.ReadAllBytesAsync(file)));
        }

        // ---- fiscal dates

        public FunctionResponse GetReportFiscal(ConnectingUser user)
        {
            // Fiscal years are listed by BeginDate, each with its id and both dates.
            return RunSync(user, con => Ok(con.Query("SELECT [PhiscalID], [BeginDate], [EndDate] FROM [dbo].[PhiscalYear] ORDER BY [BeginDate]").ToList()));
        }

        public Task<FunctionResponse> selectPhiscalYearDate(ConnectingUser user, string NewPhiscalYear)
        {
            return _db.Run(user, async con =>
            {
                // Hyphens in the requested id are replaced with slashes before the lookup, so an
                // id typed with a hyphen matches one stored with a slash.
                var year = await con.QueryFirstOrDefaultAsync("SELECT [PhiscalID], [BeginDate], [EndDate] FROM [dbo].[PhiscalYear] WHERE [PhiscalID] = @NewPhiscalYear", new { NewPhiscalYear = NewPhiscalYear?.Replace("-", "/") });
                return year == null ? Error("Fiscal year not found: " + NewPhiscalYear) : Ok(year);
            });
        }

        /// <summary>The first and last day of the month of the body's DATE.</summary>
        public Task<FunctionResponse> getStartEndMonthDate(ConnectingUser user, object param)
        {
            try
            {
                // The key lookup ignores case. A missing or unparsable date throws and is caught
                // below.
                var date = DateTime.Parse(Value(param, "DATE") ?? Value(param, "date"));
                var start = new DateTime(date.Year, date.Month, 1);
                // The end is the day before the first of the next month, so a 30-day month gives
                // day 1 and day 30, and AddMonths handles the length of each month.
                return Task.FromResult(Ok(new { startDate = start.ToString("yyyy-MM-dd"), endDate = start.AddMonths(1).AddDays(-1).ToString("yyyy-MM-dd") }));
            }
            catch (Exception ex)
            {
                // The method does no I/O, so both outcomes are wrapped in completed tasks.
                return Task.FromResult(Error(ex.Message));
            }
        }

        // ---- sales hierarchy (SALESHIERARCHY_MASTER by TYPE)

        public Task<FunctionResponse> getRSM(ConnectingUser user, PagedQueryRequestDto query)
        {
            // query must not be null. Each of these three lists pages the SALESHIERARCHY_MASTER
            // rows of one TYPE, with NAME as the sort column argument.
            return _db.getPagedList(user, "SELECT [ID], [NAME], [CODE], [TYPE], [PARENT], [EMAIL], [STATUS] FROM [dbo].[SALESHIERARCHY_MASTER] WHERE [TYPE] = 'RSM'", query.currentPage, query.maxResultCount, query.sort, query.filters, "NAME");
        }

        public Task<FunctionResponse> getTM(ConnectingUser user, PagedQueryRequestDto query, string PARENT)
        {
            // A null PARENT matches nothing here, because = NULL is never true.
            return _db.getPagedList(user, "SELECT [ID], [NAME], [CODE], [TYPE], [PARENT], [EMAIL], [STATUS] FROM [dbo].[SALESHIERARCHY_MASTER] WHERE [TYPE] = 'TM' AND [PARENT] = @PARENT", query.currentPage, query.maxResultCount, query.sort, query.filters, "NAME", new { PARENT });
        }

        public Task<FunctionResponse> getSO(ConnectingUser user, PagedQueryRequestDto query, string PARENT)
        {
            return _db.getPagedList(user, "SELECT [ID], [NAME], [CODE], [TYPE], [PARENT], [EMAIL], [STATUS] FROM [dbo].[SALESHIERARCHY_MASTER] WHERE [TYPE] = 'SO' AND [PARENT] = @PARENT", query.currentPage, query.maxResultCount, query.sort, query.filters, "NAME", new { PARENT });
        }

        // ---- Excel exports

        public Task<FunctionResponse> GetProductListByFilterAsync(ConnectingUser user)
        {
            // Each export here returns its rows through DataSetOf, in one table named header.
            return DataSetOf(user, "SELECT [MCODE], [DESCA], [MENUCODE], [PARENT], [BASEUNIT], [RATE_A], [MRP], [BARCODE] FROM [dbo].[MENUITEM] WHERE [TYPE] = 'A' ORDER BY [MCODE]");
        }

        public Task<FunctionResponse> getMenuItemForExcel(ConnectingUser user)
        {
            return DataSetOf(user, "SELECT [MCODE], [DESCA], [TYPE], [PARENT], [BASEUNIT], [RATE_A], [MRP], [PRATE_A], [VAT] FROM [dbo].[MENUITEM] ORDER BY [MCODE]");
        }

        public Task<FunctionResponse> GetSalesHierachyMasterByFilter(ConnectingUser user)
        {
            return DataSetOf(user, "SELECT [ID], [NAME], [CODE], [TYPE], [PARENT], [EMAIL], [STATUS] FROM [dbo].[SALESHIERARCHY_MASTER] ORDER BY [ID]");
        }

        public Task<FunctionResponse> getCustomerListExcel(ConnectingUser user)
        {
            return DataSetOf(user, "SELECT [CUSTID], [CUSTNAME], [ADDRESS], [PANNO], [CUSTACCOUNT], [MOBILENO] FROM [dbo].[CUSTOMERPROFILE] ORDER BY [CUSTID]");
        }

        /// <summary>
        /// Shared by all four scheme queries, a null SCHEMENO drops the scheme filter.
        /// </summary>
        private const string SchemeWhere = " WHERE (@SCHEMENO IS NULL OR [SCHEMENO] = @SCHEMENO)";

        /// <summary>The schemes of the filter: primary, channel, budgets, products, slabs.</summary>
        public Task<FunctionResponse> GetSchemeForExport(ConnectingUser user, SchemeFilterDto filter)
        {
            return _db.Run(user, async con =>
            {
                // Unlike the report queries, DATE1 and DATE2 are not widened to the end of the day
                // here.
                var p = new { filter.SCHEMENO, DATE1 = filter.DATE1 == null ? (DateTime?)null : DateTime.Parse(filter.DATE1), DATE2 = filter.DATE2 == null ? (DateTime?)null : DateTime.Parse(filter.DATE2) };
                // A scheme is kept when its FROMDATE to TODATE range overlaps the requested one:
                // it must end on or after DATE1 and start on or before DATE2, and a null bound
                // drops its side.
                string master = "SELECT [SCHEMENO], [SCHEMEDESCRIPTION], [TYPE], [FROMDATE], [TODATE], [SCHEMETYPE], [BUDGET], [APPROVEDBY], [STATUS] FROM [dbo].[SCHEME_MASTER]" + SchemeWhere + " AND (@DATE1 IS NULL OR [TODATE] >= @DATE1) AND (@DATE2 IS NULL OR [FROMDATE] <= @DATE2)";
                // Each set's position in the array identifies it: primary, other, area, brand,
                // discount range.
                var sets = new DataSet[5];
                // Master rows are split by TYPE, with Primary in set 0 and every other TYPE, NULL
                // included, in set 1, so each scheme lands in exactly one of the two.
                sets[0] = ToDataSet(await con.ExecuteReaderAsync(master + " AND [TYPE] = 'Primary'", p));
                sets[1] = ToDataSet(await con.ExecuteReaderAsync(master + " AND ([TYPE] IS NULL OR [TYPE] <> 'Primary')", p));
                // The area, brand and slab sets are filtered by SCHEMENO only, not by the dates.
                sets[2] = ToDataSet(await con.ExecuteReaderAsync("SELECT [SCHEMENO], [AREA], [AREATYPE], [BUDGET] FROM [dbo].[SCHEME_AREA_DETAIL]" + SchemeWhere, p));
                sets[3] = ToDataSet(await con.ExecuteReaderAsync("SELECT [SCHEMENO], [BRANDCODE], [BRANDNAME], [MCODE], [CHANNEL], [SUBTYPE] FROM [dbo].[SCHEME_BRAND_DETAIL]" + SchemeWhere, p));
                sets[4] = ToDataSet(await con.ExecuteReaderAsync("SELECT [SCHEMENO], [UPTOQTY], [UPTOQTYTYPE], [SCHEMETYPE], [VALUE] FROM [dbo].[SCHEME_DISCOUNT_RANGE]" + SchemeWhere, p));
                return Ok(sets);
            });
        }

        /// <summary>The fixed item discounts (ITEMDISCOUNT), filtered by Status when given.</summary>
        public Task<FunctionResponse> GetFixedDiscoutForExportNew(ConnectingUser user, SchemeFilterDto filter)
        {
            return _db.Run(user, async con =>
            {
                // An empty Status lists every row, while a non-numeric Status makes int.Parse
                // throw.
                var set = ToDataSet(await con.ExecuteReaderAsync("SELECT [CUSTID], [CUSTNAME], [MCODE], [ITEMNAME], [UNIT], [DISCOUNTTYPE], [RATEORDIS], [STATUS] FROM [dbo].[ITEMDISCOUNT] WHERE (@Status IS NULL OR [STATUS] = @Status) ORDER BY [CUSTID], [MCODE]", new { Status = string.IsNullOrEmpty(filter.Status) ? (int?)null : int.Parse(filter.Status) }));
                // A one-element array gives the result the same array-of-sets form as the scheme
                // export.
                return Ok(new[] { set });
            });
        }
    }
}
