/*
 * Holds one payment mode as id, name, type and mode strings, with an int status and audit fields.
 */
using System;

namespace ERPServer.Models.Dto
{
    public class TenderTypeDto
    {
        public string PAYMENTMODEID { get; set; }
        public string PAYMENTMODENAME { get; set; }
        public string TYPE { get; set; }
        public string MODE { get; set; }
        public int STATUS { get; set; }
        public DateTime STAMP { get; set; }
        public string CreateBy { get; set; }
        public string UpdatedBy { get; set; }
    }
}
