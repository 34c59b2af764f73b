/*
 * Lists product types by name and saves them through DbConnectionInfo, the save naming PTYPE, its
 * key PTYPEID and the label Product type.
 */
using Dapper;
using ImsPosLibraryCore.Models;
using System.Threading.Tasks;

namespace ERPServer.DataAccess
{
    /// <summary>
    /// Product types (table PTYPE, key PTYPEID).
    /// </summary>
    public class PTypeDal
    {
        private readonly DbConnectionInfo _dbConnectionInfo;

        public PTypeDal(DbConnectionInfo dbConnectionInfo)
        {
            _dbConnectionInfo = dbConnectionInfo;
        }

        public Task<FunctionResponse> getPTypeList(ConnectingUser conUser)
        {
            // Types of every STATUS are listed; the column is returned for the caller to read.
            return _dbConnectionInfo.getList(conUser, "SELECT [PTYPEID], [PTYPENAME], [STATUS] FROM [dbo].[PTYPE] ORDER BY [PTYPENAME]");
        }

        /// <summary>
        /// param is { mode, data }.
        /// </summary>
        public Task<FunctionResponse> savePType(ConnectingUser conUser, object param)
        {
            return _dbConnectionInfo.SaveInDatabase(conUser, param, "[dbo].[PTYPE]", "PTYPEID", "Product type");
        }
    }
}
