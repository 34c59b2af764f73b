using System.Collections.Generic;

namespace ERPServer.Models
{
    /// <summary>
    /// New prices for many items at once; a price left out keeps the item's old one.
    /// </summary>
    public class BulkPriceChange
    {
        public List<BulkPriceChangeItem> items { get; set; } = new List<BulkPriceChangeItem>();
    }

    public class BulkPriceChangeItem
    {
        public string MCODE { get; set; }
        public decimal? RATE_A { get; set; }
        public decimal? MRP { get; set; }
    }
}
