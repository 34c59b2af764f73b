using System;

namespace ERPServer.DataAccess
{
    /// <summary>
    /// What a bank reconciliation shows: the bank's account (ACID) and the period of its lines.
    /// </summary>
    public class BR
    {
        public string ACID { get; set; }
        public DateTime? DATE1 { get; set; }
        public DateTime? DATE2 { get; set; }
    }
}
