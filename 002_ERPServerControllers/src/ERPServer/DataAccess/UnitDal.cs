/*
 * Lists, pages, saves, reads and deletes units of measure, building every read on one SELECT and
 * running the work through DbConnectionInfo. The single-unit read and the delete take the UnitID
 * from the request's data object. Both turn a missing row into an error response rather than an
 * empty result.
 */
using Dapper;
using ImsPosLibraryCore.BusinessModels;
using ImsPosLibraryCore.Models;
using System;
using System.Data.SqlClient;
using System.Threading.Tasks;

namespace ERPServer.DataAccess
{
    /// <summary>
    /// Units of measure (table UNIT, key UnitID).
    /// </summary>
    public class UnitDal
    {
        /// <summary>
        /// The base SELECT has no WHERE or ORDER BY, so the list, the paged list and the lookup by
        /// UnitID each add their own.
        /// </summary>
        private const string UnitQuery = "SELECT [UnitID], [UnitName] FROM [dbo].[UNIT]";
        private readonly DbConnectionInfo _dbConnectionInfo;

        public UnitDal(DbConnectionInfo dbConnectionInfo)
        {
            _dbConnectionInfo = dbConnectionInfo;
        }

        public Task<FunctionResponse> getUnitList(ConnectingUser conUser)
        {
            return _dbConnectionInfo.Run(conUser, async con =>
            {
                // Rows are mapped into Unit objects by column name.
                var units = await con.QueryAsync<Unit>(UnitQuery + " ORDER BY [UnitName]");
                return new FunctionResponse { status = "ok", result = units };
            });
        }

        public Task<FunctionResponse> getUnitPagedList(ConnectingUser conUser, int currentPage, int maxResultCount, string sort, string filters)
        {
            return _dbConnectionInfo.getPagedList(conUser, UnitQuery, currentPage, maxResultCount, sort, filters, "UnitName");
        }

        public Task<FunctionResponse> saveUnit(ConnectingUser conUser, FunctionRequest<Unit> param)
        {
            return _dbConnectionInfo.SaveInDatabase(conUser, param, "[dbo].[UNIT]", "UnitID", "Unit");
        }

        public Task<FunctionResponse> getUnitMaster(ConnectingUser conUser, FunctionRequest<Unit> queryObj)
        {
            return _dbConnectionInfo.Run(conUser, async con =>
            {
                // queryObj.data.UnitID is read inside the lambda, so a request without data throws
                // there, within the work that Run invokes.
                var unit = await con.QueryFirstOrDefaultAsync<Unit>(UnitQuery + " WHERE [UnitID] = @UnitID", new { queryObj.data.UnitID });
                // No row with that UnitID gives an error rather than an ok with a null result.
                if (unit == null)
                    return new FunctionResponse { status = "error", result = "Unit not found" };
                return new FunctionResponse { status = "ok", result = unit };
            });
        }

        public Task<FunctionResponse> deleteUnitMaster(ConnectingUser conUser, FunctionRequest<Unit> queryObj)
        {
            return _dbConnectionInfo.Run(conUser, async con =>
            {
                // ExecuteAsync returns the number of rows deleted, so 0 means no unit had that
                // UnitID.
                int rows = await con.ExecuteAsync("DELETE FROM [dbo].[UNIT] WHERE [UnitID] = @UnitID", new { queryObj.data.UnitID });
                if (rows == 0)
                    return new FunctionResponse { status = "error", result = "Unit not found" };
                return new FunctionResponse { status = "ok", result = "Unit deleted" };
            });
        }
    }
}
