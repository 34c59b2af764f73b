using Dapper;
using ERPServer.Models.Dto;
using ImsPosLibraryCore.Models;
using System.Data;
using System.Linq;
using System.Threading.Tasks;

namespace ERPServer.DataAccess
{
    /// <summary>
    /// The free stock of items by batch and warehouse (FREESTOCK).
    /// </summary>
    public class FreeStockDAL
    {
        private const string FreeStockQuery = "SELECT [MCODE], [PRODUCTNAME], [BATCH], [FREEQTY_IN], [FREEQTY_OUT], [FREEQTY_RATIO], [DIS_AMT], [DIS_RATE], [STOCK], [MFGDATE], [EXPDATE], [WAREHOUSE], [DisAmtPerPcs], [DisAmnt_Utilized] FROM [dbo].[FREESTOCK]";
        private readonly DbConnectionInfo _dbConnectionInfo;

        public FreeStockDAL(DbConnectionInfo dbConnectionInfo)
        {
            _dbConnectionInfo = dbConnectionInfo;
        }

        public Task<FunctionResponse> getFreeStockList(ConnectingUser conUser)
        {
            return _dbConnectionInfo.getList<FreeStockDto>(conUser, FreeStockQuery + " ORDER BY [PRODUCTNAME], [BATCH]");
        }

        /// <summary>
        /// The free stock of the item that the body names (MCODE).
        /// </summary>
        public Task<FunctionResponse> getFreeStockMaster(ConnectingUser conUser, object queryObj)
        {
            return _dbConnectionInfo.Run(conUser, async con =>
            {
                var rows = (await con.QueryAsync<FreeStockDto>(FreeStockQuery + " WHERE [MCODE] = @MCODE ORDER BY [BATCH]", new { MCODE = (string)VoucherStore.Data(queryObj)["MCODE"] })).ToList();
                if (rows.Count == 0)
                    return new FunctionResponse { status = "error", result = "Free stock not found" };
                return new FunctionResponse { status = "ok", result = rows };
            });
        }

        /// <summary>
        /// The free stock list as a DataSet of one table, for the spreadsheet.
        /// </summary>
        public Task<FunctionResponse> getFreeListExcel(ConnectingUser conUser)
        {
            return _dbConnectionInfo.getDataSet(conUser, "FreeStock", FreeStockQuery + " ORDER BY [PRODUCTNAME], [BATCH]");
        }
    }
}
