/*
 * Stores and lists chalan series through DbConnectionInfo helpers. Every read selects the same
 * four columns, rows are saved keyed on VName, and they are removed by a direct DELETE.
 */
using Dapper;
using ERPServer.Models.Dto;
using ImsPosLibraryCore.Models;
using System.Threading.Tasks;

namespace ERPServer.DataAccess
{
    /// <summary>
    /// Chalan series (table CHALANSERIES, key VName): the number series of each voucher type.
    /// </summary>
    public class ChalanSeriesDAL
    {
        private const string SeriesQuery = "SELECT [VName], [Series], [VType], [Mode] FROM [dbo].[CHALANSERIES]";
        private readonly DbConnectionInfo _dbConnectionInfo;

        public ChalanSeriesDAL(DbConnectionInfo dbConnectionInfo)
        {
            _dbConnectionInfo = dbConnectionInfo;
        }

        public Task<FunctionResponse> saveChalanSeries(ConnectingUser conUser, FunctionRequest<ChalanSeriesDTO> param)
        {
            // VName is passed to SaveInDatabase as the key column.
            return _dbConnectionInfo.SaveInDatabase(conUser, param, "[dbo].[CHALANSERIES]", "VName", "Chalan series");
        }

        public Task<FunctionResponse> getAllChalanSeries(ConnectingUser conUser)
        {
            return _dbConnectionInfo.getList<ChalanSeriesDTO>(conUser, SeriesQuery + " ORDER BY [VName]");
        }

        public Task<FunctionResponse> getChalanSeriesPagedList(ConnectingUser conUser, int currentPage, int maxResultCount, string sort, string filters)
        {
            // The unfiltered base query is passed in; paging, sorting and filtering are left to
            // getPagedList, with VName as its column argument.
            return _dbConnectionInfo.getPagedList(conUser, SeriesQuery, currentPage, maxResultCount, sort, filters, "VName");
        }

        public Task<FunctionResponse> getChalanSeriesByVoucherType(ConnectingUser conUser, string vType)
        {
            // Returns every series of one voucher type, ordered by name.
            return _dbConnectionInfo.getList<ChalanSeriesDTO>(conUser, SeriesQuery + " WHERE [VType] = @vType ORDER BY [VName]", new { vType });
        }

        public Task<FunctionResponse> deleteChalanSeries(ConnectingUser conUser, string groupId)
        {
            return _dbConnectionInfo.Run(conUser, async con =>
            {
                // groupId is matched against VName, and an affected row count of 0 becomes the
                // not-found error.
                int rows = await con.ExecuteAsync("DELETE FROM [dbo].[CHALANSERIES] WHERE [VName] = @groupId", new { groupId });
                if (rows == 0)
                    return new FunctionResponse { status = "error", result = "Chalan series not found" };
                return new FunctionResponse { status = "ok", result = "Chalan series deleted" };
            });
        }
    }
}
