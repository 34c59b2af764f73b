/*
 * Serves routes, each salesman's weekday schedule on a route, and five code-and-name look-ups,
 * passing every query to DbConnectionInfo. The paged reads all go through Page, and each gives its
 * own name column as the default sort. The single reads answer with status "error" and a message
 * when no row matches. saveRouteSchedule replaces one salesman's schedule row inside a
 * transaction.
 */
using Dapper;
using ERPServer.Models;
using ERPServer.Models.Dto;
using ImsPosLibraryCore.Models;
using System;
using System.Data;
using System.Threading.Tasks;

namespace ERPServer.DataAccess
{
    /// <summary>
    /// Routes (table RouteMaster, key RouteCode), the salesmen's weekdays on them (ROUTESCHEDULE)
    /// and the route look-ups (HQMASTER, BUSINESSTYPE, TRADETYPE, OUTLETTYPE, TRADECHANNEL).
    /// </summary>
    public class RouteMasterDAL
    {
        /// <summary>
        /// The shared column list has no WHERE or ORDER BY, so each caller appends its own clause.
        /// </summary>
        private const string RouteQuery = "SELECT [RouteCode], [RouteName], [status], [STAMP], [CreateBy], [UpdatedBy], [Sunday], [Monday], [Tuesday], [Wednesday], [Thursday], [Friday], [Saturday], [COMPANYID], [SelectedDistributor], [Importer] FROM [dbo].[RouteMaster]";
        /// <summary>
        /// There is one row per route and salesman, with a column for each weekday.
        /// </summary>
        private const string ScheduleQuery = "SELECT [RouteCode], [SalesmanID], [Sunday], [Monday], [Tuesday], [Wednesday], [Thursday], [Friday], [Saturday] FROM [dbo].[ROUTESCHEDULE]";
        private readonly DbConnectionInfo _dbConnectionInfo;

        public RouteMasterDAL(DbConnectionInfo dbConnectionInfo)
        {
            _dbConnectionInfo = dbConnectionInfo;
        }

        public Task<FunctionResponse> getRouteMasterList(ConnectingUser conUser)
        {
            return _dbConnectionInfo.getList<RouteMasterDto>(conUser, RouteQuery + " ORDER BY [RouteName]");
        }

        public Task<FunctionResponse> getRouteMasterPagedList(ConnectingUser conUser, PagedQueryRequestDto query)
        {
            return Page(conUser, RouteQuery, query, "RouteName");
        }

        public Task<FunctionResponse> getHQPagedList(ConnectingUser conUser, PagedQueryRequestDto query)
        {
            return Page(conUser, "SELECT [CODE], [NAME] FROM [dbo].[HQMASTER]", query, "NAME");
        }

        public Task<FunctionResponse> getBusinessTypePagedList(ConnectingUser conUser, PagedQueryRequestDto query)
        {
            return Page(conUser, "SELECT [CODE], [NAME] FROM [dbo].[BUSINESSTYPE]", query, "NAME");
        }

        public Task<FunctionResponse> getTradeTypePagedList(ConnectingUser conUser, PagedQueryRequestDto query)
        {
            return Page(conUser, "SELECT [CODE], [NAME] FROM [dbo].[TRADETYPE]", query, "NAME");
        }

        public Task<FunctionResponse> getOutletTypePagedList(ConnectingUser conUser, PagedQueryRequestDto query)
        {
            return Page(conUser, "SELECT [CODE], [NAME] FROM [dbo].[OUTLETTYPE]", query, "NAME");
        }

        public Task<FunctionResponse> getTradeChannelPagedList(ConnectingUser conUser, PagedQueryRequestDto query)
        {
            return Page(conUser, "SELECT [CODE], [NAME] FROM [dbo].[TRADECHANNEL]", query, "NAME");
        }

        private Task<FunctionResponse> Page(ConnectingUser conUser, string select, PagedQueryRequestDto query, string defaultSort)
        {
            // A null request is swapped for a new PagedQueryRequestDto, so that object's own page,
            // size, sort and filter values are sent instead of reading through null.
            query ??= new PagedQueryRequestDto();
            return _dbConnectionInfo.getPagedList(conUser, select, query.currentPage, query.maxResultCount, query.sort, query.filters, defaultSort);
        }

        /// <summary>
        /// queryObj is { data: { RouteCode } } or the bare { RouteCode }.
        /// </summary>
        public Task<FunctionResponse> getRouteMaster(ConnectingUser conUser, object queryObj)
        {
            return _dbConnectionInfo.Run(conUser, async con =>
            {
                // RouteCode is read, ignoring case, from { data: { ... } } or from the bare
                // object. When it is absent the parameter is null, and because = NULL matches no
                // row in SQL, the answer is "Route not found".
                var route = await con.QueryFirstOrDefaultAsync<RouteMasterDto>(RouteQuery + " WHERE [RouteCode] = @RouteCode", new { RouteCode = RequestBody.Value(queryObj, "RouteCode") });
                if (route == null)
                    return new FunctionResponse { status = "error", result = "Route not found" };
                return new FunctionResponse { status = "ok", result = route };
            });
        }

        public Task<FunctionResponse> saveRouteMaster(ConnectingUser conUser, FunctionRequest<RouteMasterDto> param)
        {
            // Hands the request to SaveStamped with RouteCode as the key and "Route" as the entity
            // name.
            return _dbConnectionInfo.SaveStamped(conUser, param, "[dbo].[RouteMaster]", "RouteCode", "Route");
        }

        /// <summary>
        /// The salesmen that serve a route and on which weekdays.
        /// </summary>
        public Task<FunctionResponse> getRoutePlan(ConnectingUser conUser, string RouteCode)
        {
            // Returns the row of every salesman on the route, ordered by SalesmanID.
            return _dbConnectionInfo.getList<RouteSchedule>(conUser, ScheduleQuery + " WHERE [RouteCode] = @RouteCode ORDER BY [SalesmanID]", new { RouteCode });
        }

        /// <summary>
        /// Puts in the salesman's weekdays on the route, in place of those saved before.
        /// </summary>
        public Task<FunctionResponse> saveRouteSchedule(ConnectingUser conUser, RouteSchedule schedule)
        {
            // This check runs before any connection is made: a null schedule or an empty RouteCode
            // gets an error and touches no rows.
            if (schedule == null || string.IsNullOrEmpty(schedule.RouteCode))
                return Task.FromResult(new FunctionResponse { status = "error", result = "No route schedule to save" });
            return _dbConnectionInfo.Run(conUser, async con =>
            {
                // BeginTransaction needs an open connection, so the connection is opened here by
                // hand.
                con.Open();
                using (var tran = con.BeginTransaction())
                {
                    // Deletes only this route-and-salesman pair and leaves the other salesmen on
                    // the route alone. Deleting first keeps the insert from adding a second row
                    // for the pair.
                    await con.ExecuteAsync("DELETE FROM [dbo].[ROUTESCHEDULE] WHERE [RouteCode] = @RouteCode AND [SalesmanID] = @SalesmanID", schedule, tran);
                    await con.ExecuteAsync(_dbConnectionInfo.getInsertStrings(schedule, "[dbo].[ROUTESCHEDULE]"), schedule, tran);
                    // If the delete or the insert throws, the transaction is disposed without
                    // Commit and both steps roll back, so the old row survives.
                    tran.Commit();
                }
                return new FunctionResponse { status = "ok", result = "Route schedule saved" };
            });
        }

        public Task<FunctionResponse> getRouteSchedule(ConnectingUser conUser, string routeCode, int SalesmanID)
        {
            return _dbConnectionInfo.Run(conUser, async con =>
            {
                // Both the route and the salesman must match; when no row does, the answer is
                // "Route schedule not found".
                var schedule = await con.QueryFirstOrDefaultAsync<RouteSchedule>(ScheduleQuery + " WHERE [RouteCode] = @routeCode AND [SalesmanID] = @SalesmanID", new { routeCode, SalesmanID });
                if (schedule == null)
                    return new FunctionResponse { status = "error", result = "Route schedule not found" };
                return new FunctionResponse { status = "ok", result = schedule };
            });
        }

        /// <summary>
        /// A page of the routes that the salesman has a schedule on.
        /// </summary>
        public Task<FunctionResponse> getRoutePagedListBySalesManId(ConnectingUser conUser, int currentPage, int maxResultCount, string sort, string filters, string salesManID)
        {
            // salesManID arrives as text, and anything that is not an int, such as null or "abc",
            // becomes 0, so only schedules with SalesmanID 0 would match. The subquery keeps only
            // routes that have a ROUTESCHEDULE row for that salesman.
            return _dbConnectionInfo.getPagedList(conUser, RouteQuery + " WHERE [RouteCode] IN (SELECT [RouteCode] FROM [dbo].[ROUTESCHEDULE] WHERE [SalesmanID] = @SalesmanID)",
                currentPage, maxResultCount, sort, filters, "RouteName", new { SalesmanID = int.TryParse(salesManID, out int id) ? id : 0 });
        }

        /// <summary>
        /// Every route, as one table for the spreadsheet.
        /// </summary>
        public Task<FunctionResponse> getRouteExcel(ConnectingUser conUser)
        {
            // Returns the whole RouteMaster table in RouteCode order, under the table name
            // "Routes".
            return _dbConnectionInfo.getDataSet(conUser, "Routes", RouteQuery + " ORDER BY [RouteCode]");
        }
    }
}
