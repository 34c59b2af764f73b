/*
 * Lists, reads and saves merchandisers through DbConnectionInfo. The single read filters by
 * merchandiser id and, only when a distributor code is given, also by that code.
 */
using Dapper;
using ImsPosLibraryCore.Models;
using System.Threading.Tasks;

namespace ERPServer.DataAccess
{
    /// <summary>
    /// Merchandisers (table MERCHANDISER, key MERCHANDISERID), each of a distributor (DMCODE).
    /// </summary>
    public class MercendizerDAL
    {
        private const string MerchandiserQuery = "SELECT [MERCHANDISERID], [DMCODE], [NAME], [MOBILE], [ADDRESS] FROM [dbo].[MERCHANDISER]";
        private readonly DbConnectionInfo _dbConnectionInfo;

        public MercendizerDAL(DbConnectionInfo dbConnectionInfo)
        {
            _dbConnectionInfo = dbConnectionInfo;
        }

        public Task<FunctionResponse> saveMercendizer(ConnectingUser conUser, object param)
        {
            // The untyped request is handed unchanged to the generic save, keyed on
            // MERCHANDISERID.
            return _dbConnectionInfo.SaveInDatabase(conUser, param, "[dbo].[MERCHANDISER]", "MERCHANDISERID", "Merchandiser");
        }

        public Task<FunctionResponse> getMerchandiserList(ConnectingUser conUser)
        {
            return _dbConnectionInfo.getList(conUser, MerchandiserQuery + " ORDER BY [NAME]");
        }

        public Task<FunctionResponse> getMerchandiserMaster(ConnectingUser conUser, string MERCHANDISERID, string DMCODE)
        {
            return _dbConnectionInfo.Run(conUser, async con =>
            {
                // Example: ("M1", null) or ("M1", "") matches on MERCHANDISERID alone, while
                // ("M1", "D2") also requires DMCODE = 'D2'. DMCODE is always sent as a parameter
                // but is referenced only when the clause is added.
                var merchandiser = await con.QueryFirstOrDefaultAsync(MerchandiserQuery + " WHERE [MERCHANDISERID] = @MERCHANDISERID" + (string.IsNullOrEmpty(DMCODE) ? "" : " AND [DMCODE] = @DMCODE"), new { MERCHANDISERID, DMCODE });
                if (merchandiser == null)
                    return new FunctionResponse { status = "error", result = "Merchandiser not found" };
                return new FunctionResponse { status = "ok", result = merchandiser };
            });
        }
    }
}
