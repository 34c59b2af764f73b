/*
 * Lists, saves and fetches occupations through the shared DbConnectionInfo, whose Run supplies the
 * connection for each read; saving is left wholly to its SaveInDatabase with the table and key
 * named here.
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
    /// Occupations (table OCCUPATION, key OccupationID).
    /// </summary>
    public class OccupationDal
    {
        private const string OccupationQuery = "SELECT [OccupationID], [OccupationName] FROM [dbo].[OCCUPATION]";
        private readonly DbConnectionInfo _dbConnectionInfo;

        public OccupationDal(DbConnectionInfo dbConnectionInfo)
        {
            _dbConnectionInfo = dbConnectionInfo;
        }

        public Task<FunctionResponse> getOccupationList(ConnectingUser conUser)
        {
            return _dbConnectionInfo.Run(conUser, async con =>
            {
                var list = await con.QueryAsync(OccupationQuery + " ORDER BY [OccupationName]");
                return new FunctionResponse { status = "ok", result = list };
            });
        }

        public Task<FunctionResponse> saveOccupation(ConnectingUser conUser, object param)
        {
            // Only the table, the key column and a label for messages are given here; the mode in
            // param is handled by SaveInDatabase.
            return _dbConnectionInfo.SaveInDatabase(conUser, param, "[dbo].[OCCUPATION]", "OccupationID", "Occupation");
        }

        /// <summary>
        /// queryObj is { data: { OccupationID } } as the other reads take it, or the bare { OccupationID }.
        /// </summary>
        public Task<FunctionResponse> getOccupation(ConnectingUser conUser, object queryObj)
        {
            return _dbConnectionInfo.Run(conUser, async con =>
            {
                JObject body = JObject.FromObject(queryObj);
                // A body whose data is missing or is not an object is read as the bare form. A
                // missing or null OccupationID becomes a null parameter, which no row matches
                // under =, so the answer is "Occupation not found".
                var data = body["data"] as JObject ?? body;
                var record = await con.QueryFirstOrDefaultAsync(OccupationQuery + " WHERE [OccupationID] = @OccupationID", new { OccupationID = (int?)data["OccupationID"] });
                if (record == null)
                    return new FunctionResponse { status = "error", result = "Occupation not found" };
                return new FunctionResponse { status = "ok", result = record };
            });
        }
    }
}
