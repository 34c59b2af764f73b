/*
 * Maintains recipes: a header naming the item made and its quantity, plus ingredient lines sharing
 * the header's ENOID. Saving writes the header and its ingredients in one transaction and replaces
 * every ingredient line on edit. Deleting removes ingredients before the header. Reads return
 * headers with item names, or one recipe with its ingredients in result2, or paged lists built by
 * Page over the shared SQL. Other methods report which items have recipes or already appear in
 * TRNPROD.
 */
using Dapper;
using ERPServer.Models;
using ERPServer.Models.normsSetting;
using ImsPosLibraryCore.Models;
using Newtonsoft.Json.Linq;
using System;
using System.Linq;
using System.Threading.Tasks;

namespace ERPServer.DataAccess
{
    /// <summary>
    /// Norms (recipes): the item a recipe makes (RECEIPE_MAIN, key ENOID) and its ingredients
    /// (RECEIPE_PROD), all items of MENUITEM.
    /// </summary>
    public class NormsSettingDAL
    {
        private const string ReceipeQuery = "SELECT R.[ENOID], R.[MCODE], M.[DESCA], R.[QUANTITY], R.[UNIT], R.[REMARKS] FROM [dbo].[RECEIPE_MAIN] R LEFT JOIN [dbo].[MENUITEM] M ON M.[MCODE] = R.[MCODE]";
        private const string ProdQuery = "SELECT P.[ENOID], P.[MCODE], M.[DESCA], P.[QUANTITY], P.[UNIT] FROM [dbo].[RECEIPE_PROD] P LEFT JOIN [dbo].[MENUITEM] M ON M.[MCODE] = P.[MCODE]";
        /// <summary>
        /// TYPE 'G' rows are excluded, and a null TYPE is treated as 'A' and kept. Because this
        /// already has a WHERE, callers extend it with AND.
        /// </summary>
        private const string ItemQuery = "SELECT [MCODE], [DESCA], [MENUCODE], [BASEUNIT], [ITEMTYPE], [TYPE], [PARENT] FROM [dbo].[MENUITEM] WHERE ISNULL([TYPE], 'A') <> 'G'";
        private readonly DbConnectionInfo _dbConnectionInfo;

        public NormsSettingDAL(DbConnectionInfo dbConnectionInfo)
        {
            _dbConnectionInfo = dbConnectionInfo;
        }

        private Task<FunctionResponse> Page(ConnectingUser conUser, PagedQueryRequestDto query, string sql, string defaultSort)
        {
            // A null request falls back to a default DTO, so its default paging and sort values
            // are used instead of throwing.
            query = query ?? new PagedQueryRequestDto();
            return _dbConnectionInfo.getPagedList(conUser, sql, query.currentPage, query.maxResultCount, query.sort, query.filters, defaultSort);
        }

        /// <summary>
        /// Every recipe with its item's name.
        /// </summary>
        public Task<FunctionResponse> getnormsetting(ConnectingUser conUser)
        {
            return _dbConnectionInfo.getList(conUser, ReceipeQuery + " ORDER BY M.[DESCA]");
        }

        /// <summary>
        /// mode "add" makes a recipe (its ENOID the next number); any other mode replaces the
        /// recipe of data.ENOID, ingredients included.
        /// </summary>
        public Task<FunctionResponse> saveNormSetting(ConnectingUser conUser, FunctionRequest<receipemain> param)
        {
            var main = param?.data;
            if (main == null)
                return Task.FromResult(new FunctionResponse { status = "error", result = "No data to save in Recipe" });
            return _dbConnectionInfo.Run(conUser, async con =>
            {
                // BeginTransaction needs an open connection.
                con.Open();
                using (var tran = con.BeginTransaction())
                {
                    if (string.Equals(param.mode, "add", StringComparison.OrdinalIgnoreCase))
                    {
                        // The next id is the largest ENOID plus one, read inside the transaction.
                        // With ENOIDs 3 and 7 the new recipe gets 8, and an empty table gives
                        // ISNULL(NULL, 0) + 1 = 1.
                        main.ENOID = await con.ExecuteScalarAsync<int>("SELECT ISNULL(MAX([ENOID]), 0) + 1 FROM [dbo].[RECEIPE_MAIN]", null, tran);
                        await con.ExecuteAsync("INSERT INTO [dbo].[RECEIPE_MAIN] ([ENOID], [MCODE], [QUANTITY], [UNIT], [REMARKS]) VALUES (@ENOID, @MCODE, @QUANTITY, @UNIT, @REMARKS)", main, tran);
                    }
                    else
                    {
                        // Zero updated rows means no recipe has that ENOID. Returning here skips
                        // Commit, so disposing the transaction rolls it back.
                        if (await con.ExecuteAsync("UPDATE [dbo].[RECEIPE_MAIN] SET [MCODE] = @MCODE, [QUANTITY] = @QUANTITY, [UNIT] = @UNIT, [REMARKS] = @REMARKS WHERE [ENOID] = @ENOID", main, tran) == 0)
                            return new FunctionResponse { status = "error", result = "Recipe not found" };
                        // Old ingredient lines are dropped so the loop below can reinsert the full
                        // list; without this an edit would duplicate lines.
                        await con.ExecuteAsync("DELETE FROM [dbo].[RECEIPE_PROD] WHERE [ENOID] = @ENOID", new { main.ENOID }, tran);
                    }
                    // A null prodList saves the header with no ingredients. Each line takes the
                    // header's ENOID, which in add mode is the one just generated.
                    foreach (var prod in main.prodList ?? Enumerable.Empty<receipeprod>())
                        await con.ExecuteAsync("INSERT INTO [dbo].[RECEIPE_PROD] ([ENOID], [MCODE], [QUANTITY], [UNIT]) VALUES (@ENOID, @MCODE, @QUANTITY, @UNIT)",
                            new { main.ENOID, prod.MCODE, prod.QUANTITY, prod.UNIT }, tran);
                    tran.Commit();
                    // result2 carries the ENOID, so an add caller learns the number assigned.
                    return new FunctionResponse { status = "ok", result = "Recipe saved", result2 = main.ENOID };
                }
            });
        }

        public Task<FunctionResponse> getReceipeListByEdit(ConnectingUser conUser, PagedQueryRequestDto query)
        {
            return Page(conUser, query, ReceipeQuery, "DESCA");
        }

        /// <summary>
        /// The recipe of data.ENOID with its ingredients (prodList).
        /// </summary>
        public Task<FunctionResponse> getReceipeListByID(ConnectingUser conUser, FunctionRequest<ENOID> queryObj)
        {
            // queryObj and its data must be non-null, since this is read before Run.
            int enoid = queryObj.data.enoid;
            return _dbConnectionInfo.Run(conUser, async con =>
            {
                var main = await con.QueryFirstOrDefaultAsync(ReceipeQuery + " WHERE R.[ENOID] = @enoid", new { enoid });
                if (main == null)
                    return new FunctionResponse { status = "error", result = "Recipe not found" };
                // Ingredients are queried only after the header is found, and they go back
                // separately in result2.
                var prodList = await con.QueryAsync(ProdQuery + " WHERE P.[ENOID] = @enoid", new { enoid });
                return new FunctionResponse { status = "ok", result = main, result2 = prodList };
            });
        }

        public Task<FunctionResponse> deleteNormsAsync(ConnectingUser conUser, object deleteObj)
        {
            // deleteObj must serialise to an object whose data.ENOID converts to int.
            int enoid = (int)JObject.FromObject(deleteObj)["data"]["ENOID"];
            return _dbConnectionInfo.Run(conUser, async con =>
            {
                // Ingredients go first so none are left under a removed header; the two deletes
                // are not in a transaction.
                await con.ExecuteAsync("DELETE FROM [dbo].[RECEIPE_PROD] WHERE [ENOID] = @enoid", new { enoid });
                // Only the header's delete count decides success; 0 means no recipe had that
                // ENOID.
                if (await con.ExecuteAsync("DELETE FROM [dbo].[RECEIPE_MAIN] WHERE [ENOID] = @enoid", new { enoid }) == 0)
                    return new FunctionResponse { status = "error", result = "Recipe not found" };
                return new FunctionResponse { status = "ok", result = "Recipe deleted" };
            });
        }

        /// <summary>
        /// The items that have a recipe.
        /// </summary>
        public Task<FunctionResponse> CheckReceipe(ConnectingUser conUser)
        {
            // DISTINCT lists each made item once, even if several recipes make it.
            return _dbConnectionInfo.getList<string>(conUser, "SELECT DISTINCT [MCODE] FROM [dbo].[RECEIPE_MAIN]");
        }

        /// <summary>
        /// Whether an item is already in a voucher (TRNPROD): result true when it is.
        /// </summary>
        public Task<FunctionResponse> CheckNormsTransaction(ConnectingUser conUser, string MCODE)
        {
            // COUNT(*) > 0 turns the count into a bool result: 0 rows gives false, and any row
            // gives true.
            return _dbConnectionInfo.Run(conUser, async con =>
                new FunctionResponse { status = "ok", result = await con.ExecuteScalarAsync<int>("SELECT COUNT(*) FROM [dbo].[TRNPROD] WHERE [MCODE] = @MCODE", new { MCODE }) > 0 });
        }

        /// <summary>
        /// The ingredients of the recipes that make the item data.MCODE.
        /// </summary>
        public Task<FunctionResponse> getReceipeProdList(ConnectingUser conUser, object data)
        {
            string mcode = (string)JObject.FromObject(data)["data"]["MCODE"];
            // The join picks the ingredient lines of every recipe whose header MCODE is the item,
            // so two recipes for one item return both sets of lines.
            return _dbConnectionInfo.getList(conUser, ProdQuery + " JOIN [dbo].[RECEIPE_MAIN] R ON R.[ENOID] = P.[ENOID] WHERE R.[MCODE] = @mcode", new { mcode });
        }

        public Task<FunctionResponse> getMenuItemList(ConnectingUser conUser, PagedQueryRequestDto query)
        {
            return Page(conUser, query, ItemQuery, "DESCA");
        }

        public Task<FunctionResponse> getItemListWithoutService(ConnectingUser conUser, PagedQueryRequestDto query)
        {
            // A null ITEMTYPE counts as '' and is kept; only 'Service' is dropped, on top of
            // ItemQuery's TYPE filter.
            return Page(conUser, query, ItemQuery + " AND ISNULL([ITEMTYPE], '') <> 'Service'", "DESCA");
        }
    }
}
