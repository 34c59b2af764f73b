namespace ERPServer.Models.Dto
{
    /// <summary>
    /// Holds one invoice line with item, invoice, plant, material, batch, quantity, price and tax
    /// columns, keyed by a long Id.
    /// </summary>
    public class SAPSyncPurchaseInvoiceDto
    {
        public long Id { get; set; }
        public string ItemNo { get; set; }
        public string InvoiceNo { get; set; }
        /// <summary>
        /// InvoiceDate, ExpireDate and MFD are strings, so no date format is checked here.
        /// </summary>
        public string InvoiceDate { get; set; }
        public string Customer { get; set; }
        public string PlantDescription { get; set; }
        public string Plant { get; set; }
        public string Description { get; set; }
        public string Material { get; set; }
        public string HSNCode { get; set; }
        public string RefPONumber { get; set; }
        public decimal InvoiceQty { get; set; }
        public string Unit { get; set; }
        /// <summary>
        /// ConvFactor, Rate, IGSTAmount and every percentage column are strings while the other
        /// amounts are decimals; arithmetic on them needs parsing first, and a bad value fails at
        /// parse time, not on assignment.
        /// </summary>
        public string ConvFactor { get; set; }
        public decimal QtyInPCs { get; set; }
        public decimal MRP { get; set; }
        public string DocumentCurrency { get; set; }
        public string Batch { get; set; }
        public string ExpireDate { get; set; }
        public string MFD { get; set; }
        public string Rate { get; set; }
        public decimal GrossAmount { get; set; }
        public decimal Tax { get; set; }
        public decimal SGST_UGST_Amount { get; set; }
        public string SGST_UGST_Percentage { get; set; }
        public decimal CGSTAmount { get; set; }
        public string CGSTPercentage { get; set; }
        public string IGSTAmount { get; set; }
        public string IGSTPercentage { get; set; }
        public decimal PrimaryDiscount { get; set; }
        public decimal TaxableAmountItemWise { get; set; }
        public decimal NetAmountItemWiseInclusiveTax { get; set; }
    }
}
