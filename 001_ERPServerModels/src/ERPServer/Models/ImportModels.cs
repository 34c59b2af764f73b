using System;
using System.Collections.Generic;
using Microsoft.AspNetCore.Http;

namespace ERPServer.Models
{
    /// <summary>
    /// A multipart upload: the file and a JSON text of the choices made with it.
    /// </summary>
    public class formFileWithData
    {
        public IFormFile file { get; set; }
        public string data { get; set; }
    }

    /// <summary>
    /// A company (party) that a scheme is given to.
    /// </summary>
    public class mainCompanyModel
    {
        public string COMPANYID { get; set; }
        public string SAPID { get; set; }
        public string NAME { get; set; }
    }

    /// <summary>
    /// A product's scheme: its discounts as fractions (0.05 is 5 %) and the dates it holds.
    /// </summary>
    public class productSchemeModel
    {
        public string MCODE { get; set; }
        public decimal PRIMARYDISCOUNT { get; set; }
        public decimal SECONDARYDISCOUNT { get; set; }
        public decimal LIQUIDATIONDISCOUNT { get; set; }
        public DateTime? FROMDATE { get; set; }
        public DateTime? TODATE { get; set; }
    }

    /// <summary>
    /// Schemes entered by hand, with the parties and the areas (states) they are given to.
    /// </summary>
    public class manualSchemeClass
    {
        public List<productSchemeModel> schemeList { get; set; }
        public List<mainCompanyModel> partySchemeList { get; set; }
        public List<string> areaSchemeList { get; set; }
    }

    /// <summary>
    /// The image of a sold item's warranty card (WARRANTY_INFO).
    /// </summary>
    public class warrantyInfoImg
    {
        public string VCHRNO { get; set; }
        public string MCODE { get; set; }
        public string SERIALNO { get; set; }
        public string IMAGEPATH { get; set; }
    }

    /// <summary>
    /// One column of an import's file (EXCEL_IMPORT_CONFIG): its sheet, name and place.
    /// </summary>
    public class ExcelImportConfig
    {
        public int? ID { get; set; }
        public string IMPORTNAME { get; set; }
        public string SHEETNAME { get; set; }
        public string COLUMNNAME { get; set; }
        public string DATATYPE { get; set; }
        public int? ISMANDATORY { get; set; }
        public int? SORTORDER { get; set; }
    }
}
