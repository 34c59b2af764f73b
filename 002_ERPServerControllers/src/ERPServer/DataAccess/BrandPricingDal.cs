/*
 * Reads, adds, updates and deletes the tier prices and commissions kept for each brand and size.
 * Each row is identified by the pair BRANDNAME and SIZE. Untyped request bodies pass through Body,
 * which converts them into FunctionRequest<BRANDPRICINGS>. The shared Columns, Values, Update and
 * Key texts keep the insert, update, single read and delete aligned on the same columns. The paged
 * item list is a separate read of MENUITEM for the pricing screen.
 */
using Dapper;
using ERPServer.Models;
using ImsPosLibraryCore.Models;
using Newtonsoft.Json.Linq;
using System;
using System.Threading.Tasks;

namespace ERPServer.DataAccess
{
    /// <summary>
    /// The prices of each tier for a brand and size (table BRANDPRICING, key BRANDNAME, SIZE), and
    /// the page of items (MENUITEM) that the pricing screen picks from.
    /// </summary>
    public class BrandPricingDal
    {
        /// <summary>
        /// Columns and Values must list the same names in the same order, because the INSERT pairs
        /// them by position.
        /// </summary>
        private const string Columns = "BRANDNAME, SIZE, ND, ND_COMMISSION, DISTRIBUTOR, DISTRIBUTOR_COMMISSION, WHOLESALE, WHOLESALE_COMMISSION, RETAIL, RETAIL_COMMISSION, CONSUMER, PER_BOTTLE, CLAIM, STAMP, PHISCALID";
        private const string Values = "@BRANDNAME, @SIZE, @ND, @ND_COMMISSION, @DISTRIBUTOR, @DISTRIBUTOR_COMMISSION, @WHOLESALE, @WHOLESALE_COMMISSION, @RETAIL, @RETAIL_COMMISSION, @CONSUMER, @PER_BOTTLE, @CLAIM, @STAMP, @PHISCALID";
        /// <summary>
        /// The update never changes BRANDNAME or SIZE. Those two only locate the row, so renaming a
        /// brand or size is not possible through this path.
        /// </summary>
        private const string Update = @"UPDATE BRANDPRICING SET ND = @ND, ND_COMMISSION = @ND_COMMISSION, DISTRIBUTOR = @DISTRIBUTOR, DISTRIBUTOR_COMMISSION = @DISTRIBUTOR_COMMISSION,
            WHOLESALE = @WHOLESALE, WHOLESALE_COMMISSION = @WHOLESALE_COMMISSION, RETAIL = @RETAIL, RETAIL_COMMISSION = @RETAIL_COMMISSION, CONSUMER = @CONSUMER,
            PER_BOTTLE = @PER_BOTTLE, CLAIM = @CLAIM, STAMP = @STAMP, PHISCALID = @PHISCALID WHERE BRANDNAME = @BRANDNAME AND SIZE = @SIZE";
        /// <summary>
        /// The leading space lets this text be appended directly after the table name.
        /// </summary>
        private const string Key = " WHERE BRANDNAME = @BRANDNAME AND SIZE = @SIZE";
        private readonly DbConnectionInfo _dbConnectionInfo;

        public BrandPricingDal(DbConnectionInfo dbConnectionInfo)
        {
            _dbConnectionInfo = dbConnectionInfo;
        }

        private static FunctionRequest<BRANDPRICINGS> Body(object body)
        {
            // A null body becomes an empty request whose data and mode are null. Any other body is
            // converted through JToken, which handles both JObjects and typed objects.
            return body == null ? new FunctionRequest<BRANDPRICINGS>() : JToken.FromObject(body).ToObject<FunctionRequest<BRANDPRICINGS>>();
        }

        public Task<FunctionResponse> getAllPricingList(ConnectingUser user)
        {
            return _dbConnectionInfo.Run(user, async con => new FunctionResponse
            {
                status = "ok",
                result = await con.QueryAsync<BRANDPRICINGS>("SELECT " + Columns + " FROM BRANDPRICING ORDER BY BRANDNAME, SIZE")
            });
        }

        /// <summary>Mode "add" inserts the brand and size; any other mode updates them.</summary>
        public Task<FunctionResponse> saveBrandPricing(ConnectingUser user, object param)
        {
            var body = Body(param);
            // A body without data is rejected before a connection is used.
            if (body.data == null)
                return Task.FromResult(new FunctionResponse { status = "error", result = "No data to save in Brand pricing" });
            // The mode is compared case-insensitively, so "Add" also inserts. A null mode or any
            // other value runs the update.
            bool add = string.Equals(body.mode, "add", StringComparison.OrdinalIgnoreCase);
            return _dbConnectionInfo.Run(user, async con =>
            {
                int rows = await con.ExecuteAsync(add ? "INSERT INTO BRANDPRICING (" + Columns + ") VALUES (" + Values + ")" : Update, body.data);
                // For an update, zero rows means no row has that BRANDNAME and SIZE.
                if (rows == 0)
                    return new FunctionResponse { status = "error", result = "Brand pricing not found" };
                return new FunctionResponse { status = "ok", result = add ? "Brand pricing saved" : "Brand pricing updated" };
            });
        }

        public Task<FunctionResponse> getBrandPricing(ConnectingUser user, object queryObj)
        {
            // A missing data member gives a BRANDPRICINGS with null keys. Null compared with =
            // matches no row, so the result is "not found".
            var key = Body(queryObj).data ?? new BRANDPRICINGS();
            return _dbConnectionInfo.Run(user, async con =>
            {
                var pricing = await con.QueryFirstOrDefaultAsync<BRANDPRICINGS>("SELECT " + Columns + " FROM BRANDPRICING" + Key, new { key.BRANDNAME, key.SIZE });
                return pricing == null
                    ? new FunctionResponse { status = "error", result = "Brand pricing not found" }
                    : new FunctionResponse { status = "ok", result = pricing };
            });
        }

        public Task<FunctionResponse> deleteBrandPricing(ConnectingUser user, FunctionRequest<BRANDPRICINGS> queryObj)
        {
            // A null request or null data also falls back to null keys, which delete nothing and
            // report "not found".
            var key = queryObj?.data ?? new BRANDPRICINGS();
            return _dbConnectionInfo.Run(user, async con =>
            {
                int rows = await con.ExecuteAsync("DELETE FROM BRANDPRICING" + Key, new { key.BRANDNAME, key.SIZE });
                return rows == 0
                    ? new FunctionResponse { status = "error", result = "Brand pricing not found" }
                    : new FunctionResponse { status = "ok", result = "Brand pricing deleted" };
            });
        }

        public Task<FunctionResponse> getAllItemPagedList(ConnectingUser user, int skip, int take, string sort, string filters)
        {
            // The skip and take arguments are passed in the current-page and page-size positions
            // of getPagedList, and DESCA is the column name argument.
            return _dbConnectionInfo.getPagedList(user, "SELECT MCODE, MENUCODE, DESCA, BASEUNIT, MCAT, PARENT, TYPE, RATE_A, MRP FROM MENUITEM", skip, take, sort, filters, "DESCA");
        }
    }
}
