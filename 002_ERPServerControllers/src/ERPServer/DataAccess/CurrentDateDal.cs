/*
 * Returns the current date and time as read from the database server rather than from the machine
 * running this code.
 */
using Dapper;
using ImsPosLibraryCore.Models;
using System;
using System.Threading.Tasks;

namespace ERPServer.DataAccess
{
    /// <summary>
    /// Today's date as the company database's server has it.
    /// </summary>
    public class CurrentDateDal
    {
        private readonly DbConnectionInfo _dbConnectionInfo;

        public CurrentDateDal(DbConnectionInfo dbConnectionInfo)
        {
            _dbConnectionInfo = dbConnectionInfo;
        }

        public Task<FunctionResponse> getCurrentDate(ConnectingUser conUser)
        {
            // GETDATE() returns the server's local time including the time of day, so a caller
            // that wants only the date has to drop the time itself.
            return _dbConnectionInfo.Run(conUser, async con =>
                new FunctionResponse { status = "ok", result = await con.ExecuteScalarAsync<DateTime>("SELECT GETDATE()") });
        }
    }
}
