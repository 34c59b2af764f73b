using System.Collections.Generic;
using System.Data.SqlClient;
using Dapper;

namespace ImsPosLibraryCore.BusinessModels
{
    /// <summary>
    /// The rates of an item's batches.
    /// </summary>
    public class PriceCalculator
    {
        /// <summary>
        /// The purchase rate (cost price) of each batch of the item.
        /// </summary>
        public IEnumerable<dynamic> GetPurchaseRate(string connectionString, string mcode)
        {
            using (var con = new SqlConnection(connectionString))
            {
                return con.Query("SELECT MCODE, BATCHCODE, COSTPRICE PRATE, MRP, EXPDATE, MFGDATE FROM BATCHPRICE_MASTER WHERE MCODE = @mcode ORDER BY ID", new { mcode });
            }
        }
    }
}
