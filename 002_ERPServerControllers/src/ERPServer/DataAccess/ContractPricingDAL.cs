/*
 * Keeps customers' price contracts: a master row per contract, keyed by the CMID that the insert
 * returns and naming a customer, and item lines that give a RATE per item and contract type.
 * saveContractPricing writes a master and all its lines in one transaction, while
 * updateItemWiseContract adds or reprices a single line with no transaction. The list and the
 * lines of an item join RMD_ACLIST by ACID to show customer names. deleteContractPricing removes a
 * contract and its lines together. Every outcome is wrapped by Answer with status "ok" or "error".
 */
using Dapper;
using ERPServer.Models;
using ImsPosLibraryCore.Models;
using System;
using System.Data.SqlClient;
using System.Linq;
using System.Threading.Tasks;

namespace ERPServer.DataAccess
{
    /// <summary>
    /// Customers' price contracts (CONTRACTPRICEMASTER, key CMID) and their item lines
    /// (ITEMWISECONTRACT: an item's RATE of one CONTRACTTYPE).
    /// </summary>
    public class ContractPricingDAL
    {
        /// <summary>
        /// Shared by whole-contract saves and single-line adds, so both write the same columns.
        /// </summary>
        private const string InsertLine = "INSERT INTO ITEMWISECONTRACT (CMID, CUSTID, MCODE, CONTRACTTYPE, RATE) VALUES (@CMID, @CUSTID, @MCODE, @CONTRACTTYPE, @RATE)";
        private readonly DbConnectionInfo _dbConnectionInfo;

        public ContractPricingDAL(DbConnectionInfo dbConnectionInfo)
        {
            _dbConnectionInfo = dbConnectionInfo;
        }

        private static FunctionResponse Answer(string status, object result, object result2 = null) => new FunctionResponse { status = status, result = result, result2 = result2 };

        /// <summary>Mode "add" makes the contract; any other mode replaces its customer and lines.</summary>
        public Task<FunctionResponse> saveContractPricing(ConnectingUser user, CONTRACTPRICEMASTER cpm, string mode)
        {
            if (cpm == null || string.IsNullOrEmpty(cpm.CUSTID))
                return Task.FromResult(Answer("error", "No contract to save"));
            // Any mode other than add, null included, takes the update path.
            bool add = string.Equals(mode, "add", StringComparison.OrdinalIgnoreCase);
            return _dbConnectionInfo.Run(user, async con =>
            {
                await con.OpenAsync();
                // Returning before Commit disposes the transaction uncommitted, so when the
                // contract is not found the tables are left as they were.
                using (SqlTransaction tran = con.BeginTransaction())
                {
                    if (add)
                        cpm.CMID = await con.ExecuteScalarAsync<int>("INSERT INTO CONTRACTPRICEMASTER (CUSTID) VALUES (@CUSTID); SELECT SCOPE_IDENTITY()", cpm, tran);
                    else if (await con.ExecuteAsync("UPDATE CONTRACTPRICEMASTER SET CUSTID = @CUSTID WHERE CMID = @CMID", cpm, tran) == 0)
                        return Answer("error", "Contract not found");
                    else
                        await con.ExecuteAsync("DELETE FROM ITEMWISECONTRACT WHERE CMID = @CMID", cpm, tran);
                    // A null line list counts as empty.
                    foreach (var line in cpm.ITEMWISECONTRACTS ?? Enumerable.Empty<ITEMWISECONTRACT>())
                    {
                        // Each line takes the master's CMID and CUSTID, overwriting what the line
                        // carried; e.g. a new contract with two lines inserts two rows carrying
                        // the new CMID.
                        line.CMID = cpm.CMID;
                        line.CUSTID = cpm.CUSTID;
                        await con.ExecuteAsync(InsertLine, line, tran);
                    }
                    tran.Commit();
                    // result2 returns the CMID, whether new or existing.
                    return Answer("ok", add ? "Contract saved" : "Contract updated", cpm.CMID);
                }
            });
        }

        /// <summary>Mode "add" adds the line to its contract; any other mode changes the line's rate.</summary>
        public Task<FunctionResponse> updateItemWiseContract(ConnectingUser user, ITEMWISECONTRACT iwm, string mode)
        {
            if (iwm == null)
                return Task.FromResult(Answer("error", "No contract line to save"));
            return _dbConnectionInfo.Run(user, async con =>
            {
                if (string.Equals(mode, "add", StringComparison.OrdinalIgnoreCase))
                {
                    // The line is inserted with the CMID and CUSTID it carries, with no
                    // transaction and no check that the contract exists.
                    await con.ExecuteAsync(InsertLine, iwm);
                    return Answer("ok", "Contract line saved");
                }
                // A line is found by contract, item and type together, and only its RATE changes.
                int rows = await con.ExecuteAsync("UPDATE ITEMWISECONTRACT SET RATE = @RATE WHERE CMID = @CMID AND MCODE = @MCODE AND CONTRACTTYPE = @CONTRACTTYPE", iwm);
                return rows == 0 ? Answer("error", "Contract line not found") : Answer("ok", "Contract line updated");
            });
        }

        public Task<FunctionResponse> getContractPricePagedList(ConnectingUser user, PagedQueryRequestDto query)
        {
            // ITEMCOUNT counts each contract's lines; the LEFT JOIN keeps contracts whose customer
            // has no RMD_ACLIST row, with a null ACNAME.
            return _dbConnectionInfo.getPagedList(user, @"SELECT C.CMID, C.CUSTID, A.ACNAME, (SELECT COUNT(*) FROM ITEMWISECONTRACT I WHERE I.CMID = C.CMID) ITEMCOUNT
                FROM CONTRACTPRICEMASTER C LEFT JOIN RMD_ACLIST A ON A.ACID = C.CUSTID", query.currentPage, query.maxResultCount, query.sort, query.filters, "CMID");
        }

        /// <summary>The contract with its lines.</summary>
        public Task<FunctionResponse> loadContractPriceDetails(ConnectingUser user, int CMID, string CUSTID)
        {
            return _dbConnectionInfo.Run(user, async con =>
            {
                // CMID and CUSTID must both match, so a CMID paired with another customer is
                // reported as not found.
                var contract = await con.QueryFirstOrDefaultAsync<CONTRACTPRICEMASTER>("SELECT CMID, CUSTID FROM CONTRACTPRICEMASTER WHERE CMID = @CMID AND CUSTID = @CUSTID", new { CMID, CUSTID });
                if (contract == null)
                    return Answer("error", "Contract not found");
                // The lines are then read by CMID alone, ordered by item and type.
                contract.ITEMWISECONTRACTS = (await con.QueryAsync<ITEMWISECONTRACT>("SELECT CMID, CUSTID, MCODE, CONTRACTTYPE, RATE FROM ITEMWISECONTRACT WHERE CMID = @CMID ORDER BY MCODE, CONTRACTTYPE", new { CMID })).ToList();
                return Answer("ok", contract);
            });
        }

        /// <summary>Whether the customer has a contract.</summary>
        public Task<FunctionResponse> getDuplicateCustomer(ConnectingUser user, string CUSTID)
        {
            // The status is ok either way; result is true when at least one contract names the
            // customer.
            return _dbConnectionInfo.Run(user, async con => Answer("ok", await con.ExecuteScalarAsync<int>("SELECT COUNT(*) FROM CONTRACTPRICEMASTER WHERE CUSTID = @CUSTID", new { CUSTID }) > 0));
        }

        public Task<FunctionResponse> deleteContractPricing(ConnectingUser user, int CMID, string CUSTID)
        {
            return _dbConnectionInfo.Run(user, async con =>
            {
                await con.OpenAsync();
                using (SqlTransaction tran = con.BeginTransaction())
                {
                    // The master must match both keys; when none does, the method returns before
                    // any lines are deleted.
                    if (await con.ExecuteAsync("DELETE FROM CONTRACTPRICEMASTER WHERE CMID = @CMID AND CUSTID = @CUSTID", new { CMID, CUSTID }, tran) == 0)
                        return Answer("error", "Contract not found");
                    // The lines are deleted by CMID in the same transaction, so the contract and
                    // its lines go together.
                    await con.ExecuteAsync("DELETE FROM ITEMWISECONTRACT WHERE CMID = @CMID", new { CMID }, tran);
                    tran.Commit();
                    return Answer("ok", "Contract deleted");
                }
            });
        }

        /// <summary>The item's contract lines of one type, with the customers' names.</summary>
        public Task<FunctionResponse> getItemWiseContract(ConnectingUser user, string MCODE, string CONTRACTTYPE)
        {
            // Lists every customer's rate for one item and contract type, ordered by CUSTID.
            return _dbConnectionInfo.Run(user, async con => Answer("ok", await con.QueryAsync(@"SELECT I.CMID, I.CUSTID, A.ACNAME, I.MCODE, I.CONTRACTTYPE, I.RATE
                FROM ITEMWISECONTRACT I LEFT JOIN RMD_ACLIST A ON A.ACID = I.CUSTID WHERE I.MCODE = @MCODE AND I.CONTRACTTYPE = @CONTRACTTYPE ORDER BY I.CUSTID", new { MCODE, CONTRACTTYPE })));
        }
    }
}
