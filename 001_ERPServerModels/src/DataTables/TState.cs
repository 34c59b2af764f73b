/*
 * Holds one state record with its codes and name, a short status, a timestamp and the creator and
 * updater names.
 */
using System;

namespace ERPServer.Models.DataTables
{
    public class TState
    {
        public string StateCode { get; set; }
        public string StateName { get; set; }
        public string InputStateCode { get; set; }
        public short STATUS { get; set; }
        public DateTime STAMP { get; set; }
        public string CreateBy { get; set; }
        public string UpdatedBy { get; set; }
    }
}
