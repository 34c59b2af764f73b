/*
 * Inserts one USERACTIVITYLOG row per call, stamped with the database's GETDATE() and this
 * server's machine name.
 */
using System;
using System.Data.SqlClient;
using Dapper;

namespace ImsPosLibraryCore.DataAccessLayer
{
    /// <summary>
    /// Writes what a user did (sign-out and the like) to USERACTIVITYLOG of the company database.
    /// </summary>
    public static class ActivityLog
    {
        /// <summary>
        /// Never throws: the result is "ok" on success or the exception's message otherwise, so
        /// callers must compare it with "ok" to detect failure.
        /// </summary>
        public static string SetUserActivityLog(string user, string connectionString, string sessionId, string formName, string activity, string voucherNo, string company, string remarks)
        {
            try
            {
                // Dapper opens the closed connection for the single command.
                using (var con = new SqlConnection(connectionString))
                {
                    con.Execute("INSERT INTO USERACTIVITYLOG (USERNAME, SESSIONID, FORMNAME, ACTIVITY, VCHRNO, COMPANY, REMARKS, STAMP, HOSTNAME) VALUES (@user, @sessionId, @formName, @activity, @voucherNo, @company, @remarks, GETDATE(), @host)",
                        new { user, sessionId, formName, activity, voucherNo, company, remarks, host = Environment.MachineName });
                }
                return "ok";
            }
            catch (Exception ex)
            {
                return ex.Message;
            }
        }
    }
}
