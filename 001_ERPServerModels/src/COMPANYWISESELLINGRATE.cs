/*
 * Holds two decimal rates, RATE_A and RATE_B, alongside string fields such as COMPANYID and MCODE,
 * with no logic.
 */
using System.Data.Sql;
using System.Data.SqlClient;
using System.Data.Common;
using System.Collections.Concurrent;
namespace ERPServer.Models
{
    public class CompanyWiseSellingRate
    {
        public string COMPANYID { get; set; }
        public string COMPANYRATE_NAME { get; set; }
        public string MCODE { get; set; }
        public decimal RATE_A { get; set; }
        public decimal RATE_B { get; set; }
        /// <summary>
        /// STAMP is a float, unlike the decimal rates, so it carries binary rounding.
        /// </summary>
        public float STAMP { get; set; }
        public string CREATED_BY { get; set; }

    }
}
