/*
 * Reads and saves claim types through DbConnectionInfo: a list, a paged list, a single look-up by
 * ID, and a save keyed on ClaimTypeID.
 */
using Dapper;
using ERPServer.Models;
using ImsPosLibraryCore.Models;
using Newtonsoft.Json.Linq;
using System.Threading.Tasks;

namespace ERPServer.DataAccess
{
    /// <summary>
    /// Claim types (table CLAIMTYPE, key ClaimTypeID).
    /// </summary>
    public class ClaimTypeDAL
    {
        private const string ClaimTypeQuery = "SELECT [ClaimTypeID], [ClaimTypeName], [Remarks], [Status] FROM [dbo].[CLAIMTYPE]";
        private readonly DbConnectionInfo _dbConnectionInfo;

        public ClaimTypeDAL(DbConnectionInfo dbConnectionInfo)
        {
            _dbConnectionInfo = dbConnectionInfo;
        }

        public Task<FunctionResponse> getClaimTypeList(ConnectingUser conUser)
        {
            return _dbConnectionInfo.getList<ClaimTypeDto>(conUser, ClaimTypeQuery + " ORDER BY [ClaimTypeName]");
        }

        public Task<FunctionResponse> getClaimTypePagedList(ConnectingUser conUser, PagedQueryRequestDto query)
        {
            // A null request is replaced by a new PagedQueryRequestDto, so its default paging
            // values apply.
            query = query ?? new PagedQueryRequestDto();
            return _dbConnectionInfo.getPagedList(conUser, ClaimTypeQuery, query.currentPage, query.maxResultCount, query.sort, query.filters, "ClaimTypeName");
        }

        public Task<FunctionResponse> getClaimType(ConnectingUser conUser, object queryObj)
        {
            // The ID is read from data.ClaimTypeID before any connection is used; if data or the
            // ID is missing or not numeric, this line throws instead of returning an error
            // response.
            int id = (int)JObject.FromObject(queryObj)["data"]["ClaimTypeID"];
            return _dbConnectionInfo.Run(conUser, async con =>
            {
                var claimType = await con.QueryFirstOrDefaultAsync<ClaimTypeDto>(ClaimTypeQuery + " WHERE [ClaimTypeID] = @id", new { id });
                // QueryFirstOrDefaultAsync yields null when no row matches, and that case becomes
                // the not-found error.
                if (claimType == null)
                    return new FunctionResponse { status = "error", result = "Claim type not found" };
                return new FunctionResponse { status = "ok", result = claimType };
            });
        }

        public Task<FunctionResponse> saveClaimType(ConnectingUser conUser, FunctionRequest<ClaimTypeDto> param)
        {
            return _dbConnectionInfo.SaveInDatabase(conUser, param, "[dbo].[CLAIMTYPE]", "ClaimTypeID", "Claim type");
        }
    }
}
