using System;
using System.Data.SqlClient;
using Dapper;
using ImsPosLibraryCore.Models;

namespace ERPServer.DataAccess
{
    /// <summary>
    /// Customer profiles (CUSTOMERPROFILE).
    /// </summary>
    public class CustomerDataAccess
    {
        /// <summary>
        /// The next customer id of the company: INITIAL + "-" + phiscalId + "-" + n, n one past the
        /// count of its profiles with that start. RefNo holds it.
        /// </summary>
        public FunctionResponse GetNewCustomerId(string initial, string phiscalId, string companyId, ConnectingUser user)
        {
            try
            {
                using (var con = new SqlConnection(user.userConnectionString))
                {
                    string start = initial + "-" + phiscalId + "-";
                    int count = con.ExecuteScalar<int>("SELECT COUNT(*) FROM CUSTOMERPROFILE WHERE CUSTID LIKE @start", new { start = start + "%" });
                    string id = start + (count + 1);
                    return new FunctionResponse { status = "ok", result = id, RefNo = id };
                }
            }
            catch (Exception ex)
            {
                return new FunctionResponse { status = "error", result = ex.Message };
            }
        }
    }
}
