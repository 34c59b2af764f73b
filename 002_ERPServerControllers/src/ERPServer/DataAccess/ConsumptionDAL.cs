/*
 * Serves the consumption entry screen and the item price-change screen against the company
 * database. Each public method does its work through DbConnectionInfo (Run, getList or
 * getPagedList), and the methods that take a body read its fields with VoucherStore.Data. Saving a
 * whole entry goes to VoucherStore.Save and reading one goes to VoucherStore.Read, each given the
 * header and line queries or tables; Save also gets the CN prefix. The date check and the
 * date-range list compare calendar days only. The price form finds an item by either of its codes
 * and writes RATE_A and MRP back to MENUITEM.
 */
using Dapper;
using ImsPosLibraryCore.Models;
using System;
using System.Threading.Tasks;

namespace ERPServer.DataAccess
{
    /// <summary>
    /// Consumption entries (CONSUMPTIONMAIN and its lines CONSUMPTIONPROD, numbers "CN..."), and
    /// the items, their prices and the branches that the entry and price-change forms list.
    /// </summary>
    public class ConsumptionDAL
    {
        /// <summary>
        /// Header columns shared by the full list, the date-range list and the lookup by number.
        /// </summary>
        private const string ConsumptionQuery = "SELECT [VCHRNO], [DIVISION], [PhiscalID], [TRNDATE], [WAREHOUSE], [REMARKS] FROM [dbo].[CONSUMPTIONMAIN]";
        /// <summary>
        /// The same columns serve the paged price list and the single-item lookup, so both screens
        /// see the same fields.
        /// </summary>
        private const string ItemPriceQuery = "SELECT [MCODE], [MENUCODE], [DESCA], [RATE_A], [MRP] FROM [dbo].[MENUITEM]";
        private readonly DbConnectionInfo _dbConnectionInfo;

        public ConsumptionDAL(DbConnectionInfo dbConnectionInfo)
        {
            _dbConnectionInfo = dbConnectionInfo;
        }

        /// <summary>
        /// Whether the body's TRNDATE falls in the company's fiscal year: result2 is true, else an error.
        /// </summary>
        public Task<FunctionResponse> CheckConsumptionDate(ConnectingUser conUser, object param)
        {
            return _dbConnectionInfo.Run(conUser, async con =>
            {
                // The time of day is dropped here, and the fiscal-year bounds are cast to DATE, so
                // any time on the first or last day counts as inside.
                DateTime date = (DateTime)VoucherStore.Data(param)["TRNDATE"];
                // The join to COMPANY limits the check to the fiscal year that the company row
                // points to, not every row of PhiscalYear.
                int years = await con.ExecuteScalarAsync<int>("SELECT COUNT(*) FROM [dbo].[PhiscalYear] P JOIN [dbo].[COMPANY] C ON C.[PhiscalID] = P.[PhiscalID] WHERE CAST(P.[BeginDate] AS DATE) <= @date AND CAST(P.[EndDate] AS DATE) >= @date", new { date = date.Date });
                if (years == 0)
                    return new FunctionResponse { status = "error", result = "The date is outside the fiscal year" };
                // result2 carries the true flag; the error case leaves it unset.
                return new FunctionResponse { status = "ok", result = "Date is valid", result2 = true };
            });
        }

        /// <summary>
        /// The entries dated from the body's FROMDATE to TODATE, both days included, in result2.
        /// </summary>
        public Task<FunctionResponse> GetConsumptionList(ConnectingUser conUser, object param)
        {
            return _dbConnectionInfo.Run(conUser, async con =>
            {
                var data = VoucherStore.Data(param);
                // Both bounds are cut to whole days and both comparisons are inclusive, so equal
                // FROMDATE and TODATE list that one day's entries.
                var range = new { from = ((DateTime)data["FROMDATE"]).Date, to = ((DateTime)data["TODATE"]).Date };
                var entries = await con.QueryAsync(ConsumptionQuery + " WHERE CAST([TRNDATE] AS DATE) >= @from AND CAST([TRNDATE] AS DATE) <= @to ORDER BY [TRNDATE], [VCHRNO]", range);
                // The entries go in result2, while result is just "ok".
                return new FunctionResponse { status = "ok", result = "ok", result2 = entries };
            });
        }

        public Task<FunctionResponse> SaveConsumption(ConnectingUser conUser, object param)
        {
            // VoucherStore.Save is given this class's DbConnectionInfo and the connection, the
            // header and line tables, the CN prefix and the name used in its messages.
            return _dbConnectionInfo.Run(conUser, con => VoucherStore.Save(_dbConnectionInfo, con, VoucherStore.Data(param), "[dbo].[CONSUMPTIONMAIN]", "[dbo].[CONSUMPTIONPROD]", "CN", "Consumption"));
        }

        public Task<FunctionResponse> getConsumptionFromID(ConnectingUser conUser, object queryObj)
        {
            // The LEFT JOIN keeps lines whose MCODE has no MENUITEM row, with a null DESCA.
            return _dbConnectionInfo.Run(conUser, con => VoucherStore.Read(con, ConsumptionQuery + " WHERE [VCHRNO] = @VCHRNO",
                "SELECT P.[MCODE], M.[DESCA], P.[QUANTITY], P.[UNIT], P.[RATE], P.[AMOUNT] FROM [dbo].[CONSUMPTIONPROD] P LEFT JOIN [dbo].[MENUITEM] M ON M.[MCODE] = P.[MCODE] WHERE P.[VCHRNO] = @VCHRNO",
                new { VCHRNO = (string)VoucherStore.Data(queryObj)["VCHRNO"] }, "Consumption not found"));
        }

        public Task<FunctionResponse> getAllConsumption(ConnectingUser conUser)
        {
            // Newest entries come first, and the entry number orders entries dated the same.
            return _dbConnectionInfo.getList(conUser, ConsumptionQuery + " ORDER BY [TRNDATE] DESC, [VCHRNO]");
        }

        public Task<FunctionResponse> getAllMcodeNAME(ConnectingUser conUser)
        {
            return _dbConnectionInfo.getList(conUser, "SELECT [MCODE], [DESCA] FROM [dbo].[MENUITEM] ORDER BY [DESCA]");
        }

        public Task<FunctionResponse> getAllMenuItemPaged(ConnectingUser conUser, int currentPage, int maxResultCount, string sort, string filters)
        {
            return _dbConnectionInfo.getPagedList(conUser, "SELECT [MCODE], [MENUCODE], [DESCA] FROM [dbo].[MENUITEM]", currentPage, maxResultCount, sort, filters, "DESCA");
        }

        public Task<FunctionResponse> getAllMenuItemPricePaged(ConnectingUser conUser, int currentPage, int maxResultCount, string sort, string filters)
        {
            return _dbConnectionInfo.getPagedList(conUser, ItemPriceQuery, currentPage, maxResultCount, sort, filters, "DESCA");
        }

        public Task<FunctionResponse> getAllBranchListPaged(ConnectingUser conUser, int currentPage, int maxResultCount, string sort, string filters)
        {
            return _dbConnectionInfo.getPagedList(conUser, "SELECT [BRANCHID], [NAME], [DIVISION], [TYPE], [BRANCH], [COMNAME], [COMADD], [REMARKS], [PARENTBRANCHID] FROM [dbo].[BRANCH]", currentPage, maxResultCount, sort, filters, "NAME");
        }

        /// <summary>
        /// The item, by its code (MCODE) or its menu code, with its prices.
        /// </summary>
        public Task<FunctionResponse> getItemDetailForPriceChange(ConnectingUser conUser, string menuCode, string mCode)
        {
            return _dbConnectionInfo.Run(conUser, async con =>
            {
                // A match on either code is enough, and a null argument matches nothing by its
                // code, so either code can be sent alone.
                var item = await con.QueryFirstOrDefaultAsync(ItemPriceQuery + " WHERE [MCODE] = @mCode OR [MENUCODE] = @menuCode", new { mCode, menuCode });
                if (item == null)
                    return new FunctionResponse { status = "error", result = "Item not found" };
                return new FunctionResponse { status = "ok", result = item };
            });
        }

        /// <summary>
        /// Sets the prices (RATE_A, MRP) of the item (MCODE) that the body's record names.
        /// </summary>
        public Task<FunctionResponse> addItemPriceChange(ConnectingUser conUser, object saveObject)
        {
            return _dbConnectionInfo.Run(conUser, async con =>
            {
                var data = VoucherStore.Data(saveObject);
                // RATE_A and MRP are nullable, so a missing or null value in the body writes NULL
                // to that price.
                var price = new { MCODE = (string)data["MCODE"], RATE_A = (decimal?)data["RATE_A"], MRP = (decimal?)data["MRP"] };
                int rows = await con.ExecuteAsync("UPDATE [dbo].[MENUITEM] SET [RATE_A] = @RATE_A, [MRP] = @MRP WHERE [MCODE] = @MCODE", price);
                // No row updated means that no item has that MCODE.
                if (rows == 0)
                    return new FunctionResponse { status = "error", result = "Item not found" };
                return new FunctionResponse { status = "ok", result = "Item price changed", result2 = price.MCODE };
            });
        }
    }
}
