/*
 * Reads point settings joined to their membership names, reads the membership categories, and
 * saves, fetches or deletes settings. savePoint takes a list and saves it one setting at a time
 * through SaveInDatabase, each as its own request carrying the list's mode. The single-row read
 * and the delete use DbConnectionInfo.Run and match by PointSettingID.
 */
using Dapper;
using ImsPosLibraryCore.Models;
using System.Collections.Generic;
using System.Threading.Tasks;

namespace ERPServer.DataAccess
{
    /// <summary>
    /// Point settings (table POINTSETTING, key PointSettingID, an identity): the points each
    /// membership category (MEMBERSHIP) earns for an amount.
    /// </summary>
    public class PointSettingDal
    {
        /// <summary>
        /// The LEFT JOIN keeps settings whose MembershipID has no MEMBERSHIP row, with a null
        /// MembershipName.
        /// </summary>
        private const string PointQuery = "SELECT p.[PointSettingID], p.[MembershipID], s.[MembershipName], p.[Amount], p.[Points], p.[PointValue], p.[STATUS] FROM [dbo].[POINTSETTING] p LEFT JOIN [dbo].[MEMBERSHIP] s ON s.[MembershipID] = p.[MembershipID]";
        private readonly DbConnectionInfo _dbConnectionInfo;

        public PointSettingDal(DbConnectionInfo dbConnectionInfo)
        {
            _dbConnectionInfo = dbConnectionInfo;
        }

        public Task<FunctionResponse> getPointSettingList(ConnectingUser conUser)
        {
            return _dbConnectionInfo.getList(conUser, PointQuery + " ORDER BY p.[PointSettingID]");
        }

        public Task<FunctionResponse> getMemberShipCategoryList(ConnectingUser conUser)
        {
            return _dbConnectionInfo.getList(conUser, "SELECT [MembershipID], [MembershipName] FROM [dbo].[MEMBERSHIP] ORDER BY [MembershipName]");
        }

        public Task<FunctionResponse> getPointSettingPagedList(ConnectingUser conUser, int currentPage, int maxResultCount, string sort, string filters)
        {
            return _dbConnectionInfo.getPagedList(conUser, PointQuery, currentPage, maxResultCount, sort, filters, "PointSettingID");
        }

        /// <summary>
        /// Saves each setting of the list in the request's mode; the first that fails stops the
        /// save with its answer. result2 holds the keys saved.
        /// </summary>
        public async Task<FunctionResponse> savePoint(ConnectingUser conUser, FunctionRequest<List<PointSetting>> param)
        {
            // A null request, a null list or an empty list is refused before anything is saved.
            if (param?.data == null || param.data.Count == 0)
                return new FunctionResponse { status = "error", result = "No point settings to save" };
            var keys = new List<object>();
            foreach (var setting in param.data)
            {
                // Each call is separate, and this loop opens no transaction around them, so
                // settings saved before a failing one stay saved. With three settings where the
                // second fails, the first is stored and the second's answer is returned.
                var saved = await _dbConnectionInfo.SaveInDatabase(conUser, new FunctionRequest<PointSetting> { mode = param.mode, data = setting }, "[dbo].[POINTSETTING]", "PointSettingID", "Point setting");
                if (saved.status != "ok")
                    return saved;
                // The result2 of each save is collected in order, so two saved settings give a
                // list of their two result2 values.
                keys.Add(saved.result2);
            }
            return new FunctionResponse { status = "ok", result = "Point setting saved", result2 = keys };
        }

        public Task<FunctionResponse> getPointMaster(ConnectingUser conUser, FunctionRequest<PointSetting> queryObj)
        {
            return _dbConnectionInfo.Run(conUser, async con =>
            {
                // A null request or null data gives a null PointSettingID, which no row matches,
                // so the answer is "Point setting not found".
                var setting = await con.QueryFirstOrDefaultAsync(PointQuery + " WHERE p.[PointSettingID] = @PointSettingID", new { queryObj?.data?.PointSettingID });
                if (setting == null)
                    return new FunctionResponse { status = "error", result = "Point setting not found" };
                return new FunctionResponse { status = "ok", result = setting };
            });
        }

        public Task<FunctionResponse> deletePointMaster(ConnectingUser conUser, FunctionRequest<PointSetting> queryObj)
        {
            return _dbConnectionInfo.Run(conUser, async con =>
            {
                // The affected-row count tells a deleted setting from a missing one; a null key
                // also deletes nothing.
                int rows = await con.ExecuteAsync("DELETE FROM [dbo].[POINTSETTING] WHERE [PointSettingID] = @PointSettingID", new { queryObj?.data?.PointSettingID });
                if (rows == 0)
                    return new FunctionResponse { status = "error", result = "Point setting not found" };
                return new FunctionResponse { status = "ok", result = "Point setting deleted" };
            });
        }
    }
}
