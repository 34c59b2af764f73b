using System;
using System.Collections.Generic;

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

    /// <summary>
    /// A colour group and its colours (tables COLORGROUP, PRODUCTCOLOR).
    /// </summary>
    public class ProductColorGroup
    {
        public string GroupId { get; set; }
        public string GroupName { get; set; }
        public List<Color> Colors { get; set; }
    }

    public class Color
    {
        public string GroupId { get; set; }
        public string ColorCode { get; set; }
        public string ColorName { get; set; }
    }

    /// <summary>
    /// A size group and its sizes (tables SIZEGROUP, PRODUCTSIZE).
    /// </summary>
    public class ProductSizeGroup
    {
        public string GroupId { get; set; }
        public string GroupName { get; set; }
        public List<ProductSize> Sizes { get; set; }
    }

    public class ProductSize
    {
        public string GroupId { get; set; }
        public string SizeCode { get; set; }
        public string SizeName { get; set; }
    }

    /// <summary>
    /// A volume group and its volumes (tables VOLUMEGROUP, PRODUCTVOLUME).
    /// </summary>
    public class ProductVolumeGroup
    {
        public string GroupId { get; set; }
        public string GroupName { get; set; }
        public List<ProductVolume> Volumes { get; set; }
    }

    public class ProductVolume
    {
        public string GroupId { get; set; }
        public string VolumeCode { get; set; }
        public string VolumeName { get; set; }
    }

    /// <summary>
    /// The price lists, alternate units and rates of an item in getPriceModel.
    /// </summary>
    public class PriceRate
    {
        public string MCODE { get; set; }
        public string BATCHCODE { get; set; }
        public decimal MRP { get; set; }
        public decimal SRATE { get; set; }
        public decimal PRATE { get; set; }
        public decimal GST { get; set; }
        public DateTime? MFGDATE { get; set; }
        public DateTime? EXPDATE { get; set; }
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
