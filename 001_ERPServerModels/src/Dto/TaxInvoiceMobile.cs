/*
 * Links a voucher number to a reference bill for a company, customer and user, with non-nullable
 * TRNDATE and STAMP dates and a CREATION_TYPE string.
 */
using System;

namespace ERPServer.Models.Dto
{
    public class TaxInvoiceMobile
    {
        public string  VCHRNO{get;set;}
        public string  REFBILL{get;set;}
        public string  COMPANYID{get;set;}
        public DateTime TRNDATE{get;set;}
        public DateTime STAMP{get;set;}
        public string  CUSTOMERID{get;set;}
        public string  USER{get;set;}
        public string CREATION_TYPE{get;set;}
    } 
}
