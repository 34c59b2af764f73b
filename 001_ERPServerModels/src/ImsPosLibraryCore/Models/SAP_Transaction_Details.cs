using System;

namespace ImsPosLibraryCore.Models
{
    /// <summary>
    /// A transaction line received from SAP over FTPS (table SAP_TRANSACTION_DETAILS).
    /// </summary>
    public class SAP_Transaction_Details
    {
        public SAP_Transaction_Details()
        {
            STAMP = DateTime.Now;
        }

        public string DOCUMENTNO { get; set; }
        public DateTime? DOCUMENTDATE { get; set; }
        public string SAPID { get; set; }
        public string MCODE { get; set; }
        public string BATCH { get; set; }
        public decimal QUANTITY { get; set; }
        public decimal RATE { get; set; }
        public decimal AMOUNT { get; set; }
        /// <summary>When the line was received, unless the line says.</summary>
        public DateTime STAMP { get; set; }
    }

    /// <summary>
    /// A batch of a SAP transaction; the FTPS save makes one but reads nothing from it.
    /// </summary>
    public class BatchInfo
    {
    }
}
