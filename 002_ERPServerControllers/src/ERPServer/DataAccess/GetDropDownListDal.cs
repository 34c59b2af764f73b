/*
 * Supplies the look-up data behind the forms' drop-down lists, each method running one read-only
 * query on the user's database. Most methods hand a fixed SQL text to DbConnectionInfo.getList,
 * some typed to a model such as Warehouse or Unit and some left dynamic. Single records go through
 * getRecord with a not-found message, and paged lists go through the private Page helper to
 * getPagedList. The shared column lists sit in the constants, which callers extend with a WHERE or
 * ORDER BY, so a column changed there changes every list built on it.
 */
using Dapper;
using ERPServer.Models;
using ImsPosLibraryCore.BusinessModels;
using ImsPosLibraryCore.Models;
using Newtonsoft.Json.Linq;
using System;
using System.Linq;
using System.Threading.Tasks;

namespace ERPServer.DataAccess
{
    /// <summary>
    /// The drop-down lists of the forms: units (UNIT), warehouses (RMD_WAREHOUSE), item groups
    /// (MENUITEM TYPE 'G', the main groups under 'MI') and item attributes (MENUITEM columns and
    /// their look-ups), brands, models, barcodes, accounts (RMD_ACLIST: parties by PTYPE 'C'
    /// customer / 'V' supplier, ledgers by ACTYPE 'CA' cash / 'BK' bank / 'PU' purchase /
    /// 'SA' sales), customer profiles, members, users and the small look-up tables.
    /// </summary>
    public class GetDropDownListDal
    {
        /// <summary>
        /// Has no WHERE clause, so each warehouse method appends its own filter and ORDER BY [NAME]
        /// after it.
        /// </summary>
        private const string WarehouseQuery = "SELECT [NAME], [ADDRESS], [ISDEFAULT], [DIVISION], [WarehouseType], [COMPANYID], [STATUS] FROM [dbo].[RMD_WAREHOUSE]";
        /// <summary>
        /// Carries no WHERE, so the supplier, customer and single-customer reads each add a clause
        /// that starts with WHERE.
        /// </summary>
        private const string AccountQuery = "SELECT [ACID], [ACNAME], [PARENT], [TYPE], [PTYPE], [ACTYPE], [PSTYPE], [ADDRESS], [MOBILE], [VATNO], [CUSTOMERID], [COMPANYID] FROM [dbo].[RMD_ACLIST]";
        private const string LedgerQuery = "SELECT [ACID], [ACNAME], [PARENT], [ACTYPE] FROM [dbo].[RMD_ACLIST] WHERE [TYPE] = 'A' AND [ACTYPE] IN @types ORDER BY [ACNAME]";
        /// <summary>
        /// Already ends in a WHERE on TYPE and EDATE, so callers continue it with AND or ORDER BY,
        /// never a second WHERE. The comparison is &gt;=, so an item whose EDATE equals the given
        /// value is included.
        /// </summary>
        private const string ItemQuery = "SELECT [MCODE], [MENUCODE], [DESCA], [BASEUNIT], [BARCODE], [RATE_A], [MRP], [PARENT], [MGROUP], [EDATE] FROM [dbo].[MENUITEM] WHERE [TYPE] = 'A' AND [EDATE] >= @EDATE";
        /// <summary>
        /// Has no WHERE, so the two member reads add their own key filter.
        /// </summary>
        private const string MemberQuery = "SELECT [MEMID], [FNAME], [LNAME], [MOBILE], [ACCOUNT] FROM [dbo].[MEMBERS]";
        private readonly DbConnectionInfo _dbConnectionInfo;

        public GetDropDownListDal(DbConnectionInfo dbConnectionInfo)
        {
            _dbConnectionInfo = dbConnectionInfo;
        }

        private Task<FunctionResponse> Page(ConnectingUser conUser, string sql, PagedQueryRequestDto query, string defaultSort)
        {
            // A null request is replaced by a PagedQueryRequestDto from its default constructor,
            // so the paging values come from that class's defaults instead of a null dereference.
            query = query ?? new PagedQueryRequestDto();
            return _dbConnectionInfo.getPagedList(conUser, sql, query.currentPage, query.maxResultCount, query.sort, query.filters, defaultSort);
        }

        #region Units and warehouses
        public Task<FunctionResponse> getUnits(ConnectingUser conUser)
        {
            return _dbConnectionInfo.getList<Unit>(conUser, "SELECT [UnitID], [UnitName] FROM [dbo].[UNIT] ORDER BY [UnitName]");
        }

        /// <summary>
        /// The warehouses of the user's division, and those of no division.
        /// </summary>
        public Task<FunctionResponse> getWarehouseList(ConnectingUser conUser)
        {
            // userProfile?. lets a user without a profile pass null for @division. DIVISION = NULL
            // is then not true for any row, so only the warehouses whose DIVISION IS NULL are
            // returned.
            return _dbConnectionInfo.getList<Warehouse>(conUser, WarehouseQuery + " WHERE [DIVISION] = @division OR [DIVISION] IS NULL ORDER BY [NAME]", new { division = conUser.userProfile?.userDivision });
        }

        public Task<FunctionResponse> getAllDivWarehouseList(ConnectingUser conUser)
        {
            return _dbConnectionInfo.getList<Warehouse>(conUser, WarehouseQuery + " ORDER BY [NAME]");
        }

        public Task<FunctionResponse> getUnsaleableWarehouseList(ConnectingUser conUser)
        {
            // <> 'sellable' also leaves out rows whose WarehouseType is NULL, since a comparison
            // with NULL is not true.
            return _dbConnectionInfo.getList<Warehouse>(conUser, WarehouseQuery + " WHERE [WarehouseType] <> 'sellable' ORDER BY [NAME]");
        }

        /// <summary>
        /// SELECTEDDIV is a list of divisions: their codes, or objects with INITIAL (or DIVISION).
        /// </summary>
        public Task<FunctionResponse> getWarehouseListByDivisionMapped(ConnectingUser conUser, object SELECTEDDIV)
        {
            // Each entry of SELECTEDDIV becomes one division code. An object gives its INITIAL, or
            // DIVISION when INITIAL is absent, and any other token is cast to string. For [ "A", {
            // "INITIAL": "B" } ] the list is A, B, and a null SELECTEDDIV gives an empty list.
            var divisions = (SELECTEDDIV == null ? new JArray() : JToken.FromObject(SELECTEDDIV)).Select(d => d is JObject o ? (string)(o["INITIAL"] ?? o["DIVISION"]) : (string)d).ToList();
            return _dbConnectionInfo.getList<Warehouse>(conUser, WarehouseQuery + " WHERE [DIVISION] IN @divisions ORDER BY [NAME]", new { divisions });
        }
        #endregion

        #region Item groups and attributes
        public Task<FunctionResponse> getMCatList(ConnectingUser conUser)
        {
            // DISTINCT together with the NOT NULL filter gives each MCAT value once, sorted, and
            // leaves out items without one. The MCAT1 and KOTCATEGORY lists below work the same
            // way.
            return _dbConnectionInfo.getList(conUser, "SELECT DISTINCT [MCAT] FROM [dbo].[MENUITEM] WHERE [MCAT] IS NOT NULL ORDER BY [MCAT]");
        }

        public Task<FunctionResponse> getMCat1List(ConnectingUser conUser)
        {
            return _dbConnectionInfo.getList(conUser, "SELECT DISTINCT [MCAT1] FROM [dbo].[MENUITEM] WHERE [MCAT1] IS NOT NULL ORDER BY [MCAT1]");
        }

        public Task<FunctionResponse> getKotCategoryList(ConnectingUser conUser)
        {
            return _dbConnectionInfo.getList(conUser, "SELECT DISTINCT [KOTCATEGORY] FROM [dbo].[MENUITEM] WHERE [KOTCATEGORY] IS NOT NULL ORDER BY [KOTCATEGORY]");
        }

        /// <summary>
        /// Every item group of the tree.
        /// </summary>
        public Task<FunctionResponse> getItemGroupList(ConnectingUser conUser)
        {
            // Each group row carries PARENT and LEVELS, and the whole tree comes back as one flat
            // list sorted by name, not nested.
            return _dbConnectionInfo.getList(conUser, "SELECT [MCODE], [DESCA], [PARENT], [MGROUP], [MENUCODE], [LEVELS] FROM [dbo].[MENUITEM] WHERE [TYPE] = 'G' ORDER BY [DESCA]");
        }

        /// <summary>
        /// The main groups, right under the root 'MI'.
        /// </summary>
        public Task<FunctionResponse> getItemGroup(ConnectingUser conUser)
        {
            // Only groups whose PARENT is exactly 'MI' are returned; deeper groups appear only in
            // getItemGroupList.
            return _dbConnectionInfo.getList(conUser, "SELECT [MCODE], [DESCA], [MGROUP], [MENUCODE] FROM [dbo].[MENUITEM] WHERE [TYPE] = 'G' AND [PARENT] = 'MI' ORDER BY [DESCA]");
        }

        public Task<FunctionResponse> getModelList(ConnectingUser conUser)
        {
            return _dbConnectionInfo.getList(conUser, "SELECT [ModelId], [ModelName], [BrandId] FROM [dbo].[MODEL] ORDER BY [ModelName]");
        }

        /// <summary>
        /// The items that are the mother pack of another item.
        /// </summary>
        public Task<FunctionResponse> getMotherPack(ConnectingUser conUser)
        {
            // The subquery collects every MOTHERPACK value of MENUITEM, and an item is listed when
            // its MCODE is among them. NULL MOTHERPACK values in the subquery do not stop IN from
            // matching the other codes.
            return _dbConnectionInfo.getList(conUser, "SELECT [MCODE], [MENUCODE], [DESCA] FROM [dbo].[MENUITEM] WHERE [MCODE] IN (SELECT [MOTHERPACK] FROM [dbo].[MENUITEM]) ORDER BY [DESCA]");
        }

        public Task<FunctionResponse> getBCodeDetails(ConnectingUser conUser)
        {
            // The INNER JOIN drops barcodes whose MCODE has no MENUITEM row, so every listed
            // barcode carries an item code and name.
            return _dbConnectionInfo.getList(conUser, "SELECT B.[BCODE], B.[MCODE], B.[UNIT], M.[MENUCODE], M.[DESCA] FROM [dbo].[BARCODE] B INNER JOIN [dbo].[MENUITEM] M ON M.[MCODE] = B.[MCODE] ORDER BY B.[BCODE]");
        }

        public Task<FunctionResponse> getPTypeList(ConnectingUser conUser)
        {
            return _dbConnectionInfo.getList<ProductType>(conUser, "SELECT [PTYPEID], [NATURETYPE], [PTYPENAME] FROM [dbo].[PTYPE] ORDER BY [PTYPENAME]");
        }

        public Task<FunctionResponse> getTaxCatList(ConnectingUser conUser)
        {
            return _dbConnectionInfo.getList(conUser, "SELECT [TAXCATID], [TAXCATNAME] FROM [dbo].[TAXCATEGORY] ORDER BY [TAXCATNAME]");
        }

        public Task<FunctionResponse> getRGroupList(ConnectingUser conUser)
        {
            return _dbConnectionInfo.getList(conUser, "SELECT [RateGroupID], [RateGroupName] FROM [dbo].[RATEGROUP] ORDER BY [RateGroupName]");
        }
        #endregion

        #region Brands and products
        public Task<FunctionResponse> getBrandList(ConnectingUser conUser)
        {
            return _dbConnectionInfo.getList(conUser, "SELECT [BrandId], [BrandName], [BRANDCODE] FROM [dbo].[BRAND] ORDER BY [BrandName]");
        }

        public Task<FunctionResponse> getBrandCodePagedList(ConnectingUser conUser, PagedQueryRequestDto query)
        {
            return Page(conUser, "SELECT [BrandId], [BrandName], [BRANDCODE], [PARENTBRANDCODE] FROM [dbo].[BRAND]", query, "BrandName");
        }

        public Task<FunctionResponse> getProductCodePagedList(ConnectingUser conUser, PagedQueryRequestDto query)
        {
            // Page adds paging, sort and filters to this query, and DESCA is the sort handed on
            // when the request gives none.
            return Page(conUser, "SELECT [MCODE], [MENUCODE], [DESCA], [BARCODE], [BASEUNIT] FROM [dbo].[MENUITEM] WHERE [TYPE] = 'A'", query, "DESCA");
        }

        /// <summary>
        /// The items changed on or after EDATE.
        /// </summary>
        public Task<FunctionResponse> getProductList(ConnectingUser conUser, DateTime EDATE)
        {
            return _dbConnectionInfo.getList(conUser, ItemQuery + " ORDER BY [MCODE]", new { EDATE });
        }

        /// <summary>
        /// One page (skip, then maxPageSize) of the items changed on or after EDATE whose name,
        /// code or barcode holds searchText.
        /// </summary>
        public Task<FunctionResponse> getProductPagedList(ConnectingUser conUser, DateTime EDATE, int maxPageSize, int skip, string searchText)
        {
            // The search text is wrapped in % on both sides, so "ab" matches any name, code or
            // barcode holding "ab". A null searchText gives "%%", which matches every non-null
            // value. OFFSET needs the ORDER BY before it: with skip 40 and maxPageSize 20, rows 41
            // to 60 in MCODE order come back.
            return _dbConnectionInfo.getList(conUser, ItemQuery + " AND ([DESCA] LIKE @search OR [MENUCODE] LIKE @search OR [BARCODE] LIKE @search) ORDER BY [MCODE] OFFSET @skip ROWS FETCH NEXT @maxPageSize ROWS ONLY",
                new { EDATE, search = "%" + searchText + "%", skip, maxPageSize });
        }
        #endregion

        #region Accounts
        public Task<FunctionResponse> getAcList(ConnectingUser conUser)
        {
            // Unlike the party lists below, TYPE must be exactly 'A' here, so accounts with a NULL
            // TYPE are left out.
            return _dbConnectionInfo.getList(conUser, "SELECT [ACID], [ACNAME], [PARENT], [PTYPE], [ACTYPE] FROM [dbo].[RMD_ACLIST] WHERE [TYPE] = 'A' ORDER BY [ACNAME]");
        }

        public Task<FunctionResponse> getSupplierList(ConnectingUser conUser)
        {
            // ISNULL([TYPE], 'A') counts a row with no TYPE as 'A', so suppliers whose TYPE is
            // NULL are listed too.
            return _dbConnectionInfo.getList(conUser, AccountQuery + " WHERE [PTYPE] = 'V' AND ISNULL([TYPE], 'A') = 'A' ORDER BY [ACNAME]");
        }

        public Task<FunctionResponse> getCustomers(ConnectingUser conUser)
        {
            // Besides PTYPE 'C', the ACID must start with 'PA'. A customer account with any other
            // prefix is missing from this list, although getCustomerbyCustomerID still finds it.
            return _dbConnectionInfo.getList(conUser, AccountQuery + " WHERE [PTYPE] = 'C' AND [ACID] LIKE 'PA%' AND ISNULL([TYPE], 'A') = 'A' ORDER BY [ACNAME]");
        }

        public Task<FunctionResponse> getCustomerbyCustomerID(ConnectingUser conUser, string acid)
        {
            // Only PTYPE 'C' rows match, so the ACID of a supplier gives the "Customer not found"
            // message.
            return _dbConnectionInfo.getRecord<dynamic>(conUser, AccountQuery + " WHERE [ACID] = @acid AND [PTYPE] = 'C'", new { acid }, "Customer not found");
        }

        public Task<FunctionResponse> getCashList(ConnectingUser conUser)
        {
            // The ledger lists differ only in the ACTYPE codes they pass to LedgerQuery.
            return _dbConnectionInfo.getList(conUser, LedgerQuery, new { types = new[] { "CA" } });
        }

        public Task<FunctionResponse> getBankList(ConnectingUser conUser)
        {
            return _dbConnectionInfo.getList(conUser, LedgerQuery, new { types = new[] { "BK" } });
        }

        public Task<FunctionResponse> getCashAndBankList(ConnectingUser conUser)
        {
            // Passing both codes gives the cash and bank ledgers in one list, sorted by name
            // across the two.
            return _dbConnectionInfo.getList(conUser, LedgerQuery, new { types = new[] { "CA", "BK" } });
        }

        public Task<FunctionResponse> getPurchaseAcList(ConnectingUser conUser)
        {
            return _dbConnectionInfo.getList(conUser, LedgerQuery, new { types = new[] { "PU" } });
        }

        public Task<FunctionResponse> getSalesAcList(ConnectingUser conUser)
        {
            return _dbConnectionInfo.getList(conUser, LedgerQuery, new { types = new[] { "SA" } });
        }

        public Task<FunctionResponse> getSubLedgerList(ConnectingUser conUser)
        {
            return _dbConnectionInfo.getList<SubLedgers>(conUser, "SELECT [SL_ACID], [SL_ACNAME] FROM [dbo].[SUBLEDGER] ORDER BY [SL_ACNAME]");
        }

        public Task<FunctionResponse> getCurrencyList(ConnectingUser conUser)
        {
            return _dbConnectionInfo.getList(conUser, "SELECT [CURRENCYCODE], [CURRENCYNAME] FROM [dbo].[CURRENCY] ORDER BY [CURRENCYCODE]");
        }

        public Task<FunctionResponse> getSettlementModeList(ConnectingUser conUser, PagedQueryRequestDto query)
        {
            return Page(conUser, "SELECT [MODEID], [MODENAME] FROM [dbo].[SETTLEMENTMODE]", query, "MODENAME");
        }
        #endregion

        #region Customers and members
        public Task<FunctionResponse> getCustomerIDFromCProfile(ConnectingUser conUser, string acid)
        {
            // The look-up key is CUSTACCOUNT, holding the account's ACID, and the record is read
            // as a string because only CUSTID is selected.
            return _dbConnectionInfo.getRecord<string>(conUser, "SELECT [CUSTID] FROM [dbo].[CUSTOMERPROFILE] WHERE [CUSTACCOUNT] = @acid", new { acid }, "Customer profile not found");
        }

        public Task<FunctionResponse> getMemershipFromCustID(ConnectingUser conUser, string acid)
        {
            // Reads the same member columns as getMemershipFromMemID, but by ACCOUNT instead of
            // MEMID.
            return _dbConnectionInfo.getRecord<TMember>(conUser, MemberQuery + " WHERE [ACCOUNT] = @acid", new { acid }, "Member not found");
        }

        public Task<FunctionResponse> getMemershipFromMemID(ConnectingUser conUser, string memberNo)
        {
            return _dbConnectionInfo.getRecord<TMember>(conUser, MemberQuery + " WHERE [MEMID] = @memberNo", new { memberNo }, "Member not found");
        }
        #endregion

        #region Users, merchandisers and reports
        public Task<FunctionResponse> getUsernameList(ConnectingUser conUser)
        {
            return _dbConnectionInfo.getList(conUser, "SELECT [USERNAME] FROM [dbo].[USERPROFILES] ORDER BY [USERNAME]");
        }

        public Task<FunctionResponse> getMerchandiserPagedList(ConnectingUser conUser, PagedQueryRequestDto query)
        {
            return Page(conUser, "SELECT [MERCHANDISERID], [DMCODE], [NAME], [MOBILE], [ADDRESS], [ISDM] FROM [dbo].[MERCHANDISER]", query, "NAME");
        }

        public Task<FunctionResponse> getDMMerchandiserPagedList(ConnectingUser conUser, PagedQueryRequestDto query)
        {
            // ISDM = 1 narrows the list of getMerchandiserPagedList to the merchandisers flagged
            // as DM, with the same columns and default sort.
            return Page(conUser, "SELECT [MERCHANDISERID], [DMCODE], [NAME], [MOBILE], [ADDRESS], [ISDM] FROM [dbo].[MERCHANDISER] WHERE [ISDM] = 1", query, "NAME");
        }

        public Task<FunctionResponse> getRawDataReportList(ConnectingUser conUser)
        {
            return _dbConnectionInfo.getList(conUser, "SELECT [REPORTID], [REPORTNAME] FROM [dbo].[RAWDATAREPORT] ORDER BY [REPORTNAME]");
        }
        #endregion
    }
}
