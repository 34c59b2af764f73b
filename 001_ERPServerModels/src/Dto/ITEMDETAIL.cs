/*
 * Groups item lookup values: supplier, warehouse, item code and prefix strings, and showstockqty
 * as an int that defaults to 0.
 */
namespace ERPServer.Models.Dto
{
    public class ITEMDETAIL
    {
        public string supcode { get; set; }
        public int showstockqty { get; set; }
        public string warehouse { get; set; }
        public string mcode { get; set; }
        public string prefix { get; set; }
    }
}
