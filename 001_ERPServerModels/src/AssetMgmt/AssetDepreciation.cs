/*
 * Holds one asset depreciation record as flat properties: keys for the asset, item and batch, cost
 * and book amounts, the depreciation rate and value, and posting context such as fiscal, account,
 * division, cost centre and user fields.
 */
using System;

namespace ERPServer.Models.AssetMgmt
{
    public class AssetDepreciation
    {
        public string AssetID { get; set; }
        public string MCODE { get; set; }
        public string BATCHCODE { get; set; }
        /// <summary>
        /// The four amount properties are nullable decimals, so an unset amount stays null rather
        /// than 0; MON is a plain int and reads 0 when not set.
        /// </summary>
        public decimal? BOOKVALUE { get; set; }
        public decimal? NETBOOKVALUE { get; set; }
        public decimal? ORIGNALCOST { get; set; }
        public int MON { get; set; }
        public decimal? DEPRECIATION_VALUE { get; set; }
        public decimal? DEPRECIATIONRATE { get; set; }
        public string PHISCALID { get; set; }
        public string ACID { get; set; }
        public string DIVISION { get; set; }
        public string TRNTIME { get; set; }
        public string TRNUSER { get; set; }
        public string RefVchrNo { get; set; }
        public string COSTCENTER { get; set; }
        public string PCL { get; set; }
        /// <summary>
        /// trn_date is a non-nullable DateTime and holds DateTime.MinValue if never set; bs_date is
        /// a separate string, and nothing here keeps the two in step.
        /// </summary>
        public DateTime trn_date { get; set; }
        public string bs_date { get; set; }
        public double Stamp { get; set; }
        public string Companyid { get; set; }
    }
}
