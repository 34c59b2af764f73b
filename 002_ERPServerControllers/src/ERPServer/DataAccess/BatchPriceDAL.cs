/*
 * Reads and saves batch prices. The list, the single-batch lookup and the per-item lookup all
 * reuse the BatchQuery select and each adds its own WHERE. Saving is handed to
 * DbConnectionInfo.SaveInDatabase with the table name and its ID key.
 */
using Dapper;
using ImsPosLibraryCore.Models;
using System.Threading.Tasks;

namespace ERPServer.DataAccess
{
    /// <summary>
    /// Batches of items with their prices (table BATCHPRICE_MASTER, key ID).
    /// </summary>
    public class BatchPriceDAL
    {
        /// <summary>
        /// The LEFT JOIN keeps a batch whose MCODE has no MENUITEM row, and DESCA is then null.
        /// Callers append their WHERE and ORDER BY to the end of this text.
        /// </summary>
        private const string BatchQuery = @"SELECT B.[ID], B.[MCODE], M.[DESCA], B.[BATCHCODE], B.[MFGDATE], B.[EXPDATE], B.[MRP], B.[COSTPRICE], B.[SRATE]
            FROM [dbo].[BATCHPRICE_MASTER] B LEFT JOIN [dbo].[MENUITEM] M ON M.[MCODE] = B.[MCODE]";
        private readonly DbConnectionInfo _dbConnectionInfo;

        public BatchPriceDAL(DbConnectionInfo dbConnectionInfo)
        {
            _dbConnectionInfo = dbConnectionInfo;
        }

        public Task<FunctionResponse> getBatchPricePagedList(ConnectingUser conUser, int currentPage, int maxResultCount, string sort, string filters)
        {
            return _dbConnectionInfo.getPagedList(conUser, BatchQuery, currentPage, maxResultCount, sort, filters, "ID");
        }

        public Task<FunctionResponse> saveBatchPrice(ConnectingUser conUser, FunctionRequest<TBatchPrice_Master> param)
        {
            return _dbConnectionInfo.SaveInDatabase(conUser, param, "[dbo].[BATCHPRICE_MASTER]", "ID", "Batch price");
        }

        public Task<FunctionResponse> getBatchPrice(ConnectingUser conUser, BatchPrice_Master param)
        {
            return _dbConnectionInfo.Run(conUser, async con =>
            {
                // QueryFirstOrDefault returns a single row. If several batches share MCODE and
                // BATCHCODE, the query gives no ORDER BY, so which row comes back is not fixed.
                var row = await con.QueryFirstOrDefaultAsync(BatchQuery + " WHERE B.[MCODE] = @MCODE AND B.[BATCHCODE] = @BATCHCODE", new { param.MCODE, param.BATCHCODE });
                // A missing batch is reported as an "error" response rather than an empty result.
                if (row == null)
                    return new FunctionResponse { status = "error", result = "Batch not found" };
                return new FunctionResponse { status = "ok", result = row };
            });
        }

        public Task<FunctionResponse> getBatchWisePrice(ConnectingUser conUser, string mcode)
        {
            return _dbConnectionInfo.Run(conUser, async con =>
            {
                // The ascending EXPDATE order puts batches with no expiry date first in SQL
                // Server, followed by the earliest expiry.
                var rows = await con.QueryAsync(BatchQuery + " WHERE B.[MCODE] = @mcode ORDER BY B.[EXPDATE]", new { mcode });
                return new FunctionResponse { status = "ok", result = rows };
            });
        }
    }
}
