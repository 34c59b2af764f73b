/*
 * Reads, pages, saves and deletes cost-centre rows. Every call goes through the shared
 * DbConnectionInfo with the calling user. Reads start from the one column list in CostCenterQuery
 * and add their own WHERE and ORDER BY. Each result comes back in a FunctionResponse with status
 * "ok" or "error".
 */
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
        /// <summary>
        /// Has no WHERE or ORDER BY, so callers can append their own clauses, each of which starts
        /// with a space.
        /// </summary>
        private const string CostCenterQuery = "SELECT [CostCenterID], [CostCenterName], [DIVISION], [PARENT], [type], [COMPANYID] FROM [dbo].[COSTCENTER]";
        private readonly DbConnectionInfo _dbConnectionInfo;

        public CostCenterDal(DbConnectionInfo dbConnectionInfo)
        {
            _dbConnectionInfo = dbConnectionInfo;
        }

        /// <summary>
        /// The cost centres of the user's division.
        /// </summary>
        public Task<FunctionResponse> getCostCenterList(ConnectingUser conUser)
        {
            return _dbConnectionInfo.Run(conUser, async con =>
            {
                // A user with no profile sends DIVISION as null, and [DIVISION] = NULL matches no
                // row under SQL Server's default null handling, so the list comes back empty
                // instead of failing.
                var costCenters = await con.QueryAsync<COSTCENTER>(CostCenterQuery + " WHERE [DIVISION] = @DIVISION ORDER BY [CostCenterName]", new { DIVISION = conUser.userProfile?.userDivision });
                return new FunctionResponse { status = "ok", result = costCenters };
            });
        }

        public Task<FunctionResponse> getCostCenterPagedList(ConnectingUser conUser, PagedQueryRequestDto options)
        {
            // Hands the bare query to getPagedList together with the page number, page size, sort,
            // filters and the column name CostCenterName; paging and ordering are left to it.
            return _dbConnectionInfo.getPagedList(conUser, CostCenterQuery, options.currentPage, options.maxResultCount, options.sort, options.filters, "CostCenterName");
        }

        public Task<FunctionResponse> getAllCostCenterList(ConnectingUser conUser)
        {
            return _dbConnectionInfo.Run(conUser, async con =>
            {
                var costCenters = await con.QueryAsync<COSTCENTER>(CostCenterQuery + " ORDER BY [CostCenterName]");
                return new FunctionResponse { status = "ok", result = costCenters };
            });
        }

        public Task<FunctionResponse> getCostCenter(ConnectingUser conUser, FunctionRequest<COSTCENTER> queryObj)
        {
            return _dbConnectionInfo.Run(conUser, async con =>
            {
                // A null queryObj.data throws here, inside the lambda. An id with no row yields
                // null, which is reported as an error rather than as an empty ok.
                var costCenter = await con.QueryFirstOrDefaultAsync<COSTCENTER>(CostCenterQuery + " WHERE [CostCenterID] = @CostCenterID", new { queryObj.data.CostCenterID });
                if (costCenter == null)
                    return new FunctionResponse { status = "error", result = "Cost center not found" };
                return new FunctionResponse { status = "ok", result = costCenter };
            });
        }

        public Task<FunctionResponse> saveCostCenter(ConnectingUser conUser, FunctionRequest<COSTCENTER> param)
        {
            return _dbConnectionInfo.SaveInDatabase(conUser, param, "[dbo].[COSTCENTER]", "CostCenterID", "Cost center");
        }

        public Task<FunctionResponse> deleteCostCenter(ConnectingUser conUser, FunctionRequest<COSTCENTER> queryObj)
        {
            return _dbConnectionInfo.Run(conUser, async con =>
            {
                // ExecuteAsync returns the number of affected rows, so 0 means no row had this id
                // and the caller gets an error instead of a silent success.
                int rows = await con.ExecuteAsync("DELETE FROM [dbo].[COSTCENTER] WHERE [CostCenterID] = @CostCenterID", new { queryObj.data.CostCenterID });
                if (rows == 0)
                    return new FunctionResponse { status = "error", result = "Cost center not found" };
                return new FunctionResponse { status = "ok", result = "Cost center deleted" };
            });
        }
    }
}
