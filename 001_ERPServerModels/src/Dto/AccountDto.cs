/*
 * Groups the account and party shapes used for ledger upkeep. AccountDtoRequest<T> wraps a mode
 * string and a payload of any type, along with optional party contact details, monthly sales
 * targets and a list of bank accounts. The other classes give the shapes those parts take, plus
 * two sub-ledger records.
 */
using System;
using System.Collections.Generic;

namespace ERPServer.Models.Dto
{
    public class SubLedgerDTO
    {
        public string SL_ACID { get; set; }
        public string SL_ACNAME { get; set; }
        public string PAN_NO { get; set; }
        /// <summary>
        /// HASMAINGROUP is an int, not a bool, so it defaults to 0 and can hold any integer.
        /// </summary>
        public int HASMAINGROUP { get; set; }
        public string MainLedgerId { get; set; }
    }
    public class AccountDto
    {
        public string ACID { get; set; }
        public string ACNAME { get; set; }
        public string ACTYPE { get; set; }
        public string TYPE { get; set; }
        public string ACCODE { get; set; }
        public string VATNO { get; set; }
        public string PType { get; set; }
        public string MAPID { get; set; }
        public string PARENT { get; set; }
        public string CUSTOMERID { get; set; }
        public string ERPPLANTCODE { get; set; }
        /// <summary>
        /// EDATE and UPDATEDDATE are nullable, so they stay null when not supplied.
        /// </summary>
        public DateTime? EDATE { get; set; }
        public DateTime? UPDATEDDATE { get; set; }
        public string COMPANYID { get; set; }
        /// <summary>
        /// STAMP is a float here, unlike the double STAMP on the voucher models; a float keeps
        /// about seven significant digits, so a larger double assigned to it loses precision.
        /// </summary>
        public float STAMP { get; set; }
        public string CITY { get; set; }
        public string AREA_ID { get; set; }
        public string STATE { get; set; }
        public string ADDRESS { get; set; }
        public string MOBILE { get; set; }
        public string EMAIL { get; set; }
        public string PCL { get; set; }
    }

    public class PartyAdditional
    {
        public string CNAME { get; set; }
        public string ONAME { get; set; }
        public string OCONTACT { get; set; }
        public string ODESIGNATION { get; set; }
        public string CONTACTNAME { get; set; }
        public string CCONTACT_A { get; set; }
        public string CCONTACT_B { get; set; }
        public string CDESIGNATION { get; set; }
        public string RELATEDSPERSON_A { get; set; }
        public string RELATEDSPERSON_B { get; set; }
        public string NOTES { get; set; }
        public string ACID { get; set; }
    }
    /// <summary>
    /// The twelve float fields are named after the months of the Nepali calendar, BAISHAKH through
    /// CHAITRA, next to a decimal TARGET_AMOUNT; adding the months up against the target needs an
    /// explicit float-to-decimal conversion.
    /// </summary>
    public class SalesTargetData
    {
        public decimal TARGET_AMOUNT { get; set; }
        public float BAISHAKH { get; set; }
        public float JESTHA { get; set; }
        public float ASHAD { get; set; }
        public float SHARWAN { get; set; }
        public float BHADRA { get; set; }
        public float ASHWIN { get; set; }
        public float KARTIK { get; set; }
        public float MANGSHIR { get; set; }
        public float PAUSH { get; set; }
        public float MAGH { get; set; }
        public float FALGUN { get; set; }
        public float CHAITRA { get; set; }
    }
    /// <summary>
    /// Wraps the bank list so it travels as one object; the list is null until assigned.
    /// </summary>
    public class AdditionalBankObj
    {
        public List<AdditionalBankList> AdditionalBankList { get; set; }
    }
    public class AdditionalBankList
    {
        public string ACID { get; set; }
        public string BANKCODE { get; set; }
        public string BANKNAME { get; set; }
        public string BANKACCOUNTNUMBER { get; set; }
    }

    /// <summary>
    /// mode is a free string and data is typed by T, so the same wrapper can carry any payload.
    /// </summary>
    public class AccountDtoRequest<T>
    {
        public string mode { get; set; }
        public T data { get; set; }
        /// <summary>
        /// These three are public fields, not properties, so a serializer or model binder that
        /// handles only properties leaves them null.
        /// </summary>
        public PartyAdditional PartyAdditional;
        public SalesTargetData SalesTargetData;
        public AdditionalBankObj AdditionalBankObj;
    }

    /// <summary>
    /// MODE is carried on each sub-ledger record itself rather than on a wrapper.
    /// </summary>
    public class SubledgerAccount
    {
        public string SL_ACID { get; set; }
        public string SL_ACNAME { get; set; }
        public string SL_TYPE { get; set; }
        public string MODE { get; set; }
    }
}
