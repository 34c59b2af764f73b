using ImsPosLibraryCore.Models;

namespace ERPServer.DataAccess
{
    /// <summary>
    /// Stockists: StockistController takes it and calls no member yet.
    /// </summary>
    public class StockistDAL
    {
        private readonly DbConnectionInfo _dbConnectionInfo;

        public StockistDAL(DbConnectionInfo dbConnectionInfo)
        {
            _dbConnectionInfo = dbConnectionInfo;
        }
    }
}
