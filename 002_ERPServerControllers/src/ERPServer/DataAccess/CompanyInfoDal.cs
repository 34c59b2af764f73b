using System.Linq;
using System.Threading.Tasks;
using Dapper;
using ImsPosLibraryCore.Models;

namespace ERPServer.DataAccess
{
    /// <summary>
    /// The company row of the company database, with its divisions and fiscal years.
    /// </summary>
    public class CompanyInfoDal
    {
        private readonly DbConnectionInfo _dbConnectionInfo;

        public CompanyInfoDal(DbConnectionInfo dbConnectionInfo)
        {
            _dbConnectionInfo = dbConnectionInfo;
        }

        public Task<FunctionResponse> getCompanyInfo(ConnectingUser conUser)
        {
            return _dbConnectionInfo.Run(conUser, async con => Ok(await con.QueryFirstOrDefaultAsync("SELECT TOP 1 * FROM COMPANY")));
        }

        /// <summary>
        /// Saves { mode, data } where data is the company row; mode "add" inserts it.
        /// </summary>
        public Task<FunctionResponse> saveCompanyInfo(ConnectingUser conUser, object param)
        {
            return _dbConnectionInfo.SaveInDatabase(conUser, param, "COMPANY", "COMPANYID", "Company");
        }

        /// <summary>
        /// What the company screen loads: the company, its divisions and its fiscal years.
        /// </summary>
        public Task<FunctionResponse> loadCompanyInfo(ConnectingUser conUser)
        {
            return _dbConnectionInfo.Run(conUser, async con => Ok(new
            {
                company = await con.QueryFirstOrDefaultAsync("SELECT TOP 1 * FROM COMPANY"),
                divisions = (await con.QueryAsync("SELECT INITIAL, NAME FROM DIVISION ORDER BY INITIAL")).ToList(),
                fiscalYears = (await con.QueryAsync("SELECT PhiscalID, BeginDate, EndDate FROM PhiscalYear ORDER BY BeginDate")).ToList()
            }));
        }

        /// <summary>
        /// The divisions the signed-in user may sign in to.
        /// </summary>
        public Task<FunctionResponse> getUserWiseDivision(ConnectingUser conUser)
        {
            return _dbConnectionInfo.Run(conUser, async con => Ok((await con.QueryAsync("SELECT D.INITIAL, D.NAME FROM USERDIVISION U INNER JOIN DIVISION D ON U.DIVISION = D.INITIAL WHERE U.USERNAME = @user ORDER BY D.INITIAL", new { conUser.user })).ToList()));
        }

        private static FunctionResponse Ok(object result) => new FunctionResponse { status = "ok", result = result };
    }
}
