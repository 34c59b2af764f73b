/*
 * Reads and saves sales hierarchy levels through DbConnectionInfo: a full list, an id-and-name
 * list of possible parents, a page of levels, a single level by ID, and a save keyed on Id. Unlike
 * the sales area saves, it sets no STAMP.
 */
using Dapper;
using ERPServer.Models.Dto;
using ImsPosLibraryCore.Models;
using System.Threading.Tasks;

namespace ERPServer.DataAccess
{
    /// <summary>
    /// The sales hierarchy (table SALESHIERARCHY_MASTER, key ID; PARENT the CODE of the level above).
    /// </summary>
    public class SalesHierarchyDAL
    {
        /// <summary>
        /// The full list, the page and the single read share this column list.
        /// </summary>
        private const string SalesHierarchyQuery = "SELECT [ID], [NAME], [CODE], [PARENT], [EMAIL], [STATUS] FROM [dbo].[SALESHIERARCHY_MASTER]";
        private readonly DbConnectionInfo _dbConnectionInfo;

        public SalesHierarchyDAL(DbConnectionInfo dbConnectionInfo)
        {
            _dbConnectionInfo = dbConnectionInfo;
        }

        public Task<FunctionResponse> getSalesHierarchyList(ConnectingUser conUser)
        {
            return _dbConnectionInfo.getList(conUser, SalesHierarchyQuery + " ORDER BY [NAME]");
        }

        /// <summary>
        /// The levels that a new one can stand under: the id and name of each.
        /// </summary>
        public Task<FunctionResponse> getSalesHierarchyParent(ConnectingUser conUser)
        {
            // Returns an untyped list of only the ID and NAME of every level, sorted by name.
            return _dbConnectionInfo.getList(conUser, "SELECT [ID], [NAME] FROM [dbo].[SALESHIERARCHY_MASTER] ORDER BY [NAME]");
        }

        public Task<FunctionResponse> getSalesHierarchyPagedList(ConnectingUser conUser, int currentPage, int maxResultCount, string sort, string filters)
        {
            return _dbConnectionInfo.getPagedList(conUser, SalesHierarchyQuery, currentPage, maxResultCount, sort, filters, "NAME");
        }

        public Task<FunctionResponse> getSalesHierarchy(ConnectingUser conUser, object queryObj)
        {
            // Rows are read as dynamic, so the record carries the selected columns rather than the
            // fields of a DTO. Field gives the JSON scalar for ID: for example, {"data":{"id":5}}
            // gives 5. With no ID the parameter is null and matches no row.
            return _dbConnectionInfo.getRecord<dynamic>(conUser, SalesHierarchyQuery + " WHERE [ID] = @ID", new { ID = RequestBody.Field(queryObj, "ID") }, "Sales hierarchy not found");
        }

        public Task<FunctionResponse> saveSalesHierarchy(ConnectingUser conUser, FunctionRequest<SalesHierarchyDto> param)
        {
            return _dbConnectionInfo.SaveInDatabase(conUser, param, "[dbo].[SALESHIERARCHY_MASTER]", "Id", "Sales hierarchy");
        }
    }
}
