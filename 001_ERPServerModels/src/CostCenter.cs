/*
 * Pairs an int CostCenterID with five string fields; the id reads 0 and the strings read null
 * until set.
 */
namespace ERPServer.Models
{
    public class COSTCENTER
    {
        public int CostCenterID { get; set; }
        public string CostCenterName { get; set; }
        public string DIVISION { get; set; }
        public string PARENT { get; set; }
        public string type { get; set; }
        public string COMPANYID { get; set; }

    }
}
