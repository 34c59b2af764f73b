namespace ERPServer.Models
{
    /// <summary>
    /// The item whose batches in stock, with its alternate units, are asked for (and the
    /// warehouse, all when empty).
    /// </summary>
    public class ItemParametersClass
    {
        public string mcode { get; set; }
        public string warehouse { get; set; }
    }
}
