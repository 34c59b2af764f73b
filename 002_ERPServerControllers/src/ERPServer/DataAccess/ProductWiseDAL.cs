/*
 * Saves, lists, reads and deletes item variant rows in PRODUCTWISE through the shared
 * DbConnectionInfo, each call returning a FunctionResponse with status ok or error. Saving uses
 * the generic SaveInDatabase keyed on ID. The list, the single read and the delete run Dapper
 * commands inside Run on the user's connection, and the single-row calls are keyed by the ID in
 * the request's data.
 */
using Dapper;
using ImsPosLibraryCore.Models;
using System.Threading.Tasks;

namespace ERPServer.DataAccess
{
    /// <summary>
    /// Variant values of items (table PRODUCTWISE, key ID).
    /// </summary>
    public class ProductWiseDAL
    {
        private readonly DbConnectionInfo _dbConnectionInfo;

        public ProductWiseDAL(DbConnectionInfo dbConnectionInfo)
        {
            _dbConnectionInfo = dbConnectionInfo;
        }

        public Task<FunctionResponse> saveProductWise(ConnectingUser conUser, FunctionRequest<PRODUCTWISE> param)
        {
            // The table, its key column ID and the label Variant are passed to the shared save.
            return _dbConnectionInfo.SaveInDatabase(conUser, param, "[dbo].[PRODUCTWISE]", "ID", "Variant");
        }

        public Task<FunctionResponse> getAllProductWise(ConnectingUser conUser)
        {
            return _dbConnectionInfo.Run(conUser, async con =>
            {
                // The LEFT JOIN keeps variants whose MCODE has no MENUITEM row, and their DESCA
                // comes back null. Ordering by MCODE and then VARIANTNAME keeps each item's
                // variants together.
                var rows = await con.QueryAsync(@"SELECT P.[ID], P.[MCODE], M.[DESCA], P.[VARIANTNAME], P.[VARIANTVALUE], P.[ALIASCODE], P.[VARIANTBARCODE]
                    FROM [dbo].[PRODUCTWISE] P LEFT JOIN [dbo].[MENUITEM] M ON M.[MCODE] = P.[MCODE] ORDER BY P.[MCODE], P.[VARIANTNAME]");
                return new FunctionResponse { status = "ok", result = rows };
            });
        }

        public Task<FunctionResponse> getProductWiseMaster(ConnectingUser conUser, FunctionRequest<PRODUCTWISE> param)
        {
            return _dbConnectionInfo.Run(conUser, async con =>
            {
                // Only data.ID of the request is used, and the other fields of the sent
                // PRODUCTWISE play no part in the lookup.
                var row = await con.QueryFirstOrDefaultAsync<PRODUCTWISE>("SELECT * FROM [dbo].[PRODUCTWISE] WHERE [ID] = @ID", new { param.data.ID });
                if (row == null)
                    return new FunctionResponse { status = "error", result = "Variant not found" };
                return new FunctionResponse { status = "ok", result = row };
            });
        }

        public Task<FunctionResponse> deleteProductWiseMaster(ConnectingUser conUser, FunctionRequest<PRODUCTWISE> param)
        {
            return _dbConnectionInfo.Run(conUser, async con =>
            {
                // ExecuteAsync returns the number of affected rows, so zero means no row had that
                // ID and is reported as not found instead of as a success.
                int rows = await con.ExecuteAsync("DELETE FROM [dbo].[PRODUCTWISE] WHERE [ID] = @ID", new { param.data.ID });
                if (rows == 0)
                    return new FunctionResponse { status = "error", result = "Variant not found" };
                return new FunctionResponse { status = "ok", result = "Variant deleted" };
            });
        }
    }
}
