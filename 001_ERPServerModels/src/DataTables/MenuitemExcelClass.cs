/*
 * Holds one flat record of item attributes, with one property per field and almost every value
 * kept as a string, so prices, rates, dates and flags arrive as unparsed text and any conversion
 * happens wherever the record is read. Only PurNet and Selling are typed as decimal.
 */
namespace ERPServer.Models.DataTables
{
    public class MenuitemExcelClass
    {
        public string ProductsBrands { get; set; }
        public string Vertical { get; set; }
        public string Divisions { get; set; }
        public string ItemName { get; set; }
        public string UnicodeItemName { get; set; }
        public string Manufacturer { get; set; }
        public string ItemAlias { get; set; }
        public string ProductType { get; set; }
        public string Phone { get; set; }
        /// <summary>
        /// Yes/no style fields such as Weighable, Status, ShowOnlineStore and IsExempted are
        /// strings, not bool, so whoever fills and reads them decides the accepted spellings.
        /// </summary>
        public string Weighable { get; set; }
        public string Discount { get; set; }
        public string Status { get; set; }
        public string ItemShortName { get; set; }
        public string LandingCost { get; set; }
        public string MRP { get; set; }
        /// <summary>
        /// Decimal, unlike the neighbouring LandingCost, MRP and PackedPrice, so this value is
        /// already numeric and reads as 0 rather than null when never set.
        /// </summary>
        public decimal PurNet { get; set; }
        public string PackedPrice { get; set; }
        public decimal Selling { get; set; }
        public string ISBN { get; set; }
        public string Yop { get; set; }
        public string Author { get; set; }
        public string TotalPages { get; set; }
        /// <summary>
        /// ExpiryDate and MfgDate are plain strings with no enforced format, so a reader must parse
        /// them and decide what an empty or null value means.
        /// </summary>
        public string ExpiryDate { get; set; }
        public string ShowOnlineStore { get; set; }
        public string BEM { get; set; }
        public string GSTRate { get; set; }
        public string HSNCode { get; set; }
        public string PurchaseAbatement { get; set; }
        public string SalesAbatement { get; set; }
        public string PurchaseGSTOn { get; set; }
        public string SalesGSTOn { get; set; }
        public string IsExempted { get; set; }
        public string TaxType { get; set; }
        public string ImageUpload { get; set; }
        public string ItemOpenType { get; set; }
        public string Weight { get; set; }
        public string Supplier { get; set; }
        public string StorePickUp { get; set; }
        public string InclusiveOfTax { get; set; }
        public string BatchExpiry { get; set; }
        public string MfgDate { get; set; }
        public string DigitsAfterDecimal { get; set; }
        public string ItemPreparation { get; set; }
        public string RepackConvers { get; set; }
        public string Description { get; set; }
        public string BaseUOMVolume { get; set; }
        public string BaseUOM { get; set; }
        public string SubUOMVolume { get; set; }
        public string SubUOM { get; set; }
    }
}
