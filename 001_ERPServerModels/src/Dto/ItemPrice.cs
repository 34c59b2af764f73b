/*
 * Holds one price record for an item code in a state and batch, with MRP, selling price, landing
 * cost and cost price as decimals, a bool status, a company id and audit fields.
 */
using System;

namespace ERPServer.Models.Dto
{
    public class ItemPrice
    {
        public string STATE { get; set; }
        public string MCODE { get; set; }
        public decimal MRP { get; set; }
        public decimal SELLINGPRICE { get; set; }
        public decimal LANDINGCOST { get; set; }
        public decimal COSTPRICE { get; set; }
        public bool STATUS { get; set; }
        public string CreateBy { get; set; }
        public string UpdateBy { get; set; }
        public DateTime STAMP { get; set; }
        public string COMPANYID { get; set; }
        public string BATCH { get; set; }
        /// <summary>
        /// Nullable, so a price without batch dates keeps these dates null.
        /// </summary>
        public DateTime? MFGDATE { get; set; }
        public DateTime? EXPDATE { get; set; }
    }
}
