/*
 * Serves size groups and their sizes by delegating each call to one ProductGroupStore set up for
 * the SIZEGROUP and PRODUCTSIZE tables, with SizeCode and SizeName as the entry columns. Reads
 * fill each group's Sizes through the setter lambda passed to Get, and saves flatten the sizes
 * into code and name pairs.
 */
using ERPServer.Models.Dto;
using ImsPosLibraryCore.Models;
using System.Linq;
using System.Threading.Tasks;

namespace ERPServer.DataAccess
{
    /// <summary>
    /// Size groups and their sizes (SIZEGROUP, PRODUCTSIZE).
    /// </summary>
    public class ProductSizeDAL
    {
        private readonly ProductGroupStore _groups;

        public ProductSizeDAL(DbConnectionInfo dbConnectionInfo)
        {
            // The store is built once per DAL and carries the table names, entry column names and
            // the Size group label into every call below.
            _groups = new ProductGroupStore(dbConnectionInfo, "[dbo].[SIZEGROUP]", "[dbo].[PRODUCTSIZE]", "SizeCode", "SizeName", "Size group");
        }

        public Task<FunctionResponse> getAllProductSizeGroup(ConnectingUser user)
        {
            // Listing all groups reuses the by-id read with a null id.
            return getProductSizeGroupById(user, null);
        }

        public Task<FunctionResponse> getProductSizeGroupById(ConnectingUser user, string groupID)
        {
            return _groups.Get<ProductSizeGroup, ProductSize>(user, groupID, g => g.GroupId, (g, sizes) => g.Sizes = sizes);
        }

        public Task<FunctionResponse> saveProductSizeGroup(ConnectingUser user, ProductSizeDto param)
        {
            var group = param?.ProductSizeGroup ?? new ProductSizeGroup();
            // A null param becomes an empty group with a null mode. A null Sizes list is passed on
            // as null, not as an empty sequence.
            return _groups.Save(user, param?.Mode, group.GroupId, group.GroupName, group.Sizes?.Select(s => (s.SizeCode, s.SizeName)));
        }

        public Task<FunctionResponse> deleteProductSizeGroup(ConnectingUser user, string groupId)
        {
            return _groups.DeleteGroup(user, groupId);
        }

        public Task<FunctionResponse> deleteProductSize(ConnectingUser user, string groupId, string sizeCode)
        {
            return _groups.DeleteEntry(user, groupId, sizeCode);
        }
    }
}
