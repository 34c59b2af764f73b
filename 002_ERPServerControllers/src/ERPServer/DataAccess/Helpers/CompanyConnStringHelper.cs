using System.Data.SqlClient;
using Dapper;

namespace ERPServer.DataAccess.Helpers.CompanyConnStringHelper
{
    /// <summary>
    /// The connection string of another company's database, as COMPANY_DATABASE_INFO of the master
    /// database names it, on the master's server with the master's sign-in.
    /// </summary>
    public static class CompanyConnectionStringHelper
    {
        public static string getIndividualDBConnection(string companyId, string masterConn)
        {
            using (var con = new SqlConnection(masterConn))
            {
                string database = con.ExecuteScalar<string>("SELECT DATABASENAME FROM COMPANY_DATABASE_INFO WHERE COMPANYID = @companyId", new { companyId });
                var sb = new SqlConnectionStringBuilder(masterConn);
                if (!string.IsNullOrEmpty(database))
                    sb.InitialCatalog = database;
                return sb.ConnectionString;
            }
        }
    }
}
