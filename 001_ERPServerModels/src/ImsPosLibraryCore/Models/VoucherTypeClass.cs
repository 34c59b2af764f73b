namespace ImsPosLibraryCore.Models
{
    /// <summary>
    /// The kinds of voucher; a list of vouchers is asked for by one of them.
    /// </summary>
    public enum VoucherTypeEnum
    {
        NONE,
        SALESINVOICE,
        PURCHASEINVOICE,
        CREDITNOTE,
        DEBITNOTE,
        CHECKIN_INVOICE
    }

    public class VoucherTypeClass
    {
        public VoucherTypeEnum VoucherType { get; set; }
    }
}
