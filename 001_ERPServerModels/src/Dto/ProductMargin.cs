/*
 * Holds one margin setting for an item and batch by party type, with MarginPercent as a double and
 * two margin-type strings.
 */
namespace ERPServer.Models.Dto
{
    public class ProductMargin
    {
        public string Mcode { get; set; }
        public string BatchCode { get; set; }
        public string PartyType { get; set; }
        public double MarginPercent { get; set; }
        public string MarginType { get; set; }
        public string ProductMarginType { get; set; }
    }
}
