/*
 * Saves discount schedules through the shared DbConnectionInfo, and reads them back with Dapper
 * inside RunNow callbacks that return a finished FunctionResponse. A single read that finds no row
 * becomes an error response rather than a null result.
 */
using Dapper;
using ERPServer.Models;
using ImsPosLibraryCore.Models;
using System;
using System.Data.SqlClient;
using System.Threading.Tasks;

namespace ERPServer.DataAccess
{
    /// <summary>
    /// Discount schedules (table DISCOUNTSCHEDULE, key ScheduleID). The list and the read are
    /// synchronous, as their callers take them.
    /// </summary>
    public class ScheduleDAL
    {
        /// <summary>
        /// Bare select; the list adds ORDER BY [ScheduleName] and the edit read adds a WHERE on
        /// ScheduleID.
        /// </summary>
        private const string ScheduleQuery = "SELECT [ScheduleID], [ScheduleName], [DiscountRate], [DateStart], [DateEnd], [TimeStart], [TimeEnd], [Status] FROM [dbo].[DISCOUNTSCHEDULE]";
        private readonly DbConnectionInfo _dbConnectionInfo;

        public ScheduleDAL(DbConnectionInfo dbConnectionInfo)
        {
            _dbConnectionInfo = dbConnectionInfo;
        }

        public Task<FunctionResponse> saveSchedule(ConnectingUser conUser, FunctionRequest<DiscountScheme> param)
        {
            // The typed request is handed to SaveInDatabase with ScheduleID as the key column.
            return _dbConnectionInfo.SaveInDatabase(conUser, param, "[dbo].[DISCOUNTSCHEDULE]", "ScheduleID", "Schedule");
        }

        public FunctionResponse getAllSchedule(ConnectingUser conUser)
        {
            // Dapper's Query buffers by default, so every row has been read before the callback
            // returns the response.
            return _dbConnectionInfo.RunNow(conUser, con => new FunctionResponse { status = "ok", result = con.Query<DiscountScheme>(ScheduleQuery + " ORDER BY [ScheduleName]") });
        }

        /// <summary>
        /// queryObj is { data: { ScheduleID } } or the bare { ScheduleID }.
        /// </summary>
        public FunctionResponse getScheduleEdit(ConnectingUser conUser, object queryObj)
        {
            return _dbConnectionInfo.RunNow(conUser, con =>
            {
                // RequestBody.Value supplies the ScheduleID from the body; no match gives null.
                var schedule = con.QueryFirstOrDefault<DiscountScheme>(ScheduleQuery + " WHERE [ScheduleID] = @ScheduleID", new { ScheduleID = RequestBody.Value(queryObj, "ScheduleID") });
                // A null result is reported as "Schedule not found" with status "error".
                if (schedule == null)
                    return new FunctionResponse { status = "error", result = "Schedule not found" };
                return new FunctionResponse { status = "ok", result = schedule };
            });
        }
    }
}
