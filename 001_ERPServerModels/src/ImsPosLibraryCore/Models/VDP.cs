namespace ImsPosLibraryCore.Models
{
    /// <summary>
    /// The key of a voucher: its number, division and fiscal year.
    /// </summary>
    public class VDP
    {
        public string VCHRNO { get; set; }
        public string DIVISION { get; set; }
        public string PhiscalID { get; set; }
    }
}
