/*
 * Lists, saves and looks up the products assigned to sales counters: all of them, those of one
 * counter, or those of one warehouse. The lookups read their key from a loosely typed request body
 * through JSON. All reads share CounterQuery's join, so each row carries a description.
 */
using Dapper;
using ImsPosLibraryCore.Models;
using Newtonsoft.Json.Linq;
using System.Threading.Tasks;

namespace ERPServer.DataAccess
{
    /// <summary>
    /// The products each sales counter sells (table COUNTERPRODUCT, key SN).
    /// </summary>
    public class CounterProductDal
    {
        /// <summary>
        /// The LEFT JOIN keeps counter rows whose PRODUCT has no MENUITEM. ISNULL takes the
        /// counter's own DESCA first and falls back to the menu item's, so a row with neither shows
        /// DESCA as null.
        /// </summary>
        private const string CounterQuery = @"SELECT C.[SN], C.[COUNTER], C.[PRODUCT], ISNULL(C.[DESCA], M.[DESCA]) DESCA, C.[WAREHOUSE]
            FROM [dbo].[COUNTERPRODUCT] C LEFT JOIN [dbo].[MENUITEM] M ON M.[MCODE] = C.[PRODUCT]";
        private readonly DbConnectionInfo _dbConnectionInfo;

        public CounterProductDal(DbConnectionInfo dbConnectionInfo)
        {
            _dbConnectionInfo = dbConnectionInfo;
        }

        public Task<FunctionResponse> getCounterProductList(ConnectingUser conUser)
        {
            return _dbConnectionInfo.Run(conUser, async con =>
            {
                // Untyped QueryAsync returns dynamic rows whose members are named after the
                // selected columns.
                var rows = await con.QueryAsync(CounterQuery + " ORDER BY C.[COUNTER], C.[SN]");
                return new FunctionResponse { status = "ok", result = rows };
            });
        }

        public Task<FunctionResponse> saveCounterProduct(ConnectingUser conUser, object param)
        {
            return _dbConnectionInfo.SaveInDatabase(conUser, param, "[dbo].[COUNTERPRODUCT]", "SN", "Counter product");
        }

        /// <summary>
        /// The products of the counter that the body's data names ({ data: { COUNTER } }).
        /// </summary>
        public Task<FunctionResponse> getCounterProduct(ConnectingUser conUser, object queryObj)
        {
            return _dbConnectionInfo.Run(conUser, async con =>
            {
                // The request becomes a JObject and is read as data.COUNTER. A missing data or
                // COUNTER gives null, and C.[COUNTER] = NULL matches no row, so the result is an
                // empty ok list.
                string counter = (string)(JObject.FromObject(queryObj)["data"]?["COUNTER"]);
                var rows = await con.QueryAsync(CounterQuery + " WHERE C.[COUNTER] = @counter ORDER BY C.[SN]", new { counter });
                return new FunctionResponse { status = "ok", result = rows };
            });
        }

        /// <summary>
        /// The counter products of the warehouse that the body's data names ({ data: { WAREHOUSE } }).
        /// </summary>
        public Task<FunctionResponse> getWarehouseWiseCounterProduct(ConnectingUser conUser, object queryObj)
        {
            return _dbConnectionInfo.Run(conUser, async con =>
            {
                // Works the same way for data.WAREHOUSE; ordering by counter and then SN keeps
                // each counter's products together.
                string warehouse = (string)(JObject.FromObject(queryObj)["data"]?["WAREHOUSE"]);
                var rows = await con.QueryAsync(CounterQuery + " WHERE C.[WAREHOUSE] = @warehouse ORDER BY C.[COUNTER], C.[SN]", new { warehouse });
                return new FunctionResponse { status = "ok", result = rows };
            });
        }
    }
}
