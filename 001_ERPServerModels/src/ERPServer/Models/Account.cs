namespace ERPServer.Models
{
    /// <summary>
    /// One row of the account tree (RMD_ACLIST) as the tree is built from it: PARENT_CODE is the
    /// parent's ACID, or a root code (BS, PL, TD, PA).
    /// </summary>
    public class Account
    {
        public int SERIAL { get; set; }
        public string ACID { get; set; }
        public string ACNAME { get; set; }
        public string PARENT_CODE { get; set; }
        public string TYPE { get; set; }
        public string MAPID { get; set; }
        public string PType { get; set; }
        public int LEVELS { get; set; }
        public string HSN_SACCODE { get; set; }
    }
}
