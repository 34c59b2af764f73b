/*
 * Carries a depreciation run as a header and two lists. The header holds dates, a month number, a
 * fiscal year and a cost centre. One list holds per-item detail lines and the other holds
 * per-account summary lines.
 */
using System;
using System.Collections.Generic;

namespace ERPServer.Models.AssetMgmt
{
    public class AssetDepreciationDto
    {
        /// <summary>
        /// TRNDATE and TRN_DATE are independent properties, as are BSDATE and BS_DATE; setting one
        /// leaves the other at its default.
        /// </summary>
        public DateTime TRNDATE { get; set; }
        public string BSDATE { get; set; }
        public DateTime TRN_DATE { get; set; }
        public string BS_DATE { get; set; }
        public int MONTHID { get; set; }
        public string FISCALYEAR { get; set; }
        public string COSTCENTER { get; set; }
        /// <summary>
        /// Both lists are null until assigned, so code that iterates them must set or check them
        /// first.
        /// </summary>
        public List<AssetDepreciationDetail> DepreciationDetail { get; set; }
        public List<AssetDepreciationSummary> DepreciationSummary { get; set; }
    }

    public class AssetDepreciationDetail
    {
        public string ACID { get; set; }
        public string ASSETCODE { get; set; }
        public string MCODE { get; set; }
        public string MENUCODE { get; set; }
        public string BATCHCODE { get; set; }
        /// <summary>
        /// Only the rate is nullable; the four amounts are plain decimals and read 0 when absent.
        /// </summary>
        public decimal? Depreciation_Rate { get; set; }
        public decimal Cost_Value { get; set; }
        public decimal Current_Book_Value { get; set; }
        public decimal Depreciation { get; set; }
        public decimal Net_Book_Value { get; set; }
    }
    /// <summary>
    /// Has the same four amount columns as the detail line but no item or batch keys, only ACID.
    /// </summary>
    public class AssetDepreciationSummary
    {
        public string ACID { get; set; }
        public decimal Cost_Value { get; set; }
        public decimal Current_Book_Value { get; set; }
        public decimal Depreciation { get; set; }
        public decimal Net_Book_Value { get; set; }
    }
}
