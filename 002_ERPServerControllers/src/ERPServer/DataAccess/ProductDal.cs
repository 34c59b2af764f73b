/*
 * Reads and edits the MENUITEM product tree, and serves item look-ups for bills, searches,
 * barcodes, brands and models. Most methods answer with a FunctionResponse through one
 * DbConnectionInfo: getList for plain lists, Run for custom work. getProductForSFA, getUniqueMcode
 * and getProductForTran open their own SqlConnection from the user's connection string instead.
 * The tree walks in getFCodeFromParent and getGroupHierarchy follow PARENT up toward the root "MI"
 * with one query per level. Both stop after 50 levels.
 */
using Dapper;
using ImsPosLibraryCore.BusinessModels;
using ImsPosLibraryCore.DataAccessLayer;
using ImsPosLibraryCore.Models;
using System;
using System.Collections.Generic;
using System.Data.SqlClient;
using System.Linq;
using System.Threading.Tasks;

namespace ERPServer.DataAccess
{
    /// <summary>
    /// The product tree (MENUITEM: groups TYPE "G" under the root "MI", items TYPE "A" under
    /// groups), item look-ups for bills and searches, barcodes, brands and models.
    /// </summary>
    public class ProductDal
    {
        /// <summary>
        /// The columns carry the alias M, so only queries that alias MENUITEM as M can use this
        /// list.
        /// </summary>
        private const string ItemColumns = "M.[MCODE], M.[MENUCODE], M.[DESCA], M.[BASEUNIT], M.[BARCODE], M.[RATE_A], M.[MRP], M.[PARENT], M.[MGROUP]";
        private readonly DbConnectionInfo _dbConnectionInfo = new DbConnectionInfo();
        private readonly IConnectionDbInfo _con;

        public ProductDal(IConnectionDbInfo con)
        {
            _con = con;
        }

        private Task<FunctionResponse> Query(ConnectingUser user, string sql, object param = null)
        {
            return _dbConnectionInfo.getList(user, sql, param);
        }

        private Task<FunctionResponse> Scalar<T>(ConnectingUser user, string sql, object param)
        {
            // ExecuteScalarAsync gives the default of T when no row comes back: null for string
            // and decimal?, 0 for int. So a missing item still answers status "ok", with a null
            // result.
            return _dbConnectionInfo.Run(user, async con => new FunctionResponse { status = "ok", result = await con.ExecuteScalarAsync<T>(sql, param) });
        }

        public Task<FunctionResponse> GetProductGroup(ConnectingUser user)
        {
            // Sorting by LEVELS puts groups nearer the root first, and MENUCODE then orders each
            // level.
            return Query(user, @"SELECT [MCODE] mcode, [MENUCODE] menucode, [DESCA] desca, [MGROUP] mgroup, [FCODE] fcode, [PARENT] parentcode, [MCAT] mcat, [LEVELS] LEVELS
                FROM [dbo].[MENUITEM] WHERE [TYPE] = 'G' ORDER BY [LEVELS], [MENUCODE]");
        }

        public Task<FunctionResponse> getProduct(ConnectingUser user, string mcode)
        {
            return _dbConnectionInfo.Run(user, async con =>
            {
                var item = await con.QueryFirstOrDefaultAsync<Product>("SELECT * FROM [dbo].[MENUITEM] WHERE [MCODE] = @mcode", new { mcode });
                if (item == null)
                    return new FunctionResponse { status = "error", result = "Product " + mcode + " not found" };
                return new FunctionResponse { status = "ok", result = item };
            });
        }

        /// <summary>
        /// The items directly under a group.
        /// </summary>
        public Task<FunctionResponse> getParentWiseProduct(ConnectingUser user, string mcode)
        {
            return Query(user, "SELECT " + ItemColumns + " FROM [dbo].[MENUITEM] M WHERE M.[PARENT] = @mcode AND M.[TYPE] = 'A' ORDER BY M.[DESCA]", new { mcode });
        }

        /// <summary>
        /// The items under a group at any depth (or the item itself), for a scheme.
        /// </summary>
        public Task<FunctionResponse> getParentWiseProductforScheme(ConnectingUser user, string mcode)
        {
            // The subquery fetches the group's PATH, and LIKE PATH + '\%' matches every item whose
            // PATH continues below it. For example, a group with path 'MI\G1' matches 'MI\G1\A5'
            // and 'MI\G1\G2\A9' but not 'MI\G10\A3'. If mcode has no row, the subquery is null,
            // LIKE matches nothing, and only an item whose own code is mcode can match.
            // Discontinued items are left out.
            return Query(user, "SELECT " + ItemColumns + @" FROM [dbo].[MENUITEM] M WHERE M.[TYPE] = 'A' AND ISNULL(M.[DISCONTINUE], 0) = 0
                AND (M.[MCODE] = @mcode OR M.[PATH] LIKE (SELECT G.[PATH] FROM [dbo].[MENUITEM] G WHERE G.[MCODE] = @mcode) + '\%') ORDER BY M.[DESCA]", new { mcode });
        }

        /// <summary>
        /// What a new item under the group starts with: its place in the tree and the group's
        /// category, family code and tax.
        /// </summary>
        public Task<FunctionResponse> getInitialValuesForNewProduct(ConnectingUser user, string mcode)
        {
            return _dbConnectionInfo.Run(user, async con =>
            {
                // Only a row of TYPE 'G' counts, so an item code gets "Group not found".
                var group = await con.QueryFirstOrDefaultAsync<Product>("SELECT * FROM [dbo].[MENUITEM] WHERE [MCODE] = @mcode AND [TYPE] = 'G'", new { mcode });
                if (group == null)
                    return new FunctionResponse { status = "error", result = "Group " + mcode + " not found" };
                // MGROUP falls back to the group's own code when the group has none. LEVELS is one
                // below the group's, and a missing group LEVELS counts as 1. A group at level 3
                // gives a new item level 4.
                return new FunctionResponse
                {
                    status = "ok",
                    result = new Product
                    {
                        TYPE = "A",
                        PARENT = group.MCODE,
                        MGROUP = group.MGROUP ?? group.MCODE,
                        LEVELS = (group.LEVELS ?? 1) + 1,
                        MCAT = group.MCAT,
                        MCAT1 = group.MCAT1,
                        FCODE = group.FCODE,
                        VAT = group.VAT,
                        GST = group.GST,
                        BASEUNIT = group.BASEUNIT,
                    }
                };
            });
        }

        public Task<FunctionResponse> getMCATbyId(ConnectingUser user, string mcode)
        {
            return Scalar<string>(user, "SELECT [MCAT] FROM [dbo].[MENUITEM] WHERE [MCODE] = @mcode", new { mcode });
        }

        public Task<FunctionResponse> getMCAT1byId(ConnectingUser user, string mcode)
        {
            return Scalar<string>(user, "SELECT [MCAT1] FROM [dbo].[MENUITEM] WHERE [MCODE] = @mcode", new { mcode });
        }

        public Task<FunctionResponse> getRecMargin(ConnectingUser user, string mcode)
        {
            return Scalar<decimal?>(user, "SELECT [RECMARGIN] FROM [dbo].[MENUITEM] WHERE [MCODE] = @mcode", new { mcode });
        }

        /// <summary>
        /// The family code of a tree node, else of the nearest group above it that has one.
        /// </summary>
        public Task<FunctionResponse> getFCodeFromParent(ConnectingUser user, string mcode)
        {
            return _dbConnectionInfo.Run(user, async con =>
            {
                int? fcode = null;
                // The loop stops at the first non-null FCODE, at an empty code or the root "MI",
                // or after 50 steps. A missing node sets mcode to null, which also ends the loop.
                // For example, item A with no FCODE, then group G2 with none, then G1 with 7,
                // gives 7. A chain with no FCODE answers "ok" with a null result.
                for (int depth = 0; fcode == null && !string.IsNullOrEmpty(mcode) && mcode != "MI" && depth < 50; depth++)
                {
                    var node = await con.QueryFirstOrDefaultAsync<Product>("SELECT [FCODE], [PARENT] FROM [dbo].[MENUITEM] WHERE [MCODE] = @mcode", new { mcode });
                    fcode = node?.FCODE;
                    mcode = node?.PARENT;
                }
                return new FunctionResponse { status = "ok", result = fcode };
            });
        }

        public Task<FunctionResponse> getChildrenGrpAndItem(ConnectingUser user, string mcode)
        {
            // TYPE DESC puts groups ('G') before items ('A').
            return Query(user, "SELECT [MCODE], [MENUCODE], [DESCA], [TYPE], [LEVELS] FROM [dbo].[MENUITEM] WHERE [PARENT] = @mcode ORDER BY [TYPE] DESC, [MENUCODE]", new { mcode });
        }

        /// <summary>
        /// The highest ECODE of the children of a group in a family (0 where there is none).
        /// </summary>
        public Task<FunctionResponse> getMaxECode(ConnectingUser user, string mcode, int fcode)
        {
            // ISNULL turns "no such children" into 0 rather than null.
            return Scalar<int>(user, "SELECT ISNULL(MAX([ECODE]), 0) FROM [dbo].[MENUITEM] WHERE [PARENT] = @mcode AND [FCODE] = @fcode", new { mcode, fcode });
        }

        public Task<FunctionResponse> getProductListForSearch(ConnectingUser user, string key)
        {
            // The result is capped at 50 rows. A row matches when its description contains the
            // key, its menu code starts with it, or its barcode equals it. An empty key matches
            // every description, so it returns the first 50 active items by description.
            return Query(user, "SELECT TOP 50 " + ItemColumns + @" FROM [dbo].[MENUITEM] M WHERE M.[TYPE] = 'A' AND ISNULL(M.[DISCONTINUE], 0) = 0
                AND (M.[DESCA] LIKE '%' + @key + '%' OR M.[MENUCODE] LIKE @key + '%' OR M.[BARCODE] = @key) ORDER BY M.[DESCA]", new { key });
        }

        /// <summary>
        /// The items that the sales force sells.
        /// </summary>
        public FunctionResponse getProductForSFA(ConnectingUser user)
        {
            // This method is synchronous. Any exception comes back as an error response with its
            // message and success false, not as a throw.
            try
            {
                using (var con = new SqlConnection(user.userConnectionString))
                {
                    var items = con.Query("SELECT " + ItemColumns + " FROM [dbo].[MENUITEM] M WHERE M.[TYPE] = 'A' AND ISNULL(M.[DISCONTINUE], 0) = 0 ORDER BY M.[DESCA]");
                    return new FunctionResponse { status = "ok", success = true, result = items };
                }
            }
            catch (Exception ex)
            {
                return new FunctionResponse { status = "error", success = false, message = ex.Message };
            }
        }

        public async Task<string> getUniqueMcode(ConnectingUser user)
        {
            using (var con = new SqlConnection(user.userConnectionString))
            {
                await con.OpenAsync();
                // NewMcode receives a connection that is already open; the using block closes it
                // afterwards.
                return ProductSaveAndUpdate.NewMcode(con, null);
            }
        }

        /// <summary>
        /// The item for a bill line, by item code or menu code (null where there is none).
        /// </summary>
        public static async Task<Product> getProductForTran(string mcode, ConnectingUser user)
        {
            using (var con = new SqlConnection(user.userConnectionString))
            {
                // A code from a bill may be either the item code or the menu code, and only items
                // (TYPE 'A') match. The user's system settings are attached to an item that is
                // found. No match returns null.
                var item = await con.QueryFirstOrDefaultAsync<Product>("SELECT * FROM [dbo].[MENUITEM] WHERE [TYPE] = 'A' AND ([MCODE] = @mcode OR [MENUCODE] = @mcode)", new { mcode });
                if (item != null)
                    item.settings = user.systemsettings;
                return item;
            }
        }

        public Task<FunctionResponse> getBarcodeWiseProductForTran(ConnectingUser user, string barcode)
        {
            return _dbConnectionInfo.Run(user, async con =>
            {
                // The unit falls back to the item's base unit, and discontinued items are left
                // out. No match gives "ok" with an empty list, not an error.
                var items = await con.QueryAsync<TBarcode>(@"SELECT B.[BCODE], M.[MCODE], M.[MENUCODE], M.[DESCA], ISNULL(B.[UNIT], M.[BASEUNIT]) UNIT, M.[RATE_A] RATE, M.[MRP]
                    FROM [dbo].[BARCODE] B INNER JOIN [dbo].[MENUITEM] M ON M.[MCODE] = B.[MCODE] WHERE B.[BCODE] = @barcode AND ISNULL(M.[DISCONTINUE], 0) = 0", new { barcode });
                return new FunctionResponse { status = "ok", result = items.ToList() };
            });
        }

        /// <summary>
        /// Refuses a barcode that another item holds.
        /// </summary>
        public Task<FunctionResponse> checkDuplicateBarcode(ConnectingUser user, string barcode, string mcode)
        {
            return _dbConnectionInfo.Run(user, async con =>
            {
                // The item's own row is excluded, so saving an item again with its own barcode
                // passes. Only the BARCODE table is checked.
                string other = await con.QueryFirstOrDefaultAsync<string>("SELECT [MCODE] FROM [dbo].[BARCODE] WHERE [BCODE] = @barcode AND [MCODE] <> @mcode", new { barcode, mcode });
                if (other != null)
                    return new FunctionResponse { status = "error", result = "Barcode " + barcode + " is already used by " + other };
                return new FunctionResponse { status = "ok", result = "Barcode " + barcode + " is free" };
            });
        }

        public Task<FunctionResponse> saveBrand(ConnectingUser user, object param)
        {
            return _dbConnectionInfo.SaveInDatabase(user, param, "[dbo].[BRAND]", "BrandId", "Brand");
        }

        public Task<FunctionResponse> saveModel(ConnectingUser user, object param)
        {
            return _dbConnectionInfo.SaveInDatabase(user, param, "[dbo].[MODEL]", "ModelId", "Model");
        }

        /// <summary>
        /// Deletes a group with nothing under it, or an item that no bill holds, with its lists.
        /// </summary>
        public Task<FunctionResponse> delMenuitemFromMCode(ConnectingUser user, string MCODE, bool isGroup)
        {
            return _dbConnectionInfo.Run(user, async con =>
            {
                // ISNULL turns a null TYPE into '', so null here means only that no row exists.
                // The comparison then refuses the wrong kind: asking to delete a group with an
                // item code answers "Group … not found".
                string type = await con.ExecuteScalarAsync<string>("SELECT ISNULL([TYPE], '') FROM [dbo].[MENUITEM] WHERE [MCODE] = @MCODE", new { MCODE });
                if (type == null || (type == "G") != isGroup)
                    return new FunctionResponse { status = "error", result = (isGroup ? "Group " : "Product ") + MCODE + " not found" };
                // A group can be deleted only when no group or item has it as PARENT.
                if (isGroup && await con.ExecuteScalarAsync<int>("SELECT COUNT(*) FROM [dbo].[MENUITEM] WHERE [PARENT] = @MCODE", new { MCODE }) > 0)
                    return new FunctionResponse { status = "error", result = "Group " + MCODE + " still holds groups or items" };
                // An item that any TRNPROD line uses is kept.
                if (!isGroup && await con.ExecuteScalarAsync<int>("SELECT COUNT(*) FROM [dbo].[TRNPROD] WHERE [MCODE] = @MCODE", new { MCODE }) > 0)
                    return new FunctionResponse { status = "error", result = "Product " + MCODE + " has transactions" };
                // The item's barcode, rate, unit and brand-model rows are removed in one batch,
                // with the MENUITEM row last.
                await con.ExecuteAsync(@"DELETE FROM [dbo].[BARCODE_DETAIL] WHERE [MCODE] = @MCODE; DELETE FROM [dbo].[BARCODE] WHERE [MCODE] = @MCODE;
                    DELETE FROM [dbo].[ITEMRATE] WHERE [MCODE] = @MCODE; DELETE FROM [dbo].[MULTIALTUNIT] WHERE [MCODE] = @MCODE;
                    DELETE FROM [dbo].[MULTIBRANDMODEL] WHERE [MCODE] = @MCODE; DELETE FROM [dbo].[MENUITEM] WHERE [MCODE] = @MCODE", new { MCODE });
                return new FunctionResponse { status = "ok", result = (isGroup ? "Group " : "Product ") + MCODE + " deleted" };
            });
        }

        /// <summary>
        /// The mappings sent replace those of each item they name.
        /// </summary>
        public Task<FunctionResponse> UpdateBarcodeMapping(ConnectingUser user, List<BARCODEMAPPING> list)
        {
            return _dbConnectionInfo.Run(user, async con =>
            {
                // An empty list, or any mapping without an item or a barcode, refuses the whole
                // list before any change is made.
                if (list.Count == 0 || list.Any(m => string.IsNullOrEmpty(m.MCODE) || string.IsNullOrEmpty(m.BARCODE)))
                    return new FunctionResponse { status = "error", result = "Each mapping needs an item and a barcode" };
                // SqlConnection.BeginTransaction needs an open connection.
                await con.OpenAsync();
                using (var tran = con.BeginTransaction())
                {
                    // Old mappings are deleted once per distinct item, and items not in the list
                    // keep theirs. Dapper then runs the insert once per list element. Two rows for
                    // A and one for B give two deletes and three inserts. Without a Commit,
                    // disposing the transaction rolls it back.
                    foreach (string mcode in list.Select(m => m.MCODE).Distinct())
                        await con.ExecuteAsync("DELETE FROM [dbo].[BARCODEMAPPING] WHERE [MCODE] = @mcode", new { mcode }, tran);
                    await con.ExecuteAsync("INSERT INTO [dbo].[BARCODEMAPPING] ([MCODE], [BARCODE], [QUANTITY]) VALUES (@MCODE, @BARCODE, @QUANTITY)", list, tran);
                    tran.Commit();
                }
                return new FunctionResponse { status = "ok", result = "Barcode mapping updated" };
            });
        }

        public Task<FunctionResponse> getMainGroupList(ConnectingUser user)
        {
            // Main groups are the groups directly under the root "MI".
            return Query(user, "SELECT [MCODE], [MENUCODE], [DESCA] FROM [dbo].[MENUITEM] WHERE [TYPE] = 'G' AND [PARENT] = 'MI' ORDER BY [DESCA]");
        }

        public Task<FunctionResponse> getSubGroupList(ConnectingUser user, string SELECTEDGROUPID)
        {
            return Query(user, "SELECT [MCODE], [MENUCODE], [DESCA] FROM [dbo].[MENUITEM] WHERE [TYPE] = 'G' AND [PARENT] = @SELECTEDGROUPID ORDER BY [DESCA]", new { SELECTEDGROUPID });
        }

        /// <summary>
        /// The items directly under a group, with their prices and units.
        /// </summary>
        public Task<FunctionResponse> getProductInfo(ConnectingUser user, string GROUPID)
        {
            // Only items directly under the group are returned, not those in deeper subgroups.
            return Query(user, @"SELECT [MCODE], [MENUCODE], [DESCA], [BASEUNIT], [BARCODE], [RATE_A], [PRATE_A], [MRP], [VAT], [GST], [MCAT]
                FROM [dbo].[MENUITEM] WHERE [TYPE] = 'A' AND [PARENT] = @GROUPID ORDER BY [DESCA]", new { GROUPID });
        }

        /// <summary>
        /// Whether any bill holds the item, or an item directly under the group.
        /// </summary>
        public Task<FunctionResponse> checkProductTransaction(ConnectingUser user, string GROUPID)
        {
            return _dbConnectionInfo.Run(user, async con =>
            {
                // Lines are counted for the code itself and for items whose PARENT is the code;
                // deeper levels are not counted. The result is a bool.
                int count = await con.ExecuteScalarAsync<int>(@"SELECT COUNT(*) FROM [dbo].[TRNPROD] T INNER JOIN [dbo].[MENUITEM] M ON M.[MCODE] = T.[MCODE]
                    WHERE M.[MCODE] = @GROUPID OR M.[PARENT] = @GROUPID", new { GROUPID });
                return new FunctionResponse { status = "ok", result = count > 0 };
            });
        }

        /// <summary>
        /// The groups from the main group down to the group asked for.
        /// </summary>
        public Task<FunctionResponse> getGroupHierarchy(ConnectingUser user, string GROUPID)
        {
            return _dbConnectionInfo.Run(user, async con =>
            {
                var path = new List<Product>();
                // The walk climbs through PARENT, and Insert(0) keeps the top group first. G3
                // under G2 under G1 under MI gives [G1, G2, G3]. It stops at "MI", at a missing
                // node or at 50 nodes. If GROUPID itself has no row, the path is empty and the
                // answer is an error.
                for (string mcode = GROUPID; !string.IsNullOrEmpty(mcode) && mcode != "MI" && path.Count < 50;)
                {
                    var node = await con.QueryFirstOrDefaultAsync<Product>("SELECT [MCODE], [MENUCODE], [DESCA], [PARENT], [LEVELS] FROM [dbo].[MENUITEM] WHERE [MCODE] = @mcode", new { mcode });
                    if (node == null)
                        break;
                    path.Insert(0, node);
                    mcode = node.PARENT;
                }
                if (path.Count == 0)
                    return new FunctionResponse { status = "error", result = "Group " + GROUPID + " not found" };
                return new FunctionResponse { status = "ok", result = path.Select(p => new { p.MCODE, p.MENUCODE, p.DESCA, p.PARENT, p.LEVELS }) };
            });
        }
    }
}
