/*
 * Holds one ledger row with a selection flag, transaction and cheque dates, particulars, voucher
 * type and number, cheque number, bank date, debit and credit amounts, division and account.
 */
using System;
using System.Data.Common;

namespace ERPServer.DataAccess
{
    public class Reconsile
    {
        public bool isChecked { get; set; }
        public DateTime? TRNDATE { get; set; }
        public string BSDATE { get; set; }
        public string PARTICULARS { get; set; }
        public string VCHRTYPE { get; set; }
        public string CHEQUENO { get; set; }
        public DateTime? CHEQUEDATE { get; set; }
        /// <summary>
        /// BANKDATE is a string while TRNDATE and CHEQUEDATE are nullable DateTime values.
        /// </summary>
        public string BANKDATE { get; set; }
        /// <summary>
        /// DRAMNT and CRAMNT are doubles here, unlike the decimal amounts on the voucher models, so
        /// mixing them needs an explicit conversion.
        /// </summary>
        public double DRAMNT { get; set; }
        public double CRAMNT { get; set; }
        public string VNO { get; set; }
        public string DIV { get; set; }
        public string B_ACID { get; set; }
    }
}
