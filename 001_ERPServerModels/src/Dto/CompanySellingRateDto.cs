/*
 * PRODUCT_CODE is an int, but both rates are strings, so any arithmetic on them needs parsing
 * first.
 */
namespace ERPServer.Models.Dto
{
    public class CompanySellingRateDto
    {
        public string COMPANYRATE_NAME { get; set; }
        public int PRODUCT_CODE { get; set; }
        public string RETAIL_RATE { get; set; }
        public string WHOLESALE_RATE { get; set; }

    }
}
