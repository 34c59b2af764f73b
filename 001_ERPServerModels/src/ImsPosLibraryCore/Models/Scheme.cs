using System;

namespace ImsPosLibraryCore.Models
{
    /// <summary>
    /// A row of SCHEME (key SchemeID, an identity), or a line of a combo (SCHEMECOMBO: ComboId,
    /// ComboName, MCODE, Quantity, Rate). Numbers are nullable so that an edit changes only the
    /// fields it sends.
    /// </summary>
    public class Scheme
    {
        public int SchemeID { get; set; }
        public string SchemeName { get; set; }
        public string SchemeType { get; set; }
        public string MCODE { get; set; }
        public decimal? Quantity { get; set; }
        public decimal? Discount { get; set; }
        public DateTime? DateStart { get; set; }
        public DateTime? DateEnd { get; set; }
        public int? STATUS { get; set; }
        public int? ComboId { get; set; }
        public string ComboName { get; set; }
        public decimal? Rate { get; set; }
    }

    /// <summary>
    /// The key of a scheme to read.
    /// </summary>
    public class SchemeID
    {
        public int schemeID { get; set; }
    }

    /// <summary>
    /// A node of the item tree for scheme discounts: a group or an item under its PARENT.
    /// </summary>
    public class SchemeTreeModel
    {
        public string MCODE { get; set; }
        public string MENUCODE { get; set; }
        public string DESCA { get; set; }
        public string PARENT { get; set; }
        public SchemeTreeModel[] children { get; set; }
    }

    /// <summary>
    /// A row of POINTSETTING (key PointSettingID, an identity): the points a membership category
    /// earns for an amount spent.
    /// </summary>
    public class PointSetting
    {
        public int PointSettingID { get; set; }
        public int? MembershipID { get; set; }
        public decimal? Amount { get; set; }
        public decimal? Points { get; set; }
        public decimal? PointValue { get; set; }
        public int? STATUS { get; set; }
    }

    /// <summary>
    /// One line to find schemes for in api/dmsScheme/searchscheme.
    /// </summary>
    public class SchemeRequest
    {
        public string mcode { get; set; }
        public double qty { get; set; }
        public double rate { get; set; }
        public double Weight { get; set; }
        public double primaryDis { get; set; }
        public string retailer { get; set; }
        public string batch { get; set; }
        public int RETAILERLEVELSCHEMETYPE { get; set; }
    }

    /// <summary>
    /// A line that a combi scheme holds (seq is its SCHEMENO), or the sum of a scheme's lines.
    /// </summary>
    public class CheckScheme
    {
        public string seq { get; set; }
        public string mcode { get; set; }
        public double qty { get; set; }
        public double Amt { get; set; }
        public double Weight { get; set; }
    }

    /// <summary>
    /// A scheme that fits a line, with its discount.
    /// </summary>
    public class SchemeReturnModel
    {
        public string SCHEMENO { get; set; }
        public string MCODE { get; set; }
        public double DISCOUNTAMOUNT { get; set; }
        public double OriginalAmount { get; set; }
        public double TotalQty { get; set; }
        public double ActualQty { get; set; }
        public double TotalAmt { get; set; }
        public double ActualRate { get; set; }
        public string BATCH { get; set; }
    }
}
