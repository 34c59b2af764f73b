/*
 * Defines shapes for pricing and held bills: price and tax values for an item code and batch,
 * single-field parameters for a voucher number and an item code, and a held-bill header that
 * carries its lines. getPriceModel uses double while the held-bill classes use decimal, so values
 * moved between them need explicit conversion.
 */
using ImsPosLibraryCore.Models;
using System;
using System.Collections.Generic;

namespace ERPServer.Models.DataTables
{
    public class getPriceModel
    {
        public string mcode { get; set; }
        public string batchcode { get; set; }
        public double MRP { get; set; }
        public double GST { get; set; }
        public double SRate { get; set; }
        public double PRate { get; set; }
        public string Party { get; set; }
        public string rateType { get; set; }
        /// <summary>
        /// Nullable, so a batch without expiry or manufacture dates is held as null instead of
        /// DateTime.MinValue.
        /// </summary>
        public DateTime? EXPDATE { get; set; }
        public DateTime? MFGDATE { get; set; }
    }


    public class miniBillMainParam
    {
        public string VCHRNO { get; set; }
    }

    public class BatchPriceModel {
        public string mcode { get; set; }
    }
    public class HOLDBILL_MAIN
    {
        public int SNO { get; set; }
        public string PARAC { get; set; }
        public string REMARKS { get; set; }
        public DateTime DATE { get; set; }
        /// <summary>
        /// The net amount is a string here while BILL_AMOUNT, SUBTOTAL and the discounts are
        /// decimal, so it must be parsed before any arithmetic.
        /// </summary>
        public string NETAMNT { get; set; }
        public string COUNTER { get; set; }
        public string USER { get; set; }
        public string INVOICETYPE { get; set; }
        public string PAYMENTSTATUS { get; set; }
        public decimal FLATDISRATE { get; set; }
        public decimal FLATDISAMOUNT { get; set; }
        /// <summary>
        /// Typed object, so a customer of any shape can be attached, and readers must cast or
        /// inspect it at run time.
        /// </summary>
        public object customer { get; set; }
        /// <summary>
        /// Lines are held in two collections of different types, holdBillProdList and HOLDBILL_SUB.
        /// The class creates neither, so both stay null until assigned.
        /// </summary>
        public List<HOLDBILL_PROD> holdBillProdList { get; set; }
        public DateTime? ENTRY_DATE { get; set; }
        public decimal BILL_AMOUNT { get; set; }
        public decimal DISCAMT { get; set; }
        public string MANUAL_NO { get; set; }
        public decimal DISCPER { get; set; }
        public string TERMS { get; set; }
        public string DELIVERY_AT { get; set; }
        public string BROKER { get; set; }
        public decimal SUBTOTAL { get; set; }
        public string MEMONO { get; set; }
        public string SALESMAN { get; set; }
        public string VOUT { get; set; }
        public string ACNAME { get; set; }
        public IEnumerable<HOLDBILL_SUB> HOLDBILL_SUB { get; set; }
    }
    /// <summary>
    /// One line of a held bill (HOLDBILL_SUB).
    /// </summary>
    public class HOLDBILL_SUB
    {
        public int ID { get; set; }
        public int SNO { get; set; }
        public string PRODUCT { get; set; }
        public int ENTRY_ID { get; set; }
        public string SUPP_REF_NAME { get; set; }
        public string SUPP_REF_CODE { get; set; }
        public decimal MRP { get; set; }
        public decimal OTHER_COST { get; set; }
        public string BARCODE { get; set; }
        public decimal TOTALQTY { get; set; }
        public decimal RATE { get; set; }
        public decimal DISC_PER { get; set; }
        public decimal DISC_AMT { get; set; }
        public decimal ADJ_AMT { get; set; }
        public decimal TAX_PER { get; set; }
        public decimal TAX_AMT { get; set; }
        public decimal CESS_PER { get; set; }
        public decimal CESS_AMT { get; set; }
        public decimal COST_RATE { get; set; }
        public decimal AMOUNT { get; set; }
        public decimal NET_RATE { get; set; }
        public decimal FREE { get; set; }
        public string UNIT { get; set; }
        public decimal EXTRA_TAX_PER { get; set; }
        public decimal EXTRA_TAX_AMT { get; set; }
        public string DISCMODE { get; set; }
    }
    public class HOLDBILL_PROD
    {
        public int SNO { get; set; }
        public string MCODE { get; set; }
        public string UNIT { get; set; }
        /// <summary>
        /// Quantity is text while CONFACTOR is float and the amounts are decimal, so the quantity
        /// must be parsed before it is used in any calculation.
        /// </summary>
        public string Quantity { get; set; }
        public float CONFACTOR { get; set; }
        public string BATCH { get; set; }
        public string BC { get; set; }
        public string REMARKS { get; set; }
        public decimal INVDISRATE { get; set; }
        public decimal INVDISAMOUNT { get; set; }
        /// <summary>
        /// Declared dynamic, so member access on SELECTEDITEM is resolved at run time and a missing
        /// member fails only when that code runs, not at compile time.
        /// </summary>
        public dynamic SELECTEDITEM { get; set; }
        public ImsPosLibraryCore.Models.Models.BatchStock SELECTEDBATCH { get; set; }
        public List<PriceRate> PClist { get; set; }
        public List<AlternateUnit> ALTUNITLIST { get; set; }
        public Rates ProductRates { get; set; }
        public DateTime? MFGDATE { get; set; }
        public DateTime? EXPDATE { get; set; }
        public decimal MRP { get; set; }
        public decimal PRATE { get; set; }
        public string BATCHID { get; set; }
    }
}
