namespace ERPServer.Models
{
    /// <summary>
    /// Warehouse (table RMD_WAREHOUSE), known by its NAME; WarehouseType "sellable" marks the
    /// ones a sale may take stock from.
    /// </summary>
    public class Warehouse
    {
        public string NAME { get; set; }
        public string ADDRESS { get; set; }
        public string ISDEFAULT { get; set; }
        public string DIVISION { get; set; }
        public string WarehouseType { get; set; }
        public string COMPANYID { get; set; }
        public int? STATUS { get; set; }
    }
}
