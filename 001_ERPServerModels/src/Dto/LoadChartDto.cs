/*
 * Models a three-level load chart. The header holds vehicle, driver, salesman and route details
 * and a list of sales vouchers, and each voucher holds its item lines. Both constructors create
 * empty lists, so a new object can take entries at once without null checks.
 */
using System.Collections.Generic;

namespace ERPServer.Models.Dto
{
    public class LoadChartDto
    {
        public string? VoucherNumber { get; set; }
        public string Vechicleno { get; set; }
        public string DriverName { get; set; }
        public string DriverlicNo { get; set; }
        public string SalesManName { get; set; }
        public string RouteNo { get; set; }

        public LoadChartDto()
        {
            SalesVoucher = new List<SalesVouchers>();
        }
        public List<SalesVouchers> SalesVoucher { get; set; }
    }

    public class SalesVouchers
    {
        public string SalesVoucherNumber { get; set; }
        public string ClientName { get; set; }
        public string Address { get; set; }
        public string Phone { get; set; }
        public SalesVouchers()
        {
            SalesVoucherItem = new List<SalesVoucherItem>();
        }
        public List<SalesVoucherItem> SalesVoucherItem { get; set; }

    }

    public class SalesVoucherItem
    {
        /// <summary>
        /// Repeats the voucher number that is already on the parent SalesVouchers, and nothing here
        /// keeps the two values equal.
        /// </summary>
        public string SalesVoucherNumber { get; set; }
        public string ItemCode { get; set; }
        public decimal Quantity { get; set; }
        public string BaseUnit { get; set; }
        public string AltUnit { get; set; }
        public decimal Weight { get; set; }
        public decimal Amount { get; set; }
    }
}
