/*
 * Reads and writes the account tree in RMD_ACLIST and several look-up tables with Dapper, sending
 * every query through the shared DbConnectionInfo. Plain lists go to getList, paged lists go
 * through Page to getPagedList, and saves go to SaveInDatabase. Multi-step work runs inside a Run
 * callback that is given a connection. The tree walks follow PARENT links, either in memory over
 * one full load or with one query per level. New account and customer IDs come from NextId, which
 * scans the existing ACIDs of a fixed length. Voucher numbers and bill formats update a row first
 * and insert it only when no row matched.
 */
using Dapper;
using ERPServer.Models;
using ImsPosLibraryCore.Models;
using Newtonsoft.Json.Linq;
using System.Collections.Generic;
using System.Linq;
using System.Threading.Tasks;

namespace ERPServer.DataAccess
{
    /// <summary>
    /// The account tree (RMD_ACLIST, key ACID): groups (TYPE 'G') and ledgers (TYPE 'A') under the
    /// root codes BS, PL and TD, parties (ACID 'PA...') under PA; and the look-ups the account and
    /// voucher forms read (customer profiles, banks, late posting, transaction types, hierarchy,
    /// sales orders, number series, bill formats).
    /// </summary>
    public partial class AccountDal
    {
        /// <summary>
        /// Base query with every column; the methods append their own WHERE and ORDER BY clauses to
        /// it.
        /// </summary>
        private const string AccountQuery = "SELECT * FROM [dbo].[RMD_ACLIST]";
        /// <summary>
        /// Renames PARENT to PARENT_CODE and PTYPE to PType, and turns a null SERIAL or LEVELS into
        /// 0, so Dapper can fill the matching Account properties by name.
        /// </summary>
        private const string TreeQuery = "SELECT ISNULL([SERIAL], 0) AS [SERIAL], [ACID], [ACNAME], [PARENT] AS [PARENT_CODE], [TYPE], [MAPID], [PTYPE] AS [PType], ISNULL([LEVELS], 0) AS [LEVELS], [HSN_SACCODE] FROM [dbo].[RMD_ACLIST]";
        private readonly DbConnectionInfo _dbConnectionInfo;
        private readonly IInitialDal _initialDal;

        public AccountDal(DbConnectionInfo dbConnectionInfo, IInitialDal initialDal)
        {
            _dbConnectionInfo = dbConnectionInfo;
            _initialDal = initialDal;
        }

        /// <summary>
        /// Replaces null options with defaults, so callers may pass null. defaultSort is passed on
        /// next to options.sort, and param holds the parameters of the base query.
        /// </summary>
        private Task<FunctionResponse> Page(ConnectingUser conUser, string sql, PagedQueryRequestDto options, string defaultSort, object param = null)
        {
            options = options ?? new PagedQueryRequestDto();
            return _dbConnectionInfo.getPagedList(conUser, sql, options.currentPage, options.maxResultCount, options.sort, options.filters, defaultSort, param);
        }

        #region Tree
        public Task<FunctionResponse> GetAccountGroup(ConnectingUser conUser)
        {
            // Returns the whole tree, groups and ledgers together, ordered by serial and then by
            // name.
            return _dbConnectionInfo.Run(conUser, async con =>
                new FunctionResponse { status = "ok", result = (await con.QueryAsync<Account>(TreeQuery + " ORDER BY [SERIAL], [ACNAME]")).ToList() });
        }

        public Task<FunctionResponse> GetPartyListGroup(ConnectingUser conUser)
        {
            // Returns only rows whose ACID starts with PA, mapped to AccountTree with PARENT read
            // as PARENTID.
            return _dbConnectionInfo.Run(conUser, async con =>
                new FunctionResponse { status = "ok", result = (await con.QueryAsync<AccountTree>("SELECT ISNULL([SERIAL], 0) AS [SERIAL], [ACID], [ACNAME], [PARENT] AS [PARENTID] FROM [dbo].[RMD_ACLIST] WHERE [ACID] LIKE 'PA%' ORDER BY [SERIAL], [ACNAME]")).ToList() });
        }

        /// <summary>
        /// The ledgers anywhere under the group ACID.
        /// </summary>
        public Task<FunctionResponse> getParentWiseAccount(ConnectingUser conUser, string ACID)
        {
            return _dbConnectionInfo.Run(conUser, async con =>
            {
                // Loads the whole table once and walks it in memory, breadth first, instead of
                // querying once per level.
                var all = (await con.QueryAsync<Account>(TreeQuery)).ToList();
                var ledgers = new List<Account>();
                // groups is also the visited set, and it starts with ACID so that a cycle back to
                // the start group ends the walk.
                var groups = new HashSet<string> { ACID };
                var next = new Queue<string>(groups);
                while (next.Count > 0)
                {
                    string parent = next.Dequeue();
                    foreach (var child in all.Where(a => a.PARENT_CODE == parent))
                    {
                        // A TYPE "A" child is collected; any other type is treated as a group and
                        // searched in turn. For example, if G1 holds ledger A1 and group G2, and
                        // G2 holds ledger A2, the result is A1 and A2. An unknown ACID, or a group
                        // with no children, gives an empty list.
                        if (child.TYPE == "A")
                            ledgers.Add(child);
                        else if (groups.Add(child.ACID))
                            next.Enqueue(child.ACID);
                    }
                }
                // The result is sorted by name and does not follow its position in the tree.
                return new FunctionResponse { status = "ok", result = ledgers.OrderBy(a => a.ACNAME).ToList() };
            });
        }

        /// <summary>
        /// The ancestors of acid, nearest first, up to the top group.
        /// </summary>
        public Task<FunctionResponse> getParents(ConnectingUser conUser, string acid)
        {
            return _dbConnectionInfo.Run(conUser, async con =>
            {
                // Each step up the tree runs this query once for the parent's ACID.
                const string sql = TreeQuery + " WHERE [ACID] = @acid";
                var account = await con.QueryFirstOrDefaultAsync<Account>(sql, new { acid });
                if (account == null)
                    return new FunctionResponse { status = "error", result = "Account not found" };
                var parents = new List<Account>();
                // seen starts with acid, so a chain that loops back on itself stops instead of
                // running forever.
                var seen = new HashSet<string> { acid };
                // The loop stops when PARENT_CODE is null, when that parent was already visited,
                // or when no row exists for it. For example, A1 under G2 under G1, where G1's
                // parent has no row, gives [G2, G1].
                while (account.PARENT_CODE != null && seen.Add(account.PARENT_CODE)
                    && (account = await con.QueryFirstOrDefaultAsync<Account>(sql, new { acid = account.PARENT_CODE })) != null)
                    parents.Add(account);
                return new FunctionResponse { status = "ok", result = parents };
            });
        }

        public Task<FunctionResponse> getChildren(ConnectingUser conUser, string acid)
        {
            // Returns direct children only, with all columns, unlike getParentWiseAccount, which
            // goes down every level.
            return _dbConnectionInfo.getList(conUser, AccountQuery + " WHERE [PARENT] = @acid ORDER BY [ACNAME]", new { acid });
        }

        public Task<FunctionResponse> getTopGroups(ConnectingUser conUser)
        {
            // Returns the groups placed directly under the root codes BS, PL and TD, ordered by
            // root and then by name.
            return _dbConnectionInfo.getList(conUser, AccountQuery + " WHERE [PARENT] IN ('BS', 'PL', 'TD') ORDER BY [PARENT], [ACNAME]");
        }

        public Task<FunctionResponse> getTopPartyGroups(ConnectingUser conUser)
        {
            return _dbConnectionInfo.getList(conUser, AccountQuery + " WHERE [PARENT] = 'PA' ORDER BY [ACNAME]");
        }

        public Task<FunctionResponse> getPartyLedgerGroup(ConnectingUser conUser, string ptype)
        {
            // Returns party groups of one party type; getPartyLedgerItem below returns the party
            // ledgers of the same type.
            return _dbConnectionInfo.getList(conUser, AccountQuery + " WHERE [ACID] LIKE 'PA%' AND [TYPE] = 'G' AND [PTYPE] = @ptype ORDER BY [ACNAME]", new { ptype });
        }

        public Task<FunctionResponse> getPartyLedgerItem(ConnectingUser conUser, string ptype)
        {
            return _dbConnectionInfo.getList(conUser, AccountQuery + " WHERE [ACID] LIKE 'PA%' AND [TYPE] = 'A' AND [PTYPE] = @ptype ORDER BY [ACNAME]", new { ptype });
        }

        public Task<FunctionResponse> getAccountLedgerItem(ConnectingUser conUser, string Prefix)
        {
            // Matches by prefix. A null Prefix becomes "%" in C# and so matches every ledger, and
            // any % or _ inside Prefix also acts as a LIKE wildcard.
            return _dbConnectionInfo.getList(conUser, AccountQuery + " WHERE [TYPE] = 'A' AND [ACID] LIKE @prefix ORDER BY [ACNAME]", new { prefix = Prefix + "%" });
        }

        public Task<FunctionResponse> getAccountLedgerGroup(ConnectingUser conUser)
        {
            // Returns every group outside the party branch.
            return _dbConnectionInfo.getList(conUser, AccountQuery + " WHERE [TYPE] = 'G' AND [ACID] NOT LIKE 'PA%' ORDER BY [ACNAME]");
        }
        #endregion

        #region Lists
        public Task<FunctionResponse> getAccountList(ConnectingUser conUser)
        {
            return _dbConnectionInfo.getList(conUser, AccountQuery + " ORDER BY [ACNAME]");
        }

        public Task<FunctionResponse> getAccountPagedList(ConnectingUser conUser, PagedQueryRequestDto options)
        {
            return Page(conUser, AccountQuery, options, "ACNAME");
        }

        /// <summary>
        /// The groups (master) or the ledgers mapped to mapId.
        /// </summary>
        public Task<FunctionResponse> getAccountPagedListByMapId(ConnectingUser conUser, PagedQueryRequestDto options, string mapId, bool master)
        {
            // master chooses the groups (TYPE 'G'); otherwise the ledgers (TYPE 'A') with that
            // MAPID are returned.
            return Page(conUser, AccountQuery + " WHERE [MAPID] = @mapId AND [TYPE] = @type", options, "ACNAME", new { mapId, type = master ? "G" : "A" });
        }

        public Task<FunctionResponse> getAllAccountList(ConnectingUser conUser, bool ISSTOCKISTMASTER, PagedQueryRequestDto options)
        {
            // When ISSTOCKISTMASTER is false, every account is paged with no filter.
            return Page(conUser, AccountQuery + (ISSTOCKISTMASTER ? " WHERE [ISSTOCKIST] = 1" : ""), options, "ACNAME");
        }

        /// <summary>
        /// The ledgers whose ACID starts with account, of party type pType.
        /// </summary>
        public Task<FunctionResponse> getAccountPagedListByPType(ConnectingUser conUser, string account, string pType, PagedQueryRequestDto query)
        {
            // A null account gives the pattern "%", which matches all ledgers of that pType.
            return Page(conUser, AccountQuery + " WHERE [TYPE] = 'A' AND [ACID] LIKE @prefix AND [PTYPE] = @pType", query, "ACNAME", new { prefix = account + "%", pType });
        }
        #endregion

        #region Account form
        public Task<FunctionResponse> SaveAccount(ConnectingUser conUser, object param)
        {
            // Delegates the save with ACID as the key column and "Account" as the label.
            return _dbConnectionInfo.SaveInDatabase(conUser, param, "[dbo].[RMD_ACLIST]", "ACID", "Account");
        }

        /// <summary>
        /// The account that the body names, as { ACID } or { data: { ACID } }.
        /// </summary>
        public Task<FunctionResponse> getAccount(ConnectingUser conUser, object queryObj)
        {
            return _dbConnectionInfo.Run(conUser, async con =>
            {
                // A null body is read as an empty object. JObject.FromObject throws for a value
                // that does not serialize to a JSON object.
                var body = queryObj == null ? new JObject() : JObject.FromObject(queryObj);
                // A top-level ACID is preferred, with data.ACID as the fallback. If neither is
                // present, acid is null and the query matches no row, so the error response is
                // returned.
                string acid = (string)(body["ACID"] ?? body["data"]?["ACID"]);
                var account = await con.QueryFirstOrDefaultAsync(AccountQuery + " WHERE [ACID] = @acid", new { acid });
                if (account == null)
                    return new FunctionResponse { status = "error", result = "Account not found" };
                return new FunctionResponse { status = "ok", result = account };
            });
        }

        /// <summary>
        /// The account's GST rate, else its parent's, else 0.
        /// </summary>
        public Task<FunctionResponse> getAccountAutomationGSTRate(ConnectingUser conUser, string ACID, string PARENT)
        {
            return _dbConnectionInfo.Run(conUser, async con =>
            {
                const string sql = "SELECT [GSTRATE] FROM [dbo].[RMD_ACLIST] WHERE [ACID] = @acid";
                // ExecuteScalarAsync<decimal?> gives null both when no row exists and when GSTRATE
                // is NULL, and only then is the parent read. For example, a NULL rate on the
                // account and 18 on the parent gives 18, and a missing rate on both gives 0. A
                // stored rate of 0 on the account is kept.
                decimal? rate = await con.ExecuteScalarAsync<decimal?>(sql, new { acid = ACID })
                    ?? await con.ExecuteScalarAsync<decimal?>(sql, new { acid = PARENT });
                return new FunctionResponse { status = "ok", result = rate ?? 0 };
            });
        }

        /// <summary>
        /// The values of a new account under the group mcode: the next ACID (mcode and a
        /// three-digit number), its level, and the group's MAPID and PTYPE.
        /// </summary>
        public Task<FunctionResponse> getNewValueForAccount(ConnectingUser conUser, string mcode)
        {
            return _dbConnectionInfo.Run(conUser, async con =>
            {
                // The parent may be missing. LEVELS is then 1, and MAPID and PTYPE are null.
                var parent = await con.QueryFirstOrDefaultAsync<Account>(TreeQuery + " WHERE [ACID] = @mcode", new { mcode });
                // Three digits: under the group G01, with G01001 and G01007 present, the new ACID
                // is G01008.
                string acid = await NextId(con, mcode, 3);
                return new FunctionResponse
                {
                    status = "ok",
                    result = new { ACID = acid, PARENT = mcode, LEVELS = (parent?.LEVELS ?? 0) + 1, MAPID = parent?.MAPID, PTYPE = parent?.PType }
                };
            });
        }

        /// <summary>
        /// The next free ACID of a type: the type and a five-digit number.
        /// </summary>
        public Task<FunctionResponse> getNewCustomerId(ConnectingUser conUser, string type)
        {
            // type is used as the prefix, with five digits: with PA00012 as the highest, the
            // result is PA00013.
            return _dbConnectionInfo.Run(conUser, async con =>
                new FunctionResponse { status = "ok", result = await NextId(con, type, 5) });
        }

        /// <summary>
        /// prefix followed by one more than the highest number of that many digits that an ACID
        /// after prefix holds.
        /// </summary>
        private static async Task<string> NextId(System.Data.SqlClient.SqlConnection con, string prefix, int digits)
        {
            // A null prefix becomes empty, so the pattern matches every ACID that is exactly
            // digits characters long.
            prefix = prefix ?? "";
            // Each '_' matches exactly one character, so deeper IDs such as G01001001 are left out
            // when the next ID under G01 is computed.
            var ids = await con.QueryAsync<string>("SELECT [ACID] FROM [dbo].[RMD_ACLIST] WHERE [ACID] LIKE @pattern", new { pattern = prefix + new string('_', digits) });
            // A suffix that is not a number counts as 0, and no matches also gives 0, so the first
            // ID is prefix followed by 001 (for three digits).
            int last = ids.Select(id => int.TryParse(id.Substring(prefix.Length), out int n) ? n : 0).DefaultIfEmpty(0).Max();
            // PadLeft never shortens the number, so after 999 with three digits the result gets a
            // fourth digit.
            return prefix + (last + 1).ToString().PadLeft(digits, '0');
        }

        /// <summary>
        /// The next number of the series (voucher type, series) in NUMBERSERIES, counted on from 1.
        /// </summary>
        public Task<FunctionResponse> numberGenerator(ConnectingUser conUser, string voucherType, string series)
        {
            return _dbConnectionInfo.Run(conUser, async con =>
            {
                var key = new { voucherType, series };
                // Increments the counter first. When no row was updated the series is new, so it
                // is inserted with 1 and the numbering starts at 1.
                if (await con.ExecuteAsync("UPDATE [dbo].[NUMBERSERIES] SET [CURNO] = [CURNO] + 1 WHERE [VOUCHERTYPE] = @voucherType AND [SERIES] = @series", key) == 0)
                    await con.ExecuteAsync("INSERT INTO [dbo].[NUMBERSERIES] ([VOUCHERTYPE], [SERIES], [CURNO]) VALUES (@voucherType, @series, 1)", key);
                // Reads back the value just stored. For example, CURNO 41 becomes 42 and the
                // result is "SI42" for voucher type "SI". The number is not padded.
                int number = await con.ExecuteScalarAsync<int>("SELECT [CURNO] FROM [dbo].[NUMBERSERIES] WHERE [VOUCHERTYPE] = @voucherType AND [SERIES] = @series", key);
                return new FunctionResponse { status = "ok", result = voucherType + number };
            });
        }
        #endregion

        #region Customer profiles
        private const string CustomerProfileQuery = "SELECT * FROM [dbo].[CUSTOMERPROFILE]";

        public Task<FunctionResponse> getCustomerProfileList(ConnectingUser conUser)
        {
            return _dbConnectionInfo.getList(conUser, CustomerProfileQuery + " ORDER BY [CUSTNAME]");
        }

        public Task<FunctionResponse> getCustomerProfileListById(ConnectingUser conUser, string CUSTID)
        {
            return _dbConnectionInfo.Run(conUser, async con =>
            {
                // Returns the row as a dynamic object, or an error response when the CUSTID is
                // unknown.
                var profile = await con.QueryFirstOrDefaultAsync(CustomerProfileQuery + " WHERE [CUSTID] = @CUSTID", new { CUSTID });
                if (profile == null)
                    return new FunctionResponse { status = "error", result = "Customer profile not found" };
                return new FunctionResponse { status = "ok", result = profile };
            });
        }

        public Task<FunctionResponse> getCustomerProfilePagedList(ConnectingUser conUser, PagedQueryRequestDto query)
        {
            return Page(conUser, CustomerProfileQuery, query, "CUSTNAME");
        }

        public Task<FunctionResponse> getCustomerProfilebyACID(string ACID, ConnectingUser conUser, PagedQueryRequestDto query)
        {
            // Returns the profiles linked to an account through CUSTACCOUNT. Note that ACID comes
            // before conUser in this method's parameters.
            return Page(conUser, CustomerProfileQuery + " WHERE [CUSTACCOUNT] = @ACID", query, "CUSTNAME", new { ACID });
        }
        #endregion

        #region Vouchers and settings
        public Task<FunctionResponse> getRefBillMobileItemPagedList(ConnectingUser conUser, PagedQueryRequestDto query)
        {
            return Page(conUser, "SELECT * FROM [dbo].[TRNMAIN]", query, "-TRNDATE");
        }

        /// <summary>
        /// Takes the paging values directly instead of a PagedQueryRequestDto, so Page and its null
        /// handling are not used here.
        /// </summary>
        public Task<FunctionResponse> getBankMasterPagedList(ConnectingUser conUser, int currentPage, int maxResultCount, string sort, string filters)
        {
            return _dbConnectionInfo.getPagedList(conUser, "SELECT * FROM [dbo].[BANKMASTER]", currentPage, maxResultCount, sort, filters, "BANKNAME");
        }

        /// <summary>
        /// The banks, or the one whose BANKCODE the body names.
        /// </summary>
        public Task<FunctionResponse> getBankMaster(ConnectingUser conUser, object queryObj)
        {
            // A body that is not an object, such as an array or a string, becomes null through the
            // as cast, which then lists all banks.
            var body = queryObj == null ? null : JToken.FromObject(queryObj) as JObject;
            // The IS NULL test lets one query serve both cases: when BANKCODE is missing every
            // bank is returned, and otherwise only the matching bank.
            return _dbConnectionInfo.getList(conUser, "SELECT * FROM [dbo].[BANKMASTER] WHERE @BANKCODE IS NULL OR [BANKCODE] = @BANKCODE ORDER BY [BANKNAME]", new { BANKCODE = (string)body?["BANKCODE"] });
        }

        public Task<FunctionResponse> getSOFromRoute(ConnectingUser conUser, string rcode)
        {
            // Returns the sales orders of one route, in date order and then by voucher number.
            return _dbConnectionInfo.getList(conUser, "SELECT * FROM [dbo].[RMD_ORDERMAIN] WHERE [RCODE] = @rcode ORDER BY [TRNDATE], [VCHRNO]", new { rcode });
        }

        public Task<FunctionResponse> getTransactionType(ConnectingUser conUser)
        {
            return _dbConnectionInfo.getList(conUser, "SELECT * FROM [dbo].[TRANSACTIONTYPE] ORDER BY [TRNTYPE]");
        }

        public Task<FunctionResponse> getHierachy(ConnectingUser conUser)
        {
            // Returns the hierarchy ordered by level and then by name.
            return _dbConnectionInfo.getList(conUser, "SELECT * FROM [dbo].[HIERARCHY] ORDER BY [LEVELS], [HIERARCHYNAME]");
        }

        public Task<FunctionResponse> saveEnableLatePost(ConnectingUser conUser, object param)
        {
            // Delegates the save with VOUCHERTYPE as the key column, so there is one setting per
            // voucher type.
            return _dbConnectionInfo.SaveInDatabase(conUser, param, "[dbo].[LATEPOSTSETTING]", "VOUCHERTYPE", "Late post setting");
        }

        public Task<FunctionResponse> getEnableLatePost(ConnectingUser conUser)
        {
            return _dbConnectionInfo.getList(conUser, "SELECT * FROM [dbo].[LATEPOSTSETTING] ORDER BY [VOUCHERTYPE]");
        }

        /// <summary>
        /// Sets the bill formats of the user's company: a list (or one) of { VOUCHERTYPE, FORMATNAME }.
        /// </summary>
        public Task<FunctionResponse> updateBillFormats(ConnectingUser conUser, dynamic companyObj)
        {
            // A null body becomes an empty array, so nothing is written but the response is still
            // "ok".
            JToken body = companyObj == null ? new JArray() : JToken.FromObject(companyObj);
            // A single object is wrapped into a one-element array, so both input shapes go through
            // the same loop.
            var rows = body as JArray ?? new JArray(body);
            // The company ID is read from the user profile before Run. It is null when the profile
            // or its company info is missing.
            string companyId = conUser.userProfile?.CompanyInfo?.COMPANYID;
            return _dbConnectionInfo.Run(conUser, async con =>
            {
                foreach (var row in rows)
                {
                    var values = new { COMPANYID = companyId, VOUCHERTYPE = (string)row["VOUCHERTYPE"], FORMATNAME = (string)row["FORMATNAME"] };
                    // Updates the row for each pair of company and voucher type, and inserts a new
                    // row when the update matched none. For example, a first save of SI with
                    // FORMATNAME "A4" inserts the row, and a later save of "A5" updates that same
                    // row.
                    if (await con.ExecuteAsync("UPDATE [dbo].[BILLFORMAT] SET [FORMATNAME] = @FORMATNAME WHERE [COMPANYID] = @COMPANYID AND [VOUCHERTYPE] = @VOUCHERTYPE", values) == 0)
                        await con.ExecuteAsync("INSERT INTO [dbo].[BILLFORMAT] ([COMPANYID], [VOUCHERTYPE], [FORMATNAME]) VALUES (@COMPANYID, @VOUCHERTYPE, @FORMATNAME)", values);
                }
                return new FunctionResponse { status = "ok", result = "Bill formats updated" };
            });
        }
        #endregion
    }
}
