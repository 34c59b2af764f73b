/*
 * Gathers many small look-ups and actions over one database, most of them a fixed SQL string run
 * through DbConnectionInfo. List reads go through Rows or getPagedList, single values and checks
 * go through Run with Ok and Error shaping the response, and a few synchronous actions use RunNow.
 * Writes that replace or insert several rows (MSS products, SAP transactions) wrap them in one
 * transaction on an explicitly opened connection. The customer checks and freeStockCalculation
 * compute their answers from sums and counts over TRNMAIN, TRNPROD and SO_REMAINING_STOCK, and two
 * shared base queries keep the hierarchy and MSS reads on the same column sets.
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
    /// Common look-ups and actions: schemes (SCHEME_MASTER), customer checks before billing
    /// (RMD_ACLIST, TRNMAIN), trade channels (CHANNEL: ChannelType "Channel", "TradeType" and
    /// "OutletType" under ParentChannelCode), the sales hierarchy and its customers
    /// (SALESHIERARCHY_MASTER, SALESHIERARCHY_ACLIST: SOCODE the officer's ID), MSS lists (MSS_MASTER,
    /// MSS_PRODUCT), stock held by sales orders (SO_REMAINING_STOCK), the day close (DAYCLOSE), the
    /// exports, the price master (PRICE_MASTER) and SAP transactions (SAP_TRANSACTION_DETAILS).
    /// </summary>
    public partial class CommonDal
    {
        /// <summary>
        /// Shorthand for getList, used by the plain list reads below; param carries the SQL
        /// parameters, if any.
        /// </summary>
        private Task<FunctionResponse> Rows(ConnectingUser user, string sql, object param = null)
        {
            return _dbConnectionInfo.getList(user, sql, param);
        }

        public Task<FunctionResponse> getSchemeNumberPagedList(ConnectingUser user, int currentPage, int maxResultCount, string sort, string filters)
        {
            // SCHEMENO is passed as getPagedList's column argument; paging, sort and filters come
            // from the caller.
            return _dbConnectionInfo.getPagedList(user, "SELECT SCHEMENO, SCHEMEDESCRIPTION, FROMDATE, TODATE, STATUS FROM SCHEME_MASTER",
                currentPage, maxResultCount, sort, filters, "SCHEMENO");
        }

        // ---- customer checks before billing ----

        /// <summary>The account, "error" when it is unknown or inactive.</summary>
        public Task<FunctionResponse> checkCustomerStatus(ConnectingUser user, string TRNAC)
        {
            return _dbConnectionInfo.Run(user, async con =>
            {
                var account = await con.QueryFirstOrDefaultAsync("SELECT ACID, ACNAME, ISACTIVE FROM RMD_ACLIST WHERE ACID = @TRNAC", new { TRNAC });
                if (account == null)
                    return Error("Customer " + TRNAC + " not found");
                // Only a boolean true in ISACTIVE counts as active; false or NULL gives the
                // inactive error, naming the account.
                return Equals(account.ISACTIVE, true) ? Ok(account) : Error("Customer " + account.ACNAME + " is inactive");
            });
        }

        /// <summary>What the customer has been billed (sales invoices, TI) plus the amount of this bill.</summary>
        public Task<FunctionResponse> getNetAmountCustomerWise(ConnectingUser user, string BILLTO, decimal NETAMNT)
        {
            // Example: past TI bills totalling 1500 plus a NETAMNT of 200 give 1700; with no past
            // bills, ISNULL makes the sum 0 and the result is just NETAMNT.
            return _dbConnectionInfo.Run(user, async con => Ok(NETAMNT + await con.ExecuteScalarAsync<decimal>(
                "SELECT ISNULL(SUM(NETAMNT), 0) FROM TRNMAIN WHERE BILLTO = @BILLTO AND VCHRNO LIKE 'TI%'", new { BILLTO })));
        }

        /// <summary>Whether a bill names the order as REFORDBILL.</summary>
        public Task<FunctionResponse> checkOrderSalesStatus(ConnectingUser user, string vchrno)
        {
            // result is a bool, true as soon as any voucher names vchrno in REFORDBILL.
            return _dbConnectionInfo.Run(user, async con => Ok(await con.ExecuteScalarAsync<int>(
                "SELECT COUNT(*) FROM TRNMAIN WHERE REFORDBILL = @vchrno", new { vchrno }) > 0));
        }

        // ---- trade channels ----

        public Task<FunctionResponse> getTradeChannel(ConnectingUser user)
        {
            // Top level of the trade tree: rows typed "Channel", with code and name only.
            return Rows(user, "SELECT ChannelCode, ChannelName FROM CHANNEL WHERE ChannelType = 'Channel' ORDER BY ChannelName");
        }

        public Task<FunctionResponse> getTradeType(ConnectingUser user, string channelParentCode)
        {
            // Second level: TradeType rows whose ParentChannelCode is the given channel.
            return Rows(user, "SELECT ChannelCode, ChannelName FROM CHANNEL WHERE ChannelType = 'TradeType' AND ParentChannelCode = @channelParentCode ORDER BY ChannelName", new { channelParentCode });
        }

        public Task<FunctionResponse> getOutletType(ConnectingUser user, string channelParentCode)
        {
            // Third level: OutletType rows under the given parent, mirroring getTradeType.
            return Rows(user, "SELECT ChannelCode, ChannelName FROM CHANNEL WHERE ChannelType = 'OutletType' AND ParentChannelCode = @channelParentCode ORDER BY ChannelName", new { channelParentCode });
        }

        public Task<FunctionResponse> getTradeId(ConnectingUser user)
        {
            // Every TradeType code across all parents, returned under the column name TRADEID.
            return Rows(user, "SELECT ChannelCode TRADEID FROM CHANNEL WHERE ChannelType = 'TradeType' ORDER BY ChannelCode");
        }

        public Task<FunctionResponse> getTradeName(ConnectingUser user, string tradeid)
        {
            return _dbConnectionInfo.Run(user, async con =>
            {
                // ExecuteScalarAsync returns the first column of the first row, or null when no
                // row matches, and null becomes the not-found error.
                string name = await con.ExecuteScalarAsync<string>("SELECT ChannelName FROM CHANNEL WHERE ChannelType = 'TradeType' AND ChannelCode = @tradeid", new { tradeid });
                return name == null ? Error("Trade " + tradeid + " not found") : Ok(name);
            });
        }

        // ---- sales hierarchy ----

        private const string HierarchyQuery = "SELECT H.ID, H.CODE, H.NAME, H.TYPE, H.PARENT, H.EMAIL, H.STATUS FROM SALESHIERARCHY_MASTER H";

        public Task<FunctionResponse> getSalesHierarchyMaster(ConnectingUser user)
        {
            // Returns the whole hierarchy ordered by ID, with no status filter.
            return Rows(user, HierarchyQuery + " ORDER BY H.ID");
        }

        /// <summary>The body is a row, edited by its ID.</summary>
        public Task<FunctionResponse> updateSalesHierarchy(ConnectingUser user, object param)
        {
            // The body is converted to a JObject and handed to UpdateInDatabase with ID as the key
            // column.
            return _dbConnectionInfo.UpdateInDatabase(user, JObject.FromObject(param), "SALESHIERARCHY_MASTER", "ID", "Sales hierarchy");
        }

        /// <summary>The officer that a customer is mapped to.</summary>
        public Task<FunctionResponse> getSalesOfficer(ConnectingUser user, string acid)
        {
            // S.SOCODE joins to H.ID, so each mapping row of the customer yields its officer; an
            // unmapped customer gives an empty list.
            return Rows(user, HierarchyQuery + " INNER JOIN SALESHIERARCHY_ACLIST S ON S.SOCODE = H.ID WHERE S.ACID = @acid", new { acid });
        }

        /// <summary>The rows of a type under a parent (PARENT holds the parent's CODE).</summary>
        public Task<FunctionResponse> getTerritoryManager(ConnectingUser user, string type, string PARENT)
        {
            // PARENT is matched exactly as sent, and the rows are sorted by name.
            return Rows(user, HierarchyQuery + " WHERE H.TYPE = @type AND H.PARENT = @PARENT ORDER BY H.NAME", new { type, PARENT });
        }

        /// <summary>The stockists mapped to an officer.</summary>
        public Task<FunctionResponse> getStockiestData(ConnectingUser user, string SOCODE)
        {
            // Joins the officer's mappings to the accounts and keeps only those flagged ISSTOCKIST
            // = 1.
            return Rows(user, @"SELECT A.ACID, A.ACNAME, A.ADDRESS, A.MOBILE FROM SALESHIERARCHY_ACLIST S INNER JOIN RMD_ACLIST A ON A.ACID = S.ACID
                WHERE S.SOCODE = @SOCODE AND A.ISSTOCKIST = 1 ORDER BY A.ACNAME", new { SOCODE });
        }

        // ---- MSS lists ----

        private const string MssQuery = "SELECT MSS_ID, NAME, STATUS FROM MSS_MASTER";

        public Task<FunctionResponse> getActiveMSS(ConnectingUser user)
        {
            // Only rows with STATUS 1 are returned; a NULL status is left out here.
            return Rows(user, MssQuery + " WHERE STATUS = 1 ORDER BY NAME");
        }

        public Task<FunctionResponse> getActiveInactiveMSS(ConnectingUser user)
        {
            return Rows(user, MssQuery + " ORDER BY NAME");
        }

        public Task<FunctionResponse> getInActiveMSSPagedList(ConnectingUser user, PagedQueryRequestDto query)
        {
            // A NULL STATUS counts as inactive here, the opposite of the rule in the category
            // lists.
            return _dbConnectionInfo.getPagedList(user, MssQuery + " WHERE ISNULL(STATUS, 0) = 0", query.currentPage, query.maxResultCount, query.sort, query.filters, "NAME");
        }

        /// <summary>Body { MSS_ID, items: [{ MCODE }] }: the MSS's products become the items.</summary>
        public Task<FunctionResponse> SaveproducToMSS(ConnectingUser user, object param)
        {
            var body = JObject.FromObject(param);
            string mssId = (string)body["MSS_ID"];
            // A missing items array gives an empty list, and an entry without MCODE becomes null;
            // all of this is parsed before any connection is used.
            var items = (body["items"] as JArray ?? new JArray()).Select(i => (string)i["MCODE"]).ToList();
            return _dbConnectionInfo.Run(user, async con =>
            {
                // The MSS must exist; otherwise the method returns before anything is deleted.
                if (await con.ExecuteScalarAsync<int>("SELECT COUNT(*) FROM MSS_MASTER WHERE MSS_ID = @mssId", new { mssId }) == 0)
                    return Error("MSS " + mssId + " not found");
                // The explicit open is needed so the transaction can begin on this connection.
                await con.OpenAsync();
                using (var tran = con.BeginTransaction())
                {
                    // Example: items [M1, M2] delete every existing product of the MSS, insert two
                    // rows and report "2 products saved"; an empty items list clears the MSS.
                    await con.ExecuteAsync("DELETE FROM MSS_PRODUCT WHERE MSS_ID = @mssId", new { mssId }, tran);
                    await con.ExecuteAsync("INSERT INTO MSS_PRODUCT (MSS_ID, MCODE) VALUES (@mssId, @mcode)", items.Select(mcode => new { mssId, mcode }), tran);
                    // If an exception occurs before Commit, disposing the transaction undoes the
                    // delete.
                    tran.Commit();
                }
                return Ok(items.Count + " products saved to MSS " + mssId);
            });
        }

        // ---- stock held by sales orders ----

        public Task<FunctionResponse> getRemainingSOStockList(ConnectingUser user, string mcode)
        {
            // Returns every order line holding this item, ordered by voucher number.
            return Rows(user, "SELECT VCHRNO, MCODE, QUANTITY, NOTIFIED FROM SO_REMAINING_STOCK WHERE MCODE = @mcode ORDER BY VCHRNO", new { mcode });
        }

        /// <summary>Marks the order's line of the item notified.</summary>
        public Task<FunctionResponse> SendStockNotification(ConnectingUser user, string mcode, string vchrno)
        {
            // Zero updated rows means that order has no line for the item, which is reported as an
            // error.
            return _dbConnectionInfo.Run(user, async con =>
                await con.ExecuteAsync("UPDATE SO_REMAINING_STOCK SET NOTIFIED = 1 WHERE MCODE = @mcode AND VCHRNO = @vchrno", new { mcode, vchrno }) == 0
                    ? Error("No remaining stock of " + mcode + " on " + vchrno)
                    : Ok("Stock notification sent for " + vchrno));
        }

        public Task<FunctionResponse> deleteSOstockFromRemStockList(ConnectingUser user, string mcode)
        {
            return _dbConnectionInfo.Run(user, async con =>
            {
                // Removes the item's lines from every order at once and reports how many were
                // removed.
                int rows = await con.ExecuteAsync("DELETE FROM SO_REMAINING_STOCK WHERE MCODE = @mcode", new { mcode });
                return rows == 0 ? Error("No remaining stock of " + mcode) : Ok(rows + " lines removed");
            });
        }

        /// <summary>The item's stock less what its open sales-order lines hold.</summary>
        public FunctionResponse freeStockCalculation(ConnectingUser user, string mcode, string batch, double qty, double rate, double amount, string unit, string prefix, string vchrno)
        {
            return _dbConnectionInfo.RunNow(user, con =>
            {
                // Stock is the sum over all TRNPROD rows of the item of REALQTY_IN less RealQty,
                // with NULLs counted as 0.
                decimal stock = con.ExecuteScalar<decimal>("SELECT ISNULL(SUM(ISNULL(REALQTY_IN, 0) - ISNULL(RealQty, 0)), 0) FROM TRNPROD WHERE MCODE = @mcode", new { mcode });
                decimal held = con.ExecuteScalar<decimal>("SELECT ISNULL(SUM(QUANTITY), 0) FROM SO_REMAINING_STOCK WHERE MCODE = @mcode", new { mcode });
                // Example: 100 in and 30 out give STOCK 70; with 25 held on orders, FREESTOCK is
                // 45. FREESTOCK goes negative when orders hold more than the stock.
                return Ok(new { MCODE = mcode, STOCK = stock, SOQTY = held, FREESTOCK = stock - held });
            });
        }

        /// <summary>Records today's close of the user's division (once a day).</summary>
        public FunctionResponse dayClose(ConnectingUser user)
        {
            string division = user.userProfile?.userDivision;
            // Uses the server's local date without a time part; the division comes from the user's
            // profile.
            DateTime today = DateTime.Today;
            return _dbConnectionInfo.RunNow(user, con =>
            {
                // IF NOT EXISTS makes a second close for the same division and day insert nothing,
                // yet the same Ok message comes back.
                con.Execute(@"IF NOT EXISTS (SELECT 1 FROM DAYCLOSE WHERE DIVISION = @division AND CLOSEDATE = @today)
                    INSERT INTO DAYCLOSE (DIVISION, CLOSEDATE, USERNAME) VALUES (@division, @today, @user)", new { division, today, user.user });
                return Ok("Day closed for " + division + " on " + today.ToString("yyyy-MM-dd"));
            });
        }

        // ---- exports, price master, SAP transactions, vouchers ----

        public Task<FunctionResponse> getUserProfileForExcel(ConnectingUser user)
        {
            // The rows are passed to getDataSet under the name Users.
            return _dbConnectionInfo.getDataSet(user, "Users", "SELECT USERNAME, ROLE, DIVISION, WAREHOUSE, SALESHIERARCHYNAME FROM USERPROFILES ORDER BY USERNAME");
        }

        public Task<FunctionResponse> distributorExport(ConnectingUser user)
        {
            // Only accounts with ORG_TYPE 'distributor' are exported, under the name Distributors.
            return _dbConnectionInfo.getDataSet(user, "Distributors", "SELECT ACID, ACNAME, ADDRESS, MOBILE, EMAIL, VATNO FROM RMD_ACLIST WHERE ORG_TYPE = 'distributor' ORDER BY ACNAME");
        }

        public Task<FunctionResponse> getPriceMaster(ConnectingUser user, string MCODE)
        {
            // Returns all columns of the item's price rows, ordered by ID.
            return Rows(user, "SELECT * FROM PRICE_MASTER WHERE MCODE = @MCODE ORDER BY ID", new { MCODE });
        }

        public FunctionResponse saveFtpsTransactionDal(ConnectingUser user, List<SAP_Transaction_Details> items)
        {
            return _dbConnectionInfo.RunNow(user, con =>
            {
                // The connection is opened explicitly because BeginTransaction requires an open
                // connection.
                con.Open();
                using (var tran = con.BeginTransaction())
                {
                    foreach (var item in items)
                        con.Execute(_dbConnectionInfo.getInsertStringsTyped(item, "SAP_TRANSACTION_DETAILS"), item, tran);
                    // All items are committed together, and a failure on any one of them rolls
                    // back the rest when the transaction is disposed; an empty list commits
                    // nothing and reports 0.
                    tran.Commit();
                }
                return Ok(items.Count + " SAP transactions saved");
            });
        }

        public Task<FunctionResponse> viewVoucherAsync(ConnectingUser user, dynamic voucher)
        {
            // Reads VCHRNO from the dynamic body and passes it to Voucher.
            return Voucher(user, Field(voucher, "VCHRNO"));
        }
    }
}
