/*
 * Runs the shared look-ups and actions of many screens as Dapper queries over SQL Server, and
 * wraps each public answer in a FunctionResponse built by Ok or Error. Most methods pass a
 * callback to the Run, RunNow, getList or getPagedList helpers of the injected DbConnectionInfo,
 * which supply the connection for the ConnectingUser. A few methods open SqlConnections themselves
 * from the user's or the central connection string. Voucher reads go through FindMain and
 * ReadVoucher, which look in RMD_TRNMAIN before TRNMAIN and then take the lines from TRNPROD;
 * CopyVoucher uses FindMain on two databases to move a voucher inside one transaction. Stock
 * answers join the StockQuery text, a filter that belongs to the method, and the StockGroup tail
 * in that order, and the item pick lists build on ItemQuery in the same way.
 */
using Dapper;
using ERPServer.Models.Dto;
using ERPServerLibrary;
using ImsPosLibraryCore.Models;
using Newtonsoft.Json;
using Newtonsoft.Json.Linq;
using System;
using System.Collections.Generic;
using System.Data;
using System.Data.SqlClient;
using System.Linq;
using System.Threading.Tasks;

namespace ERPServer.DataAccess
{
    /// <summary>
    /// The look-ups and actions that many screens share: vouchers by type, item units, prices,
    /// batches and stock, barcodes, pick-list masters, day end and the data repairs.
    /// Vouchers are RMD_TRNMAIN or TRNMAIN with their lines in TRNPROD; stock is STOCKSUMMARY by batch
    /// (BATCHPRICE_MASTER).
    /// </summary>
    public partial class CommonDal
    {
        /// <summary>
        /// Holds the user's connection details and the helpers that most methods run their SQL
        /// through. It is set once, in the constructor.
        /// </summary>
        private readonly DbConnectionInfo _dbConnectionInfo;

        private const string StockQuery = @"SELECT S.MCODE, M.DESCA, S.WAREHOUSE, P.ID BATCHID, P.BATCHCODE BATCH, MAX(S.BC) BC, SUM(S.INQTY - S.OUTQTY) STOCK,
            P.MRP, P.COSTPRICE PRATE, P.SRATE, P.EXPDATE, P.MFGDATE, MAX(S.SCHEME) SCHEME, MAX(S.SCHEMERATE) SCHEMERATE
            FROM STOCKSUMMARY S INNER JOIN BATCHPRICE_MASTER P ON P.ID = S.BATCHID INNER JOIN MENUITEM M ON M.MCODE = S.MCODE
            LEFT JOIN RMD_WAREHOUSE W ON W.NAME = S.WAREHOUSE
            WHERE S.MCODE = @mcode";
        /// <summary>
        /// Must come after StockQuery and any appended filters. The GROUP BY lists every column of
        /// the SELECT that is not aggregated, and the HAVING drops batches whose summed stock is
        /// zero or less: inflows of 10 and outflows of 10 give 0, and that batch is left out.
        /// getMulitplePriceOfItemBatchWiseINEdit removes this HAVING text by exact string match, so
        /// rewording it changes what that method returns.
        /// </summary>
        private const string StockGroup = " GROUP BY S.MCODE, M.DESCA, S.WAREHOUSE, P.ID, P.BATCHCODE, P.MRP, P.COSTPRICE, P.SRATE, P.EXPDATE, P.MFGDATE HAVING SUM(S.INQTY - S.OUTQTY) > 0";
        private const string ItemQuery = @"SELECT M.MCODE, M.MENUCODE, M.DESCA, M.BARCODE, M.BASEUNIT UNIT, M.RATE_A RATE, M.PRATE_A PRATE, M.MRP, M.GST, M.SUPCODE, M.MGROUP,
            ISNULL((SELECT SUM(S.INQTY - S.OUTQTY) FROM STOCKSUMMARY S WHERE S.MCODE = M.MCODE AND (@warehouse IS NULL OR S.WAREHOUSE = @warehouse)), 0) STOCK
            FROM MENUITEM M WHERE ISNULL(M.DISCONTINUE, 0) = 0";

        public CommonDal(DbConnectionInfo dbConnectionInfo)
        {
            _dbConnectionInfo = dbConnectionInfo;
        }

        /// <summary>
        /// Every answer of this class is shaped this way, and callers tell success from failure by
        /// the status text "ok" or "error", as checkLoginValid does.
        /// </summary>
        private static FunctionResponse Ok(object result) => new FunctionResponse { status = "ok", result = result };

        private static FunctionResponse Error(object result) => new FunctionResponse { status = "error", result = result };

        /// <summary>
        /// Reads one property of a request body of any shape by turning the body into a JToken, and
        /// matches the name without regard to case. A null body, a body that is not a JSON object,
        /// or a missing property gives null. A value that is present is cast to string, so the
        /// number 5 comes back as "5".
        /// </summary>
        private static string Field(object body, string name)
        {
            JToken token = body == null ? null : JToken.FromObject(body);
            return token is JObject o ? (string)o.GetValue(name, StringComparison.OrdinalIgnoreCase) : null;
        }

        /// <summary>The main tables that keep vouchers, as one (VCHRNO, REFBILL, BILLTO, VoucherType).</summary>
        private const string MainRows = "(SELECT VCHRNO, REFBILL, BILLTO, VoucherType FROM RMD_TRNMAIN UNION SELECT VCHRNO, REFBILL, BILLTO, VoucherType FROM TRNMAIN)";

        /// <summary>The voucher's main row and the table that keeps it (RMD_TRNMAIN, else TRNMAIN), or nulls.</summary>
        private static async Task<(string table, IDictionary<string, object> main)> FindMain(SqlConnection con, string vchrno)
        {
            // RMD_TRNMAIN is checked first, so a voucher number kept in both tables is answered
            // from RMD_TRNMAIN. A null result fails the dictionary pattern and moves on to the
            // next table. The table name comes only from this fixed list.
            foreach (string table in new[] { "RMD_TRNMAIN", "TRNMAIN" })
                if (await con.QueryFirstOrDefaultAsync("SELECT * FROM " + table + " WHERE VCHRNO = @vchrno", new { vchrno }) is IDictionary<string, object> main)
                    return (table, main);
            // Two nulls mean the voucher is in neither table. Callers test main, not table.
            return (null, null);
        }

        /// <summary>A voucher's main row and lines, or null.</summary>
        private static async Task<object> ReadVoucher(SqlConnection con, string vchrno)
        {
            // The table name is not needed here, because TRNPROD holds the lines of vouchers from
            // both main tables.
            var (_, main) = await FindMain(con, vchrno);
            if (main == null)
                return null;
            // Lines are read only after a main row is found, so a number that has lines but no
            // main row still answers null.
            var prodList = await con.QueryAsync("SELECT * FROM TRNPROD WHERE VCHRNO = @vchrno", new { vchrno });
            return new { main, prodList };
        }

        /// <summary>
        /// Wraps ReadVoucher for the voucher screens below. A missing voucher becomes an Error that
        /// names the number, not an ok result with null.
        /// </summary>
        private Task<FunctionResponse> Voucher(ConnectingUser user, string vchrno)
        {
            return _dbConnectionInfo.Run(user, async con =>
            {
                var voucher = await ReadVoucher(con, vchrno);
                return voucher == null ? Error("Voucher " + vchrno + " not found") : Ok(voucher);
            });
        }

        /// <summary>
        /// Copies a voucher (main row and lines) from one database to another, unless it is there;
        /// answers whether it was copied.
        /// </summary>
        private static async Task<bool> CopyVoucher(string fromConnection, string toConnection, string vchrno)
        {
            // Uses one connection for each database. FindMain runs its queries on them while they
            // are closed, and Dapper opens and closes a closed connection around each call.
            using (var from = new SqlConnection(fromConnection))
            using (var to = new SqlConnection(toConnection))
            {
                // Checking the target first means a voucher already in either main table there
                // returns false and nothing is written. importSales does not count such a voucher,
                // and syncBranchTransferOut reports it as already synced.
                if ((await FindMain(to, vchrno)).main != null)
                    return false;
                // The main row is written to the table of the same name it was found in, so the
                // target must have that table with the same columns.
                var (table, main) = await FindMain(from, vchrno);
                if (main == null)
                    throw new Exception("Voucher " + vchrno + " not found");
                // The target is opened here because BeginTransaction needs an open connection, and
                // it stays open for the inserts that follow.
                await to.OpenAsync();
                using (var tran = to.BeginTransaction())
                {
                    // The row's own column names serve as both the column list and the parameter
                    // names, so every column read by SELECT * is inserted as it stands.
                    await to.ExecuteAsync(InsertSql(table, main), new DynamicParameters(main), tran);
                    // Lines are read from the source while the target transaction is open. If any
                    // insert throws, the using disposes the transaction without Commit, which also
                    // rolls back the main row.
                    foreach (IDictionary<string, object> line in await from.QueryAsync("SELECT * FROM TRNPROD WHERE VCHRNO = @vchrno", new { vchrno }))
                        await to.ExecuteAsync(InsertSql("TRNPROD", line), new DynamicParameters(line), tran);
                    tran.Commit();
                }
                return true;
            }
        }

        private static string InsertSql(string table, IDictionary<string, object> row)
        {
            return $"INSERT INTO {table} ({string.Join(", ", row.Keys.Select(k => "[" + k + "]"))}) VALUES ({string.Join(", ", row.Keys.Select(k => "@" + k))})";
        }

        // ---- vouchers by type ----

        public Task<FunctionResponse> getItemList(ConnectingUser user, string tableName, string columns, VoucherTypeClass voucherType, dynamic OrderBy = null)
        {
            // The caller's table and column text goes straight into the SQL. The WHERE and ORDER
            // BY come from the DbConnectionInfo helpers for the voucher type and the sort.
            string sql = "SELECT " + columns + " FROM " + tableName + _dbConnectionInfo.generateWhereClause(voucherType) + _dbConnectionInfo.generateOrderByClause(OrderBy);
            return _dbConnectionInfo.getList(user, sql);
        }

        /// <summary>The opening stock of the user's division in the current fiscal year.</summary>
        public Task<FunctionResponse> loadOpeingDataAsync(ConnectingUser user)
        {
            // Filters on the fiscal year and division in the signed-in user's profile, so
            // userProfile and its CompanyInfo must be set.
            return _dbConnectionInfo.Run(user, async con => Ok(await con.QueryAsync(
                "SELECT * FROM OPENINGSTOCK WHERE PhiscalID = @PhiscalID AND DIVISION = @DIVISION",
                new { user.userProfile.CompanyInfo.PhiscalID, DIVISION = user.userProfile.userDivision })));
        }

        public FunctionResponse getVTypeList(ConnectingUser user, int vType)
        {
            return _dbConnectionInfo.RunNow(user, con => Ok(con.Query("SELECT * FROM VOUCHERTYPE WHERE VTYPE = @vType ORDER BY NAME", new { vType })));
        }

        /// <summary>The request's user is signed in and still a user of the company.</summary>
        public bool checkLoginValid(ConnectingUser user)
        {
            // A request without a connection string is refused before any query runs.
            if (user?.userConnectionString == null)
                return false;
            var answer = _dbConnectionInfo.RunNow(user, con => Ok(con.ExecuteScalar<int>("SELECT COUNT(*) FROM USERPROFILES WHERE USERNAME = @user", new { user.user })));
            // The login is valid only for an ok answer with a count above zero. An error status
            // from RunNow gives false.
            return answer.status == "ok" && answer.result > 0;
        }

        // ---- orders, reversals, transfers ----

        /// <summary>
        /// Each item's quantity on the voucher less what the vouchers that reverse it (REFBILL) took back.
        /// </summary>
        public FunctionResponse getTotalQtyWithReverseDelivery(ConnectingUser user, dynamic voucher)
        {
            string vchrno = Field(voucher, "VCHRNO");
            // Lines of the voucher itself count as plus, and lines of every voucher whose REFBILL
            // names it count as minus, summed per item. An order of 10 with two reversals of 3 and
            // 2 gives 10 - 3 - 2 = 5. The LEFT JOIN lets the voucher's own lines through even
            // without a matching main row. Reversal lines are counted only through a main row
            // whose REFBILL is set.
            return _dbConnectionInfo.RunNow(user, con => Ok(con.Query(@"SELECT P.MCODE, SUM(CASE WHEN P.VCHRNO = @vchrno THEN P.QUANTITY ELSE -P.QUANTITY END) QUANTITY
                FROM TRNPROD P LEFT JOIN " + MainRows + @" T ON T.VCHRNO = P.VCHRNO
                WHERE P.VCHRNO = @vchrno OR T.REFBILL = @vchrno GROUP BY P.MCODE", new { vchrno })));
        }

        public FunctionResponse getVoucherForReverseAsync(ConnectingUser user, dynamic voucher)
        {
            // Waits for the same read that the async voucher methods use, so it can return a plain
            // FunctionResponse.
            return Voucher(user, Field(voucher, "VCHRNO")).GetAwaiter().GetResult();
        }

        public Task<FunctionResponse> getInvoiceDataAsync(ConnectingUser user, dynamic voucher)
        {
            return Voucher(user, Field(voucher, "VCHRNO"));
        }

        public Task<FunctionResponse> GetSODetailForSaleInvoice(ConnectingUser user, string voucherNo)
        {
            return Voucher(user, voucherNo);
        }

        public Task<FunctionResponse> getPurchaseOrderForPOCancel(ConnectingUser user, string voucherNo)
        {
            return Voucher(user, voucherNo);
        }

        public Task<FunctionResponse> getSalesVoucherfromCentralServer(ConnectingUser user, string vchrno)
        {
            // A new ConnectingUser that carries only the central connection string makes Voucher
            // read from the central server. No other field of the caller is passed on.
            return Voucher(new ConnectingUser { userConnectionString = user.CentralConnectionString }, vchrno);
        }

        /// <summary>Takes in the sales invoices of the central server that this database lacks.</summary>
        public FunctionResponse importSales(ConnectingUser user)
        {
            try
            {
                IEnumerable<string> vouchers;
                // The voucher numbers are read and materialized with ToList inside the using, so
                // the central connection is closed before any copying starts.
                using (var central = new SqlConnection(user.CentralConnectionString))
                    vouchers = central.Query<string>("SELECT VCHRNO FROM RMD_TRNMAIN WHERE VoucherType = @type", new { type = VoucherTypeEnum.SALESINVOICE.ToString() }).ToList();
                int imported = 0;
                // Each voucher is copied on its own connections and in its own transaction, and a
                // voucher already present here adds nothing to the count. An exception stops the
                // loop: copies made before it stay, and only the message is returned.
                foreach (var vchrno in vouchers)
                    if (CopyVoucher(user.CentralConnectionString, user.userConnectionString, vchrno).GetAwaiter().GetResult())
                        imported++;
                // For example, 12 central invoices of which 9 are already here give "3 sales
                // vouchers imported".
                return Ok(imported + " sales vouchers imported");
            }
            catch (Exception ex)
            {
                return Error(ex.Message);
            }
        }

        /// <summary>Sends a branch transfer-out voucher to the central server.</summary>
        public async Task<FunctionResponse> syncBranchTransferOut(ConnectingUser user, FunctionRequest<sync> syncObj)
        {
            // A missing request, missing data or empty voucher number is refused before any
            // connection is opened.
            if (string.IsNullOrEmpty(syncObj?.data?.VCHRNO))
                return Error("invalid sync object");
            try
            {
                // Copies from the user's database to the central one, the opposite direction to
                // importSales. False means the central server already has the voucher.
                bool copied = await CopyVoucher(user.userConnectionString, user.CentralConnectionString, syncObj.data.VCHRNO);
                return Ok(syncObj.data.VCHRNO + (copied ? " synced" : " already synced"));
            }
            catch (Exception ex)
            {
                return Error(ex.Message);
            }
        }

        /// <summary>The sales orders waiting for delivery, of one party where billTo is given.</summary>
        public Task<FunctionResponse> GetSalesOrderToAssignPD(ConnectingUser user, List<Filter> filters, int currentPage, int maxResultCount, dynamic OrderBy, string billTo)
        {
            // Sales orders are picked out by the number prefix SO, and a null billTo leaves the
            // party filter open. The filters list is serialized to JSON for getPagedList, and no
            // sort is given.
            return _dbConnectionInfo.getPagedList(user, "SELECT VCHRNO, TRNDATE, BILLTO, NETAMNT FROM RMD_TRNMAIN WHERE VCHRNO LIKE 'SO%' AND (@billTo IS NULL OR BILLTO = @billTo)",
                currentPage, maxResultCount, null, JsonConvert.SerializeObject(filters), "VCHRNO", new { billTo });
        }

        /// <summary>The lines of a purchase invoice, with the item names, for barcode printing.</summary>
        public async Task<DataTable> getPIForBarcodePrint(ConnectingUser user, dynamic voucher)
        {
            // Opens its own connection from the user's connection string and returns a DataTable,
            // not a FunctionResponse, so errors reach the caller as exceptions.
            using (var con = new SqlConnection(user.userConnectionString))
            {
                var table = new DataTable();
                // DataTable.Load reads the whole reader. The inner join leaves out lines whose
                // item is not in MENUITEM.
                table.Load(await con.ExecuteReaderAsync(@"SELECT P.MCODE, M.DESCA, P.BATCH, P.BC, P.QUANTITY, M.MRP FROM TRNPROD P INNER JOIN MENUITEM M ON M.MCODE = P.MCODE
                    WHERE P.VCHRNO = @vchrno", new { vchrno = (string)Field(voucher, "VCHRNO") }));
                return table;
            }
        }

        // ---- item units and prices ----

        public FunctionResponse getAltUnitsOfItem(ConnectingUser user, string mcode)
        {
            // Discontinued alternate units are left out, and ISNULL treats an unset flag as
            // active.
            return _dbConnectionInfo.RunNow(user, con => Ok(con.Query("SELECT MCODE, ALTUNIT, CONFACTOR, RATE, ISDEFAULT, BRCODE, BASEUOM FROM MULTIALTUNIT WHERE ISNULL(ISDISCONTINUE, 0) = 0 AND MCODE = @mcode", new { mcode })));
        }

        /// <summary>The base unit and the alternate units.</summary>
        public FunctionResponse getAllUnitsOfItem(ConnectingUser user, string mcode)
        {
            // The base unit comes with factor 1 and ISDEFAULT 1, and an alternate unit marked as
            // default gets 2, which sets it apart from the base row. An item sold in PCS with a
            // default BOX of 12 gives the rows PCS/1/ISDEFAULT 1 and BOX/12/ISDEFAULT 2. UNION ALL
            // keeps every row, even rows that repeat.
            return _dbConnectionInfo.RunNow(user, con => Ok(con.Query(@"SELECT MCODE, BASEUNIT ALTUNIT, 1 CONFACTOR, RATE_A RATE, 1 AS ISDEFAULT, BARCODE BRCODE, BASEUNIT BASEUOM FROM MENUITEM WHERE MCODE = @mcode
                UNION ALL
                SELECT MCODE, ALTUNIT, CONFACTOR, RATE, CASE WHEN ISDEFAULT = 1 THEN 2 ELSE 0 END ISDEFAULT, BRCODE, BASEUOM FROM MULTIALTUNIT WHERE ISNULL(ISDISCONTINUE, 0) = 0 AND MCODE = @mcode", new { mcode })));
        }

        /// <summary>The item's rates and each batch's selling price and MRP.</summary>
        public FunctionResponse GetAllSellingPriceOfItem(ConnectingUser user, string mcode)
        {
            return _dbConnectionInfo.RunNow(user, con =>
            {
                var item = con.QueryFirstOrDefault("SELECT MCODE, RATE_A, RATE_B, MRP FROM MENUITEM WHERE MCODE = @mcode", new { mcode });
                // An unknown item is answered as an error. A known item with no batches is ok,
                // with an empty batch list in ID order.
                if (item == null)
                    return Error("Item " + mcode + " not found");
                return Ok(new { item, batches = con.Query("SELECT BATCHCODE, SRATE, MRP FROM BATCHPRICE_MASTER WHERE MCODE = @mcode ORDER BY ID", new { mcode }) });
            });
        }

        public FunctionResponse getRategroupwiserate(ConnectingUser user, string mcode, string division)
        {
            // A null division gives the rates of every division.
            return _dbConnectionInfo.RunNow(user, con => Ok(con.Query("SELECT RATEGROUPID, MCODE, DIVISION, RATE FROM RATEGROUPRATE WHERE MCODE = @mcode AND (@division IS NULL OR DIVISION = @division)", new { mcode, division })));
        }

        /// <summary>
        /// The customer's active discount on the item (and unit), and what it takes off: a percent
        /// of the amount, or an amount a unit.
        /// </summary>
        public FunctionResponse getItemWiseDiscount(ConnectingUser user, FunctionRequest<ItemDiscountParameter> itemParam)
        {
            var p = itemParam?.data;
            // A missing request or missing data is refused before any query.
            if (p == null)
                return Error("Invalid body");
            return _dbConnectionInfo.RunNow(user, con =>
            {
                // Only active rows (STATUS 1) for the item and customer count. When a unit is
                // given, a row whose UNIT is null matches any unit and a row with a unit must
                // match it exactly; when no unit is given, every row matches. Only the first row
                // returned is used, and no ORDER BY decides which.
                var discount = con.QueryFirstOrDefault<ItemDiscount>(@"SELECT * FROM ITEMDISCOUNT WHERE MCODE = @MCODE AND CUSTID = @CUSTID AND STATUS = 1
                    AND (@UNIT IS NULL OR ISNULL(UNIT, @UNIT) = @UNIT)", new { p.MCODE, p.CUSTID, p.UNIT });
                // No active discount gives ok with DISCOUNT 0, not an error.
                if (discount == null)
                    return Ok(new { DISCOUNT = 0m });
                // The type PERCENT, in any letter case, takes RATEORDIS percent of the amount, so
                // 5 on an amount of 200 gives 10. Any other type is an amount per unit, so 5 with
                // a quantity of 3 gives 15.
                decimal amount = string.Equals(discount.DISCOUNTTYPE, "PERCENT", StringComparison.OrdinalIgnoreCase)
                    ? p.AMOUNT * discount.RATEORDIS / 100
                    : discount.RATEORDIS * (decimal)p.QUANTITY;
                return Ok(new { DISCOUNT = amount, discount });
            });
        }

        /// <summary>The batches in stock in the warehouse (of the barcode where given) with their prices.</summary>
        public FunctionResponse getMulitplePriceOfItemBatchWise(ConnectingUser user, string mcode, string voucherPrefix, string warehouse, string barcode)
        {
            // A null warehouse or a null barcode leaves that filter open.
            return _dbConnectionInfo.RunNow(user, con => Ok(con.Query(StockQuery + " AND (@warehouse IS NULL OR S.WAREHOUSE = @warehouse) AND (@barcode IS NULL OR S.BC = @barcode)" + StockGroup,
                new { mcode, warehouse, barcode })));
        }

        /// <summary>As getMulitplePriceOfItemBatchWise, with what the voucher being edited took counted back in stock.</summary>
        public FunctionResponse getMulitplePriceOfItemBatchWiseINEdit(ConnectingUser user, string mcode, string VCHRNO, string warehouse)
        {
            return _dbConnectionInfo.RunNow(user, con =>
            {
                // The STOCK expression is swapped by exact text replacement so that the quantities
                // on the edited voucher's lines for the same item and batch code are added back. A
                // stock of 4 and a line of 6 on the voucher show the batch with 10. The HAVING is
                // removed because it tests the raw sum, which would drop a batch the voucher used
                // up. Both replacements depend on the exact wording of StockQuery and StockGroup.
                var batches = con.Query(StockQuery.Replace("SUM(S.INQTY - S.OUTQTY) STOCK", "SUM(S.INQTY - S.OUTQTY) + ISNULL((SELECT SUM(L.QUANTITY) FROM TRNPROD L WHERE L.VCHRNO = @VCHRNO AND L.MCODE = S.MCODE AND L.BATCH = P.BATCHCODE), 0) STOCK")
                    + " AND (@warehouse IS NULL OR S.WAREHOUSE = @warehouse)" + StockGroup.Replace("HAVING SUM(S.INQTY - S.OUTQTY) > 0", ""), new { mcode, VCHRNO, warehouse });
                // The positive-stock test runs in memory on the adjusted STOCK, so a batch that is
                // still at zero after adding back is left out.
                return Ok(batches.Where(b => b.STOCK > 0).ToList());
            });
        }

        public Task<FunctionResponse> GetMultiplePriceOfProductPagedList(string MCODE, string PREFIX, ConnectingUser user, int currentPage, int maxResultCount, string sort, string filters)
        {
            // Lists every batch price row of the item, whether or not it has stock.
            return _dbConnectionInfo.getPagedList(user, "SELECT ID, MCODE, BATCHCODE, COSTPRICE PRATE, SRATE, MRP, EXPDATE, MFGDATE FROM BATCHPRICE_MASTER WHERE MCODE = @MCODE",
                currentPage, maxResultCount, sort, filters, "ID", new { MCODE });
        }

        public Task<FunctionResponse> getBatchWiseOPPreviousItemInfo(ConnectingUser user, string mcode, string batchCode)
        {
            return _dbConnectionInfo.Run(user, async con =>
            {
                // Looks the batch up by item and batch code and returns the first match.
                var batch = await con.QueryFirstOrDefaultAsync("SELECT * FROM BATCHPRICE_MASTER WHERE MCODE = @mcode AND BATCHCODE = @batchCode", new { mcode, batchCode });
                return batch == null ? Error("Batch " + batchCode + " of " + mcode + " not found") : Ok(batch);
            });
        }

        // ---- batches and stock ----

        public FunctionResponse getitemstock(ConnectingUser user, string mcode)
        {
            // Sums over all batches for each warehouse without a positive-stock filter, so a
            // warehouse can show zero or a negative number.
            return _dbConnectionInfo.RunNow(user, con => Ok(con.Query("SELECT MCODE, WAREHOUSE, SUM(INQTY - OUTQTY) STOCK FROM STOCKSUMMARY WHERE MCODE = @mcode GROUP BY MCODE, WAREHOUSE", new { mcode })));
        }

        /// <summary>
        /// The batches in stock in the warehouses of the given types (the types come joined by
        /// "','" as one string), or in one warehouse; optionally only those not expired.
        /// </summary>
        public Task<FunctionResponse> getBatchListOfItem(ConnectingUser user, string mcode, string[] warehouses, bool onlynonexpireditem, string warehouse)
        {
            // Each entry may hold several types joined by "','". Splitting them gives a flat list
            // for Dapper's IN @types expansion, so ["Main','Shop"] gives Main and Shop. The
            // warehouses array must not be null, or SelectMany throws.
            var types = warehouses.SelectMany(w => w.Split(new[] { "','" }, StringSplitOptions.None)).ToList();
            // A row passes when its warehouse has one of the types or is the named warehouse. When
            // onlynonexpireditem is false, expiry is ignored. When it is true, only batches with
            // no expiry date, or with one not before the current server time, pass.
            return _dbConnectionInfo.getList(user, StockQuery
                + " AND (W.WarehouseType IN @types OR S.WAREHOUSE = @warehouse) AND (@onlynonexpireditem = 0 OR P.EXPDATE IS NULL OR P.EXPDATE >= GETDATE())" + StockGroup,
                new { mcode, types, warehouse, onlynonexpireditem });
        }

        public Task<FunctionResponse> getProdcutDetailsOfItem(ConnectingUser user, List<ProductDetail> productDetails)
        {
            return _dbConnectionInfo.Run(user, async con =>
            {
                var details = new List<dynamic>();
                // Runs one query for each requested detail and appends the rows in request order.
                // A null BATCH or WAREHOUSE leaves that filter open, and a detail with nothing in
                // stock adds no rows.
                foreach (var p in productDetails)
                    details.AddRange(await con.QueryAsync(StockQuery + " AND (@BATCH IS NULL OR P.BATCHCODE = @BATCH) AND (@WAREHOUSE IS NULL OR S.WAREHOUSE = @WAREHOUSE)" + StockGroup,
                        new { mcode = p.MCODE, p.BATCH, p.WAREHOUSE }));
                return Ok(details);
            });
        }

        /// <summary>The stock changed since the date (all where none is given).</summary>
        public Task<FunctionResponse> GetStocks(ConnectingUser user, DateTime? lastPulledDate)
        {
            // Groups by item, warehouse, batch and barcode. The HAVING on the latest STAMP returns
            // a whole group when any of its rows changed since the date, with its full sum rather
            // than only the change. There is no positive-stock filter, so groups at zero are
            // returned too.
            return _dbConnectionInfo.getList(user,
                "SELECT MCODE, WAREHOUSE, BATCHID, BC, SUM(INQTY - OUTQTY) STOCK, MAX(STAMP) STAMP FROM STOCKSUMMARY GROUP BY MCODE, WAREHOUSE, BATCHID, BC HAVING (@lastPulledDate IS NULL OR MAX(STAMP) >= @lastPulledDate)",
                new { lastPulledDate });
        }

        /// <summary>Whether any voucher line moved the item's batch.</summary>
        public Task<FunctionResponse> CheckStockTransaction(ConnectingUser user, string mcode, string batch)
        {
            // A line with no batch counts as batch N/A, so passing N/A finds those lines.
            return _dbConnectionInfo.Run(user, async con => Ok(await con.ExecuteScalarAsync<int>(
                "SELECT COUNT(*) FROM TRNPROD WHERE MCODE = @mcode AND ISNULL(BATCH, 'N/A') = @batch", new { mcode, batch }) > 0));
        }

        /// <summary>The batches in stock in the division (and branch) with their schemes.</summary>
        public Task<FunctionResponse> SchemeWithBatch(ConnectingUser user, string mcode, string division, string branch)
        {
            // Unlike the other stock queries, this one requires the division: a null division
            // matches no row, while a null branch matches every branch.
            return _dbConnectionInfo.getList(user,
                StockQuery + " AND S.DIVISION = @division AND (@branch IS NULL OR S.BRANCH = @branch)" + StockGroup, new { mcode, division, branch });
        }

        // ---- item pick lists ----

        public Task<FunctionResponse> getMenuItemPagedList(ConnectingUser user, int currentPage, int maxResultCount, string sort, string filters)
        {
            // The null warehouse is needed because ItemQuery refers to @warehouse, and it makes
            // STOCK the total over all warehouses.
            return _dbConnectionInfo.getPagedList(user, ItemQuery, currentPage, maxResultCount, sort, filters, "DESCA", new { warehouse = (string)null });
        }

        /// <summary>
        /// The items of the supplier code pattern with their stock in the warehouse; only those in
        /// stock when showstockqty is 1.
        /// </summary>
        public Task<FunctionResponse> getMenuitemWithStockPagedList(ConnectingUser user, int currentPage, int maxResultCount, string sort, string filters, dynamic OrderBy,
            string loadBarCodeWiseProduct, string supcode, string prefix, int showstockqty, string warehouse, string supplier)
        {
            // ItemQuery is wrapped as a derived table so the STOCK alias can be filtered. supcode
            // is a LIKE pattern tested against the supplier code, with a null code counting as
            // empty, and a null pattern matches no item. With showstockqty 0 every item passes;
            // with any other value only items with stock above zero pass.
            return _dbConnectionInfo.getPagedList(user, "SELECT * FROM (" + ItemQuery + " AND ISNULL(M.SUPCODE, '') LIKE @supcode) AS I WHERE (@showstockqty = 0 OR STOCK > 0)",
                currentPage, maxResultCount, sort, filters, "DESCA", new { supcode, showstockqty, warehouse });
        }

        /// <summary>
        /// Finds the items whose own barcode, unit barcode or stock-row barcode equals the given
        /// one, and joins each to its ItemQuery row. BATCH is filled only for stock-row matches.
        /// UNION drops repeated matches, but an item found through different sources appears once
        /// for each, and discontinued items drop out through ItemQuery's filter.
        /// </summary>
        private static Task<IEnumerable<dynamic>> ItemsOfBarcode(SqlConnection con, string barcode, string warehouse)
        {
            return con.QueryAsync(@"SELECT I.*, B.BATCH, B.BC FROM (" + ItemQuery + @") AS I INNER JOIN (
                SELECT MCODE, NULL BATCH, BARCODE BC FROM MENUITEM WHERE BARCODE = @barcode
                UNION SELECT MCODE, NULL, BRCODE FROM MULTIALTUNIT WHERE BRCODE = @barcode
                UNION SELECT S.MCODE, P.BATCHCODE, S.BC FROM STOCKSUMMARY S INNER JOIN BATCHPRICE_MASTER P ON P.ID = S.BATCHID WHERE S.BC = @barcode) AS B ON B.MCODE = I.MCODE",
                new { barcode, warehouse });
        }

        public Task<FunctionResponse> getMenuitemBarCodeWise(ConnectingUser user, dynamic OrderBy, string barcode, string prefix, int showstockqty, string warehouse)
        {
            // The stock test runs in memory on each row's dynamic STOCK value after the query.
            return _dbConnectionInfo.Run(user, async con => Ok((await ItemsOfBarcode(con, barcode, warehouse)).Where(i => showstockqty == 0 || i.STOCK > 0).ToList()));
        }

        public Task<FunctionResponse> getItemDetailsFromBarcode(ConnectingUser user, string barcode)
        {
            return _dbConnectionInfo.Run(user, async con =>
            {
                // Several rows can match, and only the first, in no set order, is returned. The
                // null warehouse totals stock over all warehouses.
                var item = (await ItemsOfBarcode(con, barcode, null)).FirstOrDefault();
                return item == null ? Error("No item has the barcode " + barcode) : Ok(item);
            });
        }

        public Task<FunctionResponse> getItemDetailFromCode(ConnectingUser user, string mcode, string supcode, string prefix, int showstockqty, string warehouse)
        {
            return _dbConnectionInfo.Run(user, async con =>
            {
                // The supcode LIKE filter still applies to this lookup by code, so an item outside
                // the pattern is answered as not found.
                var item = await con.QueryFirstOrDefaultAsync(ItemQuery + " AND M.MCODE = @mcode AND ISNULL(M.SUPCODE, '') LIKE @supcode", new { mcode, supcode, warehouse });
                return item == null ? Error("Item " + mcode + " not found") : Ok(item);
            });
        }

        /// <summary>The items and batches bought (purchase invoices), from one party where billTo is given.</summary>
        public Task<FunctionResponse> getMenuitemFromProdForReturnPagedList(ConnectingUser user, string billTo, int currentPage, int maxResultCount, string sort, string filters, dynamic OrderBy)
        {
            // The voucher type and the party are tested through the main tables, so lines of a
            // voucher with no main row are not listed.
            return ProdItems(user, "T.VoucherType = 'PURCHASEINVOICE'", billTo, null, currentPage, maxResultCount, sort, filters);
        }

        /// <summary>The items and batches that vouchers moved through the warehouse.</summary>
        public Task<FunctionResponse> getMenuitemFromProdForIssueReturnPagedList(ConnectingUser user, string billTo, string warehouse, int currentPage, int maxResultCount, string sort, string filters, dynamic OrderBy)
        {
            // Filters on the warehouse of each line itself, and billTo narrows the list to one
            // party when given.
            return ProdItems(user, "P.WAREHOUSE = @warehouse", billTo, warehouse, currentPage, maxResultCount, sort, filters);
        }

        private Task<FunctionResponse> ProdItems(ConnectingUser user, string condition, string billTo, string warehouse, int currentPage, int maxResultCount, string sort, string filters)
        {
            // condition is joined into the SQL text. Both callers pass fixed text and keep their
            // values in parameters. Quantities are summed per item and batch over all matching
            // lines.
            return _dbConnectionInfo.getPagedList(user, @"SELECT P.MCODE, M.DESCA, P.BATCH, SUM(P.QUANTITY) QUANTITY FROM TRNPROD P
                INNER JOIN " + MainRows + @" T ON T.VCHRNO = P.VCHRNO INNER JOIN MENUITEM M ON M.MCODE = P.MCODE
                WHERE " + condition + " AND (@billTo IS NULL OR T.BILLTO = @billTo) GROUP BY P.MCODE, M.DESCA, P.BATCH",
                currentPage, maxResultCount, sort, filters, "DESCA", new { billTo, warehouse });
        }

        /// <summary>The items whose columns hold the filter's values (a JSON object of column: value).</summary>
        public Task<FunctionResponse> getItemForPropertySetting(ConnectingUser user, object filter)
        {
            // Each property of the filter object becomes a column name and a value. A nested
            // object or array gives a null value.
            var values = (filter == null ? new JObject() : JObject.FromObject(filter)).Properties()
                .ToDictionary(p => p.Name, p => (object)(p.Value as JValue)?.Value);
            // Column names go into the SQL text, so a name is accepted only when every character
            // is a letter, digit or underscore. Any other name refuses the whole filter.
            if (values.Keys.Any(k => !k.All(c => char.IsLetterOrDigit(c) || c == '_')))
                return Task.FromResult(Error("Invalid filter"));
            // Each name becomes an equality test on the bracketed column with a parameter of the
            // same name: {"MGROUP":"G1","PTYPE":0} gives AND [MGROUP] = @MGROUP AND [PTYPE] =
            // @PTYPE. A null value compares with = NULL, which matches no row. An empty filter
            // lists every active item.
            string where = string.Concat(values.Keys.Select(k => " AND [" + k + "] = @" + k));
            return _dbConnectionInfo.getList(user,
                "SELECT MCODE, DESCA, MGROUP, SUPCODE, PTYPE, BASEUNIT FROM MENUITEM WHERE ISNULL(DISCONTINUE, 0) = 0" + where, new DynamicParameters(values));
        }

        // ---- barcodes ----

        /// <summary>A barcode is free when no item, unit or batch in the warehouse has it.</summary>
        public Task<FunctionResponse> checkBarCode(ConnectingUser user, string barCode, string warehouse)
        {
            return _dbConnectionInfo.Run(user, async con =>
            {
                // Item and unit barcodes are counted across the whole database, while stock-row
                // barcodes are counted only in the warehouse when one is given. The result is the
                // sum of the three counts.
                int used = await con.ExecuteScalarAsync<int>(@"SELECT (SELECT COUNT(*) FROM MENUITEM WHERE BARCODE = @barCode) + (SELECT COUNT(*) FROM MULTIALTUNIT WHERE BRCODE = @barCode)
                    + (SELECT COUNT(*) FROM STOCKSUMMARY WHERE BC = @barCode AND (@warehouse IS NULL OR WAREHOUSE = @warehouse))", new { barCode, warehouse });
                // A barcode in use comes back as an error, and a free one as ok.
                return used > 0 ? Error("Barcode " + barCode + " already exists") : Ok("Barcode " + barCode + " is free");
            });
        }

        /// <summary>Whether any voucher line has the barcode.</summary>
        public Task<FunctionResponse> checkBarCodeTransaction(ConnectingUser user, string barCode)
        {
            return _dbConnectionInfo.Run(user, async con => Ok(await con.ExecuteScalarAsync<int>("SELECT COUNT(*) FROM TRNPROD WHERE BC = @barCode", new { barCode }) > 0));
        }

        /// <summary>The line of the bill that sold the barcode, which a sales return takes back.</summary>
        public Task<FunctionResponse> checkBarcodeForSalesReturn(ConnectingUser user, string barCode, string existingBill)
        {
            return _dbConnectionInfo.Run(user, async con =>
            {
                // Looks only in the named bill, so the same barcode sold on another bill is not
                // found.
                var line = await con.QueryFirstOrDefaultAsync("SELECT * FROM TRNPROD WHERE VCHRNO = @existingBill AND BC = @barCode", new { barCode, existingBill });
                return line == null ? Error("Barcode " + barCode + " is not in bill " + existingBill) : Ok(line);
            });
        }

        // ---- pick-list masters ----

        public FunctionResponse gettransactionmodes(ConnectingUser user)
        {
            return _dbConnectionInfo.RunNow(user, con => Ok(con.Query("SELECT * FROM TRANSACTIONMODE")));
        }

        /// <summary>
        /// Shared by the plain and the paged payment-mode lists, so both filter on the same mode
        /// name.
        /// </summary>
        private const string PaymentModeQuery = "SELECT PAYMENTMODENAME, ACID, ACNAME FROM PAYMENTMODE WHERE PAYMENTMODENAME = @paymentmodename";

        public FunctionResponse getPaymentModeAccountList(ConnectingUser user, string paymentmodename)
        {
            return _dbConnectionInfo.RunNow(user, con => Ok(con.Query(PaymentModeQuery, new { paymentmodename })));
        }

        public Task<FunctionResponse> getpaymentmodepagedlist(ConnectingUser user, string paymentmodename, int currentPage, int maxResultCount, string sort, string filters)
        {
            return _dbConnectionInfo.getPagedList(user, PaymentModeQuery, currentPage, maxResultCount, sort, filters, "ACNAME", new { paymentmodename });
        }

        /// <summary>The branches under the branch of the user's division.</summary>
        public FunctionResponse getChildbranches(ConnectingUser user)
        {
            // Finds the parent branches through the user's division. A division kept on several
            // branches returns the child branches of all of them.
            return _dbConnectionInfo.RunNow(user, con => Ok(con.Query<Models.Branch>("SELECT * FROM BRANCH WHERE PARENTBRANCHID IN (SELECT BRANCHID FROM BRANCH WHERE DIVISION = @division)",
                new { division = user.userProfile.userDivision })));
        }

        public FunctionResponse getActivePCLList(ConnectingUser user)
        {
            return _dbConnectionInfo.RunNow(user, con => Ok(con.Query("SELECT * FROM PCL WHERE STATUS = 1")));
        }

        public FunctionResponse getActiveSalesAreaList(ConnectingUser user)
        {
            // Passing a null type code lists every active sales area.
            return getTypeWiseActiveSalesAreaList(user, null);
        }

        public FunctionResponse getTypeWiseActiveSalesAreaList(ConnectingUser user, string typecode)
        {
            return _dbConnectionInfo.RunNow(user, con => Ok(con.Query("SELECT * FROM SALESAREA WHERE STATUS = 1 AND (@typecode IS NULL OR SalesAreaTypeCode = @typecode)", new { typecode })));
        }

        public FunctionResponse getActiveSalesAreaTypeList(ConnectingUser user)
        {
            return _dbConnectionInfo.RunNow(user, con => Ok(con.Query<SalesAreaTypeDto>("SELECT * FROM SALESAREATYPE WHERE STATUS = 1")));
        }

        public Task<FunctionResponse> getTransporterMaster(ConnectingUser user, string tableName)
        {
            // The caller names the table, and the rows are ordered by its NAME column, so the
            // table must have one.
            return _dbConnectionInfo.getList(user, "SELECT * FROM " + tableName + " ORDER BY NAME");
        }

        /// <summary>Whether any transporter is kept.</summary>
        public Task<FunctionResponse> checkTransport(ConnectingUser user)
        {
            return _dbConnectionInfo.Run(user, async con => Ok(await con.ExecuteScalarAsync<int>("SELECT COUNT(*) FROM Transporter_Master") > 0));
        }

        // ---- day end and repairs ----

        /// <summary>Closes the day for the user's division; a day already closed, or one before it, is refused.</summary>
        public Task<FunctionResponse> DoDayEnd(ConnectingUser user, DateTime balDate)
        {
            return _dbConnectionInfo.Run(user, async con =>
            {
                string division = user.userProfile.userDivision;
                // Any day end of the division on or after the date refuses it. The time part is
                // dropped, so 15:30 on a day checks that day's date, and closing a later day first
                // blocks every earlier one.
                if (await con.ExecuteScalarAsync<int>("SELECT COUNT(*) FROM DAYEND WHERE DIVISION = @division AND BALDATE >= @balDate", new { division, balDate = balDate.Date }) > 0)
                    return Error("Day end of " + balDate.ToString("yyyy-MM-dd") + " is already done");
                // Records the date, division, fiscal year, user and server time of the closing.
                await con.ExecuteAsync("INSERT INTO DAYEND (BALDATE, DIVISION, PhiscalID, USERNAME, STAMP) VALUES (@balDate, @division, @PhiscalID, @user, GETDATE())",
                    new { balDate = balDate.Date, division, user.userProfile.CompanyInfo.PhiscalID, user.user });
                return Ok("Day end of " + balDate.ToString("yyyy-MM-dd") + " done");
            });
        }

        /// <summary>Gives the lines of the prefix's vouchers that lack a batch the batch "N/A".</summary>
        public Task<FunctionResponse> fixBatchError(ConnectingUser user, string prefix)
        {
            // ISNULL makes null and empty batches match alike. The prefix starts a LIKE pattern,
            // so SA matches SA1 and SAL, and any % or _ in it act as wildcards. The answer is the
            // number of lines changed.
            return _dbConnectionInfo.Run(user, async con => Ok(await con.ExecuteAsync(
                "UPDATE TRNPROD SET BATCH = 'N/A' WHERE ISNULL(BATCH, '') = '' AND VCHRNO LIKE @prefix + '%'", new { prefix }) + " lines fixed"));
        }

        /// <summary>Keeps each batch's barcodes as a JSON list in BATCHPRICE_MASTER.BARCODEDETAIL.</summary>
        public Task<FunctionResponse> convertBarCodeDetailtoJson(ConnectingUser user)
        {
            return _dbConnectionInfo.Run(user, async con =>
            {
                // Takes only non-empty barcodes, distinct per batch and sorted, so each batch's
                // JSON list is in barcode order without repeats.
                var barcodes = await con.QueryAsync<(int BATCHID, string BC)>("SELECT DISTINCT BATCHID, BC FROM STOCKSUMMARY WHERE ISNULL(BC, '') <> '' ORDER BY BATCHID, BC");
                int count = 0;
                // Runs one UPDATE per batch, and a batch with no barcodes keeps its old value.
                // Batch 7 with barcodes A1 and B2 gets ["A1","B2"]. The count is of rows updated,
                // so a BATCHID missing from BATCHPRICE_MASTER adds nothing.
                foreach (var batch in barcodes.GroupBy(b => b.BATCHID))
                    count += await con.ExecuteAsync("UPDATE BATCHPRICE_MASTER SET BARCODEDETAIL = @json WHERE ID = @id", new { json = JsonConvert.SerializeObject(batch.Select(b => b.BC)), id = batch.Key });
                return Ok(count + " batches converted");
            });
        }

        /// <summary>Keeps each item's barcodes (its own and its units') as a JSON list in MENUITEM.BARCODEDETAIL.</summary>
        public Task<FunctionResponse> convertItemBarCodeDetailtoJson(ConnectingUser user)
        {
            return _dbConnectionInfo.Run(user, async con =>
            {
                // UNION drops a barcode kept both on the item and on a unit, and ORDER BY 1, 2
                // sorts by item and then barcode. Dapper fills the tuple by position, so the
                // BARCODE column goes to BC.
                var barcodes = await con.QueryAsync<(string MCODE, string BC)>(@"SELECT MCODE, BARCODE FROM MENUITEM WHERE ISNULL(BARCODE, '') <> ''
                    UNION SELECT MCODE, BRCODE FROM MULTIALTUNIT WHERE ISNULL(BRCODE, '') <> '' ORDER BY 1, 2");
                int count = 0;
                // Items without any barcode keep their old BARCODEDETAIL.
                foreach (var item in barcodes.GroupBy(b => b.MCODE))
                    count += await con.ExecuteAsync("UPDATE MENUITEM SET BARCODEDETAIL = @json WHERE MCODE = @mcode", new { json = JsonConvert.SerializeObject(item.Select(b => b.BC)), mcode = item.Key });
                return Ok(count + " items converted");
            });
        }

        /// <summary>Gives the repack lines (RP vouchers) that moved no stock their quantity as the quantity out.</summary>
        public Task<FunctionResponse> fixRepackError(ConnectingUser user)
        {
            // Repack lines are picked out by the RP prefix. Only lines with neither RealQty nor
            // REALQTY_IN set are changed, and the answer is the number of lines changed.
            return _dbConnectionInfo.Run(user, async con => Ok(await con.ExecuteAsync(
                "UPDATE TRNPROD SET RealQty = QUANTITY WHERE VCHRNO LIKE 'RP%' AND ISNULL(RealQty, 0) = 0 AND ISNULL(REALQTY_IN, 0) = 0") + " lines fixed"));
        }
    }
}
