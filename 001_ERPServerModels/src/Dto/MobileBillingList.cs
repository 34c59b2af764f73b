/*
 * Defines a billing request, made of a header with bill-to details, device, division, warehouse
 * and transaction fields and a list of product lines. It also defines a separate
 * discount-authorization shape.
 */
using System.Collections.Generic;

namespace ERPServer.Models.Dto
{
    public class MobileBillingList
    {
        public string VCHRNO { get; set; }
        public string BILLTO { get; set; }
        public string BILLTOADD { get; set; }
        public string BILLTOMOB { get; set; }
        public string BILLTOTEL { get; set; }
        public string DeviceId { get; set; }
        public string DIVISION { get; set; }
        public string PhiscalId { get; set; }
        public string GUID { get; set; }
        public string MWAREHOUSE { get; set; }
        public string PARAC { get; set; }
        public string COMPANYID { get; set; }       
        /// <summary>
        /// The class never creates this list, so ProdList is null until a caller or deserializer
        /// assigns it.
        /// </summary>
        public List<MobileBillProdList> ProdList { get; set; }
        public decimal Tender { get; set; }
        public string TERMINAL { get; set; }
        public string TRNAC { get; set; }
        public string TRNMODDE { get; set; }
        public string TRNUSER { get; set; }
        public string VOUCHERABBNAME { get; set; }
    }
    public class MobileBillProdList
    {
        /// <summary>
        /// Each line carries both a flat and an individual discount as decimals, and has its own
        /// WAREHOUSE that nothing ties to the header's MWAREHOUSE.
        /// </summary>
        public string BC { get; set; }
        public decimal FLATDISCOUNT { get; set; }
        public decimal INDDISCOUNT { get; set; }
        public string ITEMDESC { get; set; }
        public string MCODE { get; set; }
        public decimal Quantity { get; set; }
        public decimal RATE { get; set; }
        public decimal MRP { get; set; }
        public string WAREHOUSE { get; set; }
    }
    public class DiscountAuthorization
    {
        public string username { get; set; }
        public string password { get; set; }
        /// <summary>
        /// Int, so fractional discounts cannot be carried.
        /// </summary>
        public int discount { get; set; }
        public string discountType { get; set; }
        public string remarks { get; set; }
    }

}
