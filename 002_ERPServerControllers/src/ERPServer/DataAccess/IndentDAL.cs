using Dapper;
using ImsPosLibraryCore.Models;
using System.Threading.Tasks;

namespace ERPServer.DataAccess
{
    /// <summary>
    /// Indents, the requests for items (INDENTMAIN and its lines INDENTPROD, numbers "IN...").
    /// </summary>
    public class IndentDAL
    {
        private const string IndentQuery = "SELECT [VCHRNO], [DIVISION], [PhiscalID], [TRNDATE], [WAREHOUSE], [REMARKS] FROM [dbo].[INDENTMAIN]";
        private readonly DbConnectionInfo _dbConnectionInfo;

        public IndentDAL(DbConnectionInfo dbConnectionInfo)
        {
            _dbConnectionInfo = dbConnectionInfo;
        }

        public Task<FunctionResponse> getIndentList(ConnectingUser conUser)
        {
            return _dbConnectionInfo.getList(conUser, IndentQuery + " ORDER BY [TRNDATE] DESC, [VCHRNO]");
        }

        /// <summary>
        /// The indents' lines, with the item's name, to order from.
        /// </summary>
        public Task<FunctionResponse> getIntendForPOPagedList(ConnectingUser conUser, int currentPage, int maxResultCount, string sort, string filters)
        {
            const string query = "SELECT I.[VCHRNO], I.[TRNDATE], I.[WAREHOUSE], P.[MCODE], M.[DESCA], P.[QUANTITY], P.[UNIT] FROM [dbo].[INDENTMAIN] I JOIN [dbo].[INDENTPROD] P ON P.[VCHRNO] = I.[VCHRNO] LEFT JOIN [dbo].[MENUITEM] M ON M.[MCODE] = P.[MCODE]";
            return _dbConnectionInfo.getPagedList(conUser, query, currentPage, maxResultCount, sort, filters, "VCHRNO");
        }

        /// <summary>
        /// The indent that the body names (VCHRNO), with its lines.
        /// </summary>
        public Task<FunctionResponse> getWarehouse(ConnectingUser conUser, object queryObj)
        {
            return _dbConnectionInfo.Run(conUser, con => VoucherStore.Read(con, IndentQuery + " WHERE [VCHRNO] = @VCHRNO",
                "SELECT P.[MCODE], M.[DESCA], P.[QUANTITY], P.[UNIT], P.[REMARKS] FROM [dbo].[INDENTPROD] P LEFT JOIN [dbo].[MENUITEM] M ON M.[MCODE] = P.[MCODE] WHERE P.[VCHRNO] = @VCHRNO",
                new { VCHRNO = (string)VoucherStore.Data(queryObj)["VCHRNO"] }, "Indent not found"));
        }

        /// <summary>
        /// Saves a new indent: the body's record (its "data", else the body) and its ProdList lines.
        /// </summary>
        public Task<FunctionResponse> SaveIndent(ConnectingUser conUser, object param)
        {
            return _dbConnectionInfo.Run(conUser, con => VoucherStore.Save(_dbConnectionInfo, con, VoucherStore.Data(param), "[dbo].[INDENTMAIN]", "[dbo].[INDENTPROD]", "IN", "Indent"));
        }
    }
}
