using Dapper;
using ERPServer.Models;
using ImsPosLibraryCore.Models;
using System;
using System.Data.SqlClient;
using System.Threading.Tasks;

namespace ERPServer.DataAccess
{
    /// <summary>
    /// Cost centres (table COSTCENTER, key CostCenterID).
    /// </summary>
    public class CostCenterDal
    {
        private const string CostCenterQuery = "SELECT [CostCenterID], [CostCenterName], [DIVISION], [PARENT], [type], [COMPANYID] FROM [dbo].[COSTCENTER]";
        private readonly DbConnectionInfo _dbConnectionInfo;

        public CostCenterDal(DbConnectionInfo dbConnectionInfo)
        {
            _dbConnectionInfo = dbConnectionInfo;
        }

        /// <summary>
        /// The cost centres of the user's division.
        /// </summary>
        public async Task<FunctionResponse> getCostCenterList(ConnectingUser conUser)
        {
            try
            {
                using (var con = new SqlConnection(conUser.userConnectionString))
                {
                    var costCenters = await con.QueryAsync<COSTCENTER>(CostCenterQuery + " WHERE [DIVISION] = @DIVISION ORDER BY [CostCenterName]", new { DIVISION = conUser.userProfile?.userDivision });
                    return new FunctionResponse { status = "ok", result = costCenters };
                }
            }
            catch (Exception ex)
            {
                return new FunctionResponse { status = "error", result = ex.Message };
            }
        }

        public Task<FunctionResponse> getCostCenterPagedList(ConnectingUser conUser, PagedQueryRequestDto options)
        {
            return _dbConnectionInfo.getPagedList(conUser, CostCenterQuery, options.currentPage, options.maxResultCount, options.sort, options.filters, "CostCenterName");
        }

        public async Task<FunctionResponse> getAllCostCenterList(ConnectingUser conUser)
        {
            try
            {
                using (var con = new SqlConnection(conUser.userConnectionString))
                {
                    var costCenters = await con.QueryAsync<COSTCENTER>(CostCenterQuery + " ORDER BY [CostCenterName]");
                    return new FunctionResponse { status = "ok", result = costCenters };
                }
            }
            catch (Exception ex)
            {
                return new FunctionResponse { status = "error", result = ex.Message };
            }
        }

        public async Task<FunctionResponse> getCostCenter(ConnectingUser conUser, FunctionRequest<COSTCENTER> queryObj)
        {
            try
            {
                using (var con = new SqlConnection(conUser.userConnectionString))
                {
                    var costCenter = await con.QueryFirstOrDefaultAsync<COSTCENTER>(CostCenterQuery + " WHERE [CostCenterID] = @CostCenterID", new { queryObj.data.CostCenterID });
                    if (costCenter == null)
                        return new FunctionResponse { status = "error", result = "Cost center not found" };
                    return new FunctionResponse { status = "ok", result = costCenter };
                }
            }
            catch (Exception ex)
            {
                return new FunctionResponse { status = "error", result = ex.Message };
            }
        }

        public async Task<FunctionResponse> saveCostCenter(ConnectingUser conUser, FunctionRequest<COSTCENTER> param)
        {
            try
            {
                return await _dbConnectionInfo.SaveInDatabase(conUser, param, "[dbo].[COSTCENTER]", "CostCenterID", "Cost center");
            }
            catch (Exception ex)
            {
                return new FunctionResponse { status = "error", result = ex.Message };
            }
        }

        public async Task<FunctionResponse> deleteCostCenter(ConnectingUser conUser, FunctionRequest<COSTCENTER> queryObj)
        {
            try
            {
                using (var con = new SqlConnection(conUser.userConnectionString))
                {
                    int rows = await con.ExecuteAsync("DELETE FROM [dbo].[COSTCENTER] WHERE [CostCenterID] = @CostCenterID", new { queryObj.data.CostCenterID });
                    if (rows == 0)
                        return new FunctionResponse { status = "error", result = "Cost center not found" };
                    return new FunctionResponse { status = "ok", result = "Cost center deleted" };
                }
            }
            catch (Exception ex)
            {
                return new FunctionResponse { status = "error", result = ex.Message };
            }
        }
    }
}
