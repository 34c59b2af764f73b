/*
 * Lists a party's unpaid bills and records which bills a voucher settles. A bill's due amount is
 * worked out at query time as its TRNMAIN.NETAMNT less the BILLTRACK.AMOUNT rows whose REFBILL is
 * that bill. Rows saved through SaveWarehouse or saveBillTrack therefore lower what
 * getCustomerVoucherList reports at once. Both save methods share one transactional writer: it
 * either appends rows or first deletes the voucher's earlier rows.
 */
using Dapper;
using ImsPosLibraryCore.Models;
using Newtonsoft.Json.Linq;
using System.Linq;
using System.Threading.Tasks;

namespace ERPServer.DataAccess
{
    /// <summary>
    /// Bill tracking: which bills (TRNMAIN, by party TRNAC) a voucher settles, and by how much
    /// (BILLTRACK: VCHRNO settles REFBILL); a bill is due while its settlements fall short of NETAMNT.
    /// </summary>
    public class VoucherTrackingDAL
    {
        /// <summary>
        /// A correlated subquery on the alias M, so it works only inside a query that names TRNMAIN
        /// as M. ISNULL makes a bill with no settlements count 0. Without it, NETAMNT minus NULL
        /// would be NULL and the bill would fail the due test.
        /// </summary>
        private const string Settled = "ISNULL((SELECT SUM(B.AMOUNT) FROM BILLTRACK B WHERE B.REFBILL = M.VCHRNO), 0)";
        private readonly DbConnectionInfo _dbConnectionInfo;

        public VoucherTrackingDAL(DbConnectionInfo dbConnectionInfo)
        {
            _dbConnectionInfo = dbConnectionInfo;
        }

        /// <summary>The due bills of the party that ACID names; from, when given, is the bills' voucher prefix.</summary>
        public Task<FunctionResponse> getCustomerVoucherList(ConnectingUser cUser, object queryObj, string from)
        {
            // A null or empty from becomes a null prefix, and @prefix IS NULL then matches every
            // prefix.
            var query = new { ACID = (string)RequestBody.Field(queryObj, "ACID"), prefix = string.IsNullOrEmpty(from) ? null : from };
            // Example: NETAMNT 1000 with settlements of 400 lists DUEAMNT 600, and once
            // settlements reach 1000 the bill drops out. Oldest bills come first.
            return _dbConnectionInfo.Run(cUser, async con => new FunctionResponse
            {
                status = "ok",
                result = await con.QueryAsync("SELECT M.VCHRNO, M.TRNDATE, M.VOUCHERPREFIX, M.TRNAC ACID, M.NETAMNT, M.NETAMNT - " + Settled + " DUEAMNT FROM TRNMAIN M" +
                    " WHERE M.TRNAC = @ACID AND (@prefix IS NULL OR M.VOUCHERPREFIX = @prefix) AND M.NETAMNT - " + Settled + " > 0 ORDER BY M.TRNDATE, M.VCHRNO", query)
            });
        }

        /// <summary>Adds the settlements of { data: [{ VCHRNO, REFBILL, ACID, AMOUNT }] }.</summary>
        public Task<FunctionResponse> SaveWarehouse(ConnectingUser cUser, object param)
        {
            return Save(cUser, param, false);
        }

        /// <summary>Replaces the settlements of the vouchers in { data: [{ VCHRNO, REFBILL, ACID, AMOUNT }] }.</summary>
        public Task<FunctionResponse> saveBillTrack(ConnectingUser cUser, object param)
        {
            return Save(cUser, param, true);
        }

        public Task<FunctionResponse> voucherListTransactionWise(ConnectingUser cUser, string voucherType, int currentPage, int maxResultCount, string sort, string filters)
        {
            // Only the voucher prefix is fixed here; paging, sorting and filtering are passed on
            // to getPagedList.
            return _dbConnectionInfo.getPagedList(cUser, "SELECT VCHRNO, DIVISION, PhiscalID, TRNDATE, BILLTO, TRNAC, NETAMNT FROM TRNMAIN WHERE VOUCHERPREFIX = @voucherType",
                currentPage, maxResultCount, sort, filters, "VCHRNO", new { voucherType });
        }

        private Task<FunctionResponse> Save(ConnectingUser cUser, object param, bool replace)
        {
            return _dbConnectionInfo.Run(cUser, async con =>
            {
                // Non-object entries of data are skipped. A null body, or a data that is missing
                // or not an array, gives the error below.
                var lines = (param == null ? null : JToken.FromObject(param)["data"] as JArray)?.OfType<JObject>().ToList();
                if (lines == null || lines.Count == 0)
                    return new FunctionResponse { status = "error", result = "No bill to track" };
                // Opened explicitly because BeginTransaction needs an open connection.
                await con.OpenAsync();
                using (var tran = con.BeginTransaction())
                {
                    // With replace, each distinct voucher's earlier rows are deleted first, so
                    // resending a voucher replaces its settlements instead of adding to them.
                    if (replace)
                        foreach (string vchrno in lines.Select(l => (string)l["VCHRNO"]).Distinct())
                            await con.ExecuteAsync("DELETE FROM BILLTRACK WHERE VCHRNO = @vchrno", new { vchrno }, tran);
                    // A missing AMOUNT is stored as 0. DIVISION and PhiscalID come from the user's
                    // profile, never from the line.
                    foreach (var line in lines)
                        await con.ExecuteAsync("INSERT INTO BILLTRACK (VCHRNO, REFBILL, ACID, AMOUNT, DIVISION, PhiscalID) VALUES (@VCHRNO, @REFBILL, @ACID, @AMOUNT, @DIVISION, @PhiscalID)",
                            new { VCHRNO = (string)line["VCHRNO"], REFBILL = (string)line["REFBILL"], ACID = (string)line["ACID"], AMOUNT = (decimal?)line["AMOUNT"] ?? 0,
                                DIVISION = cUser.userProfile.userDivision, cUser.userProfile.CompanyInfo.PhiscalID }, tran);
                    // Commit follows every delete and insert. An exception before it leaves the
                    // transaction uncommitted, and disposing it rolls all rows back.
                    tran.Commit();
                }
                return new FunctionResponse { status = "ok", result = lines.Count + " bills tracked" };
            });
        }
    }
}
