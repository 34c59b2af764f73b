using Dapper;
using ImsPosLibraryCore.Models;
using System.Threading.Tasks;

namespace ERPServer.DataAccess
{
    /// <summary>
    /// Journal vouchers: the main row in RMD_TRNMAIN (VoucherType 'JV'), the ledger lines in TRNTRAN.
    /// </summary>
    public class JournalDal
    {
        private readonly DbConnectionInfo _dbConnectionInfo;

        public JournalDal(DbConnectionInfo dbConnectionInfo)
        {
            _dbConnectionInfo = dbConnectionInfo;
        }

        public Task<FunctionResponse> getJournal(ConnectingUser conUser, object queryObj)
        {
            return ReadVoucher(_dbConnectionInfo, conUser, "JV", (string)RequestBody.Field(queryObj, "VCHRNO"), "Journal");
        }

        /// <summary>A voucher of RMD_TRNMAIN of one type with its TRNTRAN lines, as { main, tranList }.</summary>
        internal static Task<FunctionResponse> ReadVoucher(DbConnectionInfo db, ConnectingUser conUser, string voucherType, string vchrno, string name)
        {
            return db.Run(conUser, async con =>
            {
                var main = await con.QueryFirstOrDefaultAsync("SELECT * FROM RMD_TRNMAIN WHERE VCHRNO = @vchrno AND VoucherType = @voucherType", new { vchrno, voucherType });
                if (main == null)
                    return new FunctionResponse { status = "error", result = name + " " + vchrno + " not found" };
                var tranList = await con.QueryAsync("SELECT * FROM TRNTRAN WHERE VCHRNO = @vchrno", new { vchrno });
                return new FunctionResponse { status = "ok", result = new { main, tranList } };
            });
        }
    }
}
