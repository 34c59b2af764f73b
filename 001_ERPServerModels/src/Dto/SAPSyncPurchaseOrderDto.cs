/*
 * Holds one purchase order line with its parties, PO number, item code, quantity, sales unit,
 * plant and storage location, plus packing size, MRP, GST rate and sales values as decimals.
 */
namespace ERPServer.Models.Dto
{
    public class SAPSyncPurchaseOrderDto
    {
        public long Id { get; set; }
        public int SRNO { get; set; }
        public string SoldToParty { get; set; }
        public string ShipToParty { get; set; }
        public string PONumber { get; set; }
        /// <summary>
        /// A string, so no date format is enforced.
        /// </summary>
        public string QuotationValidTo { get; set; }
        public string MCode { get; set; }
        public decimal Quantity { get; set; }
        public string SalesUnit { get; set; }
        public string Plant { get; set; }
        public string StLoc { get; set; }
        public string PARTYTYPE { get; set; }
        public string ItemDesc { get; set; }
        public decimal PackingSize { get; set; }
        public decimal MRP { get; set; }
        public decimal GSTRate { get; set; }
        /// <summary>
        /// Per-piece value, demand and net value are separate fields, and nothing here computes one
        /// from the others.
        /// </summary>
        public decimal SalesValuePerPcsBeforeGST { get; set; }
        public decimal DemandAsPerPackingInPcs { get; set; }
        public decimal NetSalesValue { get; set; }
        public string ProductBrands { get; set; }
    }
}
