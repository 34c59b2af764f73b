/*
 * Reads and saves designations, each an ID and a name in DESIGNATION. Lists come back ordered by
 * name, saving is handed to DbConnectionInfo.SaveInDatabase with DesignationID as the key, and a
 * single read accepts the request body either wrapped in a data object or bare.
 */
using Dapper;
using ImsPosLibraryCore.Models;
using Newtonsoft.Json.Linq;
using System;
using System.Data.SqlClient;
using System.Threading.Tasks;

namespace ERPServer.DataAccess
{
    /// <summary>
    /// Designations (table DESIGNATION, key DesignationID).
    /// </summary>
    public class DesignationDal
    {
        private const string DesignationQuery = "SELECT [DesignationID], [DesignationName] FROM [dbo].[DESIGNATION]";
        private readonly DbConnectionInfo _dbConnectionInfo;

        public DesignationDal(DbConnectionInfo dbConnectionInfo)
        {
            _dbConnectionInfo = dbConnectionInfo;
        }

        public Task<FunctionResponse> getDesignationList(ConnectingUser conUser)
        {
            return _dbConnectionInfo.Run(conUser, async con =>
            {
                var list = await con.QueryAsync(DesignationQuery + " ORDER BY [DesignationName]");
                return new FunctionResponse { status = "ok", result = list };
            });
        }

        public Task<FunctionResponse> SaveDesignation(ConnectingUser conUser, object param)
        {
            return _dbConnectionInfo.SaveInDatabase(conUser, param, "[dbo].[DESIGNATION]", "DesignationID", "Designation");
        }

        /// <summary>
        /// queryObj is { data: { DesignationID } } as the other reads take it, or the bare { DesignationID }.
        /// </summary>
        public Task<FunctionResponse> getDesignation(ConnectingUser conUser, object queryObj)
        {
            return _dbConnectionInfo.Run(conUser, async con =>
            {
                JObject body = JObject.FromObject(queryObj);
                // A body with a "data" object is read from that object, otherwise the top level is
                // used, so both { data: { DesignationID: 5 } } and { DesignationID: 5 } look up ID
                // 5.
                var data = body["data"] as JObject ?? body;
                // A missing DesignationID casts to a null int?, which matches no row, so the
                // method answers "Designation not found" rather than failing.
                var record = await con.QueryFirstOrDefaultAsync(DesignationQuery + " WHERE [DesignationID] = @DesignationID", new { DesignationID = (int?)data["DesignationID"] });
                if (record == null)
                    return new FunctionResponse { status = "error", result = "Designation not found" };
                return new FunctionResponse { status = "ok", result = record };
            });
        }
    }
}
