/*
 * Pages, reads and saves states and lists TDS details, mostly through the shared DbConnectionInfo.
 * getActiveStateList opens its own SqlConnection from the user's connection string and catches
 * exceptions itself.
 */
using Dapper;
using ERPServer.Models.DataTables;
using ImsPosLibraryCore.Models;
using System;
using System.Data.SqlClient;
using System.Threading.Tasks;

namespace ERPServer.DataAccess
{
    /// <summary>
    /// States (table STATE, key StateCode; STATUS 1 is active) and the TDS details.
    /// </summary>
    public class StateDAL
    {
        /// <summary>
        /// Bare select, reused by the paged list, the key read and the active list.
        /// </summary>
        private const string StateQuery = "SELECT [StateCode], [StateName], [InputStateCode], [STATUS], [STAMP], [CreateBy], [UpdatedBy] FROM [dbo].[STATE]";
        private readonly DbConnectionInfo _dbConnectionInfo;

        public StateDAL(DbConnectionInfo dbConnectionInfo)
        {
            _dbConnectionInfo = dbConnectionInfo;
        }

        public Task<FunctionResponse> getStatePagedList(ConnectingUser conUser, int currentPage, int maxResultCount, string sort, string filters)
        {
            // Pages over all states, active or not; StateName is the sort used when none is given.
            return _dbConnectionInfo.getPagedList(conUser, StateQuery, currentPage, maxResultCount, sort, filters, "StateName");
        }

        public Task<FunctionResponse> getTDSDetails(ConnectingUser conUser)
        {
            return _dbConnectionInfo.Run(conUser, async con =>
            {
                // Rows are dynamic and ordered by TDSNAME.
                var details = await con.QueryAsync("SELECT [TDSCODE], [TDSNAME], [RATE] FROM [dbo].[TDSDETAILS] ORDER BY [TDSNAME]");
                return new FunctionResponse { status = "ok", result = details };
            });
        }

        public Task<FunctionResponse> saveState(ConnectingUser conUser, FunctionRequest<TState> param)
        {
            // Overwrites any STAMP sent by the client with the server's local time; a request with
            // no data is passed on unchanged.
            if (param?.data != null)
                param.data.STAMP = DateTime.Now;
            return _dbConnectionInfo.SaveInDatabase(conUser, param, "[dbo].[STATE]", "StateCode", "State");
        }

        public Task<FunctionResponse> getState(ConnectingUser conUser, TState param)
        {
            return _dbConnectionInfo.Run(conUser, async con =>
            {
                // Only StateCode is read from param.
                var state = await con.QueryFirstOrDefaultAsync<TState>(StateQuery + " WHERE [StateCode] = @StateCode", new { param.StateCode });
                if (state == null)
                    return new FunctionResponse { status = "error", result = "State not found" };
                return new FunctionResponse { status = "ok", result = state };
            });
        }

        public FunctionResponse getActiveStateList(ConnectingUser conUser)
        {
            try
            {
                // Dapper opens a closed connection for the query and closes it again; the using
                // block disposes it.
                using (var con = new SqlConnection(conUser.userConnectionString))
                {
                    // Only states with STATUS 1 are returned, sorted by name.
                    var states = con.Query<TState>(StateQuery + " WHERE [STATUS] = 1 ORDER BY [StateName]");
                    return new FunctionResponse { status = "ok", result = states };
                }
            }
            catch (Exception ex)
            {
                // Any exception becomes an error response carrying its message, so callers get a
                // FunctionResponse rather than a throw.
                return new FunctionResponse { status = "error", result = ex.Message };
            }
        }
    }
}
