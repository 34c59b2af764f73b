using Dapper;
using ImsPosLibraryCore.Models;
using System.Linq;
using System.Threading.Tasks;

namespace ERPServer.DataAccess
{
    /// <summary>
    /// The prices of an item, for a check before it is billed: its selling rate and MRP
    /// (MENUITEM) and the rates it went at in vouchers (TRNPROD).
    /// </summary>
    public class CalrilinDAL
    {
        private readonly DbConnectionInfo _dbConnectionInfo;

        public CalrilinDAL(DbConnectionInfo dbConnectionInfo)
        {
            _dbConnectionInfo = dbConnectionInfo;
        }

        public Task<FunctionResponse> getProductPriceForCheck(ConnectingUser conUser, string MCODE)
        {
            return _dbConnectionInfo.Run(conUser, async con =>
            {
                var item = await con.QueryFirstOrDefaultAsync("SELECT [MCODE], [DESCA], [RATE_A], [MRP] FROM [dbo].[MENUITEM] WHERE [MCODE] = @MCODE", new { MCODE });
                if (item == null)
                    return new FunctionResponse { status = "error", result = "Product not found" };
                var rates = await con.QueryAsync<decimal>("SELECT DISTINCT [RATE] FROM [dbo].[TRNPROD] WHERE [MCODE] = @MCODE AND [RATE] IS NOT NULL ORDER BY [RATE]", new { MCODE });
                return new FunctionResponse { status = "ok", result = item, result2 = rates.ToList() };
            });
        }
    }
}
