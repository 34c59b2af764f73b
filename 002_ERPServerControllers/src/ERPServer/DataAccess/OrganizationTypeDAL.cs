/*
 * Reads and saves organisation types in the same way as the hierarchy. Lists and records come back
 * as OrganizationTypeMasterDto, the paged list runs over the base query, and saves are keyed by
 * OrgTypeCode through SaveInDatabase.
 */
using Dapper;
using ERPServer.Models.Dto;
using ImsPosLibraryCore.Models;
using System;
using System.Threading.Tasks;

namespace ERPServer.DataAccess
{
    /// <summary>
    /// Organisation types (table ORGANIZATION_TYPE_MASTER, key OrgTypeCode).
    /// </summary>
    public class OrganizationTypeDAL
    {
        private const string OrganizationTypeQuery = "SELECT [OrgTypeCode], [OrgTypeName], [Status], [STAMP], [CreateBy], [UpdatedBy] FROM [dbo].[ORGANIZATION_TYPE_MASTER]";
        private readonly DbConnectionInfo _dbConnectionInfo;

        public OrganizationTypeDAL(DbConnectionInfo dbConnectionInfo)
        {
            _dbConnectionInfo = dbConnectionInfo;
        }

        public Task<FunctionResponse> getOrganizationTypeList(ConnectingUser conUser)
        {
            return _dbConnectionInfo.getList<OrganizationTypeMasterDto>(conUser, OrganizationTypeQuery + " ORDER BY [OrgTypeName]");
        }

        public Task<FunctionResponse> getOrganizationTypePagedList(ConnectingUser conUser, int currentPage, int maxResultCount, string sort, string filters)
        {
            // The base query has no WHERE or ORDER BY, so getPagedList gets it bare along with the
            // caller's sort and filters.
            return _dbConnectionInfo.getPagedList(conUser, OrganizationTypeQuery, currentPage, maxResultCount, sort, filters, "OrgTypeName");
        }

        public Task<FunctionResponse> getOrganizationType(ConnectingUser conUser, object queryObj)
        {
            return _dbConnectionInfo.getRecord<OrganizationTypeMasterDto>(conUser, OrganizationTypeQuery + " WHERE [OrgTypeCode] = @OrgTypeCode", new { OrgTypeCode = RequestBody.Field(queryObj, "OrgTypeCode") }, "Organization type not found");
        }

        public Task<FunctionResponse> saveOrganizationType(ConnectingUser conUser, FunctionRequest<OrganizationTypeMasterDto> param)
        {
            // STAMP takes the server's local time on every save; without data the request is
            // passed on unstamped.
            if (param?.data != null)
                param.data.STAMP = DateTime.Now;
            return _dbConnectionInfo.SaveInDatabase(conUser, param, "[dbo].[ORGANIZATION_TYPE_MASTER]", "OrgTypeCode", "Organization type");
        }
    }
}
