/*
 * Replaces and reads the set of outlets mapped under one parent party. A save deletes every
 * OUTLETMAPPING row of the ParentId and inserts one row per retail entry inside one transaction. A
 * read joins the rows to RMD_ACLIST and returns them in the same OutletMappingDto shape that a
 * save takes.
 */
using Dapper;
using ERPServer.Models.Dto;
using ImsPosLibraryCore.Models;
using System.Linq;
using System.Threading.Tasks;

namespace ERPServer.DataAccess
{
    /// <summary>
    /// The retail outlets mapped under a parent party (table OUTLETMAPPING: ParentId, ACID); names
    /// and PAN numbers come from RMD_ACLIST.
    /// </summary>
    public class OutletMappingDAL
    {
        private readonly DbConnectionInfo _dbConnectionInfo;

        public OutletMappingDAL(DbConnectionInfo dbConnectionInfo)
        {
            _dbConnectionInfo = dbConnectionInfo;
        }

        /// <summary>
        /// The retail rows replace those mapped under ParentId before.
        /// </summary>
        public Task<FunctionResponse> saveOutletMapping(ConnectingUser conUser, OutletMappingDto param)
        {
            // A null request or an empty ParentId is refused before any connection is made.
            if (string.IsNullOrEmpty(param?.ParentId))
                return Task.FromResult(new FunctionResponse { status = "error", result = "No outlet mapping to save" });
            return _dbConnectionInfo.Run(conUser, async con =>
            {
                // BeginTransaction needs an open connection. If an insert throws, the transaction
                // is disposed without Commit and the delete is rolled back.
                con.Open();
                using (var tran = con.BeginTransaction())
                {
                    await con.ExecuteAsync("DELETE FROM [dbo].[OUTLETMAPPING] WHERE [ParentId] = @ParentId", new { param.ParentId }, tran);
                    // A null retail list is treated as empty, so such a save only removes the
                    // parent's mappings.
                    foreach (var outlet in param.retail ?? new System.Collections.Generic.List<retail>())
                        await con.ExecuteAsync("INSERT INTO [dbo].[OUTLETMAPPING] ([ParentId], [ACID]) VALUES (@ParentId, @ACID)", new { param.ParentId, outlet.ACID }, tran);
                    tran.Commit();
                }
                return new FunctionResponse { status = "ok", result = "Outlet mapping saved" };
            });
        }

        public Task<FunctionResponse> getOutletMapping(ConnectingUser conUser, string param)
        {
            return _dbConnectionInfo.Run(conUser, async con =>
            {
                // VATNO is returned as PANNO. An ACID missing from RMD_ACLIST still comes back,
                // with a null name and PAN. When there are no rows, the result is an empty retail
                // list with the ParentId echoed.
                var outlets = await con.QueryAsync<retail>("SELECT M.[ParentId], M.[ACID], A.[ACNAME], A.[VATNO] AS PANNO FROM [dbo].[OUTLETMAPPING] M LEFT JOIN [dbo].[RMD_ACLIST] A ON A.[ACID] = M.[ACID] WHERE M.[ParentId] = @param ORDER BY M.[ACID]", new { param });
                return new FunctionResponse { status = "ok", result = new OutletMappingDto { ParentId = param, retail = outlets.ToList() } };
            });
        }
    }
}
