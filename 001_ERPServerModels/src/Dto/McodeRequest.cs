namespace ERPServer.Models.Dto
{
    /// <summary>
    /// An item asked for by code or barcode: the batch list of the item in the given warehouses
    /// (warehouse types), or in one warehouse.
    /// </summary>
    public class McodeRequest
    {
        public string mcode { get; set; }
        public string barcode { get; set; }
        public string[] warehouses { get; set; }
        public bool onlynonexpireditem { get; set; }
        public string warehouse { get; set; }
    }
}
