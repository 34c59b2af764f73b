using Dapper;
using ERPServer.Models.DataTables;
using ImsPosLibraryCore.Models;
using System.Threading.Tasks;

namespace ERPServer.DataAccess
{
    /// <summary>
    /// Items (MENUITEM) with their stock in a warehouse (TRNPROD's quantities in less out), and
    /// their prices.
    /// </summary>
    public class MultiBusinessDAL
    {
        private readonly DbConnectionInfo _dbConnectionInfo;

        public MultiBusinessDAL(DbConnectionInfo dbConnectionInfo)
        {
            _dbConnectionInfo = dbConnectionInfo;
        }

        /// <summary>
        /// One page of the items of supplier supcode (a LIKE pattern, "%" for every supplier)
        /// whose code starts with prefix, with STOCK in warehouse; showstockqty 1 keeps only the
        /// items in stock. OrderBy is not read: sort orders the page.
        /// </summary>
        public Task<FunctionResponse> multiBusinessitem(ConnectingUser conUser, int currentPage, int maxResultCount, string sort, string filters, object OrderBy, string supcode, string prefix, int showstockqty, string warehouse)
        {
            string items = "SELECT M.[MCODE], M.[DESCA], M.[RATE_A], M.[MRP], M.[SUPCODE], "
                + "(SELECT ISNULL(SUM(ISNULL(P.[REALQTY_IN], 0) - ISNULL(P.[RealQty], 0)), 0) FROM [dbo].[TRNPROD] P WHERE P.[MCODE] = M.[MCODE] AND P.[WAREHOUSE] = @warehouse) AS STOCK "
                + "FROM [dbo].[MENUITEM] M WHERE ISNULL(M.[SUPCODE], '') LIKE @supcode AND M.[MCODE] LIKE @prefix";
            if (showstockqty == 1)
                items = "SELECT * FROM (" + items + ") AS Items WHERE [STOCK] > 0";
            return _dbConnectionInfo.getPagedList(conUser, items, currentPage, maxResultCount, sort, filters, "DESCA", new { supcode, prefix = prefix + "%", warehouse });
        }

        /// <summary>
        /// The item's selling rate and MRP, for the rate type asked.
        /// </summary>
        public Task<FunctionResponse> getPricingDetail(ConnectingUser conUser, getPriceModel param)
        {
            string mcode = param.mcode;
            return _dbConnectionInfo.Run(conUser, async con =>
            {
                var price = await con.QueryFirstOrDefaultAsync<getPriceModel>("SELECT [MCODE] AS mcode, [MRP], [RATE_A] AS SRate FROM [dbo].[MENUITEM] WHERE [MCODE] = @mcode", new { mcode });
                if (price == null)
                    return new FunctionResponse { status = "error", result = "Item not found" };
                price.batchcode = param.batchcode;
                price.rateType = param.rateType;
                return new FunctionResponse { status = "ok", result = price };
            });
        }
    }
}
