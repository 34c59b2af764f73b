namespace ImsPosLibraryCore.Models
{
    /// <summary>
    /// Filter of the stock variance of transfer-outs: what each voucher sent against what the
    /// vouchers referring to it received.
    /// </summary>
    public class StockVariance
    {
        public string DATE1 { get; set; }
        public string DATE2 { get; set; }
        public string DIVISION { get; set; }
        public string VCHRNO { get; set; }
    }
}
