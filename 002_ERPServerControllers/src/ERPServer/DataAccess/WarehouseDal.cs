/*
 * Reads, pages, saves and deletes warehouse rows, each call going through the shared
 * DbConnectionInfo with the caller's ConnectingUser. The full-list and single-row reads run
 * WarehouseQuery under Run and map rows to Warehouse. The paged reads hand the same query,
 * sometimes filtered by WarehouseType, to getPagedList with NAME as the key. A lookup that finds
 * nothing, or a delete that touches no row, returns status "error" with a message rather than
 * throwing.
 */
using Dapper;
using ERPServer.Models;
using ImsPosLibraryCore.Models;
using Newtonsoft.Json.Linq;
using System;
using System.Data.SqlClient;
using System.Threading.Tasks;

namespace ERPServer.DataAccess
{
    /// <summary>
    /// Warehouses (table RMD_WAREHOUSE, key NAME) and their types.
    /// </summary>
    public class WarehouseDal
    {
        /// <summary>
        /// Column list shared by every warehouse read, so a column added here reaches the list,
        /// paged and single reads alike; callers append WHERE and ORDER BY.
        /// </summary>
        private const string WarehouseQuery = "SELECT [NAME], [ADDRESS], [ISDEFAULT], [DIVISION], [WarehouseType], [COMPANYID], [STATUS] FROM [dbo].[RMD_WAREHOUSE]";
        private readonly DbConnectionInfo _dbConnectionInfo;

        public WarehouseDal(DbConnectionInfo dbConnectionInfo)
        {
            _dbConnectionInfo = dbConnectionInfo;
        }

        public Task<FunctionResponse> getWarehouseList(ConnectingUser conUser)
        {
            return _dbConnectionInfo.Run(conUser, async con =>
            {
                var warehouses = await con.QueryAsync<Warehouse>(WarehouseQuery + " ORDER BY [NAME]");
                return new FunctionResponse { status = "ok", result = warehouses };
            });
        }

        public Task<FunctionResponse> getWarehousePagedList(ConnectingUser conUser, int currentPage, int maxResultCount, string sort, string filters)
        {
            return _dbConnectionInfo.getPagedList(conUser, WarehouseQuery, currentPage, maxResultCount, sort, filters, "NAME");
        }

        public Task<FunctionResponse> getSellableWarehouseForPI(ConnectingUser conUser, int currentPage, int maxResultCount, string sort, string filters)
        {
            return _dbConnectionInfo.getPagedList(conUser, WarehouseQuery + " WHERE [WarehouseType] = @WarehouseType", currentPage, maxResultCount, sort, filters, "NAME", new { WarehouseType = "sellable" });
        }

        public Task<FunctionResponse> getUnsalableWarehousePagedList(ConnectingUser conUser, int currentPage, int maxResultCount, string sort, string filters)
        {
            // Rows with a NULL WarehouseType are dropped here too, since NULL <> 'sellable' is not
            // true in SQL, so an untyped warehouse appears in neither filtered list.
            return _dbConnectionInfo.getPagedList(conUser, WarehouseQuery + " WHERE [WarehouseType] <> @WarehouseType", currentPage, maxResultCount, sort, filters, "NAME", new { WarehouseType = "sellable" });
        }

        public Task<FunctionResponse> getWarehouseTypePagedList(ConnectingUser conUser, int currentPage, int maxResultCount, string sort, string filters)
        {
            // DISTINCT gives one row per type and NULLs are excluded so no blank entry appears;
            // WarehouseType is the paging key because these rows carry no NAME.
            return _dbConnectionInfo.getPagedList(conUser, "SELECT DISTINCT [WarehouseType] FROM [dbo].[RMD_WAREHOUSE] WHERE [WarehouseType] IS NOT NULL", currentPage, maxResultCount, sort, filters, "WarehouseType");
        }

        /// <summary>
        /// queryObj is { data: { NAME } } as the other reads take it, or the bare { NAME }.
        /// </summary>
        public Task<FunctionResponse> getWarehouse(ConnectingUser conUser, object queryObj)
        {
            return _dbConnectionInfo.Run(conUser, async con =>
            {
                JObject body = JObject.FromObject(queryObj);
                var data = body["data"] as JObject ?? body;
                // A missing NAME becomes a null parameter, which matches no row under default SQL
                // null comparison, so the call ends as not found.
                var warehouse = await con.QueryFirstOrDefaultAsync<Warehouse>(WarehouseQuery + " WHERE [NAME] = @NAME", new { NAME = (string)data["NAME"] });
                if (warehouse == null)
                    return new FunctionResponse { status = "error", result = "Warehouse not found" };
                return new FunctionResponse { status = "ok", result = warehouse };
            });
        }

        public Task<FunctionResponse> SaveWarehouse(ConnectingUser conUser, object param)
        {
            return _dbConnectionInfo.SaveInDatabase(conUser, param, "[dbo].[RMD_WAREHOUSE]", "NAME", "Warehouse");
        }

        public Task<FunctionResponse> deleteWarehouse(ConnectingUser conUser, FunctionRequest<Warehouse> queryObj)
        {
            return _dbConnectionInfo.Run(conUser, async con =>
            {
                int rows = await con.ExecuteAsync("DELETE FROM [dbo].[RMD_WAREHOUSE] WHERE [NAME] = @NAME", new { queryObj.data.NAME });
                // ExecuteAsync returns the affected row count, so zero means no warehouse had that
                // NAME.
                if (rows == 0)
                    return new FunctionResponse { status = "error", result = "Warehouse not found" };
                return new FunctionResponse { status = "ok", result = "Warehouse deleted" };
            });
        }
    }
}
