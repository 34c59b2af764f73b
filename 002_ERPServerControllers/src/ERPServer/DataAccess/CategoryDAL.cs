/*
 * Reads and writes categories and their variant configuration. Each public method builds its SQL
 * from the two shared column lists and hands it either to a DbConnectionInfo helper or to a
 * callback that gets a connection from Run. Reads return FunctionResponse with the rows in result;
 * the configuration reads also put a second row set in result2. The two configuration saves share
 * Replace, which swaps out every row of each key the request names in one transaction and leaves
 * keys not named untouched. getMCAT alone opens its own SqlConnection synchronously and turns any
 * exception into an error response.
 */
using Dapper;
using ImsPosLibraryCore.Models;
using System;
using System.Collections.Generic;
using System.Data.SqlClient;
using System.Linq;
using System.Threading.Tasks;

namespace ERPServer.DataAccess
{
    /// <summary>
    /// Categories (table CATEGORY, key CATEGORYID; items name them in MENUITEM.MCAT) and the
    /// category-wise variant configuration: the categories of each department (CATEGORYCONFIG) and
    /// the variant attributes of each category (CATEGORYCONFIGDETAIL, key ID).
    /// </summary>
    public class CategoryDAL
    {
        /// <summary>
        /// Base SELECT that each category read extends with its own WHERE and ORDER BY.
        /// </summary>
        private const string CategoryQuery = "SELECT [CATEGORYID], [NAME], [PARENT], [STATUS] FROM [dbo].[CATEGORY]";
        /// <summary>
        /// Base SELECT of attribute rows, shared by getItemWiseVariantAttributes and
        /// getcategorywiseconfiguration.
        /// </summary>
        private const string DetailQuery = "SELECT [ID], [CATEGORY], [ATTRIBUTE], [STATUS] FROM [dbo].[CATEGORYCONFIGDETAIL]";
        private readonly DbConnectionInfo _dbConnectionInfo;

        public CategoryDAL(DbConnectionInfo dbConnectionInfo)
        {
            _dbConnectionInfo = dbConnectionInfo;
        }

        /// <summary>
        /// The active categories.
        /// </summary>
        public Task<FunctionResponse> getCategoryList(ConnectingUser conUser)
        {
            // A NULL STATUS counts as active, so only rows whose status is set to something other
            // than 1 are left out.
            return _dbConnectionInfo.getList<CATEGORY>(conUser, CategoryQuery + " WHERE ISNULL([STATUS], 1) = 1 ORDER BY [NAME]");
        }

        public Task<FunctionResponse> getAllCategoryList(ConnectingUser conUser)
        {
            // Unlike getCategoryList, this list includes inactive categories.
            return _dbConnectionInfo.getList<CATEGORY>(conUser, CategoryQuery + " ORDER BY [NAME]");
        }

        /// <summary>
        /// The category by its name: { data: { NAME } } or { NAME }.
        /// </summary>
        public Task<FunctionResponse> getCategory(ConnectingUser conUser, object queryObj)
        {
            // The name read from the body must match exactly; no match yields the "Category not
            // found" error.
            return _dbConnectionInfo.getRecord<CATEGORY>(conUser, CategoryQuery + " WHERE [NAME] = @NAME", new { NAME = RequestBody.Value(queryObj, "NAME") }, "Category not found");
        }

        public Task<FunctionResponse> getCategoryMaster(ConnectingUser conUser, FunctionRequest<CATEGORY> param)
        {
            return _dbConnectionInfo.getRecord<CATEGORY>(conUser, CategoryQuery + " WHERE [CATEGORYID] = @CATEGORYID", new { param.data.CATEGORYID }, "Category not found");
        }

        public Task<FunctionResponse> saveCategory(ConnectingUser conUser, FunctionRequest<CATEGORY> param)
        {
            return _dbConnectionInfo.SaveInDatabase(conUser, param, "[dbo].[CATEGORY]", "CATEGORYID", "Category");
        }

        public Task<FunctionResponse> deleteCategoryMaster(ConnectingUser conUser, FunctionRequest<CATEGORY> param)
        {
            return _dbConnectionInfo.Run(conUser, async con =>
            {
                // ExecuteAsync returns the affected row count, so 0 means no category had that ID.
                int rows = await con.ExecuteAsync("DELETE FROM [dbo].[CATEGORY] WHERE [CATEGORYID] = @CATEGORYID", new { param.data.CATEGORYID });
                if (rows == 0)
                    return new FunctionResponse { status = "error", result = "Category not found" };
                return new FunctionResponse { status = "ok", result = "Category deleted" };
            });
        }

        /// <summary>
        /// The items of the category { MCAT }.
        /// </summary>
        public FunctionResponse getMCAT(ConnectingUser conUser, object queryObj)
        {
            try
            {
                // Opens its own connection and runs synchronously, unlike the other methods, which
                // go through _dbConnectionInfo.
                using (var con = new SqlConnection(conUser.userConnectionString))
                {
                    // Lists only items of TYPE 'A' in the category, sorted by description; an
                    // unknown category gives an empty list with status ok.
                    var items = con.Query("SELECT [MCODE], [DESCA], [MCAT], [RATE_A], [MRP] FROM [dbo].[MENUITEM] WHERE [TYPE] = 'A' AND [MCAT] = @MCAT ORDER BY [DESCA]", new { MCAT = RequestBody.Value(queryObj, "MCAT") });
                    return new FunctionResponse { status = "ok", result = items };
                }
            }
            catch (Exception ex)
            {
                // Any failure, including a bad connection string, comes back as status error with
                // the exception message.
                return new FunctionResponse { status = "error", result = ex.Message };
            }
        }

        /// <summary>
        /// The variant attributes of the category mcat, and the item mcode in result2.
        /// </summary>
        public Task<FunctionResponse> getItemWiseVariantAttributes(ConnectingUser conUser, string mcat, string mcode)
        {
            return _dbConnectionInfo.Run(conUser, async con =>
            {
                // Returns only active attributes of the category (a NULL STATUS counts as active),
                // in alphabetical order.
                var attributes = await con.QueryAsync<DepartmentVsCategoryy>(DetailQuery + " WHERE [CATEGORY] = @mcat AND ISNULL([STATUS], 1) = 1 ORDER BY [ATTRIBUTE]", new { mcat });
                // The item is looked up independently of mcat; when mcode is unknown, result2 is
                // null while status is still ok.
                var item = await con.QueryFirstOrDefaultAsync("SELECT [MCODE], [DESCA], [MCAT] FROM [dbo].[MENUITEM] WHERE [MCODE] = @mcode", new { mcode });
                return new FunctionResponse { status = "ok", result = attributes, result2 = item };
            });
        }

        /// <summary>
        /// The categories of each department in result, the attributes of each category in result2.
        /// </summary>
        public Task<FunctionResponse> getcategorywiseconfiguration(ConnectingUser conUser)
        {
            // The two queries run one after the other on the same connection, with the department
            // rows fetched first.
            return _dbConnectionInfo.Run(conUser, async con => new FunctionResponse
            {
                status = "ok",
                result = await con.QueryAsync<DepartmentVsCategoryy>("SELECT [DEPARTMENT], [CATEGORY] FROM [dbo].[CATEGORYCONFIG] ORDER BY [DEPARTMENT], [CATEGORY]"),
                result2 = await con.QueryAsync<DepartmentVsCategoryy>(DetailQuery + " ORDER BY [CATEGORY], [ATTRIBUTE]"),
            });
        }

        /// <summary>
        /// The departments sent get exactly the categories sent.
        /// </summary>
        public Task<FunctionResponse> savecategorywiseconfiguration(ConnectingUser conUser, List<DepartmentVsCategoryy> data)
        {
            // Every department present in data loses all its category rows before the sent pairs
            // are inserted; departments absent from data are kept as they are.
            return Replace(conUser, data, d => d.DEPARTMENT, "DELETE FROM [dbo].[CATEGORYCONFIG] WHERE [DEPARTMENT] = @key",
                "INSERT INTO [dbo].[CATEGORYCONFIG] ([DEPARTMENT], [CATEGORY]) VALUES (@DEPARTMENT, @CATEGORY)");
        }

        /// <summary>
        /// The categories sent get exactly the attributes sent.
        /// </summary>
        public Task<FunctionResponse> savecategorywiseconfigurationdetail(ConnectingUser conUser, List<DepartmentVsCategoryy> data)
        {
            // Inserted attributes sent without a STATUS are stored as active (1).
            return Replace(conUser, data, d => d.CATEGORY, "DELETE FROM [dbo].[CATEGORYCONFIGDETAIL] WHERE [CATEGORY] = @key",
                "INSERT INTO [dbo].[CATEGORYCONFIGDETAIL] ([CATEGORY], [ATTRIBUTE], [STATUS]) VALUES (@CATEGORY, @ATTRIBUTE, ISNULL(@STATUS, 1))");
        }

        private Task<FunctionResponse> Replace(ConnectingUser conUser, List<DepartmentVsCategoryy> data, Func<DepartmentVsCategoryy, string> key, string delete, string insert)
        {
            // A null or empty list is refused before any connection is used, so it cannot clear
            // any key.
            if (data == null || data.Count == 0)
                return Task.FromResult(new FunctionResponse { status = "error", result = "No configuration to save" });
            return _dbConnectionInfo.Run(conUser, async con =>
            {
                // BeginTransaction needs an open connection, so the connection is opened
                // explicitly here.
                con.Open();
                using (var tran = con.BeginTransaction())
                {
                    // Example: rows (D1,A), (D1,B), (D2,C) with key DEPARTMENT give the distinct
                    // keys D1 and D2, so two deletes run, followed by three inserts.
                    foreach (var k in data.Select(key).Distinct())
                        await con.ExecuteAsync(delete, new { key = k }, tran);
                    // Dapper runs the insert once for each element of data, all within the same
                    // transaction.
                    await con.ExecuteAsync(insert, data, tran);
                    // If a delete or insert throws, Commit is never reached and disposing the
                    // transaction rolls everything back, so no key is left half-replaced.
                    tran.Commit();
                }
                return new FunctionResponse { status = "ok", result = "Configuration saved" };
            });
        }

        /// <summary>
        /// Edits one attribute row (by ID).
        /// </summary>
        public Task<FunctionResponse> editVariantCategory(ConnectingUser conUser, DepartmentVsCategoryy data)
        {
            return _dbConnectionInfo.Run(conUser, async con =>
            {
                // The row is matched by ID only, so CATEGORY can be changed too; a NULL STATUS is
                // written as 1.
                int rows = await con.ExecuteAsync("UPDATE [dbo].[CATEGORYCONFIGDETAIL] SET [CATEGORY] = @CATEGORY, [ATTRIBUTE] = @ATTRIBUTE, [STATUS] = ISNULL(@STATUS, 1) WHERE [ID] = @ID", data);
                if (rows == 0)
                    return new FunctionResponse { status = "error", result = "Variant attribute not found" };
                return new FunctionResponse { status = "ok", result = "Variant attribute updated" };
            });
        }
    }
}
