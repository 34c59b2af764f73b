/*
 * Holds price and commission amounts for one brand and size, all as decimals, with BRANDNAME and
 * PHISCALID as strings; no value is derived from another here.
 */
namespace ERPServer.Models
{
    public class BRANDPRICINGS
    {
        public string BRANDNAME { get; set; }
        /// <summary>
        /// SIZE is decimal as well, so fractional sizes are kept exactly.
        /// </summary>
        public decimal SIZE { get; set; }
        public decimal ND { get; set; }
        public decimal ND_COMMISSION { get; set; }
        public decimal DISTRIBUTOR { get; set; }
        public decimal DISTRIBUTOR_COMMISSION { get; set; }
        public decimal WHOLESALE { get; set; }
        public decimal WHOLESALE_COMMISSION { get; set; }
        public decimal RETAIL { get; set; }
        public decimal RETAIL_COMMISSION { get; set; }
        public decimal CONSUMER { get; set; }
        public decimal PER_BOTTLE { get; set; }
        public decimal CLAIM { get; set; }
        public decimal STAMP { get; set; }
        public string PHISCALID { get; set; }

    }
    
}
