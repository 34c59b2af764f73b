using ImsPosLibraryCore.Models;

namespace ERPServer.Models.Dto
{
    /// <summary>
    /// Pairs a menu item attribute record with the Mode the caller requests for it.
    /// </summary>
    public class MenuItemAttributesDto
    {
        public MenuItemAttributes MenuItemAttributes { get; set; }
        public string Mode { get; set; }
    }
}
