/*
 * Defines several shapes of brand data with no behaviour: two flat brand records, a recursive tree
 * node and a hierarchy row. A brand is identified by a string BrandId, with PARENTBRANDCODE
 * pointing at its parent. BrandTree also turns that pointer into object links.
 */
using System;

namespace ERPServer.Models.Dto
{
    public class BrandDto
    {
        public string BrandId { get; set; }
        public string BrandName { get; set; }
        public string BRANDCODE { get; set; }
        public string PARENTBRANDCODE { get; set; }
        public string TYPE { get; set; }
        public string PCL { get; set; }
        public int STATUS { get; set; }
        public DateTime STAMP { get; set; }
        public string CreateBy { get; set; }
        public string UpdatedBy { get; set; }
        public string BRANDTYPE { get; set; }
    }

    /// <summary>
    /// Has the same fields as BrandDto plus COMPANYID, so a brand row can be tied to one company.
    /// </summary>
    public class Brands
    {
        public string BrandId { get; set; }
        public string BrandName { get; set; }
        public string BRANDCODE { get; set; }
        public string PARENTBRANDCODE { get; set; }
        public string TYPE { get; set; }
        public string PCL { get; set; }
        public int STATUS { get; set; }
        public DateTime STAMP { get; set; }
        public string CreateBy { get; set; }
        public string UpdatedBy { get; set; }
        public string BRANDTYPE { get; set; }
        public string COMPANYID { get; set; }
    }
    public class BrandTree
    {
        public string BrandName { get; set; }
        public string BrandId { get; set; }
        public string PARENTBRANDCODE { get; set; }
        /// <summary>
        /// PARENT and children are plain properties. Setting them so they agree with
        /// PARENTBRANDCODE is left to whatever code builds the tree.
        /// </summary>
        public BrandTree PARENT { get; set; }
        public BrandTree[] children { get; set; }
        public int[] ancestors { get; set; }
        public string TYPE { get; set; }
    }
    public class BrandHierachy
    {
        public string BrandId { get; set; }
        public string BrandName { get; set; }
        public string BRANDCODE { get; set; }
        public string PARENTBRANDCODE { get; set; }
        public string TYPE { get; set; }
        public string PCL { get; set; }
        /// <summary>
        /// Unlike the other brand classes, STATUS is a string here and the creator field is named
        /// CreatedBy rather than CreateBy, so copying values between these classes needs care.
        /// </summary>
        public string STATUS { get; set; }
        public DateTime STAMP { get; set; }
        public string CreatedBy { get; set; }
        public string UpdatedBy { get; set; }  
    }


}
