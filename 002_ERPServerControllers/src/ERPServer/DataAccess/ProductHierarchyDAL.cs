/*
 * Reads and saves the product hierarchy, and looks up MENUITEM rows as items, groups, customer
 * bill history and barcode matches. Each method hands a SQL text and its parameters to the shared
 * DbConnectionInfo, which runs it for the connecting user and wraps the outcome in a
 * FunctionResponse. The class keeps no state beyond that object. The two base queries are extended
 * by appending WHERE and ORDER BY clauses, and request bodies are read one field at a time through
 * RequestBody.Value.
 */
using Dapper;
using ERPServer.Models;
using ERPServer.Models.Dto;
using ImsPosLibraryCore.Models;
using System.Threading.Tasks;

namespace ERPServer.DataAccess
{
    /// <summary>
    /// The product hierarchy (table PRODUCTHIERARCHY: Id, Name, Parent, the parent's Name) and the
    /// look-ups of items and groups in MENUITEM (TYPE 'A' item, 'G' group, PARENT the group's MCODE).
    /// </summary>
    public class ProductHierarchyDAL
    {
        /// <summary>
        /// Both base queries end without any clause because the methods below append WHERE and
        /// ORDER BY or wrap them in a paged query, so adding a clause here would break those
        /// appended texts.
        /// </summary>
        private const string HierarchyQuery = "SELECT [Id], [Name], [Parent] FROM [dbo].[PRODUCTHIERARCHY]";
        private const string ItemQuery = "SELECT [MCODE], [DESCA], [PARENT], [TYPE], [MCAT], [BARCODE], [RATE_A], [MRP] FROM [dbo].[MENUITEM]";
        private readonly DbConnectionInfo _dbConnectionInfo;

        public ProductHierarchyDAL(DbConnectionInfo dbConnectionInfo)
        {
            _dbConnectionInfo = dbConnectionInfo;
        }

        public Task<FunctionResponse> getProductHierarchylList(ConnectingUser conUser)
        {
            return _dbConnectionInfo.getList(conUser, HierarchyQuery + " ORDER BY [Name]");
        }

        /// <summary>
        /// The top of the hierarchy: the rows without a parent.
        /// </summary>
        public Task<FunctionResponse> getProductHierarchyParentList(ConnectingUser conUser)
        {
            // ISNULL treats a NULL Parent and an empty one alike, so either marks a top-level row.
            return _dbConnectionInfo.getList(conUser, HierarchyQuery + " WHERE ISNULL([Parent], '') = '' ORDER BY [Name]");
        }

        public Task<FunctionResponse> getProductHierarchyPagedList(ConnectingUser conUser, int currentPage, int maxResultCount, string sort, string filters)
        {
            // The bare query is passed without ORDER BY, with Name given as the sort column
            // argument.
            return _dbConnectionInfo.getPagedList(conUser, HierarchyQuery, currentPage, maxResultCount, sort, filters, "Name");
        }

        public Task<FunctionResponse> getProductHierarchy(ConnectingUser conUser, object queryObj)
        {
            return _dbConnectionInfo.Run(conUser, async con =>
            {
                // A missing Id becomes "0", which parses but matches no row, so it ends in the
                // not-found error. A non-numeric Id makes int.Parse throw a FormatException before
                // any query runs.
                var row = await con.QueryFirstOrDefaultAsync<ProductHierarchyDto>(HierarchyQuery + " WHERE [Id] = @Id", new { Id = int.Parse(RequestBody.Value(queryObj, "Id") ?? "0") });
                if (row == null)
                    return new FunctionResponse { status = "error", result = "Product hierarchy not found" };
                return new FunctionResponse { status = "ok", result = row };
            });
        }

        public Task<FunctionResponse> saveProductHierarchy(ConnectingUser conUser, RequestDto<ProductHierarchyDto> param)
        {
            return _dbConnectionInfo.SaveInDatabase(conUser, param, "[dbo].[PRODUCTHIERARCHY]", "Id", "Product hierarchy");
        }

        /// <summary>
        /// Every item and group.
        /// </summary>
        public Task<FunctionResponse> getAllProduct(ConnectingUser conUser, int currentPage, int maxResultCount, string sort, string filters)
        {
            // No TYPE filter is applied, so items and groups come back together; the next two
            // methods narrow this to TYPE 'A' or 'G'.
            return _dbConnectionInfo.getPagedList(conUser, ItemQuery, currentPage, maxResultCount, sort, filters, "DESCA");
        }

        /// <summary>
        /// The items alone.
        /// </summary>
        public Task<FunctionResponse> getAllProductList(ConnectingUser conUser, int currentPage, int maxResultCount, string sort, string filters)
        {
            return _dbConnectionInfo.getPagedList(conUser, ItemQuery + " WHERE [TYPE] = 'A'", currentPage, maxResultCount, sort, filters, "DESCA");
        }

        public Task<FunctionResponse> getAllGroupList(ConnectingUser conUser, int currentPage, int maxResultCount, string sort, string filters)
        {
            return _dbConnectionInfo.getPagedList(conUser, ItemQuery + " WHERE [TYPE] = 'G'", currentPage, maxResultCount, sort, filters, "DESCA");
        }

        /// <summary>
        /// The groups under the group { MCODE } (the top groups for none).
        /// </summary>
        public Task<FunctionResponse> getProductGroupListByID(ConnectingUser conUser, object queryObj)
        {
            // ISNULL on both sides lets a missing MCODE match groups whose PARENT is NULL or
            // empty, so a body without MCODE returns the top groups. An MCODE of G1 returns the
            // groups whose PARENT is G1.
            return _dbConnectionInfo.getList(conUser, ItemQuery + " WHERE [TYPE] = 'G' AND ISNULL([PARENT], '') = ISNULL(@MCODE, '') ORDER BY [DESCA]", new { MCODE = RequestBody.Value(queryObj, "MCODE") });
        }

        /// <summary>
        /// The items of the group { MCODE }.
        /// </summary>
        public Task<FunctionResponse> getProductListByID(ConnectingUser conUser, object queryObj)
        {
            // This comparison has no ISNULL, so a missing MCODE compares PARENT with NULL, which
            // is never true, and the list comes back empty.
            return _dbConnectionInfo.getList(conUser, ItemQuery + " WHERE [TYPE] = 'A' AND [PARENT] = @MCODE ORDER BY [DESCA]", new { MCODE = RequestBody.Value(queryObj, "MCODE") });
        }

        /// <summary>
        /// The bills of the item { MCODE } to the customer { BILLTO }, newest first.
        /// </summary>
        public Task<FunctionResponse> getProductCustomerHistory(ConnectingUser conUser, object queryObj)
        {
            // The join gives one row per bill line, so an item that appears on two lines of the
            // same bill yields two rows with the same VCHRNO.
            return _dbConnectionInfo.getList(conUser, "SELECT m.[VCHRNO], m.[TRNDATE], m.[BILLTO], p.[MCODE], p.[QUANTITY], p.[RATE], p.[AMOUNT] FROM [dbo].[TRNMAIN] m JOIN [dbo].[TRNPROD] p ON p.[VCHRNO] = m.[VCHRNO] WHERE p.[MCODE] = @MCODE AND m.[BILLTO] = @BILLTO ORDER BY m.[TRNDATE] DESC",
                new { MCODE = RequestBody.Value(queryObj, "MCODE"), BILLTO = RequestBody.Value(queryObj, "BILLTO") });
        }

        public Task<FunctionResponse> getMCODEusingBCODE(ConnectingUser conUser, object queryObj)
        {
            // Only the BCODE field of the body is read, and the lookup itself is shared with
            // callers that already hold the barcode string.
            return getMCODEusingBARCODE(conUser, RequestBody.Value(queryObj, "BCODE"));
        }

        public Task<FunctionResponse> getMCODEusingBARCODE(ConnectingUser conUser, string BCODE)
        {
            return _dbConnectionInfo.Run(conUser, async con =>
            {
                // With no ORDER BY, QueryFirstOrDefaultAsync returns one of the matches when
                // several items share a barcode, and which one is not fixed. The dynamic row
                // carries only MCODE and DESCA.
                var item = await con.QueryFirstOrDefaultAsync("SELECT [MCODE], [DESCA] FROM [dbo].[MENUITEM] WHERE [BARCODE] = @BCODE", new { BCODE });
                if (item == null)
                    return new FunctionResponse { status = "error", result = "No item has the barcode " + BCODE };
                return new FunctionResponse { status = "ok", result = item };
            });
        }
    }
}
