/*
 * Holds one line of a depreciation voucher, carrying VCHRNO and DIVISION as on the header along
 * with account ids, debit and credit amounts, narration and a sequence number.
 */
namespace ERPServer.Models.AssetMgmt
{
    public class AssetDepreciationTran
    {
        public string VCHRNO { get; set; }
        public string DIVISION { get; set; }
        public string ACID { get; set; }
        public string A_ACID { get; set; }
        public string B_ACID { get; set; }
        public decimal DRAMNT { get; set; }
        public decimal CRAMNT { get; set; }
        /// <summary>
        /// NARATION and NARRATION are two separate properties; a value set on one is not seen
        /// through the other.
        /// </summary>
        public string NARATION { get; set; }
        public string NARRATION { get; set; }
        public string PhiscalID { get; set; }
        public string VoucherType { get; set; }
        public string CostCenter { get; set; }

        /// <summary>
        /// SNO is an int and defaults to 0 if the caller leaves it unset.
        /// </summary>
        public int SNO { get; set; }
        public double STAMP { get; set; }
        public string guid { get; set; }
        public string COMPANYID { get; set; }
    }
}
