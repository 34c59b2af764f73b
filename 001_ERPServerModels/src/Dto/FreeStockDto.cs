/*
 * Holds one product batch's free-quantity and discount figures. Every field is a string, including
 * quantities, ratios, amounts and dates, so any sum or comparison needs parsing first, and that
 * parsing must also handle empty values.
 */
namespace ERPServer.Models.Dto
{
    public class FreeStockDto
    {
        public string MCODE { get; set; }
        public string PRODUCTNAME { get; set; }
        public string BATCH { get; set; }
        public string FREEQTY_IN { get; set; }
        public string FREEQTY_OUT { get; set; }    
        public string FREEQTY_RATIO { get; set; }
        public string DIS_AMT { get; set; }
        public string DIS_RATE { get; set; }
        public string STOCK { get; set; }
        public string MFGDATE { get; set; }
        public string EXPDATE { get; set; }
        public string WAREHOUSE { get; set; }
        public string DisAmtPerPcs { get; set; }
        public string DisAmnt_Utilized { get; set; }
    }
}
