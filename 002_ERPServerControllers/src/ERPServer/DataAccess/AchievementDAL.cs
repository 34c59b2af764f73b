/*
 * Stores and reads salesman sales targets in AchievementMaster through the shared
 * DbConnectionInfo. Saves go to SaveInDatabase; listing, single fetch and the Excel export use one
 * fixed column list. Fetch and delete take the id from the request body's data.TargetID before any
 * database work, and both report an error when no row matches.
 */
using Dapper;
using ERPServer.Models.Dto;
using ImsPosLibraryCore.Models;
using Newtonsoft.Json.Linq;
using System.Data;
using System.Threading.Tasks;

namespace ERPServer.DataAccess
{
    /// <summary>
    /// Sales targets of salesmen (table AchievementMaster, key TargetID), which the dashboard reads.
    /// </summary>
    public class AchievementDAL
    {
        /// <summary>
        /// One explicit column list shared by the list, the single fetch and the export, so all
        /// three return rows of the same shape.
        /// </summary>
        private const string TargetQuery = "SELECT [TargetID], [SSMCODE], [SSMNAME], [FromDate], [ToDate], [SalesValueTarget], [Div], [EDGETarget], [ECOTarget], [COMPANYID], [SM], [BillSold], [LineSold], [status] FROM [dbo].[AchievementMaster]";
        private readonly DbConnectionInfo _dbConnectionInfo;

        public AchievementDAL(DbConnectionInfo dbConnectionInfo)
        {
            _dbConnectionInfo = dbConnectionInfo;
        }

        /// <summary>
        /// Expects a body shaped as { data: { TargetID } }. When data or TargetID is missing, this
        /// line throws before any query runs.
        /// </summary>
        private static int TargetID(object queryObj)
        {
            return (int)JObject.FromObject(queryObj)["data"]["TargetID"];
        }

        public Task<FunctionResponse> saveAchievementMaster(ConnectingUser conUser, FunctionRequest<AchievementDto> param)
        {
            return _dbConnectionInfo.SaveInDatabase(conUser, param, "[dbo].[AchievementMaster]", "TargetID", "Target");
        }

        public Task<FunctionResponse> getTargetList(ConnectingUser conUser)
        {
            return _dbConnectionInfo.getList(conUser, TargetQuery + " ORDER BY [FromDate] DESC, [SSMCODE]");
        }

        public Task<FunctionResponse> getAchievementMaster(ConnectingUser conUser, object queryObj)
        {
            // The id is read before Run is called, so a malformed body fails before the connection
            // callback starts.
            int id = TargetID(queryObj);
            return _dbConnectionInfo.Run(conUser, async con =>
            {
                var target = await con.QueryFirstOrDefaultAsync(TargetQuery + " WHERE [TargetID] = @id", new { id });
                if (target == null)
                    return new FunctionResponse { status = "error", result = "Target not found" };
                return new FunctionResponse { status = "ok", result = target };
            });
        }

        public Task<FunctionResponse> deleteAchievementMaster(ConnectingUser conUser, object queryObj)
        {
            int id = TargetID(queryObj);
            return _dbConnectionInfo.Run(conUser, async con =>
            {
                // Zero affected rows means there was no target with that id.
                if (await con.ExecuteAsync("DELETE FROM [dbo].[AchievementMaster] WHERE [TargetID] = @id", new { id }) == 0)
                    return new FunctionResponse { status = "error", result = "Target not found" };
                return new FunctionResponse { status = "ok", result = "Target deleted" };
            });
        }

        /// <summary>
        /// The targets as a DataSet of one table, for the Excel download.
        /// </summary>
        public Task<FunctionResponse> getAchievementExcel(ConnectingUser conUser)
        {
            // Uses the same order as getTargetList and puts the rows in one table named "Targets".
            return _dbConnectionInfo.getDataSet(conUser, "Targets", TargetQuery + " ORDER BY [FromDate] DESC, [SSMCODE]");
        }
    }
}
