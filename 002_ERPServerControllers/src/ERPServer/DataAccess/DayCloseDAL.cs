using Dapper;
using ImsPosLibraryCore.Models;
using System;
using System.Threading.Tasks;

namespace ERPServer.DataAccess
{
    /// <summary>
    /// Day close: the days closed for transactions in each division (DAYCLOSE); and the sync of
    /// transactions to the central server (SETTING's EnableTransactionSync) with its report.
    /// </summary>
    public class DayCloseDAL
    {
        private readonly DbConnectionInfo _dbConnectionInfo;

        public DayCloseDAL(DbConnectionInfo dbConnectionInfo)
        {
            _dbConnectionInfo = dbConnectionInfo;
        }

        /// <summary>Closes today for the user's division, unless it is closed.</summary>
        public Task<FunctionResponse> saveDayCloseInfo(ConnectingUser user)
        {
            return _dbConnectionInfo.Run(user, async con =>
            {
                var day = new { date = DateTime.Today, DIVISION = user.userProfile.userDivision, user.userProfile.CompanyInfo.PhiscalID, user.user };
                if (await con.ExecuteScalarAsync<int>("SELECT COUNT(*) FROM DAYCLOSE WHERE CLOSEDATE = @date AND DIVISION = @DIVISION", day) > 0)
                    return new FunctionResponse { status = "error", result = "Day " + day.date.ToString("yyyy-MM-dd") + " is already closed" };
                await con.ExecuteAsync("INSERT INTO DAYCLOSE (CLOSEDATE, DIVISION, PhiscalID, USERNAME, STAMP) VALUES (@date, @DIVISION, @PhiscalID, @user, GETDATE())", day);
                return new FunctionResponse { status = "ok", result = "Day " + day.date.ToString("yyyy-MM-dd") + " closed" };
            });
        }

        /// <summary>"ok" while the day is open for transactions, "error" once it is closed.</summary>
        public Task<FunctionResponse> checkDayClose(ConnectingUser user, string date)
        {
            return _dbConnectionInfo.Run(user, async con =>
            {
                DateTime day = DateTime.Parse(date).Date;
                if (await con.ExecuteScalarAsync<int>("SELECT COUNT(*) FROM DAYCLOSE WHERE CLOSEDATE = @day AND DIVISION = @DIVISION", new { day, DIVISION = user.userProfile.userDivision }) > 0)
                    return new FunctionResponse { status = "error", result = "Day " + day.ToString("yyyy-MM-dd") + " is closed" };
                return new FunctionResponse { status = "ok", result = "Day " + day.ToString("yyyy-MM-dd") + " is open" };
            });
        }

        public Task<FunctionResponse> disableTransactionSync(ConnectingUser user)
        {
            return _dbConnectionInfo.Run(user, async con =>
            {
                await con.ExecuteAsync("UPDATE SETTING SET EnableTransactionSync = 0");
                return new FunctionResponse { status = "ok", result = "Transaction sync disabled" };
            });
        }

        /// <summary>Whether sync is on, and the vouchers of the user's division and year by type.</summary>
        public Task<FunctionResponse> getTransactionSyncReport(ConnectingUser user)
        {
            return _dbConnectionInfo.Run(user, async con => new FunctionResponse
            {
                status = "ok",
                result = await con.QueryAsync("SELECT VOUCHERPREFIX, COUNT(*) VOUCHERS, SUM(NETAMNT) AMOUNT FROM TRNMAIN WHERE DIVISION = @DIVISION AND PhiscalID = @PhiscalID GROUP BY VOUCHERPREFIX ORDER BY VOUCHERPREFIX",
                    new { DIVISION = user.userProfile.userDivision, user.userProfile.CompanyInfo.PhiscalID }),
                result2 = await con.ExecuteScalarAsync<int?>("SELECT TOP 1 EnableTransactionSync FROM SETTING") ?? 0
            });
        }
    }
}
