/*
 * Serves colour groups and item serials, with every answer wrapped in a FunctionResponse. Group
 * work goes to one ProductGroupStore set up over COLORGROUP and PRODUCTCOLOR, with ColorCode and
 * ColorName as the entry columns. Serial look-ups query ITEMSERIAL directly through
 * DbConnectionInfo.Run.
 */
using Dapper;
using ERPServer.Models.Dto;
using ImsPosLibraryCore.Models;
using System.Linq;
using System.Threading.Tasks;

namespace ERPServer.DataAccess
{
    /// <summary>
    /// Colour groups and their colours (COLORGROUP, PRODUCTCOLOR), and the serials of the items
    /// (ITEMSERIAL: MCODE, COLOR, BATCH, IMEINO1).
    /// </summary>
    public class ProductColorDAL
    {
        /// <summary>
        /// There is no WHERE here, so each caller appends its own. The LEFT JOIN keeps a serial
        /// whose MENUITEM row is missing; its item columns then come back null.
        /// </summary>
        private const string SerialQuery = "SELECT s.[MCODE], m.[DESCA], s.[COLOR], s.[BATCH], s.[IMEINO1], m.[BARCODE], m.[RATE_A], m.[MRP] FROM [dbo].[ITEMSERIAL] s LEFT JOIN [dbo].[MENUITEM] m ON m.[MCODE] = s.[MCODE]";
        private readonly DbConnectionInfo _dbConnectionInfo;
        private readonly ProductGroupStore _groups;

        public ProductColorDAL(DbConnectionInfo dbConnectionInfo)
        {
            _dbConnectionInfo = dbConnectionInfo;
            // These two column names become the code and name columns in every query and insert
            // the store builds. The label starts its messages, as in "Colour group not found".
            _groups = new ProductGroupStore(dbConnectionInfo, "[dbo].[COLORGROUP]", "[dbo].[PRODUCTCOLOR]", "ColorCode", "ColorName", "Colour group");
        }

        public Task<FunctionResponse> getAllProductColorGroup(ConnectingUser conUser)
        {
            // A null groupId makes the store return every group as a list, not a single group.
            return getProductColorGroupById(conUser, null);
        }

        public Task<FunctionResponse> getProductColorGroupById(ConnectingUser conUser, string groupID)
        {
            // The store gets each group's key through the first lambda to fetch that group's
            // colours. The second lambda sets the colours on Colors.
            return _groups.Get<ProductColorGroup, Color>(conUser, groupID, g => g.GroupId, (g, colors) => g.Colors = colors);
        }

        public Task<FunctionResponse> getAllProductColor(ConnectingUser conUser)
        {
            return _groups.GetEntries<Color>(conUser);
        }

        public Task<FunctionResponse> saveProductGroup(ConnectingUser conUser, ProductColorGroupDto param)
        {
            // A null param or group becomes an empty group. Its null GroupId is refused by the
            // store before any database work. A null Colors list reaches the store as null
            // entries, and the save then leaves the group with no colours.
            var group = param?.ProductColorGroup ?? new ProductColorGroup();
            return _groups.Save(conUser, param?.Mode, group.GroupId, group.GroupName, group.Colors?.Select(c => (c.ColorCode, c.ColorName)));
        }

        public Task<FunctionResponse> deleteProductColorGroup(ConnectingUser conUser, FunctionRequest<Color> queryObj)
        {
            return _groups.DeleteGroup(conUser, queryObj?.data?.GroupId);
        }

        public Task<FunctionResponse> deleteProductColor(ConnectingUser conUser, DeleteColorDto param)
        {
            return _groups.DeleteEntry(conUser, param?.GroupId, param?.ColorCode);
        }

        /// <summary>
        /// The colours in which the item has serials.
        /// </summary>
        public Task<FunctionResponse> getProductColorByMCode(ConnectingUser conUser, string MCode)
        {
            // DISTINCT gives one row per colour and batch pair, however many serials share that
            // pair.
            return _dbConnectionInfo.Run(conUser, async con => new FunctionResponse
            {
                status = "ok",
                result = await con.QueryAsync("SELECT DISTINCT [COLOR], [BATCH] FROM [dbo].[ITEMSERIAL] WHERE [MCODE] = @MCode ORDER BY [COLOR], [BATCH]", new { MCode }),
            });
        }

        /// <summary>
        /// The serials of the item in one colour and batch.
        /// </summary>
        public Task<FunctionResponse> getProductIMEINOONEByMCode(ConnectingUser conUser, string MCode, string Color, string BatchCode)
        {
            return _dbConnectionInfo.Run(conUser, async con => new FunctionResponse
            {
                status = "ok",
                result = await con.QueryAsync(SerialQuery + " WHERE s.[MCODE] = @MCode AND s.[COLOR] = @Color AND s.[BATCH] = @BatchCode ORDER BY s.[IMEINO1]", new { MCode, Color, BatchCode }),
            });
        }

        public Task<FunctionResponse> getProductBarCodebyMCode(ConnectingUser conUser, string MCode, string IMEINO1)
        {
            return Serial(conUser, MCode, IMEINO1);
        }

        public Task<FunctionResponse> getProductBCodeDetailForSalsReturn(ConnectingUser conUser, string MCode, string IMEINO1)
        {
            return Serial(conUser, MCode, IMEINO1);
        }

        /// <summary>
        /// Both public serial look-ups share this method. Where several rows match,
        /// QueryFirstOrDefaultAsync takes the first. Where none match, it gives null, and the
        /// answer is an error naming the serial and item.
        /// </summary>
        private Task<FunctionResponse> Serial(ConnectingUser conUser, string MCode, string IMEINO1)
        {
            return _dbConnectionInfo.Run(conUser, async con =>
            {
                var serial = await con.QueryFirstOrDefaultAsync(SerialQuery + " WHERE s.[MCODE] = @MCode AND s.[IMEINO1] = @IMEINO1", new { MCode, IMEINO1 });
                if (serial == null)
                    return new FunctionResponse { status = "error", result = "Serial " + IMEINO1 + " of " + MCode + " not found" };
                return new FunctionResponse { status = "ok", result = serial };
            });
        }
    }
}
