/*
 * Answers salesman, member, party and route requests by adding WHERE and ORDER BY text to three
 * base queries and running them through the shared DbConnectionInfo, as plain lists, pages, single
 * records, scalars or a DataSet. Every filter value goes in an anonymous parameter object whose
 * property names match the @ placeholders. Most unfiltered pages go through Page, which fills in a
 * missing request. The by-salesman and by-route pages take their paging fields one by one and call
 * getPagedList directly.
 */
using Dapper;
using ERPServer.Models;
using ImsPosLibraryCore.Models;
using System.Data;
using System.Threading.Tasks;

namespace ERPServer.DataAccess
{
    /// <summary>
    /// Salesmen (table SALESMAN, key SALESMANID; TYPE "RSM", "ASM", ...; PARENT the one above), their
    /// routes (RouteMaster through SalesmanRoute) and the parties on them (RMD_ACLIST by PTYPE: C
    /// customer, R retailer, D distributor, I importer) and members (MEMBERS).
    /// </summary>
    public class SalesmanDAL
    {
        /// <summary>
        /// Has no WHERE, so callers append either a WHERE clause or just an ORDER BY.
        /// </summary>
        private const string SalesmanQuery = "SELECT [SALESMANID], [NAME], [SSMCODE], [TYPE], [PARENT], [COMPANYID], [DOB], [ADDRESS], [TELNO], [MOBILE], [EMAIL] FROM [dbo].[SALESMAN]";
        /// <summary>
        /// Already has a WHERE on PTYPE, so further filters are appended with AND. Every caller
        /// must also pass PTYPE in its parameter object.
        /// </summary>
        private const string PartyQuery = "SELECT [ACID], [ACNAME], [PTYPE], [ADDRESS], [SALESMANID], [ROUTECODE], [COMPANYID] FROM [dbo].[RMD_ACLIST] WHERE [PTYPE] = @PTYPE";
        /// <summary>
        /// One row per salesman and route pair, so a route linked to two salesmen appears twice.
        /// Callers add a WHERE on the R. or S. prefixed columns.
        /// </summary>
        private const string RouteQuery = "SELECT R.[RouteCode], R.[RouteName], R.[status], R.[COMPANYID], S.[SALESMANID], S.[SSMCODE] FROM [dbo].[RouteMaster] R JOIN [dbo].[SalesmanRoute] SR ON SR.[RouteCode] = R.[RouteCode] JOIN [dbo].[SALESMAN] S ON S.[SALESMANID] = SR.[SALESMANID]";
        private readonly DbConnectionInfo _dbConnectionInfo;

        public SalesmanDAL(DbConnectionInfo dbConnectionInfo)
        {
            _dbConnectionInfo = dbConnectionInfo;
        }

        /// <summary>
        /// A null request becomes a default PagedQueryRequestDto, so getPagedList gets that DTO's
        /// default page, size, sort and filters instead of failing on null.
        /// </summary>
        private Task<FunctionResponse> Page(ConnectingUser conUser, PagedQueryRequestDto query, string sql, string defaultSort, object param = null)
        {
            query = query ?? new PagedQueryRequestDto();
            return _dbConnectionInfo.getPagedList(conUser, sql, query.currentPage, query.maxResultCount, query.sort, query.filters, defaultSort, param);
        }

        public Task<FunctionResponse> getSalesmanList(ConnectingUser conUser)
        {
            return _dbConnectionInfo.getList(conUser, SalesmanQuery + " ORDER BY [NAME]");
        }

        public Task<FunctionResponse> getSalesmanByCompanyId(ConnectingUser conUser, string CompanyId)
        {
            // The anonymous object's CompanyId property feeds @CompanyId.
            return _dbConnectionInfo.getList(conUser, SalesmanQuery + " WHERE [COMPANYID] = @CompanyId ORDER BY [NAME]", new { CompanyId });
        }

        public Task<FunctionResponse> getSalesmanPagedList(ConnectingUser conUser, PagedQueryRequestDto query)
        {
            return Page(conUser, query, SalesmanQuery, "NAME");
        }

        public Task<FunctionResponse> getRSMPagedList(ConnectingUser conUser, PagedQueryRequestDto query)
        {
            // The type is sent as a parameter, not written into the SQL text; getASMPagedList
            // differs only in the value "ASM".
            return Page(conUser, query, SalesmanQuery + " WHERE [TYPE] = @TYPE", "NAME", new { TYPE = "RSM" });
        }

        public Task<FunctionResponse> getASMPagedList(ConnectingUser conUser, PagedQueryRequestDto query)
        {
            return Page(conUser, query, SalesmanQuery + " WHERE [TYPE] = @TYPE", "NAME", new { TYPE = "ASM" });
        }

        public Task<FunctionResponse> getSalesOfficerPagedList(ConnectingUser conUser, PagedQueryRequestDto query, string ASM)
        {
            // ASM is matched against PARENT, so this pages the salesmen whose PARENT is that
            // value.
            return Page(conUser, query, SalesmanQuery + " WHERE [PARENT] = @ASM", "NAME", new { ASM });
        }

        public Task<FunctionResponse> getMemberPagedList(ConnectingUser conUser, PagedQueryRequestDto query)
        {
            // Members have no base query of their own; the default sort is MEMID.
            return Page(conUser, query, "SELECT [MEMID], [FNAME], [LNAME], [MOBILE], [SALESMANID] FROM [dbo].[MEMBERS]", "MEMID");
        }

        public Task<FunctionResponse> getRetailerPagedList(ConnectingUser conUser, PagedQueryRequestDto query)
        {
            // The retailer, distributor and importer pages share PartyQuery and differ only in the
            // PTYPE they pass: R, D or I.
            return Page(conUser, query, PartyQuery, "ACNAME", new { PTYPE = "R" });
        }

        public Task<FunctionResponse> getDistributorCodePagedList(ConnectingUser conUser, PagedQueryRequestDto query)
        {
            return Page(conUser, query, PartyQuery, "ACNAME", new { PTYPE = "D" });
        }

        public Task<FunctionResponse> getImporterCodePagedList(ConnectingUser conUser, PagedQueryRequestDto query)
        {
            return Page(conUser, query, PartyQuery, "ACNAME", new { PTYPE = "I" });
        }

        public Task<FunctionResponse> getSalesman(ConnectingUser conUser, object queryObj)
        {
            // The id comes out of the request body through RequestBody.Field; getRecord gets the
            // message to give when no row matches.
            return _dbConnectionInfo.getRecord<dynamic>(conUser, SalesmanQuery + " WHERE [SALESMANID] = @SALESMANID", new { SALESMANID = RequestBody.Field(queryObj, "SALESMANID") }, "Salesman not found");
        }

        public Task<FunctionResponse> saveSalesman(ConnectingUser conUser, object param)
        {
            return _dbConnectionInfo.SaveInDatabase(conUser, param, "[dbo].[SALESMAN]", "SALESMANID", "Salesman");
        }

        public Task<FunctionResponse> getCustomerPagedListBySalesMan(ConnectingUser conUser, int currentPage, int maxResultCount, string sort, string filters, string salesManID)
        {
            // Customers are PTYPE "C", limited to the parties whose SALESMANID is salesManID.
            return _dbConnectionInfo.getPagedList(conUser, PartyQuery + " AND [SALESMANID] = @salesManID", currentPage, maxResultCount, sort, filters, "ACNAME", new { PTYPE = "C", salesManID });
        }

        public Task<FunctionResponse> getPagedCustomerListBySalesmanAndRoute(ConnectingUser conUser, int currentPage, int maxResultCount, string sort, string filters, string salesManId, string route)
        {
            // Same SQL as the retailer version below; only PTYPE differs, C here and R there.
            return _dbConnectionInfo.getPagedList(conUser, PartyQuery + " AND [SALESMANID] = @salesManId AND [ROUTECODE] = @route", currentPage, maxResultCount, sort, filters, "ACNAME", new { PTYPE = "C", salesManId, route });
        }

        public Task<FunctionResponse> getPagedRetailerListBySalesmanAndRouteId(ConnectingUser conUser, int currentPage, int maxResultCount, string sort, string filters, string salesManId, string route)
        {
            return _dbConnectionInfo.getPagedList(conUser, PartyQuery + " AND [SALESMANID] = @salesManId AND [ROUTECODE] = @route", currentPage, maxResultCount, sort, filters, "ACNAME", new { PTYPE = "R", salesManId, route });
        }

        public Task<FunctionResponse> getRoutePagedListBySalesMan(ConnectingUser conUser, int currentPage, int maxResultCount, string sort, string filters, string salesManID)
        {
            // The default sort RouteName is the column name in RouteQuery's select list, without
            // the R. prefix.
            return _dbConnectionInfo.getPagedList(conUser, RouteQuery + " WHERE S.[SALESMANID] = @salesManID", currentPage, maxResultCount, sort, filters, "RouteName", new { salesManID });
        }

        public Task<FunctionResponse> getRouteBySalesMan(ConnectingUser conUser, string SSMCODE)
        {
            // Matches on the salesman's SSMCODE, not on SALESMANID, and lists that salesman's
            // routes by name.
            return _dbConnectionInfo.getList(conUser, RouteQuery + " WHERE S.[SSMCODE] = @SSMCODE ORDER BY R.[RouteName]", new { SSMCODE });
        }

        public Task<FunctionResponse> GetSalesmanFromRouteCode(ConnectingUser conUser, string routeCode)
        {
            // The reverse lookup: the salesmen linked to one route, ordered by SSMCODE.
            return _dbConnectionInfo.getList(conUser, RouteQuery + " WHERE R.[RouteCode] = @routeCode ORDER BY S.[SSMCODE]", new { routeCode });
        }

        public Task<FunctionResponse> GetRouteNameBySalesmanandRouteCode(ConnectingUser conUser, string SSMCODE, string ROUTECODE)
        {
            // RouteQuery is wrapped as a derived table so its output columns can be named through
            // R. ExecuteScalarAsync takes the first column of the first row, or null when none
            // match, and RequestBody.Found gets that value with the label "Route".
            return _dbConnectionInfo.Run(conUser, async con =>
                RequestBody.Found(await con.ExecuteScalarAsync<string>("SELECT R.[RouteName] FROM (" + RouteQuery + ") R WHERE R.[SSMCODE] = @SSMCODE AND R.[RouteCode] = @ROUTECODE", new { SSMCODE, ROUTECODE }), "Route"));
        }

        public Task<FunctionResponse> getssmcodeBySalesMan(ConnectingUser conUser, string SALESMANID)
        {
            // Looks up one SSMCODE by SALESMANID; a missing salesman gives null, which goes to
            // RequestBody.Found with the label "Salesman".
            return _dbConnectionInfo.Run(conUser, async con =>
                RequestBody.Found(await con.ExecuteScalarAsync<string>("SELECT [SSMCODE] FROM [dbo].[SALESMAN] WHERE [SALESMANID] = @SALESMANID", new { SALESMANID }), "Salesman"));
        }

        /// <summary>
        /// Every salesman, as the one table of a DataSet (the workbook's sheet).
        /// </summary>
        public Task<FunctionResponse> getSalesmanExcel(ConnectingUser conUser)
        {
            // "Salesman" is passed with the query to getDataSet; the rows are ordered by id.
            return _dbConnectionInfo.getDataSet(conUser, "Salesman", SalesmanQuery + " ORDER BY [SALESMANID]");
        }
    }
}
