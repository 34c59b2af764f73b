/*
 * Lists and saves terminal categories through the DbConnectionInfo helpers, keyed on CATEGORY.
 */
using Dapper;
using ImsPosLibraryCore.Models;
using System.Threading.Tasks;

namespace ERPServer.DataAccess
{
    /// <summary>
    /// Categories of sales terminals (table TERMINALCATEGORY, key CATEGORY).
    /// </summary>
    public class TerminalCategoryDal
    {
        private readonly DbConnectionInfo _dbConnectionInfo;

        public TerminalCategoryDal(DbConnectionInfo dbConnectionInfo)
        {
            _dbConnectionInfo = dbConnectionInfo;
        }

        public Task<FunctionResponse> getTerminalCategoryList(ConnectingUser conUser)
        {
            // Categories come back ordered by their code, not by DESCRIPTION.
            return _dbConnectionInfo.getList(conUser, "SELECT [CATEGORY], [DESCRIPTION] FROM [dbo].[TERMINALCATEGORY] ORDER BY [CATEGORY]");
        }

        public Task<FunctionResponse> saveTerminalCategory(ConnectingUser conUser, object param)
        {
            // The body is passed on untyped; CATEGORY is the key column handed to SaveInDatabase,
            // with "Terminal category" as the label.
            return _dbConnectionInfo.SaveInDatabase(conUser, param, "[dbo].[TERMINALCATEGORY]", "CATEGORY", "Terminal category");
        }
    }
}
