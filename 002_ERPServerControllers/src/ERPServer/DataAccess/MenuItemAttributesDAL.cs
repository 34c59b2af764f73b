/*
 * Keeps one row of colour, size and volume per item code, readable as a full list, saved through
 * the generic save and deletable by code. The list joins item names in for display. Saving first
 * repacks the incoming DTO into the FunctionRequest shape the generic save expects, with MCODE as
 * the key.
 */
using Dapper;
using ERPServer.Models.Dto;
using ImsPosLibraryCore.Models;
using System;
using System.Threading.Tasks;

namespace ERPServer.DataAccess
{
    /// <summary>
    /// The colour, size and volume of items (table MENUITEMATTRIBUTES, key MCODE).
    /// </summary>
    public class MenuItemAttributesDAL
    {
        private readonly DbConnectionInfo _dbConnectionInfo;

        public MenuItemAttributesDAL(DbConnectionInfo dbConnectionInfo)
        {
            _dbConnectionInfo = dbConnectionInfo;
        }

        public Task<FunctionResponse> getAllMenuItemAttributes(ConnectingUser conUser)
        {
            return _dbConnectionInfo.Run(conUser, async con =>
            {
                // The LEFT JOIN keeps attribute rows whose MCODE has no MENUITEM row; their DESCA
                // comes back null.
                var rows = await con.QueryAsync(@"SELECT A.[MCODE], M.[DESCA], A.[COLOR], A.[SIZE], A.[VOLUME]
                    FROM [dbo].[MENUITEMATTRIBUTES] A LEFT JOIN [dbo].[MENUITEM] M ON M.[MCODE] = A.[MCODE] ORDER BY A.[MCODE]");
                return new FunctionResponse { status = "ok", result = rows };
            });
        }

        public Task<FunctionResponse> saveMenuItemAttributes(ConnectingUser conUser, MenuItemAttributesDto obj)
        {
            // A null obj yields a request with null mode and null data, which is still passed on
            // to SaveInDatabase.
            return _dbConnectionInfo.SaveInDatabase(conUser, new FunctionRequest<MenuItemAttributes> { mode = obj?.Mode, data = obj?.MenuItemAttributes },
                "[dbo].[MENUITEMATTRIBUTES]", "MCODE", "Item attributes");
        }

        public Task<FunctionResponse> deleteMenuItemAttributes(ConnectingUser conUser, string mcode)
        {
            return _dbConnectionInfo.Run(conUser, async con =>
            {
                // Zero affected rows means no attributes existed for mcode, so an error is
                // returned instead of the delete message.
                int rows = await con.ExecuteAsync("DELETE FROM [dbo].[MENUITEMATTRIBUTES] WHERE [MCODE] = @mcode", new { mcode });
                if (rows == 0)
                    return new FunctionResponse { status = "error", result = "Item attributes not found" };
                return new FunctionResponse { status = "ok", result = "Item attributes deleted" };
            });
        }
    }
}
