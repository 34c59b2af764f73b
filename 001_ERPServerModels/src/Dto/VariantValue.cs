/*
 * Holds one variant value as five strings: its code, alias code, variant barcode, name and variant
 * name.
 */
namespace ERPServer.Models.Dto
{
    public class VariantValue
    {
        public string CODE { get; set; }
        public string ALIASCODE { get; set; }
        public string VARIANTBARCODE { get; set; }
        public string NAME { get; set; }
        public string VARIANTNAME { get; set; }
    }
}
