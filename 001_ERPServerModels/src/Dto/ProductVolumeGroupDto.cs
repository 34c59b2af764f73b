/*
 * Wraps a ProductVolumeGroup together with the Mode string that is sent with it.
 */
using ImsPosLibraryCore.Models;

namespace ERPServer.Models.Dto
{
    public class ProductVolumeGroupDto
    {
        public ProductVolumeGroup ProductVolumeGroup { get; set; }
        public string Mode { get; set; }
    }
}
