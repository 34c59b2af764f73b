/*
 * Lists the active wallet payment modes for billing, running one query on a connection from
 * DbConnectionInfo.Run.
 */
using Dapper;
using ImsPosLibraryCore.Models;
using System.Threading.Tasks;

namespace ERPServer.DataAccess
{
    /// <summary>
    /// Tenders at billing: the wallets among the payment modes (PAYMENTMODE, TYPE 'Wallet').
    /// </summary>
    public class TenderDAL
    {
        private readonly DbConnectionInfo _dbConnectionInfo;

        public TenderDAL(DbConnectionInfo dbConnectionInfo)
        {
            _dbConnectionInfo = dbConnectionInfo;
        }

        public Task<FunctionResponse> WalletName(ConnectingUser conUser)
        {
            // ISNULL(STATUS, 1) = 1 keeps rows with no STATUS as active and drops those whose
            // STATUS is 0 or any other value; PAYMENTMODENAME comes back as WalletName.
            return _dbConnectionInfo.Run(conUser, async con => new FunctionResponse
            {
                status = "ok",
                result = await con.QueryAsync("SELECT PAYMENTMODEID, PAYMENTMODENAME WalletName, ACID FROM PAYMENTMODE WHERE TYPE = 'Wallet' AND ISNULL(STATUS, 1) = 1 ORDER BY PAYMENTMODENAME")
            });
        }
    }
}
