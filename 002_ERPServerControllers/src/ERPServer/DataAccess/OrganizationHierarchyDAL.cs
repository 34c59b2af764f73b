/*
 * Reads and saves organisation hierarchy rows through DbConnectionInfo. Typed lists and single
 * records map into OrganizationHierarchyDto, while the parent list and the paged list are built
 * from the same table. Saving stamps the row with the server's time and hands the request to
 * SaveInDatabase with OrgCode as the key.
 */
using Dapper;
using ERPServer.Models.Dto;
using ImsPosLibraryCore.Models;
using System;
using System.Threading.Tasks;

namespace ERPServer.DataAccess
{
    /// <summary>
    /// The organisation hierarchy (table ORGANIZATIONHIERARCHY, key OrgCode; ParentOrgCode the one above).
    /// </summary>
    public class OrganizationHierarchyDAL
    {
        private const string OrganizationQuery = "SELECT [OrgCode], [OrgName], [ParentOrgCode], [PCL], [OrgAddress], [SAPCode], [orgType], [Status], [STAMP], [CreateBy], [UpdatedBy] FROM [dbo].[ORGANIZATIONHIERARCHY]";
        private readonly DbConnectionInfo _dbConnectionInfo;

        public OrganizationHierarchyDAL(DbConnectionInfo dbConnectionInfo)
        {
            _dbConnectionInfo = dbConnectionInfo;
        }

        public Task<FunctionResponse> getOrganizationHierarchyList(ConnectingUser conUser)
        {
            return _dbConnectionInfo.getList<OrganizationHierarchyDto>(conUser, OrganizationQuery + " ORDER BY [OrgName]");
        }

        /// <summary>
        /// The organisations that a new one can stand under: the code and name of each.
        /// </summary>
        public Task<FunctionResponse> getOranizationHierarchyParentList(ConnectingUser conUser)
        {
            // Every organisation is offered, with no filter on Status or orgType.
            return _dbConnectionInfo.getList(conUser, "SELECT [OrgCode], [OrgName] FROM [dbo].[ORGANIZATIONHIERARCHY] ORDER BY [OrgName]");
        }

        public Task<FunctionResponse> getOrganizationHierarchyPagedList(ConnectingUser conUser, int currentPage, int maxResultCount, string sort, string filters)
        {
            // The base query goes in without ORDER BY, so sorting and filtering are left to
            // getPagedList with the sort and filters given.
            return _dbConnectionInfo.getPagedList(conUser, OrganizationQuery, currentPage, maxResultCount, sort, filters, "OrgName");
        }

        public Task<FunctionResponse> getOrganizationHierarchy(ConnectingUser conUser, object queryObj)
        {
            return _dbConnectionInfo.getRecord<OrganizationHierarchyDto>(conUser, OrganizationQuery + " WHERE [OrgCode] = @OrgCode", new { OrgCode = RequestBody.Field(queryObj, "OrgCode") }, "Organization not found");
        }

        public Task<FunctionResponse> saveOrganizationHierarchy(ConnectingUser conUser, FunctionRequest<OrganizationHierarchyDto> param)
        {
            // STAMP is overwritten with the server's local time, whatever the client sent. A null
            // request or null data skips the stamp but is still passed on to SaveInDatabase.
            if (param?.data != null)
                param.data.STAMP = DateTime.Now;
            return _dbConnectionInfo.SaveInDatabase(conUser, param, "[dbo].[ORGANIZATIONHIERARCHY]", "OrgCode", "Organization");
        }
    }
}
