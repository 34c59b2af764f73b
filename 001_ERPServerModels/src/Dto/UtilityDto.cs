/*
 * Holds one transporter record with name, phone, address, area, email, PANNO, an int TRANSMODE, a
 * bool status, a company id and audit fields.
 */
using System;

namespace ERPServer.Models.Dto
{
    public class UtilityDto
    {
        public string NAME { get; set; }
        public string PHONE { get; set; }
        public int TRANSMODE { get; set; }
        public string ADDRESS { get; set; }	
        public string AREA { get; set; }	
        public string EMAIL { get; set; }
        public string PANNO { get; set; }	
        public bool STATUS { get; set; }	
        public string TRANSPORTERID { get; set; }	
        public string COMPANYID { get; set; }	
        public string CreateBy { get; set; }	
        public string UpdatedBy { get; set; }	
        public DateTime STAMP { get; set; }
    }
}
