using Dapper;
using ImsPosLibraryCore.Models;
using System;
using System.Collections.Generic;
using System.Threading.Tasks;

namespace ERPServer.DataAccess
{
    /// <summary>
    /// The sales invoices to dispatch and their lines (TRNMAIN/TRNPROD), and the goods received
    /// notes (GRNMAIN, whose items are the lines of the voucher it received, REFBILL).
    /// </summary>
    public class DispatchListDal
    {
        private const string TrnMainQuery = "SELECT [VCHRNO], [DIVISION], [PhiscalID], [TRNDATE], [BILLTO], [NETAMNT], [TRNMODE], [STATUS], [REMARKS] FROM [dbo].[TRNMAIN]";
        private const string TrnProdQuery = "SELECT P.[VCHRNO], P.[MCODE], M.[DESCA], P.[WAREHOUSE], P.[QUANTITY], P.[RATE], P.[AMOUNT] FROM [dbo].[TRNPROD] P LEFT JOIN [dbo].[MENUITEM] M ON M.[MCODE] = P.[MCODE]";
        private readonly DbConnectionInfo _dbConnectionInfo;

        public DispatchListDal(DbConnectionInfo dbConnectionInfo)
        {
            _dbConnectionInfo = dbConnectionInfo;
        }

        /// <summary>
        /// The sales invoices ("TI...") dated from the body's FROMDATE to TODATE, both days included.
        /// </summary>
        public Task<FunctionResponse> getDispatchList(ConnectingUser conUser, object queryObj)
        {
            return _dbConnectionInfo.Run(conUser, async con =>
            {
                var data = VoucherStore.Data(queryObj);
                var range = new { from = ((DateTime)data["FROMDATE"]).Date, to = ((DateTime)data["TODATE"]).Date };
                var invoices = await con.QueryAsync(TrnMainQuery + " WHERE [VCHRNO] LIKE 'TI%' AND CAST([TRNDATE] AS DATE) >= @from AND CAST([TRNDATE] AS DATE) <= @to ORDER BY [TRNDATE], [VCHRNO]", range);
                return new FunctionResponse { status = "ok", result = invoices };
            });
        }

        /// <summary>
        /// The lines of the voucher that the body names (VCHRNO).
        /// </summary>
        public Task<FunctionResponse> getDeliveryProdList(ConnectingUser conUser, object queryObj)
        {
            return _dbConnectionInfo.Run(conUser, async con =>
            {
                var lines = await con.QueryAsync(TrnProdQuery + " WHERE P.[VCHRNO] = @VCHRNO", new { VCHRNO = (string)VoucherStore.Data(queryObj)["VCHRNO"] });
                return new FunctionResponse { status = "ok", result = lines };
            });
        }

        /// <summary>
        /// The voucher header of the body's VCHRNO, DIVISION and PhiscalID.
        /// </summary>
        public Task<FunctionResponse> getTrnMain(ConnectingUser conUser, object queryObj)
        {
            return _dbConnectionInfo.Run(conUser, async con =>
            {
                var key = VoucherStore.Data(queryObj).ToObject<VDP>();
                var main = await con.QueryFirstOrDefaultAsync(TrnMainQuery + " WHERE [VCHRNO] = @VCHRNO AND [DIVISION] = @DIVISION AND [PhiscalID] = @PhiscalID", key);
                if (main == null)
                    return new FunctionResponse { status = "error", result = "Voucher not found" };
                return new FunctionResponse { status = "ok", result = main };
            });
        }

        /// <summary>
        /// The lines of the vouchers named, for their warranty.
        /// </summary>
        public Task<FunctionResponse> getWarrentyProdList(ConnectingUser conUser, IEnumerable<VDP> queryObj)
        {
            return _dbConnectionInfo.Run(conUser, async con =>
            {
                var lines = new List<dynamic>();
                foreach (var key in queryObj ?? new List<VDP>())
                    lines.AddRange(await con.QueryAsync(TrnProdQuery + " JOIN [dbo].[TRNMAIN] T ON T.[VCHRNO] = P.[VCHRNO] WHERE T.[VCHRNO] = @VCHRNO AND T.[DIVISION] = @DIVISION AND T.[PhiscalID] = @PhiscalID", key));
                return new FunctionResponse { status = "ok", result = lines };
            });
        }

        /// <summary>
        /// The modes (TRNMODE) that the sales invoices were made in.
        /// </summary>
        public Task<FunctionResponse> getSalesModeList(ConnectingUser conUser, object queryObj)
        {
            return _dbConnectionInfo.getList(conUser, "SELECT DISTINCT [TRNMODE] FROM [dbo].[TRNMAIN] WHERE [VCHRNO] LIKE 'TI%' AND [TRNMODE] IS NOT NULL ORDER BY [TRNMODE]");
        }

        public Task<FunctionResponse> getGRNList(ConnectingUser conUser, object queryObj)
        {
            return _dbConnectionInfo.getList(conUser, "SELECT [VCHRNO], [TRNDATE], [REFBILL], [SUPPLIER], [WAREHOUSE], [REMARKS] FROM [dbo].[GRNMAIN] ORDER BY [TRNDATE] DESC, [VCHRNO]");
        }

        /// <summary>
        /// The items of the GRN that the body names (VCHRNO): the lines of the voucher it received.
        /// </summary>
        public Task<FunctionResponse> getGRNItemDetail(ConnectingUser conUser, object queryObj)
        {
            return _dbConnectionInfo.Run(conUser, async con =>
            {
                var items = await con.QueryAsync(TrnProdQuery + " JOIN [dbo].[GRNMAIN] G ON G.[REFBILL] = P.[VCHRNO] WHERE G.[VCHRNO] = @VCHRNO", new { VCHRNO = (string)VoucherStore.Data(queryObj)["VCHRNO"] });
                return new FunctionResponse { status = "ok", result = items };
            });
        }
    }
}
