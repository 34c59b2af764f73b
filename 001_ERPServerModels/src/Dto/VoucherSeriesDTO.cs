/*
 * Holds a voucher type together with the name and prefix of one of its series, all as strings.
 */
namespace ERPServer.Models.Dto
{
    public class VoucherSeriesDTO
    {
        public string vType { get; set; }
        public string seriesName { get; set; }
        public string seriesPrefix { get; set; }
    }
}
