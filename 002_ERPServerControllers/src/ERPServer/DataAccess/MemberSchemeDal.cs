/*
 * Reads and saves member schemes by handing SQL or save requests to the shared DbConnectionInfo.
 * The list read and the single-row read reuse one column list and differ only in the clause
 * appended to it. Saving passes the untyped request straight to the generic save, keyed on
 * SCHEMEID.
 */
using Dapper;
using ImsPosLibraryCore.Models;
using System.Threading.Tasks;

namespace ERPServer.DataAccess
{
    /// <summary>
    /// Member schemes (table MEMBERSCHEME, key SCHEMEID).
    /// </summary>
    public class MemberSchemeDal
    {
        /// <summary>
        /// Ends right after the FROM clause so callers can append either an ORDER BY or a WHERE to
        /// it.
        /// </summary>
        private const string MemberSchemeQuery = "SELECT [SCHEMEID], [SCHEMENAME], [DISCOUNT], [VALIDITY], [STATUS] FROM [dbo].[MEMBERSCHEME]";
        private readonly DbConnectionInfo _dbConnectionInfo;

        public MemberSchemeDal(DbConnectionInfo dbConnectionInfo)
        {
            _dbConnectionInfo = dbConnectionInfo;
        }

        public Task<FunctionResponse> getMemberSchemeList(ConnectingUser conUser)
        {
            return _dbConnectionInfo.getList(conUser, MemberSchemeQuery + " ORDER BY [SCHEMENAME]");
        }

        public Task<FunctionResponse> saveMemberScheme(ConnectingUser conUser, object param)
        {
            return _dbConnectionInfo.SaveInDatabase(conUser, param, "[dbo].[MEMBERSCHEME]", "SCHEMEID", "Member scheme");
        }

        /// <summary>
        /// queryObj is { data: { SCHEMEID } } or the bare { SCHEMEID }.
        /// </summary>
        public Task<FunctionResponse> getMemberScheme(ConnectingUser conUser, object queryObj)
        {
            return _dbConnectionInfo.Run(conUser, async con =>
            {
                // The row is read untyped, so the ok result carries Dapper's dynamic row with the
                // five columns above; no match gives null and the error response.
                var scheme = await con.QueryFirstOrDefaultAsync(MemberSchemeQuery + " WHERE [SCHEMEID] = @id", new { id = RequestBody.Value(queryObj, "SCHEMEID") });
                if (scheme == null)
                    return new FunctionResponse { status = "error", result = "Member scheme not found" };
                return new FunctionResponse { status = "ok", result = scheme };
            });
        }
    }
}
