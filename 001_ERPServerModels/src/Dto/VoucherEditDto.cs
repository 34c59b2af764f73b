/*
 * Holds stock figures for one item, barcode, batch and warehouse: the invoice quantity, total
 * inward and outward stock, and an editable quantity, all as decimals.
 */
namespace ERPServer.Models.Dto
{
    public class VoucherEditDto
    {
        public string MCODE { get; set; }
        public string BC { get; set; }
        public string BATCH { get; set; }
        public string WAREHOUSE { get; set; }
        public decimal INVOICEQTY { get; set; }
        public decimal TOTALINWARDQTY { get; set; }
        public decimal TOTALOUTWARDSTOCK { get; set; }
        public decimal EDITABLEQTY { get; set; }
    }
}
