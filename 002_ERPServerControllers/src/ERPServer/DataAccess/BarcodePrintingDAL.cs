/*
 * Supplies the barcode label screen with data. One query returns every active item of TYPE 'A'
 * with its rate and MRP. A second query returns all the barcodes of a single item, each joined to
 * that item's name and prices.
 */
using Dapper;
using ImsPosLibraryCore.Models;
using System.Threading.Tasks;

namespace ERPServer.DataAccess
{
    /// <summary>
    /// The items and barcodes to print labels of (MENUITEM, BARCODE).
    /// </summary>
    public class BarcodePrintingDAL
    {
        private readonly DbConnectionInfo _dbConnectionInfo;

        public BarcodePrintingDAL(DbConnectionInfo dbConnectionInfo)
        {
            _dbConnectionInfo = dbConnectionInfo;
        }

        public Task<FunctionResponse> getAllProductWise(ConnectingUser conUser)
        {
            return _dbConnectionInfo.Run(conUser, async con =>
            {
                // A null DISCONTINUE counts as not discontinued because of the ISNULL, so only
                // items with a nonzero flag are left out.
                var rows = await con.QueryAsync(@"SELECT [MCODE], [MENUCODE], [DESCA], [BASEUNIT], [BARCODE], [RATE_A], [MRP]
                    FROM [dbo].[MENUITEM] WHERE [TYPE] = 'A' AND ISNULL([DISCONTINUE], 0) = 0 ORDER BY [DESCA]");
                return new FunctionResponse { status = "ok", result = rows };
            });
        }

        public Task<FunctionResponse> getItemWiseBarcodeList(ConnectingUser conUser, string MCODE)
        {
            return _dbConnectionInfo.Run(conUser, async con =>
            {
                // The inner join drops any barcode that has no matching MENUITEM row. An MCODE
                // with no barcodes gives an empty list with status "ok".
                var rows = await con.QueryAsync(@"SELECT B.[BCODE], B.[UNIT], M.[MCODE], M.[MENUCODE], M.[DESCA], M.[RATE_A], M.[MRP]
                    FROM [dbo].[BARCODE] B INNER JOIN [dbo].[MENUITEM] M ON M.[MCODE] = B.[MCODE] WHERE B.[MCODE] = @MCODE ORDER BY B.[BCODE]", new { MCODE });
                return new FunctionResponse { status = "ok", result = rows };
            });
        }
    }
}
