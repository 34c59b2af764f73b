/*
 * Writes product groups and items into MENUITEM, with their lists in BARCODE, BARCODE_DETAIL,
 * ITEMRATE, MULTIALTUNIT and MULTIBRANDMODEL, and reads an item back with those lists. A caller
 * builds the object with the product and its lists, makes sure ConnString is set, then calls
 * SaveAll, SaveAllGroup or UpdateAll. Saving places the product in the tree (PARENT, MGROUP,
 * LEVELS, PATH) and fills in a missing MCODE and MENUCODE. It then inserts the non-null properties
 * and the lists, all in one transaction. Failures inside Run and RunAsync come back as status
 * "error" with the message in result.
 */
using System;
using System.Collections.Generic;
using System.Data;
using System.Data.SqlClient;
using System.Linq;
using System.Threading.Tasks;
using Dapper;
using ImsPosLibraryCore.BusinessModels;
using ImsPosLibraryCore.Models;

namespace ImsPosLibraryCore.DataAccessLayer
{
    /// <summary>
    /// Saves a product group or an item in MENUITEM, in its place in the product tree, with the
    /// item's barcodes (BARCODE, BARCODE_DETAIL), rates (ITEMRATE), alternate units (MULTIALTUNIT)
    /// and brands (MULTIBRANDMODEL); and reads them back by item code. Works on ConnString.
    /// </summary>
    public class ProductSaveAndUpdate
    {
        /// <summary>
        /// The MCODE of the tree's root. Main groups get it as PARENT, and NewMenuCode gives its
        /// children no menu code prefix.
        /// </summary>
        private const string Root = "MI";

        /// <summary>
        /// SaveAll fills this from the user only when it is null, and GetProductByMCode always
        /// overwrites it. Every other call needs it set beforehand.
        /// </summary>
        public string ConnString;
        public Product product { get; set; }
        /// <summary>
        /// A null list means the list was not sent: SaveLists inserts nothing for it and UpdateAll
        /// leaves that table alone. An empty list makes UpdateAll delete every row. Only the last
        /// constructor sets these fields.
        /// </summary>
        private readonly IList<Barcode> _barcodes;
        private readonly IList<ItemRate> _rates;
        private readonly IList<AlternateUnit> _alternateUnits;
        private readonly IList<BrandModel> _brandModels;

        public ProductSaveAndUpdate()
        {
        }

        public ProductSaveAndUpdate(Product product)
        {
            this.product = product;
        }

        public ProductSaveAndUpdate(Product product, Barcode barcode, ItemRate itemRate, AlternateUnit alternateUnit, IList<Barcode> barcodeList,
            IList<ItemRate> rateList, IList<AlternateUnit> alternateUnitList, IList<BrandModel> brandModelList, string mode)
        {
            this.product = product;
            // A list that is given wins over the single object, and a lone object becomes a
            // one-element list. When both are null the field stays null. Brands have no single
            // form.
            _barcodes = barcodeList ?? (barcode == null ? null : new List<Barcode> { barcode });
            _rates = rateList ?? (itemRate == null ? null : new List<ItemRate> { itemRate });
            _alternateUnits = alternateUnitList ?? (alternateUnit == null ? null : new List<AlternateUnit> { alternateUnit });
            _brandModels = brandModelList;
        }

        /// <summary>
        /// Adds the item (TYPE "A" unless given) under its parent group, with a new item code and
        /// menu code where none is given, and its lists.
        /// </summary>
        public FunctionResponse SaveAll(ConnectingUser user)
        {
            // ??= fills TYPE only when it is null, so a sent type is kept. A ConnString set
            // earlier is likewise kept.
            product.TYPE ??= "A";
            ConnString ??= user?.userConnectionString;
            // PARENT is preferred to PARENT_MCODE. An item with neither is refused in Save.
            return Save(product.PARENT ?? product.PARENT_MCODE);
        }

        /// <summary>
        /// Adds a group: a main group (groupType "main", or no parent) under the tree's root,
        /// else a sub group under its parent.
        /// </summary>
        public FunctionResponse SaveAllGroup(ConnectingUser user, string groupType)
        {
            product.TYPE = "G";
            // groupType "main" ignores any sent parent, so the group lands under the root even
            // when PARENT is set.
            string parent = string.Equals(groupType, "main", StringComparison.OrdinalIgnoreCase) ? null : product.PARENT ?? product.PARENT_MCODE;
            return Save(parent);
        }

        private FunctionResponse Save(string parent)
        {
            return Run(con =>
            {
                using (var tran = con.BeginTransaction())
                {
                    // An empty parent or the root makes a main group. Only groups may sit there,
                    // and this is checked before anything is written.
                    if (string.IsNullOrEmpty(parent) || parent == Root)
                    {
                        if (product.TYPE != "G")
                            return Error("An item needs its parent group");
                        product.PARENT = Root;
                        product.LEVELS = 1;
                        // Example: DESCA "Drinks" gives PATH "PRODUCTS\Drinks" at LEVELS 1.
                        product.PATH = "PRODUCTS\\" + product.DESCA;
                    }
                    else
                    {
                        // Read inside the transaction. The parent must be a group (TYPE 'G'), so
                        // an item's code or an unknown code ends in the not-found error.
                        var group = con.QueryFirstOrDefault<Product>("SELECT [MCODE], [MGROUP], [LEVELS], [PATH] FROM [dbo].[MENUITEM] WHERE [MCODE] = @parent AND [TYPE] = 'G'", new { parent }, tran);
                        if (group == null)
                            return Error("Parent group " + parent + " not found");
                        product.PARENT = group.MCODE;
                        // MGROUP is the top group: inherited from the parent, or the parent's own
                        // code when the parent has none. Example: a parent at LEVELS 2 with PATH
                        // "PRODUCTS\Drinks\Soft" gives a child "Cola" LEVELS 3 and PATH
                        // "PRODUCTS\Drinks\Soft\Cola". A parent with null LEVELS counts as 1.
                        product.MGROUP = group.MGROUP ?? group.MCODE;
                        product.LEVELS = (group.LEVELS ?? 1) + 1;
                        product.PATH = group.PATH + "\\" + product.DESCA;
                    }
                    // A sent MCODE is used as is; only an empty one is generated.
                    if (string.IsNullOrEmpty(product.MCODE))
                        product.MCODE = NewMcode(con, tran);
                    // Must follow MCODE generation, because a main group is its own MGROUP.
                    if (product.PARENT == Root)
                        product.MGROUP = product.MCODE;
                    // Must follow the parent placement, since the code is built from the parent's
                    // menu code.
                    if (string.IsNullOrEmpty(product.MENUCODE))
                        product.MENUCODE = NewMenuCode(con, tran, product.PARENT);
                    // Only non-null properties become columns, each bound to a parameter of the
                    // same name.
                    var values = Columns(product);
                    con.Execute($"INSERT INTO [dbo].[MENUITEM] ({string.Join(", ", values.Keys.Select(k => "[" + k + "]"))}) VALUES ({string.Join(", ", values.Keys.Select(k => "@" + k))})",
                        new DynamicParameters(values), tran);
                    // The lists go in the same transaction, so a failed list insert leaves no
                    // MENUITEM row behind either.
                    SaveLists(con, tran);
                    tran.Commit();
                    // result2 carries the MCODE, whether generated or sent.
                    return new FunctionResponse { status = "ok", result = product, result2 = product.MCODE };
                }
            });
        }

        /// <summary>
        /// Changes the fields that are sent of the group or item, and replaces each of its lists
        /// that is sent.
        /// </summary>
        public FunctionResponse UpdateAll(ConnectingUser user)
        {
            return Run(con =>
            {
                using (var tran = con.BeginTransaction())
                {
                    // Only properties with a value are set. A null on the sent product keeps the
                    // stored value, so no column can be cleared to NULL this way. PATH and LEVELS
                    // are not recomputed.
                    var values = Columns(product);
                    var fields = values.Keys.Where(k => k != nameof(Product.MCODE)).ToList();
                    // When nothing but MCODE is sent, a count stands in for the UPDATE so that the
                    // existence check below still works.
                    int rows = fields.Count == 0
                        ? con.ExecuteScalar<int>("SELECT COUNT(*) FROM [dbo].[MENUITEM] WHERE [MCODE] = @MCODE", new { product.MCODE }, tran)
                        : con.Execute($"UPDATE [dbo].[MENUITEM] SET {string.Join(", ", fields.Select(f => "[" + f + "] = @" + f))} WHERE [MCODE] = @MCODE", new DynamicParameters(values), tran);
                    // A missing product returns before any list is touched.
                    if (rows == 0)
                        return Error("Product " + product.MCODE + " not found");
                    // Each sent list replaces the stored one: its rows are deleted here and
                    // reinserted by SaveLists. Barcode details are cleared together with the
                    // barcodes, since SaveLists rebuilds them from each barcode's BCodeDetails.
                    if (_barcodes != null)
                        con.Execute("DELETE FROM [dbo].[BARCODE_DETAIL] WHERE [MCODE] = @MCODE; DELETE FROM [dbo].[BARCODE] WHERE [MCODE] = @MCODE", new { product.MCODE }, tran);
                    if (_rates != null)
                        con.Execute("DELETE FROM [dbo].[ITEMRATE] WHERE [MCODE] = @MCODE", new { product.MCODE }, tran);
                    if (_alternateUnits != null)
                        con.Execute("DELETE FROM [dbo].[MULTIALTUNIT] WHERE [MCODE] = @MCODE", new { product.MCODE }, tran);
                    if (_brandModels != null)
                        con.Execute("DELETE FROM [dbo].[MULTIBRANDMODEL] WHERE [MCODE] = @MCODE", new { product.MCODE }, tran);
                    SaveLists(con, tran);
                    tran.Commit();
                    return new FunctionResponse { status = "ok", result = product, result2 = product.MCODE };
                }
            });
        }

        private void SaveLists(SqlConnection con, SqlTransaction tran)
        {
            // Every row is stamped with the product's MCODE, overriding any MCODE it carried. Each
            // barcode detail also takes its barcode's BCODE.
            foreach (var barcode in _barcodes ?? new List<Barcode>())
            {
                barcode.MCODE = product.MCODE;
                con.Execute("INSERT INTO [dbo].[BARCODE] ([MCODE], [BCODE], [UNIT]) VALUES (@MCODE, @BCODE, @UNIT)", barcode, tran);
                foreach (var detail in barcode.BCodeDetails ?? new List<BarcodeDetail>())
                {
                    detail.MCODE = product.MCODE;
                    detail.BCODE = barcode.BCODE;
                    con.Execute("INSERT INTO [dbo].[BARCODE_DETAIL] ([MCODE], [BCODE], [BATCH], [MRP], [EXPIRY]) VALUES (@MCODE, @BCODE, @BATCH, @MRP, @EXPIRY)", detail, tran);
                }
            }
            foreach (var rate in _rates ?? new List<ItemRate>())
            {
                rate.MCODE = product.MCODE;
                con.Execute("INSERT INTO [dbo].[ITEMRATE] ([MCODE], [RATEGROUPID], [RATE]) VALUES (@MCODE, @RATEGROUPID, @RATE)", rate, tran);
            }
            foreach (var unit in _alternateUnits ?? new List<AlternateUnit>())
            {
                unit.MCODE = product.MCODE;
                // A null ISDEFAULT becomes 0 and a null BASEUOM becomes the product's BASEUNIT.
                // ISDISCONTINUE is always 0, which is the only value GetAlternateUnitListByMCode
                // reads back.
                con.Execute(@"INSERT INTO [dbo].[MULTIALTUNIT] ([MCODE], [ALTUNIT], [CONFACTOR], [RATE], [ISDEFAULT], [BRCODE], [BASEUOM], [ISDISCONTINUE])
                    VALUES (@MCODE, @ALTUNIT, @CONFACTOR, @RATE, ISNULL(@ISDEFAULT, 0), @BRCODE, ISNULL(@BASEUOM, @BASEUNIT), 0)",
                    new { unit.MCODE, unit.ALTUNIT, unit.CONFACTOR, unit.RATE, unit.ISDEFAULT, unit.BRCODE, unit.BASEUOM, product.BASEUNIT }, tran);
            }
            foreach (var brand in _brandModels ?? new List<BrandModel>())
            {
                brand.MCODE = product.MCODE;
                con.Execute("INSERT INTO [dbo].[MULTIBRANDMODEL] ([MCODE], [BRAND], [MODEL]) VALUES (@MCODE, @BRAND, @MODEL)", brand, tran);
            }
        }

        /// <summary>
        /// Sets the product's MENUCODE to the next free code under its parent group.
        /// </summary>
        public void GetMenuCode(ConnectingUser user)
        {
            using (var con = new SqlConnection(ConnString))
            {
                con.Open();
                // The parent falls back from PARENT to PARENT_MCODE to MGROUP. This runs outside
                // any transaction.
                product.MENUCODE = NewMenuCode(con, null, product.PARENT ?? product.PARENT_MCODE ?? product.MGROUP);
            }
        }

        public Task<FunctionResponse> GetNewMenucode(string MGROUP, string PARENT)
        {
            // PARENT wins over MGROUP. When both are empty, NewMenuCode uses the root.
            return RunAsync(async con => new FunctionResponse { status = "ok", result = NewMenuCode(con, null, string.IsNullOrEmpty(PARENT) ? MGROUP : PARENT) });
        }

        /// <summary>
        /// The parent's menu code followed by the next number (three digits at least) among the
        /// menu codes of the parent's children; main groups (parent the root) get the number alone.
        /// </summary>
        private static string NewMenuCode(SqlConnection con, SqlTransaction tran, string parent)
        {
            if (string.IsNullOrEmpty(parent))
                parent = Root;
            // Main groups get no prefix, and a parent without a MENUCODE also gives an empty
            // prefix.
            string prefix = parent == Root ? "" : con.ExecuteScalar<string>("SELECT [MENUCODE] FROM [dbo].[MENUITEM] WHERE [MCODE] = @parent", new { parent }, tran) ?? "";
            var codes = con.Query<string>("SELECT [MENUCODE] FROM [dbo].[MENUITEM] WHERE [PARENT] = @parent", new { parent }, tran);
            // Children whose code lacks the prefix are skipped, and a non-numeric remainder counts
            // as 0. Example: parent "01" with children "01001" and "01002" gives "01003"; under
            // the root, "001" and "002" give "003". D3 pads to three digits and grows past 999, as
            // in "1000".
            int last = codes.Where(c => c != null && c.StartsWith(prefix, StringComparison.OrdinalIgnoreCase))
                .Select(c => int.TryParse(c.Substring(prefix.Length), out int n) ? n : 0).DefaultIfEmpty(0).Max();
            return prefix + (last + 1).ToString("D3");
        }

        /// <summary>
        /// The next free item code: "M" and the number after the highest in use.
        /// </summary>
        internal static string NewMcode(SqlConnection con, SqlTransaction tran)
        {
            // Example: M007 and M012 in use give M013. Codes whose rest is not a number count as
            // 0, and no M codes at all gives M001.
            var codes = con.Query<string>("SELECT [MCODE] FROM [dbo].[MENUITEM] WHERE [MCODE] LIKE 'M%'", null, tran);
            int last = codes.Select(c => int.TryParse(c.Substring(1), out int n) ? n : 0).DefaultIfEmpty(0).Max();
            return "M" + (last + 1).ToString("D3");
        }

        public IEnumerable<BarcodeDetail> GetBarcodeDetails(string mcode, string bcode)
        {
            // Not wrapped in Run, so a database error reaches the caller. GetProductByMCode calls
            // this once per barcode.
            using (var con = new SqlConnection(ConnString))
                return con.Query<BarcodeDetail>("SELECT [MCODE], [BCODE], [BATCH], [MRP], [EXPIRY] FROM [dbo].[BARCODE_DETAIL] WHERE [MCODE] = @mcode AND [BCODE] = @bcode", new { mcode, bcode });
        }

        public Task<FunctionResponse> GetProductBarcodeByMCode(string mcode)
        {
            return List<Barcode>("SELECT [MCODE], [BCODE], [UNIT] FROM [dbo].[BARCODE] WHERE [MCODE] = @mcode ORDER BY [BCODE]", mcode);
        }

        public Task<FunctionResponse> GetRateGroupListByMCode(string mcode)
        {
            return List<ItemRate>("SELECT [MCODE], [RATEGROUPID], [RATE] FROM [dbo].[ITEMRATE] WHERE [MCODE] = @mcode ORDER BY [RATEGROUPID]", mcode);
        }

        public Task<FunctionResponse> GetAlternateUnitListByMCode(string mcode)
        {
            return List<AlternateUnit>("SELECT [MCODE], [ALTUNIT], [CONFACTOR], [RATE], [ISDEFAULT], [BRCODE], [BASEUOM] FROM [dbo].[MULTIALTUNIT] WHERE [MCODE] = @mcode AND [ISDISCONTINUE] = 0", mcode);
        }

        public Task<FunctionResponse> GetMultiBrandModeByMCode(string mcode)
        {
            return List<BrandModel>("SELECT [MCODE], [BRAND], [MODEL] FROM [dbo].[MULTIBRANDMODEL] WHERE [MCODE] = @mcode", mcode);
        }

        public Task<FunctionResponse> GetBarcodeMappingList(string mcode)
        {
            return List<BARCODEMAPPING>("SELECT [MCODE], [BARCODE], [QUANTITY] FROM [dbo].[BARCODEMAPPING] WHERE [MCODE] = @mcode ORDER BY [BARCODE]", mcode);
        }

        /// <summary>
        /// The item with its lists, in the form saveProductMaster takes.
        /// </summary>
        public Task<FunctionResponse> GetProductByMCode(string mcode, ConnectingUser user)
        {
            // Overwrites ConnString so the getters below, each on a connection of its own, read
            // the same database.
            ConnString = user.userConnectionString;
            return RunAsync(async con =>
            {
                var item = await con.QueryFirstOrDefaultAsync<Product>("SELECT * FROM [dbo].[MENUITEM] WHERE [MCODE] = @mcode", new { mcode });
                if (item == null)
                    return Error("Product " + mcode + " not found");
                // The cast relies on List putting a List<T> in result on success.
                var barcodes = (List<Barcode>)(await GetProductBarcodeByMCode(mcode)).result;
                foreach (var barcode in barcodes)
                    barcode.BCodeDetails = GetBarcodeDetails(mcode, barcode.BCODE).ToList();
                // Each list comes from a separate query and connection. A failure in one of them
                // puts its error text where that list would be.
                return new FunctionResponse
                {
                    status = "ok",
                    result = new
                    {
                        product = item,
                        rglist = (await GetRateGroupListByMCode(mcode)).result,
                        alternateunits = (await GetAlternateUnitListByMCode(mcode)).result,
                        bcodeList = barcodes,
                        bmList = (await GetMultiBrandModeByMCode(mcode)).result,
                    }
                };
            });
        }

        private Task<FunctionResponse> List<T>(string sql, string mcode)
        {
            return RunAsync(async con => new FunctionResponse { status = "ok", result = (await con.QueryAsync<T>(sql, new { mcode })).ToList() });
        }

        /// <summary>
        /// The MENUITEM columns that the product holds a value for.
        /// </summary>
        private static Dictionary<string, object> Columns(Product item)
        {
            // Reflects over every public property of Product, leaving out PARENT_MCODE and
            // settings, and drops nulls. Property names become column and parameter names, so a
            // property must match a MENUITEM column to be saved.
            return typeof(Product).GetProperties()
                .Where(p => p.Name != nameof(Product.PARENT_MCODE) && p.Name != nameof(Product.settings) && p.GetValue(item) != null)
                .ToDictionary(p => p.Name, p => p.GetValue(item));
        }

        private static FunctionResponse Error(string message)
        {
            // The message goes in result; the message field stays unset.
            return new FunctionResponse { status = "error", result = message };
        }

        /// <summary>
        /// Adds the category { name } (CATEGORY) where no category has that name.
        /// </summary>
        public FunctionResponse SaveMCat(dynamic category)
        {
            string name = category.name;
            return Run(con =>
            {
                // An empty name writes nothing but still returns ok. An existing name is left as
                // it is, so repeated saves add nothing.
                if (!string.IsNullOrEmpty(name))
                    con.Execute("IF NOT EXISTS (SELECT 1 FROM [dbo].[CATEGORY] WHERE [NAME] = @name) INSERT INTO [dbo].[CATEGORY] ([NAME], [STATUS]) VALUES (@name, 1)", new { name });
                return new FunctionResponse { status = "ok", result = name };
            });
        }

        /// <summary>
        /// Opens the connection before work and turns any exception into an error response. Work
        /// must finish with the connection before returning, since the connection is disposed right
        /// after.
        /// </summary>
        private FunctionResponse Run(Func<SqlConnection, FunctionResponse> work)
        {
            try
            {
                using (var con = new SqlConnection(ConnString))
                {
                    con.Open();
                    return work(con);
                }
            }
            catch (Exception ex)
            {
                return Error(ex.Message);
            }
        }

        /// <summary>
        /// Like Run, but awaits work before the connection is disposed.
        /// </summary>
        private async Task<FunctionResponse> RunAsync(Func<SqlConnection, Task<FunctionResponse>> work)
        {
            try
            {
                using (var con = new SqlConnection(ConnString))
                {
                    await con.OpenAsync();
                    return await work(con);
                }
            }
            catch (Exception ex)
            {
                return Error(ex.Message);
            }
        }
    }
}
