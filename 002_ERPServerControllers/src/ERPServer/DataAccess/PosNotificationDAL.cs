/*
 * Lists, counts, fetches and marks read the notifications addressed to the user's company. Every
 * query is filtered by TOCOMPANY, with the company taken from the user's profile by Company. The
 * base query already holds that WHERE, so the single-row and paged reads add to it, while the
 * count and the update repeat the filter themselves.
 */
using Dapper;
using ImsPosLibraryCore.Models;
using Newtonsoft.Json.Linq;
using System.Threading.Tasks;

namespace ERPServer.DataAccess
{
    /// <summary>
    /// The notifications sent to the user's company (POS_NOTIFICATION rows whose TOCOMPANY is its
    /// COMPANYID); ISSEEN marks those read.
    /// </summary>
    public class PosNotificationDAL
    {
        private const string NotificationQuery = "SELECT [ID], [FROMCOMPANY], [TOCOMPANY], [TIMESTAMP], [MESSAGE], [TYPE], [REFNO], [REMARKS], [ISSEEN], [ISDOWNLOADED], [USERID], [BILLAMOUNT] FROM [dbo].[POS_NOTIFICATION] WHERE [TOCOMPANY] = @company";
        private readonly DbConnectionInfo _dbConnectionInfo;

        public PosNotificationDAL(DbConnectionInfo dbConnectionInfo)
        {
            _dbConnectionInfo = dbConnectionInfo;
        }

        /// <summary>
        /// Company gives null when the profile or its CompanyInfo is missing. TOCOMPANY = NULL
        /// matches no row, so lists come back empty and lookups fail as not found.
        /// </summary>
        private static string Company(ConnectingUser conUser)
        {
            return conUser.userProfile?.CompanyInfo?.COMPANYID;
        }

        public Task<FunctionResponse> getNotificationList(ConnectingUser conUser)
        {
            return _dbConnectionInfo.getList(conUser, NotificationQuery + " ORDER BY [TIMESTAMP] DESC", new { company = Company(conUser) });
        }

        public Task<FunctionResponse> getNotificationPagedList(ConnectingUser conUser, int currentPage, int maxResultCount, string sort, string filters)
        {
            return _dbConnectionInfo.getPagedList(conUser, NotificationQuery, currentPage, maxResultCount, sort, filters, "-TIMESTAMP", new { company = Company(conUser) });
        }

        public Task<FunctionResponse> getNotification(ConnectingUser conUser, object queryObj)
        {
            // ID is read from data.ID before Run is reached, so a body without data or ID, or with
            // a non-numeric ID, throws here.
            int id = (int)JObject.FromObject(queryObj)["data"]["ID"];
            return _dbConnectionInfo.Run(conUser, async con =>
            {
                var row = await con.QueryFirstOrDefaultAsync(NotificationQuery + " AND [ID] = @id", new { company = Company(conUser), id });
                if (row == null)
                    return new FunctionResponse { status = "error", result = "Notification not found" };
                return new FunctionResponse { status = "ok", result = row };
            });
        }

        public Task<FunctionResponse> getNotificationCount(ConnectingUser conUser)
        {
            // A null ISSEEN counts as unseen, so only rows whose ISSEEN is non-zero are left out
            // of the count.
            return _dbConnectionInfo.Run(conUser, async con =>
                new FunctionResponse { status = "ok", result = await con.ExecuteScalarAsync<int>("SELECT COUNT(*) FROM [dbo].[POS_NOTIFICATION] WHERE [TOCOMPANY] = @company AND ISNULL([ISSEEN], 0) = 0", new { company = Company(conUser) }) });
        }

        public Task<FunctionResponse> markAsRead(ConnectingUser conUser, int notificationId)
        {
            return _dbConnectionInfo.Run(conUser, async con =>
            {
                // The TOCOMPANY filter keeps the update to the user's own company, so an unknown
                // ID and another company's ID both give "Notification not found". Marking an
                // already read notification again still matches a row and succeeds.
                int rows = await con.ExecuteAsync("UPDATE [dbo].[POS_NOTIFICATION] SET [ISSEEN] = 1 WHERE [ID] = @notificationId AND [TOCOMPANY] = @company", new { notificationId, company = Company(conUser) });
                if (rows == 0)
                    return new FunctionResponse { status = "error", result = "Notification not found" };
                return new FunctionResponse { status = "ok", result = "Notification marked as read" };
            });
        }
    }
}
