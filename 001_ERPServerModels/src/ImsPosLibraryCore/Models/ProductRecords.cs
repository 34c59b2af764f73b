using System;
using System.Collections.Generic;

namespace ImsPosLibraryCore.Models
{
    // The records of an item beside its MENUITEM row (barcodes, rates, brands, variants, batches,
    // locations), each a row of the table of the same name unless said.

    /// <summary>
    /// A barcode of an item (table BARCODE) with its batch details (BARCODE_DETAIL).
    /// </summary>
    public class Barcode
    {
        public string MCODE { get; set; }
        public string BCODE { get; set; }
        public string UNIT { get; set; }
        public List<BarcodeDetail> BCodeDetails { get; set; }
    }

    public class BarcodeDetail
    {
        public string MCODE { get; set; }
        public string BCODE { get; set; }
        public string BATCH { get; set; }
        public decimal? MRP { get; set; }
        public DateTime? EXPIRY { get; set; }
    }

    /// <summary>
    /// The rate of an item in a rate group (table ITEMRATE).
    /// </summary>
    public class ItemRate
    {
        public string MCODE { get; set; }
        public string RATEGROUPID { get; set; }
        public decimal? RATE { get; set; }
    }

    /// <summary>
    /// A brand and model an item is sold under (table MULTIBRANDMODEL).
    /// </summary>
    public class BrandModel
    {
        public string MCODE { get; set; }
        public string BRAND { get; set; }
        public string MODEL { get; set; }
    }

    /// <summary>
    /// An item found by one of its barcodes, for a bill line.
    /// </summary>
    public class TBarcode
    {
        public string BCODE { get; set; }
        public string MCODE { get; set; }
        public string MENUCODE { get; set; }
        public string DESCA { get; set; }
        public string UNIT { get; set; }
        public decimal? RATE { get; set; }
        public decimal? MRP { get; set; }
    }

    /// <summary>
    /// A barcode mapped to an item.
    /// </summary>
    public class BARCODEMAPPING
    {
        public string MCODE { get; set; }
        public string BARCODE { get; set; }
        public decimal? QUANTITY { get; set; }
    }

    /// <summary>
    /// A variant value of an item.
    /// </summary>
    public class PRODUCTWISE
    {
        public int ID { get; set; }
        public string MCODE { get; set; }
        public string VARIANTNAME { get; set; }
        public string VARIANTVALUE { get; set; }
        public string ALIASCODE { get; set; }
        public string VARIANTBARCODE { get; set; }
    }

    /// <summary>
    /// A batch of an item with its prices (table BATCHPRICE_MASTER).
    /// </summary>
    public class TBatchPrice_Master
    {
        public int ID { get; set; }
        public string MCODE { get; set; }
        public string BATCHCODE { get; set; }
        public DateTime? MFGDATE { get; set; }
        public DateTime? EXPDATE { get; set; }
        public decimal? MRP { get; set; }
        public decimal? COSTPRICE { get; set; }
        public decimal? SRATE { get; set; }
    }

    /// <summary>
    /// The batch asked for: an item and its batch code.
    /// </summary>
    public class BatchPrice_Master
    {
        public string MCODE { get; set; }
        public string BATCHCODE { get; set; }
    }

    /// <summary>
    /// Stock of an item moved in a warehouse from one batch to another.
    /// </summary>
    public class BATCHIDTRANSFER
    {
        public int ID { get; set; }
        public string MCODE { get; set; }
        public string WAREHOUSE { get; set; }
        public string DIVISION { get; set; }
        public int FROMBATCHID { get; set; }
        public int TOBATCHID { get; set; }
        public decimal QUANTITY { get; set; }
        public DateTime? TRNDATE { get; set; }
    }

    /// <summary>
    /// Where an item (or one of its barcodes) lies in a warehouse.
    /// </summary>
    public class ItemLocation
    {
        public string MCODE { get; set; }
        public string BARCODE { get; set; }
        public string WAREHOUSE { get; set; }
        public string LOCATION { get; set; }
    }
}
