/*
 * Changes prices across many items. The paged, category and group lists, and the per-warehouse
 * batch list with stock, let the screen choose items. bulkPriceChangeSave then updates RATE_A and
 * MRP for each chosen item inside one SqlTransaction. The Answer helper builds every response in
 * one place.
 */
using Dapper;
using ERPServer.Models;
using ImsPosLibraryCore.Models;
using System.Data.SqlClient;
using System.Threading.Tasks;

namespace ERPServer.DataAccess
{
    /// <summary>
    /// Changes the selling rate (RATE_A) and MRP of many items (MENUITEM) at once, and the item
    /// lists and batches the price-change screen picks them from.
    /// </summary>
    public class BulkPriceChangeDAL
    {
        /// <summary>
        /// Both the category list and the group list use this column list. Only the filter differs
        /// between them.
        /// </summary>
        private const string ItemQuery = "SELECT MCODE, MENUCODE, DESCA, BASEUNIT, MCAT, PARENT, RATE_A, MRP FROM MENUITEM";
        private readonly DbConnectionInfo _dbConnectionInfo;

        public BulkPriceChangeDAL(DbConnectionInfo dbConnectionInfo)
        {
            _dbConnectionInfo = dbConnectionInfo;
        }

        private static FunctionResponse Answer(string status, object result) => new FunctionResponse { status = status, result = result };

        public Task<FunctionResponse> getItemPagedListForPriceChange(ConnectingUser user, PagedQueryRequestDto query)
        {
            // The DTO's fields are handed to getPagedList, with DESCA as the column name argument.
            return _dbConnectionInfo.getPagedList(user, ItemQuery, query.currentPage, query.maxResultCount, query.sort, query.filters, "DESCA");
        }

        /// <summary>Sets each item's new RATE_A and MRP (a price left out stays), all or nothing.</summary>
        public Task<FunctionResponse> bulkPriceChangeSave(ConnectingUser user, FunctionRequest<BulkPriceChange> param)
        {
            // A null request, null data, null items or an empty list is rejected before any
            // connection is opened.
            if (param?.data?.items == null || param.data.items.Count == 0)
                return Task.FromResult(Answer("error", "No items to change"));
            return _dbConnectionInfo.Run(user, async con =>
            {
                await con.OpenAsync();
                // OpenAsync is needed before BeginTransaction. Every update passes tran so that
                // all of them belong to this one transaction.
                using (SqlTransaction tran = con.BeginTransaction())
                {
                    // A null RATE_A or MRP keeps the stored value because of the ISNULL.
                    foreach (var item in param.data.items)
                        if (await con.ExecuteAsync("UPDATE MENUITEM SET RATE_A = ISNULL(@RATE_A, RATE_A), MRP = ISNULL(@MRP, MRP) WHERE MCODE = @MCODE", item, tran) == 0)
                            return Answer("error", "Item " + item.MCODE + " not found");
                    tran.Commit();
                    // The count reported is the number of items sent, and every one of them was
                    // matched before this point.
                    return Answer("ok", param.data.items.Count + " item prices changed");
                }
            });
        }

        /// <summary>The item's batches with stock in the warehouse.</summary>
        public Task<FunctionResponse> getItemWiseBatch(ConnectingUser user, string mcode, string warehouse)
        {
            // The HAVING clause drops batches whose stock in this warehouse is zero or negative.
            return _dbConnectionInfo.Run(user, async con => Answer("ok", await con.QueryAsync(@"SELECT P.ID BATCHID, P.MCODE, P.BATCHCODE, P.MFGDATE, P.EXPDATE, P.MRP, P.COSTPRICE, P.SRATE, SUM(S.INQTY - S.OUTQTY) STOCK
                FROM STOCKSUMMARY S INNER JOIN BATCHPRICE_MASTER P ON P.ID = S.BATCHID WHERE S.MCODE = @mcode AND S.WAREHOUSE = @warehouse
                GROUP BY P.ID, P.MCODE, P.BATCHCODE, P.MFGDATE, P.EXPDATE, P.MRP, P.COSTPRICE, P.SRATE HAVING SUM(S.INQTY - S.OUTQTY) > 0 ORDER BY P.ID", new { mcode, warehouse })));
        }

        public Task<FunctionResponse> getCategoryWiseItemList(ConnectingUser user, string MCAT)
        {
            // Only items whose MCAT equals the given value are returned, sorted by DESCA.
            return _dbConnectionInfo.Run(user, async con => Answer("ok", await con.QueryAsync(ItemQuery + " WHERE MCAT = @MCAT ORDER BY DESCA", new { MCAT })));
        }

        /// <summary>The items under the group MCODE.</summary>
        public Task<FunctionResponse> getGroupWiseItemList(ConnectingUser user, string MCODE, string GROUPNAME)
        {
            // The filter matches direct children only. Items whose PARENT is a subgroup under
            // MCODE are not included.
            return _dbConnectionInfo.Run(user, async con => Answer("ok", await con.QueryAsync(ItemQuery + " WHERE PARENT = @MCODE ORDER BY DESCA", new { MCODE })));
        }
    }
}
