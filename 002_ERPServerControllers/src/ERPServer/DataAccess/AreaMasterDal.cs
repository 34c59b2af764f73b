/*
 * Lists, pages, fetches, saves and deletes areas in AREAMASTER through the shared
 * DbConnectionInfo, mapping rows to AreaDto with a fixed column list. Fetch and delete take
 * AREA_ID from the request's data object. Fetch passes its result to RequestBody.Found with the
 * label "Area", and delete returns an error when no row was removed.
 */
using Dapper;
using ERPServer.Models;
using ERPServer.Models.Dto;
using ImsPosLibraryCore.Models;
using System.Threading.Tasks;

namespace ERPServer.DataAccess
{
    /// <summary>
    /// Areas (table AREAMASTER, key AREA_ID).
    /// </summary>
    public class AreaMasterDal
    {
        /// <summary>
        /// Fixed column list, so the rows fill AreaDto by column name.
        /// </summary>
        private const string AreaQuery = "SELECT [AREA_ID], [AREA_NAME], [AREASNAME], [AREA_CODE] FROM [dbo].[AREAMASTER]";
        private readonly DbConnectionInfo _dbConnectionInfo;

        public AreaMasterDal(DbConnectionInfo dbConnectionInfo)
        {
            _dbConnectionInfo = dbConnectionInfo;
        }

        public Task<FunctionResponse> getAreaMasterList(ConnectingUser conUser)
        {
            return _dbConnectionInfo.getList<AreaDto>(conUser, AreaQuery + " ORDER BY [AREA_NAME]");
        }

        public Task<FunctionResponse> getAreaMasterPagedList(ConnectingUser conUser, PagedQueryRequestDto options)
        {
            // Null options become defaults, and AREA_NAME is the default sort.
            options = options ?? new PagedQueryRequestDto();
            return _dbConnectionInfo.getPagedList(conUser, AreaQuery, options.currentPage, options.maxResultCount, options.sort, options.filters, "AREA_NAME");
        }

        public Task<FunctionResponse> getAreaMaster(ConnectingUser conUser, FunctionRequest<AreaDto> queryObj)
        {
            return _dbConnectionInfo.Run(conUser, async con =>
                RequestBody.Found(await con.QueryFirstOrDefaultAsync<AreaDto>(AreaQuery + " WHERE [AREA_ID] = @AREA_ID", new { queryObj.data.AREA_ID }), "Area"));
        }

        public Task<FunctionResponse> saveAreaMasterCenter(ConnectingUser conUser, FunctionRequest<AreaDto> param)
        {
            // Delegates the save with AREA_ID as the key column and "Area" as the label.
            return _dbConnectionInfo.SaveInDatabase(conUser, param, "[dbo].[AREAMASTER]", "AREA_ID", "Area");
        }

        public Task<FunctionResponse> deleteAreaMaster(ConnectingUser conUser, FunctionRequest<AreaDto> queryObj)
        {
            return _dbConnectionInfo.Run(conUser, async con =>
            {
                int rows = await con.ExecuteAsync("DELETE FROM [dbo].[AREAMASTER] WHERE [AREA_ID] = @AREA_ID", new { queryObj.data.AREA_ID });
                // Zero deleted rows means no area had that AREA_ID.
                if (rows == 0)
                    return new FunctionResponse { status = "error", result = "Area not found" };
                return new FunctionResponse { status = "ok", result = "Area deleted" };
            });
        }
    }
}
