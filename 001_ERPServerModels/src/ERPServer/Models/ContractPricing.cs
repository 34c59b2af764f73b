using System.Collections.Generic;

namespace ERPServer.Models
{
    /// <summary>
    /// A customer's price contract (table CONTRACTPRICEMASTER, key CMID) with its item lines.
    /// </summary>
    public class CONTRACTPRICEMASTER
    {
        public int CMID { get; set; }
        public string CUSTID { get; set; }
        public List<ITEMWISECONTRACT> ITEMWISECONTRACTS { get; set; } = new List<ITEMWISECONTRACT>();
    }

    /// <summary>
    /// One item's contract rate of a contract (table ITEMWISECONTRACT, key CMID, MCODE, CONTRACTTYPE).
    /// </summary>
    public class ITEMWISECONTRACT
    {
        public int CMID { get; set; }
        public string CUSTID { get; set; }
        public string MCODE { get; set; }
        public string CONTRACTTYPE { get; set; }
        public decimal RATE { get; set; }
    }
}
