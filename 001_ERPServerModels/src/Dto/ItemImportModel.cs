/*
 * Holds one imported item row, with up to four group levels, prices with and without VAT, two
 * alternate units and stock limits. From the group levels it derives two backslash-separated paths
 * under a fixed PRODUCTS root. Parent stops at the deepest non-empty level, and Path appends
 * ItemName to that. Both are recomputed on every read, so they always follow the current group
 * values.
 */
namespace ERPServer.Models.Dto
{
    public class ItemImportModel
    {
        public string MainGroup { get; set; }
        public string SubGroupA { get; set; }
        public string SubGroupB { get; set; }
        public string SubGroupC { get; set; }
        public string MCODE { get; set; }
        public string Barcode { get; set; }
        public string BASEUNIT { get; set; }
        public string ItemCode { get; set; }
        public string ItemName { get; set; }
        public decimal MRP { get; set; }
        public decimal MRP_WITHVAT { get; set; }
        public decimal MRP_WITHOUTVAT { get; set; }
        /// <summary>
        /// Int, so only whole-number rates fit.
        /// </summary>
        public int VAT { get; set; }
        public string MCAT { get; set; }
        public string SupName { get; set; }
        public decimal PRate { get; set; }
        /// <summary>
        /// The string? annotation affects only compile-time nullability analysis, so any string
        /// member here can still be null at run time.
        /// </summary>
        public string? GroupCode { get; set; }
        public string Description { get; set; }
        public int REQEXPDATE { get; set; }
        public string ALTUNIT_A { get; set; }
        public string? ALTUNIT_B { get; set; }
        /// <summary>
        /// Conversion factors and discounts for both alternate units are decimals that read as 0
        /// when not supplied, the same as a real zero.
        /// </summary>
        public decimal CONFACTOR_A { get; set; }
        public decimal CONFACTOR_B { get; set; }
        public decimal ALT_DISCOUNT_A { get; set; }
        public decimal ALT_DISCOUNT_B { get; set; }
        public decimal QUANTITY { get; set; }
        public string? OLDCODE { get; set; }
        public decimal WHOLESALE_RATE_WITHOUTVAT { get; set; }
        public decimal WHOLESALE_RATE_WITHVAT { get; set; }
        public decimal MIN_STOCK { get; set; }
        public decimal MAX_STOCK { get; set; }
        public string BRAND { get; set; }
        public string BRANDCODE { get; set; }
        public string? size_manual { get; set; }
        public string? GWeight { get; set; }
        public string UOM { get; set; }
        public string MENUCODE { get; set; }
        public short Status { get; set; }
        public decimal UPC { get; set; }
        public string Weighable { get; set; }
        public string HSCODE { get; set; }
        public string Category { get; set; }
        public string Segment { get; set; }
        public string? SegmentName { get; set; }
        public string SubBrand { get; set; }
        public string Package { get; set; }
        public decimal HLConversion { get; set; }
        public int SHELFLIFE { get; set; }
        public int SortOrder { get; set; }
        public string BrandType { get; set; }
        public string Supplier { get; set; }

        /// <summary>
        /// Depth comes from the deepest non-empty level, and an empty level above it still becomes
        /// an empty segment. Example: MainGroup "Food" and SubGroupA "Snacks" give
        /// PRODUCTS\Food\Snacks, while MainGroup "Food" with only SubGroupB "Dry" reaches the
        /// fourth branch and gives PRODUCTS\Food\\Dry.
        /// </summary>
        public string Parent
        {
            get
            {
                // IsNullOrEmpty treats null and "" alike but counts a whitespace-only value as a
                // real level.
                if (string.IsNullOrEmpty(MainGroup) && string.IsNullOrEmpty(SubGroupA) 
                    && string.IsNullOrEmpty(SubGroupB) && string.IsNullOrEmpty(SubGroupC))
                {
                    return string.Format("PRODUCTS");
                }
                else if (string.IsNullOrEmpty(SubGroupA) && string.IsNullOrEmpty(SubGroupB) && string.IsNullOrEmpty(SubGroupC))
                {
                    return string.Format(@"PRODUCTS\{0}", MainGroup);
                }
                else if (string.IsNullOrEmpty(SubGroupB) && string.IsNullOrEmpty(SubGroupC))
                {
                    return string.Format(@"PRODUCTS\{0}\{1}", MainGroup, SubGroupA);
                }
                else if (string.IsNullOrEmpty(SubGroupC))
                {
                    return string.Format(@"PRODUCTS\{0}\{1}\{2}", MainGroup, SubGroupA, SubGroupB);
                }
                else
                {
                    return string.Format(@"PRODUCTS\{0}\{1}\{2}\{3}", MainGroup, SubGroupA, SubGroupB, SubGroupC);
                }


            }
        }


        /// <summary>
        /// Mirrors Parent branch for branch, so Path always equals Parent + "\" + ItemName.
        /// Example: MainGroup "Food" with no subgroups and ItemName "Rice" gives
        /// PRODUCTS\Food\Rice, and a null ItemName leaves a trailing backslash.
        /// </summary>
        public string Path
        {
            get
            {
                if (string.IsNullOrEmpty(MainGroup) && string.IsNullOrEmpty(SubGroupA)
                    && string.IsNullOrEmpty(SubGroupB) && string.IsNullOrEmpty(SubGroupC))
                {
                    return @"PRODUCTS\" + ItemName;
                }
                else if (string.IsNullOrEmpty(SubGroupA) && string.IsNullOrEmpty(SubGroupB) && string.IsNullOrEmpty(SubGroupC))
                {
                    return @"PRODUCTS\" + MainGroup + @"\" + ItemName;
                }
                else if (string.IsNullOrEmpty(SubGroupB) && string.IsNullOrEmpty(SubGroupC))
                {
                    return string.Format(@"PRODUCTS\{0}\{1}\{2}", MainGroup, SubGroupA, ItemName);
                }
                else if (string.IsNullOrEmpty(SubGroupC))
                {
                    return string.Format(@"PRODUCTS\{0}\{1}\{2}\{3}", MainGroup, SubGroupA, SubGroupB, ItemName);
                }
                else
                {
                    return string.Format(@"PRODUCTS\{0}\{1}\{2}\{3}\{4}", MainGroup, SubGroupA, SubGroupB, SubGroupC, ItemName);
                }
            }
        }
    }
}
