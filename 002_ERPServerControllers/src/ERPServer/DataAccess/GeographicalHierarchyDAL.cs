/*
 * Serves the geographical hierarchy and the product category lines to the forms. It gives full
 * lists sorted by name, a page of places, one place by Id, the candidate parents of a level, and a
 * save. Every method hands its SQL and parameters to the shared DbConnectionInfo. All reads of the
 * hierarchy start from the column list in GeographyQuery, so a column added there shows up in each
 * of them.
 */
using Dapper;
using ERPServer.Models.Dto;
using ImsPosLibraryCore.Models;
using System.Threading.Tasks;

namespace ERPServer.DataAccess
{
    /// <summary>
    /// The geographical hierarchy (table GEOGRAPHICALHIERARCHY, key Id; PARENT the CODE of the place
    /// above, Type its level) and the product category lines (table PCL).
    /// </summary>
    public class GeographicalHierarchyDAL
    {
        /// <summary>
        /// Has no WHERE or ORDER BY of its own, so each caller appends one of them directly after
        /// it.
        /// </summary>
        private const string GeographyQuery = "SELECT [Id], [NAME], [CODE], [PARENT], [PCL], [Type], [Route] FROM [dbo].[GEOGRAPHICALHIERARCHY]";
        private readonly DbConnectionInfo _dbConnectionInfo;

        public GeographicalHierarchyDAL(DbConnectionInfo dbConnectionInfo)
        {
            _dbConnectionInfo = dbConnectionInfo;
        }

        public Task<FunctionResponse> getGeographicalHierarchyList(ConnectingUser conUser)
        {
            return _dbConnectionInfo.getList<GeographicalHierarchyDto>(conUser, GeographyQuery + " ORDER BY [NAME]");
        }

        public Task<FunctionResponse> getProductCategoryLine(ConnectingUser conUser)
        {
            return _dbConnectionInfo.getList(conUser, "SELECT [PCL], [PCLNAME] FROM [dbo].[PCL] ORDER BY [PCLNAME]");
        }

        /// <summary>
        /// The places that a new one can stand under: those of the level (Type) that queryObj names, else all.
        /// </summary>
        public Task<FunctionResponse> getGeographicalHierarchyParentList(ConnectingUser conUser, object queryObj)
        {
            // When the body has no Type, or Type is not a string, the as cast yields null and
            // @Type IS NULL holds, so every place is returned. When Type is given, only rows whose
            // Type equals it come back.
            return _dbConnectionInfo.Run(conUser, async con => new FunctionResponse
            {
                status = "ok",
                result = await con.QueryAsync<GeographicalHierarchyDto>(GeographyQuery + " WHERE @Type IS NULL OR [Type] = @Type ORDER BY [NAME]", new { Type = RequestBody.Field(queryObj, "Type") as string })
            });
        }

        public Task<FunctionResponse> getGeographicalHierarchyPagedList(ConnectingUser conUser, int currentPage, int maxResultCount, string sort, string filters)
        {
            // NAME is handed on as the sort that applies when the request gives none.
            return _dbConnectionInfo.getPagedList(conUser, GeographyQuery, currentPage, maxResultCount, sort, filters, "NAME");
        }

        public Task<FunctionResponse> getGeographicalHierarchy(ConnectingUser conUser, object queryObj)
        {
            // The Id from the request body is bound as it is, and a missing row gives the
            // "Geographical hierarchy not found" message.
            return _dbConnectionInfo.getRecord<GeographicalHierarchyDto>(conUser, GeographyQuery + " WHERE [Id] = @Id", new { Id = RequestBody.Field(queryObj, "Id") }, "Geographical hierarchy not found");
        }

        public Task<FunctionResponse> saveGeographcialHierarchy(ConnectingUser conUser, FunctionRequest<GeographicalHierarchyDto> param)
        {
            // Id is passed as the key column of GEOGRAPHICALHIERARCHY for the save.
            return _dbConnectionInfo.SaveInDatabase(conUser, param, "[dbo].[GEOGRAPHICALHIERARCHY]", "Id", "Geographical hierarchy");
        }
    }
}
