/*
 * Carries price details for one item code, barcode, unit, batch and voucher, plus two untyped
 * object slots whose shape is set by whoever fills them. VAT is an int and ItemWiseRate a decimal.
 */
namespace ERPServer.Models.Dto
{
    public class BarcodeWisePriceDto
    {
        public int VAT { get; set; }
        public string MCODE { get; set; }
        public string BCODE { get; set; }
        public string UNIT { get; set; }
        public string BATCHNO { get; set; }
        public string VCHRNO { get; set; }
        public object VARIANTDETAIL { get; set; }
        public object barcodeDetails { get; set; }
        public decimal ItemWiseRate { get; set; }
    }
}
