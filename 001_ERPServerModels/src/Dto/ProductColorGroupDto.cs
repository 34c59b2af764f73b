/*
 * Wraps a ProductColorGroup together with the Mode string that is sent with it.
 */
using ImsPosLibraryCore.Models;

namespace ERPServer.Models.Dto
{
    public class ProductColorGroupDto
    {
        public ProductColorGroup ProductColorGroup { get; set; }
        public string Mode { get; set; }
    }


}
