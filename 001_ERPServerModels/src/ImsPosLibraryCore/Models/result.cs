using System;

namespace ImsPosLibraryCore.Models
{
    /// <summary>
    /// The rows of a report procedure run over a date range (api/reportspcall), with the range.
    /// </summary>
    public class result
    {
        public object res { get; set; }
        public DateTime from { get; set; }
        public DateTime to { get; set; }
    }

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
