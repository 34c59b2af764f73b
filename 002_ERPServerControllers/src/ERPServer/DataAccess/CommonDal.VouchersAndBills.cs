/*
 * Serves the voucher, bill, stock, ledger, GST, proforma, master-list and user-choice reads and
 * writes of CommonDal. Most methods build parameterized SQL and pass it to _dbConnectionInfo's
 * getPagedList, getList or Run; Run hands a callback a SqlConnection and returns the
 * FunctionResponse that the callback builds with Ok or Error. A few methods open their own
 * SqlConnection from a connection string and return a DataTable, workbook or row directly. The
 * methods share the MasterLists table, the BillLines query behind every GST method, and
 * FirstSqlDate and NullIfEmpty, which turn a missing date or empty string into "no limit" in the
 * SQL. Date ranges are half-open: an end day is passed as the next day's midnight and compared
 * with <. SaveMobileBill is the only write here that runs inside a transaction.
 */
using ClosedXML.Excel;
using Dapper;
using ERPServer.Models;
using ERPServer.Models.Dto;
using ImsPosLibraryCore.Core;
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
    /// CommonController: the vouchers and bills of TRNMAIN/TRNPROD (mobile bills,
    /// reversals, force-close, GST of the lines), the ledger (TRNTRAN), proformas (INVMAIN), the
    /// pending purchase invoices and stock settlements, warranties, schemes, the master lists and
    /// the user's choices and authorizations.
    /// </summary>
    public partial class CommonDal
    {
        /// <summary>
        /// Gives access to the master database and to the Encrypt helper;
        /// getDomainConnectionStringFromCompanyID is the only method here that uses it.
        /// </summary>
        private readonly IInitialDal _initialDal;

        /// <summary>
        /// Chains to the one-argument constructor first, then keeps the IInitialDal that
        /// getDomainConnectionStringFromCompanyID needs.
        /// </summary>
        public CommonDal(DbConnectionInfo dbConnectionInfo, IInitialDal initialDal) : this(dbConnectionInfo)
        {
            _initialDal = initialDal;
        }

        /// <summary>The query of a master list and the field it sorts by unless asked otherwise.</summary>
        public class MasterListQuery
        {
            public string sqlquery { get; set; }
            /// <summary>
            /// getMasterPagedListOfAny receives this value as its defaultSortingField, so it must
            /// name a column that sqlquery returns.
            /// </summary>
            public string defaultSortingField { get; set; }
        }

        /// <summary>
        /// Lookup keys ignore case, so "Product" and "PRODUCT" both find the product query. Each
        /// entry is a single shared instance, and getSqlStringForMasterPagedList hands out that
        /// instance itself.
        /// </summary>
        private static readonly Dictionary<string, MasterListQuery> MasterLists = new Dictionary<string, MasterListQuery>(StringComparer.OrdinalIgnoreCase)
        {
            ["account"] = new MasterListQuery { sqlquery = "SELECT ACID, ACNAME, PARENT, TYPE, PTYPE, ADDRESS, MOBILE FROM RMD_ACLIST WHERE TYPE = 'A'", defaultSortingField = "ACNAME" },
            ["product"] = new MasterListQuery { sqlquery = "SELECT MCODE, MENUCODE, DESCA, BASEUNIT, RATE_A, MRP, MCAT FROM MENUITEM WHERE ISNULL(TYPE, 'A') = 'A'", defaultSortingField = "DESCA" },
            ["unit"] = new MasterListQuery { sqlquery = "SELECT * FROM UNIT", defaultSortingField = "UNITNAME" },
            ["warehouse"] = new MasterListQuery { sqlquery = "SELECT * FROM RMD_WAREHOUSE", defaultSortingField = "NAME" },
            ["division"] = new MasterListQuery { sqlquery = "SELECT INITIAL, NAME, ACID FROM DIVISION", defaultSortingField = "NAME" },
            ["branch"] = new MasterListQuery { sqlquery = "SELECT BRANCHID, NAME, DIVISION FROM BRANCH", defaultSortingField = "NAME" },
            ["brand"] = new MasterListQuery { sqlquery = "SELECT BrandId, BrandName, BRANDCODE FROM BRAND", defaultSortingField = "BrandName" },
            ["scheme"] = new MasterListQuery { sqlquery = "SELECT * FROM SCHEME", defaultSortingField = "SchemeName" },
        };

        private const string BillLines = @"SELECT T.VCHRNO, T.TRNDATE, T.BILLTO, P.MCODE, M.DESCA, P.QUANTITY, P.AMOUNT, P.GSTTYPE, P.GSTSUBTYPE, P.GSTAMNT
            FROM TRNPROD P INNER JOIN TRNMAIN T ON T.VCHRNO = P.VCHRNO LEFT JOIN MENUITEM M ON M.MCODE = P.MCODE
            WHERE CAST(T.TRNDATE AS DATE) >= @startDate AND CAST(T.TRNDATE AS DATE) < @endDate AND ISNULL(P.GSTTYPE, '') <> ''";

        /// <summary>The first day that SQL Server's DATETIME holds: "from the start".</summary>
        private static readonly DateTime FirstSqlDate = new DateTime(1753, 1, 1);

        private static string NullIfEmpty(string value) => string.IsNullOrEmpty(value) ? null : value;

        /// <summary>
        /// Returns null when the field is missing or empty, so callers can fall back with ??.
        /// </summary>
        private static DateTime? DateField(object body, string name)
        {
            string value = Field(body, name);
            // DateTime.Parse uses the current culture; text it cannot read throws FormatException
            // instead of returning null.
            return string.IsNullOrEmpty(value) ? (DateTime?)null : DateTime.Parse(value);
        }

        // ---- vouchers and bills ----

        /// <summary>The vouchers of the type in the table, of one party where billTo is given.</summary>
        private Task<FunctionResponse> VoucherPage(ConnectingUser user, string tableName, int currentPage, int maxResultCount, string sort, string filters, string columns, VoucherTypeClass voucherType, string billTo)
        {
            // The voucher query is wrapped as derived table V so the party filter can run on its
            // output. The outer WHERE reads V's BILLTO, so columns must include BILLTO even when
            // billTo is empty. When billTo is null or empty, @billTo is NULL and every row passes.
            return _dbConnectionInfo.getPagedList(user, "SELECT * FROM (SELECT " + columns + " FROM " + tableName + _dbConnectionInfo.generateWhereClause(voucherType) + ") AS V WHERE (@billTo IS NULL OR BILLTO = @billTo)",
                currentPage, maxResultCount, sort, filters, "TRNDATE desc", new { billTo = NullIfEmpty(billTo) });
        }

        public Task<FunctionResponse> getItemPagedList(ConnectingUser user, string tableName, int currentPage, int maxResultCount, string sort, string filters, string columns, VoucherTypeClass voucherType,
            dynamic OrderBy, bool isGroup, bool isDetail, string billTo, bool isForCancelOrder, bool isApproved, string prefix, string tag)
        {
            // Every listing goes through VoucherPage, so sorting, filtering and the BILLTO filter
            // behave the same as in getPiSiPagedList.
            return VoucherPage(user, tableName, currentPage, maxResultCount, sort, filters, columns, voucherType, billTo);
        }

        public Task<FunctionResponse> getPiSiPagedList(ConnectingUser user, string tableName, int currentPage, int maxResultCount, string sort, string filters, string columns, VoucherTypeClass voucherType,
            dynamic OrderBy, bool isGroup, bool isDetail, string billTo, bool isForCancelOrder, bool isApproved, string tag)
        {
            // Builds the same query as getItemPagedList.
            return VoucherPage(user, tableName, currentPage, maxResultCount, sort, filters, columns, voucherType, billTo);
        }

        /// <summary>The orders (RMD_ORDERMAIN) or vouchers (TRNMAIN) whose number starts with the prefix.</summary>
        public Task<FunctionResponse> getordermainListForEdit(ConnectingUser user, string tableName, int currentPage, int maxResultCount, string sort, string filters, string prefix)
        {
            // @prefix + '%' matches numbers that start with the prefix, and an empty prefix
            // matches every row. A null prefix makes the pattern NULL, so no row matches. Any % or
            // _ inside the prefix acts as a wildcard.
            return _dbConnectionInfo.getPagedList(user, "SELECT * FROM " + tableName + " WHERE VCHRNO LIKE @prefix + '%'", currentPage, maxResultCount, sort, filters, "TRNDATE desc", new { prefix });
        }

        /// <summary>The purchase invoices waiting to be taken in, of one party (TRNAC) where billTo is given.</summary>
        public Task<FunctionResponse> getTrnMainPITIPagedList(ConnectingUser user, string tableName, int currentPage, int maxResultCount, string sort, string filters, string billTo, bool isForCancelOrder)
        {
            // Filters the party on TRNAC rather than on BILLTO as VoucherPage does. NullIfEmpty
            // makes an empty billTo list all rows.
            return _dbConnectionInfo.getPagedList(user, "SELECT * FROM " + tableName + " WHERE (@billTo IS NULL OR TRNAC = @billTo)", currentPage, maxResultCount, sort, filters, "TRNDATE desc", new { billTo = NullIfEmpty(billTo) });
        }

        /// <summary>The stock settlements not approved yet.</summary>
        public Task<FunctionResponse> getUnapprovedStockSettlementPagedList(ConnectingUser user, string tableName, int currentPage, int maxResultCount, string sort, string filters, string billTo, bool isForCancelOrder)
        {
            // A null APPROVED counts as not approved, as does 0.
            return _dbConnectionInfo.getPagedList(user, "SELECT * FROM " + tableName + " WHERE ISNULL(APPROVED, 0) = 0", currentPage, maxResultCount, sort, filters, "TRNDATE desc");
        }

        /// <summary>The stock settlements saved as drafts.</summary>
        public Task<FunctionResponse> getSTOCK_SETTLEMENT_MAIN_TMPPagedList(ConnectingUser user, string tableName, int currentPage, int maxResultCount, string sort, string filters, string billTo, bool isForCancelOrder)
        {
            return _dbConnectionInfo.getPagedList(user, "SELECT * FROM " + tableName, currentPage, maxResultCount, sort, filters, "TRNDATE desc");
        }

        /// <summary>The vouchers that reverse another (REFBILL).</summary>
        public Task<FunctionResponse> getReverseEntryPagedList(ConnectingUser user, int currentPage, int maxResultCount, string sort, string filters)
        {
            // A voucher counts as a reversal when its REFBILL holds a non-empty voucher number.
            return _dbConnectionInfo.getPagedList(user, "SELECT * FROM TRNMAIN WHERE ISNULL(REFBILL, '') <> ''", currentPage, maxResultCount, sort, filters, "TRNDATE desc");
        }

        /// <summary>The bill's main row and its lines.</summary>
        public Task<FunctionResponse> loadBillDataForInvoice(ConnectingUser user, object voucher)
        {
            string vchrno = Field(voucher, "VCHRNO");
            // Reads the header first and returns Error without querying TRNPROD when the header
            // does not exist.
            return _dbConnectionInfo.Run(user, async con =>
            {
                var main = await con.QueryFirstOrDefaultAsync("SELECT * FROM TRNMAIN WHERE VCHRNO = @vchrno", new { vchrno });
                if (main == null)
                    return Error("Voucher " + vchrno + " not found");
                // The lines come back under prodList beside the header row, in whatever order
                // TRNPROD returns them.
                return Ok(new { main, prodList = await con.QueryAsync("SELECT * FROM TRNPROD WHERE VCHRNO = @vchrno", new { vchrno }) });
            });
        }

        /// <summary>The vouchers dated between fromDate and toDate (of one VoucherType where given).</summary>
        public Task<FunctionResponse> invoiceListByDate(ConnectingUser user, object filter)
        {
            // With no fromDate the range starts at SQL Server's earliest DATETIME day, so every
            // older voucher is included.
            var fromDate = DateField(filter, "fromDate") ?? FirstSqlDate;
            // The given toDate is moved to the next midnight so its whole day is included; a
            // toDate of some day at 14:00 becomes the following 00:00. With no toDate, the day
            // before DateTime.MaxValue's day is used so that AddDays(1) stays in range instead of
            // throwing.
            var toDate = (DateField(filter, "toDate") ?? DateTime.MaxValue.Date.AddDays(-1)).Date.AddDays(1);
            // An empty VoucherType becomes null, and the SQL then returns every voucher type.
            string voucherType = NullIfEmpty(Field(filter, "VoucherType"));
            return _dbConnectionInfo.getList(user,
                "SELECT * FROM TRNMAIN WHERE CAST(TRNDATE AS DATE) >= @fromDate AND CAST(TRNDATE AS DATE) < @toDate AND (@voucherType IS NULL OR VoucherType = @voucherType) ORDER BY TRNDATE, VCHRNO",
                new { fromDate, toDate, voucherType });
        }

        /// <summary>The units (base and alternate) of the bill's items.</summary>
        public Task<FunctionResponse> getBillUnits(ConnectingUser user, string vchrno)
        {
            // The base unit is given with CONFACTOR 1 and joined with the item's alternate units
            // that are not discontinued. For an item sold in PCS with a BOX alternate of 12, this
            // gives two rows: PCS 1 and BOX 12. UNION also removes duplicate rows.
            return _dbConnectionInfo.getList(user, @"SELECT M.MCODE, M.BASEUNIT UNIT, 1 CONFACTOR FROM MENUITEM M WHERE M.MCODE IN (SELECT MCODE FROM TRNPROD WHERE VCHRNO = @vchrno)
                UNION SELECT A.MCODE, A.ALTUNIT, A.CONFACTOR FROM MULTIALTUNIT A WHERE ISNULL(A.ISDISCONTINUE, 0) = 0 AND A.MCODE IN (SELECT MCODE FROM TRNPROD WHERE VCHRNO = @vchrno)", new { vchrno });
        }

        /// <summary>Fails when a voucher already reverses the bill (REFBILL).</summary>
        public Task<FunctionResponse> checkDuplicateReverseBill(ConnectingUser user, object refBill)
        {
            string refbill = Field(refBill, "REFBILL");
            return _dbConnectionInfo.Run(user, async con =>
            {
                // TOP 1 names only one reversing voucher even when several refer to the same bill.
                string by = await con.ExecuteScalarAsync<string>("SELECT TOP 1 VCHRNO FROM TRNMAIN WHERE REFBILL = @refbill", new { refbill });
                // A null result means no voucher refers to the bill, and that is the success case
                // here.
                return by == null ? Ok("Bill " + refbill + " is not reversed yet") : Error("Bill " + refbill + " is already reversed by " + by);
            });
        }

        /// <summary>The voucher that the body's REFBILL names, which must exist.</summary>
        public Task<FunctionResponse> checkExistingVoucher(ConnectingUser user, object data)
        {
            string refbill = Field(data, "REFBILL");
            return _dbConnectionInfo.Run(user, async con =>
            {
                var main = await con.QueryFirstOrDefaultAsync("SELECT * FROM TRNMAIN WHERE VCHRNO = @refbill", new { refbill });
                // On success the whole TRNMAIN row of the referenced voucher is returned.
                return main == null ? Error("Reference voucher " + refbill + " not found") : Ok(main);
            });
        }

        /// <summary>The vouchers that reverse the voucher.</summary>
        public Task<FunctionResponse> getReverseInvoice(ConnectingUser user, string voucherNo)
        {
            // Returns an empty list, not an error, when nothing reverses the voucher.
            return _dbConnectionInfo.getList(user, "SELECT * FROM TRNMAIN WHERE REFBILL = @voucherNo", new { voucherNo });
        }

        /// <summary>Closes the voucher by force, with the reason in REMARKS.</summary>
        public Task<FunctionResponse> saveForceClosedVoucher(ConnectingUser user, ForceCloseDto data)
        {
            return _dbConnectionInfo.Run(user, async con =>
            {
                // Overwrites any earlier REMARKS with the reason. A VCHRNO that matches nothing
                // updates zero rows, which is reported as not found.
                int rows = await con.ExecuteAsync("UPDATE TRNMAIN SET STATUS = 'FORCECLOSED', REMARKS = @REMARKS WHERE VCHRNO = @VCHRNO", new { data.VCHRNO, data.REMARKS });
                return rows == 0 ? Error("Voucher " + data.VCHRNO + " not found") : Ok("Voucher " + data.VCHRNO + " force closed");
            });
        }

        /// <summary>Whether the fiscal year's opening stock of the division is taken in.</summary>
        public Task<FunctionResponse> checkPreviousYearOpening(ConnectingUser user, string PhiscalId, string Division)
        {
            // Returns Ok(true) when at least one OPENINGSTOCK row exists for the fiscal year and
            // division, and Ok(false) otherwise.
            return _dbConnectionInfo.Run(user, async con => Ok(await con.ExecuteScalarAsync<int>(
                "SELECT COUNT(*) FROM OPENINGSTOCK WHERE PhiscalID = @PhiscalId AND DIVISION = @Division", new { PhiscalId, Division }) > 0));
        }

        // ---- mobile bills ----

        /// <summary>The company's database (COMPANY_DATABASE_INFO of the master database) as a user that connects to it.</summary>
        public ConnectingUser getDomainConnectionStringFromCompanyID(string companyId)
        {
            // Runs synchronously and opens its own master connection, because at this point no
            // company connection exists yet.
            string master = _initialDal.getMasterDbConnectionString();
            using (var con = new SqlConnection(master))
            {
                var row = con.QueryFirstOrDefault("SELECT TOP (1) * FROM COMPANY_DATABASE_INFO WHERE COMPANYID = @companyId", new { companyId });
                // An unknown company throws rather than returning Error, so the exception reaches
                // the caller.
                if (row == null)
                    throw new Exception("Company " + companyId + " not found");
                // DBPASSWORD is stored as hex. It is turned into bytes with FromHexString and
                // passed with a fixed key to _initialDal.Encrypt, and the result becomes the
                // password. Encrypt = false turns off TLS on the company connection.
                var sb = new SqlConnectionStringBuilder
                {
                    DataSource = row.SERVERNAME,
                    InitialCatalog = row.DATABASENAME,
                    UserID = row.DBUSER,
                    Password = _initialDal.Encrypt(((string)row.DBPASSWORD).FromHexString(), "ENCRYPTION_KEY_PLACEHOLDER"),
                    Encrypt = false
                };
                // Only the two connection strings are set; every other member of the returned
                // ConnectingUser keeps its default.
                return new ConnectingUser { userConnectionString = sb.ConnectionString, MasterDBConnectionString = master };
            }
        }

        public Task<FunctionResponse> saveAndroidBilling(ConnectingUser user, MobileBillingList bill)
        {
            // A sale is saved as SALESINVOICE, and its quantities go out of stock (RealQty).
            return SaveMobileBill(user, bill, VoucherTypeEnum.SALESINVOICE, false);
        }

        public Task<FunctionResponse> saveSalesReturnAndroidBilling(ConnectingUser user, MobileBillingList bill)
        {
            // A return is saved as CREDITNOTE, and its quantities come back into stock
            // (REALQTY_IN).
            return SaveMobileBill(user, bill, VoucherTypeEnum.CREDITNOTE, true);
        }

        /// <summary>Saves the bill (TRNMAIN) and its lines (TRNPROD), dated today; a return takes the quantities back in.</summary>
        private Task<FunctionResponse> SaveMobileBill(ConnectingUser user, MobileBillingList bill, VoucherTypeEnum voucherType, bool stockIn)
        {
            // A null bill or one without VCHRNO is rejected before any connection is opened, and
            // the Error is returned as an already completed task.
            if (string.IsNullOrEmpty(bill?.VCHRNO))
                return Task.FromResult(Error("No bill to save"));
            if (bill.ProdList == null || bill.ProdList.Count == 0)
                return Task.FromResult(Error("Bill " + bill.VCHRNO + " has no items"));
            return _dbConnectionInfo.Run(user, async con =>
            {
                // Refuses a voucher number already in TRNMAIN and writes nothing. This check runs
                // before the transaction starts.
                if (await con.ExecuteScalarAsync<int>("SELECT COUNT(*) FROM TRNMAIN WHERE VCHRNO = @VCHRNO", new { bill.VCHRNO }) > 0)
                    return Error("Voucher " + bill.VCHRNO + " already exists");
                // The header NETAMNT subtracts both discounts, unlike each line's AMOUNT. Three
                // items at 10 with a flat discount of 2 and an individual discount of 1 give net
                // 27, while the line AMOUNT stays 30.
                decimal net = bill.ProdList.Sum(p => p.Quantity * p.RATE - p.FLATDISCOUNT - p.INDDISCOUNT);
                // BeginTransaction needs an open connection, so the connection is opened
                // explicitly here.
                await con.OpenAsync();
                using (var tran = con.BeginTransaction())
                {
                    // TRNDATE is the server's current date, not a date from the bill. VoucherType
                    // is stored as the enum's name, PRINTCOUNT starts at 0, TRNMODE comes from
                    // TRNMODDE and VOUCHERPREFIX from VOUCHERABBNAME.
                    await con.ExecuteAsync(@"INSERT INTO TRNMAIN (VCHRNO, DIVISION, PhiscalID, TRNDATE, BILLTO, BILLTOADD, BILLTOMOB, BILLTOTEL, NETAMNT, PRINTCOUNT, TRNAC, PARAC, TRNMODE,
                        VOUCHERPREFIX, VoucherType, COMPANYID, DeviceId, GUID, MWAREHOUSE, TENDER, TERMINAL, TRNUSER)
                        VALUES (@VCHRNO, @DIVISION, @PhiscalId, @trnDate, @BILLTO, @BILLTOADD, @BILLTOMOB, @BILLTOTEL, @net, 0, @TRNAC, @PARAC, @TRNMODDE,
                        @VOUCHERABBNAME, @voucherType, @COMPANYID, @DeviceId, @GUID, @MWAREHOUSE, @Tender, @TERMINAL, @TRNUSER)",
                        new
                        {
                            bill.VCHRNO, bill.DIVISION, bill.PhiscalId, trnDate = DateTime.Today, bill.BILLTO, bill.BILLTOADD, bill.BILLTOMOB, bill.BILLTOTEL, net, bill.TRNAC, bill.PARAC, bill.TRNMODDE,
                            bill.VOUCHERABBNAME, voucherType = voucherType.ToString(), bill.COMPANYID, bill.DeviceId, bill.GUID, bill.MWAREHOUSE, bill.Tender, bill.TERMINAL, bill.TRNUSER
                        }, tran);
                    // Each line gets the bill's MWAREHOUSE when its own WAREHOUSE is null. stockIn
                    // decides which quantity column receives the quantity: a return of 5 stores
                    // REALQTY_IN 5 and RealQty 0, and a sale stores the reverse.
                    foreach (var p in bill.ProdList)
                        await con.ExecuteAsync(@"INSERT INTO TRNPROD (VCHRNO, MCODE, ITEMDESC, WAREHOUSE, QUANTITY, RATE, MRP, AMOUNT, FLATDISCOUNT, INDDISCOUNT, REALQTY_IN, RealQty, BC)
                            VALUES (@VCHRNO, @MCODE, @ITEMDESC, @WAREHOUSE, @Quantity, @RATE, @MRP, @amount, @FLATDISCOUNT, @INDDISCOUNT, @inQty, @outQty, @BC)",
                            new
                            {
                                bill.VCHRNO, p.MCODE, p.ITEMDESC, WAREHOUSE = p.WAREHOUSE ?? bill.MWAREHOUSE, p.Quantity, p.RATE, p.MRP, amount = p.Quantity * p.RATE, p.FLATDISCOUNT, p.INDDISCOUNT,
                                inQty = stockIn ? p.Quantity : 0, outQty = stockIn ? 0 : p.Quantity, p.BC
                            }, tran);
                    // If the header or any line insert throws, the transaction is disposed without
                    // commit and SQL Server rolls back the whole bill.
                    tran.Commit();
                }
                // On success the result is the saved voucher number.
                return Ok(bill.VCHRNO);
            });
        }

        // ---- barcode and transfer voucher data ----

        private async Task<DataTable> LinesTable(ConnectingUser user, string condition, object voucher)
        {
            // Runs the shared line query with a caller-supplied condition on its own connection.
            // Each condition refers to @vchrno, which always holds the voucher's VCHRNO field. The
            // result is a DataTable ordered by voucher and item.
            using (var con = new SqlConnection(user.userConnectionString))
            {
                var table = new DataTable();
                table.Load(await con.ExecuteReaderAsync(@"SELECT P.VCHRNO, P.MCODE, M.DESCA, P.BATCH, P.BC, P.QUANTITY, P.RATE, M.MRP FROM TRNPROD P
                    INNER JOIN TRNMAIN T ON T.VCHRNO = P.VCHRNO LEFT JOIN MENUITEM M ON M.MCODE = P.MCODE WHERE " + condition + " ORDER BY P.VCHRNO, P.MCODE",
                    new { vchrno = Field(voucher, "VCHRNO") }));
                return table;
            }
        }

        /// <summary>The barcoded lines of the purchase invoice.</summary>
        public Task<DataTable> loadVoucherData_BCode_PINo(ConnectingUser user, object voucher)
        {
            // Keeps only lines of a PURCHASEINVOICE voucher that have a non-empty BC.
            return LinesTable(user, "T.VCHRNO = @vchrno AND T.VoucherType = 'PURCHASEINVOICE' AND ISNULL(P.BC, '') <> ''", voucher);
        }

        /// <summary>The barcoded lines of the branch transfer-in voucher.</summary>
        public Task<DataTable> loadVoucherData_BCode_TransferInWise(ConnectingUser user, object voucher)
        {
            // The voucher must carry the number given and also start with TR, and only lines with
            // a BC are kept.
            return LinesTable(user, "T.VCHRNO = @vchrno AND T.VCHRNO LIKE 'TR%' AND ISNULL(P.BC, '') <> ''", voucher);
        }

        /// <summary>The lines of the branch transfer-outs made against the purchase invoice.</summary>
        public Task<DataTable> loadPIWiseBranchTransferOutVoucherData(ConnectingUser user, object voucher)
        {
            // Here @vchrno is compared with REFBILL, so the rows are the lines of the TO-numbered
            // vouchers that refer to that purchase invoice.
            return LinesTable(user, "T.REFBILL = @vchrno AND T.VCHRNO LIKE 'TO%'", voucher);
        }

        public Task<FunctionResponse> getAllBarcodePagedList(ConnectingUser user, PagedQueryRequestDto query)
        {
            // The LEFT JOIN keeps barcodes whose MCODE has no MENUITEM row, with DESCA null. The
            // list is sorted by BCODE unless a sort is given.
            return _dbConnectionInfo.getPagedList(user, "SELECT B.MCODE, M.DESCA, B.BCODE, B.UNIT FROM BARCODE B LEFT JOIN MENUITEM M ON M.MCODE = B.MCODE",
                query.currentPage, query.maxResultCount, query.sort, query.filters, "BCODE");
        }

        public Task<FunctionResponse> getWarrantyInfoList(ConnectingUser user, string IMEINO)
        {
            // Matches the IMEI exactly, so a partial number finds nothing.
            return _dbConnectionInfo.getList(user, "SELECT * FROM WARRANTYINFO WHERE IMEINO = @IMEINO", new { IMEINO });
        }

        // ---- items ----

        /// <summary>The item's batches in stock (in the warehouse where given), each with the item's alternate units.</summary>
        public Task<FunctionResponse> getbatchWithAlternateUnitList(ConnectingUser user, ItemParametersClass item)
        {
            return _dbConnectionInfo.Run(user, async con =>
            {
                // The warehouse condition is spliced between StockQuery and StockGroup. An empty
                // warehouse becomes null, which disables the condition.
                var batches = await con.QueryAsync(StockQuery + " AND (@warehouse IS NULL OR S.WAREHOUSE = @warehouse)" + StockGroup, new { item.mcode, warehouse = NullIfEmpty(item.warehouse) });
                // Alternate units are read once, outside the batch loop.
                var units = await con.QueryAsync("SELECT ALTUNIT, CONFACTOR, RATE, ISDEFAULT, BRCODE FROM MULTIALTUNIT WHERE ISNULL(ISDISCONTINUE, 0) = 0 AND MCODE = @mcode", new { item.mcode });
                // Every batch is paired with the same list of units.
                return Ok(batches.Select(b => new { batch = b, alternateUnits = units }).ToList());
            });
        }

        public Task<FunctionResponse> getStockBatchMCodeWise(ConnectingUser user, string mcode)
        {
            // The same stock query as getbatchWithAlternateUnitList, without the warehouse
            // condition.
            return _dbConnectionInfo.getList(user, StockQuery + StockGroup, new { mcode });
        }

        /// <summary>The item with its stock; with a voucher, result2 holds the item's lines on it.</summary>
        public Task<FunctionResponse> getProductDetailsFromMCode(ConnectingUser user, string mcode, string vchrno = null)
        {
            return _dbConnectionInfo.Run(user, async con =>
            {
                var item = await con.QueryFirstOrDefaultAsync(ItemQuery + " AND M.MCODE = @mcode", new { mcode, warehouse = (string)null });
                // Returns Error when the code matches no row of ItemQuery.
                if (item == null)
                    return Error("Item " + mcode + " not found");
                var answer = Ok(item);
                // Only a null vchrno skips the lines lookup. An empty string still runs it and
                // usually puts an empty list in result2.
                if (vchrno != null)
                    answer.result2 = await con.QueryAsync("SELECT * FROM TRNPROD WHERE VCHRNO = @vchrno AND MCODE = @mcode", new { vchrno, mcode });
                return answer;
            });
        }

        /// <summary>The item that the item is merged into (its PARENT), or null.</summary>
        public dynamic getselectedItem(string mcode, string connectionString)
        {
            using (var con = new SqlConnection(connectionString))
            {
                // The inner join returns null both when the item has no PARENT and when the PARENT
                // code has no MENUITEM row. This method runs synchronously and outside
                // _dbConnectionInfo.
                return con.QueryFirstOrDefault("SELECT P.* FROM MENUITEM M INNER JOIN MENUITEM P ON P.MCODE = M.PARENT WHERE M.MCODE = @mcode", new { mcode });
            }
        }

        /// <summary>The brands of the items of the main category.</summary>
        public Task<FunctionResponse> getBrandDisplay(ConnectingUser user, string mcat)
        {
            // DISTINCT lists each brand once, however many items of the category carry it.
            return _dbConnectionInfo.getList<string>(user,
                "SELECT DISTINCT B.BRAND FROM MULTIBRANDMODEL B INNER JOIN MENUITEM M ON M.MCODE = B.MCODE WHERE M.MCAT = @mcat ORDER BY B.BRAND", new { mcat });
        }

        /// <summary>Each batch with its stock, for the stock variance count.</summary>
        public Task<FunctionResponse> getBatchListinStockVarianceAsync(ConnectingUser user)
        {
            // The LEFT JOIN with ISNULL gives a stock of 0 to batches with no STOCKSUMMARY rows.
            // Batches whose item is missing from MENUITEM are left out by the inner join.
            return _dbConnectionInfo.getList(user, @"SELECT P.ID BATCHID, P.MCODE, M.DESCA, P.BATCHCODE BATCH, P.EXPDATE, ISNULL(SUM(S.INQTY - S.OUTQTY), 0) STOCK
                FROM BATCHPRICE_MASTER P INNER JOIN MENUITEM M ON M.MCODE = P.MCODE LEFT JOIN STOCKSUMMARY S ON S.BATCHID = P.ID
                GROUP BY P.ID, P.MCODE, M.DESCA, P.BATCHCODE, P.EXPDATE ORDER BY P.MCODE, P.ID");
        }

        /// <summary>The item's stock less what the orders not delivered yet hold.</summary>
        public Task<FunctionResponse> getSaleableQtyforSO(ConnectingUser user, object data)
        {
            string mcode = Field(data, "mcode");
            return _dbConnectionInfo.Run(user, async con =>
            {
                // Counts stock of every warehouse and batch for the item.
                decimal stock = await con.ExecuteScalarAsync<decimal>("SELECT ISNULL(SUM(INQTY - OUTQTY), 0) FROM STOCKSUMMARY WHERE MCODE = @mcode", new { mcode });
                // An order counts as still open while DELIVERED is null or 0.
                decimal ordered = await con.ExecuteScalarAsync<decimal>(@"SELECT ISNULL(SUM(P.QUANTITY), 0) FROM RMD_ORDERPROD P INNER JOIN RMD_ORDERMAIN O ON O.VCHRNO = P.VCHRNO
                    WHERE P.MCODE = @mcode AND ISNULL(O.DELIVERED, 0) = 0", new { mcode });
                // SALEABLE is stock minus open orders: 100 in stock with 30 ordered gives 70. When
                // open orders exceed stock, SALEABLE is negative.
                return Ok(new { MCODE = mcode, STOCK = stock, ORDERED = ordered, SALEABLE = stock - ordered });
            });
        }

        // ---- accounts and GST ----

        /// <summary>
        /// The debits and credits of the account (or of the company's accounts) in the division:
        /// requestType 1 those of the day, else those up to the day.
        /// </summary>
        public Task<FunctionResponse> getAccountWiseTrnAmount(ConnectingUser user, int requestType, string trnDate, string companyId, string acid, string division)
        {
            // An empty trnDate means today. Text that DateTime.Parse cannot read throws here,
            // before Run starts, rather than returning Error.
            var day = string.IsNullOrEmpty(trnDate) ? DateTime.Today : DateTime.Parse(trnDate).Date;
            // requestType 1 limits the range to the single day; any other value starts it at SQL
            // Server's first DATETIME day, so it covers everything up to and including the day.
            var fromDate = requestType == 1 ? day : FirstSqlDate;
            return _dbConnectionInfo.Run(user, async con =>
            {
                // An empty acid becomes null, and the sums then cover every account whose
                // RMD_ACLIST.COMPANYID equals companyId. An empty division likewise includes every
                // division. The aggregate always returns one row, so QueryFirstAsync does not fail
                // on an empty ledger.
                var sums = await con.QueryFirstAsync(@"SELECT ISNULL(SUM(R.DRAMNT), 0) DRAMNT, ISNULL(SUM(R.CRAMNT), 0) CRAMNT FROM TRNTRAN R INNER JOIN TRNMAIN T ON T.VCHRNO = R.VCHRNO
                    WHERE CAST(T.TRNDATE AS DATE) >= @fromDate AND CAST(T.TRNDATE AS DATE) < @toDate AND (@division IS NULL OR T.DIVISION = @division)
                    AND (R.A_ACID = @acid OR (@acid IS NULL AND R.A_ACID IN (SELECT ACID FROM RMD_ACLIST WHERE COMPANYID = @companyId)))",
                    new { fromDate, toDate = day.AddDays(1), division = NullIfEmpty(division), acid = NullIfEmpty(acid), companyId });
                // BALANCE is debits minus credits: 500 debit and 200 credit give 300.
                return Ok(new { sums.DRAMNT, sums.CRAMNT, BALANCE = sums.DRAMNT - sums.CRAMNT });
            });
        }

        public Task<FunctionResponse> getPartyBalanceAmount(ConnectingUser user, string acid)
        {
            // Takes the whole ledger with no date or division limit; a positive result means
            // debits exceed credits.
            return _dbConnectionInfo.Run(user, async con => Ok(await con.ExecuteScalarAsync<decimal>("SELECT ISNULL(SUM(DRAMNT - CRAMNT), 0) FROM TRNTRAN WHERE A_ACID = @acid", new { acid })));
        }

        public Task<FunctionResponse> getAccountNameForMaster(ConnectingUser user, string ACID)
        {
            // An unknown ACID still returns Ok, with no row as the result.
            return _dbConnectionInfo.Run(user, async con => Ok(await con.QueryFirstOrDefaultAsync("SELECT ACID, ACNAME FROM RMD_ACLIST WHERE ACID = @ACID", new { ACID })));
        }

        /// <summary>The divisions with their accounts.</summary>
        public Task<FunctionResponse> getAccListDivision(ConnectingUser user)
        {
            // The LEFT JOIN keeps divisions without an account, with ACNAME null.
            return _dbConnectionInfo.getList(user, "SELECT D.INITIAL DIVISION, D.NAME, D.ACID, A.ACNAME FROM DIVISION D LEFT JOIN RMD_ACLIST A ON A.ACID = D.ACID ORDER BY D.INITIAL");
        }

        /// <summary>
        /// Builds either a grouped summary or, when groupBy is null, the detail lines. Both run
        /// over BillLines as derived table L, with the caller's condition applied to L.
        /// </summary>
        private Task<FunctionResponse> GstSummary(ConnectingUser user, string groupBy, string condition, DateTime startDate, DateTime endDate, object param)
        {
            // The caller's parameters such as @gstid are kept, and the date bounds are added
            // beside them.
            var values = new DynamicParameters(param);
            values.Add("startDate", startDate.Date);
            // Adding one day to endDate includes all of its bills under BillLines' < test.
            values.Add("endDate", endDate.Date.AddDays(1));
            // For each group, BILLS counts distinct vouchers, so a bill with three lines of one
            // GST type counts once while its three AMOUNT and GSTAMNT values are summed. condition
            // always follows WHERE, so it must be a valid predicate even when nothing is filtered.
            string select = groupBy == null ? "SELECT * FROM (" + BillLines + ") AS L WHERE " + condition + " ORDER BY TRNDATE, VCHRNO"
                : "SELECT " + groupBy + ", COUNT(DISTINCT VCHRNO) BILLS, SUM(AMOUNT) AMOUNT, SUM(GSTAMNT) GSTAMNT FROM (" + BillLines + ") AS L WHERE " + condition + " GROUP BY " + groupBy + " ORDER BY " + groupBy;
            return _dbConnectionInfo.getList(user, select, values);
        }

        /// <summary>The GST of the bill lines of the period by GST type.</summary>
        public Task<FunctionResponse> getGstType(ConnectingUser user, DateTime startDate, DateTime endDate)
        {
            // "1 = 1" fills the WHERE that GstSummary always writes.
            return GstSummary(user, "GSTTYPE", "1 = 1", startDate, endDate, null);
        }

        public Task<FunctionResponse> getGstSubTypeById(ConnectingUser user, string gstid, DateTime startDate, DateTime endDate)
        {
            // Breaks one GST type down by subtype.
            return GstSummary(user, "GSTSUBTYPE", "GSTTYPE = @gstid", startDate, endDate, new { gstid });
        }

        public Task<FunctionResponse> getGstSubTypeDetailById(ConnectingUser user, string gstid, string gstSubType, DateTime startDate, DateTime endDate)
        {
            // A null groupBy returns the lines themselves, ordered by date and voucher.
            return GstSummary(user, null, "GSTTYPE = @gstid AND GSTSUBTYPE = @gstSubType", startDate, endDate, new { gstid, gstSubType });
        }

        /// <summary>The GST lines of the period ({startDate, endDate}) as a workbook.</summary>
        public async Task<XLWorkbook> GetGSTExcelReport(ConnectingUser user, object gst)
        {
            using (var con = new SqlConnection(user.userConnectionString))
            {
                var table = new DataTable("GST");
                // With no startDate every older line is included, and with no endDate the range
                // ends with today. The dates are parsed by DateField, so unreadable text throws
                // FormatException.
                table.Load(await con.ExecuteReaderAsync(BillLines + " ORDER BY T.TRNDATE, T.VCHRNO",
                    new { startDate = (DateField(gst, "startDate") ?? FirstSqlDate).Date, endDate = (DateField(gst, "endDate") ?? DateTime.Today).Date.AddDays(1) }));
                var workbook = new XLWorkbook();
                // The sheet is built from the DataTable, with its columns as headers. The workbook
                // is IDisposable, and the caller that receives it must dispose it.
                workbook.Worksheets.Add(table, "GST");
                return workbook;
            }
        }

        // ---- proformas ----

        /// <summary>Reverses the proforma whose barcode (its number) is given.</summary>
        public Task<FunctionResponse> ReverseProformaInvoice(ConnectingUser user, string barcode)
        {
            return _dbConnectionInfo.Run(user, async con =>
            {
                // The extra status test makes a second reversal update nothing.
                int rows = await con.ExecuteAsync("UPDATE INVMAIN SET APPROVALSTATUS = 'REVERSED' WHERE VCHRNO = @barcode AND ISNULL(APPROVALSTATUS, '') <> 'REVERSED'", new { barcode });
                // Zero rows covers both an unknown number and a proforma already reversed, so both
                // return the same Error.
                return rows == 0 ? Error("Invalid voucher") : Ok("Proforma " + barcode + " reversed");
            });
        }

        private Task<FunctionResponse> ProformasExpiring(ConnectingUser user, DateTime day)
        {
            // Matches on the calendar day of EXPDATE regardless of its time, and leaves out
            // reversed proformas.
            return _dbConnectionInfo.getList(user,
                "SELECT * FROM INVMAIN WHERE CAST(EXPDATE AS DATE) >= @day AND CAST(EXPDATE AS DATE) < @next AND ISNULL(APPROVALSTATUS, '') <> 'REVERSED' ORDER BY VCHRNO", new { day, next = day.AddDays(1) });
        }

        public Task<FunctionResponse> getTodayExpirePerforma(ConnectingUser user)
        {
            // Uses the server's current date.
            return ProformasExpiring(user, DateTime.Today);
        }

        public Task<FunctionResponse> getTommorowExpirePerforma(ConnectingUser user)
        {
            // Uses the day after the server's current date.
            return ProformasExpiring(user, DateTime.Today.AddDays(1));
        }

        // ---- master lists ----

        public MasterListQuery getSqlStringForMasterPagedList(ConnectingUser user, string tag, string billTo)
        {
            // The null check comes first because Dictionary.TryGetValue throws
            // ArgumentNullException on a null key. An unknown tag also returns null, so callers
            // must handle null. Changing a property of the returned object changes the shared
            // entry for every later call.
            return tag != null && MasterLists.TryGetValue(tag, out var query) ? query : null;
        }

        public Task<FunctionResponse> getMasterPagedListOfAny(ConnectingUser user, int currentPage, int maxResultCount, string sort, string filters, string sqlquery, string defaultSortingField)
        {
            // Passes sqlquery on unchanged, so it must already be complete SQL, as MasterLists
            // provides.
            return _dbConnectionInfo.getPagedList(user, sqlquery, currentPage, maxResultCount, sort, filters, defaultSortingField);
        }

        public Task<FunctionResponse> getSchemeListMaster(ConnectingUser user)
        {
            // Gives the whole scheme table in name order, with no paging.
            return _dbConnectionInfo.getList(user, "SELECT * FROM SCHEME ORDER BY SchemeName");
        }

        // ---- user choices, settings, approvals ----

        /// <summary>Keeps the user's division and warehouse, in the database and in the session.</summary>
        public Task<FunctionResponse> updateDivision(ConnectingUser user, string DIVISION, string WAREHOUSE, string USER)
        {
            return _dbConnectionInfo.Run(user, async con =>
            {
                // Zero updated rows means no profile has that USERNAME, and the session is then
                // left unchanged.
                if (await con.ExecuteAsync("UPDATE USERPROFILES SET DIVISION = @DIVISION, WAREHOUSE = @WAREHOUSE WHERE USERNAME = @USER", new { DIVISION, WAREHOUSE, USER }) == 0)
                    return Error("User " + USER + " not found");
                // The in-memory profile is updated only when the change is for the session's own
                // user, and only userDivision is copied there.
                if (user.user == USER && user.userProfile != null)
                    user.userProfile.userDivision = DIVISION;
                return Ok("Division " + DIVISION + " and warehouse " + WAREHOUSE + " selected");
            });
        }

        /// <summary>Takes the session to another fiscal year.</summary>
        public Task<FunctionResponse> updatePhiscalYear(ConnectingUser user, string NewPhiscalYear)
        {
            return _dbConnectionInfo.Run(user, async con =>
            {
                // Checks that the fiscal year exists before switching the session to it.
                if (await con.ExecuteScalarAsync<int>("SELECT COUNT(*) FROM PhiscalYear WHERE PhiscalID = @NewPhiscalYear", new { NewPhiscalYear }) == 0)
                    return Error("Fiscal year " + NewPhiscalYear + " not found");
                // Only the session's CompanyInfo changes; nothing is written to the database.
                if (user.userProfile?.CompanyInfo != null)
                    user.userProfile.CompanyInfo.PhiscalID = NewPhiscalYear;
                return Ok("Fiscal year " + NewPhiscalYear + " selected");
            });
        }

        /// <summary>
        /// Checks a username and password pair against USERPROFILES, which may be a different user
        /// from the session's. The optional then step runs on the same connection only after the
        /// check passes. The success message reads "&lt;what&gt; authorized by &lt;username&gt;".
        /// </summary>
        private Task<FunctionResponse> CheckCredentials(ConnectingUser user, string username, string password, string what, Func<SqlConnection, Task> then = null)
        {
            return _dbConnectionInfo.Run(user, async con =>
            {
                // Matches are exact on both columns, and any failed match gives the same message.
                if (await con.ExecuteScalarAsync<int>("SELECT COUNT(*) FROM USERPROFILES WHERE USERNAME = @username AND PASSWORD = @password", new { username, password }) == 0)
                    return Error("Invalid username or password");
                if (then != null)
                    await then(con);
                return Ok(what + " authorized by " + username);
            });
        }

        /// <summary>A discount authorized by another user's credentials, kept in the activity log.</summary>
        public Task<FunctionResponse> discountAuthorization(ConnectingUser user, DiscountAuthorization data)
        {
            // The log row is written only after the credentials pass. REMARKS joins discount,
            // discountType and remarks with single spaces, so 10, P and "festival" give "10 P
            // festival". HOSTNAME is the server's machine name, not the client's.
            return CheckCredentials(user, data.username, data.password, "Discount", con => con.ExecuteAsync(
                "INSERT INTO USERACTIVITYLOG (USERNAME, FORMNAME, ACTIVITY, REMARKS, STAMP, HOSTNAME) VALUES (@username, 'Discount', 'discountAuthorization', @remarks, GETDATE(), @host)",
                new { data.username, remarks = data.discount + " " + data.discountType + " " + data.remarks, host = Environment.MachineName }));
        }

        public Task<FunctionResponse> authorizeSalesBelowCrate(ConnectingUser user, ChangePasswordDto data)
        {
            // Only checks the credentials and writes nothing.
            return CheckCredentials(user, data.username, data.password, "Sales below rate");
        }

        public Task<FunctionResponse> authorizeSODiscountLimit(ConnectingUser user, ChangePasswordDto data)
        {
            // Only checks the credentials and writes nothing.
            return CheckCredentials(user, data.username, data.password, "Sales order discount limit");
        }

        /// <summary>The rights of the user's role.</summary>
        public Task<FunctionResponse> getRoleUserRights(ConnectingUser user)
        {
            // new { user.user } produces a parameter named user, which fills @user. A user without
            // a profile or role gets an empty list.
            return _dbConnectionInfo.getList(user,
                "SELECT R.* FROM USERRIGHTS R INNER JOIN USERPROFILES U ON U.ROLE = R.ROLE WHERE U.USERNAME = @user", new { user.user });
        }

        public Task<FunctionResponse> getSettings(ConnectingUser user)
        {
            // TOP 1 without ORDER BY does not fix which row is returned when SETTING holds more
            // than one, and an empty table returns Ok with no row.
            return _dbConnectionInfo.Run(user, async con => Ok(await con.QueryFirstOrDefaultAsync("SELECT TOP 1 * FROM SETTING")));
        }
    }
}
