/*
 * Saves and reads opening stock vouchers and reads opening balance lines, all through
 * DbConnectionInfo.Run. A stock save runs in one transaction: it numbers or deletes the voucher
 * header, replaces its TRNPROD lines, sums their amounts and writes the header last with that
 * total. The list reads go through List, which fills in the user's division and fiscal year. The
 * previous-year read finds the fiscal year before the company's FBDATE and sums each account's
 * lines of that year.
 */
using Dapper;
using ImsPosLibraryCore.Models;
using Newtonsoft.Json.Linq;
using System;
using System.Threading.Tasks;

namespace ERPServer.DataAccess
{
    /// <summary>
    /// Opening stock vouchers (TRNMAIN, VOUCHERPREFIX 'OP', lines in TRNPROD) and opening balances
    /// (TRNTRAN lines of the vouchers 'OB...' of a fiscal year; parties are under PA).
    /// </summary>
    public class OpeningDal
    {
        /// <summary>
        /// The LEFT JOIN keeps lines whose account is missing from RMD_ACLIST, with a null ACNAME.
        /// Callers append AND conditions because the WHERE clause is already open.
        /// </summary>
        private const string BalanceQuery = "SELECT T.VCHRNO, T.A_ACID ACID, A.ACNAME, T.DRAMNT, T.CRAMNT, T.NARATION FROM TRNTRAN T LEFT JOIN RMD_ACLIST A ON A.ACID = T.A_ACID WHERE T.VCHRNO LIKE 'OB%'";
        private readonly DbConnectionInfo _dbConnectionInfo;

        public OpeningDal(DbConnectionInfo dbConnectionInfo)
        {
            _dbConnectionInfo = dbConnectionInfo;
        }

        /// <summary>
        /// Saves { mode, data: { VCHRNO, TRNDATE, prodList: [{ MCODE, WAREHOUSE, QUANTITY, RATE }] } };
        /// "add" without VCHRNO numbers the voucher, another mode replaces the voucher's lines.
        /// </summary>
        public Task<FunctionResponse> saveOpeningStockTran(ConnectingUser conUser, object param)
        {
            return _dbConnectionInfo.Run(conUser, async con =>
            {
                JObject body = JObject.FromObject(param);
                var data = body["data"] as JObject;
                // prodList must be a non-empty JSON array, and each element must be an object,
                // because the foreach below casts every one to JObject.
                if (data == null || !(data["prodList"] is JArray lines) || lines.Count == 0)
                    return new FunctionResponse { status = "error", result = "No opening stock lines to save" };
                string division = conUser.userProfile.userDivision, phiscalID = conUser.userProfile.CompanyInfo.PhiscalID;
                string vchrno = (string)data["VCHRNO"];
                // Any mode other than "add" (case ignored), a missing one included, is treated as
                // an edit of an existing voucher.
                bool add = string.Equals((string)body["mode"], "add", StringComparison.OrdinalIgnoreCase);
                // BeginTransaction needs an open connection, so it is opened here rather than left
                // to Dapper.
                await con.OpenAsync();
                using (var tran = con.BeginTransaction())
                {
                    // New numbers count this division's and year's OP headers. With 4 already
                    // there, division D1 and year P1, the voucher is OP5-D1-P1.
                    if (add && string.IsNullOrEmpty(vchrno))
                        vchrno = "OP" + (await con.ExecuteScalarAsync<int>("SELECT COUNT(*) FROM TRNMAIN WHERE VOUCHERPREFIX = 'OP' AND DIVISION = @division AND PhiscalID = @phiscalID", new { division, phiscalID }, tran) + 1) + "-" + division + "-" + phiscalID;
                    // The header delete doubles as the existence check. Returning here leaves the
                    // transaction uncommitted, and disposing it rolls it back.
                    if (!add && await con.ExecuteAsync("DELETE FROM TRNMAIN WHERE VCHRNO = @vchrno AND VOUCHERPREFIX = 'OP'", new { vchrno }, tran) == 0)
                        return new FunctionResponse { status = "error", result = "Opening stock " + vchrno + " not found" };
                    // Lines are deleted in both modes, so an "add" with a VCHRNO given also drops
                    // any lines stored under that number.
                    await con.ExecuteAsync("DELETE FROM TRNPROD WHERE VCHRNO = @vchrno", new { vchrno }, tran);
                    decimal total = 0;
                    foreach (JObject line in lines)
                    {
                        // A missing QUANTITY or RATE counts as 0. Lines of 2 × 10 and 3 × 5 give
                        // amounts of 20 and 15 and a header NETAMNT of 35.
                        decimal quantity = (decimal?)line["QUANTITY"] ?? 0, rate = (decimal?)line["RATE"] ?? 0;
                        total += quantity * rate;
                        await con.ExecuteAsync("INSERT INTO TRNPROD (VCHRNO, MCODE, WAREHOUSE, QUANTITY, RATE, AMOUNT, REALQTY_IN, RealQty, BATCH) VALUES (@vchrno, @MCODE, @WAREHOUSE, @quantity, @rate, @amount, @quantity, 0, @BATCH)",
                            new { vchrno, MCODE = (string)line["MCODE"], WAREHOUSE = (string)line["WAREHOUSE"] ?? conUser.userProfile.userWarehouse, quantity, rate, amount = quantity * rate, BATCH = (string)line["BATCH"] }, tran);
                    }
                    // The header is written after the lines so that NETAMNT carries the summed
                    // total; TRNDATE defaults to today when absent.
                    await con.ExecuteAsync("INSERT INTO TRNMAIN (VCHRNO, DIVISION, PhiscalID, TRNDATE, NETAMNT, VOUCHERPREFIX, REMARKS) VALUES (@vchrno, @division, @phiscalID, @TRNDATE, @total, 'OP', @REMARKS)",
                        new { vchrno, division, phiscalID, TRNDATE = (DateTime?)data["TRNDATE"] ?? DateTime.Today, total, REMARKS = (string)data["REMARKS"] }, tran);
                    tran.Commit();
                }
                return new FunctionResponse { status = "ok", result = "Opening stock saved", savedvchrno = vchrno };
            });
        }

        public Task<FunctionResponse> getOpeningStockList(ConnectingUser conUser)
        {
            return List(conUser, "SELECT VCHRNO, DIVISION, PhiscalID, TRNDATE, NETAMNT, REMARKS FROM TRNMAIN WHERE VOUCHERPREFIX = 'OP' AND DIVISION = @DIVISION AND PhiscalID = @PhiscalID ORDER BY TRNDATE, VCHRNO");
        }

        public Task<FunctionResponse> getOpeningStock(ConnectingUser conUser, object param)
        {
            string vchrno = (string)RequestBody.Field(param, "VCHRNO");
            return _dbConnectionInfo.Run(conUser, async con =>
            {
                var main = await con.QueryFirstOrDefaultAsync("SELECT * FROM TRNMAIN WHERE VCHRNO = @vchrno AND VOUCHERPREFIX = 'OP'", new { vchrno });
                if (main == null)
                    return new FunctionResponse { status = "error", result = "Opening stock " + vchrno + " not found" };
                return new FunctionResponse { status = "ok", result = new { main, prodList = await con.QueryAsync("SELECT * FROM TRNPROD WHERE VCHRNO = @vchrno", new { vchrno }) } };
            });
        }

        public Task<FunctionResponse> getAccountOpeningBList(ConnectingUser conUser)
        {
            // Accounts whose ACID starts with PA are parties, so this list keeps the others and
            // getPartyOpeningBList keeps the PA ones.
            return List(conUser, BalanceQuery + " AND T.DIVISION = @DIVISION AND T.PhiscalID = @PhiscalID AND T.A_ACID NOT LIKE 'PA%' ORDER BY T.A_ACID");
        }

        public Task<FunctionResponse> getPartyOpeningBList(ConnectingUser conUser)
        {
            return List(conUser, BalanceQuery + " AND T.DIVISION = @DIVISION AND T.PhiscalID = @PhiscalID AND T.A_ACID LIKE 'PA%' ORDER BY T.A_ACID");
        }

        /// <summary>The lines of one opening balance voucher (VCHRNO).</summary>
        public Task<FunctionResponse> getOpeningBalance(ConnectingUser conUser, object param)
        {
            string vchrno = (string)RequestBody.Field(param, "VCHRNO");
            return _dbConnectionInfo.Run(conUser, async con =>
            {
                var lines = (await con.QueryAsync(BalanceQuery + " AND T.VCHRNO = @vchrno ORDER BY T.A_ACID", new { vchrno })).AsList();
                // An empty result means there is no such voucher, and it is reported as an error
                // rather than as an empty list.
                return lines.Count == 0
                    ? new FunctionResponse { status = "error", result = "Opening balance " + vchrno + " not found" }
                    : new FunctionResponse { status = "ok", result = lines };
            });
        }

        /// <summary>
        /// Each account's closing balance of the fiscal year before the user's (DRAMNT - CRAMNT of
        /// all its lines), or only the account that ACID names.
        /// </summary>
        public Task<FunctionResponse> getPreviousAccountOpeningBalance(ConnectingUser conUser, object param)
        {
            string acid = (string)RequestBody.Field(param, "ACID");
            return _dbConnectionInfo.Run(conUser, async con =>
            {
                // The previous year is the one with the latest EndDate before the company's
                // FBDATE. If there is none, the error names the current PhiscalID.
                string previous = await con.ExecuteScalarAsync<string>("SELECT TOP 1 PhiscalID FROM PhiscalYear WHERE EndDate < @FBDATE ORDER BY EndDate DESC", new { conUser.userProfile.CompanyInfo.FBDATE });
                if (previous == null)
                    return new FunctionResponse { status = "error", result = "No fiscal year before " + conUser.userProfile.CompanyInfo.PhiscalID };
                // A null ACID makes @acid IS NULL true, so every account is summed. Null amounts
                // count as 0, so DRAMNT 100 and CRAMNT 30 give a BALANCE of 70.
                var balances = await con.QueryAsync("SELECT T.A_ACID ACID, A.ACNAME, SUM(ISNULL(T.DRAMNT,0) - ISNULL(T.CRAMNT,0)) BALANCE FROM TRNTRAN T LEFT JOIN RMD_ACLIST A ON A.ACID = T.A_ACID" +
                    " WHERE T.PhiscalID = @previous AND T.DIVISION = @DIVISION AND (@acid IS NULL OR T.A_ACID = @acid) GROUP BY T.A_ACID, A.ACNAME ORDER BY T.A_ACID",
                    new { previous, DIVISION = conUser.userProfile.userDivision, acid });
                // result2 tells the caller which fiscal year the balances come from.
                return new FunctionResponse { status = "ok", result = balances, result2 = previous };
            });
        }

        private Task<FunctionResponse> List(ConnectingUser conUser, string sql)
        {
            return _dbConnectionInfo.Run(conUser, async con => new FunctionResponse
            {
                status = "ok",
                result = await con.QueryAsync(sql, new { DIVISION = conUser.userProfile.userDivision, conUser.userProfile.CompanyInfo.PhiscalID })
            });
        }
    }
}
