/*
 * Saves and reads payment modes through DbConnectionInfo helpers, with every read built on one
 * shared column list.
 */
using Dapper;
using ERPServer.Models;
using ERPServer.Models.Dto;
using ImsPosLibraryCore.Models;
using System;
using System.Threading.Tasks;

namespace ERPServer.DataAccess
{
    /// <summary>
    /// Tender types: the payment modes of billing (table PAYMENTMODE, key PAYMENTMODEID).
    /// </summary>
    public class TenderTypeDAL
    {
        /// <summary>
        /// The same columns serve the full list, the paged list and the lookup by ID, and ACID and
        /// ACNAME come with each mode.
        /// </summary>
        private const string TenderTypeQuery = "SELECT [PAYMENTMODEID], [PAYMENTMODENAME], [TYPE], [MODE], [STATUS], [STAMP], [CreateBy], [UpdatedBy], [ACID], [ACNAME] FROM [dbo].[PAYMENTMODE]";
        private readonly DbConnectionInfo _dbConnectionInfo;

        public TenderTypeDAL(DbConnectionInfo dbConnectionInfo)
        {
            _dbConnectionInfo = dbConnectionInfo;
        }

        public Task<FunctionResponse> saveFirstTenderType(ConnectingUser conUser, RequestDto<TenderTypeDto> param)
        {
            // Saved into PAYMENTMODE keyed on PAYMENTMODEID, through the stamped save that
            // UtilityDAL also uses for transporters.
            return _dbConnectionInfo.SaveStamped(conUser, param, "[dbo].[PAYMENTMODE]", "PAYMENTMODEID", "Tender type");
        }

        public Task<FunctionResponse> getAllTenderTypeList(ConnectingUser conUser)
        {
            return _dbConnectionInfo.getList(conUser, TenderTypeQuery + " ORDER BY [PAYMENTMODENAME]");
        }

        public Task<FunctionResponse> getTenderTypePagedList(ConnectingUser conUser, int currentPage, int maxResultCount, string sort, string filters)
        {
            return _dbConnectionInfo.getPagedList(conUser, TenderTypeQuery, currentPage, maxResultCount, sort, filters, "PAYMENTMODENAME");
        }

        public Task<FunctionResponse> getTenderTypeList(ConnectingUser conUser, object queryObj)
        {
            // PAYMENTMODEID is read out of the request body. QueryFirstOrDefaultAsync gives null
            // when no mode has that ID, and that null goes to RequestBody.Found with the label
            // "Tender type".
            return _dbConnectionInfo.Run(conUser, async con => RequestBody.Found(
                await con.QueryFirstOrDefaultAsync(TenderTypeQuery + " WHERE [PAYMENTMODEID] = @id", new { id = RequestBody.Field(queryObj, "PAYMENTMODEID") }), "Tender type"));
        }
    }
}
