/*
 * Models a payroll voucher in two forms. PayrollDto holds the entered header with its
 * PayrollTranDto lines. PayrollMain and PayrollTran add the voucher number, division, fiscal id,
 * company and posting fields. PayrollTran has every PayrollTranDto field under the same name and
 * type, so values can be copied across one property at a time.
 */
using System;
using System.Collections.Generic;

namespace ERPServer.Models.Dto
{
    public class PayrollDto
    {
        public DateTime TRNDATE { get; set; }
        public string BSDATE { get; set; }
        public decimal TOTAMNT { get; set; }
        public decimal NETAMNT { get; set; }
        /// <summary>
        /// PayrollMain has no NARRATION property; its nearest header text field is REMARKS.
        /// </summary>
        public string NARRATION { get; set; }
        public string TRNUSER { get; set; }
        /// <summary>
        /// The line list is named prodList and is null until assigned.
        /// </summary>
        public List<PayrollTranDto> prodList { get; set; }


    }
    public class PayrollTranDto
    {
        public string A_ACID { get; set; }
        public decimal DRAMNT { get; set; }
        public decimal CRAMNT { get; set; }

        public string SL_ACID { get; set; }
        public string BASE_ACID { get; set; }
        /// <summary>
        /// BASE_ACID and BASEAMNT sit beside the debit and credit amounts; nothing here ties
        /// BASEAMNT to DRAMNT or CRAMNT.
        /// </summary>
        public decimal BASEAMNT { get; set; }
        public string CostCenter { get; set; }

    }
    public class PayrollMain
    {
        public string VCHRNO { get; set; }
        public string DIVISION { get; set; }
        public DateTime TRNDATE { get; set; }
        public string BSDATE { get; set; }
        public DateTime TRN_DATE { get; set; }
        public string BS_DATE { get; set; }
        public decimal TOTAMNT { get; set; }
        public decimal NETAMNT { get; set; }
        public string REMARKS { get; set; }
        public string TRNUSER { get; set; }
        public string EditUser { get; set; }
        public DateTime? Edate { get; set; }
        public string PhiscalID { get; set; }
        public double STAMP { get; set; }
        public string VNUM { get; set; }
        public string guid { get; set; }
        public string COMPANYID { get; set; }
        public int CNDN_MODE { get; set; }
        /// <summary>
        /// CNDN_MODE and POST are ints that read 0 when unset; AssetDepreciationMain has CNDN_MODE
        /// but no POST.
        /// </summary>
        public int POST { get; set; }
    }
    public class PayrollTran
    {
        public string VCHRNO { get; set; }
        public string DIVISION { get; set; }
        public string ACID { get; set; }
        public string A_ACID { get; set; }
        public string B_ACID { get; set; }
        public decimal DRAMNT { get; set; }
        public decimal CRAMNT { get; set; }
        /// <summary>
        /// NARATION and NARRATION are separate properties; setting one leaves the other null.
        /// </summary>
        public string NARATION { get; set; }
        public string NARRATION { get; set; }
        public string PhiscalID { get; set; }
        public int SNO { get; set; }
        public double STAMP { get; set; }
        public string guid { get; set; }
        public string COMPANYID { get; set; }
        public string SL_ACID { get; set; }
        public string BASE_ACID { get; set; }
        public decimal BASEAMNT { get; set; }
        public string CostCenter { get; set; }
    }
}
