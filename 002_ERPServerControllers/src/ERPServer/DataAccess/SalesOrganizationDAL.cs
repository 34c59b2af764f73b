/*
 * Reads and saves sales organisations through DbConnectionInfo: a list ordered by name, a page of
 * them, a single organisation by Id, and a save keyed on Id with no stamping.
 */
using Dapper;
using ERPServer.Models.Dto;
using ImsPosLibraryCore.Models;
using System.Threading.Tasks;

namespace ERPServer.DataAccess
{
    /// <summary>
    /// Sales organisations (table SALESORGANIZATION, key Id).
    /// </summary>
    public class SalesOrganizationDAL
    {
        /// <summary>
        /// Every read here shares this column list.
        /// </summary>
        private const string SalesOrganizationQuery = "SELECT [Id], [Name], [Address], [Parent] FROM [dbo].[SALESORGANIZATION]";
        private readonly DbConnectionInfo _dbConnectionInfo;

        public SalesOrganizationDAL(DbConnectionInfo dbConnectionInfo)
        {
            _dbConnectionInfo = dbConnectionInfo;
        }

        public Task<FunctionResponse> getSalesOrganizationList(ConnectingUser conUser)
        {
            return _dbConnectionInfo.getList<SalesOrganizationDto>(conUser, SalesOrganizationQuery + " ORDER BY [Name]");
        }

        public Task<FunctionResponse> getSalesOrganizationPagedList(ConnectingUser conUser, int currentPage, int maxResultCount, string sort, string filters)
        {
            // Name is passed as the default sort.
            return _dbConnectionInfo.getPagedList(conUser, SalesOrganizationQuery, currentPage, maxResultCount, sort, filters, "Name");
        }

        public Task<FunctionResponse> getSalesOrganization(ConnectingUser conUser, object queryObj)
        {
            // Id comes from { data: { Id } } or from the bare { Id }, ignoring case. A missing or
            // non-scalar Id becomes null, which no row's Id equals.
            return _dbConnectionInfo.getRecord<SalesOrganizationDto>(conUser, SalesOrganizationQuery + " WHERE [Id] = @Id", new { Id = RequestBody.Field(queryObj, "Id") }, "Sales organization not found");
        }

        public Task<FunctionResponse> saveSalesOrganization(ConnectingUser conUser, FunctionRequest<SalesOrganizationDto> param)
        {
            return _dbConnectionInfo.SaveInDatabase(conUser, param, "[dbo].[SALESORGANIZATION]", "Id", "Sales organization");
        }
    }
}
