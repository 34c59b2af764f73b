/*
 * Lists a form's vouchers still waiting to be posted, and posts chosen ones by setting POSTED to 1
 * in TRNMAIN. The list is limited to the signed-in user's division, while posting takes voucher
 * numbers from the request and updates them one at a time.
 */
using Dapper;
using ImsPosLibraryCore.Models;
using Newtonsoft.Json.Linq;
using System.Linq;
using System.Threading.Tasks;

namespace ERPServer.DataAccess
{
    /// <summary>
    /// Late posting: vouchers saved to be posted later (TRNMAIN, POSTED 0), by form (VOUCHERPREFIX).
    /// </summary>
    public class VoucherLatePostingDAL
    {
        private readonly DbConnectionInfo _dbConnectionInfo;

        public VoucherLatePostingDAL(DbConnectionInfo dbConnectionInfo)
        {
            _dbConnectionInfo = dbConnectionInfo;
        }

        /// <summary>The vouchers of the form that VOUCHERPREFIX names, waiting to be posted.</summary>
        public Task<FunctionResponse> getVoucherPostFormWise(ConnectingUser conUser, object queryObj)
        {
            // The prefix is read from the body before any connection is used.
            string prefix = (string)RequestBody.Field(queryObj, "VOUCHERPREFIX");
            // DIVISION comes from the signed-in user's profile, not from the request, and rows
            // come in date order, then by voucher number.
            return _dbConnectionInfo.Run(conUser, async con => new FunctionResponse
            {
                status = "ok",
                result = await con.QueryAsync("SELECT VCHRNO, DIVISION, PhiscalID, TRNDATE, BILLTO, TRNAC, NETAMNT, VOUCHERPREFIX FROM TRNMAIN WHERE POSTED = 0 AND VOUCHERPREFIX = @prefix AND DIVISION = @DIVISION ORDER BY TRNDATE, VCHRNO",
                    new { prefix, DIVISION = conUser.userProfile.userDivision })
            });
        }

        /// <summary>Posts the vouchers of { data: [{ VCHRNO }, ...] }.</summary>
        public Task<FunctionResponse> saveVoucherPost(ConnectingUser conUser, object param)
        {
            return _dbConnectionInfo.Run(conUser, async con =>
            {
                // A body whose data is missing or is not an array yields null, and an empty array
                // yields no vouchers; both end in "No voucher to post".
                var vouchers = (JObject.FromObject(param)["data"] as JArray)?.Select(v => (string)v["VCHRNO"]).ToList();
                if (vouchers == null || vouchers.Count == 0)
                    return new FunctionResponse { status = "error", result = "No voucher to post" };
                int rows = 0;
                foreach (string vchrno in vouchers)
                    rows += await con.ExecuteAsync("UPDATE TRNMAIN SET POSTED = 1 WHERE VCHRNO = @vchrno AND POSTED = 0", new { vchrno });
                return new FunctionResponse { status = "ok", result = rows + " vouchers posted" };
            });
        }
    }
}
