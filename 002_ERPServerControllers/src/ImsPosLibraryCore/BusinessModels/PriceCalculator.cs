using System;
using System.Collections.Generic;
using System.Data.SqlClient;
using Dapper;
using ImsPosLibraryCore.Models;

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
    
        /// <summary>
        /// The selling rates of an item's batch for a party; Rates holds no members yet.
        /// </summary>
        public Rates GetSalesRate_static(string mcode, string batch, double mrp, double gst, double discount, double scheme, string parac, string mcat, ConnectingUser user, DateTime? mfgDate, DateTime? expDate)
        {
            return new Rates();
        }
    }
}
