using Dapper;
using ImsPosLibraryCore.Models;
using System;
using System.Threading.Tasks;

namespace ERPServer.DataAccess
{
    /// <summary>
    /// The map: salesmen's outlet visits (OUTLETVISIT), and the distributors (PTYPE 'D') and
    /// retailers (PTYPE 'R') of RMD_ACLIST with their coordinates; a retailer is on a route
    /// (ROUTECODE), a route belongs to a distributor (RouteMaster.SelectedDistributor).
    /// </summary>
    public class GeoLocationTrackingDAL
    {
        private readonly DbConnectionInfo _dbConnectionInfo;

        public GeoLocationTrackingDAL(DbConnectionInfo dbConnectionInfo)
        {
            _dbConnectionInfo = dbConnectionInfo;
        }

        /// <summary>
        /// The outlets that the salesman visited on the day of date.
        /// </summary>
        public Task<FunctionResponse> GetOutletVisitedList(ConnectingUser conUser, string ssmCode, string date)
        {
            return _dbConnectionInfo.Run(conUser, async con =>
            {
                DateTime day = DateTime.Parse(date).Date;
                var visits = await con.QueryAsync("SELECT V.[SSMCODE], V.[ACID], A.[ACNAME], A.[ADDRESS], V.[VISITDATE], V.[LATITUDE], V.[LONGITUDE] FROM [dbo].[OUTLETVISIT] V LEFT JOIN [dbo].[RMD_ACLIST] A ON A.[ACID] = V.[ACID]"
                    + " WHERE V.[SSMCODE] = @ssmCode AND V.[VISITDATE] >= @day AND V.[VISITDATE] < @next ORDER BY V.[VISITDATE]", new { ssmCode, day, next = day.AddDays(1) });
                return new FunctionResponse { status = "ok", result = visits };
            });
        }

        /// <summary>
        /// The retailers, of the distributor's routes and of the route where they are given.
        /// </summary>
        public Task<FunctionResponse> GetOutletListForMap(ConnectingUser conUser, string distributorId, string routeCode)
        {
            return _dbConnectionInfo.getList(conUser, "SELECT A.[ACID], A.[ACNAME], A.[ADDRESS], A.[ROUTECODE], R.[RouteName], R.[SelectedDistributor] AS DistributorId, A.[LATITUDE], A.[LONGITUDE] FROM [dbo].[RMD_ACLIST] A LEFT JOIN [dbo].[RouteMaster] R ON R.[RouteCode] = A.[ROUTECODE]"
                + " WHERE A.[PTYPE] = 'R' AND (@distributorId IS NULL OR R.[SelectedDistributor] = @distributorId) AND (@routeCode IS NULL OR A.[ROUTECODE] = @routeCode) ORDER BY A.[ACNAME]",
                new { distributorId = string.IsNullOrEmpty(distributorId) ? null : distributorId, routeCode = string.IsNullOrEmpty(routeCode) ? null : routeCode });
        }

        public Task<FunctionResponse> getDistributorList(ConnectingUser conUser)
        {
            return _dbConnectionInfo.getList(conUser, "SELECT [ACID], [ACNAME], [ADDRESS], [LATITUDE], [LONGITUDE] FROM [dbo].[RMD_ACLIST] WHERE [PTYPE] = 'D' ORDER BY [ACNAME]");
        }

        public Task<FunctionResponse> getRouteByDistributor(ConnectingUser conUser, string distributorId)
        {
            return _dbConnectionInfo.getList(conUser, "SELECT [RouteCode], [RouteName] FROM [dbo].[RouteMaster] WHERE [SelectedDistributor] = @distributorId ORDER BY [RouteName]", new { distributorId });
        }
    }
}
