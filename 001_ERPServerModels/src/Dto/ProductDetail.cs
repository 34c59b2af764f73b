namespace ERPServer.Models.Dto
{
    /// <summary>
    /// One item (and batch) whose stock and prices are asked for.
    /// </summary>
    public class ProductDetail
    {
        public string MCODE { get; set; }
        public string BATCH { get; set; }
        public string WAREHOUSE { get; set; }
    }
}
