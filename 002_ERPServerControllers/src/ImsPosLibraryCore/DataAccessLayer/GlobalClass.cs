using System;
using ImsPosLibraryCore.Models;

namespace ImsPosLibraryCore.DataAccessLayer
{
    /// <summary>
    /// The voucher type that a voucher number's two-letter prefix stands for.
    /// </summary>
    public static class GlobalClass
    {
        public static VoucherTypeEnum GetVoucherType(string prefix)
        {
            switch (prefix?.ToUpper())
            {
                case "TI": return VoucherTypeEnum.SALESINVOICE;
                case "PI": return VoucherTypeEnum.PURCHASEINVOICE;
                case "CN": return VoucherTypeEnum.CREDITNOTE;
                case "DN": return VoucherTypeEnum.DEBITNOTE;
                default: return VoucherTypeEnum.NONE;
            }
        }

        /// <summary>
        /// Today on this server, without the time.
        /// </summary>
        public static DateTime GetServerDate()
        {
            return DateTime.Today;
        }

        public static DateTime GetServerDateTime()
        {
            return DateTime.Now;
        }
    }

    /// <summary>
    /// Date conversion settings of the signed-in user; sign-out clears them.
    /// </summary>
    public static class DataConverter
    {
        public static string ConvertForNepali { get; set; }
    }
}
