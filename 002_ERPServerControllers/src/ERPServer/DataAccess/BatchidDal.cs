/*
 * Tracks item stock per batch. Stock is never stored as a single number. It is the sum of INQTY
 * minus OUTQTY over the STOCKSUMMARY rows of a batch. The lookup sums those rows per batch in one
 * warehouse. A transfer first checks that sum for the source batch, then records the move in
 * BATCHIDTRANSFER and adds one outgoing and one incoming STOCKSUMMARY row inside a single
 * transaction, so the two batch totals change together.
 */
using Dapper;
using ImsPosLibraryCore.Models;
using System;
using System.Threading.Tasks;

namespace ERPServer.DataAccess
{
    /// <summary>
    /// The stock of an item by batch in a warehouse (STOCKSUMMARY over BATCHPRICE_MASTER), and the
    /// moves of stock from one batch to another (BATCHIDTRANSFER).
    /// </summary>
    public class BatchidDal
    {
        private readonly DbConnectionInfo _dbConnectionInfo;

        public BatchidDal(DbConnectionInfo dbConnectionInfo)
        {
            _dbConnectionInfo = dbConnectionInfo;
        }

        public Task<FunctionResponse> getbatchidpagedlist(ConnectingUser conUser, string MCODE, string BATCH, string warehouse)
        {
            return _dbConnectionInfo.Run(conUser, async con =>
            {
                // Example: rows of (in 10, out 3) and (in 5, out 0) for one batch give a STOCK of
                // 12. Batches whose stock is zero or negative are still listed because there is no
                // HAVING clause.
                var rows = await con.QueryAsync(@"SELECT P.[ID] BATCHID, P.[BATCHCODE] BATCH, P.[MCODE], S.[WAREHOUSE], SUM(S.[INQTY] - S.[OUTQTY]) STOCK, P.[MRP], P.[EXPDATE], P.[MFGDATE]
                    FROM [dbo].[STOCKSUMMARY] S INNER JOIN [dbo].[BATCHPRICE_MASTER] P ON P.[ID] = S.[BATCHID]
                    WHERE S.[MCODE] = @MCODE AND S.[WAREHOUSE] = @warehouse AND P.[BATCHCODE] LIKE '%' + @BATCH + '%'
                    GROUP BY P.[ID], P.[BATCHCODE], P.[MCODE], S.[WAREHOUSE], P.[MRP], P.[EXPDATE], P.[MFGDATE] ORDER BY P.[ID]",
                    new { MCODE, warehouse, BATCH = BATCH ?? "" });
                return new FunctionResponse { status = "ok", result = rows };
            });
        }

        public Task<FunctionResponse> saveBatchIDTransfer(ConnectingUser conUser, FunctionRequest<BATCHIDTRANSFER> param)
        {
            return _dbConnectionInfo.Run(conUser, async con =>
            {
                var t = param?.data;
                // These checks run before any connection work: a missing body, a quantity of zero
                // or less, and a transfer from a batch to itself are each refused.
                if (t == null || t.QUANTITY <= 0 || t.FROMBATCHID == t.TOBATCHID)
                    return new FunctionResponse { status = "error", result = "Give an item, two batches and a quantity" };
                // BeginTransaction needs an open connection, so the connection is opened here
                // first.
                con.Open();
                using (var tran = con.BeginTransaction())
                {
                    // The stock check reads inside the transaction and uses the same sum as the
                    // lookup above. ISNULL turns a batch with no rows into 0.
                    decimal stock = await con.ExecuteScalarAsync<decimal>(@"SELECT ISNULL(SUM([INQTY] - [OUTQTY]), 0) FROM [dbo].[STOCKSUMMARY]
                        WHERE [MCODE] = @MCODE AND [WAREHOUSE] = @WAREHOUSE AND [BATCHID] = @FROMBATCHID", t, tran);
                    // An early return leaves the using block without Commit, so the transaction is
                    // disposed uncommitted. Nothing has been written at this point anyway.
                    if (stock < t.QUANTITY)
                        return new FunctionResponse { status = "error", result = "Batch " + t.FROMBATCHID + " holds only " + stock };
                    t.TRNDATE ??= DateTime.Now;
                    // SCOPE_IDENTITY gives the id of the transfer row just inserted, converted to
                    // int for result2.
                    int id = await con.ExecuteScalarAsync<int>(@"INSERT INTO [dbo].[BATCHIDTRANSFER] ([MCODE], [WAREHOUSE], [DIVISION], [FROMBATCHID], [TOBATCHID], [QUANTITY], [TRNDATE])
                        VALUES (@MCODE, @WAREHOUSE, @DIVISION, @FROMBATCHID, @TOBATCHID, @QUANTITY, @TRNDATE); SELECT SCOPE_IDENTITY()", t, tran);
                    // Example: moving 5 from a batch holding 12 adds OUTQTY 5 to the source and
                    // INQTY 5 to the target, leaving sums of 7 and +5. BC copies the largest BC
                    // already on each batch, which is null for a batch with no rows. COMPANYID is
                    // null when the user profile has no company.
                    await con.ExecuteAsync(@"INSERT INTO [dbo].[STOCKSUMMARY] ([MCODE], [DIVISION], [WAREHOUSE], [BATCHID], [BC], [INQTY], [OUTQTY], [COMPANYID], [STAMP])
                        VALUES (@MCODE, @DIVISION, @WAREHOUSE, @FROMBATCHID, (SELECT MAX([BC]) FROM [dbo].[STOCKSUMMARY] WHERE [BATCHID] = @FROMBATCHID), 0, @QUANTITY, @COMPANYID, GETDATE());
                        INSERT INTO [dbo].[STOCKSUMMARY] ([MCODE], [DIVISION], [WAREHOUSE], [BATCHID], [BC], [INQTY], [OUTQTY], [COMPANYID], [STAMP])
                        VALUES (@MCODE, @DIVISION, @WAREHOUSE, @TOBATCHID, (SELECT MAX([BC]) FROM [dbo].[STOCKSUMMARY] WHERE [BATCHID] = @TOBATCHID), @QUANTITY, 0, @COMPANYID, GETDATE())",
                        new { t.MCODE, t.DIVISION, t.WAREHOUSE, t.FROMBATCHID, t.TOBATCHID, t.QUANTITY, conUser.userProfile?.CompanyInfo?.COMPANYID }, tran);
                    // The commit comes only after the transfer row and both stock rows are
                    // written, so a throw in any of them leaves none of the three in place.
                    tran.Commit();
                    return new FunctionResponse { status = "ok", result = "Batch transfer saved", result2 = id };
                }
            });
        }
    }
}
