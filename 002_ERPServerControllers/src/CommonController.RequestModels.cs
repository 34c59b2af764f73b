/*
 * Holds three plain property-only classes pairing item codes with a customer id, a voucher number
 * or a decimal quantity, next to an empty part of CommonController.
 */
using Microsoft.AspNetCore.Mvc;

namespace ERPServer.Controllers
{
    public partial class CommonController : Controller
    {
    }

    public class ContractPricing
    {
        public string itemcode { get; set; }
        public string customerid { get; set; }
       
    }
    public class ItemDetailsFromBarcodeModel
    {
        public string mcode { get; set; }
        public string vchrno { get; set; }

    }
    public class BatchWiseStock
    {
        public string mcode { get; set; }
        public decimal Quantity { get; set; }

    }
}
