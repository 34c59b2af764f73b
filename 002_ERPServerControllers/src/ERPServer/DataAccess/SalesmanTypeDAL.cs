/*
 * Lists, pages, reads and saves salesman types through the shared DbConnectionInfo. Unlike the
 * other data classes, the list and the single read are typed as SalesManTypeDto.
 */
using Dapper;
using ERPServer.Models;
using ImsPosLibraryCore.Models;
using System.Threading.Tasks;

namespace ERPServer.DataAccess
{
    /// <summary>
    /// Salesman types (table SALESMANTYPE, key Id).
    /// </summary>
    public class SalesmanTypeDAL
    {
        /// <summary>
        /// Callers append ORDER BY, a WHERE on Id, or nothing, for paging.
        /// </summary>
        private const string SalesmanTypeQuery = "SELECT [Id], [Name] FROM [dbo].[SALESMANTYPE]";
        private readonly DbConnectionInfo _dbConnectionInfo;

        public SalesmanTypeDAL(DbConnectionInfo dbConnectionInfo)
        {
            _dbConnectionInfo = dbConnectionInfo;
        }

        public Task<FunctionResponse> getSalesmanTypeList(ConnectingUser conUser)
        {
            // The type argument gives typed rows instead of dynamic ones.
            return _dbConnectionInfo.getList<SalesManTypeDto>(conUser, SalesmanTypeQuery + " ORDER BY [Name]");
        }

        public Task<FunctionResponse> getSalesmanTypePagedList(ConnectingUser conUser, PagedQueryRequestDto query)
        {
            // A missing request becomes a default DTO before its fields are read.
            query = query ?? new PagedQueryRequestDto();
            return _dbConnectionInfo.getPagedList(conUser, SalesmanTypeQuery, query.currentPage, query.maxResultCount, query.sort, query.filters, "Name");
        }

        public Task<FunctionResponse> getSalesmanType(ConnectingUser conUser, object queryObj)
        {
            // The Id comes out of the request body through RequestBody.Field; "Salesman type not
            // found" is the message for no match.
            return _dbConnectionInfo.getRecord<SalesManTypeDto>(conUser, SalesmanTypeQuery + " WHERE [Id] = @Id", new { Id = RequestBody.Field(queryObj, "Id") }, "Salesman type not found");
        }

        public Task<FunctionResponse> saveSalesmanType(ConnectingUser conUser, FunctionRequest<SalesManTypeDto> param)
        {
            // Id is the key column passed to SaveInDatabase with the typed request.
            return _dbConnectionInfo.SaveInDatabase(conUser, param, "[dbo].[SALESMANTYPE]", "Id", "Salesman type");
        }
    }
}
