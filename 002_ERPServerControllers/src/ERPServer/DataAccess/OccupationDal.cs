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

        public async Task<FunctionResponse> getOccupationList(ConnectingUser conUser)
        {
            try
            {
                using (var con = new SqlConnection(conUser.userConnectionString))
                {
                    var list = await con.QueryAsync(OccupationQuery + " ORDER BY [OccupationName]");
                    return new FunctionResponse { status = "ok", result = list };
                }
            }
            catch (Exception ex)
            {
                return new FunctionResponse { status = "error", result = ex.Message };
            }
        }

        public async Task<FunctionResponse> saveOccupation(ConnectingUser conUser, object param)
        {
            try
            {
                return await _dbConnectionInfo.SaveInDatabase(conUser, param, "[dbo].[OCCUPATION]", "OccupationID", "Occupation");
            }
            catch (Exception ex)
            {
                return new FunctionResponse { status = "error", result = ex.Message };
            }
        }

        /// <summary>
        /// queryObj is { data: { OccupationID } } as the other reads take it, or the bare { OccupationID }.
        /// </summary>
        public async Task<FunctionResponse> getOccupation(ConnectingUser conUser, object queryObj)
        {
            try
            {
                JObject body = JObject.FromObject(queryObj);
                var data = body["data"] as JObject ?? body;
                using (var con = new SqlConnection(conUser.userConnectionString))
                {
                    var record = await con.QueryFirstOrDefaultAsync(OccupationQuery + " WHERE [OccupationID] = @OccupationID", new { OccupationID = (int?)data["OccupationID"] });
                    if (record == null)
                        return new FunctionResponse { status = "error", result = "Occupation not found" };
                    return new FunctionResponse { status = "ok", result = record };
                }
            }
            catch (Exception ex)
            {
                return new FunctionResponse { status = "error", result = ex.Message };
            }
        }
    }
}
