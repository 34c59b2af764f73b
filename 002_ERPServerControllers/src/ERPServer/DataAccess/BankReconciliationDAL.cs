/*
 * Reads and writes the bank side of a reconciliation through DbConnectionInfo.
 * getBankListPagedList lists the bank accounts, GetReconciliation returns one bank's ledger lines
 * for a date range, and saveBankReconciliation writes back the clearing dates the user ticked. The
 * read and the save share the Reconsile row shape. The read sends BANKDATE as yyyy-mm-dd text and
 * the bank's own ACID as B_ACID, and the save parses that date and matches the row on that ACID.
 */
using Dapper;
using ImsPosLibraryCore.Models;
using System.Collections.Generic;
using System.Linq;
using System.Threading.Tasks;

namespace ERPServer.DataAccess
{
    /// <summary>
    /// Bank reconciliation: the banks (RMD_ACLIST, ACTYPE 'BK'), a bank's ledger lines (TRNTRAN,
    /// A_ACID the bank, dated by TRNMAIN) and the date each line cleared at the bank (BANKDATE).
    /// </summary>
    public class BankReconciliationDAL
    {
        private readonly DbConnectionInfo _dbConnectionInfo;

        public BankReconciliationDAL(DbConnectionInfo dbConnectionInfo)
        {
            _dbConnectionInfo = dbConnectionInfo;
        }

        public Task<FunctionResponse> getBankListPagedList(ConnectingUser conUser, int currentPage, int maxResultCount, string sort, string filters)
        {
            return _dbConnectionInfo.getPagedList(conUser, "SELECT ACID, ACCODE, ACNAME, PARENT FROM RMD_ACLIST WHERE ACTYPE = 'BK'", currentPage, maxResultCount, sort, filters, "ACNAME");
        }

        public Task<FunctionResponse> GetReconciliation(ConnectingUser conUser, BR queryObj)
        {
            return _dbConnectionInfo.Run(conUser, async con =>
            {
                // isChecked depends only on BANKDATE, so a line counts as reconciled once any date
                // is stored on it. A null DATE1 or DATE2 removes that bound. PARTICULARS falls
                // back to the narration when the counter account (T.B_ACID) has no RMD_ACLIST row.
                var lines = await con.QueryAsync<Reconsile>(
                    "SELECT CAST(CASE WHEN T.BANKDATE IS NULL THEN 0 ELSE 1 END AS BIT) isChecked, M.TRNDATE, ISNULL(A.ACNAME, T.NARATION) PARTICULARS, M.VOUCHERPREFIX VCHRTYPE," +
                    " T.ChequeNo CHEQUENO, T.ChequeDate CHEQUEDATE, CONVERT(VARCHAR(10), T.BANKDATE, 23) BANKDATE, T.DRAMNT, T.CRAMNT, T.VCHRNO VNO, T.DIVISION DIV, T.A_ACID B_ACID" +
                    " FROM TRNTRAN T LEFT JOIN TRNMAIN M ON M.VCHRNO = T.VCHRNO LEFT JOIN RMD_ACLIST A ON A.ACID = T.B_ACID" +
                    " WHERE T.A_ACID = @ACID AND (@DATE1 IS NULL OR M.TRNDATE >= @DATE1) AND (@DATE2 IS NULL OR M.TRNDATE <= @DATE2) ORDER BY M.TRNDATE, T.VCHRNO",
                    new { queryObj.ACID, queryObj.DATE1, queryObj.DATE2 });
                // Style 23 in the query above turns BANKDATE into text of the form yyyy-mm-dd,
                // which the save parses back.
                return new FunctionResponse { status = "ok", result = lines };
            });
        }

        /// <summary>Sets BANKDATE on the bank's line of each checked voucher.</summary>
        public Task<FunctionResponse> saveBankReconciliation(ConnectingUser conUser, List<Reconsile> cheques)
        {
            return _dbConnectionInfo.Run(conUser, async con =>
            {
                int rows = 0;
                // Only ticked lines are written, so unticking a line never clears a stored
                // BANKDATE. Each ticked line's BANKDATE must be text that DateTime.Parse accepts,
                // and a null value throws. DIVISION is compared through ISNULL, so a null division
                // matches an empty one.
                foreach (var cheque in cheques.Where(c => c.isChecked))
                    rows += await con.ExecuteAsync("UPDATE TRNTRAN SET BANKDATE = @BANKDATE WHERE VCHRNO = @VNO AND A_ACID = @B_ACID AND ISNULL(DIVISION, '') = ISNULL(@DIV, '')",
                        new { BANKDATE = System.DateTime.Parse(cheque.BANKDATE), cheque.VNO, cheque.B_ACID, cheque.DIV });
                // rows adds up the affected counts, so it can be larger than the number of ticked
                // lines when one voucher has several bank lines in a division.
                return new FunctionResponse { status = "ok", result = rows + " lines reconciled" };
            });
        }
    }
}
