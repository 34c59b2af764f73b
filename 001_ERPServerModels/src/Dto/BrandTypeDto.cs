/*
 * Holds one brand type keyed by BrandTypeCode, with an int Status, a STAMP timestamp and creator
 * and updater names.
 */
using System;

namespace ERPServer.Models.Dto
{
    public class BrandTypeDto
    {
        public string BrandTypeCode { get; set; }
        public string BrandTypeName { get; set; }
        public int Status { get; set; }
        public DateTime STAMP { get; set; }
        public string CreateBy { get; set; }
        public string UpdatedBy { get; set; }
    }
}
