namespace ERPServer.Models
{
    /// <summary>
    /// The body of api/getEwayJSONBill: { data: { vchrno } }.
    /// </summary>
    public class EwayParam
    {
        public EwayVoucher data { get; set; }
    }

    public class EwayVoucher
    {
        public string vchrno { get; set; }
    }
}
