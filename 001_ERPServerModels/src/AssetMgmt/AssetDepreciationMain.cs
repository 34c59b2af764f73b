/*
 * Holds the header of a depreciation voucher: number, division, dates, total and net amounts,
 * remarks, creating and editing user fields, cost centre, fiscal id, stamp, guid and company.
 */
using System;

namespace ERPServer.Models.AssetMgmt
{
    public class AssetDepreciationMain
    {
        public string VCHRNO { get; set; }
        public string DIVISION { get; set; }
        public DateTime TRNDATE { get; set; }
        public string BSDATE { get; set; }
        public DateTime TRN_DATE { get; set; }
        public string BS_DATE { get; set; }
        public decimal TOTAMNT { get; set; }
        public decimal NETAMNT { get; set; }
        public string REMARKS { get; set; }
        public string TRNUSER { get; set; }
        public string EditUser { get; set; }
        /// <summary>
        /// Edate is nullable while TRNDATE and TRN_DATE are not, so an unset edit date stays null
        /// whereas unset transaction dates become DateTime.MinValue.
        /// </summary>
        public DateTime? Edate { get; set; }
        public string COSTCENTER { get; set; }
        public string PhiscalID { get; set; }
        public double STAMP { get; set; }
        public string VNUM { get; set; }
        public string guid { get; set; }
        public string COMPANYID { get; set; }
        public string PCL { get; set; }
        /// <summary>
        /// CNDN_MODE is an int and defaults to 0 when the caller does not set it.
        /// </summary>
        public int CNDN_MODE { get; set; }
    }
}
