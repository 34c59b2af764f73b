/*
 * Holds one sales-area type, a code and a name with a parent type code, an int status and audit
 * fields.
 */
using System;

namespace ERPServer.Models.Dto
{
    public class SalesAreaTypeDto
    {
        public string SalesAreaTypeCode { get; set; }
        public string SalesAreaTypeName { get; set; }
        public string CreateBy { get; set; }
        public string UpdatedBy { get; set; }
        public DateTime STAMP { get; set; }
        public string ParentSalesAreaTypeCode { get; set; }
        public int STATUS { get; set; }
    }
}
