/*
 * Holds one tax row for an item, with a code, description, hierarchy level, HSN code, a decimal
 * TAX value, a group and a state. STAMP is a string here, not a DateTime, and ID is an int that
 * reads as 0 when unset.
 */
namespace ERPServer.Models.Dto
{
    public  class Tax
    {
        public string  MCODE { get; set; }	
        public string DESCRIPTION  { get; set; }	
        public string PRODUCTHEIRARCHYLEVEL  { get; set; }	
        public string HSNCODE  { get; set; }	
        public string PCL  { get; set; }
        public decimal TAX  { get; set; }	
        public string TAXGROUP  { get; set; }	
        public string STATE  { get; set; }	
        public int STATUS  { get; set; }	
        public string STAMP  { get; set; }	
        public string CreateBy  { get; set; }	
        public string UpdatedBy  { get; set; }	
        public int ID  { get; set; }
    }
}
