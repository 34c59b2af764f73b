/*
 * Pairs a sub-ledger account id with its name, the same two fields SubLedgerDTO begins with.
 */
using System.Data.Common;

namespace ERPServer.Models
{
    public class SubLedgers
    {
        public string SL_ACID { get; set; } 
        public string SL_ACNAME { get; set; }
    }
}
