/*
 * Links a voucher id to a series name and series id, all as strings.
 */
namespace ERPServer.Models.Dto
{
    public class VoucherSeriesNew
    {
        public string VOUCHER_ID { get; set; }
        public string VSERIES_NAME { get; set; }
        public string VSERIES_ID { get; set; }
    }
}
