namespace ImsPosLibraryCore.Models
{
    // The records that the product DTOs carry. Their fields come with the controllers that read
    // them.
    public class MenuItemAttributes
    {
        public string MCODE { get; set; }
        public string COLOR { get; set; }
        public string SIZE { get; set; }
        public string VOLUME { get; set; }
    }

    public class ProductColorGroup
    {
    }

    public class ProductSizeGroup
    {
    }

    public class ProductVolumeGroup
    {
    }

    /// <summary>
    /// The price lists, alternate units and rates of an item in getPriceModel.
    /// </summary>
    public class PriceRate
    {
    }

    public class AlternateUnit
    {
        public string MCODE { get; set; }
        public string ALTUNIT { get; set; }
        public decimal? CONFACTOR { get; set; }
        public decimal? RATE { get; set; }
        public int? ISDEFAULT { get; set; }
        public string BRCODE { get; set; }
        public string BASEUOM { get; set; }
    }

    public class Rates
    {
    }
}

namespace ImsPosLibraryCore.Models.Models
{
    /// <summary>
    /// The batch chosen for an item line.
    /// </summary>
    public class BatchStock
    {
        public decimal MRP { get; set; }
    }
}
