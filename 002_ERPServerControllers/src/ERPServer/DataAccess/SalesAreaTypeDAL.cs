/*
 * Reads and saves sales area types through DbConnectionInfo: the code-and-name list of possible
 * parents, a page of types, a single type by code, and a stamped save. The lookup by code takes an
 * untyped body, which RequestBody.Field reads.
 */
using Dapper;
using ERPServer.Models.Dto;
using ImsPosLibraryCore.Models;
using System;
using System.Threading.Tasks;

namespace ERPServer.DataAccess
{
    /// <summary>
    /// Sales area types (table SALESAREATYPE, key SalesAreaTypeCode; ParentSalesAreaTypeCode the type above).
    /// </summary>
    public class SalesAreaTypeDAL
    {
        private const string SalesAreaTypeQuery = "SELECT [SalesAreaTypeCode], [SalesAreaTypeName], [ParentSalesAreaTypeCode], [STATUS], [STAMP], [CreateBy], [UpdatedBy] FROM [dbo].[SALESAREATYPE]";
        private readonly DbConnectionInfo _dbConnectionInfo;

        public SalesAreaTypeDAL(DbConnectionInfo dbConnectionInfo)
        {
            _dbConnectionInfo = dbConnectionInfo;
        }

        /// <summary>
        /// The types that a new one can stand under: the code and name of each.
        /// </summary>
        public Task<FunctionResponse> getParentSalesAreaTypeCode(ConnectingUser conUser)
        {
            // Returns an untyped list of only the code and name of every type, sorted by name.
            return _dbConnectionInfo.getList(conUser, "SELECT [SalesAreaTypeCode], [SalesAreaTypeName] FROM [dbo].[SALESAREATYPE] ORDER BY [SalesAreaTypeName]");
        }

        public Task<FunctionResponse> getSalesAreaTypePagedList(ConnectingUser conUser, int currentPage, int maxResultCount, string sort, string filters)
        {
            return _dbConnectionInfo.getPagedList(conUser, SalesAreaTypeQuery, currentPage, maxResultCount, sort, filters, "SalesAreaTypeName");
        }

        public Task<FunctionResponse> getSalesAreaType(ConnectingUser conUser, object queryObj)
        {
            // Field takes SalesAreaTypeCode, ignoring case, from data or from the bare object and
            // gives its scalar value. When the field is missing or not a scalar it gives null, so
            // no row matches and "Sales area type not found" is passed along for that case.
            return _dbConnectionInfo.getRecord<SalesAreaTypeDto>(conUser, SalesAreaTypeQuery + " WHERE [SalesAreaTypeCode] = @SalesAreaTypeCode", new { SalesAreaTypeCode = RequestBody.Field(queryObj, "SalesAreaTypeCode") }, "Sales area type not found");
        }

        public Task<FunctionResponse> saveSalesAreaType(ConnectingUser conUser, FunctionRequest<SalesAreaTypeDto> param)
        {
            // STAMP takes the server's local time just before the save; a null request or null
            // data skips this step.
            if (param?.data != null)
                param.data.STAMP = DateTime.Now;
            return _dbConnectionInfo.SaveInDatabase(conUser, param, "[dbo].[SALESAREATYPE]", "SalesAreaTypeCode", "Sales area type");
        }
    }
}
