/*
 * Holds one sales-area record with its own code, a parent code, a type code, an address, a short
 * status and audit fields.
 */
using System;

namespace ERPServer.Models.DataTables
{
    public class TSalesAreaHierarchy
    {
        public string SalesAreaCode { get; set; }
        public string SalesAreaName { get; set; }
        public string ParentSalesAreaCode { get; set; }
        public string SalesAreaTypeCode { get; set; }
        public string SalesAreaAddress { get; set; }
        public string PCL { get; set; }
        public short STATUS { get; set; }
        /// <summary>
        /// Non-nullable DateTime, so an unset stamp is DateTime.MinValue rather than null.
        /// </summary>
        public DateTime STAMP { get; set; }
        public string CreateBy { get; set; }
        public string UpdatedBy { get; set; }
    }
}
