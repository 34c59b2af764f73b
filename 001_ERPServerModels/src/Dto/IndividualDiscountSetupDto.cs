/*
 * ItemDiscountParameter keys on MCODE and CUSTID, with decimal RATE and AMOUNT and a double
 * QUANTITY. ItemDiscount holds names, a DISCOUNT with its DISCOUNTTYPE, RATEORDIS and an int
 * STATUS.
 */
namespace ERPServer.Models.Dto
{
    public class ItemDiscountParameter
    {
        public string MCODE { get; set; }
        public string CUSTID { get; set; }
        public decimal RATE { get; set; }
        public decimal AMOUNT { get; set; }
        public double QUANTITY { get; set; }
        public string UNIT { get; set; }
    }

    public class ItemDiscount
    {
        public string CUSTNAME { get; set; }
        public string ITEMNAME { get; set; }
        public string UNIT { get; set; }
        public decimal DISCOUNT { get; set; }
        public string DISCOUNTTYPE { get; set; }
        public decimal RATEORDIS { get; set; }
        public int STATUS { get; set; }
    }
}
