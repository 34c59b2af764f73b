/*
 * Wraps a ProductSizeGroup together with the Mode string that is sent with it.
 */
using ImsPosLibraryCore.Models;

namespace ERPServer.Models.Dto
{
    public class ProductSizeDto
    {
        public ProductSizeGroup ProductSizeGroup { get; set; }
        public string Mode { get; set; }
    }
}
