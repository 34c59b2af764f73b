/*
 * Lists stock settlements and settlement modes. Both public methods send fixed SQL to one static
 * helper, which runs it on a new connection and wraps the rows, or an exception's message, in a
 * FunctionResponse.
 */
using Dapper;
using ImsPosLibraryCore.Models;
using System;
using System.Data.SqlClient;

namespace ERPServer.DataAccess
{
    /// <summary>
    /// Stock settlements (STOCKSETTLEMENT) and their modes (SETTLEMENTMODE).
    /// </summary>
    public class StockSettlementDal
    {
        public FunctionResponse getAllSettlement(ConnectingUser conUser)
        {
            // The LEFT JOIN keeps settlements whose MCODE has no MENUITEM row, with DESCA null.
            // Newest TRNDATE comes first, then VCHRNO.
            return Query(conUser, "SELECT S.[VCHRNO], S.[TRNDATE], S.[MCODE], M.[DESCA], S.[WAREHOUSE], S.[QUANTITY], S.[SETTLEMENTMODE], S.[REMARKS] FROM [dbo].[STOCKSETTLEMENT] S LEFT JOIN [dbo].[MENUITEM] M ON M.[MCODE] = S.[MCODE] ORDER BY S.[TRNDATE] DESC, S.[VCHRNO]");
        }

        public FunctionResponse getSettlementMode(ConnectingUser conUser)
        {
            return Query(conUser, "SELECT [MODEID], [MODENAME] FROM [dbo].[SETTLEMENTMODE] ORDER BY [MODENAME]");
        }

        /// <summary>
        /// Static and uses only conUser's connection string, so it needs no instance state.
        /// </summary>
        private static FunctionResponse Query(ConnectingUser conUser, string sql)
        {
            try
            {
                using (var con = new SqlConnection(conUser.userConnectionString))
                {
                    return new FunctionResponse { status = "ok", result = con.Query(sql) };
                }
            }
            catch (Exception ex)
            {
                // A failure returns status "error" with the exception's message instead of
                // throwing.
                return new FunctionResponse { status = "error", result = ex.Message };
            }
        }
    }
}
