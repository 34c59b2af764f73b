/*
 * Reads expenses vouchers for the signed-in user in two ways. One is a list of the header rows of
 * the user's division and fiscal year, sorted by date. The other is a single voucher, whose
 * reading is handed to JournalDal.ReadVoucher with the voucher type "EV". Both calls go through
 * the DbConnectionInfo given at construction.
 */
using Dapper;
using ImsPosLibraryCore.Models;
using System.Threading.Tasks;

namespace ERPServer.DataAccess
{
    /// <summary>
    /// Expenses vouchers: RMD_TRNMAIN rows of VoucherType 'EV' with their TRNTRAN lines.
    /// </summary>
    public class ExpensesVoucherDal
    {
        private readonly DbConnectionInfo _dbConnectionInfo;

        public ExpensesVoucherDal(DbConnectionInfo dbConnectionInfo)
        {
            _dbConnectionInfo = dbConnectionInfo;
        }

        public Task<FunctionResponse> getExpensesVoucherList(ConnectingUser conUser)
        {
            // The division and PhiscalID both come from the user's profile, so the list holds only
            // the vouchers of the division and fiscal year the user is working in.
            return _dbConnectionInfo.Run(conUser, async con => new FunctionResponse
            {
                status = "ok",
                result = await con.QueryAsync("SELECT * FROM RMD_TRNMAIN WHERE VoucherType = 'EV' AND DIVISION = @DIVISION AND PhiscalID = @PhiscalID ORDER BY TRNDATE",
                    new { DIVISION = conUser.userProfile.userDivision, conUser.userProfile.CompanyInfo.PhiscalID })
            });
        }

        public Task<FunctionResponse> getExpensesVoucher(ConnectingUser conUser, object queryObj)
        {
            return JournalDal.ReadVoucher(_dbConnectionInfo, conUser, "EV", (string)RequestBody.Field(queryObj, "VCHRNO"), "Expenses voucher");
        }
    }
}
