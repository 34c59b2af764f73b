/*
 * Stores and reads the default report formats kept in DEFAULTREPORTFORMAT, copies a default's
 * query back over a report in REPORTMASTER, and exports a default as an indented JSON file in a
 * temp folder. Every method works through the shared DbConnectionInfo, either handing it a query
 * or table name or running its own Dapper commands on the connection it supplies. Each outcome is
 * reported as a FunctionResponse with status "ok" or "error", and the class keeps no state besides
 * that connection holder.
 */
using System;
using System.IO;
using System.Threading.Tasks;
using Dapper;
using ERPServer.Models;
using ImsPosLibraryCore.Models;
using Newtonsoft.Json;

namespace ERPServer.DataAccess
{
    /// <summary>
    /// Default report formats (table DEFAULTREPORTFORMAT, key ReportName): the report query a
    /// report goes back to when it is reset.
    /// </summary>
    public class DefaultReportFormatDAL
    {
        /// <summary>
        /// Shared column list for the list, by-name and download reads, so all three return the
        /// same shape of DefaultReportFormat.
        /// </summary>
        private const string FormatQuery = "SELECT [ReportName], [DisplayName], [ProcName], [OldReportName], [Project], [REPORTQUERY] FROM [dbo].[DEFAULTREPORTFORMAT]";
        private readonly DbConnectionInfo _db;

        public DefaultReportFormatDAL(DbConnectionInfo db)
        {
            _db = db;
        }

        public Task<FunctionResponse> saveDefaultReportFormatAsync(ConnectingUser user, FunctionRequest<DefaultReportFormat> param)
        {
            return _db.SaveInDatabase(user, param, "[dbo].[DEFAULTREPORTFORMAT]", "ReportName", "Default Report Format");
        }

        public Task<FunctionResponse> getDefaultReportFormatList(ConnectingUser user)
        {
            return _db.getList<DefaultReportFormat>(user, FormatQuery + " ORDER BY [ReportName]");
        }

        public Task<FunctionResponse> getDefaultReportFormatByNameAsync(ConnectingUser user, string ReportName)
        {
            return _db.Run(user, async con =>
            {
                var format = await con.QueryFirstOrDefaultAsync<DefaultReportFormat>(FormatQuery + " WHERE [ReportName] = @ReportName", new { ReportName });
                return format == null
                    ? new FunctionResponse { status = "error", result = "Default report format not found" }
                    : new FunctionResponse { status = "ok", result = format };
            });
        }

        public Task<FunctionResponse> deleteDefaultReportFormatAsync(ConnectingUser user, string ReportName)
        {
            return _db.Run(user, async con =>
            {
                // ExecuteAsync returns the affected row count, so zero means no row had that
                // ReportName and the delete is reported as not found.
                int rows = await con.ExecuteAsync("DELETE FROM [dbo].[DEFAULTREPORTFORMAT] WHERE [ReportName] = @ReportName", new { ReportName });
                return rows == 0
                    ? new FunctionResponse { status = "error", result = "Default report format not found" }
                    : new FunctionResponse { status = "ok", result = "Default report format deleted" };
            });
        }

        /// <summary>Sets the report's query in REPORTMASTER back to its default format's.</summary>
        public Task<FunctionResponse> resetReportFormatToDefault(ConnectingUser user, string reportName)
        {
            return _db.Run(user, async con =>
            {
                ReportDal.Catalogue(con);
                // The EXISTS guard keeps a report with no default from having its reportQuery set
                // to NULL by the empty subquery; rows is then zero, as it is when REPORTMASTER has
                // no report of that name, and both cases give the same not-found error.
                int rows = await con.ExecuteAsync("UPDATE [dbo].[REPORTMASTER] SET [reportQuery] = (SELECT [REPORTQUERY] FROM [dbo].[DEFAULTREPORTFORMAT] WHERE [ReportName] = @reportName) WHERE [name] = @reportName AND EXISTS (SELECT 1 FROM [dbo].[DEFAULTREPORTFORMAT] WHERE [ReportName] = @reportName)", new { reportName });
                return rows == 0
                    ? new FunctionResponse { status = "error", result = "Default report format not found" }
                    : new FunctionResponse { status = "ok", result = "Report format reset to default" };
            });
        }

        /// <summary>Writes the format as JSON to a file (which the caller deletes) and gives the file's path.</summary>
        public Task<FunctionResponse> downloadReportFormat(ConnectingUser user, string reportName)
        {
            return _db.Run(user, async con =>
            {
                var format = await con.QueryFirstOrDefaultAsync<DefaultReportFormat>(FormatQuery + " WHERE [ReportName] = @reportName", new { reportName });
                if (format == null)
                    return new FunctionResponse { status = "error", result = "Default report format not found" };
                string folder = Path.Combine(Path.GetTempPath(), "erpserver-report-formats");
                Directory.CreateDirectory(folder);
                // Path.GetFileName keeps only the last segment of the name, so a ReportName such
                // as "sales/daily" is written as daily.txt inside the folder; a later download of
                // the same name overwrites the earlier file.
                string path = Path.Combine(folder, Path.GetFileName(format.ReportName) + ".txt");
                await File.WriteAllTextAsync(path, JsonConvert.SerializeObject(format, Formatting.Indented));
                return new FunctionResponse { status = "ok", result = path };
            });
        }
    }
}
