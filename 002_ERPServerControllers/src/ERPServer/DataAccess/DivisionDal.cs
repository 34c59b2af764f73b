/*
 * Answers the lookups that surround divisions: division lists, pages and single records,
 * warehouses split by whether they belong to the signed-in user's division, voucher types, fiscal
 * years, companies, salesmen with their routes, sales hierarchy entries and beat plans; it also
 * saves divisions and beat plans. Each method only builds the SQL and its parameters and passes
 * them to a DbConnectionInfo helper (getList, getPagedList, SaveInDatabase, InsertInDatabase or
 * Run). The "login" and "not login" methods take the division from the user's profile rather than
 * from the request.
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
    /// Divisions (table DIVISION, key INITIAL), the warehouses and fiscal years around them,
    /// voucher types, and the salesmen, their routes, beat plans and sales hierarchy.
    /// </summary>
    public class DivisionDal
    {
        /// <summary>
        /// Column list shared by the division lists, the paged list and the single read, so they
        /// all map into the same shape.
        /// </summary>
        private const string DivisionQuery = "SELECT [INITIAL], [NAME], [REMARKS], [MAIN], [COMNAME], [COMADD], [COMID], [ACID], [ID], [MSG1], [MSG2], [MSG3], [RATEGROUPID] FROM [dbo].[DIVISION]";
        /// <summary>
        /// Column list shared by the three warehouse reads below.
        /// </summary>
        private const string WarehouseQuery = "SELECT [NAME], [ADDRESS], [ISDEFAULT], [DIVISION], [WarehouseType], [COMPANYID], [STATUS] FROM [dbo].[RMD_WAREHOUSE]";
        private readonly DbConnectionInfo _dbConnectionInfo;

        public DivisionDal(DbConnectionInfo dbConnectionInfo)
        {
            _dbConnectionInfo = dbConnectionInfo;
        }

        public Task<FunctionResponse> getDivisionList(ConnectingUser conUser)
        {
            return _dbConnectionInfo.getList<TDivision>(conUser, DivisionQuery + " ORDER BY [NAME]");
        }

        public Task<FunctionResponse> getAllVoucherType(ConnectingUser conUser)
        {
            return _dbConnectionInfo.getList<dynamic>(conUser, "SELECT [ID], [NAME] FROM [dbo].[VOUCHERTYPE] ORDER BY [ID]");
        }

        public Task<FunctionResponse> getDIV(ConnectingUser conUser)
        {
            return _dbConnectionInfo.getList<dynamic>(conUser, "SELECT [INITIAL], [NAME] FROM [dbo].[DIVISION] ORDER BY [NAME]");
        }

        public Task<FunctionResponse> getDivisionPagedList(ConnectingUser conUser, int currentPage, int maxResultCount, string sort, string filters)
        {
            // Takes the same base query as the other division reads but without an ORDER BY,
            // leaving paging, sorting and filtering to getPagedList, with NAME as its last
            // argument.
            return _dbConnectionInfo.getPagedList(conUser, DivisionQuery, currentPage, maxResultCount, sort, filters, "NAME");
        }

        public Task<FunctionResponse> getDivPagedList(ConnectingUser conUser, PagedQueryRequestDto options)
        {
            return _dbConnectionInfo.getPagedList(conUser, "SELECT [INITIAL], [NAME] FROM [dbo].[DIVISION]", options.currentPage, options.maxResultCount, options.sort, options.filters, "NAME");
        }

        public Task<FunctionResponse> SaveDivision(ConnectingUser conUser, object param)
        {
            return _dbConnectionInfo.SaveInDatabase(conUser, param, "[dbo].[DIVISION]", "INITIAL", "Division");
        }

        /// <summary>
        /// queryObj is { data: { INITIAL } }.
        /// </summary>
        public Task<FunctionResponse> getDivision(ConnectingUser conUser, object queryObj)
        {
            return _dbConnectionInfo.Run(conUser, async con =>
            {
                // A body without "data" leaves data null; the null-conditional then passes a null
                // INITIAL, which matches no row and ends in "Division not found".
                var data = JObject.FromObject(queryObj)["data"];
                var division = await con.QueryFirstOrDefaultAsync<TDivision>(DivisionQuery + " WHERE [INITIAL] = @INITIAL", new { INITIAL = (string)data?["INITIAL"] });
                if (division == null)
                    return new FunctionResponse { status = "error", result = "Division not found" };
                return new FunctionResponse { status = "ok", result = division };
            });
        }

        /// <summary>
        /// The divisions other than the one the user signed in to.
        /// </summary>
        public Task<FunctionResponse> getNotLoginDivisionList(ConnectingUser conUser)
        {
            // A user with no profile or division is compared against the empty string, so every
            // division whose INITIAL is not empty is listed.
            return _dbConnectionInfo.getList<TDivision>(conUser, DivisionQuery + " WHERE [INITIAL] <> @division ORDER BY [NAME]", new { division = conUser.userProfile?.userDivision ?? "" });
        }

        /// <summary>
        /// The warehouses of the division the user signed in to.
        /// </summary>
        public Task<FunctionResponse> getLoginWarehouseList(ConnectingUser conUser)
        {
            // With no profile the division is null, and under SQL Server's default null handling
            // [DIVISION] = @DIVISION then matches no row, so the list comes back empty.
            return getWarehouseByDivision(conUser, conUser.userProfile?.userDivision);
        }

        /// <summary>
        /// The warehouses of the other divisions.
        /// </summary>
        public Task<FunctionResponse> getNotLoginWarehouseList(ConnectingUser conUser)
        {
            // ISNULL turns a missing DIVISION into '', so for a user in division A a warehouse
            // with no division is listed as another division's, while for a user without a
            // division it is exactly those warehouses that are left out.
            return _dbConnectionInfo.getList<Warehouse>(conUser, WarehouseQuery + " WHERE ISNULL([DIVISION], '') <> @division ORDER BY [NAME]", new { division = conUser.userProfile?.userDivision ?? "" });
        }

        public Task<FunctionResponse> getWarehouseByDivision(ConnectingUser conUser, string DIVISION)
        {
            return _dbConnectionInfo.getList<Warehouse>(conUser, WarehouseQuery + " WHERE [DIVISION] = @DIVISION ORDER BY [NAME]", new { DIVISION });
        }

        /// <summary>
        /// The divisions that USERDIVISION gives the named user.
        /// </summary>
        public Task<FunctionResponse> getDivisionByUser(ConnectingUser conUser, string USER)
        {
            // D.* returns every DIVISION column, not the DivisionQuery list; a user with no
            // USERDIVISION rows gets an empty list.
            return _dbConnectionInfo.getList<TDivision>(conUser, "SELECT D.* FROM [dbo].[DIVISION] D INNER JOIN [dbo].[USERDIVISION] U ON U.[DIVISION] = D.[INITIAL] WHERE U.[USERNAME] = @USER ORDER BY D.[NAME]", new { USER });
        }

        public Task<FunctionResponse> getPhiscalYearList(ConnectingUser conUser)
        {
            // Newest fiscal year first, by BeginDate.
            return _dbConnectionInfo.getList<dynamic>(conUser, "SELECT [PhiscalID], [BeginDate], [EndDate] FROM [dbo].[PhiscalYear] ORDER BY [BeginDate] DESC");
        }

        public Task<FunctionResponse> SaveBeatPlan(ConnectingUser conUser, OutletwiseBeat plan)
        {
            // A null plan is answered at once with a completed error task, without calling
            // DbConnectionInfo.
            if (plan == null)
                return Task.FromResult(new FunctionResponse { status = "error", result = "No beat plan to save" });
            return _dbConnectionInfo.InsertInDatabase(conUser, plan, "[dbo].[BEATPLAN]", "", "Beat plan");
        }

        public Task<FunctionResponse> getBeatPlans(ConnectingUser conUser, string companyID)
        {
            return _dbConnectionInfo.getList<OutletwiseBeat>(conUser, "SELECT [COMPANYID], [SSMCODE], [BEAT], [ACID], [VISITDAY] FROM [dbo].[BEATPLAN] WHERE [COMPANYID] = @companyID ORDER BY [SSMCODE], [BEAT]", new { companyID });
        }

        public Task<FunctionResponse> getCompanyIDPagedList(ConnectingUser conUser, PagedQueryRequestDto query)
        {
            return _dbConnectionInfo.getPagedList(conUser, "SELECT [COMPANYID], [NAME] FROM [dbo].[COMPANY]", query.currentPage, query.maxResultCount, query.sort, query.filters, "COMPANYID");
        }

        public Task<FunctionResponse> getSalesmanPagedList(ConnectingUser conUser, PagedQueryRequestDto query, string companyID)
        {
            // The companyID filter is part of the base query, so its value is handed to
            // getPagedList as the last argument beside the paging options.
            return _dbConnectionInfo.getPagedList(conUser, "SELECT [SSMCODE], [NAME], [COMPANYID], [ROUTE] FROM [dbo].[SALESMAN] WHERE [COMPANYID] = @companyID", query.currentPage, query.maxResultCount, query.sort, query.filters, "NAME", new { companyID });
        }

        public Task<FunctionResponse> getSalesmanRoute(ConnectingUser conUser, string ssmcode)
        {
            return _dbConnectionInfo.getList<dynamic>(conUser, "SELECT [SSMCODE], [ROUTE] FROM [dbo].[SALESMAN] WHERE [SSMCODE] = @ssmcode", new { ssmcode });
        }

        public Task<FunctionResponse> getSalesHierarchyByTypePagedList(ConnectingUser conUser, string type, PagedQueryRequestDto dto)
        {
            // Lists one hierarchy TYPE at a time; the type value goes to getPagedList the same way
            // as companyID above.
            return _dbConnectionInfo.getPagedList(conUser, "SELECT [ID], [NAME], [TYPE], [PARENT], [STATUS] FROM [dbo].[SALESHIERARCHY_MASTER] WHERE [TYPE] = @type", dto.currentPage, dto.maxResultCount, dto.sort, dto.filters, "NAME", new { type });
        }
    }
}
