namespace ERPServer.Models
{
    /// <summary>
    /// A claim type (table CLAIMTYPE, key ClaimTypeID).
    /// </summary>
    public class ClaimTypeDto
    {
        public int ClaimTypeID { get; set; }
        public string ClaimTypeName { get; set; }
        public string Remarks { get; set; }
        public int? Status { get; set; }
    }
}
