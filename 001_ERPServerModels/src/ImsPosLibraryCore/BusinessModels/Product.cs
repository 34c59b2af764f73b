using System;
using ImsPosLibraryCore.Models;

namespace ImsPosLibraryCore.BusinessModels
{
    /// <summary>
    /// A row of MENUITEM: a product group (TYPE "G") or an item (TYPE "A") of the product tree.
    /// Numbers are nullable so that an edit changes only the fields it sends.
    /// </summary>
    public class Product
    {
        public Product()
        {
        }

        public Product(string mcode, bool isNew)
        {
            MCODE = mcode;
        }

        public string MCODE { get; set; }
        public string MENUCODE { get; set; }
        public string DESCA { get; set; }
        public string DESCB { get; set; }
        public string PARENT { get; set; }
        public string MGROUP { get; set; }
        public string TYPE { get; set; }
        public int? LEVELS { get; set; }
        public string PATH { get; set; }
        public string BASEUNIT { get; set; }
        public string ALTUNIT { get; set; }
        public decimal? RATE_A { get; set; }
        public decimal? RATE_B { get; set; }
        public decimal? PRATE_A { get; set; }
        public decimal? MRP { get; set; }
        public decimal? CRATE { get; set; }
        public int? VAT { get; set; }
        public decimal? GST { get; set; }
        public int? PTYPE { get; set; }
        public int? ISUNKNOWN { get; set; }
        public DateTime? EDATE { get; set; }
        public string SUPCODE { get; set; }
        public decimal? GWEIGHT { get; set; }
        public decimal? NWEIGHT { get; set; }
        public string MCAT { get; set; }
        public string MCAT1 { get; set; }
        public string BARCODE { get; set; }
        public int? DISCONTINUE { get; set; }
        public int? FCODE { get; set; }
        public int? ECODE { get; set; }
        public decimal? RECMARGIN { get; set; }

        /// <summary>
        /// The group a new item goes under, where PARENT is not given.
        /// </summary>
        public string PARENT_MCODE { get; set; }
        public SystemSettings settings { get; set; }
    }
}
