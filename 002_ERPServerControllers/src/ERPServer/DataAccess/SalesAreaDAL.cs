/*
 * Reads and saves sales areas through DbConnectionInfo: a sorted and filtered page of them, a
 * single area by code, and a save that stamps the row first.
 */
using Dapper;
using ERPServer.Models.DataTables;
using ImsPosLibraryCore.Models;
using System;
using System.Threading.Tasks;

namespace ERPServer.DataAccess
{
    /// <summary>
    /// Sales areas (table SALESAREA, key SalesAreaCode; ParentSalesAreaCode the area above).
    /// </summary>
    public class SalesAreaDAL
    {
        /// <summary>
        /// The paged read and the single read share this column list; the single read appends its
        /// WHERE.
        /// </summary>
        private const string SalesAreaQuery = "SELECT [SalesAreaCode], [SalesAreaName], [ParentSalesAreaCode], [SalesAreaTypeCode], [SalesAreaAddress], [PCL], [STATUS], [STAMP], [CreateBy], [UpdatedBy] FROM [dbo].[SALESAREA]";
        private readonly DbConnectionInfo _dbConnectionInfo;

        public SalesAreaDAL(DbConnectionInfo dbConnectionInfo)
        {
            _dbConnectionInfo = dbConnectionInfo;
        }

        public Task<FunctionResponse> getSalesAreaPagedList(ConnectingUser conUser, int currentPage, int maxResultCount, string sort, string filters)
        {
            return _dbConnectionInfo.getPagedList(conUser, SalesAreaQuery, currentPage, maxResultCount, sort, filters, "SalesAreaName");
        }

        public Task<FunctionResponse> saveSalesArea(ConnectingUser conUser, FunctionRequest<TSalesAreaHierarchy> param)
        {
            // STAMP is set to the server's local time before each save. A null request or null
            // data skips this and goes straight to SaveInDatabase.
            if (param?.data != null)
                param.data.STAMP = DateTime.Now;
            return _dbConnectionInfo.SaveInDatabase(conUser, param, "[dbo].[SALESAREA]", "SalesAreaCode", "Sales area");
        }

        public Task<FunctionResponse> getSalesArea(ConnectingUser conUser, TSalesAreaHierarchy param)
        {
            // A missing code matches no row, and Found then answers status "error" with "Sales
            // area not found".
            return _dbConnectionInfo.Run(conUser, async con =>
                RequestBody.Found(await con.QueryFirstOrDefaultAsync<TSalesAreaHierarchy>(SalesAreaQuery + " WHERE [SalesAreaCode] = @SalesAreaCode", new { param.SalesAreaCode }), "Sales area"));
        }
    }
}
