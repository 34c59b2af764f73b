namespace ERPServer.DTO
{
    /// <summary>A price row (PRICE_MASTER.ID) that a distributor's price approval names.</summary>
    public class PriceApprovalDto
    {
        public int ID { get; set; }
    }

    /// <summary>The opening voucher to approve.</summary>
    public class VoucherApprovalDto
    {
        public string VchrNo { get; set; }
    }
}
