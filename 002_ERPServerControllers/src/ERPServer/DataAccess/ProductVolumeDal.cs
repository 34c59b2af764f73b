/*
 * Serves volume groups and their volumes through one ProductGroupStore bound to the VOLUMEGROUP
 * and PRODUCTVOLUME tables, with VolumeCode and VolumeName as the entry columns. Reads attach the
 * entries to each group through the Volumes setter given to Get, and saves pass the volumes on as
 * code and name pairs.
 */
using ERPServer.Models.Dto;
using ImsPosLibraryCore.Models;
using System.Linq;
using System.Threading.Tasks;

namespace ERPServer.DataAccess
{
    /// <summary>
    /// Volume groups and their volumes (VOLUMEGROUP, PRODUCTVOLUME).
    /// </summary>
    public class ProductVolumeDal
    {
        private readonly ProductGroupStore _groups;

        public ProductVolumeDal(DbConnectionInfo dbConnectionInfo)
        {
            // Built once per DAL, the store keeps the tables, column names and the Volume group
            // label for every call below.
            _groups = new ProductGroupStore(dbConnectionInfo, "[dbo].[VOLUMEGROUP]", "[dbo].[PRODUCTVOLUME]", "VolumeCode", "VolumeName", "Volume group");
        }

        public Task<FunctionResponse> getAllProductVolumeGroup(ConnectingUser user)
        {
            // Listing every volume group reuses the by-id read with a null id.
            return getProductVolumeGroupById(user, null);
        }

        public Task<FunctionResponse> getProductVolumeGroupById(ConnectingUser user, string groupID)
        {
            return _groups.Get<ProductVolumeGroup, ProductVolume>(user, groupID, g => g.GroupId, (g, volumes) => g.Volumes = volumes);
        }

        public Task<FunctionResponse> saveProductVolume(ConnectingUser user, ProductVolumeGroupDto param)
        {
            var group = param?.ProductVolumeGroup ?? new ProductVolumeGroup();
            // A null param becomes an empty group with a null mode, and a null Volumes list
            // reaches Save as null.
            return _groups.Save(user, param?.Mode, group.GroupId, group.GroupName, group.Volumes?.Select(v => (v.VolumeCode, v.VolumeName)));
        }

        public Task<FunctionResponse> deleteProductVolumeGroup(ConnectingUser user, string groupId)
        {
            return _groups.DeleteGroup(user, groupId);
        }

        public Task<FunctionResponse> deleteProductVolume(ConnectingUser user, string groupId, string volumeCode)
        {
            return _groups.DeleteEntry(user, groupId, volumeCode);
        }
    }
}
