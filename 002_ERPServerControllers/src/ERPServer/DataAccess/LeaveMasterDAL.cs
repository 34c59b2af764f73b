/*
 * Reads and writes the leave calendar for HQs and their distributors. HQ and distributor lists
 * come back paged through getPagedList. Calendar days come back through getList, filtered by
 * fiscal year and, for one month, also by level. SaveDMSCalender writes one set of days for every
 * listed HQ and distributor code, using each code as the LEVELID, all inside one transaction.
 */
using Dapper;
using ERPServer.Models;
using ImsPosLibraryCore.Models;
using System.Collections.Generic;
using System.Linq;
using System.Threading.Tasks;

namespace ERPServer.DataAccess
{
    /// <summary>
    /// The leave calendar (LEAVE_CALENDAR, one row per level and day) of the HQs (HQMASTER) and
    /// their distributors (HQ_DISTRIBUTOR).
    /// </summary>
    public class LeaveMasterDAL
    {
        /// <summary>
        /// Shared column list: both calendar reads append their own WHERE and ORDER BY to it, so a
        /// column added here appears in both.
        /// </summary>
        private const string CalenderQuery = "SELECT [LEVELID], [PhiscalID], [CALENDERDATE], [MONTH], [YEAR], [DAYTYPE], [REMARKS] FROM [dbo].[LEAVE_CALENDAR]";
        private readonly DbConnectionInfo _dbConnectionInfo;

        public LeaveMasterDAL(DbConnectionInfo dbConnectionInfo)
        {
            _dbConnectionInfo = dbConnectionInfo;
        }

        public Task<FunctionResponse> GetAllHQ(ConnectingUser conUser, int currentPage, int maxResultCount, string filter, string sort)
        {
            // Paging, sorting and filtering are left to getPagedList, with NAME given as its
            // column argument.
            return _dbConnectionInfo.getPagedList(conUser, "SELECT [CODE], [NAME] FROM [dbo].[HQMASTER]", currentPage, maxResultCount, sort, filter, "NAME");
        }

        public Task<FunctionResponse> GetDivisionByHQ(ConnectingUser conUser, string hq, int currentPage, int maxResultCount, string filter, string sort)
        {
            return _dbConnectionInfo.getPagedList(conUser, "SELECT [HQ], [DISTRIBUTOR], [NAME] FROM [dbo].[HQ_DISTRIBUTOR] WHERE [HQ] = @hq", currentPage, maxResultCount, sort, filter, "NAME", new { hq });
        }

        public Task<FunctionResponse> getAllSetCalender(ConnectingUser conUser, string phiscalId)
        {
            // Ordered by date first, so the levels set for one day come back together.
            return _dbConnectionInfo.getList(conUser, CalenderQuery + " WHERE [PhiscalID] = @phiscalId ORDER BY [CALENDERDATE], [LEVELID]", new { phiscalId });
        }

        public Task<FunctionResponse> getSetCalenderByMonth(ConnectingUser conUser, string levelId, string phiscalId, int month, int year)
        {
            return _dbConnectionInfo.getList(conUser, CalenderQuery + " WHERE [LEVELID] = @levelId AND [PhiscalID] = @phiscalId AND [MONTH] = @month AND [YEAR] = @year ORDER BY [CALENDERDATE]", new { levelId, phiscalId, month, year });
        }

        /// <summary>
        /// Sets the days for every HQ and distributor listed: a day already set for a level is replaced.
        /// </summary>
        public Task<FunctionResponse> SaveDMSCalender(ConnectingUser conUser, string mode, List<string> hqList, List<string> distributorList, List<LeaveMasterCalenderDto> leaveMasterCalenders)
        {
            // HQ codes and distributor codes go into one list and are stored alike as LEVELID. A
            // null list counts as empty.
            var levels = (hqList ?? new List<string>()).Concat(distributorList ?? new List<string>()).ToList();
            // Returns before any connection is used when there is nothing to write.
            if (levels.Count == 0 || leaveMasterCalenders == null || leaveMasterCalenders.Count == 0)
                return Task.FromResult(new FunctionResponse { status = "error", result = "No HQ, distributor or day to save" });
            return _dbConnectionInfo.Run(conUser, async con =>
            {
                con.Open();
                using (var tran = con.BeginTransaction())
                {
                    // Every level gets every day: with 2 HQs, 1 distributor and 5 days, 15
                    // delete-and-insert pairs run.
                    foreach (var level in levels)
                        foreach (var day in leaveMasterCalenders)
                        {
                            var row = new { LEVELID = level, day.PhiscalID, day.CALENDERDATE, day.MONTH, day.YEAR, day.DAYTYPE, day.REMARKS };
                            // Deleting the level's row for that date first makes a save replace a
                            // day rather than duplicate it. PhiscalID is not part of the match.
                            await con.ExecuteAsync("DELETE FROM [dbo].[LEAVE_CALENDAR] WHERE [LEVELID] = @LEVELID AND [CALENDERDATE] = @CALENDERDATE", row, tran);
                            await con.ExecuteAsync("INSERT INTO [dbo].[LEAVE_CALENDAR] ([LEVELID], [PhiscalID], [CALENDERDATE], [MONTH], [YEAR], [DAYTYPE], [REMARKS]) VALUES (@LEVELID, @PhiscalID, @CALENDERDATE, @MONTH, @YEAR, @DAYTYPE, @REMARKS)", row, tran);
                        }
                    // Without this commit, disposing the transaction rolls back every pair
                    // written, so a failure on any row leaves the calendar as it was.
                    tran.Commit();
                }
                return new FunctionResponse { status = "ok", result = "Calendar saved" };
            });
        }
    }
}
