using System;
using System.Collections.Generic;
using System.Data.SqlClient;
using System.Linq;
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

        /// <summary>
        /// The sales rate of each batch of the item (of the one batch where batchcode is given): the
        /// batch's selling rate, else the item's rate, with its MRP, cost and GST.
        /// </summary>
        public List<PriceRate> GetSalesRate_Calnevio(string mcode, ConnectingUser user, string batchcode, string Party)
        {
            using (var con = new SqlConnection(user.userConnectionString))
            {
                return con.Query<PriceRate>(@"SELECT B.MCODE, B.BATCHCODE, ISNULL(B.MRP, M.MRP) MRP, ISNULL(B.SRATE, M.RATE_A) SRATE, ISNULL(B.COSTPRICE, M.PRATE_A) PRATE,
                    ISNULL(M.GST, 0) GST, B.MFGDATE, B.EXPDATE FROM BATCHPRICE_MASTER B INNER JOIN MENUITEM M ON M.MCODE = B.MCODE
                    WHERE B.MCODE = @mcode AND (@batchcode IS NULL OR B.BATCHCODE = @batchcode) ORDER BY B.ID", new { mcode, batchcode }).ToList();
            }
        }
    }
}
