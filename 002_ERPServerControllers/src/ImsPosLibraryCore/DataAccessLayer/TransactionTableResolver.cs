using ImsPosLibraryCore.Models;

namespace ImsPosLibraryCore.DataAccessLayer
{
    /// <summary>
    /// The main table that holds the vouchers of a type: TRNMAIN, except the check-in invoices,
    /// which are kept in RMD_TRNMAIN.
    /// </summary>
    public static class TransactionTableResolver
    {
        public static string GetPrimaryMain(VoucherTypeEnum voucherType, ConnectingUser user)
        {
            return voucherType == VoucherTypeEnum.CHECKIN_INVOICE ? "RMD_TRNMAIN" : "TRNMAIN";
        }
    }
}
