/*
 * Reads and writes the account side of the company database: ledgers and groups, parties, customer
 * profiles, item and voucher lists, bill formats and small look-ups. Each public method builds its
 * SQL and passes it, with the caller's ConnectingUser, to a _dbConnectionInfo helper or to Page,
 * and returns the FunctionResponse that comes back, whose status is "ok" or "error". Loose JSON
 * bodies are read through Field, which finds a name either at the top of the body or under its
 * data object. One-statement writes go through Execute, which turns zero affected rows into an
 * error. CheckVAT instead runs on the domain connection string, and getNumberToWords does no
 * database work.
 */
using Dapper;
using ERPServer.Models;
using ImsPosLibraryCore.Models;
using Newtonsoft.Json.Linq;
using System;
using System.Collections.Generic;
using System.Data;
using System.Linq;
using System.Threading.Tasks;

namespace ERPServer.DataAccess
{
    /// <summary>
    /// Accounts: ledgers saved and removed, the party lists (importers, distributors,
    /// stockists), customer profiles, the item and voucher lists of the voucher forms (TRNMAIN by
    /// VOUCHERPREFIX, party TRNAC, BILLTOADD, APPROVED, REFBILL), bill formats and the small
    /// look-ups (geo, area, payment terms, SAP IDs, backup history, import details).
    /// </summary>
    public partial class AccountDal
    {
        /// <summary>
        /// The customer profile that api/deleteCustomerFromCustomerProfile names.
        /// </summary>
        public class custProfile
        {
            public string CUSTID { get; set; }
        }

        /// <summary>
        /// These base selects end before any WHERE, so each caller appends its own " WHERE ..."
        /// clause with a leading space.
        /// </summary>
        private const string VoucherQuery = "SELECT * FROM [dbo].[TRNMAIN]";
        private const string ItemQuery = "SELECT * FROM [dbo].[MENUITEM]";

        /// <summary>
        /// The value of name in a JSON body, read at its top or under data.
        /// </summary>
        private static string Field(object body, string name)
        {
            // A body that does not serialise to a JSON object, such as a bare string or an array,
            // gives a null token, so the method returns null.
            var token = body == null ? null : JToken.FromObject(body) as JObject;
            // A name at the top of the body wins over the same name under data. For example,
            // {"data":{"ACID":"PA00001"}} has no top-level ACID, so the lookup falls through to
            // data and returns "PA00001". Both lookups ignore case.
            return (string)(token?.GetValue(name, StringComparison.OrdinalIgnoreCase)
                ?? (token?["data"] as JObject)?.GetValue(name, StringComparison.OrdinalIgnoreCase));
        }

        /// <summary>
        /// Runs one non-query on the user's connection. ExecuteAsync returns the affected row
        /// count, so zero rows gives status "error" with notFound, and any other count gives "ok"
        /// with done. A key that matches nothing, including a null key, ends as "error".
        /// </summary>
        private Task<FunctionResponse> Execute(ConnectingUser conUser, string sql, object param, string done, string notFound)
        {
            return _dbConnectionInfo.Run(conUser, async con =>
                await con.ExecuteAsync(sql, param) == 0
                    ? new FunctionResponse { status = "error", result = notFound }
                    : new FunctionResponse { status = "ok", result = done });
        }

        #region Ledgers and parties
        public Task<FunctionResponse> getAccountItems(ConnectingUser conUser)
        {
            // AccountQuery supplies the base select over accounts. TYPE 'A' rows are ledgers and
            // TYPE 'G' rows are groups, going by how the methods below split them.
            return _dbConnectionInfo.getList(conUser, AccountQuery + " WHERE [TYPE] = 'A' ORDER BY [ACNAME]");
        }

        /// <summary>
        /// The groups directly under the roots BS, PL, TD and PA.
        /// </summary>
        public Task<FunctionResponse> getALLPrimaryGrp(ConnectingUser conUser)
        {
            // Filtering on PARENT alone keeps only the first level of groups. Deeper groups, whose
            // parent is itself a group, are left out.
            return _dbConnectionInfo.getList(conUser, AccountQuery + " WHERE [TYPE] = 'G' AND [PARENT] IN ('BS', 'PL', 'TD', 'PA') ORDER BY [ACNAME]");
        }

        public Task<FunctionResponse> AllAcGroup(ConnectingUser conUser)
        {
            return _dbConnectionInfo.getList(conUser, AccountQuery + " WHERE [TYPE] = 'G' ORDER BY [ACNAME]");
        }

        public Task<FunctionResponse> getPartyGroupForQuickPartyMaster(ConnectingUser conUser)
        {
            return _dbConnectionInfo.getList(conUser, AccountQuery + " WHERE [TYPE] = 'G' AND [ACID] LIKE 'PA%' ORDER BY [ACNAME]");
        }

        public Task<FunctionResponse> getAccountLedgerForReport(ConnectingUser conUser, int currentPage, int maxResultCount, string sort, string filters)
        {
            // Leaves out accounts whose ACID begins with PA, the prefix that
            // getPartyGroupForQuickPartyMaster uses to pick party groups. ACNAME is passed as the
            // default sort.
            return _dbConnectionInfo.getPagedList(conUser, AccountQuery + " WHERE [TYPE] = 'A' AND [ACID] NOT LIKE 'PA%'", currentPage, maxResultCount, sort, filters, "ACNAME");
        }

        public Task<FunctionResponse> SaveAccountOnly(ConnectingUser conUser, object param)
        {
            return SaveAccount(conUser, param);
        }

        /// <summary>
        /// Saves a party; a new one without ACID gets the next of its group (PARENT and five digits).
        /// </summary>
        public Task<FunctionResponse> saveQuickAccount(ConnectingUser conUser, object param)
        {
            // Runs inside Run so that NextId uses the open connection. The save itself goes
            // through SaveAccount with conUser.
            return _dbConnectionInfo.Run(conUser, async con =>
            {
                // A null body becomes an empty object. Its data then is not a JObject, so no ACID
                // is assigned and the empty body goes to SaveAccount.
                var body = param == null ? new JObject() : JObject.FromObject(param);
                // All three conditions must hold before a number is assigned: data is an object,
                // mode is "add" in any case, and ACID is null or empty. An edit, or an add that
                // already carries an ACID, keeps what it sent.
                if (body["data"] is JObject data && string.Equals((string)body["mode"], "add", StringComparison.OrdinalIgnoreCase) && string.IsNullOrEmpty((string)data["ACID"]))
                    data["ACID"] = await NextId(con, (string)data["PARENT"], 5);
                // The body object changed in place, now holding the new ACID, is what gets saved.
                // The ACID is not returned separately.
                return await SaveAccount(conUser, body);
            });
        }

        public Task<FunctionResponse> getDetailsOfAccount(ConnectingUser conUser, object param)
        {
            return _dbConnectionInfo.getRecord<dynamic>(conUser, AccountQuery + " WHERE [ACID] = @acid", new { acid = Field(param, "ACID") }, "Account not found");
        }

        public Task<FunctionResponse> GetAccountDetailsForTran(ConnectingUser conUser, string acid, string division)
        {
            return _dbConnectionInfo.getRecord<dynamic>(conUser, AccountQuery + " WHERE [ACID] = @acid", new { acid }, "Account not found");
        }

        /// <summary>
        /// The accounts of the company database that hold the VAT number.
        /// </summary>
        public Task<FunctionResponse> CheckVAT(string vatno)
        {
            // Only the connection string is set on this ConnectingUser. The query therefore runs
            // against the domain database rather than the signed-in user's one, whatever user
            // called.
            var company = new ConnectingUser { userConnectionString = _initialDal.getDomainConnectionString() };
            return _dbConnectionInfo.getList(company, "SELECT [ACID], [ACNAME], [VATNO] FROM [dbo].[RMD_ACLIST] WHERE [VATNO] = @vatno", new { vatno });
        }

        public Task<FunctionResponse> makeCustomerInactive(ConnectingUser conUser, object param)
        {
            // Sets ISACTIVE rather than deleting, so the account row stays. A body without ACID
            // passes null, matches no row and returns "Account not found".
            return Execute(conUser, "UPDATE [dbo].[RMD_ACLIST] SET [ISACTIVE] = 0 WHERE [ACID] = @acid", new { acid = Field(param, "ACID") }, "Account made inactive", "Account not found");
        }

        public Task<FunctionResponse> DeleteAccount(ConnectingUser conUser, string ACID)
        {
            return Execute(conUser, "DELETE FROM [dbo].[RMD_ACLIST] WHERE [ACID] = @ACID", new { ACID }, "Account deleted", "Account not found");
        }

        /// <summary>
        /// The division the user works in.
        /// </summary>
        public Task<FunctionResponse> getDetailsByUserDivision(ConnectingUser conUser, string userdivision)
        {
            // The division is matched by its INITIAL, the short code held as the user's division.
            return _dbConnectionInfo.getRecord<dynamic>(conUser, "SELECT * FROM [dbo].[DIVISION] WHERE [INITIAL] = @userdivision", new { userdivision }, "Division not found");
        }
        #endregion

        #region Importers, distributors, stockists
        public Task<FunctionResponse> getAccountPagedListByPTypeForImporter(ConnectingUser conUser, string account, string pType, PagedQueryRequestDto query)
        {
            // account becomes a LIKE prefix, so "PA" matches every ACID starting with PA. A null
            // account concatenates to just "%", which matches any ACID.
            return Page(conUser, AccountQuery + " WHERE [TYPE] = 'A' AND [ISIMPORTER] = 1 AND [ACID] LIKE @prefix AND [PTYPE] = @pType", query, "ACNAME", new { prefix = account + "%", pType });
        }

        public Task<FunctionResponse> getImporterListOnly(ConnectingUser conUser)
        {
            return _dbConnectionInfo.getList(conUser, AccountQuery + " WHERE [TYPE] = 'A' AND [ISIMPORTER] = 1 ORDER BY [ACNAME]");
        }

        public Task<FunctionResponse> getDistributorPagedListPopup(ConnectingUser conUser, PagedQueryRequestDto dto, string companyId)
        {
            // Only accounts with ORG_TYPE 'distributor' in the given company are listed.
            return Page(conUser, AccountQuery + " WHERE [ORG_TYPE] = 'distributor' AND [COMPANYID] = @companyId", dto, "ACNAME", new { companyId });
        }

        public Task<FunctionResponse> getStockistOrgList(ConnectingUser conUser)
        {
            return _dbConnectionInfo.getList(conUser, AccountQuery + " WHERE [ISSTOCKIST] = 1 ORDER BY [ACNAME]");
        }

        public Task<FunctionResponse> getSuperDistributorTag(ConnectingUser conUser)
        {
            return _dbConnectionInfo.getList(conUser, "SELECT [ACID], [ACNAME] FROM [dbo].[RMD_ACLIST] WHERE [ORG_TYPE] = 'superdistributor' ORDER BY [ACNAME]");
        }

        /// <summary>
        /// The stockists as a DataSet of one table, for the Excel download.
        /// </summary>
        public Task<FunctionResponse> getStockistExcel(ConnectingUser conUser)
        {
            // getDataSet is given the table name "Stockists" with the query.
            return _dbConnectionInfo.getDataSet(conUser, "Stockists", "SELECT [ACID], [ACNAME], [ADDRESS], [MOBILE], [VATNO] FROM [dbo].[RMD_ACLIST] WHERE [ISSTOCKIST] = 1 ORDER BY [ACNAME]");
        }
        #endregion

        #region Customer profiles
        public Task<FunctionResponse> SaveCustomerProfiles(ConnectingUser conUser, object param)
        {
            // CUSTID is passed as the key column and "Customer profile" as the label.
            return _dbConnectionInfo.SaveInDatabase(conUser, param, "[dbo].[CUSTOMERPROFILE]", "CUSTID", "Customer profile");
        }

        public Task<FunctionResponse> deleteCustomerFromCustomerProfile(ConnectingUser conUser, FunctionRequest<custProfile> queryObj)
        {
            // A null request or null data yields a null CUSTID. That matches no row and returns
            // "Customer profile not found".
            return Execute(conUser, "DELETE FROM [dbo].[CUSTOMERPROFILE] WHERE [CUSTID] = @CUSTID", new { queryObj?.data?.CUSTID }, "Customer profile deleted", "Customer profile not found");
        }

        /// <summary>
        /// The customer profiles whose account (CUSTACCOUNT) has a voucher.
        /// </summary>
        public Task<FunctionResponse> getBilledCustomerPagedList(ConnectingUser conUser, int currentPage, int maxResultCount, string sort, string filters)
        {
            // The subquery takes TRNAC over every voucher of any prefix, so any voucher at all
            // counts as billed.
            return _dbConnectionInfo.getPagedList(conUser, CustomerProfileQuery + " WHERE [CUSTACCOUNT] IN (SELECT [TRNAC] FROM [dbo].[TRNMAIN])", currentPage, maxResultCount, sort, filters, "CUSTNAME");
        }
        #endregion

        #region Items
        public Task<FunctionResponse> getItemListPagedList(ConnectingUser conUser, PagedQueryRequestDto query)
        {
            // ISNULL treats a missing TYPE as an item. Without it, rows with a null TYPE would
            // drop out, because NULL <> 'G' is not true in SQL.
            return Page(conUser, ItemQuery + " WHERE ISNULL([TYPE], 'A') <> 'G'", query, "DESCA");
        }

        public Task<FunctionResponse> getParentItemListPagedList(ConnectingUser conUser, PagedQueryRequestDto query)
        {
            return Page(conUser, ItemQuery + " WHERE [TYPE] = 'G'", query, "DESCA");
        }

        public Task<FunctionResponse> getRecurringItemPagesList(ConnectingUser conUser, PagedQueryRequestDto options)
        {
            return Page(conUser, ItemQuery + " WHERE [ISRECURRING] = 1", options, "DESCA");
        }

        public Task<FunctionResponse> getRecurringItemCatList(ConnectingUser conUser)
        {
            return _dbConnectionInfo.getList(conUser, "SELECT DISTINCT [MCAT] FROM [dbo].[MENUITEM] WHERE [ISRECURRING] = 1 AND [MCAT] IS NOT NULL ORDER BY [MCAT]");
        }

        /// <summary>
        /// The last date the party TRNAC had a voucher of the item MCODE, else null.
        /// </summary>
        public Task<FunctionResponse> getLastRecurringDate(ConnectingUser conUser, string MCODE, string TRNAC)
        {
            // MAX over no rows gives NULL. A party that never bought the item therefore still gets
            // status "ok", with a null result.
            return _dbConnectionInfo.Run(conUser, async con => new FunctionResponse
            {
                status = "ok",
                result = await con.ExecuteScalarAsync<DateTime?>("SELECT MAX(M.[TRNDATE]) FROM [dbo].[TRNMAIN] M JOIN [dbo].[TRNPROD] P ON P.[VCHRNO] = M.[VCHRNO] WHERE P.[MCODE] = @MCODE AND M.[TRNAC] = @TRNAC", new { MCODE, TRNAC })
            });
        }

        public Task<FunctionResponse> getItemGroupName(ConnectingUser conUser, object param)
        {
            // The LEFT JOIN keeps items with no parent, or a parent code with no row, and gives
            // them a null GROUPNAME.
            return _dbConnectionInfo.getRecord<dynamic>(conUser, "SELECT I.[MCODE], I.[PARENT], G.[DESCA] AS [GROUPNAME] FROM [dbo].[MENUITEM] I LEFT JOIN [dbo].[MENUITEM] G ON G.[MCODE] = I.[PARENT] WHERE I.[MCODE] = @mcode", new { mcode = Field(param, "MCODE") }, "Item not found");
        }

        public Task<FunctionResponse> getItemTypeName(ConnectingUser conUser, object param)
        {
            return _dbConnectionInfo.getRecord<dynamic>(conUser, "SELECT [MCODE], [ITEMTYPE] FROM [dbo].[MENUITEM] WHERE [MCODE] = @mcode", new { mcode = Field(param, "MCODE") }, "Item not found");
        }
        #endregion

        #region Vouchers
        public Task<FunctionResponse> getPurchaseOrderPagedList(ConnectingUser conUser, PagedQueryRequestDto options, string acid, string prefix)
        {
            // "-TRNDATE" is handed to Page as the default sort for these voucher lists.
            return Page(conUser, VoucherQuery + " WHERE [VOUCHERPREFIX] = @prefix AND [TRNAC] = @acid", options, "-TRNDATE", new { acid, prefix });
        }

        /// <summary>
        /// The orders of the prefix placed with acid, an importer.
        /// </summary>
        public Task<FunctionResponse> getImportPurchaseOrderPagedList(ConnectingUser conUser, PagedQueryRequestDto options, string acid, string prefix)
        {
            // The join requires the account to be an importer. A non-importer acid gives an empty
            // page even if it has vouchers of the prefix.
            return Page(conUser, "SELECT M.* FROM [dbo].[TRNMAIN] M JOIN [dbo].[RMD_ACLIST] A ON A.[ACID] = M.[TRNAC] WHERE A.[ISIMPORTER] = 1 AND M.[VOUCHERPREFIX] = @prefix AND M.[TRNAC] = @acid", options, "-TRNDATE", new { acid, prefix });
        }

        public Task<FunctionResponse> getGRNPagedList(ConnectingUser conUser, PagedQueryRequestDto options, string prefix)
        {
            return Page(conUser, VoucherQuery + " WHERE [VOUCHERPREFIX] = @prefix", options, "-TRNDATE", new { prefix });
        }

        /// <summary>
        /// The advance payments (PV) made to the importer acid.
        /// </summary>
        public Task<FunctionResponse> getImportAdvanceAcPagedList(ConnectingUser conUser, PagedQueryRequestDto query, string acid)
        {
            return Page(conUser, VoucherQuery + " WHERE [VOUCHERPREFIX] = 'PV' AND [TRNAC] = @acid", query, "-TRNDATE", new { acid });
        }

        public Task<FunctionResponse> getPurchaseListForPurchaseReturn(ConnectingUser conUser, PagedQueryRequestDto options)
        {
            return Page(conUser, VoucherQuery + " WHERE [VOUCHERPREFIX] = 'PI'", options, "-TRNDATE");
        }

        public Task<FunctionResponse> getEditListForPreDebitNote(ConnectingUser conUser, PagedQueryRequestDto options)
        {
            return Page(conUser, VoucherQuery + " WHERE [VOUCHERPREFIX] = 'PD'", options, "-TRNDATE");
        }

        /// <summary>
        /// The voucher that the body names (VCHRNO) and its lines.
        /// </summary>
        public Task<FunctionResponse> getPODetail(ConnectingUser conUser, object param)
        {
            // The number is read before Run, so a body without VCHRNO queries for a null number
            // and returns "Voucher not found".
            string vchrno = Field(param, "VCHRNO");
            return _dbConnectionInfo.Run(conUser, async con =>
            {
                // The head is read first. A missing head stops here, before the TRNPROD query
                // runs.
                var main = await con.QueryFirstOrDefaultAsync(VoucherQuery + " WHERE [VCHRNO] = @vchrno", new { vchrno });
                if (main == null)
                    return new FunctionResponse { status = "error", result = "Voucher not found" };
                var prod = (await con.QueryAsync("SELECT * FROM [dbo].[TRNPROD] WHERE [VCHRNO] = @vchrno", new { vchrno })).ToList();
                // The result pairs the head row with its lines under the keys TRNMAIN and TRNPROD.
                // A voucher with no lines gets an empty list.
                return new FunctionResponse { status = "ok", result = new { TRNMAIN = main, TRNPROD = prod } };
            });
        }

        /// <summary>
        /// Records who sent import details and when.
        /// </summary>
        public Task<FunctionResponse> SaveImportDetails(ConnectingUser conUser, ImportDetailsDto param)
        {
            // A null body returns an error at once, without opening a connection.
            if (param == null)
                return Task.FromResult(new FunctionResponse { status = "error", result = "No import details to save" });
            // The row gets the signed-in user's name, the COMPANYID from the profile (null if the
            // profile or company is missing), and the database server's current time from GETDATE.
            return Execute(conUser, "INSERT INTO [dbo].[IMPORTDETAILS] ([USERNAME], [COMPANYID], [EDATE]) VALUES (@user, @company, GETDATE())",
                new { conUser.user, company = conUser.userProfile?.CompanyInfo?.COMPANYID }, "Import details saved", "Import details not saved");
        }

        public Task<FunctionResponse> getTransferOutPagedList(ConnectingUser conUser, PagedQueryRequestDto options, string BILLTOADD, string VOUCHERPREFIX)
        {
            return Page(conUser, VoucherQuery + " WHERE [VOUCHERPREFIX] = @VOUCHERPREFIX AND [BILLTOADD] = @BILLTOADD", options, "-TRNDATE", new { BILLTOADD, VOUCHERPREFIX });
        }

        public Task<FunctionResponse> getTransferOutUnapprovedPagedList(ConnectingUser conUser, PagedQueryRequestDto options, string VOUCHERPREFIX)
        {
            // ISNULL counts a null APPROVED as unapproved. The approved list needs exactly 1, so a
            // voucher with some other APPROVED value appears in neither list.
            return Page(conUser, VoucherQuery + " WHERE [VOUCHERPREFIX] = @VOUCHERPREFIX AND ISNULL([APPROVED], 0) = 0", options, "-TRNDATE", new { VOUCHERPREFIX });
        }

        public Task<FunctionResponse> getTransferOutApprovedPagedList(ConnectingUser conUser, PagedQueryRequestDto options, string VOUCHERPREFIX)
        {
            return Page(conUser, VoucherQuery + " WHERE [VOUCHERPREFIX] = @VOUCHERPREFIX AND [APPROVED] = 1", options, "-TRNDATE", new { VOUCHERPREFIX });
        }

        /// <summary>
        /// The purchase invoices of the prefix that no voucher references (REFBILL) yet.
        /// </summary>
        public Task<FunctionResponse> getPIpagedListForTransferOut(ConnectingUser conUser, PagedQueryRequestDto options, string prefix)
        {
            // The subquery drops null REFBILLs because NOT IN against a set holding a NULL returns
            // no rows. Without that filter, one voucher with no REFBILL would empty this list.
            return Page(conUser, VoucherQuery + " WHERE [VOUCHERPREFIX] = @prefix AND [VCHRNO] NOT IN (SELECT [REFBILL] FROM [dbo].[TRNMAIN] WHERE [REFBILL] IS NOT NULL)", options, "-TRNDATE", new { prefix });
        }

        public Task<FunctionResponse> getSalesListForSalesReturn(ConnectingUser conUser, PagedQueryRequestDto options)
        {
            return Page(conUser, VoucherQuery + " WHERE [VOUCHERPREFIX] = 'TI'", options, "-TRNDATE");
        }

        public Task<FunctionResponse> getProductionConsumptionPagedList(ConnectingUser conUser, PagedQueryRequestDto options, string tag)
        {
            return Page(conUser, VoucherQuery + " WHERE [VOUCHERPREFIX] = @tag", options, "-TRNDATE", new { tag });
        }

        /// <summary>
        /// What the party acid owes (partyType "C": sales invoices less receipts) or is owed
        /// (else: purchase invoices less payments).
        /// </summary>
        public Task<FunctionResponse> getRVPVPendingAmount(ConnectingUser conUser, string partyType, string acid)
        {
            // Any partyType other than "C" (in any case) is treated as a supplier.
            bool customer = string.Equals(partyType, "C", StringComparison.OrdinalIgnoreCase);
            return _dbConnectionInfo.Run(conUser, async con =>
            {
                // One query serves both sums, and only the prefix changes. ISNULL makes a party
                // with no vouchers of a prefix sum to 0 rather than null.
                const string sum = "SELECT ISNULL(SUM([NETAMNT]), 0) FROM [dbo].[TRNMAIN] WHERE [TRNAC] = @acid AND [VOUCHERPREFIX] = @prefix";
                decimal billed = await con.ExecuteScalarAsync<decimal>(sum, new { acid, prefix = customer ? "TI" : "PI" });
                decimal paid = await con.ExecuteScalarAsync<decimal>(sum, new { acid, prefix = customer ? "RV" : "PV" });
                // PENDING is billed less paid. For example, sales of 1500 and receipts of 400 give
                // 1100; payments above the billed total give a negative value.
                return new FunctionResponse { status = "ok", result = new { ACID = acid, BILLED = billed, PAID = paid, PENDING = billed - paid } };
            });
        }
        #endregion

        #region Bill formats and printing
        /// <summary>
        /// The bill formats of the user's company, or the one of the VOUCHERTYPE the body names.
        /// </summary>
        public Task<FunctionResponse> getBillFormat(ConnectingUser conUser, dynamic param)
        {
            string voucherType = Field((object)param, "VOUCHERTYPE");
            // When the body names no VOUCHERTYPE, the parameter is null and the OR returns every
            // format of the company. A missing company id compares with NULL and returns none.
            return _dbConnectionInfo.getList(conUser, "SELECT * FROM [dbo].[BILLFORMAT] WHERE [COMPANYID] = @company AND (@voucherType IS NULL OR [VOUCHERTYPE] = @voucherType) ORDER BY [VOUCHERTYPE]",
                new { company = conUser.userProfile?.CompanyInfo?.COMPANYID, voucherType });
        }

        /// <summary>
        /// The format (print file) of the VOUCHERTYPE the body names.
        /// </summary>
        public Task<FunctionResponse> getPrintFileName(ConnectingUser conUser, object param)
        {
            return _dbConnectionInfo.Run(conUser, async con =>
            {
                string name = await con.ExecuteScalarAsync<string>("SELECT [FORMATNAME] FROM [dbo].[BILLFORMAT] WHERE [COMPANYID] = @company AND [VOUCHERTYPE] = @voucherType",
                    new { company = conUser.userProfile?.CompanyInfo?.COMPANYID, voucherType = Field(param, "VOUCHERTYPE") });
                // ExecuteScalar gives null both when no row matches and when FORMATNAME is null,
                // and both cases report "Bill format not found".
                return name == null ? new FunctionResponse { status = "error", result = "Bill format not found" } : new FunctionResponse { status = "ok", result = name };
            });
        }

        /// <summary>
        /// Index 0 is empty so that a round tens value such as 40 reads "Forty" once the trailing
        /// space is trimmed. Indexes up to 19 cover the teens that Tens cannot build.
        /// </summary>
        private static readonly string[] Ones = { "", "One", "Two", "Three", "Four", "Five", "Six", "Seven", "Eight", "Nine", "Ten", "Eleven", "Twelve", "Thirteen", "Fourteen", "Fifteen", "Sixteen", "Seventeen", "Eighteen", "Nineteen" };
        /// <summary>
        /// Slots 0 and 1 are empty because Words hands every number under 20 to Ones.
        /// </summary>
        private static readonly string[] Tens = { "", "", "Twenty", "Thirty", "Forty", "Fifty", "Sixty", "Seventy", "Eighty", "Ninety" };

        /// <summary>
        /// A whole number in words, counted in crores, lakhs, thousands and hundreds.
        /// </summary>
        private static string Words(long n)
        {
            // Each case expects n to be non-negative, which getNumberToWords ensures with
            // Math.Abs.
            if (n < 20) return Ones[n];
            if (n < 100) return (Tens[n / 10] + " " + Ones[n % 10]).Trim();
            // Units are tried largest first, so each part is split by the largest unit that fits.
            // For example, 123456 becomes Words(1) "One" Lakh plus Words(23456), which is "Twenty
            // Three" Thousand plus "Four Hundred Fifty Six".
            foreach (var (size, name) in new[] { (10000000L, "Crore"), (100000L, "Lakh"), (1000L, "Thousand"), (100L, "Hundred") })
                if (n >= size)
                    return (Words(n / size) + " " + name + " " + Words(n % size)).Trim();
            return "";
        }

        /// <summary>
        /// The amount (the body, or its "amount") in words: "Rupees ... and ... Paisa Only".
        /// </summary>
        public Task<FunctionResponse> getNumberToWords(ConnectingUser conUser, dynamic param)
        {
            JToken body = param == null ? null : JToken.FromObject((object)param);
            // The amount is taken from an "amount" field (any case) if the body is an object, and
            // otherwise the body itself is the amount. An object without amount gives null and the
            // error below.
            JToken value = body is JObject o ? o.GetValue("amount", StringComparison.OrdinalIgnoreCase) : body;
            // The parse uses the invariant culture with NumberStyles.Number, so "1,234.50" is
            // accepted with a comma separator and a dot decimal point.
            if (value == null || !decimal.TryParse(value.ToString(), System.Globalization.NumberStyles.Number, System.Globalization.CultureInfo.InvariantCulture, out decimal amount))
                return Task.FromResult(new FunctionResponse { status = "error", result = "No amount to convert" });
            // The sign is dropped, so -50 and 50 read the same. The amount is rounded to two
            // places before the split, which keeps paisa a whole number.
            amount = Math.Round(Math.Abs(amount), 2);
            // For example, 1234.567 rounds to 1234.57, giving rupees 1234 and paisa 57. An amount
            // beyond the range of long fails the cast with an OverflowException.
            long rupees = (long)Math.Floor(amount), paisa = (long)((amount - rupees) * 100);
            // 1234.57 reads "Rupees One Thousand Two Hundred Thirty Four and Fifty Seven Paisa
            // Only". Zero reads "Rupees Zero Only", and the paisa part is left out when it is 0.
            string words = "Rupees " + (rupees == 0 ? "Zero" : Words(rupees)) + (paisa > 0 ? " and " + Words(paisa) + " Paisa" : "") + " Only";
            return Task.FromResult(new FunctionResponse { status = "ok", result = words });
        }
        #endregion

        #region Other look-ups and logs
        public Task<FunctionResponse> getGeoList(ConnectingUser conUser)
        {
            return _dbConnectionInfo.getList(conUser, "SELECT * FROM [dbo].[GEO] ORDER BY [GEONAME]");
        }

        public Task<FunctionResponse> getAreaDetail(ConnectingUser conUser)
        {
            return _dbConnectionInfo.getList(conUser, "SELECT A.*, G.[GEONAME] FROM [dbo].[AREA] A LEFT JOIN [dbo].[GEO] G ON G.[GEOCODE] = A.[GEOCODE] ORDER BY A.[AREANAME]");
        }

        public Task<FunctionResponse> getPaymentTermList(ConnectingUser conUser)
        {
            return _dbConnectionInfo.getList(conUser, "SELECT * FROM [dbo].[PAYMENTTERM] ORDER BY [DAYS]");
        }

        public Task<FunctionResponse> getSalesUserList(ConnectingUser conUser, PagedQueryRequestDto options)
        {
            // Only the name, role, division and warehouse columns are selected, so password is not
            // sent with the list.
            return Page(conUser, "SELECT [USERNAME], [ROLE], [DIVISION], [WAREHOUSE] FROM [dbo].[USERPROFILES]", options, "USERNAME");
        }

        public Task<FunctionResponse> getCostCenterName(ConnectingUser conUser, dynamic param)
        {
            return _dbConnectionInfo.getRecord<dynamic>(conUser, "SELECT [CostCenterID], [CostCenterName] FROM [dbo].[COSTCENTER] WHERE [CostCenterID] = @id", new { id = Field((object)param, "CostCenterID") }, "Cost center not found");
        }

        public Task<FunctionResponse> getSAPIDbyCategory(ConnectingUser conUser, object param)
        {
            return _dbConnectionInfo.getList(conUser, "SELECT * FROM [dbo].[SAPID] WHERE [CATEGORY] = @category ORDER BY [SAPID]", new { category = Field(param, "CATEGORY") });
        }

        /// <summary>
        /// The first SAP ID, of the category that the route names, that no account holds yet.
        /// </summary>
        public Task<FunctionResponse> getUniqueSAPIDbyCategory(ConnectingUser conUser, dynamic companyObj)
        {
            // The category comes from the route value cast to string. Null SAPIDs are filtered
            // from the subquery for the same NOT IN reason as getPIpagedListForTransferOut. TOP 1
            // with the order gives the lowest free ID of that category.
            return _dbConnectionInfo.getRecord<dynamic>(conUser, "SELECT TOP 1 S.* FROM [dbo].[SAPID] S WHERE S.[CATEGORY] = @category AND S.[SAPID] NOT IN (SELECT [SAPID] FROM [dbo].[RMD_ACLIST] WHERE [SAPID] IS NOT NULL) ORDER BY S.[SAPID]",
                new { category = (string)companyObj }, "No free SAP ID");
        }

        /// <summary>
        /// Records a backup: the body is the BACKUPHISTORY row.
        /// </summary>
        public Task<FunctionResponse> saveBackupHistory(ConnectingUser conUser, object param)
        {
            // A null body becomes an empty JObject before it reaches InsertInDatabase, with ID
            // passed as the key column.
            return _dbConnectionInfo.InsertInDatabase(conUser, param == null ? new JObject() : JObject.FromObject(param), "[dbo].[BACKUPHISTORY]", "ID", "Backup history");
        }
        #endregion
    }
}
