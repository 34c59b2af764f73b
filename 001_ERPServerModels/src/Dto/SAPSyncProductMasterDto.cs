/*
 * Holds one invoice line with item, plant, material, batch and tax details. Quantities and most
 * amounts are decimal, but Rate, ConvFactor, both dates and IGSTAmount are strings, so they need
 * parsing before arithmetic and no format is enforced on them.
 */
namespace ERPServer.Models.Dto
{
    public class SAPSyncProductMasterDto
    {
        public long Id { get; set; }
        public string ItemNo { get; set; }
        public string InvoiceNo { get; set; }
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
        /// ConvFactor is text while QtyInPCs is already a decimal, and nothing here keeps QtyInPCs
        /// consistent with InvoiceQty and the factor.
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
        /// <summary>
        /// The percentages are strings while the matching SGST_UGST and CGST amounts are decimal.
        /// </summary>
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
