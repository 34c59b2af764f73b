/*
 * Looks up one fiscal year by its PhiscalID and returns its AD begin and end dates together with
 * the miti recorded for each of those dates, as a single dynamic row wrapped in a
 * FunctionResponse.
 */
using Dapper;
using ImsPosLibraryCore.Models;
using System.Threading.Tasks;

namespace ERPServer.DataAccess
{
    /// <summary>
    /// A fiscal year's first and last days, in AD (PhiscalYear) and as miti (DATEMITI).
    /// </summary>
    public class DateMitiDAL
    {
        private readonly DbConnectionInfo _dbConnectionInfo;

        public DateMitiDAL(DbConnectionInfo dbConnectionInfo)
        {
            _dbConnectionInfo = dbConnectionInfo;
        }

        public Task<FunctionResponse> getDateMiti(ConnectingUser conUser, string fiscalId)
        {
            return _dbConnectionInfo.Run(conUser, async con =>
            {
                // Both joins are LEFT joins, so a year whose BeginDate or EndDate has no DATEMITI
                // row still comes back, with a null BeginMiti or EndMiti; only an unknown
                // PhiscalID gives the error.
                var year = await con.QueryFirstOrDefaultAsync("SELECT P.[PhiscalID], P.[BeginDate], P.[EndDate], B.[MITI] AS BeginMiti, E.[MITI] AS EndMiti FROM [dbo].[PhiscalYear] P LEFT JOIN [dbo].[DATEMITI] B ON B.[AD] = P.[BeginDate] LEFT JOIN [dbo].[DATEMITI] E ON E.[AD] = P.[EndDate] WHERE P.[PhiscalID] = @fiscalId", new { fiscalId });
                if (year == null)
                    return new FunctionResponse { status = "error", result = "Fiscal year not found" };
                return new FunctionResponse { status = "ok", result = year };
            });
        }
    }
}
