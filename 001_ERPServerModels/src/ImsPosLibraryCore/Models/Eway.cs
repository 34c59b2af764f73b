using System.Collections.Generic;

namespace ImsPosLibraryCore.Models
{
    /// <summary>
    /// The e-way bill document that EwayCreate.queryEway builds: one bill per voucher.
    /// </summary>
    public class Eway
    {
        public string version { get; set; }
        public List<EwayMain> billLists { get; set; }
    }

    public class EwayMain
    {
        public string docNo { get; set; }
        public string toPlace { get; set; }
        public string mainHsnCode { get; set; }
        public List<EwayItem> itemList { get; set; }
    }

    /// <summary>
    /// One item line, as EwayCreate's item query names its columns.
    /// </summary>
    public class EwayItem
    {
        public string itemNo { get; set; }
        public string productName { get; set; }
        public string productDesc { get; set; }
        public string hsnCode { get; set; }
        public decimal quantity { get; set; }
        public string qtyUnit { get; set; }
        public decimal taxableAmount { get; set; }
        public decimal sgstRate { get; set; }
        public decimal cgstRate { get; set; }
        public decimal igstRate { get; set; }
        public decimal cessRate { get; set; }
        public decimal cessNonAdvol { get; set; }
    }
}
