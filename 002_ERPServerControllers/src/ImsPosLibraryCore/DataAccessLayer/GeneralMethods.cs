using System;

namespace ImsPosLibraryCore.DataAccessLayer
{
    /// <summary>
    /// Date helpers of the voucher code.
    /// </summary>
    public static class GeneralMethods
    {
        /// <summary>
        /// The voucher's BS date text. No calendar table is reachable from here, so it is the date
        /// in the dd/MM/yyyy form that DATEMITI's MITI uses.
        /// </summary>
        public static string GetBSDate(DateTime date)
        {
            return date.ToString("dd/MM/yyyy");
        }
    }
}
