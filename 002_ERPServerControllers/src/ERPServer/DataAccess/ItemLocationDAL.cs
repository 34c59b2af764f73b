/*
 * Reads and replaces the locations of items in warehouses, each call running inside
 * DbConnectionInfo.Run with the connection it supplies. Locations are grouped by MCODE, BARCODE
 * and WAREHOUSE, a null barcode and an empty one count as the same, and one group may hold several
 * locations. Saving deletes every location of each group sent and inserts the new ones in one
 * transaction.
 */
using Dapper;
using ImsPosLibraryCore.Models;
using System.Collections.Generic;
using System.Linq;
using System.Threading.Tasks;

namespace ERPServer.DataAccess
{
    /// <summary>
    /// Where items lie in the warehouses (table ITEMLOCATION).
    /// </summary>
    public class ItemLocationDAL
    {
        private readonly DbConnectionInfo _dbConnectionInfo;

        public ItemLocationDAL(DbConnectionInfo dbConnectionInfo)
        {
            _dbConnectionInfo = dbConnectionInfo;
        }

        public Task<FunctionResponse> getItemLocationInfoAsync(ConnectingUser conUser, string mcode, string barcode, string warehouse)
        {
            return _dbConnectionInfo.Run(conUser, async con =>
            {
                // ISNULL on both sides makes a null barcode match rows stored with NULL or an
                // empty barcode.
                var rows = await con.QueryAsync<ItemLocation>(@"SELECT [MCODE], [BARCODE], [WAREHOUSE], [LOCATION] FROM [dbo].[ITEMLOCATION]
                    WHERE [MCODE] = @mcode AND ISNULL([BARCODE], '') = ISNULL(@barcode, '') AND [WAREHOUSE] = @warehouse ORDER BY [LOCATION]", new { mcode, barcode, warehouse });
                return new FunctionResponse { status = "ok", result = rows };
            });
        }

        /// <summary>
        /// The locations sent replace those of each item, barcode and warehouse that they name.
        /// </summary>
        public Task<FunctionResponse> saveItemLocationAsync(ConnectingUser conUser, FunctionRequest<List<ItemLocation>> param)
        {
            return _dbConnectionInfo.Run(conUser, async con =>
            {
                var list = param?.data;
                // The whole list is rejected if any entry lacks MCODE, WAREHOUSE or LOCATION;
                // BARCODE may be blank.
                if (list == null || list.Count == 0 || list.Any(l => string.IsNullOrEmpty(l.MCODE) || string.IsNullOrEmpty(l.WAREHOUSE) || string.IsNullOrEmpty(l.LOCATION)))
                    return new FunctionResponse { status = "error", result = "Each location needs an item, a warehouse and a location" };
                // Opened explicitly because BeginTransaction needs an open connection.
                con.Open();
                using (var tran = con.BeginTransaction())
                {
                    // Distinct compares the anonymous keys by value, so three locations for one
                    // item and warehouse cause one delete and three inserts. Groups not named in
                    // the list keep their locations.
                    foreach (var item in list.Select(l => new { l.MCODE, l.BARCODE, l.WAREHOUSE }).Distinct())
                        await con.ExecuteAsync("DELETE FROM [dbo].[ITEMLOCATION] WHERE [MCODE] = @MCODE AND ISNULL([BARCODE], '') = ISNULL(@BARCODE, '') AND [WAREHOUSE] = @WAREHOUSE", item, tran);
                    await con.ExecuteAsync("INSERT INTO [dbo].[ITEMLOCATION] ([MCODE], [BARCODE], [WAREHOUSE], [LOCATION]) VALUES (@MCODE, @BARCODE, @WAREHOUSE, @LOCATION)", list, tran);
                    // Without this commit, disposing the transaction rolls back both the deletes
                    // and the inserts.
                    tran.Commit();
                }
                return new FunctionResponse { status = "ok", result = "Item location saved" };
            });
        }

        public Task<FunctionResponse> getItemLocation(ConnectingUser conUser)
        {
            return _dbConnectionInfo.Run(conUser, async con =>
            {
                var rows = await con.QueryAsync(@"SELECT L.[MCODE], M.[MENUCODE], M.[DESCA], L.[BARCODE], L.[WAREHOUSE], L.[LOCATION]
                    FROM [dbo].[ITEMLOCATION] L LEFT JOIN [dbo].[MENUITEM] M ON M.[MCODE] = L.[MCODE] ORDER BY L.[WAREHOUSE], L.[LOCATION]");
                return new FunctionResponse { status = "ok", result = rows };
            });
        }

        public Task<FunctionResponse> getLocationDropDown(ConnectingUser conUser, string warehouse)
        {
            return _dbConnectionInfo.Run(conUser, async con =>
            {
                var rows = await con.QueryAsync("SELECT DISTINCT [LOCATION] FROM [dbo].[ITEMLOCATION] WHERE [WAREHOUSE] = @warehouse ORDER BY [LOCATION]", new { warehouse });
                return new FunctionResponse { status = "ok", result = rows };
            });
        }
    }
}
