/*
 * Wholesale data-layer calls that mostly build one SQL statement and hand it, with the connecting
 * user, to the shared helpers on _dbConnectionInfo (Run, getList, getPagedList), which supply the
 * connection and return a FunctionResponse. Paged lists go through Page, which fills in a missing
 * query object and passes its paging, sort and filters along with a default sort column. Export
 * calls collect whole result sets with DataSetOf, on the connection that Run provides. Methods
 * that take an untyped or dynamic body first pull their key value out of it with Field.
 * Central-server look-ups run under a user built on the central connection string.
 */
using Dapper;
using ERPServer.DTO;
using ERPServer.Models;
using ImsPosLibraryCore.Models;
using System;
using System.Collections.Generic;
using System.Data;
using System.Data.SqlClient;
using System.Linq;
using System.Threading.Tasks;

namespace ERPServer.DataAccess
{
    /// <summary>
    /// Wholesale look-ups and actions: officers' stockists (SALESHIERARCHY_ACLIST), customer
    /// look-ups (RMD_ACLIST), segments, channels (CHANNEL), MSS, distributors' prices (PRICE_MASTER),
    /// vouchers for a manager (TRNMAIN: VoucherType PERFORMAINVOICE, OPENING), batch look-ups and
    /// the billing and branch-transfer calls.
    /// </summary>
    public partial class CommonDal
    {
        /// <summary>
        /// The left join keeps stockists that no officer looks after, with SOCODE null for them.
        /// The link row must match on both ACID and COMPANYID.
        /// </summary>
        private const string Stockists = @"SELECT A.ACID, A.ACNAME, A.VATNO, A.COMPANYID, S.SOCODE FROM RMD_ACLIST A
            LEFT JOIN SALESHIERARCHY_ACLIST S ON S.ACID = A.ACID AND S.COMPANYID = A.COMPANYID WHERE A.ISSTOCKIST = 1";

        /// <summary>
        /// A null query is replaced by a new PagedQueryRequestDto, so its default values stand in
        /// for paging, sort and filters. defaultSort and any SQL parameters are passed on
        /// unchanged.
        /// </summary>
        private Task<FunctionResponse> Page(ConnectingUser user, string sql, PagedQueryRequestDto query, string defaultSort, object param = null)
        {
            query = query ?? new PagedQueryRequestDto();
            return _dbConnectionInfo.getPagedList(user, sql, query.currentPage, query.maxResultCount, query.sort, query.filters, defaultSort, param);
        }

        /// <summary>
        /// Runs the query synchronously on the caller's connection and loads the reader into a
        /// single DataTable. The DataSet therefore always holds exactly one table, and callers read
        /// it as table 0.
        /// </summary>
        private static DataSet DataSetOf(SqlConnection con, string sql, object param = null)
        {
            var ds = new DataSet();
            var table = new DataTable();
            table.Load(con.ExecuteReader(sql, param));
            ds.Tables.Add(table);
            return ds;
        }

        // ---- officers' stockists ----

        public Task<FunctionResponse> getStockistPagedList(ConnectingUser user, PagedQueryRequestDto query)
        {
            // With no sort given by the query, the list is ordered by stockist name.
            return Page(user, Stockists, query, "ACNAME");
        }

        /// <summary>The stockists the officer (SALESHIERARCHY_MASTER.ID) looks after.</summary>
        public Task<FunctionResponse> getStockiest(ConnectingUser user, string SOCODE)
        {
            return _dbConnectionInfo.getList(user, @"SELECT S.ACID, A.ACNAME, S.SOCODE, S.COMPANYID FROM SALESHIERARCHY_ACLIST S
                LEFT JOIN RMD_ACLIST A ON A.ACID = S.ACID WHERE S.SOCODE = @SOCODE ORDER BY A.ACNAME", new { SOCODE });
        }

        /// <summary>
        /// Reads the three values out of the untyped body before any connection is used.
        /// </summary>
        public Task<FunctionResponse> addStockiestData(ConnectingUser user, object param)
        {
            string ACID = Field(param, "ACID"), SOCODE = Field(param, "SOCODE"), COMPANYID = Field(param, "COMPANYID");
            // Only ACID and SOCODE are required. An empty COMPANYID is still inserted, just as it
            // came.
            if (string.IsNullOrEmpty(ACID) || string.IsNullOrEmpty(SOCODE))
                return Task.FromResult(Error("ACID and SOCODE are required"));
            // The validation failure above returns an already-completed task. Only valid input
            // reaches the insert.
            return _dbConnectionInfo.Run(user, async con =>
            {
                await con.ExecuteAsync("INSERT INTO SALESHIERARCHY_ACLIST (ACID, SOCODE, COMPANYID) VALUES (@ACID, @SOCODE, @COMPANYID)", new { ACID, SOCODE, COMPANYID });
                return Ok("Stockist " + ACID + " added");
            });
        }

        /// <summary>
        /// The delete matches only ACID and COMPANYID, not SOCODE. It therefore unlinks the
        /// stockist from every officer in that company, and the message is "not found" when no row
        /// was removed.
        /// </summary>
        public Task<FunctionResponse> removeStockiestData(ConnectingUser user, string COMPANYID, string ACID)
        {
            return _dbConnectionInfo.Run(user, async con =>
                await con.ExecuteAsync("DELETE FROM SALESHIERARCHY_ACLIST WHERE ACID = @ACID AND COMPANYID = @COMPANYID", new { ACID, COMPANYID }) > 0
                    ? Ok("Stockist " + ACID + " removed") : Error("Stockist " + ACID + " not found"));
        }

        /// <summary>The officers of the customer.</summary>
        public Task<FunctionResponse> getSalesHierarchy(ConnectingUser user, string ACID)
        {
            // The inner join matches SOCODE against SALESHIERARCHY_MASTER.ID. Link rows whose
            // officer has no master row are dropped.
            return _dbConnectionInfo.getList(user, @"SELECT M.ID, M.CODE, M.NAME, M.TYPE, M.PARENT, S.ACID, S.COMPANYID FROM SALESHIERARCHY_ACLIST S
                INNER JOIN SALESHIERARCHY_MASTER M ON M.ID = S.SOCODE WHERE S.ACID = @ACID ORDER BY M.NAME", new { ACID });
        }

        // ---- customer look-ups ----

        public Task<FunctionResponse> distinctClassification(ConnectingUser user, PagedQueryRequestDto query)
        {
            // ISNULL treats null and empty classifications alike, so neither one appears as a
            // choice.
            return Page(user, "SELECT DISTINCT CLASSIFICATION FROM RMD_ACLIST WHERE ISNULL(CLASSIFICATION, '') <> ''", query, "CLASSIFICATION");
        }

        public Task<FunctionResponse> distinctPermanentDisplay(ConnectingUser user, PagedQueryRequestDto query)
        {
            return Page(user, "SELECT DISTINCT PERMANENTDISPLAY FROM RMD_ACLIST WHERE ISNULL(PERMANENTDISPLAY, '') <> ''", query, "PERMANENTDISPLAY");
        }

        public Task<FunctionResponse> getTranAccToCustPagedList(ConnectingUser user, string ACID, PagedQueryRequestDto query)
        {
            // The "-TRNDATE" default is passed to the paging helper as given. It is used when the
            // query carries no sort of its own.
            return Page(user, "SELECT VCHRNO, TRNDATE, VoucherType, BILLTO, NETAMNT, APPROVED, PARAC FROM TRNMAIN WHERE PARAC = @ACID", query, "-TRNDATE", new { ACID });
        }

        /// <summary>"error" where an account already has the VAT number.</summary>
        public Task<FunctionResponse> getDuplicateVAT(ConnectingUser user, string vat)
        {
            return _dbConnectionInfo.Run(user, async con =>
            {
                // Looks the number up across all accounts and takes the first owner it finds. Any
                // match makes the result "error" with that owner's name in it.
                var owner = await con.QueryFirstOrDefaultAsync<string>("SELECT ACNAME FROM RMD_ACLIST WHERE VATNO = @vat", new { vat });
                return owner != null ? Error("VAT number " + vat + " is already used by " + owner) : Ok("VAT number " + vat + " is free");
            });
        }

        /// <summary>The account that buys from the company directly (ORG_TYPE directdealer).</summary>
        public Task<FunctionResponse> getDirectDealer(ConnectingUser user)
        {
            return _dbConnectionInfo.Run(user, async con =>
            {
                // When several accounts are direct dealers, TOP 1 with ORDER BY ACID picks the one
                // with the lowest ACID.
                var dealer = await con.QueryFirstOrDefaultAsync("SELECT TOP 1 ACID, ACNAME, VATNO, PCL, COMPANYID FROM RMD_ACLIST WHERE ORG_TYPE = 'directdealer' ORDER BY ACID");
                return dealer == null ? Error("No direct dealer") : Ok(dealer);
            });
        }

        /// <summary>The PCL of the user's company; "error" with a message where it has none.</summary>
        public Task<FunctionResponse> getPclValueByCompanyName(ConnectingUser user)
        {
            // The company name comes from the user's profile. It is null when the profile or its
            // CompanyInfo is missing, and goes to the query as it is.
            string name = user.userProfile?.CompanyInfo?.NAME;
            return _dbConnectionInfo.Run(user, async con =>
            {
                var pcl = await con.QueryFirstOrDefaultAsync("SELECT C.PCL, P.PCLNAME FROM COMPANY C LEFT JOIN PCL P ON P.PCL = C.PCL WHERE C.NAME = @name AND ISNULL(C.PCL, '') <> ''", new { name });
                // A company whose PCL is null or empty is excluded by the query. The failure here
                // fills message rather than result.
                return pcl == null ? new FunctionResponse { status = "error", message = "No PCL for company " + name } : Ok(pcl);
            });
        }

        // ---- segments, sub-brands, packages ----

        public Task<FunctionResponse> saveSegment_subbrand_packageData(ConnectingUser user, object param)
        {
            string SEGMENT = Field(param, "SEGMENT"), SUBBRAND = Field(param, "SUBBRAND"), PACKAGE = Field(param, "PACKAGE");
            // The row is rejected only when all three values are empty. Any one of them is enough
            // to save.
            if (string.IsNullOrEmpty(SEGMENT) && string.IsNullOrEmpty(SUBBRAND) && string.IsNullOrEmpty(PACKAGE))
                return Task.FromResult(Error("Nothing to save"));
            return _dbConnectionInfo.Run(user, async con =>
            {
                await con.ExecuteAsync("INSERT INTO SEGMENT_SUBBRAND_PACKAGE (SEGMENT, SUBBRAND, PACKAGE) VALUES (@SEGMENT, @SUBBRAND, @PACKAGE)", new { SEGMENT, SUBBRAND, PACKAGE });
                return Ok("Saved");
            });
        }

        /// <summary>
        /// The column name is placed into the SQL text itself. Only the three fixed names from the
        /// methods below are passed to it.
        /// </summary>
        private Task<FunctionResponse> Distinct(ConnectingUser user, string column)
        {
            return _dbConnectionInfo.getList<string>(user,
                $"SELECT DISTINCT {column} FROM SEGMENT_SUBBRAND_PACKAGE WHERE ISNULL({column}, '') <> '' ORDER BY {column}");
        }

        public Task<FunctionResponse> getSegmentData(ConnectingUser user) => Distinct(user, "SEGMENT");

        public Task<FunctionResponse> getsubbrandData(ConnectingUser user) => Distinct(user, "SUBBRAND");

        public Task<FunctionResponse> getpackageData(ConnectingUser user) => Distinct(user, "PACKAGE");

        // ---- channels ----

        private Task<FunctionResponse> Channels(ConnectingUser user, string type, string parent)
        {
            // A null parent disables the parent filter, so every row of the type is returned.
            // CreateBy is aliased to CreatedBy for the mapping to ChannelHierarchy.
            return _dbConnectionInfo.getList<ChannelHierarchy>(user, @"SELECT ChannelCode, ChannelName, ParentChannelCode, ChannelSubTypeCode,
                STATUS, STAMP, CreateBy AS CreatedBy, UpdatedBy, ChannelType FROM CHANNEL WHERE ChannelType = @type AND (@parent IS NULL OR ParentChannelCode = @parent) ORDER BY ChannelName",
                new { type, parent });
        }

        /// <summary>
        /// Segments are top-level channels, so no parent code is given.
        /// </summary>
        public Task<FunctionResponse> getSegment(ConnectingUser user) => Channels(user, "Segment", null);

        public Task<FunctionResponse> getChannel(ConnectingUser user, string channelParentCode) => Channels(user, "Channel", channelParentCode);

        public Task<FunctionResponse> getSubChannel(ConnectingUser user, string channelParentCode) => Channels(user, "SubChannel", channelParentCode);

        // ---- MSS ----

        public Task<FunctionResponse> GetMSS(ConnectingUser user, string MSS_ID)
        {
            return _dbConnectionInfo.Run(user, async con =>
            {
                // The master row is fetched first. A missing MSS stops the call before its
                // products are read.
                var master = await con.QueryFirstOrDefaultAsync("SELECT MSS_ID, NAME FROM MSS_MASTER WHERE MSS_ID = @MSS_ID", new { MSS_ID });
                if (master == null)
                    return new FunctionResponse { status = "error", message = "MSS " + MSS_ID + " not found" };
                // The left join keeps product codes that have no MENUITEM row; their DESCA is
                // null. An MSS with no products still succeeds, with an empty list.
                var products = await con.QueryAsync("SELECT P.MCODE, M.DESCA FROM MSS_PRODUCT P LEFT JOIN MENUITEM M ON M.MCODE = P.MCODE WHERE P.MSS_ID = @MSS_ID ORDER BY P.MCODE", new { MSS_ID });
                return Ok(new { master.MSS_ID, master.NAME, products });
            });
        }

        public Task<FunctionResponse> getMSSPagedList(ConnectingUser user, int currentPage, int maxResultCount, string sort, string filters)
        {
            // PRODUCTS is a correlated count per MSS, so an MSS with no products shows 0. The
            // default sort is NAME.
            return _dbConnectionInfo.getPagedList(user, "SELECT M.MSS_ID, M.NAME, (SELECT COUNT(*) FROM MSS_PRODUCT P WHERE P.MSS_ID = M.MSS_ID) PRODUCTS FROM MSS_MASTER M",
                currentPage, maxResultCount, sort, filters, "NAME");
        }

        /// <summary>The sheets of the MSS export: the MSS, the sales hierarchy, the channels, the MSS products and the product sizes.</summary>
        public Task<FunctionResponse> GetMSSForExport(ConnectingUser user)
        {
            // The five sets come back as an array, in the order the export's sheets expect. Each
            // set holds one table, and all five queries run on the same connection.
            return _dbConnectionInfo.Run(user, con => Task.FromResult(Ok(new[]
            {
                DataSetOf(con, "SELECT MSS_ID, NAME FROM MSS_MASTER ORDER BY MSS_ID"),
                DataSetOf(con, "SELECT ID, CODE, NAME, TYPE, PARENT FROM SALESHIERARCHY_MASTER ORDER BY ID"),
                DataSetOf(con, "SELECT ChannelCode, ChannelName, ParentChannelCode, ChannelType FROM CHANNEL ORDER BY ChannelCode"),
                DataSetOf(con, "SELECT P.MSS_ID, P.MCODE, M.DESCA FROM MSS_PRODUCT P LEFT JOIN MENUITEM M ON M.MCODE = P.MCODE ORDER BY P.MSS_ID, P.MCODE"),
                DataSetOf(con, "SELECT GroupId, SizeCode, SizeName FROM PRODUCTSIZE ORDER BY GroupId, SizeCode"),
            })));
        }

        // ---- distributors' prices ----

        private const string Prices = "SELECT ID, STATE, MCODE, MRP, SELLINGPRICE, LANDINGCOST, COSTPRICE, STATUS, CreateBy, UpdateBy, STAMP, COMPANYID, BATCH, MFGDATE, EXPDATE FROM PRICE_MASTER";

        /// <summary>The price rows of the status (all where none is given) changed between the dates; table 0 of the set.</summary>
        public Task<FunctionResponse> pricingExport(ConnectingUser user, string Status, string StartDate, string EndDate)
        {
            // Empty strings are turned into null, which switches the matching filter off. The
            // dates are compared by day, so a row stamped at any time on EndDate is still
            // included.
            return _dbConnectionInfo.Run(user, con => Task.FromResult(Ok(DataSetOf(con, Prices
                + @" WHERE (@Status IS NULL OR STATUS = @Status) AND (@StartDate IS NULL OR CAST(STAMP AS DATE) >= CAST(@StartDate AS DATE))
                AND (@EndDate IS NULL OR CAST(STAMP AS DATE) <= CAST(@EndDate AS DATE)) ORDER BY ID",
                new { Status = string.IsNullOrEmpty(Status) ? null : Status, StartDate = string.IsNullOrEmpty(StartDate) ? null : StartDate, EndDate = string.IsNullOrEmpty(EndDate) ? null : EndDate }))));
        }

        public Task<FunctionResponse> approvePriceFromDistributor(ConnectingUser user, List<PriceApprovalDto> dtoList)
        {
            // Only the IDs from the list are used. Dapper expands IN @ids into one parameter per
            // ID.
            var ids = dtoList.Select(d => d.ID).ToList();
            return _dbConnectionInfo.Run(user, async con =>
            {
                // Sets STATUS to 1, records the approving user and restamps every matching row.
                // The message gives the count of rows approved.
                int approved = await con.ExecuteAsync("UPDATE PRICE_MASTER SET STATUS = 1, UpdateBy = @user, STAMP = GETDATE() WHERE ID IN @ids", new { ids, user = user.user });
                return approved == 0 ? Error("No price found to approve") : Ok(approved + " prices approved");
            });
        }

        /// <summary>The approved prices kept on the central server.</summary>
        public Task<FunctionResponse> getApprovedPriceFromCentral(ConnectingUser user, PagedQueryRequestDto dto)
        {
            // A new ConnectingUser carries only the user name and the central connection string.
            // The query therefore runs against the central database, and the user's other settings
            // are not carried over.
            return Page(new ConnectingUser { user = user.user, userConnectionString = user.CentralConnectionString }, Prices + " WHERE STATUS = 1", dto, "ID");
        }

        // ---- vouchers for a manager ----

        public Task<FunctionResponse> getPerformaListForBM(ConnectingUser user, int currentPage, int maxResultCount, string sort, string filters)
        {
            // Only proforma invoices are listed, newest first unless the caller sorts otherwise.
            return _dbConnectionInfo.getPagedList(user, "SELECT VCHRNO, TRNDATE, BILLTO, PARAC, NETAMNT, APPROVED, COMPANYID FROM TRNMAIN WHERE VoucherType = 'PERFORMAINVOICE'",
                currentPage, maxResultCount, sort, filters, "-TRNDATE");
        }

        public Task<FunctionResponse> getDistributorwiseOpeningVoucher(ConnectingUser user, string distributorid, PagedQueryRequestDto dto)
        {
            return Page(user, "SELECT VCHRNO, TRNDATE, PARAC, NETAMNT, APPROVED, COMPANYID FROM TRNMAIN WHERE VoucherType = 'OPENING' AND PARAC = @distributorid", dto, "VCHRNO", new { distributorid });
        }

        public Task<FunctionResponse> approveOpeningVoucher(ConnectingUser user, VoucherApprovalDto dto)
        {
            // The VoucherType filter means a voucher with the same number but another type is
            // never approved. It is reported as not found instead.
            return _dbConnectionInfo.Run(user, async con =>
                await con.ExecuteAsync("UPDATE TRNMAIN SET APPROVED = 1 WHERE VCHRNO = @VchrNo AND VoucherType = 'OPENING'", new { dto.VchrNo }) > 0
                    ? Ok("Opening voucher " + dto.VchrNo + " approved") : Error("Opening voucher " + dto.VchrNo + " not found"));
        }

        /// <summary>The force-closed vouchers of the module (the body's VoucherType).</summary>
        public Task<FunctionResponse> checkForceClosedVoucher(ConnectingUser user, dynamic data)
        {
            // The module's voucher type is read from the dynamic body, and only force-closed
            // vouchers of that type are returned.
            string type = Field(data, "VoucherType");
            return _dbConnectionInfo.getList<string>(user,
                "SELECT VCHRNO FROM TRNMAIN WHERE FORCECLOSED = 1 AND VoucherType = @type ORDER BY VCHRNO", new { type });
        }

        // ---- item look-ups ----

        /// <summary>How many vouchers moved the item, and its stock.</summary>
        public Task<FunctionResponse> getVchrCountandStock(ConnectingUser user, string MCODE)
        {
            // The SELECT has no FROM, so it always yields exactly one row and QueryFirstAsync
            // cannot fail for lack of rows. STOCK falls back to 0 when the item has no stock
            // summary.
            return _dbConnectionInfo.Run(user, async con => Ok(await con.QueryFirstAsync(@"SELECT (SELECT COUNT(DISTINCT VCHRNO) FROM TRNPROD WHERE MCODE = @MCODE) VOUCHERS,
                ISNULL((SELECT SUM(INQTY - OUTQTY) FROM STOCKSUMMARY WHERE MCODE = @MCODE), 0) STOCK", new { MCODE })));
        }

        /// <summary>The expiry date of the item's batch made on the date.</summary>
        public Task<FunctionResponse> getExpiryDate(ConnectingUser user, string MFGDATE, string mcode)
        {
            return _dbConnectionInfo.Run(user, async con =>
            {
                // The manufacture date is compared by day only. When several batches match, the
                // one with the lowest ID wins.
                var batch = await con.QueryFirstOrDefaultAsync("SELECT TOP 1 BATCHCODE, EXPDATE FROM BATCHPRICE_MASTER WHERE MCODE = @mcode AND CAST(MFGDATE AS DATE) = CAST(@MFGDATE AS DATE) ORDER BY ID",
                    new { mcode, MFGDATE });
                return batch == null ? Error("No batch of " + mcode + " made on " + MFGDATE) : Ok(batch);
            });
        }

        /// <summary>The item's oldest batch (by manufacture date) and its ID.</summary>
        public Task<FunctionResponse> getOlderBatchBatchIdForCalrilin(ConnectingUser user, string mcode)
        {
            return _dbConnectionInfo.Run(user, async con =>
            {
                // Orders by manufacture date, then by ID, so the earliest-made batch is chosen and
                // ties go to the lower ID.
                var batch = await con.QueryFirstOrDefaultAsync("SELECT TOP 1 ID, MCODE, BATCHCODE, MFGDATE, EXPDATE, MRP FROM BATCHPRICE_MASTER WHERE MCODE = @mcode ORDER BY MFGDATE, ID", new { mcode });
                return batch == null ? Error("Item " + mcode + " has no batch") : Ok(batch);
            });
        }

        // ---- branch transfers ----

        public FunctionResponse SyncBranchTransferOut(ConnectingUser user, FunctionRequest<sync> syncObj)
        {
            // Blocks the calling thread until the async transfer-out sync finishes, then returns
            // its response.
            return syncBranchTransferOut(user, syncObj).GetAwaiter().GetResult();
        }

        /// <summary>Takes in the branch transfer-out voucher (VCHRNO) from the central server, unless it is here.</summary>
        public async Task<FunctionResponse> viewVoucherAsync_BCode_TransferInWise(ConnectingUser user, dynamic VoucherObj)
        {
            // The voucher number is read from the dynamic body. A missing or empty number is
            // rejected before either database is touched.
            string vchrno = Field(VoucherObj, "VCHRNO");
            if (string.IsNullOrEmpty(vchrno))
                return Error("Invalid voucher");
            try
            {
                // Copies from the central database into the user's own. A false result means the
                // voucher was already present, which still counts as success.
                bool copied = await CopyVoucher(user.CentralConnectionString, user.userConnectionString, vchrno);
                return Ok(vchrno + (copied ? " transferred in" : " already transferred in"));
            }
            catch (Exception ex)
            {
                // Any failure during the copy comes back as an error response carrying the
                // exception message, not as a thrown exception.
                return Error(ex.Message);
            }
        }

        /// <summary>The branch transfer-out vouchers made from the purchase invoice (REFBILL).</summary>
        public Task<FunctionResponse> viewPIWiseBranchTransferOutVoucherData(ConnectingUser user, dynamic VoucherObj)
        {
            string vchrno = Field(VoucherObj, "VCHRNO");
            // Returns every column of the transfer-out vouchers whose REFBILL is the given
            // purchase invoice number.
            return _dbConnectionInfo.getList(user, "SELECT * FROM RMD_TRNMAIN WHERE REFBILL = @vchrno", new { vchrno });
        }

        /// <summary>The purchase invoice's voucher with its lines.</summary>
        public Task<FunctionResponse> viewVoucherAsync_BCode_PiWise(ConnectingUser user, dynamic VoucherObj)
        {
            // The voucher number comes from the body and is handed to Voucher, which builds the
            // response.
            return Voucher(user, Field(VoucherObj, "VCHRNO"));
        }
    }
}
