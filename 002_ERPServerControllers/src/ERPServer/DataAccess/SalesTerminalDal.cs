/*
 * Answers sales terminal requests by running fixed SELECT text, with sort, filter or key clauses
 * added, through the shared DbConnectionInfo, and hands saves to its SaveInDatabase. Both
 * single-row reads go through getOne, which pulls the key out of the request body's data object
 * and turns an empty result into a not-found error.
 */
using Dapper;
using ERPServer.Models;
using ImsPosLibraryCore.Models;
using Newtonsoft.Json.Linq;
using System.Threading.Tasks;

namespace ERPServer.DataAccess
{
    /// <summary>
    /// Sales terminals, the counters of a shop (table SALESTERMINAL, key INITIAL), and the client
    /// machines that bill on them (table CLIENTTERMINAL, key CLIENTID).
    /// </summary>
    public class SalesTerminalDal
    {
        /// <summary>
        /// Has no WHERE or ORDER BY, so each caller appends its own clause, or passes it bare to
        /// getPagedList.
        /// </summary>
        private const string TerminalQuery = "SELECT [INITIAL], [NAME], [CATEGORY], [DIVISION], [WAREHOUSE], [STATUS] FROM [dbo].[SALESTERMINAL]";
        /// <summary>
        /// Only getClientTerminal uses this query, through getOne, which appends the WHERE on
        /// CLIENTID.
        /// </summary>
        private const string ClientQuery = "SELECT [CLIENTID], [NAME], [TERMINAL], [IPADDRESS] FROM [dbo].[CLIENTTERMINAL]";
        private readonly DbConnectionInfo _dbConnectionInfo;

        public SalesTerminalDal(DbConnectionInfo dbConnectionInfo)
        {
            _dbConnectionInfo = dbConnectionInfo;
        }

        public Task<FunctionResponse> getSalesTerminalList(ConnectingUser conUser)
        {
            return _dbConnectionInfo.getList(conUser, TerminalQuery + " ORDER BY [NAME]");
        }

        public Task<FunctionResponse> getSalesCounterList(ConnectingUser conUser, PagedQueryRequestDto options)
        {
            // options is read without a null check, so the caller must send it; NAME is the sort
            // column passed when the request gives none.
            return _dbConnectionInfo.getPagedList(conUser, TerminalQuery, options.currentPage, options.maxResultCount, options.sort, options.filters, "NAME");
        }

        public Task<FunctionResponse> saveSalesTerminal(ConnectingUser conUser, object param)
        {
            // The body goes on unchanged; INITIAL is the key column and "Sales terminal" the form
            // name.
            return _dbConnectionInfo.SaveInDatabase(conUser, param, "[dbo].[SALESTERMINAL]", "INITIAL", "Sales terminal");
        }

        /// <summary>
        /// queryObj is { data: { INITIAL } }.
        /// </summary>
        public Task<FunctionResponse> getSalesTerminal(ConnectingUser conUser, object queryObj)
        {
            return getOne(conUser, queryObj, TerminalQuery, "INITIAL", "Sales terminal");
        }

        public Task<FunctionResponse> saveClientTerminal(ConnectingUser conUser, object param)
        {
            return _dbConnectionInfo.SaveInDatabase(conUser, param, "[dbo].[CLIENTTERMINAL]", "CLIENTID", "Client terminal");
        }

        /// <summary>
        /// queryObj is { data: { CLIENTID } }.
        /// </summary>
        public Task<FunctionResponse> getClientTerminal(ConnectingUser conUser, object queryObj)
        {
            return getOne(conUser, queryObj, ClientQuery, "CLIENTID", "Client terminal");
        }

        private Task<FunctionResponse> getOne(ConnectingUser conUser, object queryObj, string query, string key, string formName)
        {
            return _dbConnectionInfo.Run(conUser, async con =>
            {
                // Reads the "data" member of the body. A body without it, or without the key
                // inside it, gives a null value for @key.
                var data = JObject.FromObject(queryObj)["data"];
                // For { data: { INITIAL: "T1" } } this runs TerminalQuery + " WHERE [INITIAL] =
                // @key" with key "T1" and takes the first row, or null when none match.
                var row = await con.QueryFirstOrDefaultAsync(query + " WHERE [" + key + "] = @key", new { key = (string)data?[key] });
                // The message is built from formName, e.g. "Client terminal not found".
                if (row == null)
                    return new FunctionResponse { status = "error", result = formName + " not found" };
                return new FunctionResponse { status = "ok", result = row };
            });
        }
    }
}
