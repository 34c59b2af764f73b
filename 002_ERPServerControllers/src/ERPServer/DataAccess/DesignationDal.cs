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

        public async Task<FunctionResponse> getDesignationList(ConnectingUser conUser)
        {
            try
            {
                using (var con = new SqlConnection(conUser.userConnectionString))
                {
                    var list = await con.QueryAsync(DesignationQuery + " ORDER BY [DesignationName]");
                    return new FunctionResponse { status = "ok", result = list };
                }
            }
            catch (Exception ex)
            {
                return new FunctionResponse { status = "error", result = ex.Message };
            }
        }

        public async Task<FunctionResponse> SaveDesignation(ConnectingUser conUser, object param)
        {
            try
            {
                return await _dbConnectionInfo.SaveInDatabase(conUser, param, "[dbo].[DESIGNATION]", "DesignationID", "Designation");
            }
            catch (Exception ex)
            {
                return new FunctionResponse { status = "error", result = ex.Message };
            }
        }

        /// <summary>
        /// queryObj is { data: { DesignationID } } as the other reads take it, or the bare { DesignationID }.
        /// </summary>
        public async Task<FunctionResponse> getDesignation(ConnectingUser conUser, object queryObj)
        {
            try
            {
                JObject body = JObject.FromObject(queryObj);
                var data = body["data"] as JObject ?? body;
                using (var con = new SqlConnection(conUser.userConnectionString))
                {
                    var record = await con.QueryFirstOrDefaultAsync(DesignationQuery + " WHERE [DesignationID] = @DesignationID", new { DesignationID = (int?)data["DesignationID"] });
                    if (record == null)
                        return new FunctionResponse { status = "error", result = "Designation not found" };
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
