using System;
using System.Collections.Generic;
using System.Collections.ObjectModel;
using System.Linq;
using ImsPosLibraryCore.Models;

namespace ImsPosLibraryCore.BusinessModels
{
    /// <summary>
    /// A voucher as the client sends it and TRNMAIN keeps it: the header, its item lines
    /// (ProdList; ProdListWithDetailInfo is what is saved) and its ledger lines (TrntranList).
    /// </summary>
    public class TrnMainBaseModel
    {
        public VoucherTypeEnum VoucherType { get; set; }
        public string Mode { get; set; }
        public string VCHRNO { get; set; }
        public string DIVISION { get; set; }
        public string PhiscalID { get; set; }
        public string VoucherPrefix { get; set; }
        public string VoucherAbbName { get; set; }
        public string VoucherStatus { get; set; }
        public string CHALANNO { get; set; }
        public string CHALANNOPREFIX { get; set; }
        public DateTime TRNDATE { get; set; }
        public DateTime? TRN_DATE { get; set; }
        public string BSDATE { get; set; }
        public DateTime? DeliveryDate { get; set; }
        public string TRNMODE { get; set; }
        public string TRNAC { get; set; }
        public string PARAC { get; set; }
        public string BILLTO { get; set; }
        public string BILLTOADD { get; set; }
        public string BILLTOTEL { get; set; }
        public string BILLTOMOB { get; set; }
        public string REFBILL { get; set; }
        public string REFORDBILL { get; set; }
        public string REMARKS { get; set; }
        public decimal TOTAMNT { get; set; }
        public decimal DCAMNT { get; set; }
        public decimal VATAMNT { get; set; }
        public decimal TAXABLE { get; set; }
        public decimal NONTAXABLE { get; set; }
        public decimal NETAMNT { get; set; }
        public decimal CREDITDAYS { get; set; }
        public string COMPANYID { get; set; }
        public string TRNUSER { get; set; }
        public DateTime? EDATE { get; set; }
        public string EDITTIME { get; set; }
        public string EditUser { get; set; }
        public string INVOICETYPE { get; set; }
        public string MWAREHOUSE { get; set; }
        public string BATCHNO { get; set; }
        public string JOBNO { get; set; }
        public string SALESMANID { get; set; }
        public string guid { get; set; }
        public string tag { get; set; }
        public int STATUS { get; set; }
        public int IsOffline { get; set; }
        public bool IsAccountBase { get; set; }
        public bool isSelfBill { get; set; }
        public int DOMANUALSALESRETURN { get; set; }
        public SystemSettings settings { get; set; }
        public TrnMain_AdditionalInfo AdditionalObj { get; set; }
        public ObservableCollection<TrnProd> ProdList { get; set; } = new ObservableCollection<TrnProd>();
        public ObservableCollection<TrnProd> ProdListWithDetailInfo { get; set; }
        public ObservableCollection<TrnProd> ConsumptionProdList { get; set; } = new ObservableCollection<TrnProd>();
        public ObservableCollection<TrnTran> TrntranList { get; set; } = new ObservableCollection<TrnTran>();

        /// <summary>
        /// The ledger line of the party: a sale or a debit note's return debits TRNAC with NETAMNT,
        /// other vouchers credit it. Lines the client sent are kept.
        /// </summary>
        public void PrepareTranList(SystemSettings settings)
        {
            if (TrntranList != null && TrntranList.Count > 0 || string.IsNullOrEmpty(TRNAC))
                return;
            bool debit = VoucherType == VoucherTypeEnum.SALESINVOICE || VoucherType == VoucherTypeEnum.DEBITNOTE || VoucherType == VoucherTypeEnum.PURCHASERETURN;
            TrntranList = new ObservableCollection<TrnTran> { new TrnTran { VCHRNO = VCHRNO, DIVISION = DIVISION, PhiscalID = PhiscalID, A_ACID = TRNAC, DRAMNT = debit ? NETAMNT : 0, CRAMNT = debit ? 0 : NETAMNT, NARATION = REMARKS } };
        }

        /// <summary>
        /// A line with no batch gets one made of its item code and the voucher date.
        /// </summary>
        public void PrepareBatch()
        {
            foreach (var p in ProdList.Where(p => string.IsNullOrEmpty(p.BATCH)))
                p.BATCH = p.MCODE + "-" + TRNDATE.ToString("yyyyMMdd");
        }

        /// <summary>
        /// With the setting on (1), each line's batch is its item code.
        /// </summary>
        public void PrepareItemCodeAsBatch(int setting)
        {
            if (setting != 1) return;
            foreach (var p in ProdList)
                p.BATCH = p.MCODE;
        }

        /// <summary>
        /// An edited adjustment saves the lines as they now stand.
        /// </summary>
        public void CombineEditedBatchListWithProd(SystemSettings settings)
        {
            ProdListWithDetailInfo = new ObservableCollection<TrnProd>(ProdList);
        }
    }

    public class TrnMain_AdditionalInfo
    {
        public string INVOICETYPE { get; set; }
        public string CREFBILL { get; set; }
        public string RETURNTYPE { get; set; }
        public string SHIPNAME { get; set; }
        public string TRNTYPE { get; set; }
        public string CREATION_TYPE { get; set; }
    }

    /// <summary>
    /// An item line of a voucher (TRNPROD).
    /// </summary>
    public class TrnProd
    {
        public string VCHRNO { get; set; }
        public string MCODE { get; set; }
        public string MENUCODE { get; set; }
        public string ITEMDESC { get; set; }
        public string UNIT { get; set; }
        public string ALTUNIT { get; set; }
        public decimal Quantity { get; set; }
        public decimal RealQty { get; set; }
        public decimal AltQty { get; set; }
        public decimal REALQTY_IN { get; set; }
        public decimal ALTQTY_IN { get; set; }
        public decimal FREEQTY { get; set; }
        public decimal RATE { get; set; }
        public decimal ALTRATE { get; set; }
        public decimal PRATE { get; set; }
        public decimal MRP { get; set; }
        public decimal AMOUNT { get; set; }
        public decimal INDDISCOUNTRATE { get; set; }
        public decimal INDDISCOUNT { get; set; }
        public decimal VAT { get; set; }
        public decimal NETAMOUNT { get; set; }
        public string WAREHOUSE { get; set; }
        public string FIXEDWAREHOUSE { get; set; }
        public string BATCH { get; set; }
        public string BATCHID { get; set; }
        public string BC { get; set; }
        public DateTime? EXPDATE { get; set; }
        public decimal PrimaryDiscount { get; set; }
        public string REMARKS { get; set; }
        public Discount IndividualDiscount { get; set; }
        public Product Product { get; set; }
    }

    public class Discount
    {
    }

    /// <summary>
    /// A ledger line of a voucher (TRNTRAN).
    /// </summary>
    public class TrnTran
    {
        public string VCHRNO { get; set; }
        public string DIVISION { get; set; }
        public string PhiscalID { get; set; }
        public string A_ACID { get; set; }
        public decimal DRAMNT { get; set; }
        public decimal CRAMNT { get; set; }
        public string B_ACID { get; set; }
        public string NARATION { get; set; }
    }

    /// <summary>
    /// A voucher's new status, as "extra" of a save lists them.
    /// </summary>
    public class VoucherStatus
    {
        public string VCHRNO { get; set; }
        public string STATUS { get; set; }
    }

    /// <summary>
    /// A saved voucher as it is printed: the header, its item lines and its ledger lines.
    /// </summary>
    public class ResultToPrint
    {
        public dynamic TrnMain { get; set; }
        public IEnumerable<dynamic> ProdList { get; set; }
        public IEnumerable<dynamic> TranList { get; set; }
    }

    public class GETINVPROD_SUMMARY
    {
        public string BATCH { get; set; }
        public string BATCHID { get; set; }
    }

    /// <summary>
    /// One voucher of a batch that api/saveMultipleTransaction saves.
    /// </summary>
    public class MultipleVoucherList
    {
        public TrnMainBaseModel data { get; set; }
    }
}
