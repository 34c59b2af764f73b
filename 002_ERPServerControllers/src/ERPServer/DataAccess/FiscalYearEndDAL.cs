using Dapper;
using ImsPosLibraryCore.Models;
using System;
using System.Collections.Generic;
using System.Data.SqlClient;
using System.Linq;

namespace ERPServer.DataAccess
{
    /// <summary>
    /// The year end of the stock: last year's closing stock as this year's opening stock
    /// (OPENINGSTOCK). A failure throws.
    /// </summary>
    public class FiscalYearEndDAL
    {
        /// <summary>
        /// The closing stock of each item and warehouse at the end of the fiscal year before the
        /// user's; with isCarriedOn = 1 it becomes the opening stock of the user's year.
        /// </summary>
        public List<dynamic> CalculateFromLastYear(ConnectingUser conUser, int isCarriedOn = 1, string division = "")
        {
            var company = conUser.userProfile.CompanyInfo;
            division = string.IsNullOrEmpty(division) ? company.INITIAL : division;
            using (var con = new SqlConnection(conUser.userConnectionString))
            {
                con.Open();
                using (var tran = con.BeginTransaction())
                {
                    var stock = con.Query("SELECT P.MCODE, P.WAREHOUSE, SUM(ISNULL(P.REALQTY_IN,0) - ISNULL(P.RealQty,0)) QUANTITY FROM TRNPROD P INNER JOIN TRNMAIN M ON P.VCHRNO = M.VCHRNO WHERE M.DIVISION = @division AND M.TRNDATE < @FBDATE GROUP BY P.MCODE, P.WAREHOUSE",
                        new { division, company.FBDATE }, tran).ToList();
                    if (isCarriedOn == 1)
                    {
                        con.Execute("DELETE FROM OPENINGSTOCK WHERE PhiscalID = @PhiscalID AND DIVISION = @division", new { company.PhiscalID, division }, tran);
                        foreach (var row in stock)
                            con.Execute("INSERT INTO OPENINGSTOCK (PhiscalID, DIVISION, MCODE, WAREHOUSE, QUANTITY) VALUES (@PhiscalID, @division, @MCODE, @WAREHOUSE, @QUANTITY)",
                                new { company.PhiscalID, division, MCODE = (string)row.MCODE, WAREHOUSE = (string)row.WAREHOUSE, QUANTITY = Convert.ToDecimal(row.QUANTITY) }, tran);
                    }
                    tran.Commit();
                    return stock;
                }
            }
        }
    }
}
