using Dapper;
using ImsPosLibraryCore.Models;
using System.Collections.Generic;
using System.Threading.Tasks;

namespace ERPServer.DataAccess
{
    /// <summary>
    /// Settings that keep their default beside their value (table DEFAULTVALUE, key NAME).
    /// </summary>
    public class DefaultValueDAL
    {
        private readonly DbConnectionInfo _dbConnectionInfo;

        public DefaultValueDAL(DbConnectionInfo dbConnectionInfo)
        {
            _dbConnectionInfo = dbConnectionInfo;
        }

        /// <summary>
        /// Sets the named settings back to their defaults and answers them as they now are.
        /// </summary>
        public Task<FunctionResponse> resetToDefaultValue(ConnectingUser conUser, List<string> values)
        {
            return _dbConnectionInfo.Run(conUser, async con =>
            {
                int rows = await con.ExecuteAsync("UPDATE [dbo].[DEFAULTVALUE] SET [VALUE] = [DEFAULTVALUE] WHERE [NAME] IN @values", new { values });
                if (rows == 0)
                    return new FunctionResponse { status = "error", result = "No such value to reset" };
                var reset = await con.QueryAsync("SELECT [NAME], [VALUE], [DEFAULTVALUE] FROM [dbo].[DEFAULTVALUE] WHERE [NAME] IN @values", new { values });
                return new FunctionResponse { status = "ok", result = reset };
            });
        }
    }
}
